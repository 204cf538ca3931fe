/*
 * Receives UDP trace datagrams on port 1234, turns each into a trace object chosen by its type
 * code, saves it to the trace history and passes its text to OnTraceString subscribers. Connect
 * binds the socket and starts a helper thread that has a ThreadManager run Listen and hand posted
 * messages to ShowTraceData. Parse sends each rendered line through SendMessageToMain. Disconnect
 * sets the stop flag under the shared lock, stops the manager and closes the socket.
 */
using System;
using System.Linq;
using System.Text;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Dali.Common;
using Dali.Data;

namespace DALIUDPData
{
    public class TraceUDPData
    {
        #region "Variables"
        /// <summary>
        /// The listen address comes from the application settings, falling back to the helper's
        /// default when the key is absent; the port is always 1234.
        /// </summary>
        IPEndPoint listenerIP = new IPEndPoint(IPAddress.Parse(
            ConfigurationManager.AppSettings[DaliHelper.ConfigListenAddress] ?? DaliHelper.DefaultConfigListenAddress), 1234);
        private static IPAddress GroupAddress = IPAddress.Parse(
            ConfigurationManager.AppSettings[DaliHelper.ConfigBroadcastAddress] ?? DaliHelper.DefaultConfigBroadcastAddress);
        /// <summary>
        /// Static, so all instances share it; it guards the stop flag read by Listen and written by
        /// Disconnect.
        /// </summary>
        private static object m_Locker = new object();
        public UdpClient listener;

        ThreadManager _ThreadMgr;
        System.Threading.Thread _AuxMainThread;

        int m_Day;
        int m_Month;
        int m_Year;
        int m_Hour;
        int m_Min;
        int m_Sec;
        int m_Panel;
        int m_TransID;
        int m_TraceType;
        bool m_ThreadStop;

        /// <summary>
        /// When true, each parsed trace's text is forwarded for display; saving happens either way.
        /// </summary>
        bool m_ShowTrace = true;
        int[] m_Param = new int[10];
        #endregion

        public event TraceTextEventHandler OnTraceString;
        Dali.Data.TraceHistory m_DB = new Dali.Data.TraceHistory();
        
        #region "Methods"
        public bool Connect()
        {
            bool success = false;
            
            try
            {
                listener = new UdpClient();

                // Address reuse is set before Bind so other sockets can bind the same port. Any
                // failure here, including a bind error, is printed and reported by returning
                // false.
                listener.EnableBroadcast = true;
                Socket s = listener.Client;
                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                
                s.Bind(listenerIP);

                _ThreadMgr = new ThreadManager(1);
                _AuxMainThread = new Thread(new ThreadStart(StartThreadMgr));
                _AuxMainThread.Name = "Thread Manager";
                _AuxMainThread.Start();

                success = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return success;
        }

        public void Disconnect()
        {                      
            try
            {
                // Listen reads this flag only after each receive returns, so setting it alone does
                // not end a loop that is blocked waiting for a datagram.
                lock (m_Locker)
                {
                    m_ThreadStop = true;
                }

                System.Threading.Thread.Sleep(1000);

                if (_ThreadMgr != null)
                {
                    _ThreadMgr.Stop();
                }

                // Closing the socket makes a pending or later receive fail; Receive swallows that
                // error, and Listen then sees the flag and leaves its loop. Errors during shutdown
                // are ignored.
                listener.Close();
            }
            catch (Exception)
            {
            }
        }

        private void StartThreadMgr()
        {
            try
            {
                // Runs on the helper thread started by Connect. It registers Listen as the work
                // method and ShowTraceData as the receiver for posted messages, then starts the
                // manager; exceptions are discarded.
                MethodNoParam RunMM = new MethodNoParam(Listen);
                MethodWithParam ReceiveFromMain = new MethodWithParam(this.ShowTraceData);
                _ThreadMgr.SetRunMethod(RunMM);
                _ThreadMgr.SetMessageReceiveMethod(ReceiveFromMain);
                _ThreadMgr.Start();
            }
            catch (Exception)
            {
            }
        }

        private void Listen()
        {
            bool keepGoing = true;

            while (keepGoing)          
            {
                try
                {
                    Receive(listener);
                    
                    lock (m_Locker)
                    {
                        if (m_ThreadStop)
                        {
                            keepGoing = false;
                        }
                    }
                }
                catch
                {
                    break;
                }
            }
        }

        private void Receive(UdpClient listener)
        {
            IPEndPoint groupEP = new IPEndPoint(IPAddress.Any, 0);

            try
            {
                byte[] bytes = listener.Receive(ref groupEP);
                // Bytes are decoded as ASCII. A datagram shorter than five characters makes the
                // console Substring throw, so it is dropped before Parse; receive errors are
                // swallowed.
                string sMsg = System.Text.Encoding.ASCII.GetString(bytes, 0, bytes.Length);
                Console.WriteLine("Msg= " + sMsg.Substring(0, 5));                
                Console.WriteLine("*");
                Parse(sMsg);
            }
            catch (Exception)
            {                
            }
        }

        private bool Parse(string sMsg)
        {
            int offset = 1;
            int offsetIncrease;
            int uDayOfMonth;
            int uMonth;
            int uYear;
            int uHour;
            int uMinute;
            int uSecond;
            int uPanelID; 
            int uTransID;
            int uTraceType;            
            string sData;
            DateTime timeStamp;
            TraceBase trace = null;

            try
            {
                // After the marker come day, month, year, hour, minute and second as two hex
                // digits each. Then follow the panel id (two hex digits for @, four for #), a
                // four-digit decimal transaction id and a two-digit hex trace type; the rest is
                // trace data, starting at index 21 for @ and 23 for #. Other first characters are
                // ignored, and an empty message throws and is caught below.
                if ((sMsg[0] == '@') || (sMsg[0] == '#'))
                {
                    if (sMsg[0] =='#')
                    {
                        offsetIncrease = 4;
                    }
                    else
                    {
                        offsetIncrease = 2;
                    }
                    
                    //  Get Day
                    uDayOfMonth = int.Parse(sMsg.Substring(offset, 2), System.Globalization.NumberStyles.HexNumber);
                    offset = offset + 2;

                    //  Get Month
                    uMonth = int.Parse(sMsg.Substring(offset, 2), System.Globalization.NumberStyles.HexNumber);
                    offset = offset + 2;

                    //  Get Year
                    uYear = int.Parse(sMsg.Substring(offset, 2), System.Globalization.NumberStyles.HexNumber);
                    offset = offset + 2;

                    //  Get Hour
                    uHour = int.Parse(sMsg.Substring(offset, 2), System.Globalization.NumberStyles.HexNumber);
                    offset = offset + 2;
                    
                    //  Get Minute
                    uMinute = int.Parse(sMsg.Substring(offset, 2), System.Globalization.NumberStyles.HexNumber);
                    offset = offset + 2;

                    //  Get Second
                    uSecond = int.Parse(sMsg.Substring(offset, 2), System.Globalization.NumberStyles.HexNumber);
                    offset = offset + 2;

                    //  Get PanelID
                    uPanelID = int.Parse(sMsg.Substring(offset, offsetIncrease), System.Globalization.NumberStyles.HexNumber);
                    offset = offset + offsetIncrease;

                    //  Get TransID
                    uTransID = int.Parse(sMsg.Substring(offset, 4));
                    offset = offset + 4;

                    //  Get TraceType
                    uTraceType = int.Parse(sMsg.Substring(offset, 2), System.Globalization.NumberStyles.HexNumber);
                    offset = offset + 2;                   

                    //  Get Trace Data
                    sData = sMsg.Substring(offset);

                    // Types 1 and 3 to 8 map to trace classes; type 2 and any other code leave
                    // trace null, so the message is neither saved nor shown.
                    switch (uTraceType)
                    {
                        case 1:
                            trace = new TraceGroup();
                        break;

                        case 3:
                            trace = new TraceTimer();                            
                        break;

                        case 4:
                            trace = new TraceSystem();
                        break;

                        case 5:
                            trace = new TraceInput();
                        break;

                        case 6:
                            trace = new TraceBallast();
                        break;

                        case 7:
                            trace = new TraceOutput();
                        break;

                        case 8:
                            trace = new TraceMsg();
                        break;
                    }

                    if (trace != null)
                    {
                        // Adds 2000 to the year field; an impossible date makes the DateTime
                        // constructor throw, and the message is logged and dropped.
                        timeStamp = new DateTime(uYear + 2000, uMonth, uDayOfMonth, uHour, uMinute, uSecond);
                        trace.Prime(timeStamp, uPanelID, uTransID, uTraceType, sData);

                        // Saved before rendering, so traces are stored even when display is off;
                        // an empty rendered string is not forwarded.
                        trace.Save(m_DB);

                        if (m_ShowTrace)
                        {
                            string ret = trace.ToString();
                            if (ret.Length > 0)
                            {
                                _ThreadMgr.SendMessageToMain(ret);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            // Every path returns true, including those that failed to parse.
            return true;
        }

        private void ShowTraceData(string text)
        {
            try
            {
                // Reached through the thread manager's receive callback. It raises the event when
                // there are subscribers, then echoes the text to the console; a handler's
                // exception is swallowed and also skips the echo.
                if (OnTraceString != null)
                {
                    OnTraceString(this, new TraceTextEventArgs(text));
                }

                Console.WriteLine(text);
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }

    /// <summary>
    /// Declares a callback signature taking one message string.
    /// </summary>
    public delegate void ShowTraceData(string sMsg);
}
