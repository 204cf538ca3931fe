/*
 * Talks to a DALI lighting controller over TCP using ASCII frames, and can hand DALI bus traffic
 * to a serial Dali232 object instead. Every public operation builds a '$'-framed text command,
 * copies it byte by byte into a send buffer and passes it to SendMsg. SendMsg writes the frame,
 * waits for the first reply chunk and leaves it in the shared m_In buffer, where callers pick
 * fixed offsets to parse. DaliSend and DaliSendEx encode a single DALI forward frame with an XOR
 * checksum, and the read methods decode hex or decimal fields from replies. The constructor also
 * sets the Licensed flag by comparing a key file with a value derived from the machine's network
 * adapter.
 */
using System;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using DaliComm;
using System.Management;

namespace DrameDex
{
    /// <summary>
    /// Outgoing frames follow one layout: '$', a three-digit controller number, a three-digit
    /// command, a three-digit payload length, the payload, then '00*'. For example SendInit's
    /// '$00013100000*' is controller 000, command 131, length 000 and no payload. Most builders
    /// hard-code controller 000.
    /// </summary>
    public class DaliSocket: ICloneable
    {
        /// <summary>
        /// DALI command bytes passed as the Cmd argument of DaliSend. In the ranges that follow,
        /// each family is consecutive, so scene or group n is the family's 0 value plus n, e.g.
        /// CMD_GOTO_SCENE0 + 5 = 21.
        /// </summary>
        public const byte CMD_OFF                   = 0;
        public const byte CMD_UP                    = 1;
        public const byte CMD_DOWN                  = 2;
        public const byte CMD_STEP_UP               = 3;
        public const byte CMD_STEP_DOWN             = 4;
        public const byte CMD_RECALL_MAX            = 5;
        public const byte CMD_RECALL_MIN            = 6;
        public const byte CMD_STEPDOWN_AND_OFF      = 7;
        public const byte CMD_ON_AND_STEPUP         = 8;
        public const byte CMD_GOTO_SCENE0           = 16;
        public const byte CMD_GOTO_SCENE1           = 17;
        public const byte CMD_GOTO_SCENE2           = 18;
        public const byte CMD_GOTO_SCENE3           = 19;
        public const byte CMD_GOTO_SCENE4           = 20;
        public const byte CMD_GOTO_SCENE5           = 21;
        public const byte CMD_GOTO_SCENE6           = 22;
        public const byte CMD_GOTO_SCENE7           = 23;
        public const byte CMD_GOTO_SCENE8           = 24;
        public const byte CMD_GOTO_SCENE9           = 25;
        public const byte CMD_GOTO_SCENE10          = 26;
        public const byte CMD_GOTO_SCENE11          = 27;
        public const byte CMD_GOTO_SCENE12          = 28;
        public const byte CMD_GOTO_SCENE13          = 29;
        public const byte CMD_GOTO_SCENE14          = 30;
        public const byte CMD_GOTO_SCENE15          = 31;
        public const byte CMD_RESET                 = 32;
        public const byte CMD_STORE_DTR             = 33;
        public const byte CMD_STORE_MAX_LEVEL       = 42;
        public const byte CMD_STORE_MIN_LEVEL       = 43;
        public const byte CMD_STORE_SYSFAIL_LEVEL   = 44;
        public const byte CMD_STORE_PWRON_LEVEL     = 45;
        public const byte CMD_STORE_FADETIME        = 46;
        public const byte CMD_STORE_FADERATE        = 47;
        public const byte CMD_STORE_SCENE0          = 64;
        public const byte CMD_STORE_SCENE1          = 65;
        public const byte CMD_STORE_SCENE2          = 66;
        public const byte CMD_STORE_SCENE3          = 67;
        public const byte CMD_STORE_SCENE4          = 68;
        public const byte CMD_STORE_SCENE5          = 69;
        public const byte CMD_STORE_SCENE6          = 70;
        public const byte CMD_STORE_SCENE7          = 71;
        public const byte CMD_STORE_SCENE8          = 72;
        public const byte CMD_STORE_SCENE9          = 73;
        public const byte CMD_STORE_SCENE10         = 74;
        public const byte CMD_STORE_SCENE11         = 75;
        public const byte CMD_STORE_SCENE12         = 76;
        public const byte CMD_STORE_SCENE13         = 77;
        public const byte CMD_STORE_SCENE14         = 78;
        public const byte CMD_STORE_SCENE15         = 79;
        public const byte CMD_REMOVE_FROM_SCENE0    = 80;
        public const byte CMD_REMOVE_FROM_SCENE1    = 81;
        public const byte CMD_REMOVE_FROM_SCENE2    = 82;
        public const byte CMD_REMOVE_FROM_SCENE3    = 83;
        public const byte CMD_REMOVE_FROM_SCENE4    = 84;
        public const byte CMD_REMOVE_FROM_SCENE5    = 85;
        public const byte CMD_REMOVE_FROM_SCENE6    = 86;
        public const byte CMD_REMOVE_FROM_SCENE7    = 87;
        public const byte CMD_REMOVE_FROM_SCENE8    = 88;
        public const byte CMD_REMOVE_FROM_SCENE9    = 89;
        public const byte CMD_REMOVE_FROM_SCENE10   = 90;
        public const byte CMD_REMOVE_FROM_SCENE11   = 91;
        public const byte CMD_REMOVE_FROM_SCENE12   = 92;
        public const byte CMD_REMOVE_FROM_SCENE13   = 93;
        public const byte CMD_REMOVE_FROM_SCENE14   = 94;
        public const byte CMD_REMOVE_FROM_SCENE15   = 95;
        public const byte CMD_ADD_TO_GROUP0         = 96;
        public const byte CMD_ADD_TO_GROUP1         = 97;
        public const byte CMD_ADD_TO_GROUP2         = 98;
        public const byte CMD_ADD_TO_GROUP3         = 99;
        public const byte CMD_ADD_TO_GROUP4         = 100;
        public const byte CMD_ADD_TO_GROUP5         = 101;
        public const byte CMD_ADD_TO_GROUP6         = 102;
        public const byte CMD_ADD_TO_GROUP7         = 103;
        public const byte CMD_ADD_TO_GROUP8         = 104;
        public const byte CMD_ADD_TO_GROUP9         = 105;
        public const byte CMD_ADD_TO_GROUP10        = 106;
        public const byte CMD_ADD_TO_GROUP11        = 107;
        public const byte CMD_ADD_TO_GROUP12        = 108;
        public const byte CMD_ADD_TO_GROUP13        = 109;
        public const byte CMD_ADD_TO_GROUP14        = 110;
        public const byte CMD_ADD_TO_GROUP15        = 111;
        public const byte CMD_REMOVE_FROM_GROUP0    = 112;
        public const byte CMD_REMOVE_FROM_GROUP1    = 113;
        public const byte CMD_REMOVE_FROM_GROUP2    = 114;
        public const byte CMD_REMOVE_FROM_GROUP3    = 115;
        public const byte CMD_REMOVE_FROM_GROUP4    = 116;
        public const byte CMD_REMOVE_FROM_GROUP5    = 117;
        public const byte CMD_REMOVE_FROM_GROUP6    = 118;
        public const byte CMD_REMOVE_FROM_GROUP7    = 119;
        public const byte CMD_REMOVE_FROM_GROUP8    = 120;
        public const byte CMD_REMOVE_FROM_GROUP9    = 121;
        public const byte CMD_REMOVE_FROM_GROUP10   = 122;
        public const byte CMD_REMOVE_FROM_GROUP11   = 123;
        public const byte CMD_REMOVE_FROM_GROUP12   = 124;
        public const byte CMD_REMOVE_FROM_GROUP13   = 125;
        public const byte CMD_REMOVE_FROM_GROUP14   = 126;
        public const byte CMD_REMOVE_FROM_GROUP15   = 127;
        public const byte CMD_STORE_SHORT_ADDR      = 128;

        /// <summary>
        /// Query commands from 144 upward fall inside the 0x90..0xFD range that makes DaliSend pick
        /// the 0x83 control byte for non-direct sends.
        /// </summary>
        public const byte CMD_QUERY_STATUS                  = 144;
        public const byte CMD_QUERY_BALLAST                 = 145;
        public const byte CMD_QUERY_LAMPFAILURE             = 146;
        public const byte CMD_QUERY_LAMP_POWERON            = 147;
        public const byte CMD_QUERY_LIMIT_ERROR             = 148;
        public const byte CMD_QUERY_RESET_STATE             = 149;
        public const byte CMD_QUERY_MISSING_SHORTADDR       = 150;
        public const byte CMD_QUERY_VERSIONNUMBER           = 151;
        public const byte CMD_QUERY_CONTENT_DTR             = 152;
        public const byte CMD_QUERY_DEVICETYPE              = 153;
        public const byte CMD_QUERY_PHYSICAL_MINIMUMLEVEL   = 154;
        public const byte CMD_QUERY_POWER_FAILURE           = 155;

        /// <summary>
        /// Level queries; with Direct false, DaliSend sends these with control byte 0x83, and the
        /// three reply bytes come back in btMsg.
        /// </summary>
        public const byte CMD_QUERY_ACTUAL_LEVEL            = 160;
        public const byte CMD_QUERY_MAX_LEVEL               = 161;
        public const byte CMD_QUERY_MIN_LEVEL               = 162;
        public const byte CMD_QUERY_POWERON_LEVEL           = 163;
        public const byte CMD_QUERY_SYSFAILLEVEL            = 164;
        public const byte CMD_QUERY_FADETIME_FADERATE       = 165;

        /// <summary>
        /// Per-scene level queries, 176 + scene number, e.g. scene 3 is 179.
        /// </summary>
        public const byte CMD_QUERY_SCENELEVEL0             = 176;
        public const byte CMD_QUERY_SCENELEVEL1             = 177;
        public const byte CMD_QUERY_SCENELEVEL2             = 178;
        public const byte CMD_QUERY_SCENELEVEL3             = 179;
        public const byte CMD_QUERY_SCENELEVEL4             = 180;
        public const byte CMD_QUERY_SCENELEVEL5             = 181;
        public const byte CMD_QUERY_SCENELEVEL6             = 182;
        public const byte CMD_QUERY_SCENELEVEL7             = 183;
        public const byte CMD_QUERY_SCENELEVEL8             = 184;
        public const byte CMD_QUERY_SCENELEVEL9             = 185;
        public const byte CMD_QUERY_SCENELEVEL10            = 186;
        public const byte CMD_QUERY_SCENELEVEL11            = 187;
        public const byte CMD_QUERY_SCENELEVEL12            = 188;
        public const byte CMD_QUERY_SCENELEVEL13            = 189;
        public const byte CMD_QUERY_SCENELEVEL14            = 190;
        public const byte CMD_QUERY_SCENELEVEL15            = 191;
        public const byte CMD_QUERY_GROUPS0_7               = 192;
        public const byte CMD_QUERY_GROUPS8_15              = 193;
        public const byte CMD_QUERY_RANDOMADDRESS_H         = 194;
        public const byte CMD_QUERY_RANDOMADDRESS_M         = 195;
        public const byte CMD_QUERY_RANDOMADDRESS_L         = 196;

        /// <summary>
        /// Special commands. They go in the Addr argument of DaliSend with AddrType AT_COMMAND, and
        /// the Cmd argument then carries their data byte.
        /// </summary>
        public const byte CMD_TERMINATE                     = 0xA1;
        public const byte CMD_INITIALISE                    = 0xA5;
        public const byte CMD_RANDOMISE                     = 0xA7;
        public const byte CMD_COMPARE                       = 0xA9;
        public const byte CMD_WITHDRAW                      = 0xAB;
        public const byte CMD_SEARCHADDRH                   = 0xB1;
        public const byte CMD_SEARCHADDRM                   = 0xB3;
        public const byte CMD_SEARCHADDRL                   = 0xB5;
        public const byte CMD_PROGRAM_SHORT_ADDRESS         = 0xB7;
        public const byte CMD_DATA_TRANSFER_REGISTER        = 0xA3;
        public const byte CMD_VERIFY_SHORT_ADDRESS          = 0xB9;
        public const byte CMD_QUERY_SHORT_ADDRESS           = 0xBB;

        /// <summary>
        /// Flag byte values defined for callers; none of the shown methods reads them.
        /// </summary>
        public const byte FLAGS_DALI                        = 0x80;
        public const byte FLAGS_ARC                         = 0x81;

        /// <summary>
        /// AddrType values read by DaliSend. AT_COMMAND selects the special-command branch, and the
        /// other three choose how the address byte bT is built.
        /// </summary>
        public const byte AT_COMMAND                        = 3;
        public const byte AT_BALLAST                        = 2;
        public const byte AT_GROUP                          = 1;
        public const byte AT_BROADCAST                      = 0;


        /// <summary>
        /// Exposed through ControllerId only; the frame builders here take the controller number as
        /// a parameter or use 000.
        /// </summary>
        private int? m_ControllerId;
        private string m_IPAddress;
        /// <summary>
        /// Fixed at 1001 by the constructor and used by Open; it has no setter.
        /// </summary>
        private short m_Port;
        /// <summary>
        /// Only used while Validate reads the licence file; the Open, Read and Close helpers share
        /// it.
        /// </summary>
        private StreamReader m_Reader = null;
        private NetworkStream netStream = null;
        private TcpClient tcpClient = null;
        /// <summary>
        /// Reply buffer shared by every send method. Each Read overwrites only as many bytes as
        /// arrive, so later positions keep older data. Its Length is always 120, which makes the
        /// 'm_In.Length &gt;= n' checks below true for every n up to 120.
        /// </summary>
        private byte[] m_In;
        /// <summary>
        /// Time of the last reply received by SendMsg or WriteMsg; ClockTick measures against it.
        /// </summary>
        private DateTime m_DataIn;
        /// <summary>
        /// When true, DaliSend and DaliSendEx forward to m_DALI232 instead of building a TCP frame.
        /// </summary>
        private bool m_232;
        /// <summary>
        /// Result of Validate, computed once in the constructor and exposed as Licensed.
        /// </summary>
        private bool m_Validate;
        /// <summary>
        /// Loop number written into DaliSend frames as one digit. Restore and Backup treat the
        /// value 2 by adding 64 to the ballast number.
        /// </summary>
        private byte m_Loop;
        /// <summary>
        /// Serial bus handler used when m_232 is set. If it is null, the serial branch returns 0
        /// with a null btMsg.
        /// </summary>
        public Dali232 m_DALI232 = null;
        /// <summary>
        /// Runs the licence check first, before any connection exists, then sets the defaults. The
        /// IP address starts empty, so Open cannot connect until IPAddress is assigned.
        /// </summary>
        public DaliSocket()
        {
            m_Validate = Validate();
            m_IPAddress = string.Empty;
            m_Port = 1001;
            m_In = new byte[120];

        }

        /// <summary>
        /// Set to the current time at the start of every DaliSend and DaliSendEx call, whether or
        /// not the send succeeds.
        /// </summary>
        public DateTime LastActivity
        {
            get;
            private set;
        }

        /// <summary>
        /// Switches DALI traffic between the TCP path and the Dali232 object. It does not touch the
        /// TCP connection itself.
        /// </summary>
        public bool SerialPort
        {
            get
            {
                return m_232;
            }
            set
            {
                m_232 = value;
            }
        }

        public Dali232 DALI232
        {
            get
            {
                return m_DALI232;
            }
            set
            {
                m_DALI232 = value;
            }
        }

        /// <summary>
        /// MemberwiseClone copies references, so a clone shares tcpClient, netStream, m_In and
        /// _SyncRoot with the original. Sends through either object therefore serialise on the same
        /// lock and overwrite the same reply buffer.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Read-only; it reflects the single Validate run in the constructor and never changes
        /// later.
        /// </summary>
        public bool Licensed
        {
            get
            {
                return m_Validate;
            }
        }
        public int? ControllerId
        {
            get
            {
                return m_ControllerId;
            }
            set
            {
                m_ControllerId = value;
            }
        }
        public string IPAddress
        {
            get
            {
                return m_IPAddress;
            }
            set
            {
                m_IPAddress = value;
            }
        }
        /// <summary>
        /// Should be a single digit for DaliSend, since it is formatted with '0' into a
        /// fixed-length payload.
        /// </summary>
        public byte Loop
        {
            get
            {
                return m_Loop;
            }
            set
            {
                m_Loop = value;
            }
        }

        /// <summary>
        /// Reports false when no client exists or the socket is not connected. Any exception is
        /// swallowed and treated as closed, which covers a client already closed by SendMsg's error
        /// path.
        /// </summary>
        public bool IsOpen()
        {
            try
            {
              if (tcpClient == null ||  !tcpClient.Connected)
              {
                return false;
              }
              else
              {
                return true;
              }
               
            }
            catch (Exception x)
            {
                return false;
            }

        }

        /// <summary>
        /// Returns true only when the connection is made and the stream can both read and write.
        /// Connection errors are printed to the console and give false.
        /// </summary>
        public bool Open()
        {
            bool bOpened = false;
            try
            {   
                // A new TcpClient is created on every call, replacing the reference to any earlier
                // client without closing it.
                tcpClient = new TcpClient();
                tcpClient.Connect(m_IPAddress, m_Port);
                netStream = tcpClient.GetStream();               
                // If either direction is missing, the client is closed and bOpened stays false.
                if (!netStream.CanWrite || !netStream.CanRead)
                {
                    if (!netStream.CanRead)
                    {
                        System.Console.WriteLine("cannot not write data to this stream");                        
                        tcpClient.Close();
                        
                    }
                    else if (!netStream.CanWrite) {
                        System.Console.WriteLine("cannot read data from this stream");
                        tcpClient.Close();
                    }
                }
                else
                {

                    bOpened = true;
                    

                    
                }
            }
            catch ( Exception e)
            {
                System.Console.WriteLine(e.ToString());
            }

            return bOpened;
        }

        /// <summary>
        /// Closes the stream and then the client. Errors are ignored, including when Open was never
        /// called and tcpClient is null.
        /// </summary>
        public void Close()
        {
            try
            {
                tcpClient.GetStream().Close();
                tcpClient.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends controller command 048 for one ballast, waits a second, then drains any further
        /// data into m_In. It returns 1 if no exception occurred and 0 otherwise; the SendMsg
        /// result is not checked.
        /// </summary>
        public byte Restore(int Ballast)
        {
            byte[] byteSend;
            string sOut;
            int i;
            try
            {
                // The ballast number is sent one-based, and loop 2 shifts it by 64. For example,
                // Ballast 0 on loop 2 becomes 65, giving '$00004800306500*'.
                Ballast++;
                if (m_Loop == 2)
                    Ballast += 64;

                sOut = "$000048003" + Ballast.ToString("000") + "00*";

                byteSend = new byte[sOut.Length];
                i = 0;
                foreach (char s in sOut)
                    byteSend[i++] = Convert.ToByte(s);

                this.SendMsg(byteSend);

                // The one-second pause gives the controller time to send trailing data, which the
                // loop then reads and discards.
                Thread.Sleep(1000);
                while (netStream.DataAvailable)
                {
                    netStream.Read(m_In, 0, m_In.Length);
                }
                return 1;
            }
            catch
            {
            }
            return 0;
        }
        /// <summary>
        /// Same framing as Restore but with command 047. It has no one-second wait, so it drains
        /// only the data already buffered after SendMsg returns.
        /// </summary>
        public byte Backup(int Ballast)
        {
            byte[] byteSend;
            string sOut;
            int i;
            try
            {
                Ballast++;
                if (m_Loop == 2)
                    Ballast += 64;

                sOut = "$000047003" + Ballast.ToString("000") + "00*";

                byteSend = new byte[sOut.Length];
                i = 0;
                foreach (char s in sOut)
                    byteSend[i++] = Convert.ToByte(s);

                this.SendMsg(byteSend);
                while (netStream.DataAvailable)
                {
                    netStream.Read(m_In, 0, m_In.Length);
                }
                return 1;

            }
            catch
            {
            }
            return 0;
        }
        /// <summary>
        /// Sends controller command 001 with sub-command 001 and a one-character flag. The frame is
        /// 17 characters in a 22-byte buffer, so five zero bytes are sent after the '*'.
        /// </summary>
        public void SystemCmd_RunMode(int nCountollerID, bool bRunMode)
        {
            byte[] byteSend = new byte[22];
            string sOut, sSub, sHead, sLen;
            int i = 0;

            sHead = "001";
            sSub = "001";
            string sSelfTest;
            // The ternary assigns inside each branch; the net result is "1" for run mode and "0"
            // otherwise.
            sSelfTest = bRunMode == true ? sSelfTest = "1" : sSelfTest = "0";

            sSelfTest = sSub + sSelfTest;

            sLen = sSelfTest.Length.ToString("000");
            // For controller 5 in run mode: payload "0011", length "004", giving
            // '$005001004001100*'.
            sOut = "$" + nCountollerID.ToString("000") + sHead + sLen + sSelfTest + "00*";
            try
            {
                i = 0;
                foreach (char s in sOut)
                    byteSend[i++] = Convert.ToByte(s);

                SendMsg(byteSend);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Same layout as SystemCmd_RunMode but with sub-command 003. For example, controller 0
        /// with tracing on gives '$000001004003100*'.
        /// </summary>
        public void SystemCmd_Trace(int nCountollerID, bool bTrace)
        {
            byte[] byteSend = new byte[22];
            string sOut, sSub, sHead, sLen;

            sHead = "001";
            sSub = "003";

            int i = 0;

            string sTrace;
            sTrace = bTrace == true ? sTrace = "1" : sTrace = "0";


            sTrace = sSub + sTrace;

            sLen = sTrace.Length.ToString("000");
            sOut = "$" + nCountollerID.ToString("000") + sHead + sLen + sTrace + "00*";

            try
            {
                
                i = 0;
                foreach (char s in sOut)
                    byteSend[i++] = Convert.ToByte(s);

                SendMsg(byteSend);

            }
            catch
            {
            }
        }
        /// <summary>
        /// Requests controller command 001 with sub-command 002 and parses the model, version and
        /// flag out of fixed reply positions. Returns true whenever SendMsg received a reply; the
        /// out values default to empty strings and 0.
        /// </summary>
        public bool SystemCmd_Version(int nCountollerID, out string sModel, out string sVersion, out byte btFlag)
        {
            byte[] byteSend = new byte[22];
            string sOut, sSub, sHead, sLen;
            int i = 0;
            bool bRetOk = false;
            sModel = string.Empty;
            sVersion = string.Empty;
            btFlag = 0;
            int nS, nD;
            sHead = "001";
            sSub = "002";
            // sLen is the length of the three-character sub-command, "003", so the frame is '$' +
            // id + '001003002' + '00*'.
            sLen = sSub;
            sLen = sLen.Length.ToString("000");
            sOut = "$" + nCountollerID.ToString("000") + sHead + sLen + sSub + "00*";
            try
            {
                i = 0;
                foreach (char s in sOut)
                    byteSend[i++] = Convert.ToByte(s);

                if (SendMsg(byteSend))
                {
                    // m_In is always 120 bytes, so this branch runs on every successful send.
                    if (m_In.Length > 0)
                    {
                        // A space at position 16 selects the eight model characters at 17..24;
                        // otherwise they are read from 28..35.
                        if (m_In[16] == 32)
                        {
                            nS = 17;
                            nD = nS + 8;
                        }
                        else
                        {
                            nS = 28;
                            nD = nS + 8;
                        }

                        for (i = nS; i < nD; i++)
                        {
                            sModel += Convert.ToChar(m_In[i]);
                        }
                            
                        // The version is the nine characters at positions 36..44 of the reply.
                        for (i = 36; i < 45; i++)
                            sVersion += Convert.ToChar(m_In[i]);
                        // Converts an ASCII digit to its value, e.g. '3' (51) becomes 3.
                        btFlag = (byte)(m_In[56] - 48);

                        bRetOk = true;
                    }
                }
            }
            catch
            {
            }
            return bRetOk;
        }
        /// <summary>
        /// Sends the controller-000 clock read frame, the same one ReadClock uses, and throws the
        /// reply away. It skips the send when the Minutes component of the time since the last
        /// reply is below 2. Exceptions are swallowed.
        /// </summary>
        public void ClockTick()
        {
            byte[] byteSend;
            string sOut;
            int i;

            TimeSpan tsSpan;
            tsSpan = DateTime.Now.Subtract(m_DataIn);
            if (tsSpan.Minutes < 2)
                return;

            try
            {
                // Command 008 with an empty payload, sized exactly by sOut.Length.
                sOut = "$00000800000*";

                byteSend = new byte[sOut.Length];
                i = 0;
                foreach (char s in sOut)
                    byteSend[i++] = Convert.ToByte(s);

                this.SendMsg(byteSend);
                while (netStream.DataAvailable)
                {
                    netStream.Read(m_In, 0, m_In.Length);
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Sends controller command 131 with no payload, then drains any extra buffered data.
        /// Returns 1 unless an exception occurs, regardless of whether a reply came.
        /// </summary>
        public byte SendInit()
        {
            byte[] byteSend;
            string sOut;
            int i;
            sOut = "$00013100000*";
            byteSend = new byte[sOut.Length];
            try
            {
                i = 0;
                foreach (char s in sOut)
                    byteSend[i++] = Convert.ToByte(s);

                this.SendMsg(byteSend);
                while (netStream.DataAvailable)
                {
                    netStream.Read(m_In, 0, m_In.Length);
                }
                return 1;
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Encodes one DALI forward frame as controller command 013 and returns 1 when a reply
        /// arrives, with bytes 13..15 of the reply copied into btMsg. Returns 0 on no reply or
        /// error. In serial mode the call is delegated to m_DALI232 instead. Every call ends with a
        /// 20 ms pause.
        /// </summary>
        public uint DaliSend(byte AddrType, byte Addr, bool Direct, byte Cmd, out byte[] btMsg) // 0==Broadcast, 1==Group, 2==Ballast
        {
            // SendMsg takes the same lock again on this thread. Monitor locks are re-entrant, so
            // this nesting does not block. The outer lock keeps the frame build, send and reply
            // read together.
            lock (_SyncRoot)
            {
                LastActivity = DateTime.Now;

                byte[] byteSend = new byte[23];
                byte bT;
                uint uRet = 0;
                bool bRepeat;
                byte bCtrl, crc;
                string sDali;
                int i;
                int nIdx = 0;
                int j;

                // The serial path sets uRet to 0 and btMsg to null before delegating, so a missing
                // Dali232 object gives 0 and null.
                if (m_232)
                {
                    uRet = 0;
                    btMsg = null;
                    if (m_DALI232 != null)
                        uRet = m_DALI232.DaliSend(AddrType, Addr, Direct, Cmd, out btMsg);
                }
                else
                {


	                // Payload starts with the loop digit. The length 010 covers the loop digit,
	                // four two-hex-digit bytes and the repeat digit.
	                sDali="$000130010"+m_Loop.ToString("0");

	                btMsg=new byte[3];

                    // Special command branch. Addr is the command code itself and goes straight
                    // into the address byte, while Cmd is its data byte.
                    if (3 == AddrType)
                    {
                        bT = Addr;

                        // Compare, query-short-address and verify-short-address use control byte
                        // 0x83; every other special command uses 0xA3.
                        if (CMD_COMPARE == Addr || CMD_QUERY_SHORT_ADDRESS == Addr || CMD_VERIFY_SHORT_ADDRESS == Addr)
                            bCtrl = 0x83;
                        else
                            bCtrl = 0xA3;

                        // Only initialise and randomise get the repeat digit set in this branch.
                        if (CMD_INITIALISE == Addr || CMD_RANDOMISE == Addr)
                            bRepeat = true;
                        else
                            bRepeat = false;
                    }
                    else
                    {
                        // Is Broadcast?, Yes=0xFE, No=0-127
                        if (AddrType == AT_BROADCAST)
                            bT = (byte)(0xFE);
                        else
                            bT = (byte)(Addr << 1);

                        // Sets the low bit when Direct is false. For ballast 5 this gives (5 << 1)
                        // + 1 = 0x0B, and for broadcast 0xFE + 1 = 0xFF.
                        if (!Direct)   // Ballast, Direct=True, Group/Broadcast, Direct=False
                            bT += (byte)1;

                        // Group addressing adds 0x80. For group 3 with Direct false this gives 6 +
                        // 1 + 0x80 = 0x87.
                        if (AddrType == AT_GROUP)
                            bT += (byte)(0x80);

                        // With Direct false, commands 32..128 and 224..240 get the repeat digit.
                        if (!Direct && ((Cmd >= (byte)32 && Cmd <= (byte)128) || (Cmd >= (byte)224 && Cmd <= (byte)240))) // Force Repeat
                            bRepeat = true;
                        else
                            bRepeat = false;

                        // With Direct false, commands 0x90..0xFD get control byte 0x83; everything
                        // else, including all direct-level sends, gets 0xA3.
                        if (!Direct && (Cmd >= 0x90 && Cmd <= 0xFD))
                            bCtrl = 0x83;
                        else
                            bCtrl = 0xA3;

                        // A broadcast whose Addr is 0xA3 overrides both the control and address
                        // bytes with 0xA3.
                        if (AddrType == AT_BROADCAST && Addr == 0xA3)
                        {
                            bCtrl = 0xA3;
                            bT = 0xA3;
                        }
                    }

                    try
                    {
                        // byteSend first holds the binary bytes so GetCrc can XOR positions 0..5.
                        // Since bytes 1..3 are zero, crc is bCtrl ^ bT ^ Cmd. Example: 0xA3 ^ 0x0B
                        // ^ 0x05 = 0xAD.
                        byteSend[0] = bCtrl;
                        byteSend[1] = 0;
                        byteSend[2] = 0;
                        byteSend[3] = 0;
                        byteSend[4] = bT;
                        byteSend[5] = Cmd;
                        crc = 0;
                        GetCrc(byteSend, ref crc, 6);
                        byteSend[6] = crc;

                        // Each byte goes into the text frame as two uppercase hex digits, after
                        // the loop digit.
                        sDali += bCtrl.ToString("X2");
                        sDali += bT.ToString("X2");
                        sDali += Cmd.ToString("X2");
                        sDali += crc.ToString("X2");
                        if (bRepeat)
                            sDali += "1";
                        else
                            sDali += "0";
                        sDali += "00*";

                        // The same buffer is then overwritten with the ASCII frame. It is exactly
                        // 23 characters: 10 of header, 10 of payload and 3 of trailer.
                        nIdx = 0;
                        foreach (char s in sDali)
                            byteSend[nIdx++] = Convert.ToByte(s);

                        if (this.SendMsg(byteSend))
                        {
                            // The three reply bytes are read raw from positions 13..15 of m_In.
                            nIdx = 13;
                            for (j = 0; j < 3; j++)
                                btMsg[j] = m_In[nIdx++];
                            uRet = 1;
                        }
                    }
                    catch
                    {
                        uRet = 0;
                    }
                }
                // Applied in both the TCP and serial paths, while the lock is still held, so
                // back-to-back sends are at least 20 ms apart.
                Thread.Sleep(20);
                return uRet;
            }

        }
        /// <summary>
        /// Same encoding as DaliSend except in three ways. The repeat digit also comes on when
        /// bForceRepeat is set, instead of for the 224..240 range. Exceptions print their message
        /// to the console. There is no trailing 20 ms pause.
        /// </summary>
        public uint DaliSendEx(byte AddrType, byte Addr, bool Direct, byte Cmd, bool bForceRepeat, out byte[] btMsg) // 0==Broadcast, 1==Group, 2==Ballast
        {
            lock (_SyncRoot)
            {
                LastActivity = DateTime.Now;

                byte[] byteSend = new byte[23];
                byte bT;
                uint uRet = 0;
                bool bRepeat;
                byte bCtrl, crc;
                string sDali;
                int i;
                int nIdx = 0;
                int j;


                if (m_232)
                {
                    uRet = 0;
                    btMsg = null;
                    if (m_DALI232 != null)
                        uRet = m_DALI232.DaliSendEx(AddrType, Addr, Direct, Cmd, bForceRepeat, out btMsg);
                }
                else
                {


	                sDali="$000130010"+m_Loop.ToString("0");

	                btMsg=new byte[3];

                    if (3 == AddrType)
                    {
                        bT = Addr;

                        if (CMD_COMPARE == Addr || CMD_QUERY_SHORT_ADDRESS == Addr || CMD_VERIFY_SHORT_ADDRESS == Addr)
                            bCtrl = 0x83;
                        else
                            bCtrl = 0xA3;

                        if (CMD_INITIALISE == Addr || CMD_RANDOMISE == Addr)
                            bRepeat = true;
                        else
                            bRepeat = false;
                    }
                    else
                    {
                        // Is Broadcast?, Yes=0xFE, No=0-127
                        if (AddrType == AT_BROADCAST)
                            bT = (byte)(0xFE);
                        else
                            bT = (byte)(Addr << 1);

                        if (!Direct)   // Ballast, Direct=True, Group/Broadcast, Direct=False
                            bT += (byte)1;

                        if (AddrType == AT_GROUP)
                            bT += (byte)(0x80);

                        // With Direct false, the repeat digit is set for commands 32..128 or
                        // whenever bForceRepeat is true. With Direct true, bForceRepeat has no
                        // effect.
                        if (!Direct && ((Cmd >= (byte)32 && Cmd <= (byte)128) || bForceRepeat)) // Force Repeat
                            bRepeat = true;
                        else
                            bRepeat = false;

                        if (!Direct && (Cmd >= 0x90 && Cmd <= 0xFD))
                            bCtrl = 0x83;
                        else
                            bCtrl = 0xA3;

                        if (AddrType == AT_BROADCAST && Addr == 0xA3)
                        {
                            bCtrl = 0xA3;
                            bT = 0xA3;
                        }
                    }

                    try
                    {
                        byteSend[0] = bCtrl;
                        byteSend[1] = 0;
                        byteSend[2] = 0;
                        byteSend[3] = 0;
                        byteSend[4] = bT;
                        byteSend[5] = Cmd;
                        crc = 0;
                        GetCrc(byteSend, ref crc, 6);
                        byteSend[6] = crc;

                        sDali += bCtrl.ToString("X2");
                        sDali += bT.ToString("X2");
                        sDali += Cmd.ToString("X2");
                        sDali += crc.ToString("X2");
                        if (bRepeat)
                            sDali += "1";
                        else
                            sDali += "0";
                        sDali += "00*";

                        nIdx = 0;
                        foreach (char s in sDali)
                            byteSend[nIdx++] = Convert.ToByte(s);

                        if (this.SendMsg(byteSend))
                        {
                            nIdx = 13;
                            for (j = 0; j < 3; j++)
                                btMsg[j] = m_In[nIdx++];
                            uRet = 1;
                        }
                    }
                    catch (System.Exception x)
                    {
                        uRet = 0;
                        System.Console.WriteLine(x.Message);
                    }
                }

                // Returns without DaliSend's closing pause, so a caller sending in a tight loop
                // gets no built-in gap.
                return uRet;
            }
        }

         /// <summary>
         /// Sends controller command 041 with a nine-character payload. Returns 1 unless an
         /// exception occurs; the SendMsg result is not checked.
         /// </summary>
         public uint PrimePoint(byte Addr, byte Flags, byte PartID, byte DeviceID)
         {
             byte[] byteTx = new byte[22];
             uint uRet = 1;
             string sDali;
             int i = 0;


             // Payload is a three-digit decimal address, then Flags, PartID and DeviceID as two
             // hex digits each. For example, Addr 7, Flags 0x80, PartID 1, DeviceID 2 gives
             // '007800102'.
             sDali = "$000041009";
             try
             {
                 sDali += Addr.ToString("000");
                 sDali += Flags.ToString("X2");
                 sDali += PartID.ToString("X2");
                 sDali += DeviceID.ToString("X2");
                 sDali += "00*";

                 i = 0;
                 foreach (char s in sDali)
                     byteTx[i++] = Convert.ToByte(s);

                 this.SendMsg(byteTx);
             }
             catch
             {
                 uRet = 0;
             }

             return uRet;
         }
         /// <summary>
         /// Sends controller command 125. Unlike PrimePoint, it returns 0 when SendMsg gets no
         /// reply.
         /// </summary>
         public uint PrimeArea(byte Addr, string Areas)
         {
             byte[] byteTx = new byte[33];
             uint uRet = 1;
             string sDali;
             int i = 0;

             sDali = "$000125019";
             try
             {
                 sDali += Addr.ToString("000");
                 // The length field is fixed at 019, so Areas is expected to be 16 characters.
                 // Anything longer than 16 overruns the 33-byte buffer; the exception is caught
                 // and the method returns 0.
                 sDali += Areas;
                 sDali += "00*";

                 i = 0;
                 foreach (char s in sDali)
                     byteTx[i++] = Convert.ToByte(s);

                 if (!SendMsg(byteTx))
                 {
                     uRet = 0;
                 }
             }
             catch
             {
                 uRet = 0;
             }

             return uRet;
         }
         /// <summary>
         /// Sends controller command 153: a three-digit address, Count and Flags in hex, then
         /// Values. With the fixed length 167, Values is expected to be 160 characters. The
         /// 200-byte buffer pads the frame with zero bytes, and Values beyond 180 characters makes
         /// it throw and return 0.
         /// </summary>
         public uint PrimeList(byte Addr, byte Count, byte Flags, string Values)
         {
             byte[] byteTx = new byte[200];
             uint uRet = 1;
             string sDali;
             int i = 0;


             sDali = "$000153167";
             try
             {
                 sDali += Addr.ToString("000");
                 sDali += Count.ToString("X2");
                 sDali += Flags.ToString("X2");
                 sDali += Values;
                 sDali += "00*";

                 i = 0;
                 foreach (char s in sDali)
                     byteTx[i++] = Convert.ToByte(s);

                 this.SendMsg(byteTx);
             }
             catch
             {
                 uRet = 0;
             }

             return uRet;
         }
         /// <summary>
         /// Sends controller command 091 with a three-digit ID and Steps. The fixed length 067
         /// implies 64 characters of Steps, which fills 80 of the 81 buffer bytes.
         /// </summary>
         public uint PrimeSeq(byte ID, string Steps)
         {
             byte[] byteTx = new byte[81];
             uint uRet = 1;
             string sDali;
             int i = 0;


             sDali = "$000091067";
             try
             {
                 sDali += ID.ToString("000");
                 sDali += Steps;
                 sDali += "00*";

                 i = 0;
                 foreach (char s in sDali)
                     byteTx[i++] = Convert.ToByte(s);

                 this.SendMsg(byteTx);
             }
             catch
             {
                 uRet = 0;
             }

             return uRet;
         }
         /// <summary>
         /// Sends controller command 071. The payload is the three-digit ID, bEnabled in decimal,
         /// then year, month, day and day count as two digits each: 12 characters when bEnabled is
         /// a single digit, which fills the 25-byte buffer exactly. Errors print their stack trace
         /// and return 0.
         /// </summary>
         public uint PrimeHolidays(byte ID, byte bEnabled, byte Year, byte Month, byte Day, byte Days)
         {
             byte[] byteTx = new byte[25];
             uint uRet = 1;
             string sDali;
             int i = 0;


             sDali = "$000071012";
             try
             {
                 sDali += ID.ToString("000");
                 // Formatted without a pattern, so values of 10 or more add a character and throw
                 // once the buffer is full.
                 sDali += bEnabled.ToString();
                 sDali += Year.ToString("00");
                 sDali += Month.ToString("00");
                 sDali += Day.ToString("00");
                 sDali += Days.ToString("00");
                 sDali += "00*";

                 i = 0;
                 foreach (char s in sDali)
                     byteTx[i++] = Convert.ToByte(s);

                 this.SendMsg(byteTx);
             }
             catch (Exception x)
             {
                 uRet = 0;
                 System.Console.WriteLine(x.StackTrace);
             }

             return uRet;
         }
         /// <summary>
         /// Sends controller command 061 with a 31-character timer record. Returns 1 unless an
         /// exception occurs, even when SendMsg gets no reply, because uRet starts at 1.
         /// </summary>
         public uint PrimeTimers(byte ID, byte bEnabled, byte Year, byte Month, byte Day, byte Days, byte Mask, long Time, byte Type, long End, long Period)
         {
             byte[] byteTx = new byte[45];
             uint uRet = 1;
             string sDali;
             int i = 0;


             sDali = "$000061031";
             try
             {
                 sDali += ID.ToString("000");
                 sDali += bEnabled.ToString();
                 sDali += Year.ToString("00");
                 sDali += Month.ToString("00");
                 sDali += Day.ToString("00");
                 sDali += Days.ToString("00");
                 // A literal '0' separates the date fields from the two-hex-digit Mask.
                 sDali += "0";
                 sDali += Mask.ToString("X2");
                 // Time, End and Period take at least five hex digits each, e.g. Time 3600 becomes
                 // '00E10'. Values of 0x100000 or more widen the field.
                 sDali += Time.ToString("X5");
                 sDali += Type.ToString("0");
                 sDali += End.ToString("X5");
                 sDali += Period.ToString("X5");
                 sDali += "00*";

                 i = 0;
                 foreach (char s in sDali)
                     byteTx[i++] = Convert.ToByte(s);

                 if (this.SendMsg(byteTx))
                 {
                     uRet = 1;
                 }

             }
             catch
             {
                 uRet = 0;
             }

             return uRet;
         }

        /// <summary>
        /// Sends controller command 045 with the one-based loop number, so Loop 0 sends
        /// '$000045001100*'. A Loop of 9 or more formats to two digits, overruns the 14-byte buffer
        /// and returns 0.
        /// </summary>
        public uint ClearPoints(int Loop)
         {
             byte[] byteTx = new byte[14];
             uint uRet = 1;
             string sDali;
             int i = 0;

             Loop++;
             sDali = "$000045001" + Loop.ToString("0") + "00*";
             try
             {
                 i = 0;
                 foreach (char s in sDali)
                     byteTx[i++] = Convert.ToByte(s);
 
                 this.SendMsg(byteTx);
             }
             catch
             {
                 uRet = 0;
             }

             return uRet;
         }
         /// <summary>
         /// Sends controller command 002 with year, month, day, hour, minute and second as two
         /// decimal digits each. The buffer is sized from the string, and errors are ignored.
         /// </summary>
         public void SetClock(int ControllerID, byte Year, byte Month, byte Day, byte Hour, byte Min, byte Sec)
         {
             byte[] byteTx;
             string sDali;
             int i = 0;


             sDali = "$";
             sDali += ControllerID.ToString("000");
             sDali += "002014";
             sDali += Year.ToString("00");
             sDali += Month.ToString("00");
             sDali += Day.ToString("00");
             sDali += Hour.ToString("00");
             sDali += Min.ToString("00");
             sDali += Sec.ToString("00");
             sDali += "00*";
             byteTx = new byte[sDali.Length];
             try
             {
                 i = 0;
                 foreach (char s in sDali)
                     byteTx[i++] = Convert.ToByte(s);
 
                 this.SendMsg(byteTx);
             }
             catch
             {
             }
         }
        /// <summary>
        /// Sends controller command 008 and decodes the reply from position 12 as seven two-digit
        /// decimal fields, then a raw Flags byte at 26. All outputs are zero when there is no
        /// reply.
        /// </summary>
        public bool ReadClock(int nControllerID, out byte Year, out byte Month, out byte Day, out byte Hour, out byte Min, out byte Sec, out byte Standard, out byte Flags)
         {
             byte[] byteSnd;
             bool bRet = false;
             string sDali;
             int i = 0;

             Year = 0;
             Month = 0;
             Day = 0;
             Hour = 0;
             Min = 0;
             Sec = 0;
             Standard = 0;
             Flags = 0;

             sDali = "$" + nControllerID.ToString("000") + "00800000*";
             byteSnd = new byte[sDali.Length];
             try
             {
                 i = 0;
                 foreach (char s in sDali)
                     byteSnd[i++] = Convert.ToByte(s);
 
                 // m_In is always 120 bytes, so only the SendMsg result decides this branch.
                 if (this.SendMsg(byteSnd) && m_In.Length >= 27)
                 {
                     // Each field is two ASCII digits. For example, "24" at 12..13 gives Year 24,
                     // and the next field starts two positions later.
                     i = 12;
                     Year = ExtractNumber(m_In, i);      // Year
                     i += 2;
                     Month = ExtractNumber(m_In, i);     // Month
                     i += 2;
                     Day = ExtractNumber(m_In, i);       // Day
                     i += 2;
                     Hour = ExtractNumber(m_In, i);      // Hour
                     i += 2;
                     Min = ExtractNumber(m_In, i);       // Min
                     i += 2;
                     Sec = ExtractNumber(m_In, i);       // Sec
                     i += 2;
                     Standard = ExtractNumber(m_In, i);  // Standard
                     i += 2;
                     // Flags is the raw byte at position 26, not converted from ASCII.
                     Flags = m_In[i];                    // Flags
                     bRet = true;
                 }
             }
             catch
             {
                 bRet = false;
             }
             return bRet;
         }
         /// <summary>
         /// Uses the same clock request and reply layout as ReadClock, but keeps only bit 1 of the
         /// flags byte. For example, flags 0x03 gives (0x03 &amp; 0x02) &gt;&gt; 1 = 1, which means
         /// run mode.
         /// </summary>
         public bool ReadRunStatus(int controllerId, out bool isRunMode)
         {

             string sDali = "$" + controllerId.ToString("000") + "00800000*";
             byte[] byteSnd = new byte[sDali.Length];
             
             
             try
             {
                 var i = 0;
                 foreach (char s in sDali)
                     byteSnd[i++] = Convert.ToByte(s);

                 if (this.SendMsg(byteSnd) && m_In.Length >= 27)
                 {
                     i = 12;
                     var year = ExtractNumber(m_In, i);      // Year
                     i += 2;
                     var month = ExtractNumber(m_In, i);     // Month
                     i += 2;
                     var day = ExtractNumber(m_In, i);       // Day
                     i += 2;
                     var hour = ExtractNumber(m_In, i);      // Hour
                     i += 2;
                     var minute = ExtractNumber(m_In, i);       // Min
                     i += 2;
                     var second = ExtractNumber(m_In, i);       // Sec
                     i += 2;
                     var standard = ExtractNumber(m_In, i);  // Standard
                     i += 2;
                     var flags = m_In[i];                    // Flags
                     // The other decoded fields are computed only to step the offset to the flags
                     // byte.
                     isRunMode = ((flags & 0x02) >> 1) == 1;                   
                     return true;
                 }
             }
             catch{}
             isRunMode = false;
             return false;
         }
        /// <summary>
        /// Reads the 16-point bank that contains Point and decodes that point's six-hex-digit
        /// entry. The out values keep 1, 0 and 0xFF when the bank read fails. The return value
        /// stays false in every case.
        /// </summary>
        public bool ReadPoint(int Point, out byte Comms, out byte Status, out byte Level)
         {
             int i, j;
             string s;
             bool bRet = false;
             
             Comms = 1;
             Status = 0;
             Level = 0xFF;

             // Bank is Point / 16 + 1 and the offset is (Point % 16) * 6. For example, Point 37
             // reads bank 3 at characters 30..35.
             i = Point / 16;
             j = Point - (i * 16);
             j *= 6;
             i++;
             if (ReadPoints(i, out s))
             {
                 s = s.Substring(j, 6);
                 Comms = byte.Parse(s.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);		// Read Comms
                 Status = byte.Parse(s.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                 Level = byte.Parse(s.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
             }

             // bRet is never set to true, so success has to be judged from the out values.
             return bRet;
         }
        /// <summary>
        /// Decodes all 16 entries of the bank containing Point into arrays of comms, status and
        /// level. The arrays stay zero-filled when the read fails, and the method returns false in
        /// every case.
        /// </summary>
        public bool ReadBank(int Point, out byte[] Comms, out byte[] Status, out byte[] Level)
         {
             int i, j;
             string s, sPoint;
             bool bRet = false;

             Comms = new byte[16];
             Status = new byte[16];
             Level = new byte[16];
             
             i = Point / 16;
             j = Point - (i * 16);
             j *= 6;
             i++;
             if (ReadPoints(i, out s))
             {
                 // j is reset here, so the per-point offset computed above is not used; entries
                 // are read from characters j * 6 for j = 0..15.
                 j = 0;
                 for (; j < 16; j++)
                 {
                     sPoint = s.Substring(j * 6, 6);
                     Comms[j] = byte.Parse(sPoint.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);		// Read Comms
                     Status[j] = byte.Parse(sPoint.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                     Level[j] = byte.Parse(sPoint.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                 }
             }
             

             return bRet;
         }
         /// <summary>
         /// Sends controller command 044 for a three-digit bank number and returns the 96
         /// characters at reply positions 15..110 (16 points × 6 hex digits). The 120-byte send
         /// buffer sends zero bytes after the 16-character frame.
         /// </summary>
         public bool ReadPoints(int nBank, out string sData)
         {
             byte[] byteSnd = new byte[120];
             bool bRet = false;
             string sDali;
             int i = 0;

             sDali = "$000044003" + nBank.ToString("000") + "00*";
             sData = string.Empty;
             try
             {   
                 i = 0;
                 foreach (char s in sDali)
                     byteSnd[i++] = Convert.ToByte(s);
 
                 if (SendMsg(byteSnd))
                 {
                     // Always true since m_In is 120 bytes. bRet follows SendMsg alone, so stale
                     // buffer contents can be returned if the reply was short.
                     if (m_In.Length >= (96 + 15))
                     {
                         for (i = 15; i < (96 + 15); i++)
                         {
   
                             sData += Convert.ToChar(m_In[i]);
                         }
                     }
                     bRet = true;
                 }
             }
             catch
             {
                 bRet = false;
             }

             return bRet;
         }
         /// <summary>
         /// Sends controller command 126 for a bank and splits reply characters 15..78 into 16
         /// four-character slices. Each slice goes to a new GroupInfo through Prime.
         /// </summary>
         public bool ReadGroups(int nBank, out GroupInfo[] Groups)
         {
             byte[] byteSnd=new byte[120];
             bool bRet = false;
             string sDali;
             int i = 0;
             string sSub;
             string sData;

             Groups = new GroupInfo[16];

             sDali = "$000126003" + nBank.ToString("000") + "00*";
             sData = string.Empty;

             try
             {
                 i = 0;
                 foreach (char s in sDali)
                     byteSnd[i++] = Convert.ToByte(s);
                 
                 if (this.SendMsg(byteSnd))
                 {
                     if (m_In.Length >= 79)
                     {
                         // 64 characters correspond to 16 slices of 4.
                         for (i = 15; i < 79; i++)
                         {
   
                             sData += Convert.ToChar(m_In[i]);
                         }
                     }
                     i = 0;
                     // Any exception from Substring or Prime lands in the catch and returns false.
                     // Groups may then hold some filled entries and some nulls.
                     for (int j = 0; j < 16; j++)
                     {
                         i = j * 4;
                         sSub = sData.Substring(i, 4);
                         Groups[j] = new GroupInfo();
                         Groups[j].Prime(sSub);
                     }
                     bRet = true;
                 }

             }
             catch
             {
                 bRet = false;
             }

             return bRet;
         }
         /// <summary>
         /// Sends controller command 042 for a bank and reads 16 five-hex-digit counters from reply
         /// characters 15..94. For example, '0012C' parses to 300.
         /// </summary>
         public bool ReadLampHours(int nBank, out long[] lHours)
         {
             byte[] byteSnd = new byte[97];
             bool bRet = false;
             string sDali;
             int i = 0;
             string sSub;
             string sData;

             lHours = new long[16];

             sDali = "$000042003" + nBank.ToString("000") + "00*";
             sData = string.Empty;

             try
             {
                 i = 0;
                 foreach (char s in sDali)
                     byteSnd[i++] = Convert.ToByte(s);
                 
                 
                 if (this.SendMsg(byteSnd))
                 {
                     if (m_In.Length >= (90))
                     {
                         for (i = 15; i < (80 + 15); i++)
                         {
                             sData += Convert.ToChar(m_In[i]);
                         }
                     }
                     i = 0;
                     for (int j = 0; j < 16; j++)
                     {
                         i = j * 5;
                         sSub = sData.Substring(i, 5);
                         // A non-hex character throws; the catch returns false with the earlier
                         // entries already filled.
                         lHours[j] = long.Parse(sSub, System.Globalization.NumberStyles.HexNumber);
                     }
                     bRet = true;
                 }

             }
             catch
             {
                 bRet = false;
             }

             return bRet;
         }
         /// <summary>
         /// Reads one memory byte from a ballast in three DALI sends. Location goes through the
         /// special data transfer register command, nBank through special command 0xC3, then
         /// command 0xC5 is addressed to the ballast. A negative Location or nBank skips that step.
         /// Returns true with btValue from reply byte 1 when the final send gets a reply.
         /// </summary>
         public bool ReadDaliMemory(byte bytAddress, int nBank, int Location, out byte btValue)
         {
             bool bRetVal = false;
             btValue = 0;
             
             try
             {
                 byte[] btMsg;
                 // DaliSend's AT_COMMAND branch puts 0xA3 in the address byte and Location in the
                 // data byte, with control byte 0xA3.
                 if (Location >= 0)
                     DaliSend(AT_COMMAND, CMD_DATA_TRANSFER_REGISTER, true, (byte)Location, out btMsg);
                 if (nBank >= 0)
                     DaliSend(AT_COMMAND, 0xC3, true, (byte)nBank, out btMsg);

                 // With Direct false, ballast 4 gives address (4 << 1) + 1 = 0x09. Since 0xC5 is
                 // in 0x90..0xFD, the control byte is 0x83.
                 if (DaliSend(AT_BALLAST, bytAddress, false, 0xC5, out btMsg) == 1)
                 {
                     bRetVal = true;
                     btValue = btMsg[1];
                 }
                 else
                     bRetVal = false;
             }
             catch
             {
                 bRetVal = false;
             }

             return bRetVal;
         }


        /// <summary>
        /// Converts two ASCII digits at nPos into their value, e.g. '0','7' becomes 7. It does no
        /// range check, so non-digits give wrapped byte values.
        /// </summary>
        private byte ExtractNumber(byte[] byteString, int nPos)
        {
            byte bVal = (byte)((byteString[nPos] - (byte)48) * 10);
            bVal += (byte)(byteString[nPos + 1] - (byte)48);
            return bVal;
        }

        /// <summary>
        /// Encodes the text as ASCII and goes through the byte overload, including its lock and
        /// timeout.
        /// </summary>
        public bool SendMsg(string message)
        {

            byte[] byteSend = System.Text.Encoding.ASCII.GetBytes(message);
            return SendMsg(byteSend);
        }


        /// <summary>
        /// Writes the whole array, including any zero padding, then polls until data is available
        /// or the wait runs out. Returns true only after one Read into m_In. Any exception closes
        /// the stream and client and returns false, after which IsOpen reports false.
        /// </summary>
        public bool SendMsg(byte[] byteMsg)
        {
            TimeSpan tsSpan;
            DateTime dtTimeout = DateTime.Now;
            bool bRet = false;
            bool bStay = true;

            lock (_SyncRoot)
            {
                try
                {
                    // netStream is used directly, so calling this before a successful Open throws
                    // and goes to the close-everything catch.
                    netStream.Write(byteMsg, 0, byteMsg.Length);

                    // The loop polls without sleeping, so the thread stays busy for the whole
                    // wait.
                    while (bStay)
                    {
                        // Check to see if any data is available

                        if (netStream.DataAvailable)
                        {
                            // The 50 ms pause lets more of the reply arrive before the single
                            // Read. Data arriving later stays in the stream for the next drain or
                            // reply.
                            Thread.Sleep(50);
                            netStream.Read(m_In, 0, m_In.Length);
                            m_DataIn = DateTime.Now;
                            bStay = false;
                            bRet = true;


                        }

                        tsSpan = DateTime.Now.Subtract(dtTimeout);

                        // Uses the Seconds component of the elapsed TimeSpan, so the loop ends
                        // once it reads 11 or more.
                        if (tsSpan.Seconds > 10)
                        {
                            bStay = false;

                        }

                    }
                }
                catch (Exception ex)
                {
                    // Nested try so a failure while closing cannot escape the method.
                    try
                    {
                        netStream.Close();
                        tcpClient.Close();
                    }
                    catch (Exception ex2)
                    {
                    }
                    
                }
            }

            return bRet;
        }

        /// <summary>
        /// ASCII-encodes the text and returns the reply through the byte overload.
        /// </summary>
        public bool WriteMsg(string message, out byte[] byteOut)
        {
            byte[] byteSend = System.Text.Encoding.ASCII.GetBytes(message);
            return WriteMsg(byteSend, out byteOut);
        }

        /// <summary>
        /// Same send and wait as SendMsg, but returns a copy of exactly the bytes read, so callers
        /// do not see stale m_In contents. byteOut stays null when no reply arrives.
        /// </summary>
        public bool WriteMsg(byte[] byteMsg, out byte[] byteOut)
        {
            TimeSpan tsSpan;
            DateTime dtTimeout = DateTime.Now;
            bool bRet = false;
            bool bStay = true;
            byteOut = null;
            int nCount, i;

            lock (_SyncRoot)
            {
                try
                {
                    netStream.Write(byteMsg, 0, byteMsg.Length);

                    while (bStay)
                    {
                        // Check to see if any data is available

                        if (netStream.DataAvailable)
                        {
                            Thread.Sleep(50);
                            nCount = netStream.Read(m_In, 0, m_In.Length);
                            m_DataIn = DateTime.Now;
                            bStay = false;
                            // nCount is the number of bytes that Read actually returned, which can
                            // be fewer than the full reply.
                            byteOut = new byte[nCount];
                            for (i = 0; i < nCount; i++)
                                byteOut[i] = m_In[i];

                            bRet = true;
                        }

                        tsSpan = DateTime.Now.Subtract(dtTimeout);

                        if (tsSpan.Seconds > 10)
                        {
                            bStay = false;

                        }

                    }
                }
                catch (Exception ex)
                {
                    // Unlike SendMsg, these close calls are not wrapped, so an exception from them
                    // leaves the method.
                    netStream.Close();
                    tcpClient.Close();
                }
            }

            return bRet;
        }

        /// <summary>
        /// The checksum is the XOR of the first nLen bytes, written to cCRC; nothing else in the
        /// array is touched. For bytes 0xA3, 0, 0, 0, 0x0B, 0x05 it gives 0xAD.
        /// </summary>
        public void GetCrc(byte[]szString, ref byte cCRC,int nLen)
        {
            int i;
	        byte cTemp = 0;

	        for(i=0;i<nLen;i++)
		        cTemp ^= szString[i];

	        cCRC = cTemp;
        }

        /// <summary>
        /// Asks WMI for network adapter configurations and keeps the MacAddress of the first one
        /// with IPEnabled set, with colons removed. Returns an empty string if none qualifies.
        /// </summary>
        private string GetMACAddress()
        {
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mc.GetInstances();
            string MACAddress = String.Empty;
            foreach (ManagementObject mo in moc)
            {
                if (MACAddress == String.Empty)  // only return MAC Address from first card
                {
                    // Only the first IP-enabled adapter counts, because MACAddress is no longer
                    // empty after it.
                    if ((bool)mo["IPEnabled"] == true) MACAddress = mo["MacAddress"].ToString();
                }
                mo.Dispose();
            }

            MACAddress = MACAddress.Replace(":", "");
           
            return MACAddress;
        }
        /// <summary>
        /// Sets the licence flag by comparing the first 12 characters of the first line of
        /// DaliMon.lic with a 12-hex-digit value computed from the adapter's MAC. A missing file,
        /// empty file or short line returns false.
        /// </summary>
        private bool Validate()
        {
            byte[] byteMAC = new byte[6];
            int i, j;
            int k = 0;
            string sTmp;
            string sMac;
            string sVal;
            string skeyIn;
            try
            {
                sMac = GetMACAddress();
                // If the file cannot be opened, m_Reader stays null. ReadKey then catches the
                // error and returns an empty string, which fails the length test.
                OpenTextToFile("DaliMon.lic");
                skeyIn = ReadKey();
                CloseTextToFile();
                // ReadLine gives null at end of file; reading Length then throws, and the catch
                // returns false.
                if (skeyIn.Length < 12)
                    return false;
            }
            catch
            {
                return false;
            }
            
            sVal = string.Empty;

            // Parses the 12-digit MAC into six bytes. It runs outside the try, so it expects sMac
            // to hold at least 12 hex digits.
            for (i = 0; i < 12; i += 2)
            {
                sTmp = sMac.Substring(i, 2);
                byteMAC[k++] = byte.Parse(sTmp, System.Globalization.NumberStyles.HexNumber);
            }
            j = 55;
            // Each MAC byte is folded into a running XOR value, and every intermediate value is
            // appended as two uppercase hex digits.
            for (i = 0; i < 6; i++)
            {
                j ^= byteMAC[i];
                byteMAC[i] = (byte)j;
                sVal += byteMAC[i].ToString("X2");
            }

            // Only the first 12 characters of the line are compared, so any trailing text is
            // ignored. The comparison is case-sensitive against uppercase hex.
            skeyIn = skeyIn.Substring(0, 12);

            if (skeyIn != sVal)
                return false;

            return true;
        }

        /// <summary>
        /// Returns false and leaves m_Reader unchanged when the file cannot be opened.
        /// </summary>
        private bool OpenTextToFile(string FullPath)
        {
            bool bRet = false;

            try
            {
                m_Reader = new StreamReader(FullPath);

                bRet = true;
            }
            catch
            {
            }
            return bRet;
        }
        /// <summary>
        /// Any read error, including a null reader, gives an empty string.
        /// </summary>
        private string ReadKey()
        {
            string sData = string.Empty;

            try
            {
                sData = m_Reader.ReadLine();
            }
            catch
            {
                sData = string.Empty;
            }

            return sData;

        }

        /// <summary>
        /// Errors, such as closing a null reader, are swallowed and reported as false.
        /// </summary>
        private bool CloseTextToFile()
        {
            bool bRet = false;

            try
            {
                m_Reader.Close();
                bRet = true;

            }
            catch
            {
            }

            return bRet;
        }

        /// <summary>
        /// Sends the controller-000 version request, the same frame SystemCmd_Version builds for
        /// controller 0, and returns all 120 bytes of m_In as characters. These include any stale
        /// bytes left over from earlier replies.
        /// </summary>
        public bool ReadVersion(out string sData)
        {
            byte[] byteSnd = new byte[120];
            bool bRet = false;
            string sDali;
            int i = 0;

            sDali = "$00000100300200*";
            sData = string.Empty;
            try
            {
                i = 0;
                foreach (char s in sDali)
                    byteSnd[i++] = Convert.ToByte(s);
                
                if (this.SendMsg(byteSnd))
                {
                    if (m_In.Length > 0)
                    {
                        // Every buffer position is copied, not just the bytes read, so sData is
                        // always 120 characters on success.
                        for (i = 0; i < m_In.Length; i++)
                        {

                            sData += Convert.ToChar(m_In[i]);
                        }
                    }
                    bRet = true;
                }
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so the lock object exists before
        /// any method can use it. Clones share this same object.
        /// </summary>
        private object _SyncRoot = new object();
    }    
}
