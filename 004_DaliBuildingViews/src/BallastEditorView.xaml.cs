/*
 * Code-behind for the ballast editor dialog window, exported as a new instance per import. It
 * hides the window's close button once a native handle exists, and shows itself modally over an
 * owner passed as a plain object.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Waf.Applications;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
	/// <summary>
	/// Interaction logic for BallastEditorView.xaml
	/// </summary>
    [Export(typeof(IBallastEditorView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
	public partial class BallastEditorView : IBallastEditorView
	{
        public BallastEditorView()
        {
            InitializeComponent();
            // HideCloseButton needs the native window handle, which is only available from
            // SourceInitialized onward, so it cannot run directly after InitializeComponent.
            this.SourceInitialized += (x, y) => this.HideCloseButton();
        }

        #region IEditorView Members

        public void ShowDialog(object owner)
        {
            // An owner that is not a Window becomes null, so the dialog opens without an owner.
            this.Owner = owner as Window;
            // Blocks until the dialog closes; the dialog result is not passed back to the caller.
            Nullable<bool> result = ShowDialog();
        }

        #endregion

        #region IBallastEditorView Members

        /// <summary>
        /// Explicit implementation so the interface's Hide maps onto Window.Hide.
        /// </summary>
        void IBallastEditorView.Hide()
        {
            Hide();
        }

        #endregion

        #region IView Members

        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        #endregion
    }
}
