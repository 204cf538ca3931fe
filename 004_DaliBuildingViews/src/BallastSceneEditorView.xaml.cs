/*
 * Code-behind for the ballast scene editor view, exported through MEF as IBallastSceneEditorView
 * with a new instance created for each import.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Waf.Applications;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for BallastSceneEditorView.xaml
    /// </summary>
    [Export(typeof(IBallastSceneEditorView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class BallastSceneEditorView : IBallastSceneEditorView
    {
        public BallastSceneEditorView()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Maps IView.DataContext onto the control's own DataContext so the application layer can
        /// attach a view model.
        /// </summary>
        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }
    }
}
