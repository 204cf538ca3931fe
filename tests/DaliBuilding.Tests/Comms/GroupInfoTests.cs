namespace DaliBuilding.Tests.Comms
{
    using DrameDex;
    using Xunit;

    public class GroupInfoTests
    {
        [Fact]
        public void StatusBitsAndTimerAreReadFromHex()
        {
            var info = new GroupInfo();
            info.Prime("871A");

            Assert.True(info.Enabled);
            Assert.True(info.IsOn);
            Assert.True(info.IsOccupied);
            Assert.True(info.IsOverriden);
            Assert.Equal(26, info.Timer);

            info.Prime("0000");
            Assert.False(info.Enabled || info.IsOn || info.IsOccupied || info.IsOverriden);
        }
    }
}
