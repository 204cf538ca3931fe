/*
 * Code-behind for the arc power editor view, exported as IArcPowerEditorView. The NonShared policy
 * makes MEF create a new instance for each import instead of one shared instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Waf.Applications;
using System.ComponentModel.Composition;
using Dali.Data;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
	/// <summary>
	/// Interaction logic for ArcPowerEditorView.xaml
	/// </summary>
    [Export(typeof(IArcPowerEditorView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
	public partial class ArcPowerEditorView : IArcPowerEditorView
	{
        public ArcPowerEditorView()
		{
			InitializeComponent();
        }

        /// <summary>
        /// Forwards to the WPF DataContext, so a view model set through IView becomes the binding
        /// source for the XAML.
        /// </summary>
        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }
    }
}
