/*
 * Backs a dialog for adding one device to a DALI line: the user picks a bus type, a line, a device
 * model and a free short address, and the view model turns those choices into a new Point. A
 * caller passes in the existing devices through Update. Update filters them to the selected line
 * and bus type, works out which of the 64 addresses are still free and selects the lowest.
 * Changing SelectedLine or SelectedBusType reruns that filtering, and a bus type change also swaps
 * the model list. After a device is made, NotifyDeviceCreated moves the selection to the next free
 * address above it, and GetNewDeviceConfiguration builds the device from the current choices.
 */
namespace DaliBuilding.Applications.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Waf.Applications;
    using System.Windows.Input;

    using Dali.Common;
    using Dali.Data;

    using DaliBuilding.Applications.Common;
    using DaliBuilding.Applications.Views;

    using Lorsalix.App.Common;
    using DeviceType = Lorsalix.App.DALI.Common.DeviceType;

    [Export]
    public class CreateNewDeviceViewModel : ActivatableViewModel<ICreateNewDeviceView>, IHelpContextSensitiveViewModel
    {
        #region Manage View Properties
        /// <summary>
        /// All devices last passed to Update, across both lines and both bus types. It is null
        /// until Update runs, and while it is null no filtering or address list is computed.
        /// </summary>
        private IList<Point> _ExistingDevices;

        /// <summary>
        /// Subset of _ExistingDevices on the selected line whose IsExtended flag matches the
        /// selected bus type; only these devices count as occupying an address.
        /// </summary>
        private IList<Point> _FilteredExistingDevices;
        /// <summary>
        /// Free addresses, stored as pairs whose key and value are both the address.
        /// </summary>
        private IList<KeyValuePair<byte, byte>> _AvailableAddressOptions;

        /// <summary>
        /// Holds either a value from the enhanced list, which GetNewDeviceConfiguration stores as
        /// gtin, or a DeviceType value cast to int when the bus type is not Dali.
        /// </summary>
        private int _SelectedDeviceTypeId;
        private DaliLine _SelectedLine;
        private byte _SelectedAddress;
        private DeviceBusType _SelectedBusType;
        private bool _FreeAddressAvailable;
        private IList<KeyValuePair<string, int>> _DeviceModelOptions;
        /// <summary>
        /// Model choices offered when the bus type is Dali.
        /// </summary>
        private readonly IList<KeyValuePair<string, int>> _EnhancedTypesOptions;
        /// <summary>
        /// Model choices for any other bus type; each value is a DeviceType member cast to int.
        /// </summary>
        private readonly IList<KeyValuePair<string, int>> _NonEnhancedTypesOptions;
        #endregion

        #region Manage Commands
        private ICommand _CreateNewCommand;
        private ICommand _CancelCommand;
        #endregion

        [ImportingConstructor]
        public CreateNewDeviceViewModel(
            ICreateNewDeviceView view) :
            base(view)
        {
            this._EnhancedTypesOptions =
    new List<KeyValuePair<string, int>>
    {
        new KeyValuePair<string, int>("Master-Switch (DCDAL31M2PB)",
            46204022),
        new KeyValuePair<string, int>("Switch (DCDAL31M)",
            46204004),
        new KeyValuePair<string, int>(
            string.Format("{0} (DCDAL31MOD)", DeviceModelHelper.GetDescription(DeviceModel.SensorPIR)),
            46204020),
        new KeyValuePair<string, int>(
            string.Format("{0}  (DCDALMS360)", DeviceModelHelper.GetDescription(DeviceModel.Sensor)),
            46204006),
        new KeyValuePair<string, int>(
            string.Format("{0}  (DCDAL31MPE)", DeviceModelHelper.GetDescription(DeviceModel.SensorPE)),
            46204021),
        new KeyValuePair<string, int>("DC0402 (DCDALIO-0402)",
            46204008)
    };

            this._NonEnhancedTypesOptions =
                new List<KeyValuePair<string, int>>
                    {
                        new KeyValuePair<string, int>("Fluorescent",
                                                      (int)DeviceType.DT_FLUORESCENT),
                        new KeyValuePair<string, int>("Emergency",
                                                      (int)DeviceType.DT_EMERGENCY),
                        new KeyValuePair<string, int>("Discharge",
                                                      (int)DeviceType.DT_DISCHARGE),
                        new KeyValuePair<string, int>("Halogen",
                                                      (int)DeviceType.DT_HALOGEN),
                        new KeyValuePair<string, int>("Incandescent",
                                                      (int)DeviceType.DT_INCANDESCENT),
                        new KeyValuePair<string, int>("Converter",
                                                      (int)DeviceType.DT_CONVERTER),
                        new KeyValuePair<string, int>("LED",
                                                      (int)DeviceType.DT_LED)
                    };

            // Set default values to all the option properties
            this._DeviceModelOptions = this._EnhancedTypesOptions;
            this._SelectedBusType = DeviceBusType.Dali;
            // Matches the first enhanced entry, so the default selection is the head of the
            // default list. The SelectedBusType setter applies the same rule whenever the list is
            // swapped.
            this._SelectedDeviceTypeId = 46204022;
        }

        #region IHelpContextSensitiveViewModel Members

        public int HelpContextId
        {
            get { return 21383;}
        }

        #endregion

        #region Manage Specific Commands

        public ICommand CreateNewCommand
        {
            get { return this._CreateNewCommand; }
            set
            {
                if (this._CreateNewCommand != value)
                {
                    this._CreateNewCommand = value;
                    this.RaisePropertyChanged(() => this.CreateNewCommand);
                }
            }
        }

        public ICommand CancelCommand
        {
            get { return this._CancelCommand; }
            set
            {
                if (this._CancelCommand != value)
                {
                    this._CancelCommand = value;
                    this.RaisePropertyChanged(() => this.CancelCommand);
                }
            }
        }

        /// <summary>
        /// Forwards the main view model's help command rather than keeping one of its own.
        /// </summary>
        public ICommand ViewHelpCommand
        {
            get { return ViewModelFactory.DefaultFactory.MainViewModelInstance.ViewHelpCommand; }
        }

        #endregion

        #region Manage View Properties

        public IList<Point> ExistingDevices
        {
            get { return this._ExistingDevices; }
            protected set
            {
                if (this._ExistingDevices != value)
                {
                    this._ExistingDevices = value;
                    this.RaisePropertyChanged(() => this.ExistingDevices);
                }
            }
        }

        public IList<Point> FilteredExistingDevices
        {
            get { return this._FilteredExistingDevices; }
            protected set
            {
                if (this._FilteredExistingDevices != value)
                {
                    this._FilteredExistingDevices = value;
                    this.RaisePropertyChanged(() => this.FilteredExistingDevices);
                }
            }
        }

        public IList<KeyValuePair<string, DaliLine>> LineOptions
        {
            get
            {
                // Builds a new list on every read, offering only the two lines listed.
                return new List<KeyValuePair<string, DaliLine>>
                           {
                               new KeyValuePair<string, DaliLine>(
                                   "Line A", DaliLine.LineA),
                               new KeyValuePair<string, DaliLine>("Line B",
                                                                  DaliLine.LineB)
                           };
            }
        }

        public int SelectedDeviceTypeId
        {
            get { return this._SelectedDeviceTypeId; }
            set
            {
                if (this._SelectedDeviceTypeId != value)
                {
                    this._SelectedDeviceTypeId = value;
                    this.RaisePropertyChanged(() => this.SelectedDeviceTypeId);
                }
            }
        }

        public DaliLine SelectedLine
        {
            get { return this._SelectedLine; }
            set
            {
                if (this._SelectedLine != value)
                {
                    this._SelectedLine = value;
                    this.RaisePropertyChanged(() => this.SelectedLine);
                    // The free addresses depend on the line, so they are rebuilt as soon as the
                    // line changes.
                    this.FilterExistingDeviceList();
                }
            }
        }

        public byte SelectedAddress
        {
            get { return this._SelectedAddress; }
            set
            {
                if (this._SelectedAddress != value)
                {
                    this._SelectedAddress = value;
                    this.RaisePropertyChanged(() => this.SelectedAddress);
                }
            }
        }

        public DeviceBusType SelectedBusType
        {
            get { return this._SelectedBusType; }
            set
            {
                if (this._SelectedBusType != value)
                {
                    this._SelectedBusType = value;
                    this.RaisePropertyChanged(() => this.SelectedBusType);
                    // The model list is swapped before the id is reset, so the new id is always
                    // the head of the list now shown. For example, switching away from Dali
                    // selects the fluorescent DeviceType value. Filtering runs last because the
                    // IsExtended match depends on the bus type.
                    this.DeviceModelOptions = this._SelectedBusType == DeviceBusType.Dali
                                                  ? this._EnhancedTypesOptions
                                                  : this._NonEnhancedTypesOptions;
                    this.SelectedDeviceTypeId = this.DeviceModelOptions.First().Value;
                    this.FilterExistingDeviceList();
                }
            }
        }

        /// <summary>
        /// Set only by UpdateAvailableAddressList; it is false when all 64 addresses are taken on
        /// the current line and bus type.
        /// </summary>
        public bool FreeAddressAvailable
        {
            get { return this._FreeAddressAvailable; }
            protected set { this._FreeAddressAvailable = value; }
        }

        public IList<KeyValuePair<string, int>> DeviceModelOptions
        {
            get { return this._DeviceModelOptions; }
            protected set
            {
                if (this._DeviceModelOptions != value)
                {
                    this._DeviceModelOptions = value;
                    this.RaisePropertyChanged(() => this.DeviceModelOptions);
                }
            }
        }

        public IList<KeyValuePair<byte, byte>> AvailableAddressOptions
        {
            get { return this._AvailableAddressOptions; }
            protected set
            {
                if (this._AvailableAddressOptions != value)
                {
                    this._AvailableAddressOptions = value;
                    this.RaisePropertyChanged(() => this.AvailableAddressOptions);
                }
            }
        }

        #endregion

        protected override void WireCommands()
        {
            // Cancel closes the dialog through Hide, which also clears the temporary help context.
            this._CancelCommand = new DelegateCommand(this.Hide);
        }

        public void ShowDialog(object owner)
        {
            // The temporary help context is set before the modal call and is cleared again in
            // Hide.
            HelpFileServiceHelper.DefaultService.SetTemporaryContextId(this.HelpContextId);
            this.ViewCore.ShowDialog(owner);
        }

        public void Hide()
        {
            HelpFileServiceHelper.DefaultService.ClearTemporaryContextId();
            this.ViewCore.Hide();
        }

        /// <summary>
        /// Call this to update the dialog wiht a cycle which has already happened.
        /// </summary>
        /// <param name="selectedLine"></param>
        /// <param name="devices"></param>
        public void Update(DaliLine selectedLine, IList<Point> devices)
        {
            // The field is written directly so that the setter's filtering does not run against
            // the old device list. Filtering then happens once below, after ExistingDevices has
            // been replaced.
            this._SelectedLine = selectedLine;
            this.RaisePropertyChanged(() => this.SelectedLine);
            this.ExistingDevices = devices;
            this.FilterExistingDeviceList();
        }

        /// <summary>
        /// Keeps devices whose IsExtended equals whether the bus is Dali and whose line is the
        /// selected one, then rebuilds the free addresses. For example, bus Dali with Line B keeps
        /// only extended devices on Line B. Nothing happens until a device list has been supplied.
        /// </summary>
        protected void FilterExistingDeviceList()
        {
            if (this._ExistingDevices != null)
            {
                this.FilteredExistingDevices =
                    this._ExistingDevices.Where(d =>
                                                d.IsExtended == (this._SelectedBusType == DeviceBusType.Dali) &&
                                                d.LineType == this._SelectedLine).ToList();

                this.UpdateAvailableAddressList();
            }
        }

        /// <summary>
        /// Scans addresses 0 to 63 and keeps each one that no filtered device uses. For example,
        /// devices at 0, 1 and 3 give options 2, 4, 5 … 63, and 2 is selected. With all 64 taken,
        /// the list is empty, FreeAddressAvailable becomes false and SelectedAddress keeps its old
        /// value. This needs _FilteredExistingDevices, which FilterExistingDeviceList sets first.
        /// </summary>
        protected void UpdateAvailableAddressList()
        {
            IList<KeyValuePair<byte, byte>> options = new List<KeyValuePair<byte, byte>>();

            // The loop stops at 64, so the byte counter never wraps.
            for (byte addr = 0; addr <= 63; addr++)
            {
                int count = this._FilteredExistingDevices.Count(d => d.Address == addr);

                if (count == 0)
                {
                    options.Add(new KeyValuePair<byte, byte>(addr, addr));
                }
            }

            this.AvailableAddressOptions = options;

            this.FreeAddressAvailable = options.Any();
            if (this.FreeAddressAvailable)
            {
                KeyValuePair<byte, byte> firstOption = options[0];
                this.SelectedAddress = firstOption.Key;
            }
        }

        /// <summary>
        /// Refiltering recomputes the free addresses from ExistingDevices and selects the lowest;
        /// then the first free address above the new device replaces it. For example, a device made
        /// at 5 with 0, 6 and 7 free ends with 6 selected. If nothing above 5 is free, 0 stays
        /// selected. newDevice is used only for its address.
        /// </summary>
        public void NotifyDeviceCreated(Point newDevice)
        {
            this.FilterExistingDeviceList();

            // If a devide was created, want the next available address. Strategy is to select the next highest address.
            if ( this.FreeAddressAvailable )
            {
                IList<KeyValuePair<byte, byte>> newOptions =
                    this.AvailableAddressOptions.Where(option => option.Value > newDevice.Address).ToList();

                if (newOptions.Any())
                {
                    byte selectedAddress = newOptions.First().Value;
                    this.SelectedAddress = selectedAddress;
                }
            }
        }

        /// <summary>
        /// An extended device gets the selected id as gtin, and its DeviceType and SwitchCount are
        /// derived from that id. Other devices take the id as DeviceType directly, because the
        /// non-enhanced list holds DeviceType values. Line stores the enum's numeric value as a
        /// short.
        /// </summary>
        public Point GetNewDeviceConfiguration()
        {
            var newDevice = new Point
                                  {
                                      Address = this._SelectedAddress,
                                      IsExtended = this._SelectedBusType == DeviceBusType.Dali,
                                      Line = (short) this._SelectedLine
                                  };

            if (newDevice.IsExtended)
            {
                newDevice.gtin = this._SelectedDeviceTypeId;
                newDevice.DeviceType = CompatibilityHelper.GetDeviceType(this._SelectedDeviceTypeId);
                newDevice.SwitchCount = (short)CompatibilityHelper.GetSwitchCount(this._SelectedDeviceTypeId);
            }
            else
            {
                newDevice.DeviceType = this._SelectedDeviceTypeId;
            }

            return newDevice;
        }
    }
}
