/*
 * Tests for the sequence and command list screens under a restricted licence. The constructor sets
 * up the program's globals in order: object maps, a MEF container with the screens and a no-op
 * view, the view-model factory, the comms service, then the no-dongle licence, which is also
 * handed to the comms service. Each test opens a controller on a loopback address, drives the
 * screen through its commands, reads the row back from the database, and checks that no frame
 * reaches the controller within 500 ms. Dispose closes the comms service and clears it and the
 * licence.
 */
namespace DaliBuilding.Tests.Applications
{
    using System;
    using System.ComponentModel.Composition;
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
    /// A sequence and a command list edited and saved as their screens drive them, with the comms
    /// service and the licence as the program sets them up: with no dongle the licence restricts
    /// every controller, so the change is stored and nothing reaches the controller.
    /// </summary>
    [Collection("Database")]
    public class SequenceAndCommandSettingsViewModelTests : IDisposable
    {
        /// <summary>
        /// One no-op view is exported under every view contract, so each screen the factory builds
        /// gets it.
        /// </summary>
        [Export(typeof(IMainView)), Export(typeof(ISequenceSettingsView)), Export(typeof(ICommandListView)),
         Export(typeof(ICommandSettingsView)), Export(typeof(IStepSettingsView))]
        public class View : IMainView, ISequenceSettingsView, ICommandListView, ICommandSettingsView, IStepSettingsView
        {
            public object DataContext { get; set; }

            public void Show() { }

            public void Close() { }

            public void ActivateDefaultTab() { }
        }

        private readonly MainViewModel _Main;
        private readonly SentinelV1LicenseManager _Licence;

        /// <summary>
        /// The parts of ApplicationController.Initialise these screens use: the view-model
        /// factory, the comms service from MEF, the object maps, and the licence of
        /// InitLicensingModule on a machine with no dongle.
        /// </summary>
        public SequenceAndCommandSettingsViewModelTests()
        {
            ProgramMaps.Ensure();
            // Only these types are in the catalog, so the container can build just the comms
            // service and the two factory-made settings screens.
            var container = new CompositionContainer(new TypeCatalog(
                typeof(View), typeof(DaliCommService), typeof(CommandSettingsViewModel), typeof(StepSettingsViewModel)));
            _Main = new MainViewModel(new View());
            ViewModelFactory.Initialise(_Main, container, null, null);
            DaliCommServiceHelper.Initialise(container);

            var dongle = new DongleSupport();
            dongle.DongleInitialise();
            dongle.DoChallenge();
            dongle.DonglePrimeRuntime();
            var proxy = new ControllerProxy();
            // The licence proxy reads through a cache over the dongle and the main view model's
            // tree.
            proxy.SetupFilter(new CachedControllerLicenseDataProxy(dongle, _Main.TreeView));
            _Licence = new SentinelV1LicenseManager { LicenseDongle = dongle, ControllerDataProxy = proxy };
            LicenseManagementService.Initialise(_Licence);
            // Handing the licence to the comms service is what makes controllers report
            // Restricted.
            DaliCommServiceHelper.DefaultService.UpdateLicenseRestriction(_Licence);
        }

        public void Dispose()
        {
            // The service is closed before it is cleared, so no open connection outlasts the test;
            // clearing the licence too leaves neither global set for the next test.
            DaliCommServiceHelper.DefaultService.Close();
            DaliCommServiceHelper.Initialise((IDaliCommService)null);
            LicenseManagementService.Initialise(null);
        }

        [Fact]
        public void EditedSequenceIsStoredAndTheRestrictedControllerGetsNothing()
        {
            using (var controller = Start("127.0.0.135", 135))
            {
                // Although Steps is stored empty, the screen still offers at least two step slots;
                // the test edits Steps[1].
                new Sequence { SiteId = 1, ControllerId = 135, Id = 3, Code = "SEQ03", Description = "lobby", Enabled = true, Steps = string.Empty }.Save();
                var viewModel = new SequenceSettingsViewModel(new View());

                // As the tree opens the sequence; then a step is edited and Update pressed.
                viewModel.SwitchMode(ControllerOperationMode.Edit);
                viewModel.SelectedController = ControllerInfo.FindById(135);
                viewModel.SequenceModel = new DataModel<Sequence>(Sequence.FindByID(135, 3));
                // The status arrives asynchronously; SpinUntil polls for up to 30000 ms until it
                // reads Restricted.
                Assert.True(SpinWait.SpinUntil(() => viewModel.CurrentCommunicationStatus.Status == CommunicationStatus.Restricted, 30000));
                // Steps[1] is edited, then MoveUp puts it at index 0, which is why the stored
                // CommandSteps[0] holds 2, 0x40 and 90.
                viewModel.SelectedStep = viewModel.Steps[1];
                viewModel.SelectedStep.ActionType = 2;
                viewModel.SelectedStep.ActionValue = 0x40;
                viewModel.SelectedStep.Delay = 90;
                viewModel.SelectedStep.IsEnabled = true;
                viewModel.MoveUpCommand.Execute(null);
                viewModel.UpdateCommand.Execute(null);

                var step = Sequence.FindByID(135, 3).CommandSteps[0];
                Assert.Equal(new[] { 2, 0x40, 90 }, new[] { step.ActionType, step.ActionValue, step.Delay });
                Assert.True(step.IsEnabled);
                Assert.Equal("Sequence 'CTRL:135/SEQ03' successfully updated.", viewModel.CurrentProgressStatus.Status);
                // The save leaves the licence name as the main window's title.
                Assert.Equal(_Licence.RetrieveLicenseName(), _Main.Title);
                // The predicate accepts any frame, so false means nothing arrived within 500 ms.
                Assert.False(controller.WaitForFrame(f => true, 500));

                // Clearing the model also clears Steps to null.
                viewModel.SequenceModel = null;
                Assert.Null(viewModel.Steps);
            }
        }

        [Fact]
        public void NewCommandListIsStoredListedAndTheRestrictedControllerGetsNothing()
        {
            using (var controller = Start("127.0.0.136", 136))
            {
                var list = new CommandListViewModel(new View());
                var settings = ViewModelFactory.DefaultFactory.Get<CommandSettingsViewModel>();

                // As the tree opens the controller's command lists; then Add new, a step, Update.
                list.SelectedController = ControllerInfo.FindById(136);
                // The list starts from the controller's existing command lists.
                list.ActionLists = new AsyncObservableCollection<ActionList>(list.SelectedController.ActionLists);
                // AddNew fills the settings screen the factory hands out, which is why the test
                // reads CommandModel and Steps from that instance.
                list.AddNewCommand.Execute(null);
                Assert.True(SpinWait.SpinUntil(() => settings.CurrentCommunicationStatus.Status == CommunicationStatus.Restricted, 30000));
                settings.CommandModel.Data.Description = "all off";
                settings.Steps[0].ActionType = 3;
                settings.Steps[0].ActionValue = 0;
                settings.Steps[0].IsEnabled = true;
                settings.UpdateCommand.Execute(null);

                // Reads the new list back: with no list before it, it is coded LST01 and holds the
                // one step set above.
                var stored = ActionList.FindById(1, 136, 1);
                Assert.Equal("LST01", stored.Code);
                Assert.Equal(1, stored.Length);
                Assert.Equal(3, stored.Steps[0].ActionType);
                Assert.Equal(stored.ActionListId, list.SelectedActionList.ActionListId);
                Assert.Equal("Command 'CTRL:136/LST01' successfully updated.", settings.CurrentProgressStatus.Status);
                // After this save, the list's start command cannot run.
                Assert.False(list.StartListCommand.CanExecute(null));
                Assert.False(controller.WaitForFrame(f => true, 500));
            }
        }

        /// <summary>
        /// Saves the controller row with its address, then starts the listener; each caller
        /// disposes it through a using block.
        /// </summary>
        private static StandInController Start(string ip, int controllerId)
        {
            new ControllerInfo { SiteId = 1, ControllerId = controllerId, IPAddress = ip }.Save();
            var controller = new StandInController(ip, controllerId, 1);
            controller.Start();
            return controller;
        }
    }
}
