/*
 * Code-behind for the ballast settings editor view, exported as IBallastSettingsEditorView, with
 * MEF creating a separate instance for every import.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Waf.Applications;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
	/// <summary>
	/// Interaction logic for BallastSettingsEditorView.xaml
	/// </summary>
    [Export(typeof(IBallastSettingsEditorView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class BallastSettingsEditorView : IBallastSettingsEditorView
	{
        public BallastSettingsEditorView()
		{
            InitializeComponent();
		}

        #region IView Members

        /// <summary>
        /// Lets the application layer set the view model through IView; the value becomes the XAML
        /// binding source.
        /// </summary>
        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        #endregion
    }
}
