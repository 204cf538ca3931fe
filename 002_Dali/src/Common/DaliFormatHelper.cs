using System;
using System.Collections.Generic;
using Lorsalix.App.Common;
using System.Globalization;
using System.Linq;
using System.Numerics;

namespace Dali.Common
{
    /// <summary>
    /// Collection of helper methods to assist with data format conversion for Dali application
    /// </summary>
    public class DaliFormatHelper
    {

        /// <summary>
        /// Converts a selection mask into a list of indexes of the selected values.
        /// </summary>
        /// <param name="mask">The selection mask to be converted.</param>
        /// <param name="length">The expected length of the indexed values, if it is 0, 
        /// default length will be used (Dali 31).</param>
        /// <returns>A list indexes of which bit within the selection mask.</returns>
        public static IList<int> ParseSelectionMask(int mask, int length = 0)
        {
            IList<int> selectedIds = new List<int>();
            // if the length is not set, set the default length to 31
            if (length == 0) { length = 31; }
            // Bit i is reported as id i + 1, so mask 0b101 gives [1, 3]; with the default length
            // of 31 the sign bit is never read.
            for (int i = 0; i < length; i++)
            {
                if (mask.GetBit(i) == 1)
                {
                    selectedIds.Add(i + 1);
                }
            }

            return selectedIds;
        }

        /// <summary>
        /// Sets the bits of the selection mask according to the selected IDs.
        /// </summary>
        /// <param name="selectedIds">The indexes of the selected bits.</param>
        /// <param name="indexStartsFromZero">if set to <c>true</c> [the index starts from zero].</param>
        /// <returns>A selection mask</returns>
        public static int GetSelectionMask(IList<int> selectedIds, bool indexStartsFromZero = true)
        {
            int mask = 0;
            foreach (int n in selectedIds)
            {
                // if the index starts from 0 for DALI_Light_Line.Light_Id,
                // we don't need to set the device.SelectionMask as same bit for device.Address 
                // otherwise, the device.SelectionMask starts from first bit while bits for device.Address start from second bit
                int position = indexStartsFromZero ? n : n - 1;
                // The int mask holds only 32 bits, so positions above 31 cannot be represented
                // here; the string overload handles longer masks.
                mask = mask.SetBit(position);
            }

            return mask;
        }

        /// <summary>
        /// Sets the bits for a selection mask.
        /// </summary>
        /// <param name="selectedIds">The indexes of the selected bits.</param>
        /// <param name="maskLength">The expected length of the indexed values, it can't be 0.</param>
        /// <param name="indexStartsFromZero">if set to <c>true</c> [the index starts from zero].</param>
        /// <returns>A string represents the selection mask</returns>
        public static string GetSelectionMask(IList<int> selectedIds, int maskLength, bool indexStartsFromZero = true)
        {
            if (maskLength < 1)
            {
                throw new ArgumentOutOfRangeException("maskLength");
            }

            BigInteger mask = 0;
            BigInteger setBit = new BigInteger(1);

            foreach (int id in selectedIds)
            {
                // With one-based ids, id 1 maps to bit 0; an id of 0 then gives a negative shift,
                // which BigInteger treats as a right shift and sets nothing.
                int position = indexStartsFromZero ? id : id - 1;
                // move createing bit to next position and then use "or" to set to the position
                mask = mask | (setBit << position);
            }

            // BigInteger's "X" puts a sign 0 before a top digit of 8 or more, so that is trimmed
            // before padding with zeros to maskLength. Nothing is truncated, so set bits beyond
            // the length still produce a longer string.
            return mask.ToString("X").TrimStart('0').PadLeft(maskLength, '0');
        }

        /// <summary>
        /// Sets a bit to 1 if the given value is true, otherwise 0.
        /// </summary>
        /// <param name="number">The input value to be updated.</param>
        /// <param name="position">The position of the bit.</param>
        /// <param name="value">if set to <c>true</c> [the bit will be set to 1], otherwise to 0.</param>
        /// <returns>A updated number.</returns>
        public static int SetOrClearBit(int number, int position, bool value)
        {
            return value ? number.SetBit(position) :
                    number.ClearBit(position);
        }

        /// <summary>
        /// Converts a hex selection mask to a list of numbers
        /// </summary>
        /// <param name="mask">The hex mask i.e. "0000"</param>
        /// <param name="indexStartsFromZero">if set to <c>true</c> [indexstarts from zero].</param>
        /// <returns>A list indexes of which bit within the selection mask.</returns>
        public static IList<int> ParseHexSelectionMask(string mask, bool indexStartsFromZero = true)
        {
            IList<int> selectedIds = new List<int>();

            // pad an odd length mask so it can be read in pairs
            if (mask.Length % 2 != 0) { mask = "0" + mask; }

            int step = 0;
            while (mask.Length > 0)
            {
                // Reads the string from its right end, so the last byte holds bits 0 to 7, the one
                // before it bits 8 to 15, and so on.
                string hex = mask.Substring(mask.Length - 2, 2);
                // A pair that is not valid hex makes int.Parse throw a FormatException, and a null
                // mask fails earlier on its Length.
                int val = int.Parse(hex, NumberStyles.HexNumber);

                for (int i = 0; i < 8; ++i)
                {
                    int idIndex = indexStartsFromZero ? i : i + 1;
                    if (val.GetBit(i) == 1)
                    {
                        // Each byte read shifts its ids by 8: for "0100" with zero-based ids, the
                        // final "00" gives nothing and the next "01" gives 8.
                        selectedIds.Add((step * 8) + idIndex);
                    }
                }

                mask = mask.Substring(0, mask.Length - 2);
                ++step;
            }

            return selectedIds;
        }

        /// <summary>
        /// Extracts the input profile action.
        /// </summary>
        /// <param name="param">A single number representing content of all parameters for an action</param>
        /// <param name="flags">The flags for this action</param>
        /// <param name="actionType">Type of the action.</param>
        /// <param name="actionValue">The action value would normally be the dynamic level or a scene.</param>
        public static void ExtractInputProfileAction(string param, out int flags, out int actionType, out int actionValue)
        {
            // parameter for InputProfile.Param has 32 bits and divided into serveral sub parameters on each operation
            // here we retrieve the parameters one by one
            int sequence;
            // An empty or non-numeric param falls back to flags, type and value all being 1
            // instead of failing.
            if (!param.Equals(string.Empty) && int.TryParse(param, out sequence))
            {
                // The layout is value in bits 0 to 7, type in bits 8 to 11 and flags in bits 12 to
                // 15, which mirrors StoreInputProfileAction; bits 16 and above are ignored.
                actionValue = sequence.Extract(0, 8);
                actionType = sequence.Extract(8, 4);
                flags = sequence.Extract(12, 4);
            }
            else
            {
                // in default cases, flag and action will be set to 1
                flags = 1;
                actionType = 1;
                actionValue = 1;
            }
        }

        /// <summary>
        /// Stores action information (including flags) to a number. 
        /// The number will normally be used for InputProfile.Param.
        /// </summary>
        /// <param name="actionType">Type of the action.</param>
        /// <param name="actionValue">The action value normally is the DynamicLevel or a Scene id.</param>
        /// <param name="onlyIfUnoccupied">It will be true, if the action likes to occur only if the room is not occupied.</param>
        /// <param name="onlyIfOff">It will be true, if the action likes to occur only if the room is off.</param>
        /// <param name="onlyIfOn">It will be true, if the action likes to occur only if the room is on.</param>
        /// <param name="enabled">Use this flag to enable or disable the action have effect.</param>
        /// <param name="param">A single number representing content of all parameters for an action</param>
        public static void StoreInputProfileAction(int actionType, int actionValue,
            bool onlyIfUnoccupied, bool onlyIfOff, bool onlyIfOn, bool enabled, out int param)
        {
            // calculate and store flags
            int flags;
            StoreFlagMask(onlyIfUnoccupied, onlyIfOff, onlyIfOn, enabled, out flags);
            // parameter for InputProfile.Param has 32 bits and divided into serveral sub parameters on each operation
            // here we store the parameters one by one
            param = 0;
            // The fields must keep the same offsets and widths as ExtractInputProfileAction so
            // that a stored parameter reads back unchanged.
            param = param.Store(actionValue, 0, 8);
            param = param.Store(actionType, 8, 4);
            param = param.Store(flags, 12, 4);
        }

        /// <summary>
        /// Stores the flags into an integer in the positions of specific bits.
        /// </summary>
        /// <param name="onlyIfUnoccupied">if set to <c>true</c> [only if unoccupied].</param>
        /// <param name="onlyIfOff">if set to <c>true</c> [only if off].</param>
        /// <param name="onlyIfOn">if set to <c>true</c> [only if on].</param>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        /// <param name="flag">The flag.</param>
        public static void StoreFlagMask(bool onlyIfUnoccupied, bool onlyIfOff, bool onlyIfOn, bool enabled, out int flag)
        {
            flag = 0;
            // Flag bits: 0 only if unoccupied, 1 only if off, 2 only if on, 3 enabled. For
            // example, enabled plus only-if-on gives 0b1100, which is 12.
            if (onlyIfUnoccupied) { flag = flag.SetBit(0); }
            if (onlyIfOff) { flag = flag.SetBit(1); }
            if (onlyIfOn) { flag = flag.SetBit(2); }
            if (enabled) { flag = flag.SetBit(3); }
        }

        /// <summary>
        /// Converts the time bias in minutes to time offset.
        /// </summary>
        /// <param name="timeBias">The time bias.</param>
        /// <returns>A string in HH:MM from based on time bias</returns>
        public static string ConvertToTimeOffset(int timeBias)
        {

            // Zero counts as negative, so an offset of 0 prints as "-00:00".
            string sign = timeBias > 0 ? "+" : "-";
            // make both value positives
            timeBias = Math.Abs(timeBias);
            TimeSpan tspan = new TimeSpan(0, timeBias, 0);
            // Formatting through a DateTime keeps only the time of day, so biases of 24 hours or
            // more wrap: 1500 minutes prints as "01:00".
            string offset = new DateTime(tspan.Ticks).ToString("HH:mm");

            return string.Format("{0}{1}", sign, offset);
        }

        /// <summary>
        /// Gets the Dali line index A, B per click type.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="indexStartsFromZero">if set to <c>true</c> [the index starts from zero].</param>
        /// <returns>A when number is under 64, otherwise B</returns>
        public static string GetDALILineIndex(int value, bool indexStartsFromZero)
        {
            // convert to 1 base number to avoid to link with database within this function
            value = indexStartsFromZero ? value + 1 : value;
            // The boundary is inclusive: one-based 64 (zero-based 63) is still line A, and every
            // higher value is line B.
            if (value <= 64) { return "A"; }
            else { return "B"; }
        }


        /// <summary>
        /// Gets the DALI index by the given number using [1,64].
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="indexStartsFromZero">if set to <c>true</c> [the index starts from zero].</param>
        /// <returns>DALI index from 0 to 64</returns>
        public static int GetDALIIndex(int value, bool indexStartsFromZero)
        {
            // convert to 1 base number to avoid to link with database within this function
            value = indexStartsFromZero ? value + 1 : value;
            // Indexes above 64 wrap into the second line: one-based 65 gives 65 % 65 + 1 = 1, and
            // 128 gives 64. From 130 on the modulo wraps again, so 130 gives 1 rather than staying
            // within a single line.
            int indexV2 = value > 64 ? (value % 65) + 1 : value;
            return indexStartsFromZero ? indexV2 - 1 : indexV2;
        }

        /// <summary>
        /// Calculates the index of the controller using its Id.
        /// </summary>
        /// <param name="index">The index with Dali line.</param>
        /// <param name="line">The line type sensor.Value</param>
        /// <param name="indexStartsFromZero">if set to <c>true</c> [the index starts from zero].</param>
        /// <returns>An index of controller.</returns>
        public static int GetControllerIndex(int index, short line, bool indexStartsFromZero)
        {
            // Each line occupies a block of 64 controllers, so line 1 with index 5 gives 69
            // zero-based, or 70 when one-based, because of the increment below.
            int calculation = 64 * line;
            if (!indexStartsFromZero)
            {
                ++calculation;
            }

            return index + calculation;
        }


        /// <summary>
        /// Tries to parse the controller Id from a command string.
        /// </summary>
        /// <param name="command">The command string.</param>
        /// <param name="controllerId">The controller id.</param>
        /// <returns>True if parsing target controller Id from the command string is successful. False otherwise.</returns>
        public static bool TryParseControllerIdFromCommand(string command, out int controllerId)
        {
            // Requires more than 7 characters, a leading "$" and a trailing "00*" before the three
            // digits after "$" are read as the controller id.
            if (!string.IsNullOrEmpty(command) && 
                command.StartsWith("$") && 
                command.EndsWith("00*") &&
                command.Length > 7)
            {
                // $ + controller String + 4_component_octets + *
                // e.g. $001020304*
                // where the component_octets is 00 thus need to be 
                // removed
                string controllerString = command.Substring(1, 3);
                if (int.TryParse(controllerString, out controllerId))
                {
                    return true;
                }
            }

            // Returns -1 whenever the format checks or the number parse fail.
            controllerId =  -1;
            return false;
        }
    }
}
