/*
 * Drives the settings editor for one switch device: UpdateSwitch loads a point, its switch data
 * and its slave flags, then fans the switch's first four profiles out to four profile view models
 * made in the constructor. RefreshConfigurableStatus turns the switch model, IsSlaveSwitch and
 * ConfiguredSlaveType into LED and rotary flags pushed onto every profile view model, so it must
 * run after any of those inputs change. Commands open one shared sequence dialog or advanced
 * dialog, each filled from the edited switch just before it is shown. A weak listener on the
 * edited switch mirrors its IsDirty into this view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;
using Lorsalix.App.Common;
using Dali.Data;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class SwitchSettingsViewModel : ViewModel<ISwitchSettingsView>
	{
		private string _Caption;
		private bool _IsMultipleSwitch;
		private bool _Enabled;
		private SwitchSlaveType _ConfiguredSlaveType;
		private bool _IsSlaveSwitch;

		private DataModel<Point> _PointParent;
		private DataModel<ECDSwitch> _EditedSwitch;

		private IList<SwitchProfileSettingsViewModel> _SwitchProfiles;

		private SwitchProfileSettingsViewModel _ActiveSwitchProfile;
		private bool _IsAdvancedTimingSupported;

		private SwitchAdvancedSettingsViewModel _SwitchAdvancedSettingsVM;
		private SwitchSequenceSettingsViewModel _SwitchSequenceSettingsVM;

		private ICommand _EditUserSequence1Command;
		private ICommand _EditUserSequence2Command;
		private ICommand _ShowAdvancedCommand;

		[ImportingConstructor]
		public SwitchSettingsViewModel(ISwitchSettingsView view) : base(view)
		{
			// The sequence and advanced dialog view models are made once here and reused for every
			// switch, which is why the edit methods reset their title, model and help id on each
			// opening.
			this._SwitchSequenceSettingsVM = ViewModelFactory.DefaultFactory.Get<SwitchSequenceSettingsViewModel>();
			this._SwitchAdvancedSettingsVM = ViewModelFactory.DefaultFactory.Get<SwitchAdvancedSettingsViewModel>();
			// Profile view models must exist before WireCommands and before any UpdateSwitch call,
			// which indexes into this list.
			this.CreateVMforProfiles();
			
			this.WireCommands();
		}


		#region Properties

		public string Caption
		{
			get { return this._Caption; }
			set
			{
				if (this._Caption != value)
				{
					this._Caption = value;
					this.RaisePropertyChanged(() => this.Caption);
				}
			}
		}

		public bool IsMultipleSwitch
		{
			get { return this._IsMultipleSwitch; }
			set
			{
				if (this._IsMultipleSwitch != value)
				{
					this._IsMultipleSwitch = value;
					this.RaisePropertyChanged(() => this.IsMultipleSwitch);
				}
			}
		}

		public bool Enabled
		{
			get { return this._Enabled; }
			set
			{
				if (this._Enabled != value)
				{
					this._Enabled = value;
					this.RaisePropertyChanged(() => this.Enabled);
				}
			}
		}

		public SwitchSlaveType ConfiguredSlaveType
		{
			get { return this._ConfiguredSlaveType; }
			protected set
			{
				if (this._ConfiguredSlaveType != value)
				{
					this._ConfiguredSlaveType = value;
					this.RaisePropertyChanged(() => this.ConfiguredSlaveType);
				}
			}
		}

		public bool IsSlaveSwitch
		{
			get { return this._IsSlaveSwitch; }
			set
			{
				if (this._IsSlaveSwitch != value)
				{
					this._IsSlaveSwitch = value;
					this.RaisePropertyChanged(() => this.IsSlaveSwitch);
				}
			}
		}

		public DataModel<Point> PointParent
		{
			get { return this._PointParent; }
			protected set
			{
				if (this._PointParent != value)
				{
					this._PointParent = value;
					this.RaisePropertyChanged(() => this.PointParent);
				}
			}
		}

		public DataModel<ECDSwitch> EditedSwitch
		{
			get { return this._EditedSwitch; }
			protected set
			{
				if (this._EditedSwitch != value)
				{
					this._EditedSwitch = value;
					this.RaisePropertyChanged(() => this.EditedSwitch);
				}
			}
		}

		public IList<SwitchProfileSettingsViewModel> SwitchProfiles
		{
			get { return this._SwitchProfiles; }
			protected set
			{
				if (this._SwitchProfiles != value)
				{
					this._SwitchProfiles = value;
					this.RaisePropertyChanged(() => this.SwitchProfiles);
				}
			}
		}

		public ICommand EditUserSequence1Command
		{
			get { return this._EditUserSequence1Command; }
			set
			{
				if (this._EditUserSequence1Command != value)
				{
					this._EditUserSequence1Command = value;
					this.RaisePropertyChanged(() => this.EditUserSequence1Command);
				}
			}
		}

		public ICommand EditUserSequence2Command
		{
			get { return this._EditUserSequence2Command; }
			set
			{
				if (this._EditUserSequence2Command != value)
				{
					this._EditUserSequence2Command = value;
					this.RaisePropertyChanged(() => this.EditUserSequence2Command);
				}
			}
		}

        public ICommand ShowAdvancedCommand
        {
            get { return this._ShowAdvancedCommand; }
            set
            {
                if (this._ShowAdvancedCommand != value)
                {
                    this._ShowAdvancedCommand = value;
                    this.RaisePropertyChanged(() => this.ShowAdvancedCommand);
                }
            }
        }

		/// <summary>
		/// Write-only: the value is only forwarded to the shared sequence dialog view model, and
		/// nothing is stored or raised here.
		/// </summary>
		public SwitchDelayConfig DelayConfigMode
		{
			set
			{
				if (this._SwitchSequenceSettingsVM != null)
				{
					this._SwitchSequenceSettingsVM.DelayConfigMode = value;
				}
			}
		}

		public bool IsAdvancedTimingSupported
		{
			get { return this._IsAdvancedTimingSupported; }
			set
			{
				if (this._IsAdvancedTimingSupported != value)
				{
					this._IsAdvancedTimingSupported = value;
					this.RaisePropertyChanged(() => this.IsAdvancedTimingSupported);
				}
			}
		}

		#endregion

		/// <summary>
		/// Builds up to four profile view models captioned "Profile 1" to "Profile 4"; a null from
		/// the factory is skipped, so the list can end up shorter than four. Every profile gets the
		/// same command, so EditProfileSequence works out which profile is meant from
		/// ActiveSwitchProfile rather than from the command.
		/// </summary>
		protected void CreateVMforProfiles()
		{
			this._SwitchProfiles = new List<SwitchProfileSettingsViewModel>();

			for (var i = 0; i < 4; i++)
			{
				SwitchProfileSettingsViewModel svm = ViewModelFactory.DefaultFactory.Get<SwitchProfileSettingsViewModel>();
				if (svm != null)
				{
					svm.Caption = string.Format("Profile {0}", i + 1);
					svm.EditProfileSequenceCommand = new DelegateCommand(this.EditProfileSequence);
					this._SwitchProfiles.Add(svm);
				}
			}
		}
		/// <summary>
		/// The old listener is removed first so that a switch edited earlier can no longer push its
		/// IsDirty into this view model. The slave flags are set before RefreshConfigurableStatus
		/// because it reads IsSlaveSwitch.
		/// </summary>
		public void UpdateSwitch(DataModel<Point> parent, DataModel<ECDSwitch> ecdSwitch, bool isMultipleSwitch, bool isSlaveSwitch)
		{
			// Remove previous event listener from SwitchModel
			if (this._EditedSwitch != null)
			{
				base.RemoveWeakEventListener(this._EditedSwitch, this.Switch_PropertyChanged);
			}

			this.IsMultipleSwitch = isMultipleSwitch;
			this.IsSlaveSwitch = isSlaveSwitch;
			this._PointParent = parent;
			this._EditedSwitch = ecdSwitch;
			this._SwitchSequenceSettingsVM.DelayConfigMode = this._EditedSwitch.Data.GetDelayConfigMode();

			this.RefreshConfigurableStatus();

			// Update Switch Profiles within ECDSwitch
			ecdSwitch.SuspendTracking();
			// Only min(Count, 4) profiles are loaded: a switch with 6 profiles fills all four view
			// models, one with 2 fills only the first two and leaves the others as they were. Each
			// profile gets a new DataModel wrapper, and the updates sit between SuspendTracking
			// and ResumeTracking on the switch model.
			for (var i = 0; i < ecdSwitch.Data.Profiles.Count() && i < 4; i++)
			{
				ECDSwitchProfile profileData = ecdSwitch.Data.Profiles[i];
				DataModel<ECDSwitchProfile> profileModel = new DataModel<ECDSwitchProfile>(profileData);
				SwitchProfileSettingsViewModel svm = this._SwitchProfiles[i];
				svm.UpdateSwitchProfile(parent, ecdSwitch, profileModel, false);
			}

			ecdSwitch.ResumeTracking();

			//Notify this view model if there is any change made to the switch
			base.AddWeakEventListener(this._EditedSwitch, this.Switch_PropertyChanged);
		}

		/// <summary>
		/// Example: a Switch model that is not a slave gets LED on and rotary off; a slave set to
		/// ROTARY_CONTROL gets LED off and rotary on; a slave set to STANDALONE gets LED on. With
		/// no edited switch both flags stay false, and they are still written to every profile.
		/// </summary>
		protected void RefreshConfigurableStatus()
		{
			bool isLedApplicable = false;
			bool isRotarySwitch = false;

			if (this._EditedSwitch != null)
			{
				// LED Indicator is only configurable/applicable to switch with multiprofile feature only
				DeviceModel? model = this._EditedSwitch.Data.Model;
				// LED is enabled only for the Switch model, and then only when the switch is not a
				// slave or its slave type is STANDALONE.
				isLedApplicable = (model == DeviceModel.Switch &&
				                   (model != null && (!this.IsSlaveSwitch ||
				                                      (this.ConfiguredSlaveType == SwitchSlaveType.STANDALONE))));

				// Rotary Switch is only configurable/applicable to material that is a slave and has the slave type of rotary
				isRotarySwitch = (this.IsSlaveSwitch && this.ConfiguredSlaveType == SwitchSlaveType.ROTARY_CONTROL);
			}

			foreach (var ecdSvm in this._SwitchProfiles)
			{
				ecdSvm.IsLEDApplicable = isLedApplicable;
				ecdSvm.IsRotarySwitch = isRotarySwitch;
			}
		}

		/// <summary>
		/// Only "IsDirty" changes are handled; the switch's dirty state is copied here and
		/// re-raised so the view can bind to it, and all other property names are ignored.
		/// </summary>
		private void Switch_PropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			if (propertyChangedEventArgs.PropertyName == "IsDirty")
			{
				DataModel<ECDSwitch> model = sender as DataModel<ECDSwitch>;
				if (model != null)
				{
					this.IsDirty = model.IsDirty;
					this.RaisePropertyChanged(()=>this.IsDirty);
				}
			}
		}

		public bool IsActive
		{
			get { return this._EditedSwitch == null; }
		}

		public void Deactivate()
		{
			this.IsMultipleSwitch = false;
			this._EditedSwitch = null;
		}

		//
		// Profile handling
		//

		public SwitchProfileSettingsViewModel ActiveSwitchProfile
		{
			get { return this._ActiveSwitchProfile; }
			set
			{
				if (this._ActiveSwitchProfile != value)
				{
					this._ActiveSwitchProfile = value;
					this.RaisePropertyChanged(() => this.ActiveSwitchProfile);
				}
			}
		}

		protected void WireCommands()
		{
			this._EditUserSequence1Command = new DelegateCommand(this.EditUserSequence1);
			this._EditUserSequence2Command = new DelegateCommand(this.EditUserSequence2);
			this._ShowAdvancedCommand = new DelegateCommand(this.ShowAdvanced);
		}

		/// <summary>
		/// User sequence 1 is index 0 of UserSequences; if the switch has none,
		/// GetUserSequenceModel returns null and the dialog opens with no selected model.
		/// </summary>
		protected void EditUserSequence1()
		{
			this._SwitchSequenceSettingsVM.Title = "Edit User Sequence 1";
			this._SwitchSequenceSettingsVM.SelectedSequenceModel = this.GetUserSequenceModel(0);
		    this._SwitchSequenceSettingsVM.HelpContextId = 21982;
			
            var mainView = ViewModelFactory.DefaultFactory.MainView;
			this._SwitchSequenceSettingsVM.ShowDialog(mainView);
		}

		protected void EditUserSequence2()
		{
			this._SwitchSequenceSettingsVM.Title = "Edit User Sequence 2";
			this._SwitchSequenceSettingsVM.SelectedSequenceModel = this.GetUserSequenceModel(1);
            this._SwitchSequenceSettingsVM.HelpContextId = 21982;

            var mainView = ViewModelFactory.DefaultFactory.MainView;
            this._SwitchSequenceSettingsVM.ShowDialog(mainView);
		}

		/// <summary>
		/// Does nothing while no profile is active; otherwise wraps that profile's sequence in a
		/// new DataModel and opens the shared sequence dialog over the main view.
		/// </summary>
		protected void EditProfileSequence()
		{
			if (this._ActiveSwitchProfile != null)
			{
				ECDSequence sequenceData = this._ActiveSwitchProfile.SwitchProfileEdited.Data.Sequence;
				this._SwitchSequenceSettingsVM.Title = "Edit Profile Sequence";
				this._SwitchSequenceSettingsVM.SelectedSequenceModel = new DataModel<ECDSequence>(sequenceData);
                this._SwitchSequenceSettingsVM.HelpContextId = 21984;

                var mainView = ViewModelFactory.DefaultFactory.MainView;
                this._SwitchSequenceSettingsVM.ShowDialog(mainView);
			}
		}

		/// <summary>
		/// Hands the point, the switch model and a new wrapper around the switch's Timing to the
		/// advanced dialog before showing it, so the dialog always works on the switch loaded by
		/// the latest UpdateSwitch.
		/// </summary>
		protected void ShowAdvanced()
		{
			var switchTiming = this._EditedSwitch.Data.Timing;
			this._SwitchAdvancedSettingsVM.PointParent = this._PointParent;
			this._SwitchAdvancedSettingsVM.SwitchModel = this._EditedSwitch;
			this._SwitchAdvancedSettingsVM.SwitchTimingModel = new DataModel<ECDSwitchTiming>(switchTiming);

			var mainView = ViewModelFactory.DefaultFactory.MainView;
			this._SwitchAdvancedSettingsVM.ShowDialog(mainView);
		}

		/// <summary>
		/// The count check needs userSequenceNo + 1 entries, so index 1 requires at least two user
		/// sequences; a null list, a short list or no edited switch all give null.
		/// </summary>
		protected DataModel<ECDSequence> GetUserSequenceModel(int userSequenceNo)
		{
			if (this._EditedSwitch != null)
			{
				var sequenceData = this._EditedSwitch.Data.UserSequences;
				if (sequenceData != null && sequenceData.Count >= userSequenceNo + 1)
				{
					return new DataModel<ECDSequence>(sequenceData[userSequenceNo]);
				}
			}
			return null;
		}

		public void ActivateDefaultTab()
		{
			this.ViewCore.ActivateDefaultTab();
		}

		/// <summary>
		/// ConfiguredSlaveType is set before the refresh because RefreshConfigurableStatus reads
		/// it; Enabled is true for every slave type except NONE.
		/// </summary>
		public void ConfigureSlaveSettings(SwitchSlaveType selectedSlaveSwitchType)
		{
			this.ConfiguredSlaveType = selectedSlaveSwitchType;
			this.Enabled = selectedSlaveSwitchType != SwitchSlaveType.NONE;
			RefreshConfigurableStatus();
		}
	}
}
