// Stand-in for the DALI line controller device: what it does with the configuration gateway's
// (Dali.LineControllerPrime.DCBMPrime) requests beyond storing them. A glue download (120) sets
// the group's enabled bit that ReadGroups (126) reads; Backup (047) copies a ballast's settings
// into the controller's memory, "ballast get curve" (049) answers them in the layout
// BMBallast.Prime reads, and Restore (048) writes them back to the ballast.
using System.Linq;

namespace LineController
{
    public partial class StandInController
    {
        /// <summary>Ballast settings kept by Backup, by ballast number (1-64 line A, 65-128 line B).</summary>
        private readonly System.Collections.Generic.Dictionary<int, byte[]> _Backups = new System.Collections.Generic.Dictionary<int, byte[]>();

        /// <summary>The reply payload, or null to store and acknowledge as any other request.</summary>
        private string GatewayAnswer(Frame f, string first3)
        {
            int n;
            if (!int.TryParse(first3, out n)) return null;
            switch (f.Command)
            {
                case "120":                                   // glue: id, enabled flag, ...
                    if (n >= 1 && n <= 128 && f.Body.Length > 3)
                        _GroupStatus[n - 1] = (byte)(f.Body[3] == '1' ? _GroupStatus[n - 1] | 0x80 : _GroupStatus[n - 1] & 0x7F);
                    return null;
                case "047":                                   // Backup
                    var d = Ballast(n);
                    if (d != null) _Backups[n] = BallastData(d);
                    return null;
                case "048":                                   // Restore
                    byte[] b;
                    var device = Ballast(n);
                    if (device != null && _Backups.TryGetValue(n, out b)) Restore(device, b);
                    return null;
                case "049":                                   // ballast get curve
                    byte[] data;
                    if (!_Backups.TryGetValue(n, out data)) data = Ballast(n) == null ? new byte[27] : BallastData(Ballast(n));
                    return string.Concat(data.Select(x => x.ToString("X2")));
                default:
                    return null;
            }
        }

        private DaliDevice Ballast(int n)
        {
            return n >= 1 && n <= 128 ? Lines[(n - 1) / 64].Find((byte)((n - 1) % 64)) : null;
        }

        /// <summary>Version, device type, physical minimum, actual level, maximum, minimum, power-on,
        /// system failure, fade time/rate, groups 0-7, groups 8-15, scenes 0-15.</summary>
        private static byte[] BallastData(DaliDevice d)
        {
            return new[] { d.Version, d.DeviceType, d.PhysicalMinLevel, d.Level, d.MaxLevel, d.MinLevel, d.PowerOnLevel, d.SystemFailureLevel,
                (byte)((d.FadeTime << 4) | (d.FadeRate & 0x0F)), (byte)d.Groups, (byte)(d.Groups >> 8) }.Concat(d.Scenes).ToArray();
        }

        private static void Restore(DaliDevice d, byte[] b)
        {
            d.MaxLevel = b[4]; d.MinLevel = b[5]; d.PowerOnLevel = b[6]; d.SystemFailureLevel = b[7];
            d.FadeTime = (byte)(b[8] >> 4); d.FadeRate = (byte)(b[8] & 0x0F);
            d.Groups = (ushort)(b[9] | b[10] << 8);
            for (int i = 0; i < 16; i++) d.Scenes[i] = b[11 + i];
        }
    }
}
