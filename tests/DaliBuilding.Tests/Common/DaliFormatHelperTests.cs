/*
 * Checks DaliFormatHelper's conversions, each as a worked value: selection masks as integers and
 * hex strings, input-profile action packing, splitting indexes into lines of 64, time bias as a
 * signed offset, and reading a controller id from a command string.
 */
namespace DaliBuilding.Tests.Common
{
    using System.Collections.Generic;
    using Dali.Common;
    using Xunit;

    public class DaliFormatHelperTests
    {
        [Fact]
        public void SelectionMasksRoundTripOneBasedIds()
        {
            // With one-based ids, id n sets bit n − 1: 1 gives 0x1, 3 gives 0x4 and 31 gives
            // 0x40000000, a sum of 0x40000005.
            int mask = DaliFormatHelper.GetSelectionMask(new List<int> { 1, 3, 31 }, indexStartsFromZero: false);

            Assert.Equal(0x40000005, mask);
            Assert.Equal(new[] { 1, 3, 31 }, DaliFormatHelper.ParseSelectionMask(mask));
        }

        [Fact]
        public void HexSelectionMasksRoundTripAcrossBytes()
        {
            // Zero-based bits 0, 8 and 62 give 0x01, 0x0100 and 0x4000000000000000, written as 16
            // hex digits.
            string mask = DaliFormatHelper.GetSelectionMask(new List<int> { 0, 8, 62 }, 16);

            Assert.Equal("4000000000000101", mask);
            // Bit 63 sets the top bit, so the 16-digit string starts with 8.
            Assert.Equal("8000000000000000", DaliFormatHelper.GetSelectionMask(new List<int> { 63 }, 16));
            Assert.Equal(new[] { 0, 8, 62 }, DaliFormatHelper.ParseHexSelectionMask(mask));
            // Parsing "101" one-based turns bits 0 and 8 into ids 1 and 9.
            Assert.Equal(new[] { 1, 9 }, DaliFormatHelper.ParseHexSelectionMask("101", indexStartsFromZero: false));
        }

        [Fact]
        public void InputProfileActionParamKeepsValueTypeAndFlags()
        {
            int param;
            // The packed value holds the flags, type and value, and Extract takes it back as a
            // decimal string.
            DaliFormatHelper.StoreInputProfileAction(5, 200, onlyIfUnoccupied: false, onlyIfOff: false, onlyIfOn: true, enabled: true, param: out param);

            int flags, actionType, actionValue;
            DaliFormatHelper.ExtractInputProfileAction(param.ToString(), out flags, out actionType, out actionValue);

            // enabled plus onlyIfOn give flags 12. The sequence test shows enabled alone is 8, so
            // onlyIfOn adds 4.
            Assert.Equal(12, flags);
            Assert.Equal(5, actionType);
            Assert.Equal(200, actionValue);

            // Text that does not parse yields 1 for flags, type and value.
            DaliFormatHelper.ExtractInputProfileAction("x", out flags, out actionType, out actionValue);
            Assert.Equal(new[] { 1, 1, 1 }, new[] { flags, actionType, actionValue });
        }

        [Fact]
        public void IndexesSplitIntoLinesOfSixtyFour()
        {
            Assert.Equal("A", DaliFormatHelper.GetDALILineIndex(63, true));
            Assert.Equal("B", DaliFormatHelper.GetDALILineIndex(64, true));
            Assert.Equal(1, DaliFormatHelper.GetDALIIndex(65, false));
            Assert.Equal(63, DaliFormatHelper.GetDALIIndex(127, true));
            Assert.Equal(69, DaliFormatHelper.GetControllerIndex(5, 1, true));
            Assert.Equal(70, DaliFormatHelper.GetControllerIndex(5, 1, false));
        }

        [Fact]
        public void TimeBiasBecomesSignedOffset()
        {
            // The bias is in minutes: 630 is 10 h 30 and −300 is 5 h, each with an explicit sign.
            Assert.Equal("+10:30", DaliFormatHelper.ConvertToTimeOffset(630));
            Assert.Equal("-05:00", DaliFormatHelper.ConvertToTimeOffset(-300));
        }

        [Fact]
        public void ControllerIdIsReadFromALineControllerCommand()
        {
            int controllerId;
            // The id comes back as 12. A command differing only in the digit before '*' is
            // refused, and the out value is then −1.
            Assert.True(DaliFormatHelper.TryParseControllerIdFromCommand("$012130000*", out controllerId));
            Assert.Equal(12, controllerId);

            Assert.False(DaliFormatHelper.TryParseControllerIdFromCommand("$012130001*", out controllerId));
            Assert.Equal(-1, controllerId);
        }
    }
}
