/*
 * Keeps a list of lighting groups on screen and runs the user's actions on them against both the
 * database and the controller gateway. UpdateGroups (or UpdateGroupsFromCustomZone) loads a list,
 * which sets the view key, rebuilds the sorted view and clears the selection. The selected group
 * decides which commands are enabled and, in multi-site lists, which controller is targeted. Add,
 * delete, poll and send-to-all work run on background tasks and report through
 * CurrentProgressStatus. Group.Save and Group.Delete persist changes, and the DCBN_ gateway calls
 * push them to the controller.
 */
#region usings
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Data;
using System.Windows.Input;
using System.Threading.Tasks;
using Lorsalix.App.Common;
using DaliBuilding.Applications.Common;
using Lorsalix.App.Common.Loggers;
using Dali.Data;
using Dali.Common;
using Dali.LineControllerPrime;
using DaliBuilding.Applications.Common.TreeView;
using DaliBuilding.Applications.Views;
using Lorsalix.App.UI.WPF.Helper;
#endregion

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
	public class GroupListViewModel : CommsActivatableViewModel<IGroupListView>, ISupportMultiMode
	{
		private bool _IsMultipleSite;
		private AsyncObservableCollection<Group> _Groups;
		/// <summary>
		/// Rebuilt as a new ListCollectionView each time Groups is assigned, so it never keeps a
		/// sort or filter from an earlier list.
		/// </summary>
		private CollectionView _SortedGroups;
		private CustomZone _ActiveCustomZone;
		private GroupListType _ListType;
		private SortDescription _SortByIdDescriptor;
		private SortDescription _SortByNameDescriptor;
		private Group _SelectedGroup;

		private ICommand _AddGroupCommand;
		private ICommand _DeleteCommand;
		private ICommand _EditSettingCommand;
		private ICommand _TurnOnCommand;
		private ICommand _TurnOffCommand;
        private ICommand _MinimumCommand;
        private ICommand _AdvancedCommand;
		private ICommand _PollStatusCommand;
		private ICommand _AllOnCommand;
		private ICommand _AllOffCommand;

		private NewGroupViewModel _NewGroupVM = null;
		private GroupSettingsViewModel _GroupSettingsVM;

		/// <summary>
		/// The new-group dialog's AddCommand is wired here rather than in WireCommands, so the
		/// dialog's Add button stays enabled only while CanAddNewGroup holds. The two sort
		/// descriptors are built once and reused by RefreshCollectionView.
		/// </summary>
		[ImportingConstructor]
		public GroupListViewModel(IGroupListView view) : base(view)
		{
			_NewGroupVM = ViewModelFactory.DefaultFactory.Get<NewGroupViewModel>();
			_NewGroupVM.AddCommand = new DelegateCommand(StartAddNewGroup, CanAddNewGroup);

			_GroupSettingsVM = ViewModelFactory.DefaultFactory.Get<GroupSettingsViewModel>();

			_SortByIdDescriptor = new SortDescription("Id", ListSortDirection.Ascending);
			_SortByNameDescriptor = new SortDescription("Description", ListSortDirection.Ascending);
		}

		public Common.ViewMode CurrentViewMode { get; set; }
		public override int HelpContextId
		{
			get { return 20577; }
		}

		#region Public Properties
		public bool IsMultipleSite
		{
			get { return _IsMultipleSite; }
			protected set
			{
				if (_IsMultipleSite != value)
				{
					_IsMultipleSite = value;
					RaisePropertyChanged(() => IsMultipleSite);
				}
			}
		}
		public Group SelectedGroup
		{
			get { return _SelectedGroup; }
			// A new selection can re-point SelectedController (OnSelectedGroupChanged) before the
			// command states are re-evaluated, so connection-based checks see the right
			// controller.
			set
			{
				if (_SelectedGroup != value)
				{
					_SelectedGroup = value;
					RaisePropertyChanged(() => SelectedGroup);
					OnSelectedGroupChanged();
					UpdateCommandState();
				}
			}
		}
		public AsyncObservableCollection<Group> Groups 
		{
			get { return _Groups; }
			// Has no equality check, so assigning even the same collection regenerates ViewId,
			// rebuilds the sorted view and clears SelectedGroup.
			protected set
			{
				_Groups = value;
				RaisePropertyChanged(() => Groups);
				GenerateViewId();
				RefreshCollectionView();
			}
		}
		public CollectionView SortedGroups 
		{
			get { return _SortedGroups; }
			protected set
			{
				if (_SortedGroups != value)
				{
					_SortedGroups = value;
					RaisePropertyChanged(() => SortedGroups);
				}
			}
		}
		public CustomZone ActiveCustomZone 
		{
			get { return _ActiveCustomZone; }
			protected set
			{
				if (_ActiveCustomZone != value)
				{
					_ActiveCustomZone = value;
					RaisePropertyChanged(() => ActiveCustomZone);
				}
			}
		}
		public GroupListType ListType 
		{
			get { return _ListType; }
			protected set
			{
				if (_ListType != value)
				{
					_ListType = value;
					RaisePropertyChanged(() => ListType);
				}
			}
		}

		public ICommand AddGroupCommand
		{
			get { return _AddGroupCommand; }
			set
			{
				if (_AddGroupCommand != value)
				{
					_AddGroupCommand = value;
					RaisePropertyChanged(() => AddGroupCommand);
				}
			}
		}
		public ICommand PollStatusCommand
		{
			get { return _PollStatusCommand; }
			set
			{
				if (_PollStatusCommand != value)
				{
					_PollStatusCommand = value;
					RaisePropertyChanged(() => PollStatusCommand);
				}
			}
		}
		public ICommand AllOnCommand
		{
			get { return _AllOnCommand; }
			set
			{
				if (_AllOnCommand != value)
				{
					_AllOnCommand = value;
					RaisePropertyChanged(() => AllOnCommand);
				}
			}
		}
		public ICommand AllOffCommand
		{
			get { return _AllOffCommand; }
			set
			{
				if (_AllOffCommand != value)
				{
					_AllOffCommand = value;
					RaisePropertyChanged(() => AllOffCommand);
				}
			}
		}
		
        public ICommand DeleteCommand
        {
            get { return _DeleteCommand; }
            set
            {
                if (_DeleteCommand != value)
                {
                    _DeleteCommand = value;
					RaisePropertyChanged(() => DeleteCommand);
                }
            }
        }
        public ICommand EditSettingCommand
        {
            get { return _EditSettingCommand; }
            set
            {
                if (_EditSettingCommand != value)
                {
                    _EditSettingCommand = value;
					RaisePropertyChanged(() => EditSettingCommand);
                }
            }
        }

		public ICommand TurnOnCommand
        {
            get { return _TurnOnCommand; }
            set
            {
                if (_TurnOnCommand != value)
                {
                    _TurnOnCommand = value;
					RaisePropertyChanged(() => TurnOnCommand);
                }
            }
        }
        public ICommand MinimumCommand
        {
            get { return _MinimumCommand; }
            set
            {
                if (_MinimumCommand != value)
                {
                    _MinimumCommand = value;
					RaisePropertyChanged(() => MinimumCommand);
                }
            }
        }

        public ICommand TurnOffCommand
        {
            get { return _TurnOffCommand; }
            set
            {
                if (_TurnOffCommand != value)
                {
                    _TurnOffCommand = value;
					RaisePropertyChanged(() => TurnOffCommand);
                }
            }
        }
        public ICommand AdvancedCommand
        {
            get { return _AdvancedCommand; }
            set
            {
                if (_AdvancedCommand != value)
                {
                    _AdvancedCommand = value;
					RaisePropertyChanged(() => AdvancedCommand);
                }
            }
        }
		#endregion

		/// <summary>
		/// Assigns the backing fields directly, so no PropertyChanged fires for these commands.
		/// Delete and Edit need only a selection. Turn On/Off/Minimum/Advanced also need a live
		/// connection, and Poll needs just the connection. Add is always enabled.
		/// </summary>
		protected override void WireCommands()
		{
			_AddGroupCommand = new DelegateCommand(PromptNewGroupSettings);
			_DeleteCommand = new DelegateCommand(StartDelete, IsAnySelected);
            _EditSettingCommand = new DelegateCommand(EditSettings, IsAnySelected);
			_TurnOnCommand = new DelegateCommand(TurnOn, IsAnySelectedAndConnected);
			_TurnOffCommand = new DelegateCommand(TurnOff, IsAnySelectedAndConnected);
            _MinimumCommand = new DelegateCommand(TurnMinimum, IsAnySelectedAndConnected);
            _AdvancedCommand = new DelegateCommand(TurnAdvanced, IsAnySelectedAndConnected);
			_PollStatusCommand = new DelegateCommand(PollStatus, IsConnectedToController);
			_AllOnCommand = new DelegateCommand(AllMax, CanSendAllCommand);
			_AllOffCommand = new DelegateCommand(AllOff, CanSendAllCommand);
			StopTaskCommand = new DelegateCommand(StopSendAllCommand);
		}

		/// <summary>
		/// Network view mode sorts by Id and any other mode sorts by Description. For example,
		/// groups with Ids 3, 1, 2 appear as 1, 2, 3 only in Network mode.
		/// </summary>
		protected void RefreshCollectionView()
		{
			SortDescription sort = (CurrentViewMode == Common.ViewMode.Network) ? _SortByIdDescriptor : _SortByNameDescriptor;

			SortedGroups = new ListCollectionView(_Groups);
			SortedGroups.SortDescriptions.Add(sort);

			// Item displayed might change
			SelectedGroup = null;
		}

		/// <summary>
		/// Passes the current list so the dialog can tell which group Ids are already taken.
		/// </summary>
		protected void PromptNewGroupSettings()
		{
			if (_NewGroupVM != null)
			{
				_NewGroupVM.ExistingGroups = _Groups;
				_NewGroupVM.ShowDialog(ViewCore);
			}
		}
		protected void StartDelete()
		{
			Task.Factory.StartNew(Delete);
		}
		/// <summary>
		/// Runs on a background task started by StartDelete. The selection is copied into a local
		/// first, so a selection change mid-run cannot switch which group is deleted. The
		/// controller is cleared and the group removed from the list only after the database delete
		/// succeeds.
		/// </summary>
		protected void Delete()
		{
			Group groupToDelete = _SelectedGroup;
			if (groupToDelete != null)
			{
				try
				{
					bool doDelete = MessageServiceHelper.DefaultService.ShowYesNoQuestion(string.Format("Are you sure you want to delete '{0}' permanently?",
									   groupToDelete.Code));
					if (doDelete)
					{
						string statusText = string.Format("Deleting '{0}'..", groupToDelete.Code);
						AppLoggerService.DefaultService.Debug(statusText);
						CurrentProgressStatus.StartProgressingAuto(statusText);
						if (groupToDelete.Delete())
						{
							AppLoggerService.DefaultService.Debug("Group deleted from database.");
							// Delete from controller too..
							NotifyControllerOnGroupRemoved(groupToDelete);
							// Remove from View
							_Groups.Remove(groupToDelete);
							// Update View Status
							CurrentProgressStatus.Complete(string.Format("Group '{0}' deleted.", groupToDelete.Code), ActionStatus.SuccessfullyCompleted);
						}
						else
						{
							statusText = string.Format("Failed to delete group '{0}'.", groupToDelete.Code);
							// Update View Status
							CurrentProgressStatus.Complete(statusText, ActionStatus.Failed);
							// Show Error..
							MessageServiceHelper.DefaultService.ShowError(statusText);
						}
					}
				}
				catch (Exception ex)
				{
					string message = string.Format("Failed to delete '{0}'.", groupToDelete.Code);
					AppLoggerService.DefaultService.Error(message, ex);
					// Update View Status
					CurrentProgressStatus.Complete(message, ActionStatus.Failed);
					// Show Error..
					MessageServiceHelper.DefaultService.ShowError(message);
				}
			}
		}
		/// <summary>
		/// Sends the controller a Group carrying only the deleted group's Id, rather than the
		/// deleted group's own settings, to its glue and group slots. It also clears that Id's glue
		/// target and timezones. Nothing is sent when there is no gateway or the group has no Id.
		/// The target is SelectedController, not a controller looked up from the group.
		/// </summary>
		protected void NotifyControllerOnGroupRemoved(Group group)
		{
			DCBMPrime gateway = DaliCommServiceHelper.DefaultService.Gateway;
            if (gateway != null)
            {
				if (group.Id != null)
				{
					AppLoggerService.DefaultService.Debug("Deleting group from controller..");
					Group tempGroup = new Group
					{
						Id = group.Id
					};
					// Clear Glue
					gateway.DCBN_DownloadGlue(SelectedController, tempGroup);
					gateway.DCBN_DownloadGlueTarget(SelectedController, (byte)group.Id);
					gateway.DCBN_ClearGlueTimezones(SelectedController, (byte)group.Id);
					// Clear Group.
					gateway.DCBN_DownloadGroup(SelectedController, tempGroup, false /* Don't check Result */);
					AppLoggerService.DefaultService.Debug("Group deleted from controller.");
				}
            }
		}
		protected bool IsAnySelected()
		{
			return _SelectedGroup != null;
		}
		protected bool IsAnySelectedAndConnected()
		{
			return _SelectedGroup != null && IsConnectedToController();
		}
		/// <summary>
		/// Equivalent to multi-site or connected. Multi-site lists connect per controller inside
		/// SendAllCommand, so they don't need a current connection.
		/// </summary>
		protected bool CanSendAllCommand()
		{
			return (!_IsMultipleSite && IsConnectedToController()) || _IsMultipleSite;
		}
		/// <summary>
		/// The dialog is hidden before the background work starts, so its values are read from
		/// _NewGroupVM after it closes.
		/// </summary>
		protected void StartAddNewGroup()
		{
			_NewGroupVM.Hide();
			Task.Factory.StartNew(AddNewGroup);
		}
		/// <summary>
		/// The group is saved first and synced only if the save succeeded. LastSynced is set, and
		/// saved a second time, only when the sync ran. The group is added to the list and selected
		/// whether or not it synced, and the status text says which of the two happened. An
		/// exception only sets a failed status and shows no error dialog.
		/// </summary>
		protected void AddNewGroup()
		{
            if (_NewGroupVM != null && _SelectedController != null)
			{
				CurrentProgressStatus.StartProgressingAuto("Creating new Group..");
				try
				{
					Group newGroup = new Group
					{
						Enabled = true,
						SiteId = _SelectedController.SiteId,
						ControllerId = _SelectedController.ControllerId,
						Id = _NewGroupVM.NewGroupId,
						Description = _NewGroupVM.NewDescription,
						Code = _NewGroupVM.NewGroupCode,
						CategoryId = 1,
						SelectorId = -1
					};
					if (newGroup.Save())
					{
						bool isSynced = SyncNewGroup(newGroup);
						if (isSynced)
						{
							// Update LastSynced.
							newGroup.LastSynced = DateTime.Now;
							newGroup.Save();
						}

						_Groups.Add(newGroup);
						SelectedGroup = newGroup;
						string statusText = string.Format("Group '{0}' successfully {1}.",
							newGroup.Code, (isSynced?"synced":"created"));

						// Update View Status
						CurrentProgressStatus.Complete(statusText, ActionStatus.SuccessfullyCompleted);
					}
					else
					{
						string statusText = "Fail to create new Group.";
						// Update View Status
						CurrentProgressStatus.Complete(statusText, ActionStatus.Failed);
						// Show Error..
						MessageServiceHelper.DefaultService.ShowError(statusText);
					}
				}
				catch (Exception)
				{
					CurrentProgressStatus.Complete("Fail to create new Group.", ActionStatus.Failed);
				}
			}
		}

		/// <summary>
		/// Needs both license authorisation and a live connection, otherwise it returns false
		/// without touching the controller. True means the downloads were issued, not that the
		/// controller accepted them, because DownloadGroup is told not to check its result. The
		/// glue target and description are sent only when the group has an Id.
		/// </summary>
		protected bool SyncNewGroup(Group newGroup)
		{
			bool isAuthorised = AuthoriseLicense(false);
			if (isAuthorised && IsConnectedToController())
			{
				CurrentProgressStatus.Status = "Syncing new Group to Controller..";
				DCBMPrime gateway = DaliCommServiceHelper.DefaultService.Gateway;
				gateway.DCBN_DownloadGlue(SelectedController, newGroup);
                gateway.DCBN_DownloadGroup(SelectedController, newGroup, false);
				if (newGroup.Id != null)
				{
					gateway.DCBN_DownloadGlueTarget(SelectedController, (byte)newGroup.Id);
					gateway.DCBN_DownloadGroupDescription(SelectedController, (byte)newGroup.Id);
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Add is allowed only when the dialog has a non-empty description and one of the free
		/// group Ids is selected.
		/// </summary>
		protected bool CanAddNewGroup()
		{
			return _NewGroupVM != null
				&& !string.IsNullOrEmpty(_NewGroupVM.NewDescription)
				&& _NewGroupVM.IsAnyAvailableGroupSelected;
		}

        /// <summary>
        /// Relies on IsAnySelected guarding the command, since _SelectedGroup is dereferenced
        /// without a null check. In multi-site lists the controller is re-resolved when either the
        /// site or the controller differs from the group's, so the settings view edits against the
        /// group's own controller.
        /// </summary>
        protected void EditSettings()
        {
			if (_GroupSettingsVM != null)
			{
				if (_IsMultipleSite)
				{
					if (SelectedController == null
						|| SelectedController.SiteId != _SelectedGroup.SiteId
						|| SelectedController.ControllerId != _SelectedGroup.ControllerId)
					{
						// Ensure that the SelectedController is correct - right now this is only needed for
						// All Sites, All Zone view.
						SelectedController = ControllerInfo.FindById(_SelectedGroup.ControllerId);
					}
				}

				_GroupSettingsVM.SelectedController = SelectedController;
				_GroupSettingsVM.GroupModel = new DataModel<Group>(_SelectedGroup);
				Activate(_GroupSettingsVM, true);
			}
        }

		/// <summary>
		/// TurnOn, TurnMinimum and TurnOff differ only in the value sent. TurnOn sends the same
		/// value AllMax uses, and TurnOff the same value AllOff uses. Each one polls afterwards so
		/// the list shows the new state.
		/// </summary>
		protected void TurnOn()
		{
			if (_SelectedGroup != null)
			{
				DCBMPrime gateway = DaliCommServiceHelper.DefaultService.Gateway;
				if (_SelectedGroup.Id != null)
				{
					// Must set before the command are sent.
					SelectedController = ControllerInfo.FindById(_SelectedGroup.ControllerId);
                    gateway.DCBN_DaliCommand(SelectedController, (byte)_SelectedGroup.Id, 128, 5, false);
					PollStatus();
				}
			}
		}

        protected void TurnMinimum()
        {
            if (_SelectedGroup != null)
            {
                DCBMPrime gateway = DaliCommServiceHelper.DefaultService.Gateway;
                if (_SelectedGroup.Id != null)
                {
					// Must set before the command are sent.
					SelectedController = ControllerInfo.FindById(_SelectedGroup.ControllerId);
                    gateway.DCBN_DaliCommand(SelectedController, (byte)_SelectedGroup.Id, 128, 6, false);
					PollStatus();
                }
				
            }
        }

		protected void TurnOff()
		{
			if (_SelectedGroup != null)
			{
				DCBMPrime gateway = DaliCommServiceHelper.DefaultService.Gateway;
				if (_SelectedGroup.Id != null)
				{
					// Must set before the command are sent.
					SelectedController = ControllerInfo.FindById(_SelectedGroup.ControllerId);
					gateway.DCBN_DaliCommand(SelectedController, (byte)_SelectedGroup.Id, 128, 0, false);
					PollStatus();
				}
			}
		}

		/// <summary>
		/// The command text comes from the group commands service for this controller and group. An
		/// empty string means nothing is sent. Unlike the plain on/off commands, no status poll
		/// follows.
		/// </summary>
		protected void TurnAdvanced()
		{
			DCBMPrime gateway = DaliCommServiceHelper.DefaultService.Gateway;
			if (_SelectedGroup == null || _SelectedGroup.Id == null)
			{
				return;
			}
			SelectedController = ControllerInfo.FindById(_SelectedGroup.ControllerId);
			string cmd = GroupCommandsServiceHelper.DefaultService.GetGroupCommandString(SelectedController, (byte)_SelectedGroup.Id);
			if (cmd != string.Empty)
			{
				gateway.DCBN_DaliCommandString(SelectedController, cmd, false);
			}
		}

		protected void AllMax()
		{
			SendAllCommand((byte)5,"MAX");
		}
		protected void AllOff()
		{
			SendAllCommand((byte)0,"OFF");
		}

		/// <summary>
		/// Walks each distinct controller in the list: connects with UseController, then sends the
		/// command to each of that controller's groups that has an Id. For example, 10 groups on 3
		/// controllers give a progress maximum of 10 + 2×3 = 16. A controller that fails to connect
		/// has its groups skipped. An exception is logged and the loop moves on to the next
		/// controller. The run always ends with a success status.
		/// </summary>
		protected void SendAllCommand(byte commandToSend, string commandName)
		{
			Task.Factory.StartNew(() =>
			{
				// Marked interruptible for the length of the run so StopTaskCommand can call
				// Interrupt.
				CurrentProgressStatus.IsInterruptible = true;
				DCBMPrime gateway = DaliCommServiceHelper.DefaultService.Gateway;
				IList<int> controllerIds = Groups.Select(grp => grp.ControllerId).Distinct().ToList();
				int maxCount = Groups.Count + 2 * controllerIds.Count;
				CurrentProgressStatus.StartProgressing("Starting..", 0, maxCount);
				foreach (int controllerId in controllerIds)
				{
					try
					{
						IList<Group> groupList = Groups.Where(grp => grp.ControllerId == controllerId).ToList();
						// Connect First..
						CurrentProgressStatus.UpdateAndAdvance(string.Format("Connecting to CTRL:{0:000}..", controllerId));
						UseController(ControllerInfo.FindById(controllerId));
						if (IsConnectedToController())
						{
							foreach (Group group in groupList)
							{
								string statusText = string.Format("Sending {0} command to 'CTRL:{1:000}/{2}'..",
									commandName, group.ControllerId, group.Code);
								CurrentProgressStatus.UpdateAndAdvance(statusText);
                                if (group.Id != null)
                                {
                                    gateway.DCBN_DaliCommand(SelectedController, (byte)group.Id, 128, commandToSend, false);
                                }
							}
						}
					}
					catch (Exception ex)
					{
						DaliLogger.Error("Error on SendAllCommand() to CTRL:" + controllerId, ex);
					}
				}

				CurrentProgressStatus.Complete(string.Format("Command '{0}' sent.", commandName), ActionStatus.SuccessfullyCompleted);
				CurrentProgressStatus.IsInterruptible = false;
			});
		}
		protected void StopSendAllCommand()
		{
			CurrentProgressStatus.Interrupt();
		}

		/// <summary>
		/// The connection is checked on the calling thread. Only the gateway poll itself runs on a
		/// background task.
		/// </summary>
		protected void PollStatus()
		{
			if (IsConnectedToController())
			{
				CurrentProgressStatus.StartProgressingAuto("Polling Group Status..");
				Task.Factory.StartNew(() =>
				{
					if (DoPollStatus(_Groups))
					{
						CurrentProgressStatus.Complete(ActionStatus.SuccessfullyCompleted);
					}
					else
					{
						CurrentProgressStatus.Complete("Failed to get Group Status", ActionStatus.Failed);
					}
				});
			}
			else
			{
				CurrentProgressStatus.Complete("Communication failed", ActionStatus.CommsFailed);
			}
		}

		/// <summary>
		/// Returns true whenever the gateway returns a status array, even if no group matched, and
		/// false on a null array or an exception.
		/// </summary>
		protected bool DoPollStatus(IList<Group> groups)
		{
			try
			{
				// Each flag is true if any group is on that line. Both flags give BothLines, only
				// A gives LineA, and every other case, including an empty list, gives LineB.
				bool lineAOnly = groups.Count(grp => grp.LineType == DaliLine.LineA) > 0;
				bool lineBOnly = groups.Count(grp => grp.LineType == DaliLine.LineB) > 0;
				DaliLine lineType = (lineAOnly && lineBOnly == true)
									? DaliLine.BothLines
									: (lineAOnly) ? DaliLine.LineA : DaliLine.LineB;

				DCBMPrime gateway = DaliCommServiceHelper.DefaultService.Gateway;
				
				BMGlueStatus[] states = gateway.DCBN_GetGlueStatus(SelectedController, lineType);
				if (states != null)
				{
					foreach (BMGlueStatus state in states)
					{
						if (state.IsEnabled())
						{
							// Status entries are numbered one below group Ids, so entry ID 3
							// updates group Id 4, and only when that group belongs to
							// SelectedController. Each matched group is saved immediately.
							IEnumerable<Group> gps = groups.Where(grp => {
								int? val = grp.Id;
								return val == (state.ID + 1) && val != null
									&& grp.ControllerId == SelectedController.ControllerId;
							});
							if (gps.Any())
							{
								var group = gps.First();
								group.Status = state.Status;
								group.TimerValue = state.TimerValue;
								group.LastUpdateTime = DateTime.Now;
								group.Save();
							}
						}
					}
					return true;
				}
			}
			catch (Exception ex)
			{
				DaliLogger.Error("Fail to poll Group status", ex);
			}
			return false;
		}
		
        /// <summary>
        /// Selection-based commands are refreshed here. In multi-site lists All On/Off are
        /// refreshed here too, because their state there doesn't depend on the connection.
        /// </summary>
        protected void UpdateCommandState()
        {
            CommandHelper.RaiseCanExecuteChanged(_DeleteCommand);
			CommandHelper.RaiseCanExecuteChanged(_EditSettingCommand);

			// Can Send all..
			if (_IsMultipleSite)
			{
				CommandHelper.RaiseCanExecuteChanged(_AllOnCommand);
				CommandHelper.RaiseCanExecuteChanged(_AllOffCommand);
			}
			
			UpdateCommsCommands();
        }

		/// <summary>
		/// In single-site lists All On/Off depend on the connection, so they are refreshed with the
		/// other comms commands.
		/// </summary>
		protected override void UpdateCommsCommands()
		{
			// Comms
			CommandHelper.RaiseCanExecuteChanged(_TurnOnCommand);
			CommandHelper.RaiseCanExecuteChanged(_TurnOffCommand);
			CommandHelper.RaiseCanExecuteChanged(_PollStatusCommand);
			CommandHelper.RaiseCanExecuteChanged(_MinimumCommand);
			CommandHelper.RaiseCanExecuteChanged(_AdvancedCommand);

			// Can Send all..
			if (!_IsMultipleSite)
			{
				CommandHelper.RaiseCanExecuteChanged(_AllOnCommand);
				CommandHelper.RaiseCanExecuteChanged(_AllOffCommand);
			}

			base.UpdateCommsCommands();
		}

		/// <summary>
		/// Only multi-site lists re-point the controller, and only when it is unset or its
		/// ControllerId differs from the selected group's. A null selection leaves it unchanged.
		/// </summary>
		protected void OnSelectedGroupChanged()
		{
			if (_IsMultipleSite && _SelectedGroup != null)
			{
				if (_SelectedController == null
					|| _SelectedController.ControllerId != _SelectedGroup.ControllerId)
				{
					// Ensure that the SelectedController is correct - right now this is only needed for
					// All Sites, All Zone view.
					SelectedController = ControllerInfo.FindById(_SelectedGroup.ControllerId);
				}
			}
		}
		/// <summary>
		/// Builds the tree key matching what the list shows: the controller for AllZonesOfSite, the
		/// first group's controller level or site for level and site lists, and the active zone for
		/// custom zones. If the needed controller or first group is missing, the previous ViewId is
		/// kept.
		/// </summary>
		protected void GenerateViewId()
		{
			if (_ListType == GroupListType.AllZonesOfSite)
			{
				if (_SelectedController != null)
				{
					ViewId = string.Format("{0}/ALLGROUPS", _SelectedController.IdentificationId);
				}
			}
			else if (_ListType == GroupListType.GroupsOfLevel)
			{
				if (Groups.Any())
				{
					// Use the first one..
					Group group = Groups.First();
					ControllerInfo controller = ControllerInfo.FindById(group.ControllerId);
					if (controller != null)
					{
						// BuildingLevel is read with .Value, so a controller without a level would
						// throw here.
						ViewId = LevelTreeViewItem.GenerateKey(controller.SiteId, controller.BuildingLevel.Value);
					}
				}
			}
			else if (_ListType == GroupListType.GroupsOfSite)
			{
				if (Groups.Any())
				{
					// Use the first one..
					Group group = Groups.First();
					ViewId = SiteTreeViewItem.GenerateKey(group.SiteId);
				}
			}
			else if (_ListType == GroupListType.GroupsOfCustomZone)
			{
				// Reads _ActiveCustomZone, so the zone must be set before Groups is assigned, as
				// UpdateGroupsFromCustomZone does.
				ViewId = CustomZoneTreeViewItem.GenerateKey(_ActiveCustomZone.ID);
			}
		}

        /// <summary>
        /// ListType is set before Groups because the Groups setter calls GenerateViewId, which
        /// branches on it. IsMultipleSite, SelectedController and ActiveCustomZone are updated
        /// afterwards, so that key is built from their earlier values. AllZonesOfSite keeps the
        /// current controller. Custom zones keep their zone and clear the controller. Every other
        /// type clears both.
        /// </summary>
        public void UpdateGroups(IList<Group> groups, GroupListType listType)
        {
			ListType = listType;
			Groups = new AsyncObservableCollection<Group>(groups);
			if (listType == GroupListType.AllZonesOfSite)
			{
				IsMultipleSite = false;
				ActiveCustomZone = null;
			}
			else if (listType == GroupListType.GroupsOfCustomZone)
			{
				IsMultipleSite = true;
				SelectedController = null;
			}
			else
			{
				IsMultipleSite = true;
				SelectedController = null;
				ActiveCustomZone = null;
			}
        }

		public void UpdateGroupsFromCustomZone(IList<Group> groups, CustomZone customZone)
		{
			ActiveCustomZone = customZone;
			UpdateGroups(groups, GroupListType.GroupsOfCustomZone);
		}
	}
}
