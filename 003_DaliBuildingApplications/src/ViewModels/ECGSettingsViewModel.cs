/*
 * Edits one ECG point's settings and its ballast configuration, and moves them between the
 * database and a controller. Setting ECGModel drives the flow: it narrows the device options,
 * loads stored ballast settings into BallastInfo (whose setter binds the four fixed-level editors
 * and sixteen scene editors), and refreshes the extended-query child. Apply writes to the
 * controller through the gateway and an ECGManager when connected and not offline, then saves both
 * models. Query and restore read ballast data back and replace BallastInfo. Line commands share
 * the IsConnectedAndNotOffline gate and are re-evaluated in UpdateCommsCommands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using System.Linq.Expressions;
using System.Waf.Applications;
using System.Waf.Foundation;
using System.Threading.Tasks;
using Lorsalix.App.Common;
using Lorsalix.App.UI.WPF.Helper;
using Lorsalix.App.DALI.Common.ExtendedQuery;
using Dali.Common;
using Dali.Data;
using Dali.LineControllerPrime;
using Dali.Logic;
using RenleLio;
using DrameDex;

using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels {
    [Export]
    public class ECGSettingsViewModel : CommsActivatableViewModel<IECGSettingsView> {
        [ImportingConstructor]
        public ECGSettingsViewModel(IECGSettingsView view) : base(view) {
			// Fills the fade option lists before any binding can read them.
			PrepareOptions();
			
			// The four fixed-level editors turn AvailabilityApplicable off; the scene editors
			// below only set IsEnabled.
			_ArcMaxLevelEditor = ViewModelFactory.DefaultFactory.Get<ArcPowerEditorViewModel>();
			_ArcMaxLevelEditor.AvailabilityApplicable = false;
			_ArcMaxLevelEditor.IsEnabled = true;
			_ArcMinLevelEditor = ViewModelFactory.DefaultFactory.Get<ArcPowerEditorViewModel>();
			_ArcMinLevelEditor.AvailabilityApplicable = false;
			_ArcMinLevelEditor.IsEnabled = true;
			_ArcSystemFailureEditor = ViewModelFactory.DefaultFactory.Get<ArcPowerEditorViewModel>();
			_ArcSystemFailureEditor.AvailabilityApplicable = false;
			_ArcSystemFailureEditor.IsEnabled = true;
			_ArcPowerOnEditor = ViewModelFactory.DefaultFactory.Get<ArcPowerEditorViewModel>();
			_ArcPowerOnEditor.AvailabilityApplicable = false;
			_ArcPowerOnEditor.IsEnabled = true;
			
			_AdvancedControlViewModel = ViewModelFactory.DefaultFactory.Get<ECGAdvancedControlViewModel>();
			// Both advanced-control commands route back into this class, which sends over the
			// shared gateway socket.
			_AdvancedControlViewModel.SendIndirectCommandCommand = new DelegateCommand(SendIndirectCommand);
			_AdvancedControlViewModel.SetArcLevelCommand = new DelegateCommand(SetArcLevel);
			_AdvancedControlViewModel.IsBurnInEnabled = false;
			
			_ExtendedQuerySettingsViewModel = ViewModelFactory.DefaultFactory.Get<ECGExtendedQuerySettingsViewModel>();
			// The child shares this view model's progress status, and its send commands use the
			// same connectivity gate as the commands here.
			_ExtendedQuerySettingsViewModel.CurrentProgressStatus = _CurrentProgressStatus;
			_ExtendedQuerySettingsViewModel.SendCommandCommand = new DelegateCommand(_ExtendedQuerySettingsViewModel.SendExtendedCommand, IsConnectedAndNotOffline);
			_ExtendedQuerySettingsViewModel.SendQueryCommand = new DelegateCommand(_ExtendedQuerySettingsViewModel.SendExtendedQuery, IsConnectedAndNotOffline);
			_ExtendedQuerySettingsViewModel.DeriveFrom(this);
			
			_SceneEditors = new List<ArcPowerEditorViewModel>();
			// Exactly 16 scene editors are created. The BallastInfo setter and
			// ResetArcLevelEditors index 0 to 15 and depend on this count.
			for (int i = 0; i < 16; i++) {
				var editor = ViewModelFactory.DefaultFactory.Get<ArcPowerEditorViewModel>();
				editor.IsEnabled = true;
				_SceneEditors.Add(editor);
			}
		}
		
		// Instance properties
		ECGManager _ECGManager;
		/// <summary>
		/// Loaded per controller by ReloadDeviceInfoList and filtered per point by
		/// FilterDeviceInfoList.
		/// </summary>
		protected IList<PointDevice> _DeviceInfoList;
		
		DataModel<Point> _ECGModel;
		public DataModel<Point> ECGModel {
			get { return _ECGModel; }
			set {
				if (_ECGModel != value) {
					// Runs with the incoming value before the field is assigned, so
					// DeviceInfoOptions is already narrowed when the change notification fires.
					FilterDeviceInfoList(value);

					_ECGModel = value;
					RaisePropertyChanged(() => ECGModel);

					if (ECGModel != null) {
						// Replaces BallastInfo, which rebinds every level and scene editor to the
						// point's stored or default settings.
						ExtractBallastSettings();
						
						ViewId = _ECGModel.Data.IdentificationId;
						ViewTitle = String.Format("{0}: {1}", _ECGModel.Data.IdentificationId, _ECGModel.Data.Description);
						
						if (_ECGManager != null) {
							// Keeps an existing manager's query helper on the new point's line
							// type. Without a manager, InitialiseManager uses the line type later.
							_ECGManager.QueryHelper.UpdateLine(_ECGModel.Data.LineType);
						}
						
						UpdateExtendedQuerySettings();
					}

					// Also runs when the model is cleared, so the gated commands disable.
					UpdateCommsCommands();
				}
			}
		}
		
		DataModel<BMBallast> _BallastInfo;
		public DataModel<BMBallast> BallastInfo {
			get { return _BallastInfo; }
			set {
				if (_BallastInfo != value) {
					_BallastInfo = value;
					RaisePropertyChanged(() => BallastInfo);
					
					// Each editor gets the matching level from the ballast data. Data.Scenes must
					// hold at least 16 entries.
					if (_BallastInfo != null) {
						_ArcMaxLevelEditor.Scene = _BallastInfo.Data.Maximum;
						_ArcMinLevelEditor.Scene = _BallastInfo.Data.Minimum;
						_ArcSystemFailureEditor.Scene = _BallastInfo.Data.SystemFail;
						_ArcPowerOnEditor.Scene = _BallastInfo.Data.PowerOnLevel;
						
						for (int i = 0; i < 16; ++i) {
							_SceneEditors[i].Scene = _BallastInfo.Data.Scenes[i];
						}
					} else {
						// A null ballast clears all twenty editors rather than leaving stale
						// levels shown.
						ResetArcLevelEditors();
					}
				}
			}
		}
		
		ArcPowerEditorViewModel _ArcMaxLevelEditor;
		public ArcPowerEditorViewModel ArcMaxLevelEditor {
			get { return _ArcMaxLevelEditor; }
			set {
				// The replacement happens only while an editor is already held, which the
				// constructor guarantees.
				if (_ArcMaxLevelEditor != null) {
					_ArcMaxLevelEditor = value;
					RaisePropertyChanged(() => ArcMaxLevelEditor);
				}
			}
		}
		
		ArcPowerEditorViewModel _ArcMinLevelEditor;
		public ArcPowerEditorViewModel ArcMinLevelEditor {
			get { return _ArcMinLevelEditor; }
			set {
				if (_ArcMinLevelEditor != null) {
					_ArcMinLevelEditor = value;
					RaisePropertyChanged(() => ArcMinLevelEditor);
				}
			}
		}
		
		ArcPowerEditorViewModel _ArcSystemFailureEditor;
		public ArcPowerEditorViewModel ArcSystemFailureEditor {
			get { return _ArcSystemFailureEditor; }
			set {
				if (_ArcSystemFailureEditor != null) {
					_ArcSystemFailureEditor = value;
					RaisePropertyChanged(() => ArcSystemFailureEditor);
				}
			}
		}
		
		ArcPowerEditorViewModel _ArcPowerOnEditor;
		public ArcPowerEditorViewModel ArcPowerOnEditor {
			get { return _ArcPowerOnEditor; }
			set {
				if (_ArcPowerOnEditor != null) {
					_ArcPowerOnEditor = value;
					RaisePropertyChanged(() => ArcPowerOnEditor);
				}
			}
		}
		
		IList<ArcPowerEditorViewModel> _SceneEditors;
		public IList<ArcPowerEditorViewModel> SceneEditors {
			get { return _SceneEditors; }
			set {
				if (_SceneEditors != null) {
					_SceneEditors = value;
					RaisePropertyChanged(() => SceneEditors);
				}
			}
		}

		/// <summary>
		/// Pairs each device description with its DeviceId, limited to devices of the current
		/// point's DeviceType.
		/// </summary>
		protected IList<KeyValuePair<string, int>> _DeviceInfoOptions;
		public IList<KeyValuePair<string, int>> DeviceInfoOptions {
			get { return _DeviceInfoOptions; }
			set {
				if (_DeviceInfoOptions != value) {
					_DeviceInfoOptions = value;
					RaisePropertyChanged(() => DeviceInfoOptions);
				}
			}
		}

		/// <summary>
		/// Holds codes 1 to 15; see PrepareOptions.
		/// </summary>
		protected IList<KeyValuePair<string, byte>> _FadeRateOptions;
		public IList<KeyValuePair<string, byte>> FadeRateOptions {
			get { return _FadeRateOptions; }
			set {
				if (_FadeRateOptions != value) {
					_FadeRateOptions = value;
					RaisePropertyChanged(() => FadeRateOptions);
				}
			}
		}

		/// <summary>
		/// Holds codes 0 to 15; see PrepareOptions.
		/// </summary>
		protected IList<KeyValuePair<string, byte>> _FadeTimeOptions;
		public IList<KeyValuePair<string, byte>> FadeTimeOptions {
			get { return _FadeTimeOptions; }
			set {
				if (_FadeTimeOptions != value) {
					_FadeTimeOptions = value;
					RaisePropertyChanged(() => FadeTimeOptions);
				}
			}
		}

		ECGAdvancedControlViewModel _AdvancedControlViewModel;
		public ECGAdvancedControlViewModel AdvancedControlViewModel {
			get { return _AdvancedControlViewModel; }
			set {
				if (_AdvancedControlViewModel != value) {
					_AdvancedControlViewModel = value;
					RaisePropertyChanged(() => AdvancedControlViewModel);
				}
			}
		}
		
		ECGExtendedQuerySettingsViewModel _ExtendedQuerySettingsViewModel;
		public ECGExtendedQuerySettingsViewModel ExtendedQuerySettingsViewModel {
			get { return _ExtendedQuerySettingsViewModel; }
			set {
				if (_ExtendedQuerySettingsViewModel != value) {
					_ExtendedQuerySettingsViewModel = value;
					RaisePropertyChanged(() => ExtendedQuerySettingsViewModel);
				}
			}
		}
		ICommand _SaveCommand;
		public ICommand SaveCommand {
			get { return _SaveCommand; }
			set {
				if (_SaveCommand != value) {
					_SaveCommand = value;
					RaisePropertyChanged(() => SaveCommand);
				}
			}
		}

		ICommand _ApplyCommand;
		public ICommand ApplyCommand {
			get { return _ApplyCommand; }
			set {
				if (_ApplyCommand != value) {
					_ApplyCommand = value;
					RaisePropertyChanged(() => ApplyCommand);
				}
			}
		}

		ICommand _CancelCommand;
		public ICommand CancelCommand {
			get { return _CancelCommand; }
			set {
				if (_CancelCommand != value) {
					_CancelCommand = value;
					RaisePropertyChanged(() => CancelCommand);
				}
			}
		}

		ICommand _QueryBallastCommand;
		public ICommand QueryBallastCommand {
			get { return _QueryBallastCommand; }
			set {
				if (_QueryBallastCommand != value) {
					_QueryBallastCommand = value;
					RaisePropertyChanged(() => QueryBallastCommand);
				}
			}
		}

		ICommand _RestoreBallastCommand;
		public ICommand RestoreBallastCommand {
			get { return _RestoreBallastCommand; }
			set {
				if (_RestoreBallastCommand != value) {
					_RestoreBallastCommand = value;
					RaisePropertyChanged(() => RestoreBallastCommand);
				}
			}
		}
		
		ICommand _ControlCommand;
		public ICommand ControlCommand {
			get { return _ControlCommand; }
			set {
				if (_ControlCommand != value) {
					_ControlCommand = value;
					RaisePropertyChanged(() => ControlCommand);
				}
			}
		}
		
		/// <summary>
		/// Set by UpdateExtendedQuerySettings from the point's DeviceType.
		/// </summary>
		bool _IsExtendedQueryAvailable;
		public bool IsExtendedQueryAvailable {
			get { return _IsExtendedQueryAvailable; }
			set {
				if (_IsExtendedQueryAvailable != value) {
					_IsExtendedQueryAvailable = value;
					RaisePropertyChanged(() => IsExtendedQueryAvailable);
				}
			}
		}
        
        // Abstract methods from base
        protected override void WireCommands() {
			// Cancel goes through Hide, so unsaved edits still trigger the discard question.
			_SaveCommand = new DelegateCommand(Save);
			_ApplyCommand = new DelegateCommand(Apply);
			_CancelCommand = new DelegateCommand(Hide);
			_QueryBallastCommand = new DelegateCommand(QueryBallast, IsConnectedAndNotOffline);
			_RestoreBallastCommand = new DelegateCommand(RestoreBallast, IsConnectedAndNotOffline);
			// Executing this command does nothing; it only exposes the connectivity gate to the
			// view.
			_ControlCommand = new DelegateCommand(DoNothing, IsConnectedAndNotOffline);
		}
		
        protected void UpdateCommandState() {
        	// Cancel has no CanExecute predicate, so raising it only refreshes its binding.
        	CommandHelper.RaiseCanExecuteChanged(_CancelCommand);
        	// Note: The other commands are handled in the base class!
        	UpdateCommsCommands();
        }
        
        public override int HelpContextId { get { return 20561; } }

        protected override void UpdateCommsCommands() {
        	// Re-raises CanExecuteChanged for every connectivity-gated command, including the
        	// child's two send commands.
        	CommandHelper.RaiseCanExecuteChanged(_QueryBallastCommand);
        	CommandHelper.RaiseCanExecuteChanged(_RestoreBallastCommand);
        	CommandHelper.RaiseCanExecuteChanged(_ControlCommand);
			if (_ExtendedQuerySettingsViewModel != null) {
				CommandHelper.RaiseCanExecuteChanged(_ExtendedQuerySettingsViewModel.SendCommandCommand);
				CommandHelper.RaiseCanExecuteChanged(_ExtendedQuerySettingsViewModel.SendQueryCommand);
			}
			base.UpdateCommsCommands();
		}

        protected override void OnCommunicationStatusRetrieved() {
			// Only a Connected status builds a manager. Other statuses leave any existing manager
			// in place.
			if (CurrentCommunicationStatus != null && CurrentCommunicationStatus.Status == CommunicationStatus.Connected) {
				InitialiseManager();
			}
		}
		
		protected void InitialiseManager() {
			// Needs both a controller and a point. Each call builds a fresh manager on the point's
			// line type, using comms from the current socket.
			if (_SelectedController != null && _ECGModel != null) {
				var comms = DaliHelper.GetComms(CurrentCommunicationStatus.Socket, _ECGModel.Data.LineType, false);
				_ECGManager = new ECGManager();
				_ECGManager.StartUpdateSource(_SelectedController, _ECGModel.Data.LineType , comms);
			}
		}
		
		protected bool IsConnectedAndNotOffline() {
			// Offline points are never sent to, even while the controller is connected.
			return _ECGModel != null && !_ECGModel.Data.IsOffline && IsConnectedToController();
		}
		
		protected void Save() {
			// Hide runs only after Apply returns. Apply catches its own exceptions, so Hide runs
			// after a failed apply too.
			Task.Factory.StartNew(() => {
				this.Apply();
				this.Hide();
			});	
		}
		
		/// <summary>
		/// Example: for a connected, online point whose ballast write succeeds, the message ends in
		/// "synced" and LastSynced is stamped. If disconnected, the gateway is skipped, only the
		/// database is written, and the message ends in "updated".
		/// </summary>
		protected void Apply() {
			try {
				if (ECGModel != null) {
					bool syncedOnline = false;
					CurrentProgressStatus.StartProgressingAuto("Starting..");
					if (IsConnectedAndNotOffline()) {
						CurrentProgressStatus.Status = "Syncing..";
						var gateway = DaliCommServiceHelper.DefaultService.Gateway;
						// If the download throws, control jumps to the catch and neither model is
						// saved.
						gateway.DCBN_DownloadPoints(SelectedController.ControllerId, ECGModel.Data);

						if (!ECGModel.Data.IsOffline && ModifyBallast()) {
							// Update last sync time
							ECGModel.Data.LastSynced = DateTime.Now;
							// Stays false when the ballast write fails, so LastSynced is not
							// advanced.
							syncedOnline = true;
						}
					}
					
					CurrentProgressStatus.Status = "Saving changes to database..";
					// The point is saved before its ballast settings.
					ECGModel.Save();
					SaveBallastInfo();
					
					var message = String.Format("Point 'CTRL:{0}/{1}' successfully {2}.",
												ECGModel.Data.ControllerId, ECGModel.Data.Code, syncedOnline ? "synced" : "updated");
					CurrentProgressStatus.Complete(message, ActionStatus.Successful);
				}
				
			} catch (Exception ex) {
				// Any failure from the gateway or either save is logged and reported here as a
				// failed progress result.
				var message = String.Format("Failed to update '{0}/{1}'.", ECGModel.Data.ControllerId, ECGModel.Data.Code);
				DaliLogger.Error(message, ex);
				CurrentProgressStatus.Complete(message, ActionStatus.Failed);
			}
		}
		
		/// <summary>
		/// The stored settings record for the current point. ExtractBallastSettings loads it, and
		/// SaveBallastInfo creates it keyed by PointId when none exists.
		/// </summary>
		ECGSettings _ECGModelSettings;
		protected void SaveBallastInfo() {
			if (_ECGModelSettings == null) {
				// Requires _ECGModel. _BallastInfo must also be non-null for the next line.
				_ECGModelSettings = new ECGSettings { PointId = _ECGModel.Data.PointId };
			}
			
			// Copies the edited ballast data into the settings record. The record and the ballast
			// model are then both saved.
			_ECGModelSettings.Update(_BallastInfo.Data);
			_ECGModelSettings.Save();
			_BallastInfo.Save();
		}
		
		protected bool TryCancel() {
			// Returns false only when either model has unsaved edits and the user declines.
			// Otherwise both models are reverted and closing is allowed.
			if ((ECGModel != null && ECGModel.IsDirty) || (BallastInfo != null && BallastInfo.IsDirty)) {
				bool res = MessageServiceHelper.DefaultService.ShowYesNoQuestion(ViewCore, "Data is modified. Discard all changes?");
				if (!res) {
					return false; // Do not close the form.
				}
				
				if (ECGModel != null) {
					ECGModel.CancelEdit();
				}
				
				if (BallastInfo != null) {
					BallastInfo.CancelEdit();
				}
			}
			
			return true; // Close the form.
		}

		public void Hide() {
			// When no previous view can be reactivated, tree selection moves up one level instead.
			if (TryCancel() && !ActivatePrevious(false)) {
				var mainViewModel = ViewModelFactory.DefaultFactory.MainViewModelInstance;
				if (mainViewModel != null) {
					mainViewModel.TreeView.SelectUpOneLevel();
				}
			}
		}

		public override void PreActivate() {
			// Select "Settings" tab by default
			ViewCore.ActivateFirstTab();
			
			base.PreActivate();
		}

        // Deals with navigating out of this ViewModel. If the ViewModel can be navigated away, return true.
        public override bool PreDeactivate() {
			// Navigation away is blocked exactly when TryCancel refuses.
			return TryCancel();
		}
		
		protected override void AfterSelectedControllerChanged(ControllerInfo newController) {
			// Setting the controller to null keeps the previous device list.
			base.AfterSelectedControllerChanged(newController);
			if (newController != null) {
				ReloadDeviceInfoList();
			}
		}
		
		protected void ReloadDeviceInfoList() {
			// Requires _SelectedController to be non-null.
			_DeviceInfoList = PointDevice.FindByController(_SelectedController.SiteId, _SelectedController.ControllerId);
		}
		
		protected void FilterDeviceInfoList(DataModel<Point> newECG) {
			if (newECG != null && _DeviceInfoList != null) {	// Note: _DeviceInfoList should never be null if _SelectedController != null.
				// Tracking on the incoming model is suspended while the options list is replaced.
				// If either argument is null, the options stay unchanged.
				newECG.SuspendTracking();
				
				var infoList = new List<KeyValuePair<string, int>>();
				var filteredDeviceInfoList = _DeviceInfoList.Where(pd => pd.DeviceType == newECG.Data.DeviceType).ToList();
				foreach (PointDevice pd in filteredDeviceInfoList) {
					infoList.Add(new KeyValuePair<string, int>(pd.Description, pd.DeviceId));
				}
				
				DeviceInfoOptions = infoList;
				newECG.ResumeTracking();
			}
		}
        
        protected void QueryBallast() {
			if (SelectedController != null) {
				// Runs off the UI thread. BallastInfo is assigned from this task.
				Task.Factory.StartNew(() => {
					bool success = false;
					try {
						CurrentProgressStatus.StartProgressingAuto("Querying Ballast..");
						if (IsConnectedToController()) {
	            			var gateway = DaliCommServiceHelper.DefaultService.Gateway;
							// FittingId is cast to byte, so only its low eight bits address the
							// fitting.
							BMBallast fetchedBallast = gateway.DCBN_ExtractBallastData(SelectedController, (byte)(ECGModel.Data.FittingId));
							if (fetchedBallast.Valid) {
								success = true;
								// update DataModel: either new or existing
								BallastInfo = new DataModel<BMBallast>(fetchedBallast);
							}
						} else {
							// When not connected, nothing is fetched, yet the query is reported as
							// successful.
							success = true;
						}
					} finally {
						// An exception from the gateway leaves success false. The error is then
						// shown here before the exception leaves the task.
						if (success) {
							CurrentProgressStatus.Complete(ActionStatus.Successful);
						} else {
							CurrentProgressStatus.Complete("Failed to retrieve ballast info", ActionStatus.Failed);
							MessageServiceHelper.DefaultService.ShowError("Failed to retrieve ballast info. Please try again.");
						}
					}
				});
			}
		}

		protected bool ModifyBallast() {
            // Returns true without writing when the point is offline, no controller is selected or
            // the link is down.
            if (!ECGModel.Data.IsOffline && SelectedController != null && IsConnectedToController()) {
                try {
					if (_ECGManager == null) {
						// Creates the manager lazily on first write if no Connected status built
						// one earlier.
						InitialiseManager();
					}
					
					if (_ECGManager != null) {
						// Passes the current ballast data together with its cached copy.
						return _ECGManager.Write(_ECGModel.Data, _BallastInfo.Data, _BallastInfo.CachedData);
					}
                } catch (DaliException) {
                	// Exception? base class would have output trace logs.
                	return false;
                } catch (Exception e) {
                    // DaliException is not logged here, but other exceptions are logged before
                    // reporting false.
                    DaliLogger.Error("Fail to modify ballast.", e);
                    return false;
                }
            }
            return true;
        }
		
		/// <summary>
		/// True only with a live link and unsaved ballast edits.
		/// </summary>
		protected bool CanModifyBallast(){
			return IsConnectedToController() && _BallastInfo != null && _BallastInfo.IsDirty;
		}
		
		protected bool StoreConfiguration(byte targetAddress, byte line, byte targetType, byte command, byte value)
		{
			byte[] array; //answer of order

			DCBMPrime gateway = DaliCommServiceHelper.DefaultService.Gateway;
			// Sets the line on the shared socket before both sends.
			gateway.DALISocket.Loop = line;
			
			//Send DTR command
			gateway.DALISocket.DaliSend(DaliSocket.AT_COMMAND, DaliSocket.CMD_DATA_TRANSFER_REGISTER, true, value, out array);
			
			//Send configuration command
			gateway.DALISocket.DaliSend(targetType, targetAddress, false, command, out array);
			// Returns true whatever the device answered, since neither reply array is inspected.
			System.Threading.Thread.Sleep(10);
			
			return true;
		}
        
        protected void RestoreBallast() {
        	if (SelectedController != null) {
	        	// Asks before acting. The connectivity gate comes only from the command's
	        	// CanExecute.
	        	string message = String.Format("Do you really want to restore ECG settings from the controller '{0}' to device '{1}'?",
	        	                               _SelectedController.ControllerId, _ECGModel.Data.Code);
	        	bool res = MessageServiceHelper.DefaultService.ShowYesNoQuestion(message);
	        	if (res) {
	        		Task.Factory.StartNew(() => {
	        			try {
							CurrentProgressStatus.StartProgressingAuto("Restoring ballast..");
	        				var gateway = DaliCommServiceHelper.DefaultService.Gateway;
	                    	gateway.DCBN_RestoreBallastData(SelectedController, (byte)(ECGModel.Data.FittingId));
	                    	
	                    	CurrentProgressStatus.Status = "Querying new ballast configuration..";
	                    	BMBallast newBallast = gateway.DCBN_ExtractBallastData(SelectedController, (byte)(ECGModel.Data.FittingId));
	                    	// An invalid read-back leaves BallastInfo as it was, yet success is
	                    	// still reported.
	                    	if (newBallast.Valid) {
		                    	BallastInfo = new DataModel<BMBallast>(newBallast);
								SaveBallastInfo();
		                    }
							CurrentProgressStatus.Complete(ActionStatus.Successful);

	        			} catch (Exception) {
							CurrentProgressStatus.Complete("Failed to restore Ballast", ActionStatus.Failed);
	        			}
	                });
	        	}
			}
        }
		
		protected void PrepareOptions() {
			_FadeTimeOptions = new List<KeyValuePair<string, byte>>();
			_FadeRateOptions = new List<KeyValuePair<string, byte>>();
			// Loop values run 0 to 15. Fade time gets all 16 codes and fade rate gets 15, with
			// code 0 excluded.
			for (byte i = 0; i < 16; i++) {
				var fadeTimeText = DaliQueryHelper.GetFadeTimeText(i, false, false);
				_FadeTimeOptions.Add(new KeyValuePair<string, byte>(fadeTimeText, i));

				if (i > 0) {	// Fade Rate option starts from 1
					var fadeRateText = DaliQueryHelper.GetFadeRateText(i, false, false);
					_FadeRateOptions.Add(new KeyValuePair<string, byte>(fadeRateText, i));
				}
			}
		}

		protected void ResetArcLevelEditors() {
			_ArcMaxLevelEditor.Scene = null;
			_ArcMinLevelEditor.Scene = null;
			_ArcSystemFailureEditor.Scene = null;
			_ArcPowerOnEditor.Scene = null;
			// Relies on the 16 scene editors built in the constructor.
			for (int i = 0; i < 16; ++i) {
				_SceneEditors[i].Scene = null;
			}
		}
		
		protected void ExtractBallastSettings() {
            if (_ECGModel != null) {
                _ECGModelSettings = ECGSettings.FindByPointId(_ECGModel.Data.PointId);
                // Falls back to default settings when nothing is stored for this PointId, so
                // BallastInfo is never null while a point is set.
                BMBallast settings = (_ECGModelSettings == null) ?
                					 ECGSettings.CreateDefaultSettings().Extract() : _ECGModelSettings.Extract();
				this.BallastInfo = new DataModel<BMBallast>(settings);
            }
        }
        
        protected void SendIndirectCommand(object param) {
			string cmd = param as string;
			byte command;
			// Parses a decimal string. Example: "200" sends command 200, while "300" or "abc"
			// fails TryParse and sends nothing.
			if (!String.IsNullOrEmpty(cmd) && Byte.TryParse(cmd, out command)) {
				SendCommand(false, command);
			}
        }
        
        protected void SetArcLevel() {
        	// Sends the desired arc level as a direct command.
        	SendCommand(true, _AdvancedControlViewModel.DesiredArcLevel);
        }
		
		protected void SendCommand(bool direct, byte command) {
			// Does nothing when disconnected, when no point is set, when the point is offline or
			// when the gateway is null. The reply is ignored.
			if (IsConnectedToController() && _ECGModel != null && !_ECGModel.Data.IsOffline) {
				var gateway = DaliCommServiceHelper.DefaultService.Gateway;
				if (gateway != null) {
					byte[] result;
					// The point's Address is cast to byte, so only its low eight bits are used. The
					// point's line is set on the shared socket first.
					gateway.DALISocket.Loop = (byte)_ECGModel.Data.Line;
					gateway.DALISocket.DaliSend(DaliSocket.AT_BALLAST,
												(byte)_ECGModel.Data.Address, direct, command, out result);
				}
			}
		}
		
		protected void DoNothing() {}
		
		protected void UpdateExtendedQuerySettings() {
			// DeviceType is cast to byte before the support check.
			IsExtendedQueryAvailable = ECGModel != null
				&& ExtendedQueryHelper.IsExtendedQuerySupported((byte)ECGModel.Data.DeviceType);
			// The child receives the current model even when extended query is unsupported.
			_ExtendedQuerySettingsViewModel.ECGModel = _ECGModel;
		}
	}
}
