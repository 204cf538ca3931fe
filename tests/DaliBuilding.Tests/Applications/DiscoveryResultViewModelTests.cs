/*
 * Drives controller discovery from the results screen against StandInController instances on
 * loopback addresses, and checks what is stored only after a save. Each test starts a controller,
 * has ProgramFactory build the view-models, waits for the background search by polling IsBusy, and
 * then saves through the view-model's commands. Two tests follow the branches a save can take: an
 * offline controller with the same id opens the sync dialog, and a stored controller with another
 * address opens the controller id dialog. The dialogs are the test's DialogView, whose Shown flag
 * and DataContext show which dialog opened and let the test confirm it.
 */
namespace DaliBuilding.Tests.Applications
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Linq;
    using System.Threading;
    using System.Waf.Applications;
    using Dali.Data;
    using DaliBuilding.Applications.Common;
    using DaliBuilding.Applications.Common.TreeView;
    using DaliBuilding.Applications.ViewModels;
    using DaliBuilding.Applications.Views;
    using DaliBuilding.Tests.Support;
    using global::LineController;
    using Lorsalix.App.Common;
    using Xunit;

    [Collection("Database")]
    public class DiscoveryResultViewModelTests
    {
        /// <summary>
        /// One class serves the three list views, because each needs only DataContext; Program
        /// exports a single instance under all three interfaces.
        /// </summary>
        private class DiscoveryResultView : IDiscoveryResultView, ISyncListView, IFirmwareUpgradeListView
        {
            public object DataContext { get; set; }
        }

        /// <summary>
        /// ShowDialog sets Shown and both Hide and Close clear it, so a test can tell that a dialog
        /// opened and that confirming it dismissed it.
        /// </summary>
        private class DialogView : IDiscoverySyncView, IControllerIdSettingsView
        {
            public object DataContext { get; set; }

            public bool Shown { get; private set; }

            public void ShowDialog(object owner) { Shown = true; }

            public void Hide() { Shown = false; }

            public void Close() { Shown = false; }
        }

        [Fact]
        public void FoundControllerIsListedAndStoredWhenSaved()
        {
            using (var controller = new StandInController("127.0.0.116", 116, 1))
            {
                controller.Start();
                ProgramFactory.Initialise(new CompositionContainer());
                var viewModel = new DiscoveryResultViewModel(new DiscoveryResultView());
                var available = false;
                var added = new List<ControllerInfo>();
                // The |= keeps the flag true once an IsDiscoveryResultAvailable change has been
                // raised, even if later events name other properties.
                viewModel.PropertyChanged += (s, e) => available |= e.PropertyName == "IsDiscoveryResultAvailable";
                viewModel.ControllerAdded += added.Add;

                // As the IP range dialog does: the range 127.0.0.116 to 127.0.0.116.
                Assert.True(viewModel.CanDiscover());
                viewModel.DiscoverByTargetAddress("127.0.0", 116, 116);
                // Discovery runs in the background; SpinUntil polls IsBusy and returns false after
                // 30000 ms, so a search that never ends fails the assert rather than hanging the
                // run.
                Assert.True(SpinWait.SpinUntil(() => !viewModel.IsBusy, 30000));

                Assert.True(available);
                var found = Assert.Single(viewModel.DiscoveredControllers);
                Assert.Equal("127.0.0.116", found.IPAddress);
                // Finding a controller stores nothing; the database gains controller 116 only when
                // SaveCommand runs below.
                Assert.Null(ControllerInfo.FindById(116));

                viewModel.SelectedController = found;
                viewModel.SaveCommand.Execute(null);

                // Single throws unless exactly one ControllerAdded event was raised for the save.
                Assert.Same(found, added.Single());
                var stored = ControllerInfo.FindById(116);
                Assert.Equal("127.0.0.116", stored.IPAddress);
                Assert.Equal(1, stored.SiteId);
            }
        }

        /// <summary>
        /// The toolbar's Find All as MainViewModel.InitialiseToolbar runs it; the tree then selects
        /// the discovery result node and the main window activates its view-model
        /// (ActivateSelectedTreeNode), which needs WPF here, so the test activates it as that does.
        /// The tests' broadcast address (App.config) is this stand-in's, controller 190 on 127.0.0.190.
        /// </summary>
        [Fact]
        public void FindAllShowsTheResultAndSaveAllStoresIt()
        {
            using (var controller = new StandInController("127.0.0.190", 190, 1))
            {
                controller.Start();
                // The catalog holds only the results view-model; its view is exported by hand,
                // because the program's view needs WPF.
                var container = new CompositionContainer(new TypeCatalog(typeof(DiscoveryResultViewModel)));
                container.ComposeExportedValue<IDiscoveryResultView>(new DiscoveryResultView());
                MainViewModel mainViewModel = null;
                // The variable is declared first so the lambda can capture it; the command runs
                // only after Initialise has returned and assigned it. A parameter that is not a
                // ViewModel reaches Activate as null.
                mainViewModel = ProgramFactory.Initialise(container, new DelegateCommand(p => mainViewModel.Activate(p as ViewModel)));
                var viewModel = ViewModelFactory.DefaultFactory.Get<DiscoveryResultViewModel>();

                Assert.True(viewModel.CanDiscover());
                viewModel.FindAllCommand.Execute(null);
                viewModel.Activate();

                // Activation puts the results view into the main window's content and shares its
                // StopTaskCommand with the main view-model.
                Assert.Same(viewModel.View, mainViewModel.ContentView);
                Assert.Same(viewModel.StopTaskCommand, mainViewModel.StopTaskCommand);
                Assert.True(SpinWait.SpinUntil(() => !viewModel.IsBusy, 30000));
                Assert.Equal("127.0.0.190", Assert.Single(viewModel.DiscoveredControllers).IPAddress);
                // Find All only lists controllers; controller 190 is stored once SaveAllCommand
                // runs.
                Assert.Null(ControllerInfo.FindById(190));

                viewModel.SaveAllCommand.Execute(null);

                Assert.Equal("127.0.0.190", ControllerInfo.FindById(190).IPAddress);
            }
        }

        /// <summary>
        /// A found controller taking the id of the offline plan (a controller made offline, as the
        /// toolbar's new controller does) is saved only once the plan is confirmed; the tree, which
        /// listens to the controller service, then shows it online.
        /// </summary>
        [Fact]
        public void ConfirmedOfflinePlanStoresTheFoundControllerAndTheTreeHearsItOnline()
        {
            var syncView = new DialogView();
            var container = Program(syncView);
            // The earlier default service is kept so the finally block can restore it; otherwise
            // later tests in the collection would use this test's container.
            var previous = ControllerServiceHelper.DefaultService;
            ControllerServiceHelper.Initialise(container);
            try
            {
                Assert.True(ControllerServiceHelper.DefaultService.SaveNewController(
                    new ControllerInfo { SiteId = 1, ControllerId = 200, ActualBuildingLevel = 0, IPAddress = "127.0.0.209", Address = "Plant room", IsOffline = true }));
                var tree = new NetworkTreeViewMaster();
                tree.Initialise(new AsyncObservableCollection<ITreeViewItem>(), new List<ControllerInfo> { ControllerInfo.FindById(200) });
                // The key is built from site 1 and controller 200, the same pair the plan was
                // saved with.
                var node = (ControllerTreeViewItem)tree.GetById(ControllerTreeViewItem.GenerateKey(1, 200));
                Assert.True(node.Data.IsOffline);

                using (var controller = new StandInController("127.0.0.200", 200, 1))
                {
                    controller.Start();
                    var found = SaveFound(controller);

                    // Nothing is stored until the plan is confirmed.
                    Assert.True(syncView.Shown);
                    Assert.True(ControllerInfo.FindById(200).IsOffline);
                    // The dialog's DataContext is the DiscoverySyncViewModel that opened it, which
                    // is how the test reaches its selections and Confirm.
                    var syncVm = (DiscoverySyncViewModel)syncView.DataContext;
                    // Single fails unless the found controller was matched against exactly one
                    // offline plan.
                    var selection = Assert.Single(syncVm.OfflineControllerSelections);
                    Assert.Same(found, selection.ActualController);
                    selection.IsSelected = true;
                    syncVm.ConfirmCommand.Execute(null);

                    Assert.False(syncView.Shown);
                    var stored = ControllerInfo.FindById(200);
                    Assert.False(stored.IsOffline);
                    Assert.Equal("127.0.0.200", stored.IPAddress);
                    Assert.Equal(controller.MacAddress, stored.MACAddress);
                    // The node was fetched before discovery and is not fetched again, so the tree
                    // must have updated this same node's data.
                    Assert.False(node.Data.IsOffline);
                }
            }
            finally
            {
                // A new container that exports only the earlier service makes Initialise set it
                // back as DefaultService.
                var restore = new CompositionContainer();
                restore.ComposeExportedValue(previous);
                ControllerServiceHelper.Initialise(restore);
            }
        }

        /// <summary>
        /// A found controller whose id another stored controller holds is not saved over it: the
        /// controller id dialog opens, and the controller is stored under the new id.
        /// </summary>
        [Fact]
        public void FoundControllerWithATakenIdIsStoredUnderTheIdGivenInTheDialog()
        {
            var idView = new DialogView();
            Program(idView);
            // Controller 201 is stored first under another address and MAC, so the found
            // controller 201 collides with it and the id dialog opens instead of a save.
            new ControllerInfo { SiteId = 1, ControllerId = 201, IPAddress = "127.0.0.208", MACAddress = "0050C20000D0", Address = "Lobby" }.Save();

            using (var controller = new StandInController("127.0.0.201", 201, 1))
            {
                controller.Start();
                var found = SaveFound(controller);

                Assert.True(idView.Shown);
                // While the dialog is open, the stored 201 keeps its own address.
                Assert.Equal("127.0.0.208", ControllerInfo.FindById(201).IPAddress);
                var idVm = (ControllerIdSettingsViewModel)idView.DataContext;
                Assert.Same(found, idVm.EditedController);
                Assert.Equal(201, idVm.CurrentControllerId);
                // Updating with id 202 stores the found controller as 202 and leaves 201
                // untouched, as the last two asserts check.
                idVm.NewControllerId = 202;
                idVm.UpdateCommand.Execute(null);

                Assert.False(idView.Shown);
                Assert.Equal("127.0.0.201", ControllerInfo.FindById(202).IPAddress);
                Assert.Equal("127.0.0.208", ControllerInfo.FindById(201).IPAddress);
            }
        }

        /// <summary>
        /// The view-model factory as the program builds it, with the dialog views given.
        /// </summary>
        private static CompositionContainer Program(DialogView dialogView)
        {
            // The catalog lists the view-models a save can create, including both dialogs, plus
            // ControllerService, which the offline-plan test installs as the default service.
            var container = new CompositionContainer(new TypeCatalog(typeof(DiscoveryResultViewModel), typeof(DiscoverySyncViewModel),
                typeof(ControllerIdSettingsViewModel), typeof(SyncListViewModel), typeof(FirmwareUpgradeListViewModel), typeof(ControllerService)));
            var view = new DiscoveryResultView();
            container.ComposeExportedValue<IDiscoveryResultView>(view);
            container.ComposeExportedValue<ISyncListView>(view);
            container.ComposeExportedValue<IFirmwareUpgradeListView>(view);
            // One DialogView is exported for both dialog interfaces, so the test sees whichever
            // dialog a save opens.
            container.ComposeExportedValue<IDiscoverySyncView>(dialogView);
            container.ComposeExportedValue<IControllerIdSettingsView>(dialogView);
            // The container is returned so a caller can also hand it to ControllerServiceHelper.
            ProgramFactory.Initialise(container);
            return container;
        }

        /// <summary>
        /// Finds the stand-in as the IP range dialog does and saves it from the results.
        /// </summary>
        private static ControllerInfo SaveFound(StandInController controller)
        {
            var viewModel = ViewModelFactory.DefaultFactory.Get<DiscoveryResultViewModel>();
            int last = controller.IPAddress.GetAddressBytes()[3];
            viewModel.DiscoverByTargetAddress("127.0.0", last, last);
            Assert.True(SpinWait.SpinUntil(() => !viewModel.IsBusy, 30000));
            // Single fails if the search found no controller or more than one.
            var found = Assert.Single(viewModel.DiscoveredControllers);
            viewModel.SelectedController = found;
            viewModel.SaveCommand.Execute(null);
            return found;
        }
    }
}
