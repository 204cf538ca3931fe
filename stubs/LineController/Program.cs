// Stand-in for the DALI line controller device: the console program that runs one or more
// stand-in controllers until Ctrl+C.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace LineController
{
    /// <summary>
    /// Reads the options in order: each --controller makes a StandInController (site 1000 unless
    /// given), and each --ecg, --ecd or --new adds devices to the latest one on line A or B, where
    /// --new A:3 adds three devices with no short address. A bad option prints the usage and
    /// returns 2; otherwise every controller runs until Ctrl+C, then all stop and 0 is returned.
    /// </summary>
    public static class Program
    {
        private const string Usage =
            "usage: LineController.exe --controller IP:ID[:SITE[:MAC]] [--ecg LINE:ADDR[-ADDR][:TYPE]]\n" +
            "         [--ecd LINE:ADDR[-ADDR][:TYPE]] [--new LINE:COUNT[:TYPE]] [--controller ...] [--log]\n" +
            "  LINE is A or B; TYPE is hex (ECG default 06, ECD default B5 switch; B6 PIR, B7 multi, FD PE).\n" +
            "  --ecg/--ecd add devices to the controller named before them, --new ECGs without a short address;\n" +
            "  --log prints every frame.\n" +
            "  example: --controller 127.0.0.2:7 --ecg A:0-3 --ecd A:0 --controller 127.0.0.3:8:1001 --ecg B:5:01";

        public static int Main(string[] args)
        {
            var controllers = new List<StandInController>();
            bool log = false;
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string option = args[i];
                    if (option == "--log") { log = true; continue; }
                    if (i + 1 >= args.Length) throw new ArgumentException("missing value after " + option);
                    string[] v = args[++i].Split(':');
                    if (option == "--controller")
                        controllers.Add(new StandInController(v[0], int.Parse(v[1]), v.Length > 2 ? int.Parse(v[2]) : 1000, v.Length > 3 ? v[3] : null));
                    else if (option == "--ecg" || option == "--ecd" || option == "--new")
                    {
                        if (controllers.Count == 0) throw new ArgumentException(option + " before --controller");
                        int line = "AB".IndexOf(char.ToUpperInvariant(v[0][0]));
                        if (line < 0) throw new ArgumentException("line must be A or B: " + args[i]);
                        var range = v[1].Split('-').Select(byte.Parse).ToArray();
                        byte type = v.Length > 2 ? byte.Parse(v[2], NumberStyles.HexNumber) : option == "--ecd" ? (byte)0xB5 : (byte)6;
                        if (option == "--new") range = new[] { (byte)0, (byte)(range[0] - 1) };
                        for (int a = range[0]; a <= range[range.Length - 1]; a++)
                            controllers.Last().Add(line, new DaliDevice(option == "--new" ? DaliDevice.NoAddress : (byte)a, type) { SwitchCount = (byte)(type == 0xB5 ? 4 : 0) });
                    }
                    else throw new ArgumentException("unknown option " + option);
                }
                if (controllers.Count == 0) throw new ArgumentException("no --controller given");
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is IndexOutOfRangeException || ex is OverflowException)
            {
                Console.Error.WriteLine(ex.Message + "\n" + Usage);
                return 2;
            }

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            foreach (var c in controllers)
            {
                if (log) c.FrameReceived += f => Console.WriteLine("{0} {1} {2}", c.IPAddress, f, f.Reply == null ? "(no reply)" : "");
                c.Start();
            }
            Console.WriteLine("LineController listening on TCP {0} and UDP {1}: {2}", StandInController.DaliPort, StandInController.DiscoveryPort,
                string.Join(", ", controllers.Select(c => string.Format("{0} (controller {1}, site {2}, line A {3} devices, line B {4})",
                    c.IPAddress, c.ControllerId, c.SiteId, c.Lines[0].Devices.Count, c.Lines[1].Devices.Count))));
            stop.WaitOne();
            controllers.ForEach(c => c.Stop());
            return 0;
        }
    }
}
