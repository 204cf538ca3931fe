namespace DaliBuilding.Tests.Applications
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition.Hosting;
    using System.Threading;
    using Dali.Common;
    using Dali.Common.License;
    using Dali.Common.License.DataProxy;
    using Dali.Data;
    using DaliBuilding.Applications.Common;
    using DaliBuilding.Applications.Common.License.DataProxy;
    using DaliBuilding.Applications.ViewModels;
    using DaliBuilding.Applications.Views;
    using DaliBuilding.Tests.Support;
    using global::LineController;
    using Lorsalix.App.Common;
    using Xunit;

    /// <summary>
    /// The sync queue, handed a controller as the sync prompt queues it
    /// (SyncSettingsViewModel.AddToQueue; the prompt then selects the queue in the tree, which
    /// needs DeviceListViewModel and so WPF's CollectionView), with the licence the program builds
    /// on a machine with no dongle (controller 145 on 127.0.0.145).
    /// </summary>
    [Collection("Database")]
    public class SyncListViewModelTests
    {
        private class SyncListView : ISyncListView
        {
            public object DataContext { get; set; }
        }

        [Fact]
        public void QueuedSyncCompletesWithTheLicenceRefusal()
        {
            using (var controller = new StandInController("127.0.0.145", 145, 1))
            {
                controller.Start();
                var mainViewModel = ProgramFactory.Initialise(new CompositionContainer());
                var viewModel = new SyncListViewModel(new SyncListView());
                var queued = new List<int>();
                var completed = new ManualResetEvent(false);
                viewModel.SyncQueued += (site, id) => queued.Add(id);
                viewModel.SyncCompleted += (site, id, success, message, errors) => completed.Set();
                var info = new ControllerSyncInfo
                {
                    Controller = new ControllerInfo { SiteId = 1, ControllerId = 145, IPAddress = "127.0.0.145" },
                    IncludeController = true,
                    IncludeECG = true,
                    IncludeECD = true,
                    IncludeControllerLocation = true,
                    IncludeDeviceType = true,
                    LinesIncluded = new List<DaliLine> { DaliLine.LineA, DaliLine.LineB }
                };
                string failure;

                var previous = LicenseManagementService.DefaultService;
                LicenseManagementService.Initialise(NoDongleLicence());
                try
                {
                    Assert.True(viewModel.AddToQueue(info, out failure));
                }
                finally
                {
                    LicenseManagementService.Initialise(previous);
                }

                Assert.True(completed.WaitOne(30000), "no SyncCompleted");
                Assert.Equal(new[] { 145 }, queued);
                Assert.Same(info, Assert.Single(viewModel.ControllerInfos));
                Assert.Equal(ControllerSyncInfoResult.Failed, info.ResultState);
                Assert.Contains("not licensed", info.CurrentProgressStatus.Status);
                Assert.Contains(LicenseInfo.noKeyFind.ToString(), info.CurrentProgressStatus.Status);
                Assert.Equal(ControllerAvailability.Available, mainViewModel.AvailabilityManager.GetStatus(info.Controller));
                Assert.False(controller.WaitForFrame(f => true, 500));

                viewModel.ClearCommand.Execute(null);
                Assert.Empty(viewModel.ControllerInfos);
            }
        }

        /// <summary>
        /// The licence manager as ApplicationController.InitLicensingModule builds it (before the
        /// tree is loaded), on a machine with no dongle.
        /// </summary>
        private static SentinelV1LicenseManager NoDongleLicence()
        {
            var dongle = new DongleSupport();
            dongle.DongleInitialise();
            dongle.DoChallenge();
            dongle.DonglePrimeRuntime();
            var proxy = new ControllerProxy();
            proxy.SetupFilter(new CachedControllerLicenseDataProxy(dongle, null));
            return new SentinelV1LicenseManager { LicenseDongle = dongle, ControllerDataProxy = proxy };
        }
    }
}
