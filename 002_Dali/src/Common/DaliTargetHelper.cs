/*
 * Packs a DALI target type and address into one int and reads them back. 0x00 means a plain
 * address target and 0xFE or above means any device. Values in between have bit 7 set for a slave
 * and clear for a master, and carry an address stored through StoreTargetAddress.
 */
using Lorsalix.App.Common;

namespace Dali.Common
{
    public class DaliTargetHelper
    {
        /// <summary>
        /// Gets default GV settings for a target type.
        /// </summary>
        /// <param name="targetType"></param>
        /// <returns></returns>
        public static int GetDefaultTarget(int targetType)
        {
            // Target types not listed return 0, which ExtractTargetType reads back as Address.
            int target = 0;

            switch (targetType)
            {
                case (int)DaliTargetType.Any:
                    target = 0xFF;
                    break;
                case (int)DaliTargetType.AnySlave:
                    target = BitwiseHelper.SetBit(target, 0);
                    target = BitwiseHelper.SetBit(target, 7);
                    target = StoreTargetAddress(target, 0);
                    break;
                case (int)DaliTargetType.AnyMaster:
                    target = BitwiseHelper.SetBit(target, 0);
                    target = BitwiseHelper.ClearBit(target, 7);
                    target = StoreTargetAddress(target, 0);
                    break;
                case (int)DaliTargetType.Address:
                    target = 0x00;
                    break;
                default:
                    break;
            }

            return target;
        }

        public static int StoreTargetAddress(int target, int targetAddress)
        {
            return BitwiseHelper.Store(target, targetAddress, 1, 6);
        }

        public static int ExtractTargetAddress(int target)
        {
            // Only values 0x01 to 0xFD hold an address; 0x00 and values of 0xFE or above return
            // -1. Halving the truncated value drops bit 0.
            if (target > 0x00 && target < 0xFE)
            {
                return BitwiseHelper.Truncate(target, 7) / 2;
            }
            return -1;
        }

        public static int ExtractTargetType(int target)
        {
            int targetType;
            if (target == 0x00)
            {
                targetType = (int)DaliTargetType.Address;
            }
            else if (target >= 0xFE)
            {
                targetType = (int)DaliTargetType.Any;
            }
            else
            {
                // Bit 7 set is read as AnySlave and bit 7 clear as AnyMaster, matching the bits
                // that GetDefaultTarget sets.
                targetType = (BitwiseHelper.GetBit(target, 7) == 1) ?
                (int)DaliTargetType.AnySlave :
                (int)DaliTargetType.AnyMaster;
            }

            return targetType;
        }
    }
}
