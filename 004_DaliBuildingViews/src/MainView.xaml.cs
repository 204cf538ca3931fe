/*
 * Main window, exported as IMainView, that keeps the navigation tree's selection in step with
 * MainViewModel. A new tree selection reaches the model only when the model agrees to deactivate
 * the current screen; otherwise the previous item is selected again. A right-click focuses the
 * tree item under the pointer first, and closing runs the command bound to Tag, cancelling the
 * close while that command can't execute.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Waf.Applications;
using DaliBuilding.Applications.Common.TreeView;
using DaliBuilding.Applications.ViewModels;
using System.Windows.Threading;


namespace DaliBuilding.Views
{
    [Export(typeof(Applications.Views.IMainView))]
    public partial class MainView : Window, Applications.Views.IMainView
    {
        public MainView()
        {
            this.InitializeComponent();
        }

        #region Event Handlers

        private void navigationTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if ((navigationTree.SelectedItem is ITreeViewItem) && (DataContext is MainViewModel))
            {
                object masterTreeViewItem = navigationTree.SelectedItem;

                var model = (MainViewModel)this.DataContext;

                // Deactivate runs only when the selection really changes, because of the
                // short-circuit; if it returns false, or the same item was chosen, the else branch
                // restores the model's current item.
                if (model.SelectedTreeViewItem != masterTreeViewItem && model.Deactivate())
                {
                    model.SelectedTreeViewItem = masterTreeViewItem as ITreeViewItem;
                }
                else
                {
                    // Queued on the dispatcher so the tree finishes its current selection change
                    // before the old item is marked selected again; the resulting event then finds
                    // the model's own item and changes nothing.
                    Dispatcher.BeginInvoke((Action)(() => model.SelectedTreeViewItem.IsSelected = true));
                }
            }
        }

        // switch focus too early so we could get right-click menu
        private void navigationTree_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Walks from the element actually hit up to its TreeViewItem; the press is marked
            // handled only when one is found, so clicks on empty tree space pass on as usual.
            var treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);

            if (treeViewItem != null)
            {
                treeViewItem.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns null when source is null or has no TreeViewItem ancestor in the visual tree.
        /// </summary>
        private static TreeViewItem VisualUpwardSearch(DependencyObject source)
        {
            while (source != null && !(source is TreeViewItem))
            {
                source = VisualTreeHelper.GetParent(source);
            }

            return source as TreeViewItem;
        }

        /// <summary>
        /// Runs the view model's closing command, which the window's Tag binds. While the command
        /// can't execute (the active screen refuses to deactivate) the window stays open.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            var closingCommand = Tag as ICommand;
            // When Tag holds no command, the window closes without any check.
            if (closingCommand != null)
            {
                if (closingCommand.CanExecute(null))
                {
                    closingCommand.Execute(null);
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        #endregion Event Handlers

        #region IMainView Members
        void Applications.Views.IMainView.Show() { this.Show(); }
        void Applications.Views.IMainView.Close() { this.Close(); }
        #endregion

        #region IView Members
        object System.Waf.Applications.IView.DataContext
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }
        #endregion
    }
}
