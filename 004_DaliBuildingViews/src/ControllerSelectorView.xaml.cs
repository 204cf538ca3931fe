using System.Windows;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for ControllerSelectorView.xaml
    /// </summary>
    public partial class ControllerSelectorView : Window
    {
        /// <summary>
        /// This window has no Export, so MEF never composes it and it must be constructed directly.
        /// </summary>
        public ControllerSelectorView()
        {
            InitializeComponent();
        }
    }
}
