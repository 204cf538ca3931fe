/*
 * Drives the main window: it builds the navigation tree, toolbar and quick-search panes, loads
 * controllers from the database into the tree, and swaps the central content between view models
 * chosen from the tree or the toolbar. Activate and Deactivate keep at most one active view model
 * in a single field. While one is active, its progress status, stop command and communication
 * status are forwarded into this object's own properties through weak event listeners. Initialise
 * must run before InitDatabase or any tree operation, because nearly every method uses the tree
 * view model it creates. Toolbar commands start discovery, offline controller creation and
 * schedule screens, some of them on worker threads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Waf.Applications;
using System.Windows;
using System.Windows.Input;
using Lorsalix.App.Common;
using Lorsalix.App.UI.WPF.Helper;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Common.TreeView;
using DaliBuilding.Applications.Views;
using Dali.Common;
using Dali.Data;
using Dali.Logic;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class MainViewModel : ViewModel<IMainView>
    {
		/// <summary>
		/// Shown by all four discovery entry points and the range search whenever the discovery
		/// result view model reports that a new discovery cannot start yet.
		/// </summary>
		private const string DiscoveryWaitMsg = "Please wait a few seconds before starting another discovery process.";
		/// <summary>
		/// Added to the level typed into the discovery prompt before it is passed on, so the
		/// prompt's range of -20 to 234 becomes 0 to 254.
		/// </summary>
		private const int DiscoveryByLevelExtraLevel = 20;
		/// <summary>
		/// Lowest values used as the defaults of PromptToCreateNewController when the toolbar opens
		/// the create dialog without a location.
		/// </summary>
		private const int MinValidSiteId = 1000;
		private const int MinValidBuildingLevel = 0;
		private const string MinAddressValue = "";

		#region Private Members

		/// <summary>
		/// Root of the navigation tree, created in InitialiseTreeView and shared with the
		/// quick-search pane; most methods dereference it without a null check.
		/// </summary>
		private TreeViewItemViewModel _TreeView;
		private MainToolbarViewModel _MainToolbarViewModel;
		private GroupQuickSearchViewModel _GroupQuickSearchViewModel;
		private DiscoveryRangeSelectViewModel _DiscoveryRangeSelectViewModel;
		private SearchGroupByLocationViewModel _SearchGroupByLocationViewModel;
		private GroupSettingsViewModel _GroupSettingsViewModel;
		private EmptyViewModel _EmptyViewModel;
		private DatabaseSettingsViewModel _DbSettingsViewModel;
		private PromptNumericViewModel _PromptDiscoveryLevelViewModel;
		private DiscoveryResultViewModel _DiscoveryResultViewModel;
		private ControllerQuickSettingsViewModel _QuickSettingsViewModel;

		private ICommand _ExitCommand;
		private ICommand _ImportCommand;
		private ICommand _ImportAllCommand;
		private ICommand _StopTaskCommand;
		private ICommand _ShowQuickSearchCommand;
		private ICommand _RefreshConnectionCommand;
		private ICommand _MainWindowClosingCommand;
		private ICommand _ViewHelpCommand;
		private ICommand _ViewAboutCommand;
		private ICommand _ViewSchedulerOptionsCommand;

		/// <summary>
		/// The one view model whose view fills ContentView; it is set only by Activate and cleared
		/// only by Deactivate(ViewModel).
		/// </summary>
		private ViewModel _ActiveViewModel;
		private object _ContentView;
		private object _MainToolbarView;
		private object _QuickSearchView;

		/// <summary>
		/// The single status object the window binds to; values from the active view model, from a
		/// custom tracker or from this class itself are all written into it.
		/// </summary>
		private readonly IProgressStatus _CurrentProgressStatus;
		/// <summary>
		/// Progress status of the active view model, held so its listener can be removed again on
		/// deactivation.
		/// </summary>
		private IProgressStatus _ActiveVMProgressStatus;
		/// <summary>
		/// Extra tracker installed by UseCustomProgressTracker; its changes are forwarded in the
		/// same way as those of the active view model.
		/// </summary>
		private IProgressStatus _TempProgressStatus;

		private CommunicationStatusInfo _CurrentCommunicationStatus;
		private bool _IsCommunicationStatusAvailable;

		private string _Title;
		private bool _IsConnectedToDB;
		
		
		/// <summary>
		/// Re-evaluates the license on a repeating schedule; it is created in the constructor but
		/// only started by the first RefreshTreeView.
		/// </summary>
		private RepetitiveTask _DongleCheckTask;
		private ITreeViewItem _SelectedTreeViewItem;

	    private string _Status;
		private int _PercentCompleted;
		private bool _IsProgressing;

		private readonly ControllerAvailabilityManager _AvailabilityManager;

		#endregion

		#region Properties

		/// <summary>
		/// View of the active view model; Activate sets it and a successful Deactivate sets it to
		/// null.
		/// </summary>
		public object ContentView
		{
			get
			{
				return _ContentView;
			}
			set
			{
				if (_ContentView != value)
				{
					_ContentView = value;
					RaisePropertyChanged(() => ContentView);
				}
			}
		}

		public object MainToolbarView
		{
			get
			{
				return _MainToolbarView;
			}
			set
			{
				if (_MainToolbarView != value)
				{
					_MainToolbarView = value;
					RaisePropertyChanged(() => MainToolbarView);
				}
			}
		}

		public object QuickSearchView
		{
			get
			{
				return _QuickSearchView;
			}
			set
			{
				if (_QuickSearchView != value)
				{
					_QuickSearchView = value;
					RaisePropertyChanged(() => QuickSearchView);
				}
			}
		}

		#endregion

		/// <summary>
		/// Commands are wired last, after the progress status and availability manager exist; the
		/// dongle task is only created here, not started.
		/// </summary>
		[ImportingConstructor]
		public MainViewModel(IMainView view)
			: base(view)
		{			
			Title = "DALIBuildings";
			Status = "Ready";
			IsProgressing = false;
			_CurrentProgressStatus = new ProgressStatus();
			// The first argument is the work run on each repetition; CheckDongle overwrites the
			// title set above with the license name.
			_DongleCheckTask = new RepetitiveTask(CheckDongle, 2000, false);
			_AvailabilityManager = new ControllerAvailabilityManager();			
			WireCommands();
		}

		/// <summary>
		/// Every command except ViewHelpCommand is created here; ViewHelpCommand is created in
		/// InitialiseToolbar.
		/// </summary>
		private void WireCommands()
		{
			ExitCommand = new DelegateCommand(Close);
			ImportCommand = new DelegateCommand(Import);
			ImportAllCommand = new DelegateCommand(ImportAll);
			ShowQuickSearchCommand = new DelegateCommand(ShowQuickSearch);
			RefreshConnectionCommand = new DelegateCommand(RefreshConnection);
			// The can-execute check goes through Deactivate, so merely asking whether the window
			// may close can deactivate the current view model.
			MainWindowClosingCommand = new DelegateCommand(MainWindowClose, CanMainWindowClose);
			ViewAboutCommand = new DelegateCommand(ViewAbout);
			ViewSchedulerOptionsCommand = new DelegateCommand(ViewSchedulerOptions);
		}

		public ICommand ExitCommand
		{
			get
			{
				return _ExitCommand;
			}
			set
			{
				if (_ExitCommand != value)
				{
					_ExitCommand = value;
					RaisePropertyChanged("ExitCommand");
				}
			}
		}

		public ICommand ImportCommand
		{
			get
			{
				return _ImportCommand;
			}
			set
			{
				if (_ImportCommand != value)
				{
					_ImportCommand = value;
					RaisePropertyChanged(() => ImportCommand);
				}
			}
		}

		public ICommand ImportAllCommand
		{
			get
			{
				return _ImportAllCommand;
			}
			set
			{
				if (_ImportAllCommand != value)
				{
					_ImportAllCommand = value;
					RaisePropertyChanged(() => ImportAllCommand);
				}
			}
		}

		public string Title
		{
			get
			{
				return _Title;
			}
			set
			{
				if (_Title != value)
				{
					_Title = value;
					RaisePropertyChanged(() => Title);
				}
			}
		}

		public bool IsConnectedToDB
		{
			get
			{
				return _IsConnectedToDB;
			}
			set
			{
				if (_IsConnectedToDB != value)
				{
					_IsConnectedToDB = value;
					RaisePropertyChanged(() => IsConnectedToDB);
					// The toolbar only exists after Initialise, so changes made before then reach
					// this property alone.
					if (_MainToolbarViewModel != null)
                    {
						_MainToolbarViewModel.IsConnectedToDB = IsConnectedToDB;
                    }
				}
			}
		}

		public TreeViewItemViewModel TreeView
		{
			get
			{
				return _TreeView;
			}
			set
			{
				if (_TreeView != value)
				{
					_TreeView = value;
					RaisePropertyChanged(() => TreeView);
				}
			}
		}

		public string Status
		{
			get
			{
				return _Status;
			}
			set
			{
				if (_Status != value)
				{
					_Status = value;
					RaisePropertyChanged("Status");
				}
			}
		}

		public int PercentCompleted
		{
			get
			{
				return _PercentCompleted;
			}
			set
			{
				if (_PercentCompleted != value)
				{
					_PercentCompleted = value;
					RaisePropertyChanged("PercentCompleted");
				}
			}
		}

		public bool IsProgressing
		{
			get
			{
				return _IsProgressing;
			}
			set
			{
				if (_IsProgressing != value)
				{
					_IsProgressing = value;
					RaisePropertyChanged("IsProgressing");
				}
			}
		}

		public IProgressStatus CurrentProgressStatus
		{
			get
			{
				return _CurrentProgressStatus;
			}
		}

		public ICommand StopTaskCommand
		{
			get
			{
				return _StopTaskCommand;
			}
			set
			{
				if (_StopTaskCommand != value)
				{
					_StopTaskCommand = value;
					RaisePropertyChanged("StopTaskCommand");
				}
			}
		}

		public ControllerAvailabilityManager AvailabilityManager
		{
			get { return _AvailabilityManager; }
		}

		public ICommand ShowQuickSearchCommand
		{
			get
			{
				return _ShowQuickSearchCommand;
			}
			set
			{
				if (_ShowQuickSearchCommand != value)
				{
					_ShowQuickSearchCommand = value;
					RaisePropertyChanged(() => ShowQuickSearchCommand);
				}
			}
		}

		public ICommand RefreshConnectionCommand
		{
			get
			{
				return _RefreshConnectionCommand;
			}
			set
			{
				if (_RefreshConnectionCommand != value)
				{
					_RefreshConnectionCommand = value;
					RaisePropertyChanged(() => RefreshConnectionCommand);
				}
			}
		}

		public ICommand MainWindowClosingCommand
		{
			get
			{
				return _MainWindowClosingCommand;
			}
			set
			{
				if (_MainWindowClosingCommand != value)
				{
					_MainWindowClosingCommand = value;
					RaisePropertyChanged(() => MainWindowClosingCommand);
				}
			}
		}

		public ICommand ViewHelpCommand 
		{ 
			get 
			{ 
				return _ViewHelpCommand; 
			} 
			set 
			{ 
				if (_ViewHelpCommand != value)
				{
					_ViewHelpCommand = value;
					RaisePropertyChanged(() => ViewHelpCommand);
				}
			}
		}

		public ICommand ViewAboutCommand
		{
			get
			{
				return _ViewAboutCommand;
			}
			set
			{
				if (_ViewAboutCommand != value)
				{
					_ViewAboutCommand = value;
					RaisePropertyChanged(() => ViewAboutCommand);
				}
			}
		}

		public ICommand ViewSchedulerOptionsCommand
		{
			get
			{
				return _ViewSchedulerOptionsCommand;
			}
			set
			{
				if (_ViewSchedulerOptionsCommand != value)
				{
					_ViewSchedulerOptionsCommand = value;
					RaisePropertyChanged(() => ViewSchedulerOptionsCommand);
				}
			}
		}

		#region Main Functions

		public void Show()
		{
			ViewCore.Show();
		}

		/// <summary>
		/// Closes only when the active view model agrees to be deactivated; otherwise the call does
		/// nothing.
		/// </summary>
		public void Close()
		{
			if (CanMainWindowClose())
			{
				ViewCore.Close();
			}
		}

		#region Main Window Closing

		protected void MainWindowClose()
		{
			
		}

		protected bool CanMainWindowClose()
		{
			return Deactivate();
		}

		#endregion

		/// <summary>
		/// Requires Initialise to have run, since the tree view is cleared here. Returns true when
		/// connected; when not connected it returns false if the check asks for a database upgrade
		/// and throws DaliException otherwise.
		/// </summary>
		public bool InitDatabase(out bool shouldUpgradeDatabase)
		{
			
			string warningMsg = string.Empty;
			IList<ControllerInfo> controllers = ControllerInfo.FindAll();
			// With a valid license the list is capped. Example: 10 controllers, a cap of 6, 7
			// online and 3 offline gives the first 6 online plus all 3 offline, 9 in all, and a
			// warning naming 4; offline controllers are never dropped.
			if (LicenseManagementService.DefaultService.CheckLicense())
			{
				var maxCapacity = LicenseManagementService.DefaultService.GetMaximumCapacity();
				if (controllers.Count > maxCapacity)
				{
					var displayedControllers = controllers.Where(ctrl => !ctrl.IsOffline).Take(maxCapacity).ToList();
					displayedControllers.AddRange(controllers.Where(ctrl => ctrl.IsOffline));
					warningMsg = string.Format(LicenseManagementService.LimitedControllerWarningMessage, controllers.Count - maxCapacity);
					controllers = displayedControllers;
				}
			}
			// One progress step for the connection attempt plus one per controller;
			// RefreshTreeView advances once per controller, so with 9 controllers there are 10
			// steps.
			int progressCount = controllers.Count() + 1; // +1 for "Connecting to database..."
			CurrentProgressStatus.StartProgressing("Initialising..", 0, progressCount);
			TreeView.RemoveAllController();
			CurrentProgressStatus.UpdateAndAdvance("Connecting to database server..");
			string connectionError;
			IsConnectedToDB = DatabaseHelper.Check(out connectionError, out shouldUpgradeDatabase);
			if (IsConnectedToDB)
			{
				// RefreshTreeView ends the progress run itself; RefreshConnectionInfo then
				// replaces the status text with the connection details and any license warning.
				RefreshTreeView(controllers, true);
				RefreshConnectionInfo(warningMsg);
				return true;
			}
			// Reached only when the connection check failed; the progress run is closed before the
			// failure is either thrown or returned.
			CurrentProgressStatus.Complete(ActionStatus.Successful);
			if (!shouldUpgradeDatabase)
			{
				throw new DaliException(connectionError, true);
			}
			return false;
		}

		/// <summary>
		/// The return value is ignored; only the upgrade flag set by the database check decides
		/// whether an error is shown, and a connection failure without that flag still throws out
		/// of this method.
		/// </summary>
		public void ReInitDatabase()
		{
			bool shouldUpgradeDatabase;
			InitDatabase(out shouldUpgradeDatabase);
			if (shouldUpgradeDatabase)
            {
				MessageServiceHelper.DefaultService.ShowError("Database upgrade completed. However it is not compatible with the software version.");
            }
		}

		/// <summary>
		/// Rebuilds the tree from the given list and makes sure the license check is running. Any
		/// failure is logged and rethrown as a DaliException with a fixed message, and when a
		/// progress bar was requested it is completed even on failure.
		/// </summary>
		protected void RefreshTreeView(IList<ControllerInfo> controllers, bool showProgressBar = false)
		{
			try
			{
				if (_TreeView != null)
				{
					// The tree is reinitialised before adding, so the given list replaces whatever
					// was shown before.
					_TreeView.Initialise();
					foreach (var controller in controllers)
					{
						if (showProgressBar)
						{
							CurrentProgressStatus.UpdateAndAdvance("Loading database..");
						}
						_TreeView.AddController(controller);
					}
				}
				// Starting is guarded so repeated refreshes never start the repeating task twice.
				if (!_DongleCheckTask.Running)
				{
					_DongleCheckTask.Start(true);
				}                
			}
			catch (Exception ex)
			{
				var errorMsg = "Fail to load Navigation Tree";
				DaliLogger.Error(errorMsg, ex);
				throw new DaliException(errorMsg, true);
			}
			finally
			{
				if (showProgressBar)
				{
					CurrentProgressStatus.Complete(string.Empty, ActionStatus.Successful);
				}
			}
		}

		/// <summary>
		/// Writes a completion message only for SQL Server connection info; for any other
		/// connection type the status is left unchanged. A non-empty warning turns the result into
		/// a Warning.
		/// </summary>
		public void RefreshConnectionInfo(string warningMsg = "")
		{
			var sqlDaliConnectionInfo = DatabaseHelper.GetConnectionInfo() as Lorsalix.App.Data.SqlServer.SqlServerConnectionInfo;
			if (sqlDaliConnectionInfo != null)
			{
				if (!string.IsNullOrEmpty(warningMsg))
				{
					CurrentProgressStatus.Complete(string.Format("Database connected to {0} ({1}). Warning: {2}", 
						sqlDaliConnectionInfo.ServerName, sqlDaliConnectionInfo.DatabaseName, warningMsg), ActionStatus.Warning);
				}
				else
				{
					CurrentProgressStatus.Complete(string.Format("Database connected to {0} ({1}).", sqlDaliConnectionInfo.ServerName, sqlDaliConnectionInfo.DatabaseName), ActionStatus.Successful);
				}               
			}
		}

		/// <summary>
		/// Acts only when a controller node is selected and hands that node's controllers to the
		/// import view model; for any other node type nothing happens.
		/// </summary>
		protected void Import()
		{
			var selectedTreeViewItem = _TreeView.SelectedTreeViewItem as ControllerTreeViewItem;
			if (selectedTreeViewItem != null)
			{
				var controllerInfos = (selectedTreeViewItem as AbstractTreeViewItem).Controllers;
				var importVM = ViewModelFactory.DefaultFactory.Get<DatabaseImportViewModel>();
				importVM.ControllersToImport = controllerInfos;
				importVM.ImportSelectedControllers();
			}
		}

		/// <summary>
		/// Acts only on site, level or address nodes, importing every controller below the selected
		/// node in one call.
		/// </summary>
		protected void ImportAll()
		{
			var currentTreeViewItem = _TreeView.SelectedTreeViewItem;
			if (currentTreeViewItem != null)
			{
				if (currentTreeViewItem is SiteTreeViewItem
					|| currentTreeViewItem is LevelTreeViewItem
					|| currentTreeViewItem is AddressTreeViewItem)
				{
					var controllerInfos = (currentTreeViewItem as AbstractTreeViewItem).Controllers;
					var importVM = ViewModelFactory.DefaultFactory.Get<DatabaseImportViewModel>();
					importVM.ControllersToImport = controllerInfos;
					importVM.ImportSelectedControllers();
				}
			}
		}

		protected void ShowQuickSearch()
		{
			if (_GroupQuickSearchViewModel != null)
			{
				_GroupQuickSearchViewModel.Show();
			}
		}

		protected void RefreshConnection()
		{
			if (DaliCommServiceHelper.DefaultService != null)
			{
				DaliCommServiceHelper.DefaultService.Refresh();
			}
		}

		/// <summary>
		/// Stored on the tree view model rather than here, so it requires InitialiseTreeView to
		/// have run first.
		/// </summary>
		public bool IsDiscoveryResultAvailable
		{
			get
			{
				return _TreeView.IsDiscoveryResultAvailable;
			}
			set
			{
				if (_TreeView.IsDiscoveryResultAvailable != value)
				{
					_TreeView.IsDiscoveryResultAvailable = value;
					RaisePropertyChanged("IsDiscoveryResultAvailable");
				}
			}
		}

		public CommunicationStatusInfo CurrentCommunicationStatus
		{
			get
			{ 
				return _CurrentCommunicationStatus; 
			}
			// Availability follows the value: null makes IsCommunicationStatusAvailable false and
			// any other status makes it true.
			set
			{
				if (_CurrentCommunicationStatus != value)
				{
					_CurrentCommunicationStatus = value;
					RaisePropertyChanged(() => CurrentCommunicationStatus);
					IsCommunicationStatusAvailable = _CurrentCommunicationStatus != null;
				}
			}
		}

		public bool IsCommunicationStatusAvailable
		{
			get
			{
				return _IsCommunicationStatusAvailable;
			}
			set
			{
				if (_IsCommunicationStatusAvailable != value)
				{
					_IsCommunicationStatusAvailable = value;
					RaisePropertyChanged(() => IsCommunicationStatusAvailable);
				}
			}
		}

		public ITreeViewItem SelectedTreeViewItem
		{
			get
			{
				return _SelectedTreeViewItem;
			}
			// The selection only moves when the current view model agrees to deactivate; if it
			// refuses, the field keeps its old value and no change is raised.
			set
			{
				if (_SelectedTreeViewItem != value)
				{
					// Deactivate
					var result = Deactivate();
					if (result)
					{
						// Activate
						_SelectedTreeViewItem = value;
						// Pushing the value into the tree lets the tree's own selection logic pick
						// the view model that TreeView_Changed then activates.
						_TreeView.SelectedTreeViewItem = _SelectedTreeViewItem;
						RaisePropertyChanged(() => SelectedTreeViewItem);
					}
				}
			}
		}

		#endregion

		#region Empty Screen View Models

		/// <summary>
		/// Activating the view model that is already active returns true without reattaching
		/// anything. Deactivate runs before the type check, so a null or non-activatable argument
		/// still deactivates the current view model before false is returned.
		/// </summary>
		public bool Activate(ViewModel viewModel)
		{
			if (_ActiveViewModel == viewModel)
			{
				return true;
			}
			if (Deactivate() && viewModel != null && viewModel is IActivatableViewModel)
			{
				// The field must be set before the trackers are added, because they read the new
				// view model from it.
				_ActiveViewModel = viewModel;
				ContentView = viewModel.View;
				AddProgressTracker();
				AddCommunicationTracker();
				RegisterHelpContextId(_ActiveViewModel);                
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only acts on the view model that is currently active. Trackers and help context are
		/// removed before PreDeactivate is asked, while the field still points at the view model,
		/// because the removal methods read it; the view is cleared only when PreDeactivate returns
		/// true.
		/// </summary>
		public bool Deactivate(ViewModel viewModel)
		{
			if (_ActiveViewModel == viewModel && _ActiveViewModel is IActivatableViewModel)
			{
				RemoveProgressTracker();
				RemoveCommunicationTracker();
				UnregisterHelpContextId(_ActiveViewModel);
				var activatableViewModel = (IActivatableViewModel)_ActiveViewModel;
				if (activatableViewModel.PreDeactivate())
				{
					_ActiveViewModel = null;
					ContentView = null;
					return true;
				}
			}
			return false;
		}

		private void RegisterHelpContextId(ViewModel viewModel)
        {
			var helpContextSensitiveViewModel = viewModel as IHelpContextSensitiveViewModel;
			if(helpContextSensitiveViewModel != null)
            {
				HelpFileServiceHelper.DefaultService.SetCurrentContext(helpContextSensitiveViewModel.HelpContextId);
            }
        }

		private void UnregisterHelpContextId(ViewModel viewModel)
		{
			var helpContextSensitiveViewModel = viewModel as IHelpContextSensitiveViewModel;
			if (helpContextSensitiveViewModel != null)
			{
				HelpFileServiceHelper.DefaultService.ClearCurrentContext();
			}
		}

		/// <summary>
		/// Returns true when nothing is active, so callers such as Close and the tree selection can
		/// proceed freely.
		/// </summary>
		public bool Deactivate()
		{
			if (_ActiveViewModel == null)
			{
				return true;
			}
			return _ActiveViewModel is IActivatableViewModel && Deactivate(_ActiveViewModel);
		}

		#region Progress Tracker

		/// <summary>
		/// Mirrors a trackable view model into the main status bar: it listens to its progress
		/// status and to its own changes, adopts its stop command, and sets the title and
		/// interruptible flag once so they show before any change event arrives. Any exception
		/// while attaching is caught, so activation still completes.
		/// </summary>
		private void AddProgressTracker()
		{
			try
			{
				if (_ActiveViewModel != null && _ActiveViewModel is IProgressTrackable)
				{
					var trackableViewModel = (IProgressTrackable)_ActiveViewModel;
					_ActiveVMProgressStatus = trackableViewModel.CurrentProgressStatus;
					AddWeakEventListener(_ActiveVMProgressStatus, ProgressStatusPropertyChanged);
					StopTaskCommand = trackableViewModel.StopTaskCommand;
					AddWeakEventListener(_ActiveViewModel, ActiveVmPropertyChanged);
					var commsActivatableViewModel = trackableViewModel as ICommsActivatableViewModel;
					// Replaces the refresh command wired in WireCommands with the view model's own
					// command, or null when it has none.
					RefreshConnectionCommand = commsActivatableViewModel != null ? commsActivatableViewModel.RefreshCommunicationStatusCommand : null;
					//initialise current progress status
					_CurrentProgressStatus.TaskTitle = _ActiveVMProgressStatus.TaskTitle;
					_CurrentProgressStatus.IsInterruptible = _ActiveVMProgressStatus.IsInterruptible;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Clears the title along with the listener so the next view model starts from an empty
		/// title.
		/// </summary>
		private void RemoveProgressTracker()
		{
			try
			{
				if (_ActiveVMProgressStatus != null)
				{
					RemoveWeakEventListener(_ActiveVMProgressStatus, ProgressStatusPropertyChanged);
					_ActiveVMProgressStatus = null;
					_CurrentProgressStatus.TaskTitle = string.Empty;
				}
				if (_ActiveViewModel != null)
				{
					RemoveWeakEventListener(_ActiveViewModel, ActiveVmPropertyChanged);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// A view model that does not report communication status sets the status to null, which
		/// also hides the communication display through IsCommunicationStatusAvailable.
		/// </summary>
		private void AddCommunicationTracker()
		{
			try
			{
				if (_ActiveViewModel != null && _ActiveViewModel is ICommunicativeViewModel)
				{
					var communicativeViewModel = (ICommunicativeViewModel)_ActiveViewModel;
					CurrentCommunicationStatus = communicativeViewModel.CurrentCommunicationStatus;
					AddWeakEventListener(_ActiveViewModel, CommunicationStatusPropertyChanged);
				}
				else
				{
					CurrentCommunicationStatus = null;
				}
			}
			catch (Exception)
			{
			}
		}     

		private void RemoveCommunicationTracker()
		{
			try
			{
				if (_ActiveViewModel != null && _ActiveViewModel is ICommunicativeViewModel)
				{
					RemoveWeakEventListener(_ActiveViewModel, CommunicationStatusPropertyChanged);
				}
			}
			catch (Exception)
			{
			}
		}

		#region Custom Progress Status

		/// <summary>
		/// The new tracker's title replaces the current one immediately; later changes arrive
		/// through the same forwarding handler as the active view model's status.
		/// </summary>
		public void UseCustomProgressTracker(IProgressStatus newTracker)
		{
			_TempProgressStatus = newTracker;
			AddWeakEventListener(_TempProgressStatus, CustomProgressStatusPropertyChanged);
			_CurrentProgressStatus.TaskTitle = _TempProgressStatus.TaskTitle;
		}

		/// <summary>
		/// After removal the title falls back to the active view model's title, or to empty when
		/// nothing trackable is active.
		/// </summary>
		public void RemoveCustomProgressTracker()
		{
			if (_TempProgressStatus != null)
			{
				RemoveWeakEventListener(_TempProgressStatus, CustomProgressStatusPropertyChanged);
				_TempProgressStatus = null;
			}
			_CurrentProgressStatus.TaskTitle = _ActiveVMProgressStatus != null ? _ActiveVMProgressStatus.TaskTitle : string.Empty;
		}

		private void CustomProgressStatusPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Events arriving after RemoveCustomProgressTracker are dropped here.
			if (_TempProgressStatus == null)
			{
				return;
			}
			ProgressStatusPropertyChanged(sender, e);
		}

		#endregion

		#region Tracker Event Handler

		/// <summary>
		/// Copies each known property from the sender into the shared status by name; unknown names
		/// are ignored.
		/// </summary>
		private void ProgressStatusPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			var progressStatus = sender as IProgressStatus;
			if (progressStatus != null)
			{
				if (e.PropertyName == "PercentCompleted")
				{
					_CurrentProgressStatus.PercentCompleted = progressStatus.PercentCompleted;
				}
				else if (e.PropertyName == "Status")
				{
					_CurrentProgressStatus.Status = progressStatus.Status;
				}
				else if (e.PropertyName == "Message")
				{
					// A new message is not copied as a value but ends the shared progress run with
					// that message and the sender's result.
					var message = progressStatus.Message;
					CurrentProgressStatus.Complete(message, progressStatus.Result);
				}
				else if (e.PropertyName == "IsProgressing")
				{
					_CurrentProgressStatus.IsProgressing = progressStatus.IsProgressing;
				}
				else if (e.PropertyName == "TaskTitle")
				{
					_CurrentProgressStatus.TaskTitle = progressStatus.TaskTitle;
				}
				else if (e.PropertyName == "IsInterruptible")
				{
					_CurrentProgressStatus.IsInterruptible = progressStatus.IsInterruptible;
				}
				else if (e.PropertyName == "IsInterrupted")
				{
					_CurrentProgressStatus.IsInterrupted = progressStatus.IsInterrupted;
				}
                else if(e.PropertyName == "Result")
                {
					_CurrentProgressStatus.Result = progressStatus.Result;
                }
			}
		}

		/// <summary>
		/// Keeps the toolbar's stop command in step when the active view model swaps its own.
		/// </summary>
		private void ActiveVmPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			var activatableViewModel = sender as IActivatableViewModel;
			if (activatableViewModel != null)
			{
				if (e.PropertyName == "StopTaskCommand")
				{
					StopTaskCommand = activatableViewModel.StopTaskCommand;
				}
			}
		}

		private void CommunicationStatusPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			var communicativeViewModel = sender as ICommunicativeViewModel;
			if (communicativeViewModel != null)
			{
				if (e.PropertyName == "CurrentCommunicationStatus")
				{
					CurrentCommunicationStatus = communicativeViewModel.CurrentCommunicationStatus;
				}
			}
		}

		/// <summary>
		/// Activation is queued on the UI dispatcher so it runs after the tree has finished
		/// handling the selection change.
		/// </summary>
		private void TreeView_Changed(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SelectedViewModel")
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(ActivateSelectedTreeNode));
			}
		}

		/// <summary>
		/// An activatable view model activates itself; anything else goes through Activate, which
		/// returns false for it after deactivating the current view model.
		/// </summary>
		protected void ActivateSelectedTreeNode()
		{
			var viewModel = _TreeView.SelectedViewModel;
			if (viewModel is IActivatableViewModel)
			{
				((IActivatableViewModel) viewModel).Activate();
			}
			else
			{
				Activate(viewModel);
			}
		}

		private void MainToolbar_Changed(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "CurrentViewMode")
			{
				_TreeView.CurrentViewMode = _MainToolbarViewModel.CurrentViewMode;
			}
		}

		#endregion

		#endregion

		#endregion

		#region Initialise

		/// <summary>
		/// Order matters: the toolbar and quick-search setup both read the tree view created first.
		/// </summary>
		public void Initialise()
		{
			InitialiseTreeView();
			InitialiseToolbar();            
			InitialiseQuickSearch();
		}

		protected void InitialiseTreeView()
		{
			// The empty and database settings view models are fetched here so ActivateEmptyScreen
			// works as soon as the tree exists.
			_EmptyViewModel = ViewModelFactory.DefaultFactory.Get<EmptyViewModel>();
			_DbSettingsViewModel = ViewModelFactory.DefaultFactory.Get<DatabaseSettingsViewModel>();

			// TreeView
			TreeView = new TreeViewItemViewModel();
			AddWeakEventListener(_TreeView, TreeView_Changed);
		}

		protected void InitialiseToolbar()
		{
			_MainToolbarViewModel = ViewModelFactory.DefaultFactory.Get<MainToolbarViewModel>();
			_DiscoveryRangeSelectViewModel = ViewModelFactory.DefaultFactory.Get<DiscoveryRangeSelectViewModel>();
			_SearchGroupByLocationViewModel = ViewModelFactory.DefaultFactory.Get<SearchGroupByLocationViewModel>();
			_GroupSettingsViewModel = ViewModelFactory.DefaultFactory.Get<GroupSettingsViewModel>();
			_PromptDiscoveryLevelViewModel = ViewModelFactory.DefaultFactory.Get<PromptNumericViewModel>();
			_DiscoveryResultViewModel = ViewModelFactory.DefaultFactory.Get<DiscoveryResultViewModel>();            
			ViewHelpCommand = new DelegateCommand(ViewHelpFile);

			// Main Toolbar
			_MainToolbarViewModel.ViewHelpCommand = _ViewHelpCommand;
			// Each discovery command checks CanDiscover first; when a discovery is allowed it runs
			// and the tree moves its selection to the discovery result node, otherwise the shared
			// wait message is shown.
			_MainToolbarViewModel.FindAllCommand = new DelegateCommand(() =>
				{
					if (_DiscoveryResultViewModel.CanDiscover())
					{
						_DiscoveryResultViewModel.FindAllCommand.Execute(null);
						_TreeView.SelectDiscoveryResult();
					}
					else
					{
						MessageServiceHelper.DefaultService.ShowWarning(DiscoveryWaitMsg);
					}
				}
			);

			_MainToolbarViewModel.FindWithAlarmCommand = new DelegateCommand(() =>
				{
					if (_DiscoveryResultViewModel.CanDiscover())
					{
						_DiscoveryResultViewModel.FindWithAlarmCommand.Execute(null);
						_TreeView.SelectDiscoveryResult();
					}
					else
					{
						MessageServiceHelper.DefaultService.ShowWarning(DiscoveryWaitMsg);
					}
				}
			);

			_MainToolbarViewModel.FindWithoutAlarmCommand = new DelegateCommand(() =>
				{
					
					if (_DiscoveryResultViewModel.CanDiscover())
					{
						_DiscoveryResultViewModel.FindWithoutAlarmCommand.Execute(null);
						_TreeView.SelectDiscoveryResult();
					}
					else
					{
						MessageServiceHelper.DefaultService.ShowWarning(DiscoveryWaitMsg);
					}
				}
			);
			
			// The prompt is reconfigured on every use because the same numeric prompt view model
			// could be set up for other questions; Ok runs DiscoverByLevel and Cancel only hides
			// it.
			_MainToolbarViewModel.FindByLevelCommand = new DelegateCommand(() => 
			{
				if (_PromptDiscoveryLevelViewModel != null)
				{
					_PromptDiscoveryLevelViewModel.Title = "Discover by Building Level";
					_PromptDiscoveryLevelViewModel.PromptMessage = "Please enter the building level for the discovery process";
					_PromptDiscoveryLevelViewModel.PromptText = "Level";
					_PromptDiscoveryLevelViewModel.SubmitText = "Discover";
					_PromptDiscoveryLevelViewModel.MaxValue = 234;
					_PromptDiscoveryLevelViewModel.MinValue = -20;
					_PromptDiscoveryLevelViewModel.OkCommand = new DelegateCommand(DiscoverByLevel);
					_PromptDiscoveryLevelViewModel.CancelCommand = new DelegateCommand(_PromptDiscoveryLevelViewModel.Hide);
					_PromptDiscoveryLevelViewModel.ShowDialog(View);
				}
			});

			// Data is validated on the UI thread and the dialog hidden before the range discovery
			// runs on a worker thread through the task factory.
			_DiscoveryRangeSelectViewModel.SearchCommand = new DelegateCommand(() =>
			{
				if(_DiscoveryRangeSelectViewModel != null)
                {
					if (_DiscoveryResultViewModel.CanDiscover())
					{
						if (_DiscoveryRangeSelectViewModel.ValidateData())
						{
							_DiscoveryRangeSelectViewModel.Hide();
							Task.Factory.StartNew(DiscoverByIpRange);
						}
						else
						{
							MessageServiceHelper.DefaultService.ShowWarning("Please fill in all data");
						}
					}
					else
					{
						MessageServiceHelper.DefaultService.ShowWarning(DiscoveryWaitMsg);
					}
				}
			});
			// The dialog is shown against the factory's main view as its owner.
			_MainToolbarViewModel.FindByTargetAddressCommand = new DelegateCommand(() => 
			{
				object mainWorkSpace = ViewModelFactory.DefaultFactory.MainView;
				_DiscoveryRangeSelectViewModel.ShowDialog(mainWorkSpace);
			});            

			_MainToolbarViewModel.SearchGroupByLocationCommand = new DelegateCommand(ShowSearchGroupByLocationDialog);

			_MainToolbarViewModel.ExitCommand = new DelegateCommand(Close);

			_MainToolbarViewModel.ShowQuickSearchCommand = new DelegateCommand(ShowQuickSearch);

			_MainToolbarViewModel.CreateNewControllerCommand = new DelegateCommand(PromptToCreateNewControllerWithDefaultValue);

			_MainToolbarViewModel.ViewScheduleManagerCommand = new DelegateCommand(ViewScheduleManager);
			

            _QuickSettingsViewModel = ViewModelFactory.DefaultFactory.Get<ControllerQuickSettingsViewModel>();
			// The create command can only execute while the quick settings view model reports a
			// free controller id.
			_QuickSettingsViewModel.CreateNewCommand = new DelegateCommand(CreateNewController, CanCreateNewController);

			_SearchGroupByLocationViewModel.ActionGroupCommand = new DelegateCommand(EditGroupFromSearchList);

			// After subscribing, the current mode is copied once, because the handler only reacts
			// to later changes.
			AddWeakEventListener(_MainToolbarViewModel, MainToolbar_Changed);
			_TreeView.CurrentViewMode = _MainToolbarViewModel.CurrentViewMode;
			MainToolbarView = _MainToolbarViewModel.View;            
		}

		protected void InitialiseQuickSearch()
		{
			_GroupQuickSearchViewModel = ViewModelFactory.DefaultFactory.Get<GroupQuickSearchViewModel>();
			_GroupQuickSearchViewModel.TreeView = _TreeView;
			QuickSearchView = _GroupQuickSearchViewModel.View;
		}

		#endregion

		#region Search Group By Location

		private void ShowSearchGroupByLocationDialog()
		{
			if (_SearchGroupByLocationViewModel != null)
			{
				_SearchGroupByLocationViewModel.Activate();
			}
		}
		#endregion

		#region Dongle

		/// <summary>
		/// Called by the repeating task; each run re-evaluates the license and sets the window
		/// title to the license name it reports.
		/// </summary>
		private void CheckDongle()
		{
			LicenseManagementService.DefaultService.ReEvaluate();

			var licenseName = LicenseManagementService.DefaultService.RetrieveLicenseName();
			Title = licenseName;
		}
		#endregion

		#region TreeView

		/// <summary>
		/// Copies the tree's selection into the field without deactivating anything and without
		/// raising a change.
		/// </summary>
		public void SilentlyRefreshTreeViewItemSelected()
		{
			_SelectedTreeViewItem = _TreeView.SelectedTreeViewItem;
		}		

		/// <summary>
		/// Returns false when called before InitialiseTreeView, or when the current view model
		/// refuses to deactivate.
		/// </summary>
		public bool ActivateEmptyScreen()
		{
			return _EmptyViewModel != null && Activate(_EmptyViewModel);
		}
		#endregion

		#region Search Group By Location

		/// <summary>
		/// Needs a group chosen in the search list; selecting its node in the tree drives the group
		/// settings screen, and the search view model is recorded as the one that screen returns
		/// to.
		/// </summary>
		protected void EditGroupFromSearchList()
		{
			if (_GroupSettingsViewModel != null && _SearchGroupByLocationViewModel.SelectedGroup != null)
			{
				var selectedGroup = _SearchGroupByLocationViewModel.SelectedGroup;
				_TreeView.SelectGroupNode(selectedGroup.ControllerId, selectedGroup.GroupId);
				_GroupSettingsViewModel.PreviousViewModel = _SearchGroupByLocationViewModel;
			}
		}

		#endregion

		#region Discovery

		/// <summary>
		/// The prompt is hidden before the discovery runs. Example: entering 5 sends 25 to
		/// FindByLevelCommand, and entering -20 sends 0.
		/// </summary>
		protected void DiscoverByLevel()
		{
			if (_PromptDiscoveryLevelViewModel != null)
			{
				_PromptDiscoveryLevelViewModel.Hide();
				var discoverLevel = _PromptDiscoveryLevelViewModel.PromptValue + DiscoveryByLevelExtraLevel;
				_DiscoveryResultViewModel.FindByLevelCommand.Execute(discoverLevel);
				_TreeView.SelectDiscoveryResult();
			}
		}

		/// <summary>
		/// Runs on a worker thread. The three address parts are joined with dots, so parts 1, 2 and
		/// 3 give "1.2.3", and the start and end values are converted to integers, which throws for
		/// text that is not a number.
		/// </summary>
		protected void DiscoverByIpRange()
		{
			var target = string.Format("{0}.{1}.{2}", 
				_DiscoveryRangeSelectViewModel.Address1, 
				_DiscoveryRangeSelectViewModel.Address2, 
				_DiscoveryRangeSelectViewModel.Address3);
			var start = Convert.ToInt32(_DiscoveryRangeSelectViewModel.StartRange);
			var end = Convert.ToInt32(_DiscoveryRangeSelectViewModel.EndRange);
			_DiscoveryResultViewModel.DiscoverByTargetAddress(target, start, end);
		}
		#endregion

		#region Create New Controller
		private void PromptToCreateNewControllerWithDefaultValue()
        {
			PromptToCreateNewController();
		}

		/// <summary>
		/// The list of existing controller ids is passed in when the dialog opens so the dialog can
		/// tell which ids are still free.
		/// </summary>
		public void PromptToCreateNewController(int siteId = MinValidSiteId, int actualBuildingLevel = MinValidBuildingLevel, string address = MinAddressValue)
		{
			if (_QuickSettingsViewModel != null)
			{
				_QuickSettingsViewModel.Title = "Create New OFFLINE Controller";
				var controllers = ControllerInfo.FindAll();
				var existingControllerIds = controllers.Select(ctrl => ctrl.ControllerId).ToList();
				_QuickSettingsViewModel.ShowDialog(existingControllerIds, siteId, actualBuildingLevel, address);
			}
		}

		/// <summary>
		/// The edited model is read on the calling thread; validation and saving happen on a worker
		/// thread. A CustomException shows its own message, while any other exception is logged and
		/// reported with a fixed message.
		/// </summary>
		protected void CreateNewController()
		{
			if (_QuickSettingsViewModel != null && ControllerServiceHelper.DefaultService != null)
			{
				var newController = _QuickSettingsViewModel.EditedControllerModel.Data;
				Task.Factory.StartNew(() =>
				{
					try
					{
						_QuickSettingsViewModel.ValidateData();
						var success = ControllerServiceHelper.DefaultService.SaveNewController(newController);
						if (success)
						{
							_QuickSettingsViewModel.NotifySuccess(newController);
							CurrentProgressStatus.Complete(
								string.Format("CTRL:{0} is successfully created.", newController.ControllerId),
								ActionStatus.Successful);
							// Runs on the worker thread after a successful save and asks whether
							// to continue with another offline controller.
							PromptToCreateAnotherController(newController);
						}
						else
						{
							CurrentProgressStatus.Complete("Error saving new controller.", ActionStatus.Failed);
						}
					}
					catch (Lorsalix.App.Common.Exceptions.CustomException ex)
					{
						CurrentProgressStatus.Complete(ex.Message, ActionStatus.Failed);
						MessageServiceHelper.DefaultService.ShowError(ex.Message);
					}
					catch (Exception ex)
					{
						DaliLogger.Error("Error saving new controller.", ex);
						CurrentProgressStatus.Complete("Error saving new controller.", ActionStatus.Failed);
						MessageServiceHelper.DefaultService.ShowError("Error saving new controller.");
					}
				});
			}
		}

		/// <summary>
		/// Yes moves the quick settings dialog on to the next controller and No hides it.
		/// </summary>
		protected void PromptToCreateAnotherController(ControllerInfo newController)
		{
			var isConfirmed = MessageServiceHelper.DefaultService.ShowYesNoQuestion(string.Format("CTRL:{0} is successfully created. Create another OFFLINE controller?", newController.ControllerId));
			if (isConfirmed)
			{
				CommandHelper.Execute(_QuickSettingsViewModel.CreateNext);
			}
			else
			{
				CommandHelper.Execute(_QuickSettingsViewModel.Hide);
			}
		}

		/// <summary>
		/// Guards the create command: false when the quick settings view model is missing or
		/// reports no free id.
		/// </summary>
		protected bool CanCreateNewController()
		{
			return _QuickSettingsViewModel != null && _QuickSettingsViewModel.FreeIdAvailable;
		}

		#endregion       

        #region Help File 

        protected void ViewHelpFile()
        {
			HelpFileServiceHelper.DefaultService.ShowHelp();
		}

		#endregion

		protected void ViewScheduleManager()
		{
			// The list is refreshed before activation so the screen opens with current schedules.
			var scheduleManagerViewModel = ViewModelFactory.DefaultFactory.Get<ScheduleManagerViewModel>();
			if (scheduleManagerViewModel != null)
			{
				scheduleManagerViewModel.RefreshScheduleList();
				scheduleManagerViewModel.Activate();
			}
		}

		/// <summary>
		/// The About screen's OK goes back to the empty screen.
		/// </summary>
		protected void ViewAbout()
		{
			var aboutViewModel = ViewModelFactory.DefaultFactory.Get<AboutViewModel>();
			if (aboutViewModel != null)
			{
				aboutViewModel.OKCommand = new DelegateCommand(() => ActivateEmptyScreen());
				aboutViewModel.Activate();
			}
		}

		protected void ViewSchedulerOptions()
		{
			var schedulerOptionsViewModel = ViewModelFactory.DefaultFactory.Get<SchedulerOptionsViewModel>();
			if (schedulerOptionsViewModel != null)
			{
				// Settings are reloaded before activation so the screen opens with current values.
				schedulerOptionsViewModel.RefreshConfigurationSettings();
				schedulerOptionsViewModel.Activate();
			}
		}
    }
}
