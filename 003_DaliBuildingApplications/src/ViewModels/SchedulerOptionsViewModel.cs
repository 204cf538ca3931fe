/*
 * Backs the scheduler options screen. It loads the data collection port, web service endpoint and
 * lux level polling settings from the configuration store, lets the user edit them, and writes
 * them back. Until RefreshConfigurationSettings runs, the properties hold their type defaults.
 * Each Update command validates and asks for confirmation on the calling thread, then hands off to
 * a Do method on a background task. That method stores the values, reports through
 * CurrentProgressStatus, restarts the scheduler service where needed, and logs any failure. Edits
 * to the polled sensor list are tracked through the collection's change event so Hide can warn
 * before discarding them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorsalix.App.Common;
using Lorsalix.App.Common.Configurations;
using Lorsalix.App.Common.Loggers;
using Lorsalix.App.UI.WPF.Helper;
using Dali.Common;
using Dali.Data;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;
using WAF = System.Waf.Applications;

namespace DaliBuilding.Applications.ViewModels
{
	/// <summary>
	/// Exported for composition and built through its importing constructor with the view. It is
	/// not shown in the tree view.
	/// </summary>
	[Export]
	public class SchedulerOptionsViewModel : ActivatableViewModel<ISchedulerOptionsView>
	{
		/// <summary>
		/// Inclusive bounds enforced by ValidatePort, so 256 and 65535 pass while 255 and 65536 are
		/// rejected.
		/// </summary>
		public const int RecommendedStartPort = 256;
		public const int RecommendedEndPort = 65535;

		int _DataCollectionPort;
		bool _IsPortNonDefault;
		string _UpdateServiceStatusText;
		string _WebServiceAddress;
		string _WebServicePort;
		string _WebServiceNamespace;
		/// <summary>
		/// Pairs of display text and namespace value offered for the web service namespace; the
		/// value half is what ends up in WebServiceNamespace.
		/// </summary>
		IList<KeyValuePair<string, string>> _NamespaceOptions;

		int _LuxLevelPollPeriod;
		bool _LuxLevelServiceEnabled;
		AsyncObservableCollection<Point> _SelectedSensors;
		Point _SelectedSensor;
		/// <summary>
		/// Set by any add, remove or clear on SelectedSensors and reset after a load or save;
		/// TryCancel reads it to decide whether to ask before leaving.
		/// </summary>
		bool _IsSensorCollectionChanged;

		ICommand _CloseCommand;
		ICommand _UpdateServiceStatusCommand;
		ICommand _UpdateDataCollectionPortCommand;
		ICommand _ResetDataCollectionPortCommand;
		ICommand _UpdateWebServiceCommand;
		ICommand _UpdatePollingStatusCommand;
		ICommand _AddNewCommand;
		ICommand _RemoveCommand;

		/// <summary>
		/// Dialog model reused for every sensor selection; it is created once here and shares
		/// SelectedSensors as its selected objects.
		/// </summary>
		readonly DeviceSelectionViewModel _SensorSelectionViewModel;
		/// <summary>
		/// Device models a sensor must have to be offered in the selection dialog; the same list is
		/// passed to the dialog as its allowed models.
		/// </summary>
		readonly IList<DeviceModel> _AllowedSensorModels;
		//added for reserving ports for DALIBuildings services
		protected int[] ReservedPorts = new[] { 1234, 1235, 1237 };

		[ImportingConstructor]
		public SchedulerOptionsViewModel(ISchedulerOptionsView view)
			: base(view)
		{
			// Display labels are the first item of each pair; only the second item is stored as
			// the namespace.
			_NamespaceOptions = new List<KeyValuePair<string, string>>()
			{
				new KeyValuePair<string, string>("Version 1.0 (August 2014)", "http://DALIcontrol/lighting"),
				new KeyValuePair<string, string>("Version 1.1 (October 2014)", "http://DALIcontrol/lighting/2014/10"),
				new KeyValuePair<string, string>("Version 1.2 (December 2014)", "http://DALIcontrol/lighting/2014/12"),
                new KeyValuePair<string, string>("Version 1.3 (April 2015)", "http://DALIcontrol/lighting/2015/04"),
			};

			_AllowedSensorModels = new List<DeviceModel>() { DeviceModel.SensorPE, DeviceModel.Sensor };

			// The dialog's select command only hides the dialog, so whatever the dialog did to the
			// shared collection stays in place.
			_SensorSelectionViewModel = ViewModelFactory.DefaultFactory.Get<DeviceSelectionViewModel>();
			_SensorSelectionViewModel.Title = "Select Sensors to be included in the Lux Level Polling";
			_SensorSelectionViewModel.SelectCommand = new WAF.DelegateCommand(ApplyDeviceSelection);

			// The handler is attached to this instance only; assigning a different collection to
			// SelectedSensors later would not carry the handler over.
			SelectedSensors = new AsyncObservableCollection<Point>();
			SelectedSensors.CollectionChanged += SelectedSensorsOnCollectionChanged;
		}

		public override bool IsInTreeView
		{
			get { return false; }
		}

		/// <summary>
		/// Setting a new value also recomputes IsPortNonDefault against 1236, the value used when
		/// configuration has none; for example, 1240 makes it true and enables the reset command.
		/// </summary>
		public int DataCollectionPort
		{
			get { return _DataCollectionPort; }
			set
			{
				if (_DataCollectionPort != value)
				{
					_DataCollectionPort = value;
					RaisePropertyChanged(() => DataCollectionPort);

					IsPortNonDefault = DataCollectionPort != 1236;
				}
			}
		}
		/// <summary>
		/// A change re-evaluates whether the reset and remove commands can run.
		/// </summary>
		public bool IsPortNonDefault
		{
			get { return _IsPortNonDefault; }
			set
			{
				if (_IsPortNonDefault != value)
				{
					_IsPortNonDefault = value;
					RaisePropertyChanged(() => IsPortNonDefault);
					UpdateCommandState();
				}
			}
		}
		public string UpdateServiceStatusText
		{
			get { return _UpdateServiceStatusText; }
			set
			{
				if (_UpdateServiceStatusText != value)
				{
					_UpdateServiceStatusText = value;
					RaisePropertyChanged(() => UpdateServiceStatusText);
				}
			}
		}
		public string WebServiceAddress
		{
			get { return _WebServiceAddress; }
			set
			{
				if (_WebServiceAddress != value)
				{
					_WebServiceAddress = value;
					RaisePropertyChanged(() => WebServiceAddress);
				}
			}
		}
		public string WebServicePort
		{
			get { return _WebServicePort; }
			set
			{
				if (_WebServicePort != value)
				{
					_WebServicePort = value;
					RaisePropertyChanged(() => WebServicePort);
				}
			}
		}
		public string WebServiceNamespace
		{
			get { return _WebServiceNamespace; }
			set
			{
				if (_WebServiceNamespace != value)
				{
					_WebServiceNamespace = value;
					RaisePropertyChanged(() => WebServiceNamespace);
				}
			}
		}
		public IList<KeyValuePair<string, string>> NamespaceOptions
		{
			get { return _NamespaceOptions; }
			set
			{
				if (_NamespaceOptions != value)
				{
					_NamespaceOptions = value;
					RaisePropertyChanged(() => NamespaceOptions);
				}
			}
		}

		public int LuxLevelPollPeriod
		{
			get { return _LuxLevelPollPeriod; }
			set
			{
				if (_LuxLevelPollPeriod != value)
				{
					_LuxLevelPollPeriod = value;
					RaisePropertyChanged(() => LuxLevelPollPeriod);
				}
			}
		}
		public bool LuxLevelServiceEnabled
		{
			get { return _LuxLevelServiceEnabled; }
			set
			{
				if (_LuxLevelServiceEnabled != value)
				{
					_LuxLevelServiceEnabled = value;
					RaisePropertyChanged(() => LuxLevelServiceEnabled);
				}
			}
		}
		public AsyncObservableCollection<Point> SelectedSensors
		{
			get { return _SelectedSensors; }
			set
			{
				if (_SelectedSensors != value)
				{
					_SelectedSensors = value;
					RaisePropertyChanged(() => SelectedSensors);
				}
			}
		}
		/// <summary>
		/// Changing the selected sensor re-evaluates the remove command, which needs a non-null
		/// selection.
		/// </summary>
		public Point SelectedSensor
		{
			get { return _SelectedSensor; }
			set
			{
				if (_SelectedSensor != value)
				{
					_SelectedSensor = value;
					RaisePropertyChanged(() => SelectedSensor);
					UpdateCommandState();
				}
			}
		}
		/// <summary>
		/// Builds a new two-item list on each read, mapping the labels to the boolean stored in
		/// LuxLevelServiceEnabled.
		/// </summary>
		public IList<KeyValuePair<string, bool>> LuxLevelStatusOptions
		{
			get
			{
				return new List<KeyValuePair<string, bool>>()
				{
					new KeyValuePair<string, bool>("Enabled", true),
					new KeyValuePair<string, bool>("Disabled", false),
				};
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
		public ICommand UpdateServiceStatusCommand
		{
			get { return _UpdateServiceStatusCommand; }
			set
			{
				if (_UpdateServiceStatusCommand != value)
				{
					_UpdateServiceStatusCommand = value;
					RaisePropertyChanged(() => UpdateServiceStatusCommand);
				}
			}
		}
		public ICommand UpdateDataCollectionPortCommand
		{
			get { return _UpdateDataCollectionPortCommand; }
			set
			{
				if (_UpdateDataCollectionPortCommand != value)
				{
					_UpdateDataCollectionPortCommand = value;
					RaisePropertyChanged(() => UpdateDataCollectionPortCommand);
				}
			}
		}
		public ICommand ResetDataCollectionPortCommand
		{
			get { return _ResetDataCollectionPortCommand; }
			set
			{
				if (_ResetDataCollectionPortCommand != value)
				{
					_ResetDataCollectionPortCommand = value;
					RaisePropertyChanged(() => ResetDataCollectionPortCommand);
				}
			}
		}
		public ICommand UpdateWebServiceCommand
		{
			get { return _UpdateWebServiceCommand; }
			set
			{
				if (_UpdateWebServiceCommand != value)
				{
					_UpdateWebServiceCommand = value;
					RaisePropertyChanged(() => UpdateWebServiceCommand);
				}
			}
		}
		public ICommand UpdatePollingStatusCommand
		{
			get { return _UpdatePollingStatusCommand; }
			set
			{
				if (_UpdatePollingStatusCommand != value)
				{
					_UpdatePollingStatusCommand = value;
					RaisePropertyChanged(() => UpdatePollingStatusCommand);
				}
			}
		}
		public ICommand AddNewCommand
		{
			get { return _AddNewCommand; }
			set
			{
				if (_AddNewCommand != value)
				{
					_AddNewCommand = value;
					RaisePropertyChanged(() => AddNewCommand);
				}
			}
		}
		public ICommand RemoveCommand
		{
			get { return _RemoveCommand; }
			set
			{
				if (_RemoveCommand != value)
				{
					_RemoveCommand = value;
					RaisePropertyChanged(() => RemoveCommand);
				}
			}
		}

		/// <summary>
		/// Assigns the backing fields directly, so no property change notifications are raised.
		/// UpdateCommandState relies on the reset and remove commands created here being non-null.
		/// </summary>
		protected override void WireCommands()
		{
			_CloseCommand = new WAF.DelegateCommand(Hide);
			_UpdateDataCollectionPortCommand = new WAF.DelegateCommand(UpdateDataCollectionPort);
			_ResetDataCollectionPortCommand = new WAF.DelegateCommand(ResetDataCollectionPort, CanReset);
			_UpdateServiceStatusCommand = new WAF.DelegateCommand(UpdateServiceStatus);
			_UpdateWebServiceCommand = new WAF.DelegateCommand(UpdateWebService);
			_UpdatePollingStatusCommand = new WAF.DelegateCommand(UpdatePollingStatus);
			_AddNewCommand = new WAF.DelegateCommand(ShowDeviceSelectionDialog);
			_RemoveCommand = new WAF.DelegateCommand(RemoveSelectedTemplate, CanRemoveSelectedTemplate);
		}
		protected void UpdateCommandState()
		{
			_ResetDataCollectionPortCommand.RaiseCanExecuteChanged();
			_RemoveCommand.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Returns true straight away when the sensor list is unchanged. Otherwise it returns the
		/// user's answer to the discard prompt, so a "no" keeps the screen open.
		/// </summary>
		protected bool TryCancel()
		{
			if (_IsSensorCollectionChanged)
			{
				var confirm = MessageServiceHelper.DefaultService.ShowYesNoQuestion(ViewCore, "Data is modified. Discard all changes?");
				if (!confirm)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns to the previous screen only when there are no unsaved sensor edits or the user
		/// agreed to discard them.
		/// </summary>
		public void Hide()
		{
			if (TryCancel())
			{
				ActivatePrevious(true);
			}
		}

		/// <summary>
		/// Reloads every editable setting from configuration, substituting a fixed default for each
		/// missing or empty value. It then reloads the sensor list, which also clears the unsaved
		/// edits flag.
		/// </summary>
		public void RefreshConfigurationSettings()
		{
			DataCollectionPort = GetCurrentDataCollectionPort();

            WebServiceAddress = ConfigurationManagerService.DefaultService.GetValueFromConfiguration("WebServiceIpAddress");
			if (string.IsNullOrEmpty(WebServiceAddress))
                WebServiceAddress = "127.0.0.1";

            WebServicePort = ConfigurationManagerService.DefaultService.GetValueFromConfiguration("WebServicePort");
			if (string.IsNullOrEmpty(WebServicePort))
                WebServicePort = "1239";

            WebServiceNamespace = ConfigurationManagerService.DefaultService.GetValueFromConfiguration("WebServiceNamespace");
			if (string.IsNullOrEmpty(WebServiceNamespace))
                WebServiceNamespace = "http://DALIcontrol/lighting";

            // The typed reads return a nullable value, so a missing key falls back to disabled
            // polling and a period of 60.
            LuxLevelServiceEnabled = ConfigurationManagerService.DefaultService.GetValueFromConfiguration<bool>("LuxLevelReadingEnabled") ?? false;
            LuxLevelPollPeriod = ConfigurationManagerService.DefaultService.GetValueFromConfiguration<int>("LuxLevelPollingPeriod") ?? 60;
			RefreshSensorCollection();
		}

		/// <summary>
		/// Shared by the refresh and by UpdateDataCollectionPort, so both fall back to the same
		/// default of 1236.
		/// </summary>
		protected int GetCurrentDataCollectionPort()
		{
			return ConfigurationManagerService.DefaultService.GetValueFromConfiguration<int>("DataCollectionPort") ?? 1236;
		}
		/// <summary>
		/// Validates first, then compares with the stored port and stops with a warning if nothing
		/// changed, and only then asks to restart. For example, if 1240 is stored and the user
		/// enters 1240, the warning is shown and nothing is saved.
		/// </summary>
		protected void UpdateDataCollectionPort()
		{
			if (!ValidatePort(_DataCollectionPort))
			{
				return;
			}
			var portFoundInSettings = GetCurrentDataCollectionPort();
			if (portFoundInSettings == DataCollectionPort)
			{
				MessageServiceHelper.DefaultService.ShowWarning("No changes detected.");
				return;
			}
            var confirm = MessageServiceHelper.DefaultService.ShowYesNoQuestion("Are you sure you want to reconfigure the Data Collection port? This will restart the DALIBuildings Task Scheduler.");
			if (confirm)
			{
				// The store and restart run on a background task so the dialog's thread is not
				// held during the service restart.
				Task.Factory.StartNew(DoUpdateDataCollectionPort);
			}
		}
		/// <summary>
		/// Skips ValidatePort and the no-change check; after confirmation it forces the default
		/// 1236 and saves it, which also disables the reset command through IsPortNonDefault.
		/// </summary>
		protected void ResetDataCollectionPort()
		{
			var confirm = MessageServiceHelper.DefaultService.ShowYesNoQuestion("Are you sure you want to reset the Data Collection port to its default? This will restart the DALIBuildings Task Scheduler.");
			if (confirm)
			{
                DataCollectionPort = 1236;
				Task.Factory.StartNew(DoUpdateDataCollectionPort);
			}
		}

		/// <summary>
		/// Stores the port before restarting so the restarted service reads the new value. Any
		/// exception ends the progress as failed and shows an error instead of propagating out of
		/// the task.
		/// </summary>
		protected void DoUpdateDataCollectionPort()
		{
			try
			{
				CurrentProgressStatus.StartProgressingAuto("Updating Data Collection Port..");
				AppLoggerService.DefaultService.Debug(string.Format("DataCollection port is updated: {0}.", DataCollectionPort));
                ConfigurationManagerService.DefaultService.StoreValueToConfiguration<int>("DataCollectionPort", DataCollectionPort);

				AppLoggerService.DefaultService.Debug("Restarting DALIBuildings Scheduler service..");
                CurrentProgressStatus.Status = "Restarting DALIBuildings Scheduler service..";
                DaliHelper.RestartService("DALIBuildingsScheduler.vNEW");
				CurrentProgressStatus.Complete("Data Collection port successfully updated.", ActionStatus.Successful);
			}
			catch (Exception e)
			{
				AppLoggerService.DefaultService.Error("Fail to update Data Collection port.", e);
				CurrentProgressStatus.Complete("Fail to update Data Collection port.", ActionStatus.Failed);
				MessageServiceHelper.DefaultService.ShowError("Fail to update Data Collection port.");
			}
		}

		/// <summary>
		/// Applies three checks in order, each showing its own warning: the recommended range, then
		/// the reserved list, then a clash with the web service port.
		/// </summary>
		protected bool ValidatePort(int portToBeValidated)
		{
			if (portToBeValidated < RecommendedStartPort || portToBeValidated > RecommendedEndPort)
			{
				MessageServiceHelper.DefaultService.ShowWarning(string.Format("Please configure port using the recommended range from {0} - {1}.", RecommendedStartPort, RecommendedEndPort));
				return false;
			}
			if (ReservedPorts.Contains(portToBeValidated))
			{
                MessageServiceHelper.DefaultService.ShowWarning(string.Format("Please choose another port number. Port {0} is reserved by DALIBuildings.", portToBeValidated));
				return false;
			}
			// This compares DataCollectionPort, converted to text, with the web service port text
			// rather than the argument; for example, 1239 against "1239" is rejected.
			if ((DataCollectionPort.ToString() == _WebServicePort))
			{
				MessageServiceHelper.DefaultService.ShowWarning("Please choose another port number. Port for Data Collection and Web Service can not be the same.");
				return false;
			}
			return true;
		}

		protected bool CanReset()
		{
			return IsPortNonDefault;
		}
		protected void UpdateServiceStatus()
		{
		}
		/// <summary>
		/// Web service port text must parse as an integer before range validation. For example,
		/// "abc" shows an error and stops, while "1240" goes on to ValidatePort.
		/// </summary>
		protected void UpdateWebService()
		{
			int port;
			if (!int.TryParse(_WebServicePort, out port))
			{
				MessageServiceHelper.DefaultService.ShowError("Invalid setting detected. Web Service port must be numeric.");
				return;
			}
			if (!ValidatePort(port))
			{
				return;
			}
			var confirm = MessageServiceHelper.DefaultService.ShowYesNoQuestion("Are you sure you want to reconfigure the Web Service? This will restart the DALIBuildings Task Scheduler.");
			if (confirm)
			{
				Task.Factory.StartNew(DoUpdateWebService);
			}
		}

		protected void DoUpdateWebService()
		{
			try
			{
				IPAddress ipAddr;
				// The address is checked here on the background task; if it is not a valid IP
				// address, nothing is stored and no progress is started.
				if (!IPAddress.TryParse(WebServiceAddress, out ipAddr))
				{
					MessageServiceHelper.DefaultService.ShowError("Invalid web service IP Address detected.");
					return;
				}

				var progress = "Updating web service configuration..";
				CurrentProgressStatus.StartProgressingAuto(progress);

				AppLoggerService.DefaultService.Debug(progress);
				// Address, port and namespace are all stored before the restart so the service
				// starts with the complete set.
				ConfigurationManagerService.DefaultService.StoreValueToConfiguration("WebServiceIpAddress", WebServiceAddress);
				ConfigurationManagerService.DefaultService.StoreValueToConfiguration("WebServicePort", WebServicePort);
				ConfigurationManagerService.DefaultService.StoreValueToConfiguration("WebServiceNamespace", WebServiceNamespace);

				progress = "Restarting DALIBuildings Scheduler service..";
				AppLoggerService.DefaultService.Debug(progress);
				CurrentProgressStatus.Status = progress;
				DaliHelper.RestartService("DALIBuildingsScheduler.vNEW");

				CurrentProgressStatus.Complete("Web Service configuration successfully updated.", ActionStatus.Successful);
			}
			catch (Exception e)
			{
				AppLoggerService.DefaultService.Error("Fail to update Web Service configuration.", e);
				CurrentProgressStatus.Complete("Fail to update Web Service configuration.", ActionStatus.Failed);
				MessageServiceHelper.DefaultService.ShowError("Fail to update Web Service configuration.");
			}
		}

		/// <summary>
		/// A restart is needed only when the stored enabled flag or period differs from the edited
		/// one. Sensor-only changes are saved without restarting.
		/// </summary>
		protected void UpdatePollingStatus()
		{
			// The reads are nullable, so a missing key compares unequal to any value and forces a
			// restart. For example, no stored period and an edited period of 60 gives needRestart
			// true.
			var needRestart = ConfigurationManagerService.DefaultService.GetValueFromConfiguration<bool>("LuxLevelReadingEnabled") != _LuxLevelServiceEnabled
				|| ConfigurationManagerService.DefaultService.GetValueFromConfiguration<int>("LuxLevelPollingPeriod") != _LuxLevelPollPeriod;

			var confirmMessage = needRestart
				? "Are you sure you want to reconfigure the Lux Level Polling service? This will restart the DALIBuildings Task Scheduler."
				: "Are you sure you want to reconfigure the Lux Level Polling service?";

			var confirm = MessageServiceHelper.DefaultService.ShowYesNoQuestion(confirmMessage);
			if (confirm)
			{
				// needRestart is worked out before the task starts and captured by the lambda, so
				// the task uses the decision made when the user confirmed.
				Task.Factory.StartNew(() => DoUpdatePollingStatus(needRestart));
			}
		}
		/// <summary>
		/// Settings are stored first, then the sensor flags are saved to the database, and the
		/// service is restarted last and only when needRestart is true.
		/// </summary>
		protected void DoUpdatePollingStatus(bool needRestart)
		{
			try
			{
				var progress = "Updating Lux Level Polling service configuration..";
				CurrentProgressStatus.StartProgressingAuto(progress);

				AppLoggerService.DefaultService.Debug(progress);
				ConfigurationManagerService.DefaultService.StoreValueToConfiguration<bool>("LuxLevelReadingEnabled", _LuxLevelServiceEnabled);
				ConfigurationManagerService.DefaultService.StoreValueToConfiguration<int>("LuxLevelPollingPeriod", _LuxLevelPollPeriod);

				progress = "Saving sensor configuration to database..";
				AppLoggerService.DefaultService.Debug(progress);
				CurrentProgressStatus.Status = progress;
				SaveSensorConfiguration();

				if (needRestart)
				{
					progress = "Restarting DALIBuildings Scheduler service..";
					AppLoggerService.DefaultService.Debug(progress);
					CurrentProgressStatus.Status = progress;
                    DaliHelper.RestartService("DALIBuildingsScheduler.vNEW");
				}
				CurrentProgressStatus.Complete("Lux Level Polling service configuration successfully updated.", ActionStatus.Successful);
			}
			catch (Exception e)
			{
				AppLoggerService.DefaultService.Error("Fail to update Lux Level Polling service configuration.", e);
				CurrentProgressStatus.Complete("Fail to update Lux Level Polling service configuration.", ActionStatus.Failed);
				MessageServiceHelper.DefaultService.ShowError("Fail to update Lux Level Polling service configuration.");
			}
		}
		/// <summary>
		/// First clears the polling flag on every sensor currently flagged, then sets it on each
		/// sensor in SelectedSensors. This order means sensors removed from the list end up
		/// unflagged. Only the first entry of each Sensors list is changed; points with a null or
		/// empty Sensors list are skipped.
		/// </summary>
		protected void SaveSensorConfiguration()
		{
			var oldSensors = ECDSensor.GetSensorsForLuxLevelPolling();
			foreach (var sensor in oldSensors)
			{
				if (sensor.Sensors != null && sensor.Sensors.Count > 0)
				{
					sensor.Sensors[0].IsLuxLevelPolled = false;
					sensor.Sensors[0].Save();
				}
			}

			// Each point is looked up again by its PointId so the saved record is the stored one
			// rather than the instance held in the list.
			foreach (var sensor in SelectedSensors)
			{
				var record = Point.FindByPointId(sensor.PointId);
				if (record.Sensors != null && record.Sensors.Count > 0)
				{
					record.Sensors[0].IsLuxLevelPolled = true;
					record.Sensors[0].Save();
				}
			}
			_IsSensorCollectionChanged = false;
		}
		/// <summary>
		/// Clear and Add both raise CollectionChanged and set the flag, so it is reset afterwards
		/// to treat freshly loaded data as unchanged.
		/// </summary>
		void RefreshSensorCollection()
		{
			var selectedSensors = ECDSensor.GetSensorsForLuxLevelPolling();

			SelectedSensors.Clear();
			foreach (var selectedSensor in selectedSensors)
			{
				SelectedSensors.Add(selectedSensor);
			}
			_IsSensorCollectionChanged = false;
		}

		/// <summary>
		/// Raised for any add, remove or clear, including those made by the selection dialog on the
		/// shared collection.
		/// </summary>
		private void SelectedSensorsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
		{
			_IsSensorCollectionChanged = true;
		}
		/// <summary>
		/// Only hides the selection dialog; any failure while hiding is logged and shown to the
		/// user instead of being thrown.
		/// </summary>
		protected void ApplyDeviceSelection()
		{
			if (_SensorSelectionViewModel != null)
			{
				try
				{
					_SensorSelectionViewModel.Hide();
				}
				catch (Exception e)
				{
					AppLoggerService.DefaultService.Error("Fail to apply device selection when editing lux level polling.", e);
					MessageServiceHelper.DefaultService.ShowError("Fail to apply device selection.");
				}
			}
		}
		/// <summary>
		/// Offers only points whose model is in the allowed sensor list and passes SelectedSensors
		/// as the current selection. The dialog is then shown modally over the main view.
		/// </summary>
		protected void ShowDeviceSelectionDialog()
		{
			if (_SensorSelectionViewModel != null)
			{
				var points = Point.FindAll(true);
				var selectableDevices = points
					.Where(dev => _AllowedSensorModels.Contains(dev.Model))
					.ToList();

				_SensorSelectionViewModel.InitSelection(
					isExtendedDevice: true,
					allDevices: selectableDevices,
					selectedObjects: SelectedSensors,
					allowedDeviceModels: _AllowedSensorModels);

				var mainView = ViewModelFactory.DefaultFactory.MainView;
				_SensorSelectionViewModel.ShowDialog(mainView);
			}
		}

		/// <summary>
		/// Removes the highlighted sensor from the list; the CollectionChanged handler then marks
		/// the list as changed.
		/// </summary>
		protected void RemoveSelectedTemplate()
		{
			var template = _SelectedSensor;
			if (template != null)
			{
				SelectedSensors.Remove(template);
			}
		}
		/// <summary>
		/// Tied to the remove command and re-evaluated whenever SelectedSensor changes.
		/// </summary>
		protected bool CanRemoveSelectedTemplate()
		{
			return _SelectedSensor != null;
		}
	}
}
