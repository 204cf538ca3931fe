// Stand-in for the DALI line controller device (BM2660-DALI), which can't be had here.
//
// What it does: listens on TCP <ip>:1001 and answers each '$'-framed request of DrameDex.DaliSocket
// with one reply laid out at the fixed offsets DaliSocket reads ('$' ID CMD LEN "00" payload "00*",
// payload from offset 12); keeps the state those replies read (run mode, clock, trace flag, group
// status, and per line the DALI devices of DaliBus.cs); stores what the Prime*/Backup/Restore/...
// requests carry; answers discovery (command 502) on UDP <ip>:1235 to the querier's port 1235,
// with the layout Dali.Logic.DiscoveryManager parses; can send trace and other datagrams; and
// records every frame it received for the tests.
//
// What it does not model: the controller's own logic (timers, sequences, holidays, points and
// areas are stored as received and never run), DALI timing (fades, the repeat flag, bus
// collisions other than differing answers), the serial (RS-232)
// interface, the status-callback and data-collection streams, and unsolicited traces.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LineController
{
    public partial class StandInController : IDisposable
    {
        public const int DaliPort = 1001, DiscoveryPort = 1235, TracePort = 1234;
        private static readonly string[] FreeTextCommands = { "091", "125", "153" }; // LEN counts a free-text body

        private readonly object _Sync = new object();
        private readonly List<Frame> _Frames = new List<Frame>();
        private readonly List<TcpClient> _Clients = new List<TcpClient>();
        private readonly Dictionary<string, string> _Stored = new Dictionary<string, string>();
        private readonly byte[] _GroupStatus = new byte[128], _GroupTimer = new byte[128];
        private TimeSpan _ClockOffset;
        private TcpListener _Listener;
        private Socket _Udp;
        private volatile bool _Running;
        private int _TransId;

        /// <param name="ipAddress">a loopback address of its own, e.g. "127.0.0.2"</param>
        /// <param name="macAddress">12 hex digits; made from the address when null</param>
        public StandInController(string ipAddress, int controllerId, int siteId = 1000, string macAddress = null,
                                 IEnumerable<DaliDevice> lineA = null, IEnumerable<DaliDevice> lineB = null)
        {
            IPAddress = IPAddress.Parse(ipAddress);
            ControllerId = controllerId;
            SiteId = siteId;
            MacAddress = macAddress ?? "0050C2" + string.Concat(IPAddress.GetAddressBytes().Skip(1).Select(b => b.ToString("X2")));
            Lines = new[] { new DaliBus(), new DaliBus() };
            if (lineA != null) Lines[0].Devices.AddRange(lineA);
            if (lineB != null) Lines[1].Devices.AddRange(lineB);
        }

        public IPAddress IPAddress { get; private set; }
        public int ControllerId, SiteId;
        public string MacAddress;
        public int TcpPort = DaliPort, UdpPort = DiscoveryPort;

        // What discovery reports (and SystemCmd_Version: Model, FirmwareVersion).
        public string Description = "Stand-in line controller", Location = "Loopback", LineAName = "Line A", LineBName = "Line B";
        public string SubnetMask = "255.0.0.0", Gateway = "127.0.0.1", DataCollection = "127.0.0.1";
        public int Version = 2708, ErrorCount, BuildingLevel;
        /// <summary>Discovery status; configuration bits: 0 broadcast, 1 refresh profile, 2 refresh
        /// sensor, 3 broadcast repeat, 4 power restore, 5-6 selector default / 2.</summary>
        public byte Status, Configuration, Delay = 50, NVDelay = 10;
        public string Model = "BM2660", FirmwareVersion = "2708";

        // State the replies read.
        public bool RunMode = true, TraceEnabled;
        /// <summary>The last firmware image received whole (command 250, see Dali.Common.ControllerUpgrade).</summary>
        public byte[] FirmwareImage;
        private readonly List<byte> _Firmware = new List<byte>();
        /// <summary>Line 0 = A, 1 = B (the frame's loop digit; any other digit reaches both).</summary>
        public DaliBus[] Lines { get; private set; }
        /// <summary>Lock it to change or read several device fields as one step.</summary>
        public object SyncRoot { get { return _Sync; } }

        /// <summary>Returns a reply for a frame instead of the normal one: null = normal reply, an
        /// empty array = no reply at all (the client then waits 11 s).</summary>
        public Func<Frame, byte[]> ReplyOverride;
        /// <summary>Raised for each frame once its reply is made (Frame.Reply), before it is sent.</summary>
        public event Action<Frame> FrameReceived;

        public DateTime Clock
        {
            get { return DateTime.Now + _ClockOffset; }
            set { _ClockOffset = value - DateTime.Now; }
        }

        public DaliDevice Add(int line, DaliDevice device)
        {
            lock (_Sync) Lines[line].Devices.Add(device);
            return device;
        }

        public DaliDevice Device(int line, byte address, bool controlDevice = false)
        {
            lock (_Sync) return Lines[line].Find(address, controlDevice);
        }

        /// <summary>Group 1-128: GA01-GA64 are 1-64, GB01-GB64 are 65-128 (see GroupNumber). Status
        /// bits 0x80 enabled, 0x01 on, 0x02 occupied, 0x04 overridden.</summary>
        public void SetGroupStatus(int group, byte status, byte timer = 0)
        {
            lock (_Sync) { _GroupStatus[group - 1] = status; _GroupTimer[group - 1] = timer; }
        }

        public byte GroupStatus(int group) { lock (_Sync) return _GroupStatus[group - 1]; }

        public static int GroupNumber(string code)
        {
            return int.Parse(code.Substring(2)) + (code.StartsWith("GB") ? 64 : 0);
        }

        /// <summary>The last body stored by a request the controller only keeps, by command and
        /// the first three body characters (id, address or bank; ClearPoints: the loop digit),
        /// e.g. Stored("061", "005") for PrimeTimers of timer 5.</summary>
        public string Stored(string command, string key)
        {
            string body;
            lock (_Sync) return _Stored.TryGetValue(command + ":" + key, out body) ? body : null;
        }

        public List<Frame> FramesReceived() { lock (_Frames) return _Frames.ToList(); }

        public void ClearFrames() { lock (_Frames) _Frames.Clear(); }

        public bool WaitForFrame(Func<Frame, bool> match, int timeoutMs = 5000)
        {
            var until = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!FramesReceived().Any(match))
            {
                if (DateTime.Now > until) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public void Start()
        {
            // Mono sets SO_REUSEADDR on every socket, so a restart binds at once. Setting it again
            // by hand would let a second listener share the port, so it is left alone for TCP.
            _Listener = new TcpListener(IPAddress, TcpPort);
            _Listener.Start();
            // SO_REUSEADDR (on both sides) lets DiscoveryManager bind 0.0.0.0:1235 beside this.
            _Udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            _Udp.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _Udp.Bind(new IPEndPoint(IPAddress, UdpPort));
            _Running = true;
            new Thread(AcceptLoop) { IsBackground = true, Name = "LineController TCP " + IPAddress }.Start();
            new Thread(UdpLoop) { IsBackground = true, Name = "LineController UDP " + IPAddress }.Start();
        }

        public void Stop()
        {
            if (!_Running) return;
            _Running = false;
            try { _Listener.Stop(); } catch { }
            try { _Udp.Close(); } catch { }
            lock (_Clients) foreach (var c in _Clients.ToList()) try { c.Close(); } catch { }
        }

        public void Dispose() { Stop(); }

        /// <summary>Sends one datagram from &lt;ip&gt;:1235 (after Start).</summary>
        public void SendDatagram(string text, IPEndPoint to)
        {
            _Udp.SendTo(Bytes(text), to);
        }

        /// <summary>Sends a '#' trace record (DaliUDPData.TraceUDPData): clock as hex pairs, panel =
        /// controller id (4 hex), transaction (4 decimal), type (2 hex), data; to 127.0.0.1:1234
        /// by default.</summary>
        public void SendTrace(int traceType, string data, IPEndPoint to = null)
        {
            var t = Clock;
            string text = "#" + string.Concat(new[] { t.Day, t.Month, t.Year % 100, t.Hour, t.Minute, t.Second }.Select(v => v.ToString("X2")))
                + (ControllerId & 0xFFFF).ToString("X4") + (Interlocked.Increment(ref _TransId) % 10000).ToString("0000")
                + traceType.ToString("X2") + data;
            SendDatagram(text, to ?? new IPEndPoint(IPAddress.Loopback, TracePort));
        }

        // ---- transport ----

        private void AcceptLoop()
        {
            while (_Running)
            {
                TcpClient client;
                try { client = _Listener.AcceptTcpClient(); }
                catch { return; }
                lock (_Clients) _Clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            var pending = new List<byte>();
            var chunk = new byte[1024];
            try
            {
                client.NoDelay = true;
                var stream = client.GetStream();
                var remote = (IPEndPoint)client.Client.RemoteEndPoint;
                int n;
                while (_Running && (n = stream.Read(chunk, 0, chunk.Length)) > 0)
                {
                    pending.AddRange(chunk.Take(n));
                    string text;
                    while ((text = NextFrame(pending, !stream.DataAvailable)) != null)
                    {
                        byte[] reply = Receive(text, "TCP", remote);
                        if (reply != null && reply.Length > 0)
                            stream.Write(reply, 0, reply.Length);   // one write, at most 120 bytes
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
            finally
            {
                client.Close();
                lock (_Clients) _Clients.Remove(client);
            }
        }

        /// <summary>Takes one request from the bytes received so far: skips anything before '$'
        /// (the NUL padding after a request), then ends the frame at the first '*', or for the
        /// free-text bodies (PrimeSeq, PrimeArea, PrimeList) at the first '*' after LEN
        /// characters of body (SetClock's LEN is wrong, so LEN is not trusted elsewhere).</summary>
        private static string NextFrame(List<byte> pending, bool idle)
        {
            int start = pending.IndexOf((byte)'$');
            if (start < 0) { pending.Clear(); return null; }
            pending.RemoveRange(0, start);
            if (pending.Count < 10) return null;
            string head = Text(pending.Take(10));
            int len, from = 1;
            if (FreeTextCommands.Contains(head.Substring(4, 3)) && int.TryParse(head.Substring(7, 3), out len))
                from = 10 + len;
            int end = from < pending.Count ? pending.IndexOf((byte)'*', from) : -1;
            if (end < 0 && from > 1 && idle)
                end = pending.LastIndexOf((byte)'*');   // a body shorter than its LEN
            if (end < 0) return null;
            if (end < 10) { pending.RemoveRange(0, end + 1); return NextFrame(pending, idle); }   // junk
            string text = Text(pending.Take(end + 1));
            pending.RemoveRange(0, end + 1);
            return text;
        }

        private void UdpLoop()
        {
            var buffer = new byte[2048];
            while (_Running)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int n;
                try { n = _Udp.ReceiveFrom(buffer, ref from); }
                catch (ObjectDisposedException) { return; }
                catch (SocketException) { if (!_Running) return; continue; }
                string text = Text(buffer.Take(n));
                int s = text.IndexOf('$'), e = s < 0 ? -1 : text.IndexOf('*', s);
                if (e < 0) continue;
                var remote = (IPEndPoint)from;
                byte[] reply = Receive(text.Substring(s, e - s + 1), "UDP", remote);
                try
                {
                    if (reply != null && reply.Length > 0)
                        _Udp.SendTo(reply, new IPEndPoint(remote.Address, DiscoveryPort));
                }
                catch (SocketException) { }
            }
        }

        private byte[] Receive(string text, string transport, IPEndPoint remote)
        {
            var frame = new Frame(text, transport, remote);
            lock (_Sync)
            {
                byte[] reply = ReplyOverride == null ? null : ReplyOverride(frame);
                frame.Reply = reply ?? (transport == "UDP" ? Datagram(frame) : Answer(frame));
            }
            lock (_Frames) _Frames.Add(frame);
            var handler = FrameReceived;
            if (handler != null) handler(frame);
            return frame.Reply;
        }

        // ---- requests ----

        private byte[] Answer(Frame f)
        {
            string b = f.Body;
            string first3 = b.Length >= 3 ? b.Substring(0, 3) : b;
            switch (f.Command)
            {
                case "001":                                   // system command: 001 run, 002 version, 003 trace
                    if (first3 == "002") return Reply(f, VersionPayload());
                    if (first3 == "001" && b.Length > 3) RunMode = b[3] == '1';
                    if (first3 == "003" && b.Length > 3) TraceEnabled = b[3] == '1';
                    return Reply(f, b);
                case "002":                                   // SetClock yymmddhhmmss
                    DateTime t;
                    if (b.Length >= 12 && DateTime.TryParseExact(b.Substring(0, 12), "yyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out t))
                        Clock = t;
                    return Reply(f, "");
                case "008":                                   // ReadClock/ReadRunStatus/ClockTick: YYMMDDhhmmss SS flags
                    return Reply(f, Clock.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture) + "00" + (char)(0x30 | (RunMode ? 0x02 : 0)));
                case "130":                                   // DALI bus frame: loop digit + 3 raw bytes at 13..15
                    return Reply(f, (f.Loop < 0 ? "0" : b.Substring(0, 1)) + Text(DaliReply(f)));
                case "044":                                   // ReadPoints: 16 x comms, status, level
                    return Reply(f, first3 + Bank(first3, j => PointEntry(j)));
                case "126":                                   // ReadGroups: 16 x status, timer
                    return Reply(f, first3 + Bank(first3, j => j < 128 ? _GroupStatus[j].ToString("X2") + _GroupTimer[j].ToString("X2") : "0000"));
                case "042":                                   // ReadLampHours: 16 x 5 hex
                    return Reply(f, first3 + Bank(first3, j => (Math.Min(Point(j) == null ? 0 : Point(j).LampHours, 0xFFFFF)).ToString("X5")));
                case "250":                                   // firmware: offset (6 hex) + bytes (hex); no bytes ends the image
                    if (b.StartsWith("000000")) _Firmware.Clear();
                    for (int i = 6; i + 1 < b.Length; i += 2) _Firmware.Add(Convert.ToByte(b.Substring(i, 2), 16));
                    if (b.Length == 6) FirmwareImage = _Firmware.ToArray();
                    return Reply(f, first3);
                default:                                      // 041 047 048 045 061 071 091 125 131 153 ...: store, ack
                    string gateway = GatewayAnswer(f, first3);  // the configuration gateway's requests (StandInGateway.cs)
                    if (gateway != null) return Reply(f, gateway);
                    _Stored[f.Command + ":" + first3] = b;
                    return Reply(f, first3);
            }
        }

        private byte[] DaliReply(Frame f)
        {
            if (f.Loop < 0 || !f.CheckOk) return new byte[] { DaliBus.Link | 3, 0, 0 };
            if (f.Loop < 2) return Lines[f.Loop].Handle(f.Ctrl, f.AddressByte, f.DataByte);
            byte[] a = Lines[0].Handle(f.Ctrl, f.AddressByte, f.DataByte), b = Lines[1].Handle(f.Ctrl, f.AddressByte, f.DataByte);
            if ((a[0] & 3) == 0) return b;
            if ((b[0] & 3) == 0 || (a[1] == b[1] && a[2] == b[2])) return a;
            return new byte[] { (byte)(a[0] | 3), 0, 0 };
        }

        /// <summary>16 entries of the bank (1-based, 3 digits), entry j = 16 * (bank - 1) + i.</summary>
        private static string Bank(string bank, Func<int, string> entry)
        {
            int n;
            if (!int.TryParse(bank, out n)) n = 0;
            return string.Concat(Enumerable.Range(0, 16).Select(i => n < 1 ? entry(int.MaxValue) : entry((n - 1) * 16 + i)));
        }

        /// <summary>Points 0-63 are the ECGs of line A, 64-127 those of line B (banks 1-4, 5-8).</summary>
        private DaliDevice Point(int point)
        {
            return point < 128 ? Lines[point / 64].Find((byte)(point % 64)) : null;
        }

        private string PointEntry(int point)
        {
            var d = Point(point);
            return d == null ? "0100FF" : "00" + d.Status.ToString("X2") + d.Level.ToString("X2");
        }

        /// <summary>SystemCmd_Version reads from m_In: [16] ' ', model [17..24], version [36..44],
        /// flag digit [56]. Payload index = m_In index - 12.</summary>
        private string VersionPayload()
        {
            var p = new string(' ', 45).ToCharArray();
            "002".CopyTo(0, p, 0, 3);
            Fit(Model, 8).CopyTo(0, p, 5, 8);
            Fit(FirmwareVersion, 9).CopyTo(0, p, 24, 9);
            p[44] = '0';
            return new string(p);
        }

        private byte[] Datagram(Frame f)
        {
            if (f.Command == "001" && f.Body.Length > 3)
            {
                if (f.Body.StartsWith("003")) TraceEnabled = f.Body[3] == '1';
                if (f.Body.StartsWith("001")) RunMode = f.Body[3] == '1';
            }
            return f.Command == "502" && DiscoveryMatches(f.Body) ? Bytes(DiscoveryReply()) : null;
        }

        /// <summary>Body "0" + alarm filter (0 all, 1 alarm on, 2 alarm off) + level (2 hex, FF any).
        /// The alarm is on while ErrorCount is above 0.</summary>
        private bool DiscoveryMatches(string body)
        {
            if (body.Length < 4) return true;
            if (body[1] == '1' && ErrorCount == 0 || body[1] == '2' && ErrorCount > 0) return false;
            string level = body.Substring(2, 2);
            return level == "FF" || level == BuildingLevel.ToString("X2");
        }

        /// <summary>The reply DiscoveryManager.ParseControllerInformation reads by offset: MAC at
        /// 12, IP and mask as 4 x 2 hex, port and controller id as 16-bit little-endian hex, 3
        /// unread, description 30, address 10, site 10 (decimal), line A and B names 10 each,
        /// errors 3 (decimal), status 2 hex, version 4 (decimal); from version 2043 building level
        /// + 20 and configuration (2 hex each), from 2698 gateway and delay, from 2700 data
        /// collection address and NV delay.</summary>
        public string DiscoveryReply()
        {
            var s = new StringBuilder();
            s.Append(Fit(MacAddress, 12)).Append(HexIp(IPAddress.ToString())).Append(HexIp(SubnetMask));
            s.Append(LittleEndian(TcpPort)).Append(LittleEndian(ControllerId)).Append("000");
            s.Append(Fit(Description, 30)).Append(Fit(Location, 10)).Append(SiteId.ToString("0000000000"));
            s.Append(Fit(LineAName, 10)).Append(Fit(LineBName, 10));
            s.Append(Math.Min(ErrorCount, 999).ToString("000")).Append(Status.ToString("X2")).Append(Version.ToString("0000"));
            if (Version >= 2043) s.Append(((byte)(BuildingLevel + 20)).ToString("X2")).Append(Configuration.ToString("X2"));
            if (Version >= 2698) s.Append(HexIp(Gateway)).Append(Delay.ToString("X2"));
            if (Version >= 2700) s.Append(HexIp(DataCollection)).Append(NVDelay.ToString("X2"));
            return "$000502" + s.Length.ToString("000") + "00" + s + "00*";
        }

        // ---- helpers ----

        private static byte[] Reply(Frame f, string payload)
        {
            return Bytes("$" + f.Id + f.Command + payload.Length.ToString("000") + "00" + payload + "00*");
        }

        private static string Fit(string text, int width)
        {
            text = text ?? "";
            return text.Length > width ? text.Substring(0, width) : text.PadRight(width);
        }

        private static string HexIp(string ip)
        {
            return string.Concat(IPAddress.Parse(ip).GetAddressBytes().Select(b => b.ToString("X2")));
        }

        private static string LittleEndian(int value)
        {
            return (value & 0xFF).ToString("X2") + ((value >> 8) & 0xFF).ToString("X2");
        }

        /// <summary>Bytes to text and back one to one (raw DALI bytes travel in the text).</summary>
        private static string Text(IEnumerable<byte> bytes) { return new string(bytes.Select(b => (char)b).ToArray()); }

        private static byte[] Bytes(string text) { return text.Select(c => (byte)c).ToArray(); }
    }
}
