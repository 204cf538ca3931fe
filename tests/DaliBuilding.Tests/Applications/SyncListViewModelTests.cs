/*
 * Runs SyncListViewModel's queue against StandInControllers. In the first test, a sync queued
 * under the no-dongle licence manager ends as Failed with the licence refusal, sends no frames,
 * and releases the controller's availability. Clearing the row afterwards leaves a later lock
 * untouched. In the second test, syncs queued through a real DaliCommService reach two
 * controllers, one of them queued twice, and the test counts the sunrise/sunset frames each
 * receives. Global services (licence manager, comms service) are swapped in around the queue calls
 * and restored in finally blocks.
 */
namespace DaliBuilding.Tests.Applications
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition.Hosting;
    using System.Linq;
    using System.Threading;
    using Dali.Common;
    using Dali.Common.License;
    using Dali.Common.License.DataProxy;
    using Dali.Data;
    using Dali.LineControllerPrime;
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
    /// on a machine with no dongle (controller 145 on 127.0.0.145), or with the comms service
    /// (controllers 152 and 153 on 127.0.0.152-153).
    /// </summary>
    [Collection("Database")]
    public class SyncListViewModelTests
    {
        /// <summary>
        /// The view model only needs something to set its DataContext on.
        /// </summary>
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
                // The returned main view model is kept because its AvailabilityManager is checked
                // after the sync.
                var mainViewModel = ProgramFactory.Initialise(new CompositionContainer());
                var viewModel = new SyncListViewModel(new SyncListView());
                var queued = new List<int>();
                var completed = new ManualResetEvent(false);
                // SyncQueued records controller ids. SyncCompleted sets an event, since completion
                // arrives asynchronously after AddToQueue returns.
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
                // The no-dongle manager is installed only around AddToQueue. The previous manager
                // is restored in finally, so a failed assert cannot leave it installed for other
                // tests.
                LicenseManagementService.Initialise(NoDongleLicence());
                try
                {
                    Assert.True(viewModel.AddToQueue(info, out failure));
                }
                finally
                {
                    LicenseManagementService.Initialise(previous);
                }

                // The refusal is still reported after the previous manager has been restored.
                // WaitOne gives up after 30 seconds.
                Assert.True(completed.WaitOne(30000), "no SyncCompleted");
                Assert.Equal(new[] { 145 }, queued);
                // The finished row stays in ControllerInfos as the same object that was queued,
                // with Failed and the refusal text in its progress status.
                Assert.Same(info, Assert.Single(viewModel.ControllerInfos));
                Assert.Equal(ControllerSyncInfoResult.Failed, info.ResultState);
                Assert.Contains("not licensed", info.CurrentProgressStatus.Status);
                // The status text includes LicenseInfo.noKeyFind, converted with ToString.
                Assert.Contains(LicenseInfo.noKeyFind.ToString(), info.CurrentProgressStatus.Status);
                // A refused sync does not leave the controller locked: its availability is back to
                // Available.
                Assert.Equal(ControllerAvailability.Available, mainViewModel.AvailabilityManager.GetStatus(info.Controller));
                // A predicate that accepts any frame, and still finds none within 500 ms, shows
                // nothing was sent to 127.0.0.145.
                Assert.False(controller.WaitForFrame(f => true, 500));

                // A lock taken since the sync ended stays when the finished row is cleared.
                ControllerAvailability availability;
                // TryLock succeeds here because the finished sync holds no lock.
                Assert.True(mainViewModel.AvailabilityManager.TryLock(info.Controller, ControllerAvailability.UpgradeMode, out availability));
                viewModel.ClearCommand.Execute(null);
                Assert.Empty(viewModel.ControllerInfos);
                // Clearing removes the row but keeps the UpgradeMode lock. The lock is released on
                // the next line so it does not outlast the test.
                Assert.Equal(ControllerAvailability.UpgradeMode, mainViewModel.AvailabilityManager.GetStatus(info.Controller));
                mainViewModel.AvailabilityManager.Unlock(info.Controller);
            }
        }

        [Fact]
        public void QueuedSyncsReachControllersNeverUsedBeforeAndOneQueuedAgain()
        {
            using (var first = new StandInController("127.0.0.152", 152, 1))
            using (var second = new StandInController("127.0.0.153", 153, 1))
            {
                first.Start();
                second.Start();
                // Each of these tests initialises ProgramFactory with its own empty container.
                ProgramFactory.Initialise(new CompositionContainer());
                var viewModel = new SyncListViewModel(new SyncListView());
                // A semaphore rather than an event, because SyncCompleted fires once per sync and
                // each Wait consumes one completion.
                var completed = new SemaphoreSlim(0);
                viewModel.SyncCompleted += (site, id, success, message, errors) => completed.Release();
                new ControllerInfo { SiteId = 1, ControllerId = 152, IPAddress = "127.0.0.152" }.Save();
                new ControllerInfo { SiteId = 1, ControllerId = 153, IPAddress = "127.0.0.153" }.Save();
                // Controller 153 is listed twice: the third sync is queued only after the first
                // two have completed, so the same controller is synced a second time.
                var infos = new[] { 152, 153, 153 }.Select(id => new ControllerSyncInfo
                {
                    Controller = ControllerInfo.FindById(id),
                    IncludeControllerLocation = true,
                    LinesIncluded = new List<DaliLine> { DaliLine.LineA }
                }).ToList();
                string failure;

                var previous = DaliCommServiceHelper.DefaultService;
                // The default comms service is replaced by one composed from DaliCommService for
                // the duration of the syncs.
                DaliCommServiceHelper.Initialise(new CompositionContainer(new TypeCatalog(typeof(DaliCommService))));
                try
                {
                    Assert.True(viewModel.AddToQueue(infos[0], out failure));
                    Assert.True(viewModel.AddToQueue(infos[1], out failure));
                    // The && needs two separate completions, one for each queued controller,
                    // before the third sync is queued.
                    Assert.True(completed.Wait(60000) && completed.Wait(60000), "no SyncCompleted");
                    Assert.True(viewModel.AddToQueue(infos[2], out failure));
                    Assert.True(completed.Wait(60000), "no SyncCompleted");
                }
                finally
                {
                    // The service is closed before the previous one is restored, so no connections
                    // opened by these syncs stay up.
                    DaliCommServiceHelper.DefaultService.Close();
                    DaliCommServiceHelper.Initialise(previous);
                }

                Assert.All(infos, info => Assert.Equal(ControllerSyncInfoResult.Success, info.ResultState));
                // Commands are compared as three-digit strings, hence ToString("000"). Controller
                // 152 gets exactly one such frame and 153 gets two, matching the syncs queued for
                // each.
                Assert.Single(first.FramesReceived(), f => f.Command == DCBMPrime.CMD_SUNRISE_SUNSET.ToString("000"));
                Assert.Equal(2, second.FramesReceived().Count(f => f.Command == DCBMPrime.CMD_SUNRISE_SUNSET.ToString("000")));
            }
        }

        /// <summary>
        /// The licence manager as ApplicationController.InitLicensingModule builds it (before the
        /// tree is loaded), on a machine with no dongle.
        /// </summary>
        internal static SentinelV1LicenseManager NoDongleLicence()
        {
            // The dongle is initialised, challenged and primed in this order before the proxy and
            // manager are built around it.
            var dongle = new DongleSupport();
            dongle.DongleInitialise();
            dongle.DoChallenge();
            dongle.DonglePrimeRuntime();
            var proxy = new ControllerProxy();
            // The cached licence data proxy is given the dongle and null, and becomes the
            // controller proxy's filter.
            proxy.SetupFilter(new CachedControllerLicenseDataProxy(dongle, null));
            return new SentinelV1LicenseManager { LicenseDongle = dongle, ControllerDataProxy = proxy };
        }
    }
}
