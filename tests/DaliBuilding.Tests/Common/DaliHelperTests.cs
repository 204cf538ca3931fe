/*
 * Checks that DaliHelper.GroupIndex splits a group code into a bank and an index: in these cases
 * GA16 is index 15 of bank 1, while GA17 starts bank 2 at index 0.
 */
namespace DaliBuilding.Tests.Common
{
    using Dali.Common;
    using Xunit;

    public class DaliHelperTests
    {
        [Theory]
        [InlineData("GA16", 1, 15)]
        [InlineData("GA17", 2, 0)]
        [InlineData("GB03", 5, 2)]
        public void GroupCodeGivesBankAndIndex(string code, int bank, int index)
        {
            int groupIndex, groupBank;
            DaliHelper.GroupIndex(code, out groupIndex, out groupBank);

            Assert.Equal(bank, groupBank);
            Assert.Equal(index, groupIndex);
        }
    }
}
