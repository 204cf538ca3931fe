// Stand-in for the DALI line controller device: how the devices on a line answer the special
// commands of random-address commissioning (IEC 62386-102: INITIALISE, RANDOMISE, SEARCHADDR,
// COMPARE, WITHDRAW, PROGRAM / VERIFY / QUERY SHORT ADDRESS, TERMINATE) and WRITE MEMORY LOCATION.
using System;
using System.Collections.Generic;
using System.Linq;

namespace LineController
{
    public partial class DaliBus
    {
        private readonly Random _Random = new Random();
        private uint _SearchAddress = 0xFFFFFF;

        /// <summary>
        /// A special command to the ECGs, or after ENABLE DEVICE TYPE 0xB5 to the ECDs; null for
        /// the specials handled by the caller.
        /// </summary>
        private byte[] Commission(byte a, byte d, List<DaliDevice> devices)
        {
            var selected = devices.Where(x => x.Initialised).ToList();
            var found = selected.Where(x => x.RandomAddress == _SearchAddress).ToList();
            switch (a)
            {
                case 0xA1:                                               // TERMINATE
                    devices.ForEach(x => x.Initialised = x.Withdrawn = false);
                    break;
                case 0xA5:                                               // INITIALISE: 0 all, 0xFF unaddressed, else one address
                    foreach (var x in devices.Where(x => d == 0 || (d == 0xFF ? x.Address == DaliDevice.NoAddress : (d & 1) == 1 && x.Address == d >> 1)))
                    {
                        x.Initialised = true;
                        x.Withdrawn = false;
                    }
                    break;
                case 0xA7:                                               // RANDOMISE
                    selected.ForEach(x => x.RandomAddress = (uint)_Random.Next(0x1000000));
                    break;
                case 0xA9:                                               // COMPARE
                    return Answer(selected.Where(x => !x.Withdrawn && x.RandomAddress <= _SearchAddress).Select(x => (byte?)0xFF).ToList());
                case 0xAB:                                               // WITHDRAW
                    found.ForEach(x => x.Withdrawn = true);
                    break;
                case 0xB1: _SearchAddress = (_SearchAddress & 0x00FFFF) | ((uint)d << 16); break;
                case 0xB3: _SearchAddress = (_SearchAddress & 0xFF00FF) | ((uint)d << 8); break;
                case 0xB5: _SearchAddress = (_SearchAddress & 0xFFFF00) | d; break;
                case 0xB7:                                               // PROGRAM SHORT ADDRESS
                    found.ForEach(x => x.Address = d == 0xFF ? DaliDevice.NoAddress : (byte)(d >> 1));
                    break;
                case 0xB9:                                               // VERIFY SHORT ADDRESS
                    return Answer(selected.Where(x => x.Address != DaliDevice.NoAddress && x.Address == d >> 1).Select(x => (byte?)0xFF).ToList());
                case 0xBB:                                               // QUERY SHORT ADDRESS
                    return Answer(found.Where(x => !x.Withdrawn).Select(x => (byte?)(x.Address == DaliDevice.NoAddress ? 0xFF : (x.Address << 1) | 1)).ToList());
                case 0xC7:                                               // WRITE MEMORY LOCATION: bank DTR1, location DTR
                    return Answer(Devices.Where(x => x.WriteEnabled).Select(x => x.WriteMemory(d)).ToList());
                default:
                    return null;
            }
            return Reply(devices.Count > 0 ? 1 : 0);
        }
    }

    public partial class DaliDevice
    {
        /// <summary>Writes a byte at location DTR of bank DTR1 (banks 2-10 of an ECD), then moves DTR
        /// on; the answer is the byte written, null where the bank can't be written.</summary>
        public byte? WriteMemory(byte value)
        {
            byte[] bank;
            if (Dtr1 < 2 || (!MemoryBanks.TryGetValue(Dtr1, out bank) && (bank = DefaultBank(Dtr1)) == null) || Dtr >= bank.Length)
                return null;
            bank[Dtr++] = value;
            return value;
        }
    }
}
