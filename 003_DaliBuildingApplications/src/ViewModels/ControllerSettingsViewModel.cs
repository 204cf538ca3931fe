/*
 * Edits one controller's settings in a dialog, then writes them to the database and to the device.
 * BeginEditing wraps the incoming controller data and the database data in models and a
 * SyncDataContext. The user edits EditedData, which is the same object as
 * _UserEditedControllerModel.Data. Save and Update run DoUpdate on a background task. DoUpdate
 * normalises the IP fields, copies the edits into the original model and checks for duplicates. If
 * the MAC address is missing, it blocks on a discovery query. It then syncs through
 * ControllerManager, saves, and raises ControllerInfoUpdated, which refreshes the tree view and
 * the comms service. The location and device type child view models share this model's progress
 * status and selected controller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Waf.Applications;
using System.Waf.Foundation;
using System.Windows.Input;

using Lorsalix.App.Common;
using Lorsalix.App.Common.Configurations;
using Lorsalix.App.UI.WPF.Helper;

using Dali.Common;
using Dali.Data;
using Dali.LineControllerPrime;
using Dali.Logic;

using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Common.TreeView;
using DaliBuilding.Applications.Views;


namespace DaliBuilding.Applications.ViewModels {
	/// <summary>
	/// All Controller settings are implemented through this view model.
	/// 
	/// All Controller data Load & Save are handled by this view model.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class ControllerSettingsViewModel : CommsActivatableViewModel<IControllerSettingsView> {

		/// <summary>
		/// Tree view of the main view model. It is used after a save to move, rename or reselect
		/// the controller's node.
		/// </summary>
		private TreeViewItemViewModel _TreeViewItemVm;
		/// <summary>
		/// Device type child view model. Its IsDeviceTypeChanged flag is part of every dirty check,
		/// and its changes are stored only after the controller save succeeds.
		/// </summary>
		private DeviceTypeSettingsViewModel _DeviceTypeSettingsVm;
		/// <summary>
		/// Location child view model. Its IsLocationChanged flag counts as an edit, and
		/// StoreLocation runs before the controller data is copied.
		/// </summary>
		private SettingsViewModel _SettingsVm;


		private DataModel<ControllerInfo> _ControllerEditedModel;								// 'Copied' back version of user editted controller to UserEditedControllerModel
		/// <summary>
		/// Its Save writes to the database. Its CachedData is what DetectDuplicates compares the
		/// edited data against, and it is passed as the "original" controller in
		/// ControllerInfoUpdated.
		/// </summary>
		private DataModel<ControllerInfo>	_OriginalControllerEditedModel;			// inital retrieved controller from database
		/// <summary>
		/// Created once in the constructor and never replaced. Its Data is the object
		/// _SyncContext.EditedData points to, so an edit through either reference is the same edit.
		/// </summary>
		private DataModel<ControllerInfo> _UserEditedControllerModel;						// Controller that user has opportunity to edit

		private ICommand _SaveCommand;
		private ICommand _UpdateCommand;
		private ICommand _CancelCommand;
		private ICommand _ShowAdvSettingsCommand;
		private ICommand _QueryControllerCommand;
		private ICommand _QueryMacAddressCommand;

		/// <summary>
		/// Records where the displayed values came from. BeginEditing sets it, a successful query
		/// switches it to Controller, and deactivation resets it to None.
		/// </summary>
		private SyncDataSource _DataSource;

		// for discovery
		private DiscoveryManager _DiscoveryManager;
		/// <summary>
		/// Cleared at the start of every Query and read only after the wait handle is signalled.
		/// Null then means no controller answered at that IP.
		/// </summary>
		private ControllerInfo _DiscoveredController;				// Controller found by DiscoveryManager
		/// <summary>
		/// Query resets it. DiscoveryCompleted sets it, and Query sets it at once when the IP fails
		/// validation, so a waiter is never left blocked on an invalid address.
		/// </summary>
		private ManualResetEvent _DiscoveryWaitHandle;				// discovery by ip address is non-blocking, this wait handle is used on waiting discovery to complete

		// utilisation of SyncDataContext to simplify decision in what data to use, what to override
		private SyncDataContext<ControllerInfo> _SyncContext;

		/// <summary>
		/// Raised after a successful save with the cached (pre-save) and saved data. The
		/// constructor subscribes this view model to its own event.
		/// </summary>
		public event ControllerInfoUpdatedHandler ControllerInfoUpdated;


		/// <summary>
		/// Pulls the shared view models from the factory and hands both children the same progress
		/// status object, so their progress shows in one place. It hooks the discovery events once
		/// for the life of the instance.
		/// </summary>
		[ImportingConstructor]
		public ControllerSettingsViewModel(IControllerSettingsView view) : base(view) {

			// get from main's tree view
			var mainVm = ViewModelFactory.DefaultFactory.Get<MainViewModel>();
			_TreeViewItemVm	= mainVm.TreeView;

			// check child views binding
			_DeviceTypeSettingsVm = ViewModelFactory.DefaultFactory.Get<DeviceTypeSettingsViewModel>();
			_DeviceTypeSettingsVm.CurrentProgressStatus = _CurrentProgressStatus;
			_DeviceTypeSettingsVm.ProceedCopyAndSyncCommand = new DelegateCommand(ProceedCopyAndSyncDeviceTypes);


			// edit location binding
			_SettingsVm = ViewModelFactory.DefaultFactory.Get<SettingsViewModel>();
			_SettingsVm.CurrentProgressStatus = _CurrentProgressStatus;
			_SettingsVm.DeriveFrom(this);		// share same resources
			_SettingsVm.IsClockSyncable = true;
			_SettingsVm.EditLocationSettingsCommand = new DelegateCommand(EditLocationSettings);
			// The stop button reuses the settings view model's cancel command for the multiple
			// clock update.
			StopTaskCommand = _SettingsVm.CancelUpdateClockMultipleCommand;

			// set up for Discovery
			_DiscoveryWaitHandle = new ManualResetEvent(false);
			// Must exist before the sync context below, because EditedData is taken from its Data.
			_UserEditedControllerModel = new DataModel<ControllerInfo>( new ControllerInfo() );

			// setup for transfer
			_SyncContext = new SyncDataContext<ControllerInfo>() {
				EditedData = _UserEditedControllerModel.Data
			};

			_DiscoveryManager = new DiscoveryManager();
			// Stores the found controller; the completion event below releases whoever waits in
			// QueryController or DoQueryAndDisplay.
			_DiscoveryManager.ControllerDiscovered += new ControllerDiscoveredHandler(DiscoveryManager_ControllerDiscovered);
			_DiscoveryManager.DiscoveryCompleted += new DiscoveryCompleteHandler(DiscoveryManager_DiscoveryCompleted);

			// Every successful DoUpdate therefore also refreshes the tree view and the comms
			// service through OnControllerInfoUpdated.
			ControllerInfoUpdated += OnControllerInfoUpdated;
		}


		#region EntityViewModel<Controller> Members

		public override int HelpContextId { get { return 20576; } }

		// Editted Controller, currently user is editting
		public ICommand SaveCommand {
			get { return _SaveCommand; }
			// Same pattern as the other command properties: assigning the same instance raises no
			// change notification.
			set {
				if (_SaveCommand == value) return;
				_SaveCommand = value;
				RaisePropertyChanged(() => SaveCommand);
			}
		}

		public ICommand UpdateCommand {
			get { return _UpdateCommand; }
			set {
				if (_UpdateCommand == value) return;
				_UpdateCommand = value;
				RaisePropertyChanged(() => UpdateCommand);
			}
		}


		public ICommand CancelCommand {
			get { return _CancelCommand; }
			set {
				if (_CancelCommand == value) return;
				_CancelCommand = value;
				RaisePropertyChanged(() => CancelCommand);
			}
		}

		public ICommand ShowAdvSettingsCommand {
			get { return _ShowAdvSettingsCommand; }
			set {
				if (_ShowAdvSettingsCommand == value) return;
				_ShowAdvSettingsCommand = value;
				RaisePropertyChanged(() => ShowAdvSettingsCommand);
			}
		}

		public ICommand QueryControllerCommand {
			get { return _QueryControllerCommand; }
			set {
				if (_QueryControllerCommand == value) return;
				_QueryControllerCommand = value;
				RaisePropertyChanged(() => QueryControllerCommand);
			}
		}

		public ICommand QueryMacAddressCommand {
			get { return _QueryMacAddressCommand; }
			set {
				if (_QueryMacAddressCommand == value) return;
				_QueryMacAddressCommand = value;
				RaisePropertyChanged(() => QueryMacAddressCommand);
			}
		}

		public SyncDataSource DataSource {
			get { return _DataSource; }
			// Unlike the other setters, this one raises a change notification even when the value
			// is unchanged.
			set {
				_DataSource = value;
				RaisePropertyChanged(() => DataSource);
			}
		}

		public SyncDataContext<ControllerInfo> SyncContext {
			get { return _SyncContext; }
			set {
				if (_SyncContext == value) return;
				_SyncContext = value;
				RaisePropertyChanged(() => SyncContext);
			}
		}

		public IList<KeyValuePair<string, ControllerInfoTraceStatus>> TraceStatusOptions {
			get {
				// A new list is built on every read. Each label binds to the enum value stored in
				// the controller data.
				return new List<KeyValuePair<string, ControllerInfoTraceStatus>>() {
					new KeyValuePair<string, ControllerInfoTraceStatus>("ON", ControllerInfoTraceStatus.On),
					new KeyValuePair<string, ControllerInfoTraceStatus>("OFF", ControllerInfoTraceStatus.Off),
				};
			}
		}

		public IList<KeyValuePair<string, ControllerInfoBroadcastStatus>> BroadcastStatusOptions {
			get {
				return new List<KeyValuePair<string, ControllerInfoBroadcastStatus>>() {
					new KeyValuePair<string, ControllerInfoBroadcastStatus>("ON", ControllerInfoBroadcastStatus.On),
					new KeyValuePair<string, ControllerInfoBroadcastStatus>("OFF", ControllerInfoBroadcastStatus.Off),
					new KeyValuePair<string, ControllerInfoBroadcastStatus>("Repeat", ControllerInfoBroadcastStatus.Repeat),
				};
			}
		}

		public IList<KeyValuePair<string, bool>> PowerRestoreOptions {
			get {
				return new List<KeyValuePair<string, bool>>() {
					new KeyValuePair<string, bool>("Disabled", false),
					new KeyValuePair<string, bool>("Enabled", true),
				};
			}
		}

		public IList<KeyValuePair<string, Int16>> SelectorDefaultOptions {
			get {
				// The numbers are the stored values and pass through unchanged; only the labels
				// are shown to the user.
				return new List<KeyValuePair<string, Int16>>() {
					new KeyValuePair<string, Int16>("Default OFF", 0),
					new KeyValuePair<string, Int16>("Default ON", 2),
					new KeyValuePair<string, Int16>("Last Known", 6),
				};
			}
		}

		public IList<KeyValuePair<string, ECDDelayDefault>> ECDDelayOptions {
			get {
				// The first two labels carry their delay in milliseconds; Custom carries none.
				return new List<KeyValuePair<string, ECDDelayDefault>>() {
						new KeyValuePair<string, ECDDelayDefault>("SE-Lorsalix (35 ms)", ECDDelayDefault.Lorsalix),
					new KeyValuePair<string, ECDDelayDefault>("Third Party (50 ms)", ECDDelayDefault.ThirdParty),
					new KeyValuePair<string, ECDDelayDefault>("Custom", ECDDelayDefault.Custom),
				};
			}
		}

		public object DeviceTypeView {
			// Exposes the child's view so this dialog can host it in a tab.
			get { return _DeviceTypeSettingsVm.View; }
		}

		public object LocationSettingsView {
			get { return _SettingsVm.View; }
		}
		/// <summary>
		/// The database data is copied under suspended tracking, so it becomes the clean baseline.
		/// The controller data is then copied with tracking on, so any field the controller
		/// supplies differently marks the user model as dirty.
		/// </summary>
		public void BeginEditing(ControllerInfo newData, ControllerInfo existingData, SyncDataSource source) {
			DataSource = source;

			ControllerEditedModel = new DataModel<ControllerInfo>(newData);		// data editted by cloning existingData
			OriginalControllerEditedModel = new DataModel<ControllerInfo>(existingData);

			// create sync context, and into what is to display to user
			_SyncContext.ControllerData = newData;
			_SyncContext.DatabaseData = existingData;

			// start clean state from database data
			_UserEditedControllerModel.SuspendTracking();
			DataCopierService.DefaultService.Copy(_SyncContext.DatabaseData, _SyncContext.EditedData);
			_UserEditedControllerModel.ResumeTracking();

			// then display known controller data
			DataCopierService.DefaultService.Copy(_SyncContext.ControllerData, _SyncContext.EditedData);

			SelectedController = _UserEditedControllerModel.Data;

			// then display
			ViewId = (_OriginalControllerEditedModel != null) ? _OriginalControllerEditedModel.Data.IdentificationId : string.Empty;
		}

		public DataModel<ControllerInfo> ControllerEditedModel {
			get { return _ControllerEditedModel; }
			// Also raises HasMacAddress, because that property is computed from this model.
			protected set {
				if (_ControllerEditedModel == value) return;
				_ControllerEditedModel = value;
				RaisePropertyChanged(() => ControllerEditedModel);
				RaisePropertyChanged(() => HasMacAddress);
			}
		}

		public DataModel<ControllerInfo> OriginalControllerEditedModel {
			get { return _OriginalControllerEditedModel; }
			protected set {
				if (_OriginalControllerEditedModel == value) return;
				_OriginalControllerEditedModel = value;
				RaisePropertyChanged(() => OriginalControllerEditedModel);
			}
		}

		public bool HasMacAddress {
			// False when no model is set or when the MAC address is null or empty.
			get { return (_ControllerEditedModel != null) ?  !string.IsNullOrEmpty(_ControllerEditedModel.Data.MACAddress) : false; }
		}

		protected override void WireCommands() {
			SaveCommand = new DelegateCommand(Save);
			UpdateCommand = new DelegateCommand(Update);
			CancelCommand = new DelegateCommand(Hide);
			ShowAdvSettingsCommand = new DelegateCommand(ShowAdvSettings);
			// Both query commands are enabled only for a controller not created offline;
			// UpdateCommandState refreshes this when the selection changes.
			QueryControllerCommand = new DelegateCommand(QueryAndDisplay, IsNotCreatedOffline);
			QueryMacAddressCommand = new DelegateCommand(QueryMacAddressAndDisplay, IsNotCreatedOffline);
		}

		public void Save() {
			// Runs on a background task. The dialog closes only when DoUpdate returns true; a
			// failed or declined update keeps it open.
			Task.Factory.StartNew(() => {
				if (DoUpdate()) {
					DoHide();
				}
			});
		}

		public void Update() {

			// NetworkMode can be set from Offline to Unicast, MulticastIncremental, MulticastBlast
			// If it is offline, no position for user to modify MACAddress. Therefore to force sync, it can not be offline.

			// Step:
			//		1) DoUpdate()
			//			- user edited values will transfer to ControllerEditedModel.Data and saved.
			// Runs off the UI thread because DoUpdate can block on discovery and on the device sync.
			Task.Factory.StartNew(() => {
				DoUpdate();
			});
		}
		/// <summary>
		/// Strips formatting from the four address fields in place. This happens before the copy to
		/// the original, so DetectDuplicates and the database see the unformatted form.
		/// </summary>
		private void FixIPAddress() {
			if (_UserEditedControllerModel != null) {
				_UserEditedControllerModel.Data.IPAddress = IPAddressHelper.GetNonFormattedIPAddress(_UserEditedControllerModel.Data.IPAddress);
				_UserEditedControllerModel.Data.SubnetMask = IPAddressHelper.GetNonFormattedIPAddress(_UserEditedControllerModel.Data.SubnetMask);
				_UserEditedControllerModel.Data.Gateway = IPAddressHelper.GetNonFormattedIPAddress(_UserEditedControllerModel.Data.Gateway);
				_UserEditedControllerModel.Data.DataCollection  = IPAddressHelper.GetNonFormattedIPAddress(_UserEditedControllerModel.Data.DataCollection);
			}
		}

		// transfer edited data to original
		private void TransferEditedData() {

			// Does nothing before BeginEditing has set the original model.
			if (OriginalControllerEditedModel != null) {

				// location changed? update the database first
				if (_SettingsVm != null && _SettingsVm.IsLocationChanged) {
					// The location is stored before the controller copy, so the database holds it
					// even if the steps after this fail.
					_SettingsVm.StoreLocation();
				}
				// Copies the user's edits into the original model's data; from here on, that
				// object is what gets checked, synced and saved.
				DataCopierService.DefaultService.Copy(_SyncContext.EditedData, OriginalControllerEditedModel.Data);
			}
		}
		/// <summary>
		/// Returns true when nothing changed or when the save succeeded. Returns false when there
		/// is no model, when the user declines, when a duplicate is found, when sync or save fails,
		/// or when an exception is thrown.
		/// </summary>
		private bool DoUpdate() {

			if (_UserEditedControllerModel == null || _OriginalControllerEditedModel == null) return false;

			bool synced = false;
			var isDirty = _UserEditedControllerModel != null && _OriginalControllerEditedModel != null && _UserEditedControllerModel.IsDirty;
			// Captured before TransferEditedData, which may store the location and so affect this
			// flag.
			var locationChanged = _SettingsVm.IsLocationChanged;

			FixIPAddress();

			TransferEditedData();

			try {
				// Worked cases: online with a MAC address gives canSync true, so the controller is
				// synced and saved only if the sync succeeded. Offline without a MAC address gives
				// canSync false and hasMacAddress false, so it is saved without a sync. Online
				// without a MAC address asks to query the controller first.
				if (isDirty || locationChanged || _DeviceTypeSettingsVm.IsDeviceTypeChanged) {

					// an edit may introduce a duplicated controller, but its not deterministic when only supply MACAddress
					if (!DetectDuplicates(OriginalControllerEditedModel.Data, OriginalControllerEditedModel.CachedData)) return false;

					// Read as a nullable value: a missing setting counts as false, and SyncDetails
					// below then receives true.
					var useUDPUnicast = ConfigurationManagerService.DefaultService.GetValueFromConfiguration<bool>("UseUDPUnicast");

					var hasMacAddress = !string.IsNullOrEmpty(_UserEditedControllerModel.Data.MACAddress);
					var notOffline = !_UserEditedControllerModel.Data.IsOffline;
					var canSync = hasMacAddress && notOffline;

					if (notOffline && !hasMacAddress) {
						var msgForQuery = string.Format("The MACAddress of this controller is missing. To proceed with controller sync, we need the MACAddress information. {0}{0}Query MACAddress from IP '{1}'?",
							Environment.NewLine, _UserEditedControllerModel.Data.IPAddress);

						var proceedQuery = MessageServiceHelper.DefaultService.ShowYesNoQuestion(msgForQuery);
						if (proceedQuery) {

							// Blocks this background thread until discovery completes or the IP
							// fails validation. Null means nothing answered, and the update stops.
							var controllerFromMacAddress = QueryController();
							if (controllerFromMacAddress == null) return false;

							// are the Controller Ids match?
							// note that, it may still be the same controller but with a new Id
							if (_SyncContext.EditedData.ControllerId != controllerFromMacAddress.ControllerId) {

								msgForQuery = string.Format("Controller with IPAddress '{0}' is found. However it has a different Id: '{1}'.{2}{2}Proceed sync with Id '{3}'?",
									controllerFromMacAddress.IPAddress, controllerFromMacAddress.ControllerId, Environment.NewLine, _UserEditedControllerModel.Data.ControllerId);
								proceedQuery = MessageServiceHelper.DefaultService.ShowYesNoQuestion(msgForQuery);
								if (!proceedQuery) return false;
							}

							// Puts the found Model, Version and MAC address into EditedData. The
							// three lines after it repeat the copy into the original data, because
							// TransferEditedData has already run.
							UseBaseControllerInfo(controllerFromMacAddress);

							// AFTER transfer the controller found with the same IP
							OriginalControllerEditedModel.Data.Model = _UserEditedControllerModel.Data.Model;
							OriginalControllerEditedModel.Data.Version = _UserEditedControllerModel.Data.Version;
							OriginalControllerEditedModel.Data.MACAddress = _UserEditedControllerModel.Data.MACAddress;

							// Update this
							hasMacAddress = true;
							canSync = true;
						} else {
							// Proceed to update without MAC address and synced?
							// Once MAC address is found, it can only be synced
							// If an online Controller with no MAC address can not be updated inside this dialog, then user
							// may delete the Controller in Device Management Dialog				
							return false;
						}
					}

					if (canSync) {
						CurrentProgressStatus.StartProgressingAuto("Syncing controller details..");
						ControllerManager manager = new ControllerManager() {
							EditedController = _OriginalControllerEditedModel.Data
						};
						// The IP addresses are validated before any traffic goes to the device.
						manager.ValidateIpAddresses();

						if (_DeviceTypeSettingsVm.IsDeviceTypeChanged) {
							DCBMPrime gateway = DaliCommServiceHelper.DefaultService.Gateway;
							// Without a gateway, the device type download is skipped and the
							// update continues.
							if (gateway != null) {
								var pointDevices = _DeviceTypeSettingsVm.PointDevices.Objects;

								CurrentProgressStatus.Status = "Syncing device type information..";
								gateway.DCBN_DownloadFittingDescription(_OriginalControllerEditedModel.Data.ControllerId, pointDevices);
							}
						}
						// SyncDetails runs only when the user's fields changed. A location-only or
						// device-type-only change counts as synced.
						synced = isDirty ? manager.SyncDetails(!(useUDPUnicast ?? false)) : true;

						CurrentProgressStatus.Complete(ActionStatus.Successful);
					}

					// Save when there is no MAC address to sync with, or when a possible sync
					// succeeded.
					var performSave = !hasMacAddress || (canSync ? synced : false);
					if (performSave && _OriginalControllerEditedModel.Save()) {
						_DeviceTypeSettingsVm.StoreChanges();

						// Warns only while connected, since only then could the missing sync
						// matter.
						if (!canSync && IsConnectedToController()) {
							MessageServiceHelper.DefaultService.ShowWarning(
								string.Format("Changes have been saved to database. {0}{0}However Controller Sync could not be performed due to missing MACAddress.", Environment.NewLine));
						}

						// Clears the change flags after the save, so TryCancel in DoHide does not
						// ask about discarding.
						MarkAsClean();

						// Says "synced" or "updated" depending on whether a sync ran.
						var msg = string.Format("Controller '{0}' successfully {1}.", ControllerEditedModel.Data.ControllerId, synced ? "synced" : "updated");
						CurrentProgressStatus.Complete(msg, ActionStatus.Successful);

						// Update Main view
						if (ControllerInfoUpdated != null) ControllerInfoUpdated(OriginalControllerEditedModel.CachedData, OriginalControllerEditedModel.Data);

					} else {
						// Reached when the sync failed, the save failed, or a controller with a
						// MAC address could not sync.
						string msg = string.Format("Controller '{0}' failed to be updated.", OriginalControllerEditedModel.Data.ControllerId);
						CurrentProgressStatus.Complete(msg, ActionStatus.Failed);
						MessageServiceHelper.DefaultService.ShowError(msg);
						return false;
					}
				}
				return true;
			} catch (DaliException dex) {
				CurrentProgressStatus.Complete(ActionStatus.Successful);
				MessageServiceHelper.DefaultService.ShowError(dex);
			} catch (Exception ex) {
				// Non-Dali exceptions are logged with detail; the user sees only a generic
				// message. Either catch leads to a false result.
				DaliLogger.Error("Error updating controller.", ex);
				CurrentProgressStatus.Complete(ActionStatus.Successful);
				MessageServiceHelper.DefaultService.ShowError("Fail to update controller.");
			}
			return false;
		}


		/// <summary>
		/// Checks only the fields that changed. Example: if the Id changes from 5 to 7 and
		/// controller 7 exists, the save is refused. The IP lookup is limited to the edited
		/// controller's site.
		/// </summary>
		protected bool DetectDuplicates(ControllerInfo edited, ControllerInfo original) {
			var controllerIdChanged = edited.ControllerId != original.ControllerId;
			var ipAddressChanged = edited.IPAddress != original.IPAddress;

			// For a dialog that is launched for inserting new Controller, the ObjectState of edited and original will be Possibly the same.
			// Therefore current controller will be used instead as a basis to compare against existing controllers.

			if (controllerIdChanged) {
				var controllerById = ControllerInfo.FindById(edited.ControllerId);
				if (controllerById != null) {
					CurrentProgressStatus.Complete(ActionStatus.Successful);
					MessageServiceHelper.DefaultService.ShowError("Unable to save changes. Controller with the same Id is detected in the database.");
					return false;
				}
			}

			if (ipAddressChanged) {
				var controllerByIp = ControllerInfo.FindByIPAddress(edited.SiteId, edited.IPAddress);
				if (controllerByIp != null) {
					CurrentProgressStatus.Complete(ActionStatus.Successful);
					MessageServiceHelper.DefaultService.ShowError(string.Format("Unable to save changes. Controller '{0}' has the same IP Address.", controllerByIp.ControllerId));
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Show a warning if the cancelling data is not saved.  Return true if the user wants to discard the data.
		/// </summary>
		/// <returns></returns>
		protected bool TryCancel() {

			var isUserEditedDirty = _UserEditedControllerModel != null && _UserEditedControllerModel.IsDirty;
			// Any of the three change trackers counts as unsaved data.
			var isDirty = isUserEditedDirty || (_SettingsVm != null && _SettingsVm.IsLocationChanged) || (_DeviceTypeSettingsVm !=null && _DeviceTypeSettingsVm.IsDeviceTypeChanged);

			if (isDirty) {
				// Answering no keeps the view open and the edits intact.
				bool discard = MessageServiceHelper.DefaultService.ShowYesNoQuestion(ViewCore, string.Format(DiscardDataDefaultFormat, "Controller settings"));
				if (!discard) {
					return false;
				}

				// clean flag
				MarkAsClean();
			}

			return true;
		}

		/// <summary>
		/// Resets the three change trackers that TryCancel and DoUpdate read. Unlike TryCancel, it
		/// expects both child view models to be set.
		/// </summary>
		protected void MarkAsClean() {

			_UserEditedControllerModel.CancelEdit();
			_SettingsVm.Reset();
			_DeviceTypeSettingsVm.CancelChanges();
		}

		public void Hide() {
			DoHide();
		}

		/// <summary>
		/// Goes back to the previous view if there is one; otherwise it moves the main tree
		/// selection up one level.
		/// </summary>
		private void DoHide() {
			if (TryCancel()) {
				if (!ActivatePrevious(false)) {
					var vm = ViewModelFactory.DefaultFactory.MainViewModelInstance;
					if (vm != null) vm.TreeView.SelectUpOneLevel();
				}
			}
		}

		protected void ProceedCopyAndSyncDeviceTypes() {
			// Declining marks the progress as stopped by the user, and nothing is copied.
			var proceed = MessageServiceHelper.DefaultService.ShowYesNoQuestion("Copying device types will overwrite the existing device types on the destination controller. Proceed copy?");
			if (!proceed) {
				CurrentProgressStatus.Complete(string.Empty, ActionStatus.ByUser);
				return;
			}

			if (_DeviceTypeSettingsVm != null) {

				// correct UI first
				_DeviceTypeSettingsVm.HideSelectionPrompt();

				CurrentProgressStatus.StartProgressingAuto("Copying device types..");
				// The copy runs on a background task. An exception stops the loop, and copies
				// already made to earlier destinations remain.
				Task.Factory.StartNew(() => {

					try {
						foreach (var entity in _DeviceTypeSettingsVm.ControllerSelection) {
							// ShouldSaveToDatabase marks a destination the user selected.
							if (entity.ShouldSaveToDatabase) {	// selected
								DoCopyAndSync(entity.Object.SiteId, entity.Object.ControllerId);

								// no clock synced at the moment
							}
						}

						UseDefaultController();
						CurrentProgressStatus.Complete("Device types successfully copied.", ActionStatus.Successful);
					} catch (Exception ex) {
						DaliLogger.Error("Error Copying PointDevice", ex);
						CurrentProgressStatus.Complete("Failed to copy Device Types.", ActionStatus.Failed);
					}
								   
				});
			}
		}

		protected void DoCopyAndSync(int destinationSiteId, int destinationControllerId) {
			// The format pads the Id to three digits; for example, Id 7 shows as CTRL:007.
			CurrentProgressStatus.Status = string.Format("Copying device types to 'CTRL:{0:000}'..", destinationControllerId);
			// Copies from the currently selected controller to the destination.
			PointDevice.Copy(_SelectedController.SiteId, _SelectedController.ControllerId, destinationSiteId, destinationControllerId);
		}


		public void ShowAdvSettings() {

			// View
			var settingsVm = ViewModelFactory.DefaultFactory.Get<SettingsViewModel>();
			if (settingsVm != null) {

				// sync selected controller
				settingsVm.SelectedController = SelectedController;
				Activate(settingsVm, true);
			}
		}

		/// <summary>
		/// Runs on a background task. The comm connection for the original Id is always closed. A
		/// change of Id, site, address or building level rebuilds the tree node; an IP-only change
		/// renames it. Example: same Id, new IP, so layoutChanged is false, the node is renamed and
		/// the comms service is updated.
		/// </summary>
		private void OnControllerInfoUpdated(ControllerInfo originalController, ControllerInfo controller) {

			Task.Factory.StartNew(() => { 

				// information for comms service
				bool controllerChanged = originalController.ControllerId != controller.ControllerId;
				bool ipAddressChanged = originalController.IPAddress != controller.IPAddress;

				bool layoutChanged = controllerChanged ||
									 originalController.SiteId != controller.SiteId ||
									 originalController.Address != controller.Address || 
									 originalController.BuildingLevel != controller.BuildingLevel;

				// clear controller in comm service
				DaliCommServiceHelper.DefaultService.Close(originalController.ControllerId, false);

				// With no tree view, the tree and comms updates are all skipped, though the
				// connection above is already closed.
				if (_TreeViewItemVm != null) {
					if (layoutChanged) {
						UpdateTreeViewLayout(originalController, controller);
					} else if (ipAddressChanged) {
						UpdateTreeViewIPAddress(controller);
					}

					// comms
					if (ipAddressChanged || controllerChanged) {
						UpdateCommsService(originalController, controller);
					}
				}
			});
		}

		/// <summary>
		/// Removes and re-adds the node so it appears under its new site, level and address. A
		/// missing building level counts as 0 in the node key.
		/// </summary>
		protected void UpdateTreeViewLayout(ControllerInfo originalController, ControllerInfo controller) {
			// tree view
			_TreeViewItemVm.RemoveController(originalController);
			_TreeViewItemVm.AddController(controller);

			string key = AddressTreeViewItem.GenerateKey(controller.SiteId,
				controller.BuildingLevel.HasValue ? controller.BuildingLevel.Value : 0,
				controller.AddressDescription);

			var node = _TreeViewItemVm.GetNodeById(key) as AddressTreeViewItem;
			if (node != null) node.Select();
		}

		protected void UpdateTreeViewIPAddress(ControllerInfo controller) {
			_TreeViewItemVm.UpdateItemName(controller);
		}

		protected void UpdateCommsService(ControllerInfo originalController, ControllerInfo controller) {
			// Repeats the caller's check, so it can be called directly without that check.
			if (originalController.ControllerId != controller.ControllerId || originalController.IPAddress != controller.IPAddress) {
				DaliCommServiceHelper.DefaultService.UpdateControllerInfo(originalController.ControllerId, controller.ControllerId, controller.IPAddress);
			}
		}
		#endregion

		#region IActivationAware Members

		public override void PreActivate() {

			// The default tab is selected before the base activation runs.
			ViewCore.ActivateDefaultTab();
			base.PreActivate();
		}

		public override bool PreDeactivate() {
			DataSource = SyncDataSource.None;
			// Returns the result of TryCancel, so answering no to the discard question keeps the
			// view active.
			return TryCancel();
		}

		#endregion

		#region Actions

		/// <summary>
		/// Inform all child view model about selected controller, so that they can retrieve additional information that they need.
		/// </summary>
		/// <param name="newController"></param>
		protected override void AfterSelectedControllerChanged(ControllerInfo newController) {

			// Passes the selection to both children so they can load their own data, then
			// refreshes whether the query commands can run.
			if (_SettingsVm != null) {
				_SettingsVm.SelectedController = SelectedController;
			}
			if (_DeviceTypeSettingsVm != null) {
				_DeviceTypeSettingsVm.SelectedController = SelectedController;
			}
			UpdateCommandState();
		}

		#endregion

		#region Actions

		/// <summary>
		/// Helper for quering and getting controller information
		/// 
		/// Only called where it is required to wait for the resulted Controller, otherwise launch a thread to perform this query and set
		/// the data directly.  <see cref="QueryAndDisplay"/>
		/// </summary>
		/// <returns></returns>
		private ControllerInfo QueryController() {

			// Blocks the calling thread until the wait handle is set; callers run it from
			// background tasks.
			Query();
			_DiscoveryWaitHandle.WaitOne();
			return _DiscoveredController;
		}

		/// <summary>
		/// Use data from given ControllerInfo to populate edited data (namely MACAddress, Model).
		/// </summary>
		/// <param name="controlerToUse"></param>
		private void UseBaseControllerInfo(ControllerInfo controlerToUse) {
			// Does nothing without a sync context or a controller; only these three fields are
			// taken.
			if (_SyncContext != null && controlerToUse != null) {
				_SyncContext.EditedData.Model = controlerToUse.Model;
				_SyncContext.EditedData.Version = controlerToUse.Version;
				_SyncContext.EditedData.MACAddress = controlerToUse.MACAddress;
			}
		}

		/// <summary>
		/// A found controller overwrites both ControllerData and EditedData, so it replaces the
		/// user's unsaved values. DoQueryMacAddressAndDisplay takes only three fields.
		/// </summary>
		private void DoQueryAndDisplay() {
			try {
				Query();
				_DiscoveryWaitHandle.WaitOne();

				if (_DiscoveredController != null) {
					DataSource = SyncDataSource.Controller;

					DataCopierService.DefaultService.Copy(_DiscoveredController, _SyncContext.ControllerData);
					DataCopierService.DefaultService.Copy(_DiscoveredController, _SyncContext.EditedData);
				}
				else {
					var msg = string.Format("Fail to find controller with IPAddress '{0}'.",
						(_UserEditedControllerModel != null) ? _UserEditedControllerModel.Data.IPAddress : string.Empty);
					MessageServiceHelper.DefaultService.ShowWarning(msg);
				}
			}
			catch (Exception ex) {
				DaliLogger.Error(string.Format("Fail to query controller: {0}", (_UserEditedControllerModel != null) ? _UserEditedControllerModel.Data.IPAddress : string.Empty), ex);
				MessageServiceHelper.DefaultService.ShowError("Fail to query controller. Please try again.");
			}
		}

		private void QueryAndDisplay() {
			Task.Factory.StartNew(() => {
				DoQueryAndDisplay();
			});
		}

		private void DoQueryMacAddressAndDisplay() {

			try {
				// Takes only Model, Version and MAC address from the found controller and leaves
				// the user's other values.
				var controllerFromMacAddress = QueryController();
				if (controllerFromMacAddress == null) {
					var msg = string.Format("Fail to find controller with IPAddress '{0}'.",
						(_UserEditedControllerModel != null) ? _UserEditedControllerModel.Data.IPAddress : string.Empty);
					MessageServiceHelper.DefaultService.ShowWarning(msg);
					return;
				}

				#region [2.0.8.145] - 0000427: Query MAC Address should not populate other values, since they are default anyway.
				// have an option so that existing information is not deleted from the setting window.
				if (_SyncContext.EditedData.ControllerId != controllerFromMacAddress.ControllerId) {

					var msgForQuery = string.Format("Controller with IPAddress '{0}' is found. However it has a different controller Id: '{1}'.{2}{2}Proceed to use MAC address '{3}'?",
						controllerFromMacAddress.IPAddress, controllerFromMacAddress.ControllerId, Environment.NewLine, controllerFromMacAddress.MACAddress);
					var proceedQuery = MessageServiceHelper.DefaultService.ShowYesNoQuestion(msgForQuery);
					if (!proceedQuery) return;
				}
				#endregion

				// The handle is already set by the query above unless another query reset it, so
				// this normally returns at once.
				_DiscoveryWaitHandle.WaitOne();
				UseBaseControllerInfo(controllerFromMacAddress);
				// Mirrors the new MAC address into the model built from the incoming data, which
				// HasMacAddress reads.
				_ControllerEditedModel.Data.MACAddress = _UserEditedControllerModel.Data.MACAddress;
			} catch (Exception ex) {
				DaliLogger.Error(string.Format("Fail to query controller: {0}", (_UserEditedControllerModel != null) ? _UserEditedControllerModel.Data.IPAddress : string.Empty), ex);
				MessageServiceHelper.DefaultService.ShowError("Fail to query controller. Please try again.");
			}
		}
		private void QueryMacAddressAndDisplay() {
			Task.Factory.StartNew(() => {
				DoQueryMacAddressAndDisplay();
			});
		}
		/// <summary>
		/// Initiate a query, which returns result in the form of event
		/// </summary>
		private void Query() {

			// Reset before the result is cleared, so a waiter cannot see a signal left over from
			// an earlier query.
			_DiscoveryWaitHandle.Reset();

			bool canQuery = true;
			_DiscoveredController = null;

			// data validation first
			// even though for a new controller, IP Address will be non empty,
			// however within this case, it is likely that no validation is performed since its not queried for controller 
			if (string.IsNullOrEmpty(_UserEditedControllerModel.Data.IPAddress)) {
				// Both checks run. An empty IP also fails TryParse, so the user sees two errors.
				canQuery = false;
				MessageServiceHelper.DefaultService.ShowError("IPAddress can not be empty.");
			}

			IPAddress address;
			if (!IPAddress.TryParse(_UserEditedControllerModel.Data.IPAddress, out address)) {
				canQuery = false;
				MessageServiceHelper.DefaultService.ShowError("IPAddress is not valid.");
			}

			if (canQuery) {
				var ipAddress = IPAddressHelper.GetNonFormattedIPAddress(_UserEditedControllerModel.Data.IPAddress);

				CurrentProgressStatus.StartProgressingAuto(string.Format("Querying data from '{0}'..", ipAddress));
				// Returns without waiting; the result arrives through the two discovery events.
				_DiscoveryManager.FindByTargetAddress(ipAddress, false);
			} else {
				_DiscoveryWaitHandle.Set();		// enable other thread that are waiting on it to continue
			}
		}

		/// <summary>
		/// call back from discovery manager
		/// </summary>
		/// <param name="controller"></param>
		private void DiscoveryManager_ControllerDiscovered(ControllerInfo controller) {
			// If several controllers are reported, the last one reported is kept.
			_DiscoveredController = controller;
		}

		/// <summary>
		/// callback from discovery manager
		/// </summary>
		/// <param name="success"></param>
		/// <param name="errorMessage"></param>
		private void DiscoveryManager_DiscoveryCompleted(bool success, string errorMessage) {
			// Success with no controller is only a warning; a failed discovery also shows an error
			// dialog.
			if (success) {
				if (_DiscoveredController != null) {
					_CurrentProgressStatus.Complete("Query controller completed.", ActionStatus.Successful);
				} else {
					var ipAddress = (_UserEditedControllerModel != null) ? _UserEditedControllerModel.Data.IPAddress : string.Empty;
					_CurrentProgressStatus.Complete(string.Format("Fail to find controller with IPAddress '{0}'.", ipAddress), ActionStatus.Warning);
				}
			} else {
				var msg = string.Format("Query controller failed. {0}", errorMessage);
				_CurrentProgressStatus.Complete(msg, ActionStatus.Failed);
				MessageServiceHelper.DefaultService.ShowError(msg);
			}

			// release wait handle if has been waiting
			_DiscoveryWaitHandle.Set();
		}

		private void UpdateCommandState() {
			// Makes the view re-evaluate IsNotCreatedOffline for both query commands.
			CommandHelper.RaiseCanExecuteChanged(_QueryControllerCommand);
			CommandHelper.RaiseCanExecuteChanged(_QueryMacAddressCommand);
		}

		private bool IsNotCreatedOffline() {
			// Also false before BeginEditing, when there is no original model.
			return OriginalControllerEditedModel != null && !OriginalControllerEditedModel.Data.IsOffline;
		}
		#endregion

		#region Clock Synchronization of Multiple Controllers

		protected void EditLocationSettings() {
			// Opens the site location settings for the selected controller's site; with no
			// selection, it does nothing.
			if (_SelectedController != null) {
				var locationViewModel = ViewModelFactory.DefaultFactory.Get<SiteLocationSettingsViewModel>();
				if (locationViewModel != null) {
					locationViewModel.SiteId = _SelectedController.SiteId;
					locationViewModel.Activate();
				}
			}
		}
		#endregion
	}
}
