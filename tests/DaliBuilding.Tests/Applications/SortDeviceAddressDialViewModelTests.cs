/*
 * Walks the address-sort dial through two assignments against a StandInController that holds
 * control gear at short addresses 5 and 9 on line A. The dial's sort manager is built over an
 * AdvancedDeviceManager connected to that controller and a player that makes no sound, and Sort is
 * started from address 5. Each highlight-then-assign pair gives the highlighted device the current
 * target address and raises the target by one. So lighting the device at 9 first gives it 5, and
 * the one at 5 then gets 6.
 */
namespace DaliBuilding.Tests.Applications
{
    using System.Collections.Generic;
    using Dali.Common;
    using Dali.Data;
    using Dali.Logic;
    using DaliBuilding.Applications.ViewModels;
    using DaliBuilding.Applications.Views;
    using global::LineController;
    using Lorsalix.App.Common;
    using Lorsalix.App.DALI.Logic;
    using Lorsalix.App.IO.Common;
    using Xunit;

    public class SortDeviceAddressDialViewModelTests
    {
        private class SortDeviceAddressDialView : ISortDeviceAddressDialView
        {
            public object DataContext { get; set; }
        }

        /// <summary>
        /// Audio player whose Play does nothing, so sorting runs without sound.
        /// </summary>
        private class SilentPlayer : IAudioPlayer
        {
            public void Play() { }
        }

        [Fact]
        public void DevicesLitInTurnTakeTheAddressesFromTheStart()
        {
            var atFive = DaliDevice.Ecg(5);
            var atNine = DaliDevice.Ecg(9);
            using (var controller = new StandInController("127.0.0.117", 117, 1, lineA: new[] { atFive, atNine }))
            {
                controller.Start();
                var info = new ControllerInfo { IPAddress = "127.0.0.117", SiteId = 1, ControllerId = 117 };
                var devices = new AdvancedDeviceManager(info, DaliHelper.GetComms(info, DaliLine.LineA, true))
                    { SelectedLine = DaliLine.LineA, SelectedBus = DeviceBusType.NonExtended };
                // Only line and address are set; these points name the devices the dial
                // highlights.
                var first = new Point { Address = 5, Line = 0 };
                var second = new Point { Address = 9, Line = 0 };
                var dial = new SortDeviceAddressDialViewModel(new SortDeviceAddressDialView());
                dial.SortManager = new DaliDeviceSortManager(devices, dial, new SilentPlayer());

                // As the prompt does, then the installer lights the fitting at 9 first.
                dial.Sort(new List<IDALIDevice> { first, second }, DaliLine.LineA, 5);
                Assert.Equal(5, dial.CurrentTestResult.TargetAddress);
                dial.HighlightCommand.Execute(second);
                dial.AssignCommand.Execute(null);
                Assert.Equal(6, dial.CurrentTestResult.TargetAddress);
                dial.HighlightCommand.Execute(first);
                dial.AssignCommand.Execute(null);

                Assert.Equal(5, atNine.Address);
                Assert.Equal(6, atFive.Address);
                Assert.Equal(ActionStatus.Successful, dial.CurrentTestResult.Result);
                // With both devices assigned, the result is Successful and Assign can no longer
                // run.
                Assert.False(dial.AssignCommand.CanExecute(null));
            }
        }
    }
}
