/*
 * Runs the main view-model's Scheduler Options command and checks that the screen it opens shows
 * the values from the test run's app.config. The container exports do-nothing views for the
 * view-models in the catalog. The navigate command passes activation back to the main view-model,
 * so the options view becomes the main window's content.
 */
namespace DaliBuilding.Tests.Applications
{
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Configuration;
    using System.Waf.Applications;
    using DaliBuilding.Applications.ViewModels;
    using DaliBuilding.Applications.Views;
    using DaliBuilding.Tests.Support;
    using Xunit;

    /// <summary>
    /// The main window's menu: Scheduler Options opens its screen with the settings of the
    /// program's app.config.
    /// </summary>
    [Collection("Database")]
    public class MainViewModelTests
    {
        /// <summary>
        /// One class implements all three dialog views; three instances are exported, and only the
        /// first one's DataContext is read.
        /// </summary>
        private class Views : ISchedulerOptionsView, IDeviceSelectionView, IControllerFilterView
        {
            public object DataContext { get; set; }
            public void ShowDialog(object owner) { }
            public void Hide() { }
        }

        [Fact]
        public void SchedulerOptionsOpenWithTheConfiguredSettings()
        {
            var container = new CompositionContainer(new TypeCatalog(
                typeof(SchedulerOptionsViewModel), typeof(DeviceSelectionViewModel), typeof(ControllerFilterViewModel)));
            var view = new Views();
            container.ComposeExportedValue<ISchedulerOptionsView>(view);
            container.ComposeExportedValue<IDeviceSelectionView>(new Views());
            container.ComposeExportedValue<IControllerFilterView>(new Views());
            MainViewModel mainViewModel = null;
            // The variable is assigned before the command can run, so the lambda's captured
            // reference is set when Activate is called.
            mainViewModel = ProgramFactory.Initialise(container, new DelegateCommand(p => mainViewModel.Activate(p as ViewModel)));

            mainViewModel.ViewSchedulerOptionsCommand.Execute(null);

            Assert.Same(view, mainViewModel.ContentView);
            var options = (SchedulerOptionsViewModel)view.DataContext;
            // The port is compared as text through ToString, because AppSettings returns strings.
            Assert.Equal(ConfigurationManager.AppSettings["DataCollectionPort"], options.DataCollectionPort.ToString());
            Assert.Equal(ConfigurationManager.AppSettings["WebServiceNamespace"], options.WebServiceNamespace);
            Assert.True(options.LuxLevelServiceEnabled);
        }
    }
}
