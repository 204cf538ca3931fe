// Stand-in for the DALI line controller device: the DALI devices on one of its lines and how they
// answer the bus frames (command 130) the controller passes on. Devices change state at once (no
// fades, no timing). Random-address commissioning and memory writes are in DaliCommissioning.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace LineController
{
    /// <summary>
    /// One DALI device. Device types 0xB5 (switch), 0xB6 (PIR), 0xB7 (multi-sensor) and 0xFD (PE
    /// sensor) are extended control devices (ECDs): they have an address space of their own and
    /// answer only after ENABLE DEVICE TYPE 0xB5. Every other type is control gear (ECG).
    /// Fields may be set by a test at any time; the controller changes them under its lock.
    /// </summary>
    public partial class DaliDevice
    {
        public byte Address;
        public byte DeviceType;
        public byte Level, MaxLevel, MinLevel, PhysicalMinLevel = 1, PowerOnLevel, SystemFailureLevel;
        public byte FadeTime, FadeRate;
        public byte Dtr, Dtr1, Dtr2;
        /// <summary>Group membership, bit g = group g (0-15).</summary>
        public ushort Groups;
        /// <summary>Scene levels 0-15; 0xFF (MASK) = not in the scene.</summary>
        public byte[] Scenes = new byte[16];
        /// <summary>Failure bits OR-ed into QUERY STATUS: 0x01 gear failure, 0x02 lamp failure,
        /// 0x08 limit error, 0x20 reset state, 0x80 power failure. Bit 0x04 (lamp on) follows Level.</summary>
        public byte StatusFlags;
        public byte Version = 1;
        public uint RandomAddress = 0xFFFFFF;
        public long LampHours;
        public long Gtin;
        public uint Serial;
        public ushort Firmware = 0x0100;
        /// <summary>ECD answers to 0xF0 (switch count), 0xF1 (slave type), 0xF2 (extended version).</summary>
        public byte SwitchCount, SlaveType, VersionExtended;
        /// <summary>The lux level an ECD answers, low byte to 0xF5 and high byte to 0xF6
        /// (RenleLio.Comms.QueryLuxLevel).</summary>
        public ushort Lux;
        /// <summary>IDENTIFY DEVICE (enhanced 0x25) commands received.</summary>
        public int Identified;
        /// <summary>Answers to a device type's extended queries (0xE0-0xFF after ENABLE DEVICE TYPE
        /// of this device's type), e.g. { 0xFC, 0x01 } for an emergency unit (type 1).</summary>
        public Dictionary<byte, byte> ExtendedQueries = new Dictionary<byte, byte>();
        /// <summary>Memory banks set by a test; banks 0 and 1 are otherwise built from Gtin,
        /// Firmware and Serial (most significant byte first).</summary>
        public Dictionary<int, byte[]> MemoryBanks = new Dictionary<int, byte[]>();

        /// <summary>Address 0xFF: the device has no short address.</summary>
        public const byte NoAddress = 0xFF;
        /// <summary>Commissioning state: INITIALISE enables it, WITHDRAW leaves it out of COMPARE;
        /// ENABLE WRITE MEMORY lets WRITE MEMORY LOCATION write the banks until any frame other than
        /// WRITE MEMORY LOCATION or DTR, DTR1, DTR2 is on the bus.</summary>
        public bool Initialised, Withdrawn, WriteEnabled;

        public DaliDevice(byte address, byte deviceType = 6)
        {
            Address = address;
            DeviceType = deviceType;
            Reset();
            Level = 0;
        }

        public static DaliDevice Ecg(byte address, byte deviceType = 6) { return new DaliDevice(address, deviceType); }

        public static DaliDevice Switch(byte address, byte switchCount = 4)
        {
            return new DaliDevice(address, 0xB5) { SwitchCount = switchCount };
        }

        /// <summary>A sensor ECD: 0xB6 PIR, 0xB7 multi-sensor, 0xFD PE.</summary>
        public static DaliDevice Sensor(byte address, byte deviceType = 0xB6) { return new DaliDevice(address, deviceType); }

        public bool IsControlDevice
        {
            get { return DeviceType == 0xB5 || DeviceType == 0xB6 || DeviceType == 0xB7 || DeviceType == 0xFD; }
        }

        /// <summary>The QUERY STATUS byte.</summary>
        public byte Status
        {
            get { return IsControlDevice ? StatusFlags : (byte)((StatusFlags & 0xFB) | (Level > 0 ? 0x04 : 0)); }
        }

        public bool InGroup(int group) { return (Groups & (1 << group)) != 0; }

        /// <summary>The DALI RESET command: power-on defaults, no groups, no scenes.</summary>
        public void Reset()
        {
            Level = MaxLevel = PowerOnLevel = SystemFailureLevel = 254;
            MinLevel = PhysicalMinLevel;
            FadeTime = 0;
            FadeRate = 7;
            Groups = 0;
            for (int i = 0; i < 16; i++) Scenes[i] = 0xFF;
        }

        /// <summary>Direct arc power: 0 is off, 0xFF (MASK) changes nothing, else clamped to min..max.</summary>
        public void SetArc(byte level)
        {
            if (level == 0xFF) return;
            Level = level == 0 ? (byte)0 : Math.Max(MinLevel, Math.Min(MaxLevel, level));
        }

        /// <summary>READ MEMORY LOCATION: bank DTR1, location DTR; DTR then moves to the next
        /// location. Null (no answer) past the end of the bank or for a bank the device lacks.</summary>
        public byte? ReadMemory()
        {
            byte[] bank;
            if (!MemoryBanks.TryGetValue(Dtr1, out bank)) bank = DefaultBank(Dtr1);
            if (bank == null || Dtr >= bank.Length) return null;
            return bank[Dtr++];
        }

        private byte[] DefaultBank(int bank)
        {
            if (bank > 1) return IsControlDevice && bank <= 10 ? (MemoryBanks[bank] = new byte[128]) : null;   // ECD settings banks 2-9, active profile bank 10
            var b = new byte[bank == 0 ? 15 : 13];
            b[0] = (byte)(b.Length - 1);        // last accessible location
            b[1] = 0xFF;                        // reserved
            b[2] = bank == 0 ? (byte)1 : (byte)0; // bank 0: last accessible bank; bank 1: lock byte
            for (int i = 0; i < 6; i++) b[3 + i] = (byte)(Gtin >> (8 * (5 - i)));
            int serialAt = bank == 0 ? 11 : 9;
            if (bank == 0) { b[9] = (byte)(Firmware >> 8); b[10] = (byte)Firmware; }
            for (int i = 0; i < 4; i++) b[serialAt + i] = (byte)(Serial >> (8 * (3 - i)));
            return b;
        }
    }

    /// <summary>
    /// One DALI line. Handle() takes a bus frame (control, address and data byte) and gives the
    /// three reply bytes the controller returns: [status, value, 0] where status = 0x60 (link bits)
    /// | DaliQueryResult code (0 NoReply, 1 Ok, 3 Failed for colliding answers or a bad check byte),
    /// or for an enhanced (ECD) frame [0x51, 0x00, value], [0x51, 0x02, 0] for an unknown query, and
    /// [0x40, 0x01, 0] when no ECD is at the address.
    /// </summary>
    public partial class DaliBus
    {
        public const byte Link = 0x60;
        public readonly List<DaliDevice> Devices = new List<DaliDevice>();
        private byte? _EnabledType;   // ENABLE DEVICE TYPE, good for the next frame only

        public DaliDevice Find(byte address, bool controlDevice = false)
        {
            return Devices.FirstOrDefault(d => d.Address == address && d.IsControlDevice == controlDevice);
        }

        public byte[] Handle(byte ctrl, byte a, byte d)
        {
            byte? type = _EnabledType;
            _EnabledType = null;
            if (a != 0xC7 && a != 0xA3 && a != 0xC3 && a != 0xC5)
                Devices.ForEach(x => x.WriteEnabled = false);   // every device hears every frame

            if (a >= 0xA0 && a <= 0xFD)
                return Special(a, d, type == 0xB5);

            bool enhanced = type == 0xB5;
            List<DaliDevice> targets = Devices.Where(x => x.IsControlDevice == enhanced && Addressed(x, a)).ToList();
            bool arc = (a & 1) == 0;
            bool query = !arc && ((d >= 0x90 && d <= 0xC5) || (d >= 0xE0 && type.HasValue));

            if (enhanced)
                return Enhanced(targets, d, query);
            if (arc)
                targets.ForEach(x => x.SetArc(d));
            else if (query)
                return Answer(targets.Select(x => Query(x, d, type)).Where(v => v.HasValue).ToList());
            else
                targets.ForEach(x => { x.WriteEnabled = d == 0x81; Command(x, d); });
            return Reply(targets.Count > 0 ? 1 : 0);
        }

        private static bool Addressed(DaliDevice x, byte a)
        {
            if (a >= 0xFE) return true;                                // broadcast
            if ((a & 0x80) != 0) return x.InGroup((a >> 1) & 0x0F);    // group 0x80-0x9F
            return x.Address == (a >> 1);                              // short address
        }

        private byte[] Special(byte a, byte d, bool enhanced)
        {
            switch (a)
            {
                case 0xA3: Devices.ForEach(x => x.Dtr = d); break;
                case 0xC3: Devices.ForEach(x => x.Dtr1 = d); break;
                case 0xC5: Devices.ForEach(x => x.Dtr2 = d); break;
                case 0xC1: _EnabledType = d; break;
                default:
                    byte[] reply = Commission(a, d, Devices.Where(x => x.IsControlDevice == enhanced).ToList());
                    if (reply != null) return reply;
                    break;
            }
            return Reply(Devices.Count > 0 ? 1 : 0);
        }

        internal static byte[] Reply(int code, byte value = 0) { return new byte[] { (byte)(Link | code), value, 0 }; }

        /// <summary>No answer: NoReply; one answer, or several equal ones: Ok; differing: Failed.</summary>
        internal static byte[] Answer(List<byte?> answers)
        {
            if (answers.Count == 0) return Reply(0);
            if (answers.Distinct().Count() > 1) return Reply(3);
            return Reply(1, answers[0].Value);
        }

        private static byte? Query(DaliDevice x, byte q, byte? type)
        {
            if (q >= 0xE0)
            {
                byte v;
                return type == x.DeviceType && x.ExtendedQueries.TryGetValue(q, out v) ? v : (byte?)null;
            }
            if (q >= 0xB0 && q <= 0xBF) return x.Scenes[q - 0xB0];
            switch (q)
            {
                case 0x90: return x.Status;
                case 0x91: return 0xFF;                                          // control gear present
                case 0x92: return (x.StatusFlags & 0x02) != 0 ? (byte)0xFF : (byte?)null;
                case 0x93: return x.Level > 0 ? (byte)0xFF : (byte?)null;
                case 0x94: return (x.StatusFlags & 0x08) != 0 ? (byte)0xFF : (byte?)null;
                case 0x95: return (x.StatusFlags & 0x20) != 0 ? (byte)0xFF : (byte?)null;
                case 0x97: return x.Version;
                case 0x98: return x.Dtr;
                case 0x99: return x.DeviceType;
                case 0x9A: return x.PhysicalMinLevel;
                case 0x9B: return (x.StatusFlags & 0x80) != 0 ? (byte)0xFF : (byte?)null;
                case 0x9C: return x.Dtr1;
                case 0x9D: return x.Dtr2;
                case 0xA0: return x.Level;
                case 0xA1: return x.MaxLevel;
                case 0xA2: return x.MinLevel;
                case 0xA3: return x.PowerOnLevel;
                case 0xA4: return x.SystemFailureLevel;
                case 0xA5: return (byte)((x.FadeTime << 4) | (x.FadeRate & 0x0F));
                case 0xC0: return (byte)x.Groups;
                case 0xC1: return (byte)(x.Groups >> 8);
                case 0xC2: return (byte)(x.RandomAddress >> 16);
                case 0xC3: return (byte)(x.RandomAddress >> 8);
                case 0xC4: return (byte)x.RandomAddress;
                case 0xC5: return x.ReadMemory();
                case 0x96: return x.Address == DaliDevice.NoAddress ? (byte)0xFF : (byte?)null;
            }
            return null;
        }

        private static void Command(DaliDevice x, byte c)
        {
            if (c >= 0x10 && c <= 0x1F) { x.SetArc(x.Scenes[c - 0x10]); return; }
            if (c >= 0x40 && c <= 0x4F) { x.Scenes[c - 0x40] = x.Dtr; return; }
            if (c >= 0x50 && c <= 0x5F) { x.Scenes[c - 0x50] = 0xFF; return; }
            if (c >= 0x60 && c <= 0x6F) { x.Groups |= (ushort)(1 << (c - 0x60)); return; }
            if (c >= 0x70 && c <= 0x7F) { x.Groups &= (ushort)~(1 << (c - 0x70)); return; }
            switch (c)
            {
                case 0x00: x.Level = 0; break;
                case 0x01: case 0x03: if (x.Level > 0 && x.Level < x.MaxLevel) x.Level++; break;   // UP, STEP UP
                case 0x02: case 0x04: if (x.Level > x.MinLevel) x.Level--; break;                  // DOWN, STEP DOWN
                case 0x05: x.Level = x.MaxLevel; break;
                case 0x06: x.Level = x.MinLevel; break;
                case 0x07: x.Level = x.Level <= x.MinLevel ? (byte)0 : (byte)(x.Level - 1); break;
                case 0x08: x.Level = x.Level == 0 ? x.MinLevel : Math.Min(x.MaxLevel, (byte)(x.Level + 1)); break;
                case 0x20: x.Reset(); break;
                case 0x21: x.Dtr = x.Level; break;
                case 0x2A: x.MaxLevel = Math.Max(x.Dtr, x.MinLevel); break;
                case 0x2B: x.MinLevel = Math.Max(x.PhysicalMinLevel, Math.Min(x.Dtr, x.MaxLevel)); break;
                case 0x2C: x.SystemFailureLevel = x.Dtr; break;
                case 0x2D: x.PowerOnLevel = x.Dtr; break;
                case 0x2E: x.FadeTime = Math.Min(x.Dtr, (byte)15); break;
                case 0x2F: x.FadeRate = Math.Max((byte)1, Math.Min(x.Dtr, (byte)15)); break;
                case 0x80:                                                         // STORE DTR AS SHORT ADDRESS
                    if (x.Dtr == 0xFF) x.Address = 0xFF;
                    else if ((x.Dtr & 0x81) == 0x01) x.Address = (byte)(x.Dtr >> 1);
                    break;
            }
        }

        /// <summary>A frame after ENABLE DEVICE TYPE 0xB5, to the ECDs. Commands: groups, RESET
        /// (0x20: groups and settings banks cleared), STORE DTR AS SHORT ADDRESS (0x80), ENABLE
        /// WRITE MEMORY (0x81), IDENTIFY DEVICE (0x25, counted).</summary>
        private static byte[] Enhanced(List<DaliDevice> targets, byte c, bool query)
        {
            if (targets.Count == 0) return new byte[] { 0x40, 0x01, 0 };
            if (!query)
            {
                foreach (var x in targets)
                {
                    x.WriteEnabled = c == 0x81;
                    if (c >= 0x60 && c <= 0x6F) x.Groups |= (ushort)(1 << (c - 0x60));
                    if (c >= 0x70 && c <= 0x7F) x.Groups &= (ushort)~(1 << (c - 0x70));
                    if (c == 0x20) { x.Groups = 0; foreach (int b in x.MemoryBanks.Keys.Where(b => b > 1).ToList()) x.MemoryBanks.Remove(b); }
                    if (c == 0x25) x.Identified++;
                    if (c == 0x80) Command(x, c);
                }
                return new byte[] { 0x51, 0x00, 0 };
            }
            var x0 = targets[0];
            byte? v = null;
            switch (c)
            {
                case 0x90: v = x0.Status; break;
                case 0x97: v = x0.Version; break;
                case 0x98: v = x0.Dtr; break;
                case 0x99: v = x0.DeviceType; break;
                case 0xC0: v = (byte)x0.Groups; break;
                case 0xC1: v = (byte)(x0.Groups >> 8); break;
                case 0xC5: v = x0.ReadMemory(); break;
                case 0xF0: v = x0.SwitchCount; break;
                case 0xF1: v = x0.SlaveType; break;
                case 0xF2: v = x0.VersionExtended; break;
                case 0xF3: v = (byte)x0.Firmware; break;
                case 0xF4: v = (byte)(x0.Firmware >> 8); break;
                case 0xF5: v = (byte)x0.Lux; break;
                case 0xF6: v = (byte)(x0.Lux >> 8); break;
            }
            return v.HasValue ? new byte[] { 0x51, 0x00, v.Value } : new byte[] { 0x51, 0x02, 0 };
        }
    }
}
