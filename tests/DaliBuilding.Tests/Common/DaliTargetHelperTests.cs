/*
 * Checks how DaliTargetHelper packs DALI targets. Each target type's default matches the listed
 * value and reads back as that type. Storing an address into a default keeps its type.
 */
namespace DaliBuilding.Tests.Common
{
    using Dali.Common;
    using Lorsalix.App.Common;
    using Xunit;

    public class DaliTargetHelperTests
    {
        [Theory]
        [InlineData(DaliTargetType.Any, 0xFF)]
        [InlineData(DaliTargetType.AnySlave, 0x81)]
        [InlineData(DaliTargetType.AnyMaster, 0x01)]
        [InlineData(DaliTargetType.Address, 0x00)]
        public void DefaultTargetReadsBackAsItsType(DaliTargetType type, int expected)
        {
            int target = DaliTargetHelper.GetDefaultTarget((int)type);

            Assert.Equal(expected, target);
            Assert.Equal((int)type, DaliTargetHelper.ExtractTargetType(target));
        }

        [Fact]
        public void StoredAddressKeepsTheSlaveFlag()
        {
            // Address 37 stored into the AnySlave default reads back as 37 with the type
            // unchanged; the Any default carries no address, so extracting one gives -1.
            int target = DaliTargetHelper.StoreTargetAddress(DaliTargetHelper.GetDefaultTarget((int)DaliTargetType.AnySlave), 37);

            Assert.Equal(37, DaliTargetHelper.ExtractTargetAddress(target));
            Assert.Equal((int)DaliTargetType.AnySlave, DaliTargetHelper.ExtractTargetType(target));
            Assert.Equal(-1, DaliTargetHelper.ExtractTargetAddress(0xFF));
        }
    }
}
