/*
 * Edits one input profile by holding the profile's data model and four child action view models
 * (ParamNo 1 to 4), and pointing those children at the profile's four actions whenever a new
 * profile model is assigned. Assigning ManagedInputProfileModel drives the whole flow: it clears
 * the dirty flag, rewires the children, refreshes the enabled state and the parameter 6/7 labels
 * from the profile's InputType, then subscribes to the profile's property changes. Later profile
 * edits mark this view model dirty and, when InputType changes, rerun the same refreshes. Commands
 * apply a preset template, toggle an advanced-mode flag, or reset the input type to zero.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Windows.Input;
using System.Waf.Foundation;
using Lorsalix.App.Common;
using Dali.Common;
using Dali.Data;
using Dali.LineControllerPrime;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
	/// <summary>
	/// Under MEF's NonShared policy every import creates a new instance instead of sharing one.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class InputProfileViewModel : ViewModel<IInputProfileView>
	{
		#region Fields

		/// <summary>
		/// Must be assigned before ManagedInputProfileModel, because rewiring the action view
		/// models reads its Data.
		/// </summary>
		private DataModel<Input> _ManagedInputModel;
		private DataModel<InputProfile> _ManagedInputProfileModel;
		private bool _IsAdvMode;

		private bool _Enabled;
		private InputProfileActionViewModel _ProfileAction1;
		private InputProfileActionViewModel _ProfileAction2;
		private InputProfileActionViewModel _ProfileAction3;
		private InputProfileActionViewModel _ProfileAction4;
		private string _Param6Desc;
		private string _Param7Desc;
		private bool _IsParam6Applicable;
		private bool _IsParam7Applicable;
		private string _ProfileName;

		// Commands
		private ICommand _ApplyTemplateCommand;
		private ICommand _ToggleAdvModeCommand;
		private ICommand _SetToNoChangeCommand;

		#endregion Fields

		[ImportingConstructor]
		public InputProfileViewModel(IInputProfileView view)
			: base(view)
		{
			// The ParamNo values 1 to 4 line up with InputProfileAction1 to InputProfileAction4,
			// which OnManagedInputProfileChanged assigns to these four children in the same order.
			this._ProfileAction1 = ViewModelFactory.DefaultFactory.Get<InputProfileActionViewModel>();
			this._ProfileAction1.ParamNo = 1;
			this._ProfileAction2 = ViewModelFactory.DefaultFactory.Get<InputProfileActionViewModel>();
			this._ProfileAction2.ParamNo = 2;
			this._ProfileAction3 = ViewModelFactory.DefaultFactory.Get<InputProfileActionViewModel>();
			this._ProfileAction3.ParamNo = 3;
			this._ProfileAction4 = ViewModelFactory.DefaultFactory.Get<InputProfileActionViewModel>();
			this._ProfileAction4.ParamNo = 4;
			// The command fields are filled directly rather than through their setters, so they
			// exist before any binding and raise no change notifications.
			this.WireCommands();


		}

		#region Properties

		public InputProfileActionViewModel ProfileAction1
		{
			get { return this._ProfileAction1; }
			set
			{
				if (this._ProfileAction1 != value)
				{
					this._ProfileAction1 = value;
					this.RaisePropertyChanged(() => this.ProfileAction1);
				}
			}
		}
		public InputProfileActionViewModel ProfileAction2
		{
			get { return this._ProfileAction2; }
			set
			{
				if (this._ProfileAction2 != value)
				{
					this._ProfileAction2 = value;
					this.RaisePropertyChanged(() => this.ProfileAction2);
				}
			}
		}
		public InputProfileActionViewModel ProfileAction3
		{
			get { return this._ProfileAction3; }
			set
			{
				if (this._ProfileAction3 != value)
				{
					this._ProfileAction3 = value;
					this.RaisePropertyChanged(() => this.ProfileAction3);
				}
			}
		}
		public InputProfileActionViewModel ProfileAction4
		{
			get { return this._ProfileAction4; }
			set
			{
				if (this._ProfileAction4 != value)
				{
					this._ProfileAction4 = value;
					this.RaisePropertyChanged(() => this.ProfileAction4);
				}
			}
		}


		public string Param6Desc
		{
			get { return this._Param6Desc; }
			set
			{
				if (this._Param6Desc != value)
				{
					this._Param6Desc = value;
					this.RaisePropertyChanged(() => this.Param6Desc);
				}
			}
		}

		public string Param7Desc
		{
			get { return this._Param7Desc; }
			set
			{
				if (this._Param7Desc != value)
				{
					this._Param7Desc = value;
					this.RaisePropertyChanged(() => this.Param7Desc);
				}
			}
		}

		public bool IsParam6Applicable
		{
			get { return this._IsParam6Applicable; }
			set 
			{
				if (this._IsParam6Applicable != value)
				{
					this._IsParam6Applicable = value;
					this.RaisePropertyChanged(() => this.IsParam6Applicable);
				}
			}
		}

		public bool IsParam7Applicable
		{
			get { return this._IsParam7Applicable; }
			set
			{
				if (this._IsParam7Applicable != value)
				{
					this._IsParam7Applicable = value;
					this.RaisePropertyChanged(() => this.IsParam7Applicable);
				}
			}
		}

		public string ProfileName
		{
			get { return this._ProfileName; }
			set
			{
				if (this._ProfileName != value)
				{
					this._ProfileName = value;
					this.RaisePropertyChanged(() => this.ProfileName);
				}
			}
		}

		public ICommand ApplyTemplateCommand
		{
			get { return this._ApplyTemplateCommand; }
			set
			{
				if (this._ApplyTemplateCommand != value)
				{
					this._ApplyTemplateCommand = value;
					this.RaisePropertyChanged(() => this.ApplyTemplateCommand);
				}
			}
		}

		public ICommand ToggleAdvModeCommand
		{
			get { return this._ToggleAdvModeCommand; }
			set
			{
				if (this._ToggleAdvModeCommand != value)
				{
					this._ToggleAdvModeCommand = value;
					this.RaisePropertyChanged(() => this.ToggleAdvModeCommand);
				}
			}
		}

		public ICommand SetToNoChangeCommand
		{
			get { return this._SetToNoChangeCommand; }
			protected set
			{
				if (this._SetToNoChangeCommand != value)
				{
					this._SetToNoChangeCommand = value;
					this.RaisePropertyChanged(() => this.SetToNoChangeCommand);
				}
			}
		}

		public DataModel<Input> ManagedInputModel
		{
			get { return this._ManagedInputModel; }
			set
			{
				if (this._ManagedInputModel != value)
				{
					this._ManagedInputModel = value;
					this.RaisePropertyChanged(() => this.ManagedInputModel);
				}
			}
		}

		public DataModel<InputProfile> ManagedInputProfileModel
		{
			get { return this._ManagedInputProfileModel; }
			set
			{
				if (_ManagedInputProfileModel != value)
				{
					// The dirty flag is cleared before the swap, so a freshly loaded profile
					// starts clean. Only later property changes on its data set it again.
					this.IsDirty = false;
					DataModel<InputProfile> oldProfile = _ManagedInputProfileModel;
					_ManagedInputProfileModel = value;
					RaisePropertyChanged(() => ManagedInputProfileModel);
					// InputProfileDescription is derived from this model, so the view needs to be
					// told to reread it as well.
					RaisePropertyChanged(() => InputProfileDescription);
					// The previous model is passed along so its property-change listener can be
					// detached before the new one is attached.
					OnManagedInputProfileChanged(oldProfile);

				}
			}
		}

		public bool IsAdvMode
		{
			get { return _IsAdvMode; }
			set
			{
				if (this._IsAdvMode != value)
				{
					this._IsAdvMode = value;
					RaisePropertyChanged(() => IsAdvMode);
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
					RaisePropertyChanged(() => Enabled);
				}
			}
		}

		public string InputProfileDescription
		{
			get
			{
				if (_ManagedInputProfileModel == null)
					return string.Empty;

				// The name is limited to 70 characters before the profile type is appended. For
				// example, a name "Lobby" with type "Key Press" gives "Lobby: Key Press".
				return string.Format("{0}: {1}", FormatHelper.LimitTextLength(_ProfileName, 70), _ManagedInputProfileModel.Data.InputProfileType);
			}
		}	

		#endregion Properties

		/// <summary>
		/// A new list is built on every read. Its first entry pairs a prompt text with NoTemplate,
		/// so the picker has a starting choice that names no real template.
		/// </summary>
		public IList<KeyValuePair<string, InputTemplate>> InputTemplateOptions
		{
			get
			{
				IList<KeyValuePair<string, InputTemplate>> inputTemplates = new List<KeyValuePair<string, InputTemplate>>() {
					new KeyValuePair<string, InputTemplate>("Pick a Template...", InputTemplate.NoTemplate), 
					new KeyValuePair<string, InputTemplate>("Maintained Switch", InputTemplate.MaintainedSwitch),
					new KeyValuePair<string, InputTemplate>("Scene Button", InputTemplate.SceneButton),
					new KeyValuePair<string, InputTemplate>("Toggle Button", InputTemplate.ToggleButton),
					new KeyValuePair<string, InputTemplate>("Single Button Dimmer", InputTemplate.SingleButtonDimmer),
					new KeyValuePair<string, InputTemplate>("Dimmer ON and UP", InputTemplate.DimmerUpDown),
					new KeyValuePair<string, InputTemplate>("Dimmer OFF and DOWN", InputTemplate.DimmerDownUp),
					new KeyValuePair<string, InputTemplate>("Dimmer MIN, OFF, and DOWN", InputTemplate.DimmerMinOffDown),
					new KeyValuePair<string, InputTemplate>("Occupancy Sensor", InputTemplate.OccupancySensor),
					new KeyValuePair<string, InputTemplate>("Light Level Sensor", InputTemplate.LightLevelSensor),
					new KeyValuePair<string, InputTemplate>("Multi Scene Button", InputTemplate.MultiSceneButton)
				};
				return inputTemplates;
			}
		}

		public IList<KeyValuePair<string, Int16>> InputTypeOptions
		{
			get
			{
				IList<KeyValuePair<string, Int16>> inputTypes = new List<KeyValuePair<string, Int16>>();
				Int16 inc = 0;
				foreach (string type in InputProfile.ProfileTypes)
				{
					// Each type's value is its position in InputProfile.ProfileTypes, counted from
					// zero. The first type maps to 0, the second to 1, and so on, which matches
					// the InputType number that RefreshStatus and RefreshParameters read.
					inputTypes.Add(new KeyValuePair<string, Int16>(type, inc++));
				}
				return inputTypes;
			}
		}

		#region Methods

		protected void WireCommands()
		{
			this._ApplyTemplateCommand = new DelegateCommand(this.ApplyTemplate);
			this._ToggleAdvModeCommand = new DelegateCommand(this.ToggleAdvMode);
			this._SetToNoChangeCommand = new DelegateCommand(this.SetToNoChange);
		}


		/// <summary>
		/// The enable flags are updated first, and then the template helper fills the profile and
		/// all four actions. Any exception is discarded, including a param that is not an
		/// InputTemplate. If the helper throws, the flags already changed by UpdateInputTemplate
		/// stay changed.
		/// </summary>
		protected void ApplyTemplate(object param)
		{

			try
			{
				InputTemplate inputTemplate = (InputTemplate)param;
				UpdateInputTemplate(inputTemplate);
				InputProfileTemplateHelper.UseTemplate(inputTemplate, ManagedInputProfileModel.Data,  _ProfileAction1.ManagedInputProfileAction,
					_ProfileAction2.ManagedInputProfileAction, _ProfileAction3.ManagedInputProfileAction, _ProfileAction4.ManagedInputProfileAction);

			}
			catch (Exception) { }
		}

		protected void UpdateInputTemplate(InputTemplate inputTemplateUsed)
		{
			_ProfileAction1.InputTemplateUsed = inputTemplateUsed;
			_ProfileAction2.InputTemplateUsed = inputTemplateUsed;
			_ProfileAction3.InputTemplateUsed = inputTemplateUsed;
			_ProfileAction4.InputTemplateUsed = inputTemplateUsed;

			_ProfileAction1.Enabled = true;
			_ProfileAction2.Enabled = true;
			_ProfileAction3.Enabled = true;
			_ProfileAction4.Enabled = true;

			// Each template starts with all four actions enabled and switches some off.
			// OccupancySensor leaves actions 1 and 2, MaintainedSwitch leaves 1, 2 and 4, and
			// LightLevelSensor leaves only 3. Every other template keeps all four.
			switch (inputTemplateUsed)
			{
				case InputTemplate.OccupancySensor:
					_ProfileAction3.Enabled = false;
					_ProfileAction4.Enabled = false;
					break;
				case InputTemplate.MaintainedSwitch:
					_ProfileAction3.Enabled = false;
					break;
				case InputTemplate.LightLevelSensor:
					_ProfileAction1.Enabled = false;
					_ProfileAction2.Enabled = false;
					_ProfileAction4.Enabled = false;
					break;
			}

		}

		protected void ToggleAdvMode()
		{
			IsAdvMode = !IsAdvMode;
		}


		/// <summary>
		/// Expects both ManagedInputModel and ManagedInputProfileModel to hold models, since it
		/// dereferences their Data without checks.
		/// </summary>
		protected void OnManagedInputProfileChanged(DataModel<InputProfile> previousProfile)
		{
			if (previousProfile != null)
				this.RemoveWeakEventListener(previousProfile.Data, this.InputProfile_PropertyChanged);

			// Tracking on the profile model is suspended while the four children are pointed at
			// the new input, profile and action data. It is resumed before status and parameters
			// are refreshed.
			this.ManagedInputProfileModel.SuspendTracking();
			_ProfileAction1.ManagedInput = ManagedInputModel.Data;
			_ProfileAction1.ManagedInputProfile = ManagedInputProfileModel.Data;
			_ProfileAction1.ManagedInputProfileAction = ManagedInputProfileModel.Data.InputProfileAction1;
			_ProfileAction2.ManagedInput = ManagedInputModel.Data;
			_ProfileAction2.ManagedInputProfile = ManagedInputProfileModel.Data;
			_ProfileAction2.ManagedInputProfileAction = ManagedInputProfileModel.Data.InputProfileAction2;
			_ProfileAction3.ManagedInput = ManagedInputModel.Data;
			_ProfileAction3.ManagedInputProfile = ManagedInputProfileModel.Data;
			_ProfileAction3.ManagedInputProfileAction = ManagedInputProfileModel.Data.InputProfileAction3;
			_ProfileAction4.ManagedInput = ManagedInputModel.Data;
			_ProfileAction4.ManagedInputProfile = ManagedInputProfileModel.Data;
			_ProfileAction4.ManagedInputProfileAction = ManagedInputProfileModel.Data.InputProfileAction4;

			this.ManagedInputProfileModel.ResumeTracking();

			RefreshStatus();
			RefreshParameters();

			// The listener is attached last, after the refreshes, and is matched by the removal at
			// the top for the next swap.
			this.AddWeakEventListener(_ManagedInputProfileModel.Data, this.InputProfile_PropertyChanged);
		}

		protected void InputProfile_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only an InputType change affects which parameters apply, so only it triggers a
			// refresh and a forced Enabled on the profile data. Every property change still marks
			// the view model dirty.
			if (e.PropertyName == "InputType")
			{
				RefreshStatus();
				RefreshParameters();
				RaisePropertyChanged(() => InputProfileDescription);

				_ManagedInputProfileModel.Data.Enabled = true;
			}

			this.IsDirty = true;
		}

		protected void RefreshStatus()
		{
			// The view model counts as enabled for any InputType except 0.
			bool enable = _ManagedInputProfileModel.Data.InputType != 0; //No Status
			Enabled = enable;
		}

		protected void RefreshParameters()
		{
			if (_ManagedInputProfileModel != null)
			{
				// InputType is narrowed to a byte and read as an InputProfileInputType. Types not
				// handled by the switch leave the previous descriptions and applicability flags
				// untouched.
				InputProfileInputType inputProfileType = (InputProfileInputType) (byte) _ManagedInputProfileModel.Data.InputType;
				switch (inputProfileType)
				{
					case InputProfileInputType.NoStatus:
					case InputProfileInputType.SwitchOn:
						Param6Desc = string.Empty;
						IsParam6Applicable = false;
						Param7Desc = string.Empty;
						IsParam7Applicable = false;
						return;
					case InputProfileInputType.KeyPress:
					case InputProfileInputType.KeyCLick:
					case InputProfileInputType.KeyHold:
					case InputProfileInputType.KeyRelease:
						// All four key events share the same pair of timing parameters. Only
						// MsoPress relabels them.
						Param6Desc = "Long Press Duration:";
						IsParam6Applicable = true;
						Param7Desc = "Repeat Duration:";
						IsParam7Applicable = true;
						return;
					case InputProfileInputType.MsoPress:
						Param6Desc = "Action Time:";
						IsParam6Applicable = true;
						Param7Desc = "Step Rate:";
						IsParam7Applicable = true;
						return;
				}
			}
		}

		protected void SetToNoChange()
		{
			if (ManagedInputProfileModel != null)
			{
				// Setting InputType to 0 makes RefreshStatus turn Enabled off, while the profile
				// data itself stays enabled.
				ManagedInputProfileModel.Data.InputType = 0;
				ManagedInputProfileModel.Data.Enabled = true;
				RefreshStatus();
			}
		}

		#endregion Methods
	}
}
