/*
 * Tests for the device list screen's scan, its licence gate and the new-device dialog's ordering.
 * The scan test opens a controller at a loopback address with three devices on line A, connects
 * through the comms service that Services builds from a MEF container, and runs an
 * AdvancedDeviceManager scan with the screen's settings. The licence test builds the no-dongle
 * licence chain and expects the check to refuse and report exactly one error. Dispose clears the
 * process-wide comms service after each test.
 */
namespace DaliBuilding.Tests.Applications
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Linq;
    using System.Threading;
    using Dali.Common;
    using Dali.Common.License;
    using Dali.Common.License.DataProxy;
    using Dali.Data;
    using Dali.Logic;
    using DaliBuilding.Applications.Common;
    using DaliBuilding.Applications.Common.License.DataProxy;
    using DaliBuilding.Applications.ViewModels;
    using DaliBuilding.Applications.Views;
    using global::LineController;
    using Lorsalix.App.Common;
    using Xunit;

    /// <summary>
    /// The device list's scan. DeviceListViewModel can't be loaded under Mono (its fields are WPF
    /// types), so the scan is driven through the calls it makes, and its licence gate through the
    /// CommsActivatableViewModel check its StartScan runs first.
    /// </summary>
    [Collection("Database")]
    public class DeviceListViewModelTests : IDisposable
    {
        /// <summary>
        /// The comms service is process-wide: a sync run by another test opens its own socket only
        /// while none is set (SyncItem.Connect).
        /// </summary>
        public void Dispose()
        {
            // The cast picks the overload that takes a service instead of the container overload
            // that Services uses; without it, a bare null would be ambiguous.
            DaliCommServiceHelper.Initialise((IDaliCommService)null);
        }

        /// <summary>
        /// The view also implements IMainView, so one instance can back both MainViewModel and the
        /// factory in Services; its methods do nothing, so no window opens.
        /// </summary>
        private class DeviceListView : IDeviceListView, IMainView
        {
            public object DataContext { get; set; }
            public void Show() { }
            public void Close() { }
        }

        /// <summary>
        /// A no-op dialog view, so that NewDeviceListViewModel can be built without a window.
        /// </summary>
        private class NewDeviceListView : INewDeviceListView
        {
            public object DataContext { get; set; }
            public void ShowDialog(object owner) { }
            public void Hide() { }
        }

        /// <summary>A device screen whose action is behind the licence check, as StartScan is.</summary>
        private class DeviceActions : CommsActivatableViewModel<IDeviceListView>
        {
            public DeviceActions() : base(new DeviceListView()) { }
            public override int HelpContextId { get { return 0; } }
            protected override void WireCommands() { }
            /// <summary>
            /// Makes the protected AuthoriseLicense callable from the test and passes back its
            /// result.
            /// </summary>
            public bool Authorise() { return AuthoriseLicense(true); }
        }

        private class RecordingMessageService : IDaliMessageService
        {
            /// <summary>
            /// Only errors are recorded, as the message or the exception's Message, in the order
            /// they are reported; questions answer false or null.
            /// </summary>
            public readonly List<string> Errors = new List<string>();
            public object MainWindow { get; set; }
            public bool ShowYesNoQuestion(string message) { return false; }
            public bool? ShowQuestion(string message) { return null; }
            public string ShowStringQuestion(string message) { return null; }
            public string ShowStringQuestion(object owner, string message) { return null; }
            public void ShowMessage(string message) { }
            public void ShowWarning(string message) { }
            public void ShowError(string message) { Errors.Add(message); }
            public void ShowError(object owner, Exception ex) { Errors.Add(ex.Message); }
            public void ShowError(Exception ex) { Errors.Add(ex.Message); }
            public void ShowMessage(object owner, string message) { }
            public void ShowWarning(object owner, string message) { }
            public void ShowError(object owner, string message) { Errors.Add(message); }
            public bool? ShowQuestion(object owner, string message) { return null; }
            public bool ShowYesNoQuestion(object owner, string message) { return false; }
        }

        [Fact]
        public void ScanThroughTheCommsServiceFindsTheDevicesOfTheLine()
        {
            // The controller row carries the address the StandInController listens on, which the
            // comms service uses when controller 140 is selected.
            new ControllerInfo { SiteId = 1, ControllerId = 140, IPAddress = "127.0.0.140" }.Save();
            // Three devices on line A at addresses 0, 5 and 9; the scan should report them as
            // PA00, PA05 and PA09.
            using (var controller = new StandInController("127.0.0.140", 140, 1, lineA: new[] { DaliDevice.Ecg(0), DaliDevice.Ecg(5), DaliDevice.Ecg(9) }))
            {
                controller.Start();
                var service = Services(new RecordingMessageService());
                CommunicationStatusInfo status = null;
                // The handler keeps the last status reported; its Status and Socket are read once
                // the connect has finished.
                service.CommunicationAttemptFinished += s => status = s;

                // Selecting the controller, then as InitialiseManager, UseGlobalSettings and
                // StartScan do with the screen's and the scan dialog's defaults.
                var selected = ControllerInfo.FindById(140);
                // Waits up to 30000 ms for the asynchronous connect, so a controller that never
                // answers fails the test instead of hanging it.
                Assert.True(service.BeginUseController(selected.ControllerId).AsyncWaitHandle.WaitOne(30000));
                Assert.Equal(CommunicationStatus.Connected, status.Status);
                // The manager talks to line A over the socket the comms service just opened.
                var manager = new AdvancedDeviceManager(selected, DaliHelper.GetComms(status.Socket, DaliLine.LineA, false));
                var completed = new ManualResetEvent(false);
                // The scan runs asynchronously; its completion sets the event, and the test waits
                // up to 120000 ms for it.
                manager.DeviceScanCompleted += ok => completed.Set();
                manager.SelectedLine = DaliLine.LineA;
                manager.SelectedBus = DeviceBusType.NonExtended;
                Assert.True(manager.StartScan(false, false, 0x00, 0x3F, 0x00, 0x14));
                Assert.True(completed.WaitOne(120000));
                service.Close();

                // Codes are sorted ordinally, so the order in which devices were found does not
                // matter.
                Assert.Equal(new[] { "PA00", "PA05", "PA09" }, manager.DevicesFound.Select(d => d.Code).OrderBy(c => c, StringComparer.Ordinal));
                Assert.All(manager.DevicesFound, d => Assert.Equal(DaliQueryResult.On, d.QueryResult));
                Assert.Equal(64, manager.AddressesScanned);
            }
        }

        /// <summary>The devices a scan found, as the device list hands them to their dialog.</summary>
        [Fact]
        public void NewDevicesAreAnnouncedInAddressOrder()
        {
            var viewModel = new NewDeviceListViewModel(new NewDeviceListView());
            IList<NewObject<Point>> announced = null;
            // Keeps the list held by the view model each time NewDevices is announced; other
            // property changes leave the captured value as it was.
            viewModel.PropertyChanged += (s, e) => announced = e.PropertyName == "NewDevices" ? viewModel.NewDevices : announced;

            // The addresses are given as 9, 2, 5, and the announced list reads 2, 5, 9, so the
            // setter puts them in order.
            viewModel.NewDevices = new short[] { 9, 2, 5 }.Select(a => new NewObject<Point>(new Point { Address = a })).ToList();

            Assert.Equal(new short[] { 2, 5, 9 }, announced.Select(d => d.Object.Address));
        }

        [Fact]
        public void WithNoDongleADeviceActionIsRefusedWithTheDongleMessage()
        {
            var messages = new RecordingMessageService();
            Services(messages);
            // Read after Services, so the factory returns the MainViewModel built there.
            var mainViewModel = ViewModelFactory.DefaultFactory.MainViewModelInstance;
            // As ApplicationController.InitLicensingModule builds it, on a machine with no dongle.
            var dongle = new DongleSupport();
            // The three dongle calls are made in the order the program makes them at start-up.
            dongle.DongleInitialise();
            dongle.DoChallenge();
            dongle.DonglePrimeRuntime();
            var proxy = new ControllerProxy();
            // The controller proxy filters through a cached licence proxy over the dongle and the
            // main view's tree.
            proxy.SetupFilter(new CachedControllerLicenseDataProxy(dongle, mainViewModel.TreeView));
            var licence = new SentinelV1LicenseManager { LicenseDongle = dongle, ControllerDataProxy = proxy };
            // The licence manager is process-wide, so the finally block clears it again even when
            // an assertion fails.
            LicenseManagementService.Initialise(licence);
            try
            {
                Assert.False(new DeviceActions().Authorise());

                // Single also fails if the check reported more than one error.
                Assert.Equal("Dongle not found. Contact your Lumenor representative.", messages.Errors.Single());
                // A refusal also sets the main window title to the dongle's display title.
                Assert.Equal(dongle.DisplayTitle(), mainViewModel.Title);
            }
            finally
            {
                LicenseManagementService.Initialise(null);
            }
        }

        /// <summary>
        /// The services start-up hands the screens (ApplicationController.InitialiseServices), the
        /// comms service from its MEF export.
        /// </summary>
        private static IDaliCommService Services(IDaliMessageService messages)
        {
            // Only DaliCommService is in the catalog; the recording service is exported under
            // IDaliMessageService, the static type of messages, for the comms service and message
            // helper to find.
            var container = new CompositionContainer(new TypeCatalog(typeof(DaliCommService)));
            container.ComposeExportedValue(messages);
            var view = new DeviceListView();
            ViewModelFactory.Initialise(new MainViewModel(view), container, null, null);
            MessageServiceHelper.Initialise(view, container);
            DaliCommServiceHelper.Initialise(container);
            // The helper's default service is the one it built from the container.
            return DaliCommServiceHelper.DefaultService;
        }
    }
}
