using System;
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Input;
using Lorsalix.App.Common;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;
using RenleLio;

namespace DaliBuilding.Applications.ViewModels
{
	/// <summary>
	/// Exported through MEF so the dialog can be composed with its view injected through the
	/// importing constructor.
	/// </summary>
	[Export]
	public class DeviceScanViewModel : ActivatableViewModel<IDeviceScanView>, IHelpContextSensitiveViewModel
	{
		#region Initialization
		private ICommand _StartScanCommand;
		private ICommand _CancelCommand;
		private byte _UserDefinedStartAddress;
		private byte _UserDefinedStartAddressExtended;
		private byte _UserDefinedEndAddress;
		private byte _UserDefinedEndAddressExtended;
		private bool _ShouldScanAllAddress;
		private bool _FastScan;
		private bool _VersionExtendedScan;
		private DeviceBusType _SelectedBus;
		#endregion

		#region Constructor
		[ImportingConstructor]
		public DeviceScanViewModel(IDeviceScanView view)
			: base(view)
		{
			// Seeds the user range before any binding reads it, so the range fields start at 0x00
			// to 0x3F and extended 0x00 to 0x14 rather than all zero.
			UpdateDefaultAddressRange();
		}
		#endregion

		#region Properties / Commands
		public System.Int32 HelpContextId
		{
			get { return 21381; }
		}
		public ICommand StartScanCommand
		{
			get { return _StartScanCommand; }
			set
			{
				if (_StartScanCommand != value)
				{
					_StartScanCommand = value;
					RaisePropertyChanged(() => StartScanCommand);
				}
			}
		}
		public ICommand CancelCommand
		{
			get { return _CancelCommand; }
			set
			{
				if (_CancelCommand != value)
				{
					_CancelCommand = value;
					RaisePropertyChanged(() => CancelCommand);
				}
			}
		}

		public ICommand ViewHelpCommand
		{
			get { return ViewModelFactory.DefaultFactory.MainViewModelInstance.ViewHelpCommand; }
		}

		/// <summary>
		/// Returns the Start address used for the scan.
		/// </summary>
		public byte StartAddress
		{
			// When every address is scanned the user range is ignored, so the scan always spans
			// 0x00 to 0x3F whatever the user typed.
			get { return _ShouldScanAllAddress ? (byte)0x00 : _UserDefinedStartAddress; }
		}
		/// <summary>
		/// Returns the End address used for the scan.
		/// </summary>
		public byte EndAddress
		{
			get { return _ShouldScanAllAddress ? (byte)0x3F : _UserDefinedEndAddress; }
		}
		/// <summary>
		/// Returns the Start Extended Address used for the scan.
		/// </summary>
		public byte StartAddressExtended
		{
			get { return _ShouldScanAllAddress ? (byte)0x00 : _UserDefinedStartAddressExtended; }
		}
		/// <summary>
		/// Returns the End Extended Address used for the scan.
		/// </summary>
		public byte EndAddressExtended
		{
			// Extended end is 0x3F here although the user default is 0x14, so scanning all
			// addresses covers 64 extended addresses, not 21.
			get { return _ShouldScanAllAddress ? (byte)0x3F : _UserDefinedEndAddressExtended; }
		}
		public DeviceBusType SelectedBus
		{
			get { return _SelectedBus; }
			set
			{
				if (_SelectedBus != value)
				{
					_SelectedBus = value;
					RaisePropertyChanged(() => SelectedBus);
					// Both limit flags depend on the bus, so bindings must be told they changed
					// whenever the bus changes.
					RaisePropertyChanged(() => ShouldLimitExtended);
					RaisePropertyChanged(() => ShouldLimitNonExtended);
				}
			}
		}
		/// <summary>
		/// Returns the user defined starting address of the scan.
		/// </summary>
		public byte UserDefinedStartAddress
		{
			get { return _UserDefinedStartAddress; }
			set
			{
				if (_UserDefinedStartAddress != value)
				{
					_UserDefinedStartAddress = value;
					RaisePropertyChanged(() => UserDefinedStartAddress);
				}
			}
		}
		/// <summary>
		/// Returns the user defined starting extended address of the scan.
		/// </summary>
		public byte UserDefinedStartAddressExtended
		{
			get { return _UserDefinedStartAddressExtended; }
			set
			{
				if (_UserDefinedStartAddressExtended != value)
				{
					_UserDefinedStartAddressExtended = value;
					RaisePropertyChanged(() => UserDefinedStartAddressExtended);
				}
			}
		}
		/// <summary>
		/// Returns the user defined ending address of the scan.
		/// </summary>
		public byte UserDefinedEndAddress
		{
			get { return _UserDefinedEndAddress; }
			set
			{
				if (_UserDefinedEndAddress != value)
				{
					_UserDefinedEndAddress = value;
					RaisePropertyChanged(() => UserDefinedEndAddress);
				}
			}
		}
		/// <summary>
		/// Returns the user defined ending extended address of the scan.
		/// </summary>
		public byte UserDefinedEndAddressExtended
		{
			get { return _UserDefinedEndAddressExtended; }
			set
			{
				if (_UserDefinedEndAddressExtended != value)
				{
					_UserDefinedEndAddressExtended = value;
					RaisePropertyChanged(() => UserDefinedEndAddressExtended);
				}
			}
		}
		/// <summary>
		/// Returns true if the scan should be done for all addresses (0-63).
		/// </summary>
		public bool ShouldScanAllAddress
		{
			get { return _ShouldScanAllAddress; }
			set
			{
				if (_ShouldScanAllAddress != value)
				{
					_ShouldScanAllAddress = value;
					RaisePropertyChanged(() => ShouldScanAllAddress);
					// The limit flags also depend on this flag, so they are raised here too or the
					// range controls would stay stale.
					RaisePropertyChanged(() => ShouldLimitExtended);
					RaisePropertyChanged(() => ShouldLimitNonExtended);
				}
			}
		}
		/// <summary>
		/// Returns true if the scan should be limited to extended addresses
		/// </summary>
		public bool ShouldLimitExtended
		{
			// Extended limits apply unless scanning all addresses or the bus is purely standard,
			// so a bus of any other type shows both ranges.
			get { return !_ShouldScanAllAddress && _SelectedBus != DeviceBusType.Standard; }
		}
		/// <summary>
		/// Returns true if the scan should be limited to non-extended addresses
		/// </summary>
		public bool ShouldLimitNonExtended
		{
			get { return !_ShouldScanAllAddress && _SelectedBus != DeviceBusType.Extended; }
		}
		/// <summary>
		/// Returns true if scan should be fast
		/// </summary>
		public bool FastScan
		{
			get { return _FastScan; }
			set
			{
				if (_FastScan != value)
				{
					_FastScan = value;
					RaisePropertyChanged(() => FastScan);
				}
			}
		}

		public bool VersionExtendedScan
		{
			get
			{
				return _VersionExtendedScan;
			}
			set
			{
				if(_VersionExtendedScan!=value)
				{
					_VersionExtendedScan=value;
					RaisePropertyChanged(() => VersionExtendedScan);
				}
			}
		}

		#endregion

		/// <summary>
		/// Only cancel is wired here; the start command stays null until something outside this
		/// class assigns it.
		/// </summary>
		protected override void WireCommands()
		{
			CancelCommand = new DelegateCommand(Hide);
		}

		#region Public Functions
		public void ShowDialog(object owner)
		{
			// The help context is swapped in before showing the modal dialog so help opened from
			// it targets this page; Hide clears it.
			HelpFileServiceHelper.DefaultService.SetTemporaryContextId(this.HelpContextId);
			this.ViewCore.ShowDialog(owner);
		}

		public void Hide()
		{
			HelpFileServiceHelper.DefaultService.ClearTemporaryContextId();
			this.ViewCore.Hide();
		}
		#endregion

		/// <summary>
		/// Defaults are assigned through the properties, so each change raises its notification;
		/// values already equal raise nothing.
		/// </summary>
		protected void UpdateDefaultAddressRange()
		{
			UserDefinedStartAddress = 0x00;
			UserDefinedStartAddressExtended = 0x00;
			UserDefinedEndAddress = 0x3F;
			// The extended default end is 0x14 (20), giving 21 addresses, unlike the normal end of
			// 0x3F (63).
			UserDefinedEndAddressExtended = 0x14;
		}
	}
}
