/*
 * Finds controllers on the network over UDP: a command goes out either as one broadcast or to each
 * address in a range, and a background thread bound to port 1235 collects the replies. TryLock
 * lets only one run proceed at a time through the IsBusy flag. In this class only
 * OnDiscoveryCompleted clears that flag, and it is raised at once when a start fails, or by the
 * listener thread when it stops. Each reply with the matching header is parsed field by field into
 * a ControllerInfo, optionally saved, and passed to ControllerDiscovered. The broadcast entry
 * points return right after sending, while the ranged probe blocks its caller until it flags the
 * listener to stop.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Data;
using System.Configuration;
using System.Globalization;

using Lorsalix.App.Common;
using Lorsalix.App.Common.Loggers;

using Dali.Common;
using Dali.Data;
using Dali.LineControllerPrime;

namespace Dali.Logic
{
    public class DiscoveryManager : IDisposable
    {
        /// <summary>
        /// Used when binding the listener fails; the text names 1235 by hand, so it has to match
        /// PORT.
        /// </summary>
        const string ErrorPortOccupied = "Discovery Port (1235) is being used by another process.";
        const string SimultaneousProcess = "Discovery process can not run simultaneously.";

        /// <summary>
        /// Set under SyncRoot by TryLock and cleared from whichever thread raises
        /// DiscoveryCompleted, often the listener thread, so it is volatile for reads outside the
        /// lock.
        /// </summary>
        private volatile bool _IsBusy;
        private object SyncRoot = new object();

        /// <summary>
        /// Read once when the type is initialized; a configured value that is not a valid address
        /// makes IPAddress.Parse throw then, so the first use of the class fails.
        /// </summary>
        static IPAddress BROADCAST_ADDRESS = IPAddress.Parse(
            ConfigurationManager.AppSettings[DaliHelper.ConfigBroadcastAddress] ?? DaliHelper.DefaultConfigBroadcastAddress);
        /// <summary>
        /// Local UDP port the listener binds on all interfaces; replies must arrive here to be
        /// seen.
        /// </summary>
        static int PORT = 1235;
        /// <summary>
        /// Replaced on every StartListening, and closed by the listener thread when it ends or by
        /// Dispose.
        /// </summary>
        UdpClient _Listener;

        public event ControllerDiscoveredHandler ControllerDiscovered;
        public event DiscoveryCompleteHandler DiscoveryCompleted;

        /// <summary>
        /// Each Find call sets this before the lock is tried, and the listener thread reads it when
        /// a reply is saved, so a call refused as busy still changes it for the run in progress.
        /// </summary>
        bool ShouldSaveToDatabase;
        /// <summary>
        /// True while a run is wanted; StopListening clears it, and the listener thread checks it
        /// between receives.
        /// </summary>
        bool _ShouldListen;

        public bool IsBusy
        {
            get { return _IsBusy; }
            protected set { _IsBusy = value; }
        }

        /// <summary>
        /// Test-and-set of IsBusy inside SyncRoot, so of two concurrent callers only one gets true;
        /// the winner owns the run until OnDiscoveryCompleted clears the flag.
        /// </summary>
        private bool TryLock()
        {
            lock (SyncRoot)
            {
                if (!IsBusy)
                {
                    IsBusy = true;
                    return true;
                }
            }

            return false;
        }

        public DiscoveryManager()
        {
            this.ShouldSaveToDatabase = false;
        }

        /// <summary>
        /// Broadcasts the command for every controller type and returns once the datagram is sent;
        /// results arrive later through the events.
        /// </summary>
        public void FindAll(bool shouldSaveToDatabase)
        {
            AppLoggerService.DefaultService.Debug("Starting discovery all controller..");
            this.ShouldSaveToDatabase = shouldSaveToDatabase;

            string discoveryCommand = "$00050200400FF00*";
            //  $00050200401FF00  - only alarm ON
            //  $00050200402FF00  - only alarm OFF
            //  $0005020040000*       - specific level (00)
            DoDiscover(discoveryCommand);
        }

        public void FindWithAlarm(bool shouldSaveToDatabase)
        {
            AppLoggerService.DefaultService.Debug("Starting discovery for controllers with alarm..");
            this.ShouldSaveToDatabase = shouldSaveToDatabase;

            string discoveryCommand = "$00050200401FF00*";
            DoDiscover(discoveryCommand);
        }

        public void FindWithoutAlarm(bool shouldSaveToDatabase)
        {
            AppLoggerService.DefaultService.Debug("Starting discovery for controllers with NO alarm..");
            this.ShouldSaveToDatabase = shouldSaveToDatabase;

            string discoveryCommand = "$00050200402FF00*";
            DoDiscover(discoveryCommand);
        }

        /// <summary>
        /// The level goes into the command as two uppercase hex digits, e.g. level 10 gives "0A"
        /// and the command "$000502004000A00*"; a level above 255 gives three digits and a longer
        /// command.
        /// </summary>
        public void FindByLevel(int level, bool shouldSaveToDatabase)
        {
            AppLoggerService.DefaultService.Debug(string.Format("Starting discovery for controllers on level '{0}'..", level));
            this.ShouldSaveToDatabase = shouldSaveToDatabase;

            string discoveryCommand = "$00050200400" + level.ToString("X2") + "00*";
            DoDiscover(discoveryCommand);
        }

        public void FindByTargetAddress(string baseAddress, int startTargetId, int endTargetId, bool shouldSaveToDatabase)
        {
            AppLoggerService.DefaultService.Debug(string.Format("Starting discovery for controllers matching {0}.{1}-{2}..",
                                                                baseAddress, startTargetId, endTargetId));
            this.ShouldSaveToDatabase = shouldSaveToDatabase;

            if (TryLock())
            {
                bool started = StartListening(true);

                try
                {
                    // If binding fails, the failure is reported at once, but the finally block
                    // still waits 4 seconds before returning.
                    if (started)
                    {
                        // All types of controllers, all levels
                        string discoveryCommand;

                        // When the start id is not below the end id, only the start address is
                        // probed, e.g. 9 to 4 sends just to .9; equal ids take this branch too.
                        if (startTargetId < endTargetId)
                            for (int idSeed = startTargetId; idSeed <= endTargetId; idSeed++)
                            {
                                discoveryCommand = "$00050200400FF00*";
                                DoDiscover(discoveryCommand, string.Format("{0}.{1}", baseAddress, idSeed));
                            }
                        else
                        {
                            discoveryCommand = "$00050200400FF00*";
                            DoDiscover(discoveryCommand, string.Format("{0}.{1}", baseAddress, startTargetId));
                        }
                    }
                    else
                        OnDiscoveryCompleted(false, ErrorPortOccupied);
                }
                finally
                {
                    // Blocks the calling thread for 4 seconds so late replies can arrive before the
                    // listener is flagged to stop, also when a send throws. The listener thread then
                    // exits after its current 4 second receive timeout.
                    Thread.Sleep(4000);
                    StopListening();
                }
            }
            else
                OnDiscoveryCompleted(false, SimultaneousProcess);
        }

        public void FindByTargetAddress(string ipAddress, bool shouldSaveToDatabase)
        {
            AppLoggerService.DefaultService.Debug(string.Format("Starting discovery for controller '{0}'..", ipAddress));

            int strLength = ipAddress.Length;
            int lastDotPos = ipAddress.LastIndexOf(".", StringComparison.Ordinal);

            if (lastDotPos > -1)
            {
                int startAndEndTargetId = Convert.ToInt32(ipAddress.Substring(lastDotPos + 1, strLength - lastDotPos - 1));
                string baseAddress = ipAddress.Substring(0, lastDotPos);

                FindByTargetAddress(baseAddress, startAndEndTargetId, startAndEndTargetId, shouldSaveToDatabase);
            }
        }

        /// <summary>
        /// Broadcast path: claims the lock, starts a one-shot listener and sends. A send failure is
        /// only logged, so the listener still runs until 4 seconds pass with no reply and then
        /// reports completion; the busy flag stays set until then.
        /// </summary>
        private void DoDiscover(string discoveryCommand)
        {
            if (TryLock())
            {
                bool started = StartListening();
                if (started)
                {
                    try
                    {
                        // send the msg to BroadCast
                        DaliUDP.Send(discoveryCommand);
                    }
                    catch (Exception ex)
                    {
                        AppLoggerService.DefaultService.Error("Fail to broadcast discovery command.", ex);
                    }
                }
                else
                {
                    OnDiscoveryCompleted(false, ErrorPortOccupied);
                    return;
                }
            }
            else
                OnDiscoveryCompleted(false, SimultaneousProcess);
        }

        /// <summary>
        /// Sends to one address without touching the lock or the listener; the caller must already
        /// hold both.
        /// </summary>
        private void DoDiscover(string discoveryCommand, string ipAddress)
        {
            // send the msg to specific BroadCast
            DaliUDP.Send(discoveryCommand, ipAddress);
        }

        /// <summary>
        /// Binds a fresh UdpClient to PORT and starts a high-priority listener thread. A bind
        /// failure, such as the port being held by another process, is logged and returns false
        /// with no thread started, and callers then report ErrorPortOccupied. _ShouldListen is set
        /// before the thread starts, so its first loop check passes.
        /// </summary>
        private bool StartListening(bool listeningInLoop = false)
        {
            try
            {
                AppLoggerService.DefaultService.Debug("Starting listener..");

                _ShouldListen = true;
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, PORT);
                _Listener = new UdpClient(endPoint);

                ThreadStart threadMethod = () => Listen(listeningInLoop);

                var listeningThread = new Thread(threadMethod);
                listeningThread.Priority = ThreadPriority.Highest;
                listeningThread.Start();
                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Failed to listen", ex);
            }
            return false;
        }

        /// <summary>
        /// Only flags the listener; the thread notices after its current receive returns or times
        /// out, so completion can follow up to about 4 seconds later.
        /// </summary>
        public void StopListening()
        {
            AppLoggerService.DefaultService.Debug("Flagged to stop listening!");
            _ShouldListen = false;
        }

        /// <summary>
        /// Receives until a receive reports no data or throws. In loop mode, if no stop was
        /// flagged, it calls itself again, so only StopListening ends the run; in one-shot mode the
        /// first 4 second silence ends it. On the way out it closes the socket and raises
        /// DiscoveryCompleted.
        /// </summary>
        private void Listen(bool loop = false)
        {
            AppLoggerService.DefaultService.Debug("Listening..");
            bool active = true;

            while (_ShouldListen && active)
            {
                try
                {
                    AppLoggerService.DefaultService.Debug("Waiting for new data..");
                    active = Receive(_Listener);
                }
                catch (Exception ex)
                {
                    active = false;
                    AppLoggerService.DefaultService.Error("Error when listening to data", ex);
                }
            }

            // Reached after a timeout or an error; in loop mode a run that is still wanted goes
            // back to waiting instead of closing.
            if (loop == true && _ShouldListen == true)
            {
                Listen(true);
                return;
            }

            try
            {
                _Listener.Close();
            }
            catch (Exception)
            {
            }

            AppLoggerService.DefaultService.Debug("Closing listener..");

            // Reported as success whether or not any controller replied.
            OnDiscoveryCompleted(true, "");
        }

        /// <summary>
        /// Returns true after any datagram, parsed or not, and false when the receive throws
        /// SocketException, which covers the timeout and a socket closed by Dispose.
        /// </summary>
        private bool Receive(UdpClient listener)
        {
            try
            {
                // if not respond, it already specified the timeout. So no worry.
                listener.Client.ReceiveTimeout = 4000;

                // Receive fills this with the sender's endpoint.
                IPEndPoint endpoint = new IPEndPoint(IPAddress.Any, 00);
                byte[] recBuffer = listener.Receive(ref endpoint);
                string recString = Encoding.ASCII.GetString(recBuffer, 0, recBuffer.Length);
                AppLoggerService.DefaultService.Debug(string.Format("Data received: '{0}'.", recString));

                // Only replies longer than 42 characters whose characters 4 to 6 read "502" are
                // parsed; everything else is logged and skipped.
                if (recString.Length > 42 && recString.Substring(4, 3) == "502") // wait for unit responds address 502
                {
                    try
                    {
                        // Fixed-field reads beyond the 42 character gate throw
                        // ArgumentOutOfRangeException on a short reply, which drops that reply
                        // without stopping the listener.
                        ParseControllerInformation(recString);
                    }
                    catch (ArgumentOutOfRangeException ex)
                    {
                        AppLoggerService.DefaultService.Error("Incomplete discovery response ignored.", ex);
                    }
                }
                return true;
            }
            catch (SocketException)
            {
                // on timeout, OR closed by 'close()'
            }
            return false;
        }

        /// <summary>
        /// Saving runs only when at least one handler is attached, and before the handlers are
        /// called, so they see the controller after Save. A throw from Save or from a handler is
        /// logged, and later replies are still processed.
        /// </summary>
        private void OnControllerDiscovered(ControllerInfo newController)
        {
            try
            {
                if (ControllerDiscovered != null)
                {
                    SaveToDatabase(newController);
                    ControllerDiscovered(newController);
                }
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error on OnControllerDiscovered()", ex);
            }
        }

        /// <summary>
        /// Clears IsBusy before calling handlers, so a handler may start the next discovery. Raised
        /// on the caller's thread for a refused or failed start, and on the listener thread after a
        /// run.
        /// </summary>
        private void OnDiscoveryCompleted(bool success, string errorMessage = "")
        {
            try
            {
                IsBusy = false;

                if (DiscoveryCompleted != null)
                {
                    DiscoveryCompleted(success, errorMessage);
                }
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error on OnControllerDiscovered()", ex);
            }
        }

        private void SaveToDatabase(ControllerInfo newController)
        {
            if (ShouldSaveToDatabase)
            {
                newController.Save();
            }
        }

        /// <summary>
        /// Reads the reply as fixed-width ASCII fields, advancing startPos after each. From index
        /// 12: MAC (12 chars), IP and subnet (four 2-digit hex bytes each), port and controller id
        /// (4 hex digits, low byte first), 3 skipped chars, description (30), address, site id,
        /// loop A, loop B (10 each), error count (3), status (2), version (4 decimal), then
        /// version-dependent fields from index 130.
        /// </summary>
        private void ParseControllerInformation(string Msg)
        {
            string strMACAddress;
            int CtrlID;
            string IPAddress, strSubnetMask, strPort, strDescription, Address, strSiteId;
            string strLoopA, strLoopB;

            string Gateway = "000.000.000.000";
            int errorCount, Status, buildingLevel;
            int startPos = 18 + 6; // string pos starting reading int eh response string
            int RawConfiguration = 0x00;
            byte Delay = 50;
            string strDataCollection = "000.000.000.000";
            // section introduced for SW 2700
            byte strNVDelay = 10;

            strMACAddress = Msg.Substring(12, 12);
            startPos = 24;

            int temp1, temp2, temp3, temp4;
            temp1 = TryParseAsByte(Msg.Substring(startPos, 2), 192); startPos += 2;
            temp2 = TryParseAsByte(Msg.Substring(startPos, 2), 168); startPos += 2;
            temp3 = TryParseAsByte(Msg.Substring(startPos, 2), 1); startPos += 2;
            temp4 = TryParseAsByte(Msg.Substring(startPos, 2), 1); startPos += 2;
            IPAddress = temp1.ToString() + "." +
                        temp2.ToString() + "." +
                        temp3.ToString() + "." +
                        temp4.ToString();

            temp1 = TryParseAsByte(Msg.Substring(startPos, 2), 255); startPos += 2;
            temp2 = TryParseAsByte(Msg.Substring(startPos, 2), 255); startPos += 2;
            temp3 = TryParseAsByte(Msg.Substring(startPos, 2), 255); startPos += 2;
            temp4 = TryParseAsByte(Msg.Substring(startPos, 2), 255); startPos += 2;
            strSubnetMask = temp1.ToString() + "." +
                            temp2.ToString() + "." +
                            temp3.ToString() + "." +
                            temp4.ToString();

            // The two hex pairs are swapped before parsing, so "1A00" becomes "001A" and port 26;
            // a value that is not hex gives 0.
            strPort = TryParseAsInt((Msg.Substring(startPos + 2, 2)) + (Msg.Substring(startPos, 2)),
                                    true, 0).ToString();
            startPos += 4;

            CtrlID = TryParseAsInt((Msg.Substring(startPos + 2, 2)) + (Msg.Substring(startPos, 2)),
                                    true, 0);
            startPos += 4;

            Msg.Substring(startPos, 3);
            // Three characters are stepped over before the description.
            startPos += 3;
            strDescription = (Msg.Substring(startPos, 30));
            startPos += 30;

            // From here each read sits in its own try, so a reply that is cut short falls back to
            // the default in its catch instead of being dropped.
            try { Address = (Msg.Substring(startPos, 10)); }
            catch { Address = string.Empty; }
            startPos += 10;

            // Site id is decimal; text that does not parse gives 1000, and a cut-short reply also
            // falls back to 1000.
            try { strSiteId = TryParseAsInt(Msg.Substring(startPos, 10), false, 1000).ToString(); }
            catch { strSiteId = Convert.ToString(1000); }
            startPos += 10;

            try { strLoopA = (Msg.Substring(startPos, 10)); }
            catch { strLoopA = "Loop A"; }
            startPos += 10;

            try { strLoopB = (Msg.Substring(startPos, 10)); }
            catch { strLoopB = "Loop B"; }
            startPos += 10;

            // Unlike the other reads, int.Parse throws on non-numeric text, and the catch then
            // sets 0.
            try { errorCount = int.Parse(Msg.Substring(startPos, 3)); }
            catch { errorCount = 0; }
            startPos += 3;

            try { Status = TryParseAsInt(Msg.Substring(startPos, 2), true, 0); }
            catch { Status = 0; }
            startPos += 2;

            // temp var to get App Version
            int verApp;
            try
            {
                // Version is read as decimal and decides which later fields exist: 2043 and above
                // adds building level and configuration bits, 2698 adds gateway and delay, 2700
                // adds data collection and NV delay, and 2708 adds more configuration bits.
                verApp = TryParseAsInt(Msg.Substring(startPos, 4), false, 0);
            }
            catch { verApp = 0; }
            startPos += 4;

            // discovery response got more info since
            try
            {
                // A throw anywhere in this block only resets buildingLevel to 0; raw
                // configuration, gateway and any other values already read keep what they got.
                if (verApp >= 2043)
                {
                    // building level
                    buildingLevel = TryParseAsInt(Msg.Substring(startPos, 2));
                    // The stored level is the hex value minus 20, capped at 234: "1E" is 30 and
                    // gives 10, while "FF" is 255 and gives 234. Values under 20 go negative.
                    buildingLevel -= 20;
                    if (buildingLevel > 234)
                        buildingLevel = 234;
                    startPos += 2;

                    // raw configuration
                    RawConfiguration = TryParseAsInt(Msg.Substring(startPos, 2)); startPos += 2;

                    // For versions below 2698, Delay keeps its starting value of 50, but a newer
                    // reply with a delay that is not hex gives 0.
                    if (verApp >= 2698)
                    {
                        // gateway
                        temp1 = TryParseAsByte(Msg.Substring(startPos, 2), 192); startPos += 2;
                        temp2 = TryParseAsByte(Msg.Substring(startPos, 2), 168); startPos += 2;
                        temp3 = TryParseAsByte(Msg.Substring(startPos, 2), 1); startPos += 2;
                        temp4 = TryParseAsByte(Msg.Substring(startPos, 2), 2); startPos += 2;
                        Gateway = temp1.ToString() + "." +
                                  temp2.ToString() + "." +
                                  temp3.ToString() + "." +
                                  temp4.ToString();

                        // (transmit) delay
                        Delay = TryParseAsByte(Msg.Substring(startPos, 2), 0); startPos += 2;
                    }
                    else
                    {
                        Gateway = "000.000.000.000";
                    }

                    if (verApp >= 2700)
                    {
                        // data collection
                        temp1 = TryParseAsByte(Msg.Substring(startPos, 2), 255); startPos += 2;
                        temp2 = TryParseAsByte(Msg.Substring(startPos, 2), 255); startPos += 2;
                        temp3 = TryParseAsByte(Msg.Substring(startPos, 2), 255); startPos += 2;
                        temp4 = TryParseAsByte(Msg.Substring(startPos, 2), 255); startPos += 2;
                        strDataCollection = temp1.ToString() + "." +
                                            temp2.ToString() + "." +
                                            temp3.ToString() + "." +
                                            temp4.ToString();

                        // feature enhance: LON NV delay
                        strNVDelay = TryParseAsByte(
                            Msg.Substring(startPos, 2), 10); startPos += 2;
                    }
                }
                else
                {
                    buildingLevel = 0;
                }
            }
            catch
            {
                // 'recorded building level' parsing may cause exception
                buildingLevel = 0;
            }


            // Looked up by MAC text and controller id with createIfNotExist set, then every field
            // is overwritten from this reply.
            ControllerInfo controller = ControllerInfo.FindExistingController(
                strMACAddress, CtrlID, createIfNotExist: true);

            controller.MACAddress = strMACAddress;
            controller.IPAddress = IPAddress;
            controller.SubnetMask = strSubnetMask;
            controller.Port = strPort;
            controller.SiteId = System.Convert.ToInt32(strSiteId);
            controller.ControllerId = System.Convert.ToInt32(CtrlID);
            controller.Description = strDescription.Trim();
            controller.Address = Address.Trim();
            controller.ActualBuildingLevel = buildingLevel;
            controller.LineA = strLoopA.Trim();
            controller.LineB = strLoopB.Trim();
            controller.Status = Status;
            controller.Gateway = Gateway.Trim();
            controller.Delay = Delay;
            controller.ErrorCount = errorCount;
            // The model is fixed here rather than read from the reply.
            controller.Model = "BM2660-DALI";
            controller.Version = verApp;
            controller.DataCollection = strDataCollection.Trim();
            controller.NVDelay = strNVDelay;

            // RawConfiguration stays 0 for versions below 2043, so these three flags all come out
            // false.
            controller.IsBroadcast = BitwiseHelper.GetBit(RawConfiguration, 0) == 1;
            controller.ShouldRefreshProfile = BitwiseHelper.GetBit(RawConfiguration, 1) == 1;
            controller.ShouldRefreshSensor = BitwiseHelper.GetBit(RawConfiguration, 2) == 1;

            if (controller.Version >= 2708)
            {
                // features 2708 broadcast repeat, power restore

                controller.IsBroadcastRepeat = BitwiseHelper.GetBit(RawConfiguration, 3) == 1;
                controller.IsPowerRestoreEnabled = BitwiseHelper.GetBit(RawConfiguration, 4) == 1;
                // The extracted value is shifted left once, which doubles it, e.g. 3 becomes 6.
                controller.SelectorDefault = (short)(BitwiseHelper.Extract(RawConfiguration, 5, 2) << 1);
            }

            // Saving and the ControllerDiscovered event happen here, still on the listener thread.
            OnControllerDiscovered(controller);
        }

        /// <summary>
        /// Parses hex after trimming and returns the default for empty or non-hex text, e.g. "7F"
        /// gives 127.
        /// </summary>
        protected byte TryParseAsByte(string rawValue, byte defaultValue = 0)
        {
            rawValue = rawValue.Trim();
            byte value;
            if (!byte.TryParse(rawValue, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out value))
                value = defaultValue;

            return value;
        }

        /// <summary>
        /// Parses as hex or decimal and returns the default for text that fails; in hex mode "04D2"
        /// gives 1234, and in decimal mode "2700" gives 2700 while "27A0" gives the default.
        /// </summary>
        protected int TryParseAsInt(string rawValue, bool asHex = true, int defaultValue = 0)
        {
            rawValue = rawValue.Trim();
            int value;
            NumberStyles numStyle = asHex ?
                                    (NumberStyles.HexNumber | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite) :
                                    (NumberStyles.Integer);

            if (!int.TryParse(rawValue, numStyle, CultureInfo.CurrentCulture, out value))
                value = defaultValue;
            return value;
        }


        public void Dispose()
        {
            // release used resource; the flag first, so a loop-mode listener ends rather than
            // restarting on the closed socket
            StopListening();
            try
            {
                // Close failures are ignored, since the listener thread may already have closed
                // this socket.
                if (_Listener != null)
                    _Listener.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
