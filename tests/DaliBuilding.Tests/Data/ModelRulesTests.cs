namespace DaliBuilding.Tests.Data
{
    using Dali.Data;
    using Lorsalix.App.Common;
    using Xunit;

    public class ModelRulesTests
    {
        [Fact]
        public void BuildingLevelIsStoredTwentyAboveTheActualLevel()
        {
            var controller = new ControllerInfo { ActualBuildingLevel = 3 };
            Assert.Equal(23, controller.BuildingLevel);

            controller.BuildingLevel = 0;
            Assert.Equal(-20, controller.ActualBuildingLevel);
            Assert.Equal(0, new ControllerInfo().ActualBuildingLevel);
        }

        [Fact]
        public void PointCodeLineAndFittingFollowLineAndAddress()
        {
            var ballast = new Point { Line = 1, Address = 5, DeviceType = (int)DeviceModel.LED };
            var sensor = new Point { Line = 0, Address = 12, IsExtended = true, DeviceType = (int)DeviceModel.SensorPIR };

            Assert.Equal("PB05", ballast.Code);
            Assert.Equal(DaliLine.B, ballast.LineType);
            Assert.Equal(69, ballast.FittingId);
            Assert.Equal(DeviceModel.LED, ballast.Model);
            Assert.Equal("EA12", sensor.Code);
            Assert.Equal(DeviceModel.SensorPIR, sensor.Model);
            Assert.Equal(DeviceModel.Unknown, new Point { DeviceType = 300 }.Model);
        }

        [Fact]
        public void ClearedStepKeepsItsNumber()
        {
            var step = new CommandStep { StepNo = 4, ActionType = 2, ActionValue = 9, Delay = 30, IsEnabled = true };
            step.Reset();

            Assert.Equal(4, step.StepNo);
            Assert.Equal(new[] { 0, 0, 0 }, new[] { step.ActionType, step.ActionValue, step.Delay });
            Assert.False(step.IsEnabled);
            Assert.True(CommandStep.IsDelayMeasuredInMinute(System.TimeSpan.FromSeconds(90)));
            Assert.False(CommandStep.IsDelayMeasuredInMinute(System.TimeSpan.FromSeconds(59)));
        }
    }
}
