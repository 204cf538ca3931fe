/*
 * Checks the data model's derived values against worked numbers: the building level offset, the
 * codes and fitting IDs a point takes from its line and address, how command steps are reset and
 * packed into hex strings, and which firmware revisions still allow configuration. Each test
 * builds its own objects, and only the blueprint test needs a service, which it fills with two
 * blueprints before asking it for a device.
 */
namespace DaliBuilding.Tests.Data
{
    using System;
    using Dali.Data;
    using Dali.Data.FactorySettings;
    using Lorsalix.App.Common;
    using Lorsalix.App.Data.FactorySettings;
    using Xunit;

    public class ModelRulesTests
    {
        [Fact]
        public void BuildingLevelIsStoredTwentyAboveTheActualLevel()
        {
            var controller = new ControllerInfo { ActualBuildingLevel = 3 };
            // The stored level sits twenty above the real one, so 3 is stored as 23 and a stored 0
            // reads back as -20.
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
            // A device type of 300 matches no model, so it reads as Unknown instead of failing.
            Assert.Equal(DeviceModel.Unknown, new Point { DeviceType = 300 }.Model);
        }

        [Fact]
        public void ClearedStepKeepsItsNumber()
        {
            var step = new CommandStep { StepNo = 4, ActionType = 2, ActionValue = 9, Delay = 30, IsEnabled = true };
            step.Reset();

            // Reset zeroes the action, value and delay and disables the step, but leaves its
            // position in the sequence unchanged.
            Assert.Equal(4, step.StepNo);
            Assert.Equal(new[] { 0, 0, 0 }, new[] { step.ActionType, step.ActionValue, step.Delay });
            Assert.False(step.IsEnabled);
            // Ninety seconds counts as a delay in minutes and 59 seconds does not; the exact
            // cut-off between them is not tested.
            Assert.True(CommandStep.IsDelayMeasuredInMinute(System.TimeSpan.FromSeconds(90)));
            Assert.False(CommandStep.IsDelayMeasuredInMinute(System.TimeSpan.FromSeconds(59)));
        }

        [Fact]
        public void SceneReadAsNotAvailableIsAtFullLevelWhenTicked()
        {
            var scene = new ArcPowerLevel(255) { IsAvailable = true };

            Assert.Equal(ArcPowerLevel.MaxArcLevel, scene.Value);
        }

        [Fact]
        public void SwitchTargetTakesBackItsAddressAfterATypeChange()
        {
            var target = new ECDSwitchProfileTarget { TargetType = (int)DaliTargetType.AnySlave, TargetAddress = 5 };
            Assert.Equal(5, target.TargetAddress);

            // The target type changes in between, and the same address must still read back
            // afterwards.
            target.TargetType = (int)DaliTargetType.AnyMaster;
            target.TargetAddress = 5;

            Assert.Equal(5, target.TargetAddress);
        }

        /// <summary>
        /// As ApplicationController registers the blueprints and DeviceListViewModel asks for the
        /// model chosen in the new device dialog: its GTIN, and the device type it gives.
        /// </summary>
        [Fact]
        public void NewDaliIoIsMadeFromItsBlueprint()
        {
            var service = new FactorySettingsProductionService();
            service.RegisterBlueprint(new ECDSwitchV512Blueprint());
            service.RegisterBlueprint(new ECDDaliIoV512Blueprint());
            int gtin = CompatibilityHelper.DaliIoGtin;

            var point = service.Create(Convert.ToString(CompatibilityHelper.GetDeviceType(gtin)), gtin, string.Empty, true) as Point;

            Assert.NotNull(point);
            Assert.Equal(gtin, point.gtin);
            // The DALI I/O blueprint gives the new point four switches.
            Assert.Equal(4, point.Switches.Count);
        }

        [Fact]
        public void ExtendedDeviceOfANewerMajorFirmwareIsNotConfigurable()
        {
            // The major version is the high byte, so (2 << 8) + 10 is version 2.10; only extended
            // devices at major 3 are refused.
            Assert.True(new Point { DeviceType = (int)DeviceModel.LED, FirmwareRevision = 0x0500 }.IsConfigurationSupported);
            Assert.True(new Point { IsExtended = true, DeviceType = (int)DeviceModel.Switch, FirmwareRevision = (2 << 8) + 10 }.IsConfigurationSupported);
            Assert.False(new Point { IsExtended = true, DeviceType = (int)DeviceModel.SensorPE, FirmwareRevision = 3 << 8 }.IsConfigurationSupported);
        }

        [Fact]
        public void StepsAreEncodedAsTheControllerTakesThem()
        {
            var sequence = new Sequence();
            var steps = sequence.CommandSteps;
            Assert.Equal(Sequence.StepCount, steps.Count);
            Assert.All(steps, step => Assert.False(step.IsEnabled));

            steps[1].ActionType = (int)InputProfileActionType.Command;
            steps[1].ActionValue = 5;
            steps[1].Delay = 90;
            steps[1].IsEnabled = true;
            sequence.CommandSteps = steps;

            // Each step takes eight hex characters, so eight steps make 64. Step 0 is all zeros,
            // and step 1 packs flags 8, type 1 and value 5 as 8105 and a delay of 90 as 005A.
            Assert.Equal("00000000" + "8105" + "005A", sequence.Steps.Substring(0, 16));
            Assert.Equal(64, sequence.Steps.Length);
            int flags, type, value;
            // 8105 in hex is 33029, and it is passed as a decimal string to be split back into its
            // flags, type and value.
            Dali.Common.DaliFormatHelper.ExtractInputProfileAction(System.Convert.ToInt32(sequence.Steps.Substring(8, 4), 16).ToString(), out flags, out type, out value);
            Assert.Equal(new[] { 8, 1, 5 }, new[] { flags, type, value });
            var read = sequence.CommandSteps[1];
            // Steps are numbered from one, so index 1 reads as step 2.
            Assert.Equal(new[] { 2, 1, 5, 90 }, new[] { read.StepNo, read.ActionType, read.ActionValue, read.Delay });
            Assert.True(read.IsEnabled);

            var list = new ActionList { Steps = steps };
            Assert.Equal(160, list.Actions.Length);
            Assert.Equal(2, list.Length);
        }
    }
}
