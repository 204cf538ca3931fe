/*
 * Backs a dialog that lists found groups and lets the user pick one to open in the group settings
 * screen. Setting SelectedGroup re-evaluates the select command, which is enabled only while a
 * group is chosen. Select loads the group and its controller into the settings model. It then
 * activates the settings model through PreviousViewModel when one is set, or directly when none
 * is, and afterwards hides the dialog.
 */
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Input;

using Lorsalix.App.Common;
using Lorsalix.App.UI.WPF.Helper;

using Dali.Common;
using Dali.Data;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class GroupAvailableViewModel : ViewModel<IGroupAvailableView>
    {
        #region Private Variables
        private string _Title;

        private Group _SelectedGroup;

        private AsyncObservableCollection<Group> _GroupsFound;

        private ICommand _SelectCommand;
        private ICommand _CloseCommand;

        //Parent ViewModel
        private IActivatableViewModel _PreviousViewModel;
        /// <summary>
        /// Settings model that Select fills with the chosen group and its controller; obtained once
        /// in the constructor.
        /// </summary>
        private readonly GroupSettingsViewModel _GroupSettingsViewModel;
        #endregion

        [ImportingConstructor]
        public GroupAvailableViewModel(IGroupAvailableView view)
            : base(view)
        {
            WireCommands();
            _GroupSettingsViewModel = ViewModelFactory.DefaultFactory.Get<GroupSettingsViewModel>();
        }

        #region Properties
        public string Title
        {
            get { return _Title; }
            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    RaisePropertyChanged(() => Title);
                }
            }
        }

        public Group SelectedGroup
        {
            get { return _SelectedGroup; }
            set
            {
                if (_SelectedGroup != value)
                {
                    _SelectedGroup = value;
                    RaisePropertyChanged(() => SelectedGroup);
                    // Refreshes the select command only on a real change, so clearing the
                    // selection disables it.
                    UpdateCommandState();
                }
            }
        }

        /// <summary>
        /// When set, Select hands the settings model to this model's Activate instead of activating
        /// it directly.
        /// </summary>
        public IActivatableViewModel PreviousViewModel
        {
            get { return _PreviousViewModel; }
            set
            {
                if (_PreviousViewModel != value)
                {
                    _PreviousViewModel = value;
                    RaisePropertyChanged(() => PreviousViewModel);
                }
            }
        }

        public AsyncObservableCollection<Group> GroupsFound
        {
            get { return _GroupsFound; }
            set
            {
                if (_GroupsFound != value)
                {
                    _GroupsFound = value;
                    RaisePropertyChanged(() => GroupsFound);
                }
            }
        }

        public ICommand SelectCommand
        {
            get { return _SelectCommand; }
            set
            {
                if (_SelectCommand != value)
                {
                    _SelectCommand = value;
                    RaisePropertyChanged(() => SelectCommand);
                }
            }
        }

        public ICommand CloseCommand
        {
            get { return _CloseCommand; }
            set
            {
                if (_CloseCommand != value)
                {
                    _CloseCommand = value;
                    RaisePropertyChanged(() => CloseCommand);
                }
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// This method is responsible for wiring up <see cref="GroupAvailableViewModel"/> Commands
        /// </summary>
        private void WireCommands()
        {
            // Select is enabled only while a group is selected; closing needs no condition.
            _SelectCommand = new DelegateCommand(Select, IsAnyGroupSelected);
            _CloseCommand = new DelegateCommand(Hide);
        }

        private void UpdateCommandState()
        {
            CommandHelper.RaiseCanExecuteChanged(_SelectCommand);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Binds the selected group to the <see cref="GroupSettingsViewModel"/> and activates it.
        /// </summary>
        protected void Select()
        {
            // Checked again because Execute can be called without consulting CanExecute; with no
            // selection nothing happens and the dialog stays open.
            if (IsAnyGroupSelected())
            {
                // The controller is looked up by the group's ControllerId, so the settings model
                // receives both the group and its controller.
                _GroupSettingsViewModel.SelectedController = ControllerInfo.FindById(_SelectedGroup.ControllerId);
                // Each Select builds a new DataModel wrapper around the selected group.
                _GroupSettingsViewModel.GroupModel = new DataModel<Group>(_SelectedGroup);

                // Without a previous view model, the settings model activates itself.
                if (_PreviousViewModel != null)
                {
                    _PreviousViewModel.Activate(_GroupSettingsViewModel, true);
                }
                else
                {
                    _GroupSettingsViewModel.Activate();
                }

                // The dialog hides only after the settings model has been activated.
                Hide();
            }
        }

        protected bool IsAnyGroupSelected()
        {
            return (_SelectedGroup != null);
        }

        public void ShowDialog(object owner)
        {
            ViewCore.ShowDialog(owner);
        }

        public void Hide()
        {
            ViewCore.Hide();
        }
        #endregion
    }
}
