// Stand-in for the maker's application library (Lorsalix.App): bit helpers, as the project calls them.
namespace Lorsalix.App.Common
{
    using System;

    /// <summary>
    /// Reads and writes single bits and bit fields of an integer. Bit 0 is the least significant.
    /// </summary>
    public static class BitwiseHelper
    {
        /// <summary>Gives 1 when the bit is set, else 0.</summary>
        public static int GetBit(this int value, int bit)
        {
            return (value >> bit) & 1;
        }

        public static int SetBit(this int value, int bit)
        {
            return value | (1 << bit);
        }

        public static int ClearBit(this int value, int bit)
        {
            return value & ~(1 << bit);
        }

        /// <summary>Gives the field of <paramref name="length"/> bits that starts at bit <paramref name="start"/>.</summary>
        public static int Extract(this int value, int start, int length)
        {
            return (value >> start) & ((1 << length) - 1);
        }

        /// <summary>Writes <paramref name="field"/> into the field of <paramref name="length"/> bits at bit <paramref name="start"/>.</summary>
        public static int Store(this int target, int field, int start, int length)
        {
            int mask = ((1 << length) - 1) << start;
            return (target & ~mask) | ((field << start) & mask);
        }

        /// <summary>Keeps the low <paramref name="bits"/> bits.</summary>
        public static int Truncate(int value, int bits)
        {
            return value & ((1 << bits) - 1);
        }

        /// <summary>Eight characters, most significant bit first.</summary>
        public static string ToBitString(byte value)
        {
            return Convert.ToString(value, 2).PadLeft(8, '0');
        }
    }
}
