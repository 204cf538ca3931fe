/*
 * Keeps UDP status subscriptions and pushes status changes to subscribers. A listener thread
 * receives ASCII datagrams and Parse turns each "$"-framed hex command into an add, delete or
 * remove of subscriptions, grouped by sender IP and collection ID. The data collection side primes
 * group, point or controller records from hex status strings through the StatusBase subclasses and
 * saves them. StatusGroup hands a CallbackItem to StatusCallbackMgr.Update, and each matching
 * subscription packs a reply and sends it as one datagram to port 1237 at the subscriber's
 * address. The subscription list is shared by both threads under m_RunLocker, and Connect must run
 * before Disconnect.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections;
using System.Threading;
using System.Text.RegularExpressions;

using Dali.Common;
using Dali.Data;
using Group = Dali.Data.Group;


namespace DALIUDPData
{
    #region Classes and Struct

    /// <summary>
    /// Holds all subscriptions from one subscriber, keyed by the pair (DestIP, ConnectionID), which
    /// is the same pair StatusCallbackMgr.FindCollection searches on.
    /// </summary>
    public class CallbackCollection
    {
        private string m_DestIP = string.Empty;
        private int m_ConnectionID = 0;
        /// <summary>
        /// Holds CallbackItem objects only; the foreach loops below cast every element to
        /// CallbackItem.
        /// </summary>
        private ArrayList m_Callbacks = new ArrayList();

        /// <summary>
        /// Refreshed by AddCallback, DeleteCallback, Clear, and by IsNew when it finds a duplicate,
        /// so it marks the last time the subscriber sent anything that matched or changed this
        /// collection.
        /// </summary>
        private DateTime m_LastAccess = DateTime.Now;
        public CallbackCollection()
        {
            m_DestIP = string.Empty;
            m_ConnectionID = 0;
            m_LastAccess = DateTime.Now;
        }

        ~CallbackCollection()
        {
            m_Callbacks.Clear();
        }

        public string DestIP
        {
            get { return m_DestIP; }
            set { m_DestIP = value; }
        }

        public int ConnectionID
        {
            get { return m_ConnectionID; }
            set { m_ConnectionID = value; }
        }
        /// <summary>
        /// Whole minutes since the last access, truncated toward zero: 90 seconds gives 1, 59
        /// seconds gives 0.
        /// </summary>
        public int ElapsedMinutes
        {
            get
            {
                TimeSpan ts = DateTime.Now - m_LastAccess;
                return (int)ts.TotalMinutes;
            }

        }

        public void Watchdog()
        {
            m_LastAccess = DateTime.Now;

        }

        /// <summary>
        /// Same match as FindCollection: both the IP text and the connection ID must be equal, so
        /// one IP can own several collections with different IDs.
        /// </summary>
        public bool IDCheck(string sIP, int ConnectionID)
        {
            if (m_DestIP == sIP && m_ConnectionID == ConnectionID)
                return true;

            return false;
        }

        /// <summary>
        /// Each item copies this collection's DestIP and ConnectionID, so FireChange later sends to
        /// the address the subscription came from; duplicates are not checked here, and Parse calls
        /// IsNew first to prevent them.
        /// </summary>
        public bool AddCallback(int SiteID, int ControllerID, short Addr, short ObjectType, short RequestType)
        {
            CallbackItem item = new CallbackItem();
            item.DestIP = m_DestIP;
            item.ConnectionID = m_ConnectionID;
            item.SiteID = SiteID;
            item.ControllerID = ControllerID;
            item.ObjectType = ObjectType;
            item.RequestType = RequestType;
            item.Addr = Addr;


            m_Callbacks.Add(item);
            m_LastAccess = DateTime.Now;

            return true;

        }

        /// <summary>
        /// A duplicate counts as activity and refreshes the access time; a new request does not,
        /// because AddCallback refreshes it right after.
        /// </summary>
        public bool IsNew(int SiteID, int ControllerID, short Addr, short ObjectType, short RequestType)
        {
            foreach (CallbackItem item in m_Callbacks)
            {
                if (item.IDCheck(SiteID, ControllerID, Addr, ObjectType, RequestType))
                {
                    Watchdog();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only the first match is removed; this is enough because IsNew keeps at most one item per
        /// key.
        /// </summary>
        public bool DeleteCallback(int SiteID, int ControllerID, short Addr, short ObjectType, short RequestType)
        {
            foreach (CallbackItem item in m_Callbacks)
            {
                if (item.IDCheck(SiteID, ControllerID, Addr, ObjectType, RequestType))
                {
                    // Returning right after Remove means the foreach never advances over the
                    // modified ArrayList, which would make its enumerator throw.
                    m_Callbacks.Remove(item);
                    m_LastAccess = DateTime.Now;
                    return true;
                }

            }
            return false;

        }

        public void Clear()
        {
            m_Callbacks.Clear();
            m_LastAccess = DateTime.Now;
        }

        /// <summary>
        /// Matches on ControllerID and Addr only, ignoring SiteID, ObjectType and RequestType, so
        /// every item for that controller address gets the new status and sends its own datagram.
        /// </summary>
        public void Update(CallbackItem cb)
        {
            foreach (CallbackItem item in m_Callbacks)
            {
                if (item.ControllerID == cb.ControllerID && item.Addr == cb.Addr)
                {
                    item.Status = cb.Status;
                    item.FireChange();
                }
            }
        }
    }

    /// <summary>
    /// One subscription: the key fields come from the subscriber's request, and Status is filled in
    /// just before FireChange sends it back.
    /// </summary>
    public class CallbackItem
    {
        public const int CC_OBJECTTYPE_GROUP    = 1;
        public const int CC_OBJECTTYPE_ECG      = 2;
        public const int CC_OBJECTTYPE_ECD      = 3;
        public const int CC_OBJECTTYPE_WATCHDOG = 4;

 
        private string m_DestIP;
        private int    m_ConnectionID;

        private int    m_SiteID;
        private int    m_ControllerID;
        private short  m_ObjectType;
        private short  m_RequestType;
        private short  m_Addr;

        private short m_Status;
        private short m_Level;
        private int   m_RunTime;
        /// <summary>
        /// Destination port for every outgoing datagram; it equals the port StatusCallbackMgr
        /// listens on.
        /// </summary>
        private static int GroupPort = 1237;


        public CallbackItem()
        {
        }
        /// <summary>
        /// A null argument leaves every field at its default; otherwise the key fields are copied
        /// and the IP is normalized the same way as in the DestIP setter.
        /// </summary>
        public CallbackItem(StatusCallback scb)
        {
            if (scb == null)
                return;

            if (scb.IP_Dest != null && scb.IP_Dest != string.Empty)
                m_DestIP = Regex.Replace(scb.IP_Dest, "0*([0-9]+)", "${1}");

            m_ConnectionID = scb.CollectionID;
            m_SiteID       = scb.SiteID;
            m_ControllerID = scb.ControllerID;
            m_RequestType  = scb.RequestType;
            m_Addr         = scb.Addr;
        }

        /// <summary>
        /// Copies the key fields and Status, and normalizes the IP again in the same way.
        /// </summary>
        public CallbackItem(CallbackItem item)
        {
            if (item == null)
                return;

            if (item.m_DestIP != null && item.m_DestIP != string.Empty)
                m_DestIP = Regex.Replace(item.m_DestIP, "0*([0-9]+)", "${1}");

            m_ConnectionID = item.ConnectionID;
            m_SiteID       = item.SiteID;
            m_ControllerID = item.ControllerID;
            m_RequestType  = item.RequestType;
            m_Addr         = item.Addr;

            m_Status       = item.m_Status;


        }

        public string DestIP
        {
            get { return m_DestIP; }
            set
            {
                // Regex.Replace throws on a null value, and that case stores an empty string.
                try
                {
                    m_DestIP = Regex.Replace(value, "0*([0-9]+)", "${1}");
                }
                catch (Exception)
                {
                    m_DestIP = string.Empty;
                }
            }
        }

        public int ConnectionID
        {
            get { return m_ConnectionID; }
            set { m_ConnectionID = value; }
        }

        public int SiteID
        {
            get { return m_SiteID; }
            set { m_SiteID = value; }
        }
        public int ControllerID
        {
            get { return m_ControllerID; }
            set { m_ControllerID = value; }
        }
        public short RequestType
        {
            get { return m_RequestType; }
            set { m_RequestType = value; }
        }
        public short ObjectType
        {
            get { return m_ObjectType; }
            set { m_ObjectType = value; }
        }
        public short Addr
        {
            get { return m_Addr; }
            set { m_Addr = value; }
        }

        public short Status
        {
            get { return m_Status; }
            set { m_Status = value; }
        }
        public short Level
        {
            get { return m_Level; }
            set { m_Level = value; }
        }
        public int RunTime
        {
            get { return m_RunTime; }
            set { m_RunTime = value; }
        }

        /// <summary>
        /// All five key fields must be equal; ConnectionID and DestIP are left out because the
        /// owning collection already fixes them.
        /// </summary>
        public bool IDCheck(int SiteID, int ControllerID, short Addr, short ObjectType, short RequestType)
        {
            if (m_SiteID == SiteID && m_ControllerID == ControllerID && m_RequestType == RequestType &&
                m_Addr == Addr && m_ObjectType == ObjectType)
                return true;

            return false;
        }

        private void PrimeData(short Status, short Level, int RunTime)
        {

            this.m_Status = Status;
            this.m_Level = Level;
            this.m_RunTime = RunTime;
        }

        /// <summary>
        /// Packs this item's key and current Status with PackServerOutgoing and sends it to DestIP;
        /// the Level, event and run-time arguments are passed as zero and do not appear in the
        /// packed string.
        /// </summary>
        public void FireChange()
        {

            string message;
            CallbackParser parser = new CallbackParser();

            message = parser.PackServerOutgoing(m_ConnectionID, m_SiteID, m_ControllerID, m_Addr,
                m_ObjectType, m_RequestType, m_Status, 0, 0, 0);

            Send(m_DestIP, message);


            Console.WriteLine("Fired Event Group IP = {0}  PanelID = {1} Addr = {2} Data={3}", m_DestIP, m_ConnectionID.ToString(), m_Addr.ToString(), m_Status.ToString());
        }

        /// <summary>
        /// Sends the message as ASCII bytes in one datagram from a fresh UdpClient, and writes any
        /// send exception to the console instead of throwing.
        /// </summary>
        private static void Send(string SendTo, string message)
        {

            UdpClient udpClient = new UdpClient();

            IPAddress sendTo = IPAddress.Parse(SendTo);
            IPEndPoint endPoint = new IPEndPoint(sendTo, GroupPort);

            try
            {
                Console.WriteLine("Sending datagram : {0}", message);

                byte[] sendBytes = Encoding.ASCII.GetBytes(message);

                udpClient.Send(sendBytes, sendBytes.Length, endPoint);
                udpClient.Close();

            }

            catch (Exception e)
            {
                Console.WriteLine(e.ToString());

            }
        }

    }
    #endregion


    /// <summary>
    /// Packs and unpacks the fixed-width hex text messages: '$', then fields of fixed character
    /// counts, then '*'.
    /// </summary>
    class CallbackParser
    {

        /// <summary>
        /// Width of each field in hex characters; the unpack methods advance Pos by these amounts,
        /// so the pack methods must produce exactly these widths.
        /// </summary>
        public const int CALLBACK_CMD_SIZE = 2;
        public const int CALLBACK_FLAGS_SIZE = 2;
        public const int CALLBACK_COLLECTIONID_SIZE = 4;
        public const int CALLBACK_SITEID_SIZE = 4;
        public const int CALLBACK_CONTROLLERID_SIZE = 4;
        public const int CALLBACK_ADDR_SIZE = 2;
        public const int CALLBACK_OBJECTTYPE_SIZE = 2;
        public const int CALLBACK_REQUESTTYPE_SIZE = 2;
        public const int CALLBACK_STATUS_SIZE = 2;
        public const int CALLBACK_EVENT_SIZE = 4;
        public const int CALLBACK_LEVEL_SIZE = 2;
        public const int CALLBACK_RUNTIME_SIZE = 5;


        #region Server Incomming
        /// <summary>
        /// Reads the subscriber request layout: '$', command (2), flags (2, skipped), collection
        /// (4), site (4), controller (4), address (2), object type (2), request type (2), 23
        /// characters in all. It returns false if the first character is not '$' or if a field is
        /// missing or not hex; fields read before the failure keep their values and the rest stay
        /// zero.
        /// </summary>
        public bool UnPackServerIncomming(string sMsg, out string IP,
            out int  nCmd,
            out int  CollectionID,
            out int  SiteID,
            out int  ControllerID,
            out short Addr,
            out short ObjectType,
            out short RequestType)
        {

            IP = string.Empty;
            nCmd = 0;
            CollectionID = 0;
            SiteID = 0;
            ControllerID = 0;

            Addr = 0;
            ObjectType = 0;
            RequestType = 0;

            int Pos = 0;
            bool Result = false;
            try
            {
                if (sMsg[Pos] == '$')
                {
                    Pos++;
                    nCmd = int.Parse(sMsg.Substring(Pos, CALLBACK_CMD_SIZE), System.Globalization.NumberStyles.HexNumber); Pos += CALLBACK_CMD_SIZE;
                    // The flag characters are skipped without being checked.
                    Pos += CALLBACK_FLAGS_SIZE;
                    CollectionID = int.Parse(sMsg.Substring(Pos, CALLBACK_COLLECTIONID_SIZE), System.Globalization.NumberStyles.HexNumber); Pos += CALLBACK_COLLECTIONID_SIZE;
                    SiteID = int.Parse(sMsg.Substring(Pos, CALLBACK_SITEID_SIZE), System.Globalization.NumberStyles.HexNumber); Pos += CALLBACK_SITEID_SIZE;
                    ControllerID = int.Parse(sMsg.Substring(Pos, CALLBACK_CONTROLLERID_SIZE), System.Globalization.NumberStyles.HexNumber); Pos += CALLBACK_CONTROLLERID_SIZE;

                    Addr = short.Parse(sMsg.Substring(Pos, CALLBACK_ADDR_SIZE), System.Globalization.NumberStyles.HexNumber); Pos += CALLBACK_ADDR_SIZE;
                    ObjectType = short.Parse(sMsg.Substring(Pos, CALLBACK_OBJECTTYPE_SIZE), System.Globalization.NumberStyles.HexNumber); Pos += CALLBACK_OBJECTTYPE_SIZE;
                    RequestType = short.Parse(sMsg.Substring(Pos, CALLBACK_REQUESTTYPE_SIZE), System.Globalization.NumberStyles.HexNumber); Pos += CALLBACK_REQUESTTYPE_SIZE;

                    Result = true;
                }

            }
            catch (Exception)
            {

            }

            return Result;
        }

        /// <summary>
        /// Builds "$00" followed by the hex fields and '*'; for example, collection 1, site 2,
        /// controller 3, address 5, object type 1, request type 1 and status 3 give
        /// "$0000010002000305010103*".
        /// </summary>
        public string PackServerOutgoing(int CollectionID, int SiteID, int ControllerID, int Addr,
                                       short ObjectType, short RequestType, int Status, int Level, int DaliEvent, int RunTime)
        {
            string Result = string.Empty;
            try
            {
                // X4 and X2 pad to a minimum width but never cut digits, so values must stay
                // within 0..0xFFFF and 0..0xFF; a negative int formats as eight hex digits. Values
                // outside these ranges make the fields wider than the fixed widths the unpack
                // methods read.
                string sOutput = (CollectionID.ToString("X4") + SiteID.ToString("X4") + ControllerID.ToString("X4") +
                    Addr.ToString("X2") + ObjectType.ToString("X2") + RequestType.ToString("X2") + Status.ToString("X2") + "*"        );

                Result = "$00" + sOutput;
            }
            catch (Exception)
            {
                Result = string.Empty;
            }

            return Result;

        }

        public string ServerIncommingToString(string IP, int nCmd,
                                               int  CollectionID, int  SiteID, int ControllerID,
                                               int Addr, short ObjectType, short RequestType)
        {
            string Result = string.Empty;

            Result = IP + ":" + CommandToString(nCmd) + ":" + CollectionID.ToString() + ":" + SiteID.ToString() + ":" + ControllerID.ToString() + ":" + Addr.ToString() + ":" + ObjectTypeToString(ObjectType) + ":" + RequestTypeToString(RequestType);


            return Result;

        }


        /// <summary>
        /// Codes 1 to 4 are the same values as the STATUS_CALLBACK_ constants in StatusCallbackMgr;
        /// any other code gives "Unknown".
        /// </summary>
        private string CommandToString(int nCmd)
        {
            string Result;

            switch (nCmd)
            {
                case 1:
                    Result = "Add";
                    break;

                case 2:
                    Result = "Delete";
                    break;

                case 3:
                    Result = "Remove";
                    break;

                case 4:
                    Result = "Watchdog";
                    break;

                default:
                    Result = "Unknown";
                    break;

            }

            return Result;

        }

        private string ObjectTypeToString(int nCmd)
        {
            string Result;

            switch (nCmd)
            {
                case 1:
                    Result = "Group";
                    break;

                case 2:
                    Result = "ECG";
                    break;

                case 3:
                    Result = "ECD";
                    break;

                case 4:
                    Result = "Profile";
                    break;

                default:
                    Result = "Unknown";
                    break;

            }

            return Result;

        }

        /// <summary>
        /// Only request type 1 has a name.
        /// </summary>
        private string RequestTypeToString(int nCmd)
        {
            string Result;

            switch (nCmd)
            {
                case 1:
                    Result = "Status";
                    break;
                default:
                    Result = "Unknown";
                    break;

            }

            return Result;

        }

        #endregion

        #region Client Incomming

        /// <summary>
        /// Reads '$', collection (4), site (4), controller (4), address (2), object type (2),
        /// request type (2) and status (2), with no command or flag characters; Level and RunTime
        /// are never read and stay zero. On failure it returns false, and fields parsed before the
        /// error keep their values.
        /// </summary>
        public bool UnPackClientIncomming(string sMsg, out int CollectionID, out int SiteID, out int ControllerID, out short Addr,
                                         out short ObjectType, out short RequestType, out int Status, out int Level, out int RunTime)
        {

            int Pos = 0;
            bool Result = false;

            CollectionID = 0;
            SiteID = 0;
            ControllerID = 0;

            Addr = 0;
            ObjectType = 0;
            RequestType = 0;

            Status = 0;
            Level = 0;
            RunTime = 0;

            try
            {
                if (sMsg[Pos] == '$')
                {
                    Pos++;



                    CollectionID = int.Parse(sMsg.Substring(Pos, CALLBACK_COLLECTIONID_SIZE), System.Globalization.NumberStyles.HexNumber); Pos += CALLBACK_COLLECTIONID_SIZE;
                    SiteID       = int.Parse(sMsg.Substring(Pos, CALLBACK_SITEID_SIZE), System.Globalization.NumberStyles.HexNumber); Pos += CALLBACK_SITEID_SIZE;
                    ControllerID = int.Parse(sMsg.Substring(Pos, CALLBACK_CONTROLLERID_SIZE), System.Globalization.NumberStyles.HexNumber); Pos += CALLBACK_CONTROLLERID_SIZE;

                    Addr         = short.Parse(sMsg.Substring(Pos, CALLBACK_ADDR_SIZE), System.Globalization.NumberStyles.HexNumber); Pos += CALLBACK_ADDR_SIZE;
                    ObjectType   = short.Parse(sMsg.Substring(Pos, CALLBACK_OBJECTTYPE_SIZE), System.Globalization.NumberStyles.HexNumber); Pos += CALLBACK_OBJECTTYPE_SIZE;
                    RequestType  = short.Parse(sMsg.Substring(Pos, CALLBACK_REQUESTTYPE_SIZE), System.Globalization.NumberStyles.HexNumber); Pos += CALLBACK_REQUESTTYPE_SIZE;

                    Status       = int.Parse(sMsg.Substring(Pos, CALLBACK_STATUS_SIZE), System.Globalization.NumberStyles.HexNumber); Pos += CALLBACK_STATUS_SIZE;

                    Result = true;
                }

            }
            catch (Exception)
            {

            }

            return Result;
        }

        public string ClientIncommingToString(int  CollectionID, int  SiteID, int ControllerID,
                                               int Addr, short ObjectType, short RequestType,
            int Status, int Level, int Runtime)
        {
            string Result = string.Empty;

            // Status stays in two-digit hex so its bits are easy to read, while every other field
            // is shown in decimal.
            string status = Status.ToString("X2");

            Result = CollectionID.ToString() + ":" + SiteID.ToString() + ":" + ControllerID.ToString() + ":" + Addr.ToString() + ":" + ObjectTypeToString(ObjectType) + ":" + RequestTypeToString(RequestType) + ":" + status + ":" + Level.ToString() + ":" + Runtime.ToString();


            return Result;

        }

        /// <summary>
        /// Builds a request in the layout UnPackServerIncomming reads, with the flags written as
        /// "00"; for example command 1, collection 16, site 1, controller 2, address 3, object type
        /// 2 and request type 1 give "$0100001000010002030201*".
        /// </summary>
        public string PackClientOutgoing(int  nCmd,
                                               int  CollectionID, int  SiteID, int ControllerID,
                                               int Addr, short ObjectType, short RequestType)
        {
            string Result = string.Empty;

            try
            {
                string sOutput = (nCmd.ToString("X2") + "00" + CollectionID.ToString("X4") + SiteID.ToString("X4") + ControllerID.ToString("X4") +
                    Addr.ToString("X2") + ObjectType.ToString("X2") + RequestType.ToString("X2") + "*"
                    );

                Result = "$" + sOutput;
            }
            catch (Exception)
            {
                Result = string.Empty;
            }

            return Result;

        }


        #endregion
    }




    #region  Status Callback
    /// <summary>
    /// Base for status records primed from a hex data string; by default Prime reports failure,
    /// Save does nothing and ExtractCallback returns null.
    /// </summary>
    public class StatusBase
    {
        // 2 Main Types
        public const char StatusTypeGroup = 'G';
        public const char StatusTypePoint = 'P';

        // Group Status
        public const byte GROUP_STATUS_ON = 0x01;
        /// <summary>
        /// Each group and ECG constant is a single bit, so several can be set in one status byte
        /// and tested with a bitwise AND.
        /// </summary>
        public const byte GROUP_STATUS_OCCUPIED = 0x02;
        public const byte GROUP_STATUS_OVERRIDE = 0x04;

        // 1 Ecg/Point
        public const byte ECG_BALLAST_FAILURE = 0x01;
        public const byte ECG_LAMP_FAILURE = 0x02;
        public const byte ECG_ON = 0x04;
        public const byte ECG_LIMIT = 0x08;
        public const byte ECG_FADING = 0x10;
        public const byte ECG_RESET = 0x20;
        public const byte ECG_COMMS_FAILURE = 0x40;
        public const byte ECG_POWER_RESTORE = 0x80;


        protected Group m_DB = new Group();

        public virtual bool Prime(int PanelID, byte Address, string Data)
        {
            return false;
        }

        public virtual void Save()
        {

        }

        public virtual CallbackItem ExtractCallback()
        {
            return null;
        }
    }

    /**************************************/
    #region Controller Status

    public class StatusController : StatusBase
    {

        /// <summary>
        /// Set by Prime or GetErrorCount and used by Save, so Save needs one of them to run first.
        /// </summary>
        private ControllerInfo m_Controller;

        /// <summary>
        /// Data's first four characters are a hex error count; parsing happens before the lookup,
        /// so short or non-hex Data throws out of Prime even for an unknown panel.
        /// </summary>
        public override bool Prime(int PanelID, byte Address, string Data)
        {

            bool Result = false;

            int nErrorCount = int.Parse(Data.Substring(0, 4), System.Globalization.NumberStyles.HexNumber);

            m_Controller = ControllerInfo.FindById(PanelID);

            if (m_Controller != null)
            {
                m_Controller.ErrorCount = nErrorCount;
                Result = true;
            }

            return Result;
        }

        /// <summary>
        /// Returns 65535 when the controller is not found or the lookup throws.
        /// </summary>
        public int GetErrorCount(int PanelID)
        {
            int Result = 65535;
            try
            {
                m_Controller = ControllerInfo.FindById(PanelID);

                if (m_Controller != null)
                {
                    Result = m_Controller.ErrorCount;
                }
            }
            catch
            {
            }
            return Result;
        }

        /// <summary>
        /// A null m_Controller, left by a failed or missing lookup, throws here and is swallowed.
        /// </summary>
        public override void Save()
        {
            try
            {
                m_Controller.Save();
            }
            catch
            {
            }
        }
    }
    #endregion

    /**************************************/

    #region Group Status
    public class StatusGroups : StatusBase
    {
        private Group m_Group;

        /// <summary>
        /// Data carries 16 four-character entries, 64 characters in all. Address only picks the
        /// prefix: below 64 the groups are GA01 to GA16, otherwise GB01 to GB16.
        /// </summary>
        public override bool Prime(int PanelID, byte Address, string Data)
        {

            string TypeCode;

            if (Address < 64)
                TypeCode = "GA";
            else
                TypeCode = "GB";

            string Code;
            byte PosA = 0;

            // There will always be 16 Groups coming back in
            for (int index = 1; index <= 16; index++)
            {
                Code = TypeCode + index.ToString("00");

                m_Group = Group.FindByCode(PanelID, Code);

                // A missing or disabled group is skipped, but PosA still advances by 4 so the next
                // group reads its own slice.
                if (m_Group != null && m_Group.Enabled == true)
                {
                    this.Parse(Data.Substring(PosA, 4));
                    Save();
                }
                PosA += 4;
            }

            return true;
        }

        /// <summary>
        /// Each entry is a two-digit hex status followed by a two-digit hex timer value; for
        /// example "0103" gives status 1 and timer 3.
        /// </summary>
        private void Parse(string Data)
        {

            string p;

            p = Data.Substring(0, 2); m_Group.Status = byte.Parse(p, System.Globalization.NumberStyles.HexNumber);
            p = Data.Substring(2, 2); m_Group.TimerValue = byte.Parse(p, System.Globalization.NumberStyles.HexNumber);
            m_Group.LastUpdateTime = DateTime.Now;
        }

        public override void Save()
        {
            m_Group.Save();


        }
    }

    /// <summary>
    /// Primes one group from a single address and keeps a CallbackItem that
    /// StatusCallbackMgr.Update can use to notify subscribers.
    /// </summary>
    public class StatusGroup : StatusBase
    {

        private Group m_Group;
        /// <summary>
        /// A single instance reused by every Prime, so ExtractCallback always returns the same
        /// object with the latest values.
        /// </summary>
        private CallbackItem m_Item = new CallbackItem();


        public override bool Prime(int PanelID, byte Address, string Data)
        {

            Console.WriteLine("Group PanelID = {0} Addr = {1} Data={2}", PanelID.ToString(), Address.ToString(), Data);
            string TypeCode;

            if (Address < 64)
                TypeCode = "GA";
            else
                TypeCode = "GB";

            string Code;

            // The address maps to a one-based number within its bank: address 0 gives "GA01" and
            // address 70 gives "GB07"; addresses of 128 and above wrap again into the GB bank.
            Code = TypeCode + ((Address % 64) + 1).ToString("00");

            m_Group = Group.FindByCode(PanelID, Code);
            if (m_Group == null)
                return false;

            // Only the first four characters of Data are read, using the same status and timer
            // layout as StatusGroups.
            Parse(Data.Substring(0, 4));
            m_Item.SiteID = m_Group.SiteId;
            m_Item.ControllerID = PanelID;
            m_Item.Addr = Address;
            // Only SiteID, ControllerID, Addr and Status are set; CallbackCollection.Update
            // matches on ControllerID and Addr, so those two decide which subscriptions fire.
            m_Item.Status = (short)m_Group.Status.Value;

            return true;
        }

        private void Parse(string Data)
        {

            string p;

            p = Data.Substring(0, 2); m_Group.Status = byte.Parse(p, System.Globalization.NumberStyles.HexNumber);
            p = Data.Substring(2, 2); m_Group.TimerValue = byte.Parse(p, System.Globalization.NumberStyles.HexNumber);
            m_Group.LastUpdateTime = DateTime.Now;
        }

        /// <summary>
        /// Returns 0 when no group is found for the panel and address.
        /// </summary>
        public int GetStatus(int nPanel, byte nAddr)
        {

            try
            {
                m_Group = Group.FindByID(nPanel, nAddr);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }


            if (m_Group == null)
                return 0;

            int nOn = m_Group.Status.Value;

            return (nOn);

        }

        public override void Save()
        {
            m_Group.Save();


        }

        public override CallbackItem ExtractCallback()
        {
            return m_Item;
        }

        /// <summary>
        /// Needs a successful Prime or GetStatus first, because it reads m_Group.
        /// </summary>
        public override string ToString()
        {
            string sResult = "Group:" + m_Group.Code + " " + m_Group.Status.Value.ToString("X2");
            return sResult;

        }
    }

    #endregion

    #region Point Status

    /**************************************/
    /*      Points / ECG / ECD Status      */
    /**************************************/
    public class StatusPoint : StatusBase
    {

        private Point m_Point;
        private CallbackItem m_Item = new CallbackItem();
        /// <summary>
        /// Addresses below 64 map to bank 0 at the same index, and the rest map to bank 1 at
        /// address minus 64; for example 70 gives bank 1, index 6.
        /// </summary>
        public override bool Prime(int nPanel, byte nAddr, string Data)
        {

                
            byte index, indey;

            if (nAddr < 64)
            {
                index = 0;
                indey = nAddr;
            }
            else
            {
                index = 1;
                indey = (byte)(nAddr - 64);
            }



            m_Point = Point.FindByID(nPanel, index, indey);
            if (m_Point == null)
                return false;


            this.Parse(Data);

            return true;
        }

        /// <summary>
        /// Uses the same address mapping as Prime and returns 256 when the point is not found or
        /// the lookup throws.
        /// </summary>
        public ushort GetStatus(int nPanel, byte nAddr)
        {
            try
            {
                byte index, indey;

                if (nAddr < 64)
                {
                    index = 0;
                    indey = nAddr;
                }
                else
                {
                    index = 1;
                    indey = (byte)(nAddr - 64);
                }



                m_Point = Point.FindByID(nPanel, index, indey);
                if (m_Point == null)
                    return 256;


                return (ushort)m_Point.DALIStatus.Value;
            }
            catch(Exception)
            {
                return 256;
            }


        }

        /// <summary>
        /// Data needs at least eight hex characters: status (2), level (2) and run hours (4); for
        /// example "04800010" gives status 4, level 128 and 16 run hours.
        /// </summary>
        private void Parse(string Data)
        {

            string p;

            p = Data.Substring(0, 2); m_Point.DALIStatus = (short)byte.Parse(p, System.Globalization.NumberStyles.HexNumber);
            p = Data.Substring(2, 2); m_Point.Level = byte.Parse(p, System.Globalization.NumberStyles.HexNumber);
            p = Data.Substring(4, 4); m_Point.RunHours = int.Parse(p, System.Globalization.NumberStyles.HexNumber);
        }

        public override void Save()
        {
            try
            {
                // Don't bother saving an offline point that was updated within the last 20 minutes
                if ((byte)m_Point.DALIStatus.Value == 64)
                {
                    if (m_Point.LastUpdateTime != null)
                    {
                        try
                        {
                            TimeSpan ts = DateTime.Now - m_Point.LastUpdateTime.Value;
                            if (ts.TotalMinutes < 20)
                                return;
                        }
                        catch (Exception)
                        {
                        }
                    }

                }

                // The timestamp is refreshed only when a save happens, so a point that keeps
                // reporting status 64 is written at most about once every 20 minutes.
                m_Point.LastUpdateTime = DateTime.Now;
                m_Point.Save((byte)m_Point.DALIStatus.Value, m_Point.Level.Value, m_Point.RunHours.Value);

            }
            catch(System.Data.SqlClient.SqlException)
            {
            }
            catch(Exception)
            {
            }
        }
    }
    #endregion




    /// <summary>
    /// Owns the UDP listener, the listen thread and the list of subscriber collections that Parse
    /// changes and Update reads.
    /// </summary>
    public class StatusCallbackMgr
    {

        /// <summary>
        /// Command codes carried in the first two hex digits of a request; Parse acts on 1 to 3.
        /// </summary>
        public const int STATUS_CALLBACK_ADD = 1;
        public const int STATUS_CALLBACK_DELETE = 2;
        public const int STATUS_CALLBACK_REMOVE = 3;
        public const int STATUS_CALLBACK_WATCHDOG = 4;


        private static IPAddress GroupAddress = IPAddress.Parse(
            ConfigurationManager.AppSettings[DaliHelper.ConfigBroadcastAddress] ?? DaliHelper.DefaultConfigBroadcastAddress);
        /// <summary>
        /// Guards m_ThreadStop between Disconnect and the listen loop.
        /// </summary>
        private static object m_Locker = new object();
        /// <summary>
        /// Guards m_Callbacks between Parse on the listen thread and Update on the data collection
        /// thread.
        /// </summary>
        private static object m_RunLocker = new object();


        /// <summary>
        /// Holds CallbackCollection objects only, one per (sender IP, collection ID) pair.
        /// </summary>
        private ArrayList m_Callbacks = new ArrayList();
        private ArrayList m_MsgQueue = new ArrayList();


        /// <summary>
        /// Listen address from the application settings, or the helper's default when the key is
        /// missing, always on port 1237.
        /// </summary>
        private IPEndPoint listenerIP = new IPEndPoint(IPAddress.Parse(
            ConfigurationManager.AppSettings[DaliHelper.ConfigListenAddress] ?? DaliHelper.DefaultConfigListenAddress), 1237);
        public UdpClient listener;
        private CallbackParser m_Parser = new CallbackParser();




        private ThreadManager _ThreadMgr;


        private Thread _AuxMainThread;
        private bool m_ThreadStop = false;



        public event DebugEventHandler OnDebug;
        private void SendDebugString(string sMsg)
        {
            try
            {
                if (OnDebug != null)
                {
                    OnDebug(this, new DebugEventArgs(sMsg));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Binds the listener and starts a thread that hands Listen to the thread manager; it
        /// returns false and writes the message to the console if any step throws.
        /// </summary>
        public bool Connect()
        {
            bool Result = false;
            try
            {
                listener = new UdpClient();
                listener.EnableBroadcast = true;
                Socket Sock = listener.Client;

                // ReuseAddress has to be set before Bind to take effect, and it lets the port be
                // bound when another socket already uses it.
                Sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                Sock.Bind(this.listenerIP);

                // Now start Thread
                _ThreadMgr = new ThreadManager(1);
                _AuxMainThread = new Thread(StartThreadMgr);

                _AuxMainThread.Name = "Thread Manager";
                _AuxMainThread.Start();


                Result = true;

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return Result;
        }

        /// <summary>
        /// Sets the stop flag before closing the socket: closing makes the blocked Receive throw,
        /// Receive swallows that, and Listen then sees the flag and ends. If Connect never ran,
        /// listener is null and the exception is swallowed.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                lock (m_Locker)
                {
                    m_ThreadStop = true;
                }
                Thread.Sleep(1000);
                if (_ThreadMgr != null)
                    _ThreadMgr.Stop();



                listener.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on the thread started by Connect and registers Listen as the method the thread
        /// manager runs.
        /// </summary>
        private void StartThreadMgr()
        {
            try
            {
                // Set start thread
                MethodNoParam Method = new MethodNoParam(Listen);
                _ThreadMgr.SetRunMethod(Method);
                _ThreadMgr.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Called from the data collection thread while Parse may change the subscriptions on the
        /// listen thread, so both hold the same lock.
        /// </summary>
        public void Update(CallbackItem item)
        {
            lock (m_RunLocker)
            {
                // Each collection filters by ControllerID and Addr itself, so one item can send
                // datagrams to several subscribers.
                foreach (CallbackCollection callb in m_Callbacks)
                {
                    callb.Update(item);
                }
            }
        }

        /// <summary>
        /// The stop flag is checked only after each Receive returns, so a stop request takes effect
        /// once a datagram arrives or the socket is closed.
        /// </summary>
        private void Listen()
        {
            bool Brk = true;

            while (Brk)
            {

                try
                {
                    this.Receive(listener);
                    lock (m_Locker)
                    {
                        if (m_ThreadStop)
                            Brk = false;
                    }

                }
                catch
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Blocks until one datagram arrives; any exception, including the one raised when
        /// Disconnect closes the socket, drops that datagram quietly.
        /// </summary>
        private void Receive(UdpClient listener)
        {
            string sIP;
            try
            {



                // Receive overwrites this endpoint with the sender's address, and that address is
                // what identifies the subscriber.
                IPEndPoint groupEP = new IPEndPoint(IPAddress.Any, 0);

                byte[] bytes = listener.Receive(ref groupEP);
                sIP = groupEP.Address.ToString();

                string sMsg = Encoding.ASCII.GetString(bytes, 0, bytes.Length);

                // A datagram shorter than five characters throws here, so it is dropped before
                // Parse runs.
                Console.WriteLine("Msg= " + sMsg.Substring(0, 5));
                Console.WriteLine("*");
                lock (m_RunLocker)
                {
                    Parse(sMsg, sIP);
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Returns the first collection whose IP text and ID both match, or null.
        /// </summary>
        private CallbackCollection FindCollection(int CollectionID, string sIP)
        {

            CallbackCollection Result = null;

            foreach (CallbackCollection col in m_Callbacks)
            {
                if (col.DestIP == sIP && col.ConnectionID == CollectionID)
                {
                    Result = col;
                    break;
                }
            }

            return Result;
        }

        /// <summary>
        /// Always returns true; the unpack result is not checked, so a message that fails partway
        /// acts on whatever fields were parsed.
        /// </summary>
        private bool Parse(string sMsg, string stringIP)
        {



            string sCommand = string.Empty;
            int nCmd;
            int CollectionID;
            int SiteID;
            int ControllerID;
            short Addr;
            short ObjectType;
            short RequestType;

            CallbackCollection Col = null;

            SendDebugString("Callback:" + sMsg);

            // Receive has already read five characters, so index 0 exists; messages not starting
            // with '$' are ignored.
            if (sMsg[0] == '$')
            {
                m_Parser.UnPackServerIncomming(sMsg,out sCommand,out nCmd, out CollectionID, out SiteID, out ControllerID, out Addr, out ObjectType, out RequestType);
                Col = FindCollection(CollectionID, stringIP);

                switch (nCmd)
                {
                    // Add creates the collection on that sender's first request and stores the
                    // sender IP as its reply address.
                    case 1:
                        if (Col == null)
                        {
                            Col = new CallbackCollection();
                            m_Callbacks.Add(Col);
                            Col.DestIP = stringIP;
                            Col.ConnectionID = CollectionID;

                        }
                        // Skipping a duplicate still refreshes the collection's access time
                        // through IsNew.
                        if (Col.IsNew(SiteID, ControllerID, Addr, ObjectType, RequestType))
                            Col.AddCallback(SiteID, ControllerID, Addr, ObjectType, RequestType);


                        break;

                    // Delete removes one subscription and keeps the collection, even when it
                    // becomes empty.
                    case 2:
                        if (Col != null)
                        {
                            Col.DeleteCallback(SiteID, ControllerID, Addr, ObjectType, RequestType);
                        }
                        break;

                    // Remove drops every subscription for that sender and collection ID, and the
                    // collection itself.
                    case 3:
                        if (Col != null)
                        {
                            Col.Clear();
                            m_Callbacks.Remove(Col);
                        }

                        break;

                    // Watchdog (4) and any unknown command change nothing.
                    default:
                        break;
                }
            }

            return true;
        }
    }
    #endregion
}
