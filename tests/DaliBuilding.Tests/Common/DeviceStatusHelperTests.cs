namespace DaliBuilding.Tests.Common
{
    using Dali.Common;
    using Lorsalix.App.Common;
    using Xunit;

    public class DeviceStatusHelperTests
    {
        [Fact]
        public void StatusAndFailureBitsReadAsTheirNames()
        {
            InvalidDataState state;

            // Bit 2 is the lamp's power: clear is OFF, set is ON.
            Assert.Equal("OFF", DeviceStatusHelper.ParseStatus(0x06, 0x00, false, out state));
            Assert.Equal("ON", DeviceStatusHelper.ParseStatus(0x06, 0x04, false, out state));
            Assert.Equal("Lamp Failure, ON", DeviceStatusHelper.ParseStatus(0x06, 0x06, false, out state));
            Assert.Equal(InvalidDataState.Compromised, state);

            // The failure status of LED gear is its query 0xF1; of emergency gear 0xFC.
            Assert.Equal("Short circuit, Thermal shutdown", DeviceStatusHelper.ParseFailureStatus(0x06, 0x21));
            Assert.Equal("Circuit failure, Battery failure", DeviceStatusHelper.ParseFailureStatus(0x01, 0x05));
        }
    }
}
