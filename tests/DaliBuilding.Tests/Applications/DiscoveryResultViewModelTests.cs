namespace DaliBuilding.Tests.Applications
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Dali.Data;
    using DaliBuilding.Applications.ViewModels;
    using DaliBuilding.Applications.Views;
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
    }
}
