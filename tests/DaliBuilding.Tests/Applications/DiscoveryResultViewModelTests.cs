namespace DaliBuilding.Tests.Applications
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Linq;
    using System.Threading;
    using System.Waf.Applications;
    using Dali.Data;
    using DaliBuilding.Applications.ViewModels;
    using DaliBuilding.Applications.Views;
    using DaliBuilding.Tests.Support;
    using global::LineController;
    using Xunit;

    [Collection("Database")]
    public class DiscoveryResultViewModelTests
    {
        private class DiscoveryResultView : IDiscoveryResultView
        {
            public object DataContext { get; set; }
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
                viewModel.PropertyChanged += (s, e) => available |= e.PropertyName == "IsDiscoveryResultAvailable";
                viewModel.ControllerAdded += added.Add;

                // As the IP range dialog does: the range 127.0.0.116 to 127.0.0.116.
                Assert.True(viewModel.CanDiscover());
                viewModel.DiscoverByTargetAddress("127.0.0", 116, 116);
                Assert.True(SpinWait.SpinUntil(() => !viewModel.IsBusy, 30000));

                Assert.True(available);
                var found = Assert.Single(viewModel.DiscoveredControllers);
                Assert.Equal("127.0.0.116", found.IPAddress);
                Assert.Null(ControllerInfo.FindById(116));

                viewModel.SelectedController = found;
                viewModel.SaveCommand.Execute(null);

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
                var container = new CompositionContainer(new TypeCatalog(typeof(DiscoveryResultViewModel)));
                container.ComposeExportedValue<IDiscoveryResultView>(new DiscoveryResultView());
                MainViewModel mainViewModel = null;
                mainViewModel = ProgramFactory.Initialise(container, new DelegateCommand(p => mainViewModel.Activate(p as ViewModel)));
                var viewModel = ViewModelFactory.DefaultFactory.Get<DiscoveryResultViewModel>();

                Assert.True(viewModel.CanDiscover());
                viewModel.FindAllCommand.Execute(null);
                viewModel.Activate();

                Assert.Same(viewModel.View, mainViewModel.ContentView);
                Assert.Same(viewModel.StopTaskCommand, mainViewModel.StopTaskCommand);
                Assert.True(SpinWait.SpinUntil(() => !viewModel.IsBusy, 30000));
                Assert.Equal("127.0.0.190", Assert.Single(viewModel.DiscoveredControllers).IPAddress);
                Assert.Null(ControllerInfo.FindById(190));

                viewModel.SaveAllCommand.Execute(null);

                Assert.Equal("127.0.0.190", ControllerInfo.FindById(190).IPAddress);
            }
        }
    }
}
