/*
 * Checks IPAddressHelper's two forms, one with every part padded to three digits and one with the
 * padding stripped again, and how short, unparsable and null input are handled.
 */
namespace DaliBuilding.Tests.Common
{
    using Dali.Common;
    using Xunit;

    public class IPAddressHelperTests
    {
        [Fact]
        public void FormatsToThreeDigitPartsAndBack()
        {
            string formatted = IPAddressHelper.GetFormattedIPAddress("192.168.1.20");

            Assert.Equal("192.168.001.020", formatted);
            Assert.Equal("192.168.1.20", IPAddressHelper.GetNonFormattedIPAddress(formatted));
        }

        [Fact]
        public void MissingPartsBecomeZeroAndUnparsablePartsGiveEmpty()
        {
            // A two-part input is filled out with zero parts. A non-numeric part gives an empty
            // string rather than an exception, and null gives null.
            Assert.Equal("10.1.0.0", IPAddressHelper.GetNonFormattedIPAddress("10.1"));
            Assert.Equal(string.Empty, IPAddressHelper.GetFormattedIPAddress("10.x.0.1"));
            Assert.Null(IPAddressHelper.GetFormattedIPAddress(null));
        }
    }
}
