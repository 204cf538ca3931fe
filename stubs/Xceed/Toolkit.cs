// Stand-in for the Xceed WPF toolkit (Xceed.Wpf.Toolkit): the message box and the integer up-down
// control as the views use them.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>Shows a message box owned by the given window, or by none.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(Window owner, string messageText, string caption, MessageBoxButton button)
        {
            return Show(owner, messageText, caption, button, MessageBoxImage.None);
        }

        public static MessageBoxResult Show(Window owner, string messageText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return owner == null
                ? System.Windows.MessageBox.Show(messageText, caption, button, icon)
                : System.Windows.MessageBox.Show(owner, messageText, caption, button, icon);
        }
    }

    /// <summary>A text box that takes whole numbers only.</summary>
    public class IntegerUpDown : TextBox
    {
        private static readonly Regex NotDigit = new Regex("[^0-9-]");

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            e.Handled = NotDigit.IsMatch(e.Text);
            base.OnPreviewTextInput(e);
        }
    }
}
