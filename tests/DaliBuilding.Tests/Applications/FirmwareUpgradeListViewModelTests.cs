/*
 * Queues a firmware upgrade against StandInController 146 and checks that the queue refuses a
 * second upgrade for the same controller while the first is running. The controller's replies are
 * held on a gate, so the second AddToQueue is tried while the first upgrade still holds the
 * controller. Once the gate opens, the test waits for UpgradeCompleted and compares the bytes the
 * controller received with the file written.
 */
namespace DaliBuilding.Tests.Applications
{
    using System.ComponentModel.Composition.Hosting;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Dali.Common;
    using Dali.Data;
    using DaliBuilding.Applications.ViewModels;
    using DaliBuilding.Applications.Views;
    using DaliBuilding.Tests.Support;
    using global::LineController;
    using Xunit;

    /// <summary>
    /// The firmware upgrade queue, handed a controller as the upgrade prompt queues it
    /// (FirmwareUpgradeSettingsViewModel.AddToQueue; the prompt then selects the queue in the tree,
    /// which needs DeviceListViewModel and so WPF's CollectionView), against a line controller
    /// stand-in (controller 146 on 127.0.0.146).
    /// </summary>
    [Collection("Database")]
    public class FirmwareUpgradeListViewModelTests
    {
        private class FirmwareUpgradeListView : IFirmwareUpgradeListView
        {
            public object DataContext { get; set; }
        }

        [Fact]
        public void QueuedUpgradeHoldsTheControllerUntilTheFileIsSent()
        {
            // i * 3 is cast to byte and wraps modulo 256 (i = 100 gives 300, stored as 44), so the
            // image has varied bytes and the final comparison checks both order and content.
            var image = Enumerable.Range(0, 600).Select(i => (byte)(i * 3)).ToArray();
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, image);
            var gate = new ManualResetEvent(false);
            try
            {
                using (var controller = new StandInController("127.0.0.146", 146, 1))
                {
                    controller.Start();
                    // Each reply blocks until the gate is set, so the first upgrade cannot finish
                    // before the second is offered.
                    controller.ReplyOverride = f => { gate.WaitOne(); return null; };
                    var mainViewModel = ProgramFactory.Initialise(new CompositionContainer());
                    var viewModel = new FirmwareUpgradeListViewModel(new FirmwareUpgradeListView());
                    int queued = 0;
                    var completed = new ManualResetEvent(false);
                    viewModel.UpgradeQueued += (site, id) => queued = id;
                    viewModel.UpgradeCompleted += (site, id, success, message) => completed.Set();
                    var info = new ControllerInfo { SiteId = 1, ControllerId = 146, IPAddress = "127.0.0.146", Version = 2708 };
                    var upgrade = new ControllerUpgrade(info) { FirmwareFileName = file };
                    string error;

                    Assert.True(viewModel.AddToQueue(upgrade, out error));
                    // A second upgrade for controller 146 is refused while the first holds it; its
                    // error is checked below.
                    Assert.False(viewModel.AddToQueue(new ControllerUpgrade(info) { FirmwareFileName = file }, out error));
                    gate.Set();

                    Assert.Equal(146, queued);
                    Assert.StartsWith("Unable to upgrade CTRL:146.", error);
                    // The wait is bounded at 60000 ms and fails with a message rather than
                    // hanging.
                    Assert.True(completed.WaitOne(60000), "no UpgradeCompleted");
                    Assert.Same(upgrade, Assert.Single(viewModel.UpgradeObjects));
                    Assert.True(upgrade.Completed);
                    Assert.Equal(image, controller.FirmwareImage);
                    Assert.Equal(ControllerAvailability.Available, mainViewModel.AvailabilityManager.GetStatus(info));
                    Assert.True(viewModel.ClearCommand.CanExecute(null));
                }
            }
            finally
            {
                // The gate is set again so a failing assert does not leave the controller's reply
                // thread blocked; setting an event that is already set does nothing.
                gate.Set();
                File.Delete(file);
            }
        }
    }
}
