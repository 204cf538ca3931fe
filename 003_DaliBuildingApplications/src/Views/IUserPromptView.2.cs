namespace DaliBuilding.Applications.Views
{
    using System.Waf.Applications;

    /// <summary>
    /// Defines the contract for a view that is used to control an user prompt.
    /// </summary>
    public interface IUserPromptView : IView
    {
        /// <summary>
        /// Displays the view as a window in a modal state.
        /// </summary>
        /// <param name="owner">The window that owns the view.</param>
        void ShowDialog(object owner);

        /// <summary>
        /// Hides the view.
        /// </summary>
        void Hide();
    }
}
