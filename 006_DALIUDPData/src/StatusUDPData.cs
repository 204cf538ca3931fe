using System;
using System.Configuration;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Dali.Common;

namespace DALIUDPData
{
    /// <summary>
    /// Receives the status data controllers send to the data collection port (appSettings
    /// "DataCollectionPort", default 1236), passes each report to the StatusController,
    /// StatusGroups, StatusGroup or StatusPoint it names, which parses and saves it, and tells the
    /// callback manager of the change so that its subscribers on UDP 1237 hear of it.
    /// </summary>
    public class StatusUDPData
    {
        /// <summary>
        /// The kinds a report names, after StatusBase's group and point letters.
        /// </summary>
        public const char StatusTypeController = 'C';
        public const char StatusTypeGroups = 'B';

        const int PanelSize = 4;
        const int AddrSize = 2;
        const int HeaderSize = 2 + PanelSize + AddrSize;

        /// <summary>
        /// How long a receive waits before it looks at the stop flag again.
        /// </summary>
        const int ReceiveTimeoutMs = 500;

        private readonly StatusCallbackMgr m_Callbacks;
        private readonly object m_Locker = new object();
        private UdpClient m_Listener;
        private ThreadManager m_ThreadMgr;
        private Thread m_AuxMainThread;
        private bool m_ThreadStop;

        /// <summary>
        /// Raised with each report once it is saved, on the thread manager's main side.
        /// </summary>
        public event DALIDataChanged OnDataChanged;

        /// <summary>
        /// Changes are passed to the given callback manager; with none, reports are only saved.
        /// </summary>
        public StatusUDPData(StatusCallbackMgr callbacks)
        {
            m_Callbacks = callbacks;
        }

        /// <summary>
        /// The port of the "DataCollectionPort" setting, or the default when it is missing or not
        /// a number.
        /// </summary>
        public static int ConfiguredPort
        {
            get
            {
                int port;
                string setting = ConfigurationManager.AppSettings[DaliHelper.ConfigDataCollectionPort];
                return int.TryParse(setting, out port) ? port : DaliHelper.DefaultConfigDataCollectionPort;
            }
        }

        #region "Methods"
        /// <summary>
        /// Binds the port on the "ListenAddress" setting (default any address) and starts
        /// listening on the thread manager's worker. Returns false when the port can't be bound.
        /// </summary>
        public bool Connect(int port)
        {
            try
            {
                IPAddress address = IPAddress.Parse(
                    ConfigurationManager.AppSettings[DaliHelper.ConfigListenAddress] ?? DaliHelper.DefaultConfigListenAddress);

                m_Listener = new UdpClient();
                Socket s = m_Listener.Client;
                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                s.ReceiveTimeout = ReceiveTimeoutMs;
                s.Bind(new IPEndPoint(address, port));

                lock (m_Locker)
                {
                    m_ThreadStop = false;
                }

                m_ThreadMgr = new ThreadManager(1);
                m_ThreadMgr.SetRunMethod(new MethodNoParam(Listen));
                m_ThreadMgr.SetMessageReceiveMethod(new MethodWithParam(ShowDataChanged));
                m_AuxMainThread = new Thread(new ThreadStart(m_ThreadMgr.Start));
                m_AuxMainThread.Name = "Data Collection";
                m_AuxMainThread.IsBackground = true;
                m_AuxMainThread.Start();

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Data collection can't listen on port " + port.ToString(), ex);
                if (m_Listener != null)
                {
                    m_Listener.Close();
                    m_Listener = null;
                }
                return false;
            }
        }

        /// <summary>
        /// Stops listening; a report being handled is finished first.
        /// </summary>
        public void Disconnect()
        {
            lock (m_Locker)
            {
                m_ThreadStop = true;
            }

            if (m_ThreadMgr != null)
            {
                m_ThreadMgr.Stop();
            }

            if (m_AuxMainThread != null)
            {
                m_AuxMainThread.Join();
            }

            // The worker sees the stop flag within one receive timeout.
            while (m_ThreadMgr != null && m_ThreadMgr.ThreadCount > 0)
            {
                Thread.Sleep(50);
            }

            if (m_Listener != null)
            {
                m_Listener.Close();
            }
        }

        private bool Stopping
        {
            get
            {
                lock (m_Locker)
                {
                    return m_ThreadStop;
                }
            }
        }

        /// <summary>
        /// A datagram that fails to parse or save is dropped and the loop goes on; only the stop
        /// flag or a closed socket ends it.
        /// </summary>
        private void Listen()
        {
            while (!Stopping)
            {
                string sMsg;
                try
                {
                    IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                    byte[] bytes = m_Listener.Receive(ref sender);
                    sMsg = Encoding.ASCII.GetString(bytes, 0, bytes.Length);
                }
                catch (SocketException)
                {
                    // The receive timeout, or an error of a single datagram.
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }

                try
                {
                    if (Parse(sMsg))
                    {
                        m_ThreadMgr.SendMessageToMain(sMsg);
                    }
                    else
                    {
                        DaliLogger.Warn("Data collection dropped: " + sMsg);
                    }
                }
                catch (Exception ex)
                {
                    DaliLogger.Error("Data collection dropped: " + sMsg, ex);
                }
            }
        }

        /// <summary>
        /// One status report per datagram, ASCII, framed like the controller's other messages:
        ///
        ///     '$' KIND PANEL ADDR DATA '*'
        ///
        /// KIND is one letter naming what the report is about, PANEL the controller id (4 hex),
        /// ADDR an address (2 hex; 0 to 63 line A, 64 and up line B), and DATA the hex text the
        /// Prime method of that kind parses:
        ///
        ///     'C' controller  DATA = error count (4 hex); ADDR is 00             StatusController
        ///     'B' group bank  DATA = 16 x (status 2 hex, timer 2 hex), groups 1   StatusGroups
        ///                     to 16 of the line ADDR is on
        ///     'G' group       DATA = status (2 hex), timer (2 hex); ADDR is the   StatusGroup
        ///                     group address, zero-based (ADDR 02 is GA03)
        ///     'P' point       DATA = DALI status (2 hex), level (2 hex), run      StatusPoint
        ///                     hours (4 hex); ADDR is the ballast address
        ///
        /// For example "$G00C8028100*" is group GA03 of controller 200, status 81 (enabled, on),
        /// timer 00.
        /// A datagram of another kind or length, without its '$' and '*', or with a field that is
        /// not hex, is dropped. Returns true when the report was saved.
        /// </summary>
        private bool Parse(string sMsg)
        {
            if (sMsg.Length < HeaderSize + 1 || sMsg[0] != '$' || sMsg[sMsg.Length - 1] != '*')
            {
                return false;
            }

            char kind = sMsg[1];
            string data = sMsg.Substring(HeaderSize, sMsg.Length - HeaderSize - 1);
            int panel;
            int addr;
            if (!TryParseHex(sMsg.Substring(2, PanelSize), out panel) ||
                !TryParseHex(sMsg.Substring(2 + PanelSize, AddrSize), out addr) ||
                !IsHex(data))
            {
                return false;
            }

            StatusBase status;
            int dataSize;
            switch (kind)
            {
                case StatusTypeController:
                    status = new StatusController();
                    dataSize = 4;
                    break;

                case StatusTypeGroups:
                    status = new StatusGroups();
                    dataSize = 16 * 4;
                    break;

                case StatusBase.StatusTypeGroup:
                    status = new StatusGroup();
                    dataSize = 4;
                    break;

                case StatusBase.StatusTypePoint:
                    status = new StatusPoint();
                    dataSize = 8;
                    break;

                default:
                    return false;
            }

            if (data.Length != dataSize)
            {
                return false;
            }

            // False when the controller, group or point is not in the database.
            if (!status.Prime(panel, (byte)addr, data))
            {
                return false;
            }

            // StatusGroups saves each group of the bank as Prime parses it.
            if (kind != StatusTypeGroups)
            {
                status.Save();
            }

            CallbackItem item = status.ExtractCallback();
            if (item != null && m_Callbacks != null)
            {
                m_Callbacks.Update(item);
            }

            return true;
        }

        private static bool TryParseHex(string s, out int value)
        {
            return int.TryParse(s, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
        }

        private static bool IsHex(string s)
        {
            foreach (char c in s)
            {
                if (!Uri.IsHexDigit(c))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Exceptions from subscribers are swallowed, as for trace text.
        /// </summary>
        private void ShowDataChanged(string sMsg)
        {
            try
            {
                if (OnDataChanged != null)
                {
                    OnDataChanged(sMsg);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
