namespace DaliBuilding.Applications.Views
{
    using System.Waf.Applications;

    /// <summary>
    /// Defines the contract for a view that is used to define switch settings.
    /// </summary>
    public interface ISwitchSettingsView : IView
    {
        /// <summary>
        /// Activates the default tab in the view.
        /// </summary>
        void ActivateDefaultTab();
    }
}
