namespace DaliBuilding.Applications.Views
{
    using System.Waf.Applications;

    /// <summary>
    /// Defines the contract for a view that is used to define a switch timer.
    /// </summary>
    public interface ITimerSettingsView : IView
    {
        /// <summary>
        /// Activates the default tab in the view.
        /// </summary>
        void ActivateDefaultTab();
    }
}
