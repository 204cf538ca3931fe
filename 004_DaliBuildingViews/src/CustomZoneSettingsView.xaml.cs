/*
 * Exports the XAML-defined view to MEF as ICustomZoneSettingsView; the constructor only loads the
 * markup.
 */
using System.ComponentModel.Composition;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    [Export(typeof (ICustomZoneSettingsView))]
    public partial class CustomZoneSettingsView : ICustomZoneSettingsView
    {
        public CustomZoneSettingsView()
        {
            InitializeComponent();
        }
    }
}
