/*
 * Tree node for one controller. It holds the controller's category sub-nodes and the commands for
 * import, export, sync, firmware upgrade and layout. It watches the controller's IPAddress to keep
 * its label current. Import, export, sync and upgrade all check the shared import view model's
 * IsBusy and do nothing while it is true. During a sync or upgrade, the master calls Disable to
 * swap the node's children out, then Enable to bring them back.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using Lorsalix.App.Common;
using Dali.Common;
using Dali.Data;
using DaliBuilding.Applications.ViewModels;

namespace DaliBuilding.Applications.Common.TreeView
{
	public class ControllerTreeViewItem : AbstractTreeViewItem<ControllerInfo>
	{
		#region Variables

		/// <summary>
		/// One sub-node for each category under the controller. Each has a property that raises a
		/// change notification whenever it is assigned.
		/// </summary>
		protected AllGroupTreeViewItem _AllGroupChildren;
		protected AllTimerTreeViewItem _AllTimerChildren;
		protected AllHolidayTreeViewItem _AllHolidayChildren;
		protected AllIOTreeViewItem _AllIOChildren;
		protected AllDeviceTreeViewItem _AllDeviceChildren;
		protected AllNVTreeViewItem _AllNVChildren;
		protected AllSequenceTreeViewItem _AllSequenceChildren;
		protected AllCommandTreeViewItem _AllCommandChildren;
		/// <summary>
		/// Shared import/export view model, taken from the factory in the constructor. Its IsBusy
		/// drives CanExecute for this node's commands.
		/// </summary>
		protected DatabaseImportViewModel _DatabaseImportVM;
		/// <summary>
		/// Keeps the subscription made by Import or Export, so that
		/// CurrentProgressStatus_PropertyChanged can remove that same delegate later.
		/// </summary>
		protected PropertyChangedEventHandler eventHandler;
		protected ICommand _ImportCommand;
		protected ICommand _ExportCommand;
		protected ICommand _SyncCommand;
		protected ICommand _UpgradeFirmwareCommand;
		protected ICommand _UpdateLayoutPropertiesCommand;
		protected ICommand _ViewLayoutCommand;
		/// <summary>
		/// Built once in the constructor from the site and controller ids. A later change to those
		/// ids on Data does not change the key.
		/// </summary>
		protected string _Key;

		private ControllerAvailability _Availability;
		/// <summary>
		/// Holds the value Children had at the most recent Disable call, so Enable can put it back.
		/// </summary>
		protected AsyncObservableCollection<ITreeViewItem> _TempChildren;
		#endregion
		#region Properties

		public override string Key
		{
			get { return _Key; }
		}
		#endregion

		#region Constructor

		public ControllerTreeViewItem(ControllerInfo controller, List<ControllerInfo> controllers, ITreeViewMaster master, ITreeViewItem parent)
			: base(controller, controllers, master, parent)
		{
			_Label = GenerateLabel(controller);
			_DatabaseImportVM = ViewModelFactory.DefaultFactory.Get<DatabaseImportViewModel>();
			_Icon = GetActiveIcon();
			// The key format matches ControllerTreeViewItem.GenerateKey. NetworkTreeViewMaster
			// uses that format to find this node in its controller dictionary.
			_Key = GenerateKey(controller.SiteId, controller.ControllerId);
            // The listener is weak, so this subscription does not by itself keep the node alive
            // from the controller's side. Handler relabels the node only when IPAddress changes.
            base.AddWeakEventListener(controller, Handler);
		}

		#endregion
		
		#region Method

		public static string GenerateKey(int siteId, int controllerId)
		{
			// For site 2 and controller 5 this gives "SITE:2/CTRL:5".
			return string.Format("SITE:{0}/CTRL:{1}", siteId, controllerId);
		}

		#endregion

		#region Properties

		public override TreeViewItemType ItemType
		{
			get { return TreeViewItemType.Controller; }
		}

		public AllGroupTreeViewItem AllGroupChildren
		{
			get { return _AllGroupChildren; }
			set
			{
				_AllGroupChildren = value;
				RaisePropertyChanged(() => AllGroupChildren);
			}
		}

		public AllTimerTreeViewItem AllTimerChildren
		{
			get { return _AllTimerChildren; }
			set
			{
				_AllTimerChildren = value;
				RaisePropertyChanged(() => AllTimerChildren);
			}
		}

		public AllHolidayTreeViewItem AllHolidayChildren
		{
			get { return _AllHolidayChildren; }
			set
			{
				_AllHolidayChildren = value;
				RaisePropertyChanged(() => AllHolidayChildren);
			}
		}

		public AllIOTreeViewItem AllIOChildren
		{
			get { return _AllIOChildren; }
			set
			{
				_AllIOChildren = value;
				RaisePropertyChanged(() => AllIOChildren);
			}
		}

		public AllDeviceTreeViewItem AllDeviceChildren
		{
			get { return _AllDeviceChildren; }
			set
			{
				_AllDeviceChildren = value;
				RaisePropertyChanged(() => AllDeviceChildren);
			}
		}

		public AllNVTreeViewItem AllNVChildren
		{
			get { return _AllNVChildren; }
			set
			{
				_AllNVChildren = value;
				RaisePropertyChanged(() => AllNVChildren);
			}
		}

		public AllSequenceTreeViewItem AllSequenceChildren
		{
			get { return _AllSequenceChildren; }
			set
			{
				_AllSequenceChildren = value;
				RaisePropertyChanged(() => AllSequenceChildren);
			}
		}

		public AllCommandTreeViewItem AllCommandChildren
		{
			get { return _AllCommandChildren; }
			set
			{
				_AllCommandChildren = value;
				RaisePropertyChanged(() => AllCommandChildren);
			}
		}

		public ICommand ImportCommand
		{
			get { return _ImportCommand; }
			set
			{
				// The command setters raise a change only when a different reference is assigned.
				if (_ImportCommand != value)
				{
					_ImportCommand = value;
					RaisePropertyChanged(() => ImportCommand);
				}
			}
		}

		public ICommand ExportCommand
		{
			get { return _ExportCommand; }
			set
			{
				if (_ExportCommand != value)
				{
					_ExportCommand = value;
					RaisePropertyChanged(() => ExportCommand);
				}
			}
		}

		public ICommand SyncCommand
		{
			get { return _SyncCommand; }
			set
			{
				if (_SyncCommand != value)
				{
					_SyncCommand = value;
					RaisePropertyChanged(() => SyncCommand);
				}
			}
		}

		public ICommand UpgradeFirmwareCommand
		{
			get { return _UpgradeFirmwareCommand; }
			set
			{
				if (_UpgradeFirmwareCommand != value)
				{
					_UpgradeFirmwareCommand = value;
					RaisePropertyChanged(() => UpgradeFirmwareCommand);
				}
			}
		}

		public ICommand UpdateLayoutPropertiesCommand
		{
			get { return _UpdateLayoutPropertiesCommand; }
			set
			{
				if (_UpdateLayoutPropertiesCommand != value)
				{
					_UpdateLayoutPropertiesCommand = value;
					RaisePropertyChanged(() => UpdateLayoutPropertiesCommand);
				}
			}
		}

		public ICommand ViewLayoutCommand
		{
			get { return _ViewLayoutCommand; }
			set
			{
				if (_ViewLayoutCommand != value)
				{
					_ViewLayoutCommand = value;
					RaisePropertyChanged(() => ViewLayoutCommand);
				}
			}
		}

		public ControllerAvailability Availability
		{
			get { return _Availability; }
			set
			{
				if (_Availability != value)
				{
					_Availability = value;
					RaisePropertyChanged(() => Availability);
				}
			}
		}
		#endregion

		#region Command Implementations

		/// <summary>
		/// Sets the fields directly, so no change notification is raised here. Import, export, sync
		/// and upgrade are disabled while the import view model is busy. The two layout commands
		/// have no CanExecute and are always enabled.
		/// </summary>
		protected override void WireCommands()
		{
			this._ImportCommand = new System.Waf.Applications.DelegateCommand(Import, CanExecute);
			this._ExportCommand = new System.Waf.Applications.DelegateCommand(Export, CanExecute);
			this._SyncCommand = new System.Waf.Applications.DelegateCommand(Sync, CanExecute);
			this._UpgradeFirmwareCommand = new System.Waf.Applications.DelegateCommand(UpgradeFirmware, CanExecute);
			this._UpdateLayoutPropertiesCommand = new System.Waf.Applications.DelegateCommand(UpdateLayoutProperties);
			this._ViewLayoutCommand = new System.Waf.Applications.DelegateCommand(ViewLayout);
		}

		protected void Import()
		{
			// CanExecute is checked again here, so a direct call made while an import is running
			// also does nothing.
			if (this.CanExecute())
			{
                bool proceed = MessageServiceHelper.DefaultService.ShowYesNoQuestion("Import will erase all of your current configuration settings. Are you sure?");
				if (!proceed)
					return;

				var mainViewModel = ViewModelFactory.DefaultFactory.Get<MainViewModel>();
				// Import uses the list of controllers passed to the constructor, not only this
				// node's controller.
				this._DatabaseImportVM.ControllersToImport = this.Controllers;
				// The main view model shows the import's progress until
				// CurrentProgressStatus_PropertyChanged removes the custom tracker once IsBusy
				// goes false.
				mainViewModel.UseCustomProgressTracker(this._DatabaseImportVM.CurrentProgressStatus);
				this._DatabaseImportVM.ImportSelectedControllers();
				// The handler is stored in the field so the same delegate instance can be
				// unsubscribed later.
				eventHandler = new PropertyChangedEventHandler(CurrentProgressStatus_PropertyChanged);
				this._DatabaseImportVM.PropertyChanged += eventHandler;
			}
		}

		/// <summary>
		/// Follows the same flow as Import, with its own confirmation question, but calls
		/// ExportSelectedControllers instead.
		/// </summary>
		protected void Export()
		{
			if (this.CanExecute())
			{
				bool proceed = MessageServiceHelper.DefaultService.ShowYesNoQuestion("Export your current settings to legacy mdb(s) and xml(s)?");
				if (!proceed)
					return;

				var mainViewModel = ViewModelFactory.DefaultFactory.Get<MainViewModel>();
				this._DatabaseImportVM.ControllersToImport = this.Controllers;
				mainViewModel.UseCustomProgressTracker(this._DatabaseImportVM.CurrentProgressStatus);
				this._DatabaseImportVM.ExportSelectedControllers();
				eventHandler = new PropertyChangedEventHandler(CurrentProgressStatus_PropertyChanged);
				this._DatabaseImportVM.PropertyChanged += eventHandler;
			}
		}

		/// <summary>
		/// An offline controller gets a warning instead of a sync. If the factory returns no
		/// SyncSettingsViewModel, nothing happens.
		/// </summary>
		protected void Sync()
		{
			if (CanExecute())
			{
				if (this.Data.IsOffline)
				{
					MessageServiceHelper.DefaultService.ShowWarning("Unable to sync OFFLINE controller.");
				}
				else
				{
					var syncSettingsWindowVm = ViewModelFactory.DefaultFactory.Get<SyncSettingsViewModel>();
					if (syncSettingsWindowVm != null)
					{
						IList<ControllerInfo> controllers = new List<ControllerInfo>() { this.Data };
						// The sync prompt gets a one-item list and a title such as "Controller 5".
						syncSettingsWindowVm.PromptSync(controllers, string.Format("Controller {0}", Data.ControllerId));
					}
				}
			}
		}

		protected void UpgradeFirmware()
		{
			if (this.CanExecute())
			{
				if (this.Data.IsOffline)
				{
					MessageServiceHelper.DefaultService.ShowWarning("Unable to upgrade firmware on OFFLINE controller.");
				}
				else
				{
					// An offline controller is refused with a warning. Otherwise the controller is
					// wrapped as the single upgrade object in the firmware upgrade dialog, which
					// opens modally over the main view.
					var upgradableController = new ControllerUpgrade(this.Data) as IUpgradableObject;
					var languageSelectionVm = ViewModelFactory.DefaultFactory.Get<FirmwareUpgradeSettingsViewModel>();
					languageSelectionVm.UpgradeObjects = new List<IUpgradableObject>() { upgradableController };
					var dialogOwner = ViewModelFactory.DefaultFactory.MainView;
					languageSelectionVm.Reset();
					languageSelectionVm.ShowDialog(dialogOwner);
				}
			}
		}
		protected void UpdateLayoutProperties()
		{
			var selectedController = this.Data;
			var dialogOwner = ViewModelFactory.DefaultFactory.MainView;

			GraphicsCache displayedGraphicCache = GraphicsCache.FindByController(this.Data, false, true);			
			var graphicSettingVm = ViewModelFactory.DefaultFactory.Get<GraphicSettingsViewModel>();
			// The id is padded to three digits, so controller 7 is named "CTRL:007".
			graphicSettingVm.ItemName = string.Format("CTRL:{0:000}", selectedController.ControllerId);
			graphicSettingVm.GraphicCache = displayedGraphicCache;
			graphicSettingVm.ShowDialog(dialogOwner);		
		}
		protected void ViewLayout()
		{
			var CachedgraphicsFile = GraphicsCache.FindByController(this.Data, true, false);
			// When no cache is found, an empty path is passed on. Whenever ViewImageFile returns
			// false, its error message is shown as a warning.
			var graphicsFile = CachedgraphicsFile != null ? CachedgraphicsFile.GraphicsFile : string.Empty;
			string errorMessage;
			if (!FileHelper.ViewImageFile(graphicsFile, out errorMessage))
			{
				var dialogOwner = ViewModelFactory.DefaultFactory.MainView;
				MessageServiceHelper.DefaultService.ShowWarning(dialogOwner, errorMessage);
			}
		}

		protected bool CanExecute()
		{
			// Returns false while an import or export is running on the shared view model.
			return !(this._DatabaseImportVM.IsBusy);
		}

        private void CurrentProgressStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to the IsBusy property, and only once it has become false. At that point
            // it restores the main progress tracker and removes the stored handler.
            if (e.PropertyName == "IsBusy")
            {
                if (null != this._DatabaseImportVM && !this._DatabaseImportVM.IsBusy)
                {
                    var mainViewModel = ViewModelFactory.DefaultFactory.Get<MainViewModel>();
                    mainViewModel.RemoveCustomProgressTracker();
                    this._DatabaseImportVM.PropertyChanged -= eventHandler;
                }
            }
        }
		#endregion
		/// <summary>
		/// Compares only ControllerId, not SiteId. Returns true when the given controller has the
		/// same id as this node's controller.
		/// </summary>
		public override bool RemoveController(ControllerInfo controller)
		{
			if (this.Data.ControllerId == controller.ControllerId)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Used by NetworkTreeViewMaster while a sync or upgrade is queued. It saves the children,
		/// shows the reloading icon, hides the children, records the status and disables the node.
		/// </summary>
		public void Disable(ControllerAvailability status)
		{
			_TempChildren = this.Children;
			Icon = "/images/reloading.gif";
			Children = null;
			Availability = status;
			IsEnabled = false;

		}

		/// <summary>
		/// Puts back the children saved by the latest Disable. It resets the icon from the
		/// controller's offline flag and marks the controller Available.
		/// </summary>
		public void Enable()
		{
            Icon = GetActiveIcon();
			Children = _TempChildren;
			Availability = ControllerAvailability.Available;
			IsEnabled = true;
		}

		private void OnControllerInfoUpdated(int originalControllerId, ControllerInfo controller)
		{
			if (originalControllerId == Data.ControllerId)
			{
				string ipAddress = string.IsNullOrEmpty(controller.IPAddress) ? " - " : controller.IPAddress;
				string model = string.IsNullOrEmpty(controller.Model) ? " - " : controller.Model;
				Label = string.Format("{0:000}/{1}/{2}", controller.ControllerId, ipAddress, model);
			}
		}

		/// <summary>
		/// Empty values become " - ". For example, controller 7 with no IP address and no model
		/// gives "007/ - / - ".
		/// </summary>
		protected string GenerateLabel(ControllerInfo controller)
		{
			string ipAddress = string.IsNullOrEmpty(controller.IPAddress) ? " - " : controller.IPAddress;
			string model = string.IsNullOrEmpty(controller.Model) ? " - " : controller.Model;
			return string.Format("{0:000}/{1}/{2}", controller.ControllerId, ipAddress, model);
		}

		/// <summary>
		/// Only IPAddress triggers a new label. A change to Model does not update the label here.
		/// </summary>
		private void Handler(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			if(propertyChangedEventArgs.PropertyName == "IPAddress")
			{
				Label = GenerateLabel(Data);
			}
		}

		/// <summary>
		/// Clears IsOffline on the ControllerInfo instance this node holds and swaps the icon. The
		/// label is left as it is.
		/// </summary>
		public void MarkControllerAsOnline()
		{
			if (Data != null)
			{
				Data.IsOffline = false;
				Icon = GetActiveIcon();
			}
		}

		private string GetActiveIcon()
		{
			// Uses the offline icon only when Data is present and offline.
			return (Data != null && Data.IsOffline) ? "/images/controller_offline.png":"/images/controller_ico.png";
		}
	}
}
