namespace DaliBuilding.Tests.Support
{
    using System.ComponentModel.Composition.Hosting;
    using System.Windows.Input;
    using DaliBuilding.Applications.ViewModels;
    using DaliBuilding.Applications.Views;

    /// <summary>
    /// The view-model factory as ApplicationController.Initialise sets it up, over a main view-model
    /// with a main view of the tests' own. The view-models the factory builds get the activate
    /// command given here in place of the main window's.
    /// </summary>
    public static class ProgramFactory
    {
        public static MainViewModel Initialise(CompositionContainer container, ICommand activateViewCommand = null)
        {
            var mainViewModel = new MainViewModel(new MainView());
            ViewModelFactory.Initialise(mainViewModel, container, activateViewCommand, null);
            return mainViewModel;
        }

        private class MainView : IMainView
        {
            public object DataContext { get; set; }

            public void Show() { }

            public void Close() { }
        }
    }
}
