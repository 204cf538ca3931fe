/*
 * Searches a group tree by description and moves the tree selection through the matches. Once
 * TreeView is set, changing QueryText filters the groups again, sets Result and ResultAvailable,
 * and selects the first match unless the current selection is still a match. It then refreshes the
 * enabled state of the previous and next commands. ShowPrev and ShowNext filter again on each call
 * and step _SelectedIndex around the matches in a cycle, while Show and Hide toggle Visible.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using System.Waf.Applications;
using Lorsalix.App.Common;
using Lorsalix.App.UI.WPF.Helper;
using DaliBuilding.Applications.Common.TreeView;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class GroupQuickSearchViewModel : ViewModel<IGroupQuickSearchView>
    {        
        protected string _QueryText;
        protected bool _ResultAvailable;
        protected SearchResult _Result;
        protected bool _Visible;

        private TreeViewItemViewModel _TreeView;
        private int _SelectedIndex;
        /// <summary>
        /// Matches from the last filter. It stays null until a non-empty query runs with TreeView
        /// set, and until then the navigation commands are disabled.
        /// </summary>
        private IList<GroupTreeViewItem> _FilteredGroupTreeViewItems;
        /// <summary>
        /// Node last selected by this search, used to keep the selection when a new query still
        /// matches it.
        /// </summary>
        protected ITreeViewItem _SelectedNode;

        private ICommand _ShowPrevCommand;
        private ICommand _ShowNextCommand;
        private ICommand _HideCommand;

        #region Constructions
        [ImportingConstructor]
        public GroupQuickSearchViewModel(IGroupQuickSearchView view)
            : base(view) {
            WireCommands();
        }
        #endregion

        #region Properties
        public string QueryText {
            get { return _QueryText; }
            set {
                if (_QueryText != value) {
                    string PreviousQueryText = _QueryText;

                    _QueryText = value;
                    RaisePropertyChanged(() => QueryText);

                    OnQueryTextChanged(PreviousQueryText);
                }
            }
        }
        public bool ResultAvailable {
            get { return _ResultAvailable; }
            set {
                if (_ResultAvailable != value) {
                    _ResultAvailable = value;
                    RaisePropertyChanged(() => ResultAvailable);
                }
            }
        }
        public SearchResult Result {
            get { return _Result; }
            set {
                if (_Result != value) {
                    _Result = value;
                    RaisePropertyChanged(() => Result);
                }
            }
        }
        public bool Visible {
            get { return _Visible; }
            set {
                if (_Visible != value) {
                    _Visible = value;
                    RaisePropertyChanged(() => Visible);
                }
            }
        }
        public TreeViewItemViewModel TreeView {
            get { return _TreeView; }
            set {
                if (_TreeView != value) {
                    _TreeView = value;
                    RaisePropertyChanged(() => TreeView);
                }
            }
        }
        public ICommand ShowPrevCommand {
            get {
                return _ShowPrevCommand;
            }
            set {
                if (_ShowPrevCommand != value) {
                    _ShowPrevCommand = value;

                    RaisePropertyChanged(() => ShowPrevCommand);
                }
            }
        }
        public ICommand ShowNextCommand {
            get {
                return _ShowNextCommand;
            }

            set {
                if (_ShowNextCommand != value) {
                    _ShowNextCommand = value;

                    RaisePropertyChanged(() => ShowNextCommand);
                }
            }
        }
        public ICommand HideCommand {
            get {
                return _HideCommand;
            }

            set {
                if (_HideCommand != value) {
                    _HideCommand = value;

                    RaisePropertyChanged(() => HideCommand);
                }
            }
        }
        #endregion

        #region Implementation

        protected void WireCommands() {
            // Both navigation commands are enabled only while the last filter found at least one
            // group.
            _ShowPrevCommand = new DelegateCommand(ShowPrev, CanNavigate);
            _ShowNextCommand = new DelegateCommand(ShowNext, CanNavigate);
            _HideCommand = new DelegateCommand(Hide);
        }
        protected void OnQueryTextChanged(string previousQueryText) {
            // Without a tree, nothing is filtered, and Result, ResultAvailable and the commands
            // keep their previous state.
            if (_TreeView != null) {
                // Reset to 0 even when SmartSelectNode keeps an earlier selection, so the next
                // ShowNext goes to the match at index 1.
                _SelectedIndex = 0;
                if (_QueryText != string.Empty) {
                    _FilteredGroupTreeViewItems = _TreeView.FilterGroupByDescription(_QueryText);

                    Result = (CanNavigate() ? SearchResult.Positive : SearchResult.Negative);
                    if (Result == SearchResult.Positive) {
                        SmartSelectNode(_FilteredGroupTreeViewItems[0]);
                    }
                } else {
                    // An empty query leaves the previous search's _FilteredGroupTreeViewItems in
                    // place.
                    Result = SearchResult.None;
                }
                // Only a failed search gives false. For example, Positive with three matches and
                // None for an empty query both give true, while Negative gives false.
                ResultAvailable = (Result != SearchResult.Negative);

                UpdateCommandsState();
            }
        }
        protected void SmartSelectNode(ITreeViewItem firstNode) {
            // Keeps the current selection when it is among the new matches, so narrowing a query
            // does not move away from that node.
            if (_SelectedNode == null || _FilteredGroupTreeViewItems.Contains(_SelectedNode as GroupTreeViewItem) == false) {
                SelectNode(firstNode);
            }

        }
        protected void SelectNode(ITreeViewItem node) {
            node.Select();
            _SelectedNode = node;
        }
        protected void ShowPrev() {
            // Filters again so the list matches the current tree. This needs _TreeView to be set,
            // which holds once CanNavigate has been true.
            _FilteredGroupTreeViewItems = _TreeView.FilterGroupByDescription(_QueryText);
            if (CanNavigate()) {
                _SelectedIndex--;
                // Wraps backwards and also copes with a shrunken list. With three matches, index 0
                // becomes -1 and then 2, and a stale index 5 becomes 4 and then 2.
                if (_SelectedIndex < 0 || _SelectedIndex >= _FilteredGroupTreeViewItems.Count()) {
                    _SelectedIndex = _FilteredGroupTreeViewItems.Count() - 1;
                }

                SelectNode(_FilteredGroupTreeViewItems[_SelectedIndex]);
            }
        }
        protected void ShowNext() {
            _FilteredGroupTreeViewItems = _TreeView.FilterGroupByDescription(_QueryText);
            if (CanNavigate()) {
                _SelectedIndex++;
                // With three matches, index 2 becomes 3 and wraps to 0. Any stale index past the
                // end also restarts at 0.
                if (_SelectedIndex >= _FilteredGroupTreeViewItems.Count()) {
                    _SelectedIndex = 0;
                }

                SelectNode(_FilteredGroupTreeViewItems[_SelectedIndex]);
            }
        }
        protected bool CanNavigate() {
            return _FilteredGroupTreeViewItems != null && _FilteredGroupTreeViewItems.Count() > 0;
        }
        public void Show() {
            Visible = true;
            ViewCore.SetDefaultFocus();
        }
        public void Hide() {
            // Only hides the view; the query, matches and selected node are kept for the next
            // Show.
            Visible = false;
        }
        /// <summary>
        /// Called after each query change because CanNavigate depends on the new filter result.
        /// ShowPrev and ShowNext do not call it.
        /// </summary>
        protected void UpdateCommandsState() {
            CommandHelper.RaiseCanExecuteChanged(_ShowPrevCommand);
            CommandHelper.RaiseCanExecuteChanged(_ShowNextCommand);
        }
        #endregion
    }
}
