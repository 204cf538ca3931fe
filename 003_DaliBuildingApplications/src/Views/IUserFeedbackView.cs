using System.Windows;
using System.Waf.Applications;

namespace DaliBuilding.Applications.Views
{
    /// <summary>
    /// Defines the contract for a view that is used to control an user feedback.
    /// ShowDialog blocks until Hide is called.
    /// </summary>
    public interface IUserFeedbackView : IView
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
