namespace DaliBuilding.Tests.Applications
{
    using System;
    using System.ComponentModel.Composition;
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
    using Timer = Dali.Data.Timer;

    /// <summary>
    /// A group, a timer and a holiday edited and saved as GroupSettingsViewModel,
    /// TimerSettingsViewModel and HolidaySettingsViewModel do, with the comms service pointed at a
    /// line controller stand-in and the licence as the program sets it on a machine with no dongle.
    /// The group and holiday editors' Update steps are taken here through the same calls (Mono
    /// can't load the group editor: it holds a WPF CompositeCollection); the timer screens are
    /// driven themselves. Each item is stored; the licence keeps it from the controller.
    /// </summary>
    [Collection("Database")]
    public class ScheduleEditorTests : IDisposable
    {
        [Export(typeof(ITimerSettingsView)), Export(typeof(ITimerListView))]
        public class View : ITimerSettingsView, ITimerListView
        {
            public object DataContext { get; set; }

            public void ActivateDefaultTab() { }
        }

        private readonly IDaliCommService _CommService = DaliCommServiceHelper.DefaultService;
        private readonly ILicenseManager _Licence = LicenseManagementService.DefaultService;
        private readonly ControllerProxy _Proxy = DataProxyHelper.DefaultControllerProxy;

        public ScheduleEditorTests()
        {
            ProgramMaps.Ensure();
        }

        public void Dispose()
        {
            DaliCommServiceHelper.Initialise(_CommService);
            LicenseManagementService.Initialise(_Licence);
            DataProxyHelper.DefaultControllerProxy = _Proxy;
        }

        [Fact]
        public void GroupGivenAPointAndANewNameIsSavedButNotSent()
        {
            using (var controller = Start("127.0.0.130", 130))
            {
                var comms = StartProgram();
                new Group { SiteId = 1, ControllerId = 130, Id = 3, Code = "GA03", Description = "hall", Enabled = true }.Save();
                var point = new Point { SiteId = 1, ControllerId = 130, Line = 0, Address = 2, DeviceType = 6, DeviceTypeId = 2, Enabled = true };
                point.Save();

                // The editor's controller, its group model and device list; the object selector adds
                // the point, the general tab renames the group.
                var status = comms.UseController(130);
                var model = new DataModel<Group>(Group.FindByID(130, 3));
                var devices = model.Data.PointSelected;
                devices.Children.Add(point);
                model.Data.Description = "corridor";

                // Update: a never-synced group syncs its device list and masks, then is saved; the
                // downloads need a connection.
                Assert.True(model.Data.LastSynced == null && devices.IsDirty);
                devices.Sync();
                model.Data.SyncChildren();
                model.Save();

                Assert.Equal(CommunicationStatus.Restricted, status.Status);
                var stored = Group.FindByID(130, 3);
                Assert.Equal("corridor", stored.Description);
                Assert.Equal(point.PointId, stored.PointSelected.Children.Single().PointId);
                Assert.Empty(controller.FramesReceived());
            }
        }

        [Fact]
        public void NewTimerIsSavedUnderItsNumberButNotSent()
        {
            using (var controller = Start("127.0.0.131", 131))
            {
                StartProgram();
                new Timer { SiteId = 1, ControllerId = 131, Id = 1, Code = "TIM001", Enabled = true }.Save();
                var list = new TimerListViewModel(new View());
                var settings = ViewModelFactory.DefaultFactory.Get<TimerSettingsViewModel>();

                // The timer list's New (the lowest free number) and Apply with the defaults; then New
                // again, a start time, Apply. The downloads wait on the licence.
                list.SelectedController = ControllerInfo.FindById(131);
                list.Timers = new AsyncObservableCollection<Timer>(Timer.FindByController(1, 131));
                list.AddNewCommand.Execute(null);
                Assert.True(SpinWait.SpinUntil(() => settings.CurrentCommunicationStatus.Status == CommunicationStatus.Restricted, 30000));
                settings.UpdateCommand.Execute(null);
                Assert.Equal("Timer 'CTRL:131/TIM002' successfully updated.", settings.CurrentProgressStatus.Status);
                list.AddNewCommand.Execute(null);
                settings.TimerModel.Data.StartTime = 0x0800;
                settings.UpdateCommand.Execute(null);

                Assert.Equal(LicenseInfo.noKeyFind, LicenseManagementService.DefaultService.RetrieveLicenseInfo());
                Assert.Equal(new int?[] { 1, 2, 3 }, list.Timers.Select(t => t.Id));
                Assert.Equal("TIM002", Timer.FindByID(131, 2).Code);
                var stored = Timer.FindByID(131, 3);
                Assert.Equal("TIM003", stored.Code);
                Assert.Equal(0x0800, stored.StartTime);
                Assert.Empty(controller.FramesReceived());
            }
        }

        [Fact]
        public void GroupsChangedActionAtATimerIsStoredAndItsTimeZoneReachesTheController()
        {
            using (var controller = Start("127.0.0.215", 215))
            {
                StartProgram();
                var group = new Group { SiteId = 1, ControllerId = 215, Id = 3, Code = "GA03", Description = "hall", Enabled = true };
                group.Save();
                var timer = new Timer { SiteId = 1, ControllerId = 215, Id = 4, Code = "TIM004", Enabled = true };
                timer.Save();
                new GroupTimer { GroupId = group.GroupId, TimerId = timer.TimerId, Mask = GroupTimer.DEFAULT_MASK }.Save();
                var settings = ViewModelFactory.DefaultFactory.Get<TimerSettingsViewModel>();

                // The group editor's Edit schedule hands the timer and the group's action at it; the
                // view sets the action (level 0x40), then Apply.
                var groupTimers = (GroupTimerCollection)Group.FindByID(215, 3).TimerSelected;
                settings.SelectedController = ControllerInfo.FindById(215);
                settings.UpdateTimer(new DataModel<Timer>(groupTimers.Children.Single()), new DataModel<GroupTimer>(groupTimers.Get(timer.TimerId)));
                Assert.True(SpinWait.SpinUntil(() => settings.CurrentCommunicationStatus.Status == CommunicationStatus.Restricted, 30000));
                // Cancel brings back the action it was opened with, which the group timer's Save stores.
                settings.GroupTimerModel.Data.Action.Param = 0x10;
                settings.GroupTimerModel.CancelEdit();
                Assert.Equal(0x8000, settings.GroupTimerModel.Data.Action.Param);
                settings.GroupTimerModel.Data.Action.ActionType = 1;
                settings.GroupTimerModel.Data.Action.ActionValue = 0x40;
                settings.UpdateCommand.Execute(null);

                Assert.Equal("8140", GroupTimer.FindByTimerId(group.GroupId, timer.TimerId).Mask);
                Assert.Empty(controller.FramesReceived());

                // Licensed, the group's time zones go as the group editor sends them (no licence
                // manager handed in here): time zone 4 carries the new action.
                var service = new DaliCommService();
                service.UseController(215);
                service.Gateway.DCBN_DownloadGlueTZ(ControllerInfo.FindById(215), Group.FindByID(215, 3), 4, false);
                service.Close();
                Assert.Contains(controller.FramesReceived(), f => f.Command == DCBMPrime.CMD_GLUE_TIMEZONE.ToString("000") && f.Body == "003" + "004" + "40" + "81");
            }
        }

        [Fact]
        public void HolidayGivenANewDateIsSavedButNotSent()
        {
            using (var controller = Start("127.0.0.132", 132))
            {
                var comms = StartProgram();
                new Holiday { SiteId = 1, ControllerId = 132, Id = 2, Code = "HOL02", Description = "Christmas", Enabled = true, StartDate = new DateTime(2026, 12, 25), Duration = 3 }.Save();

                // As the tree opens a holiday; the view picks day, month and year and a duration.
                var status = comms.UseController(132);
                var model = new DataModel<Holiday>(Holiday.FindById(132, 2));
                model.Data.StartDate = new DateTime(2026, 12, 24);
                model.Data.Duration = 4;

                // Update with its one target controller: saved, and primed only when licensed.
                Assert.True(model.IsDirty);
                model.Save();

                Assert.Equal(CommunicationStatus.Restricted, status.Status);
                Assert.Equal(LicenseInfo.noKeyFind, LicenseManagementService.DefaultService.RetrieveLicenseInfo());
                var stored = Holiday.FindById(132, 2);
                Assert.Equal(new DateTime(2026, 12, 24), stored.StartDate);
                Assert.Equal(4, stored.Duration);
                Assert.Empty(controller.FramesReceived());
            }
        }

        /// <summary>
        /// The part of ApplicationController's start-up these saves read: the view-model factory
        /// (Initialise), the comms service from the container (InitialiseServices) and the licence
        /// as InitLicensingModule sets it.
        /// </summary>
        private static IDaliCommService StartProgram()
        {
            var container = new CompositionContainer(new TypeCatalog(typeof(View), typeof(DaliCommService), typeof(TimerSettingsViewModel)));
            ProgramFactory.Initialise(container);
            DaliCommServiceHelper.Initialise(container);
            var dongle = new DongleSupport();
            dongle.DongleInitialise();
            dongle.DoChallenge();
            dongle.DonglePrimeRuntime();
            var proxy = new ControllerProxy();
            proxy.SetupFilter(new CachedControllerLicenseDataProxy(dongle, null));
            DataProxyHelper.DefaultControllerProxy = proxy;
            var licence = new SentinelV1LicenseManager { LicenseDongle = dongle, ControllerDataProxy = proxy };
            LicenseManagementService.Initialise(licence);
            DaliCommServiceHelper.DefaultService.UpdateLicenseRestriction(licence);
            return DaliCommServiceHelper.DefaultService;
        }

        private static StandInController Start(string ip, int controllerId)
        {
            new ControllerInfo { SiteId = 1, ControllerId = controllerId, IPAddress = ip }.Save();
            var controller = new StandInController(ip, controllerId, 1);
            controller.Start();
            return controller;
        }
    }
}
