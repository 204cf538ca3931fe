/*
 * Hosts the settings screen for one input with four InputProfileViewModel children, one for each
 * of the input's first four profiles. Assigning InputModel sets the view's id and title and hands
 * each child the input and a new data model for its profile. Apply saves the input and every
 * profile model, pushes the input to the controller when licensed and connected, and raises
 * EnabledStatusChanged when the input's Enabled flag differs from its cached value. Hide, Cancel
 * and deactivation all go through TryCancel, which can keep the user on the screen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Windows.Input;
using Lorsalix.App.Common;
using Dali.Common;
using Dali.Data;
using Dali.LineControllerPrime;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
	[Export]
	public class InputSettingsViewModel : CommsActivatableViewModel<IInputSettingsView>
	{
		#region Fields

		private bool _IsInputDeleted;

		private DataModel<Input> _InputModel;
		private IList<InputProfileViewModel> _ProfileVMs;
		private InputProfileViewModel _ProfileOfficeHoursVM;
		private InputProfileViewModel _ProfileAfterHoursVM;
		private InputProfileViewModel _ProfileHolidayVM;
		private InputProfileViewModel _ProfileMeetingsVM;

		// Commands
		private ICommand _SaveCommand;
		private ICommand _ApplyCommand;
		private ICommand _CancelCommand;

		#endregion Fields


		[ImportingConstructor]
		public InputSettingsViewModel(IInputSettingsView view) : base(view)
		{
			_ProfileOfficeHoursVM = ViewModelFactory.DefaultFactory.Get<InputProfileViewModel>();
			_ProfileAfterHoursVM = ViewModelFactory.DefaultFactory.Get<InputProfileViewModel>();
			_ProfileHolidayVM = ViewModelFactory.DefaultFactory.Get<InputProfileViewModel>();
			_ProfileMeetingsVM = ViewModelFactory.DefaultFactory.Get<InputProfileViewModel>();

			// The list order (office hours, after hours, holiday, meetings) is the index order
			// used to pair children with the input's InputProfiles.
			_ProfileVMs = new List<InputProfileViewModel>() { _ProfileOfficeHoursVM, 
				_ProfileAfterHoursVM, _ProfileHolidayVM, _ProfileMeetingsVM };
		}

		public override int HelpContextId { get { return 20803; } }

		#region Events

		public event EnabledStatusChangedHandler EnabledStatusChanged;

		#endregion Events

		#region Properties

		public DataModel<Input> InputModel
		{
			get { return this._InputModel; }
			set
			{
				if (this._InputModel != value)
				{
					// The deleted flag describes only the input being edited, so it is cleared
					// whenever another input is assigned.
					this._IsInputDeleted = false;

					this._InputModel = value;
					this.RaisePropertyChanged(() => this.InputModel);

					if (_InputModel != null)
					{
						ViewId = _InputModel.Data.IdentificationId;
						ViewTitle = string.Format("{0}: {1}", _InputModel.Data.IdentificationId, _InputModel.Data.Description);
					}

					// Runs even when the value is null. ManageInputProfiles then returns without
					// touching the children.
					ManageInputProfiles();
				}
			}
		}

		public InputProfileViewModel ProfileOfficeHoursVM
		{
			get { return this._ProfileOfficeHoursVM; }
			set
			{
				if (this._ProfileOfficeHoursVM != value)
				{
					this._ProfileOfficeHoursVM = value;
					this.RaisePropertyChanged(() => this.ProfileOfficeHoursVM);
				}
			}
		}

		public InputProfileViewModel ProfileAfterHoursVM
		{
			get { return this._ProfileAfterHoursVM; }
			set
			{
				if (this._ProfileAfterHoursVM != value)
				{
					this._ProfileAfterHoursVM = value;
					this.RaisePropertyChanged(() => this.ProfileAfterHoursVM);
				}
			}
		}

		public InputProfileViewModel ProfileHolidayVM
		{
			get { return this._ProfileHolidayVM; }
			set
			{
				if (this._ProfileHolidayVM != value)
				{
					this._ProfileHolidayVM = value;
					this.RaisePropertyChanged(() => this.ProfileHolidayVM);
				}
			}
		}

		public InputProfileViewModel ProfileMeetingsVM
		{
			get { return this._ProfileMeetingsVM; }
			set
			{
				if (this._ProfileMeetingsVM != value)
				{
					this._ProfileMeetingsVM = value;
					this.RaisePropertyChanged(() => this.ProfileMeetingsVM);
				}
			}
		}

		public ICommand SaveCommand
		{
			get { return this._SaveCommand; }
			set
			{
				if (this._SaveCommand != value)
				{
					this._SaveCommand = value;
					this.RaisePropertyChanged(() => this.SaveCommand);
				}
			}
		}

		public ICommand ApplyCommand
		{
			get { return this._ApplyCommand; }
			set
			{
				if (this._ApplyCommand != value)
				{
					this._ApplyCommand = value;
					this.RaisePropertyChanged(() => this.ApplyCommand);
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

		#endregion Properties

		#region Methods

		protected override void WireCommands()
		{
			this._SaveCommand = new DelegateCommand(this.Save);
			this._ApplyCommand = new DelegateCommand(this.Apply);
			// Cancel goes through Hide, so unsaved edits trigger the discard prompt.
			this._CancelCommand = new DelegateCommand(this.Hide);
		}


		protected void Save()
		{
			// Executing on non-UI thread.

			Task.Factory.StartNew(() =>
			{
				try
				{
					Apply();
					Hide();
				}
				catch (Exception ex)
				{
					string msg = string.Format("Failed to update Input '{0}'.", _InputModel.Data.Code);
					MessageServiceHelper.DefaultService.ShowError(msg);
					CurrentProgressStatus.Complete(msg, ActionStatus.Failed);
					DaliLogger.Error(msg, ex);
				}

			});
		}

		protected void Apply()
		{
			var synced = false;

			// Nothing is saved or synced unless the input model or at least one profile model is
			// dirty.
			if (!InputModel.IsDirty && !IsInputProfileChanged()) return;

			// Update Database
			CurrentProgressStatus.StartProgressingAuto("Updating Database..");

			// Save Input
			InputModel.Save();

			// Save InputProfiles
			foreach (var iVM in _ProfileVMs)
			{
				// Children without a profile model, because the input has fewer than four
				// profiles, are skipped.
				if (iVM.ManagedInputProfileModel != null)
					iVM.ManagedInputProfileModel.Save();
			}

			// Sync Controller
			if (AuthoriseLicense(false) && IsConnectedToController())
			{
				CurrentProgressStatus.Status = "Syncing to Controller..";

				DCBMPrime gateway = DaliCommServiceHelper.DefaultService.Gateway;
				var netSock = new SyncItem(SelectedController, gateway, gateway.DALISocket);
				// Only this input, identified by InputNo, is downloaded to the selected
				// controller.
				netSock.DownloadInput((byte)InputModel.Data.InputNo);

				synced = true;
			}

			if (synced)
			{
				string msg = string.Format("Input 'CTRL:{0}/{1}' successfully synced.",
					InputModel.Data.ControllerId, InputModel.Data.Code);
				CurrentProgressStatus.Complete(msg, ActionStatus.Completed);
			}
			else
			{
				string msg = string.Format("Input 'CTRL:{0}/{1}' successfully updated.",
					InputModel.Data.ControllerId, InputModel.Data.Code);
				CurrentProgressStatus.Complete(msg, ActionStatus.Completed);
			}

			// Input Model Enabled Status Changed Event
			if (InputModel.Data.Enabled != InputModel.CachedData.Enabled)
			{
				// The input is treated as deleted when Apply leaves it disabled. Hide then skips
				// moving the tree selection to the parent node.
				_IsInputDeleted = !InputModel.Data.Enabled;
				OnEnabledStatusChanged(InputModel.Data);
			}
		
		}

		/// <summary>
		/// Returns false only when changes exist and the user declines to discard them. Otherwise
		/// any edits on the input and profile models are cancelled and it returns true.
		/// </summary>
		protected bool TryCancel()
		{
			// The && binds tighter than ||, so changed profiles alone also trigger the prompt, even
			// when InputModel is null.
			if (InputModel != null && InputModel.IsDirty || IsInputProfileChanged())
			{
				bool answer = MessageServiceHelper.DefaultService.ShowYesNoQuestion(ViewCore, "Data is modified. Discard all changes?");
				if (!answer) { return false; }

				if (InputModel != null)
					InputModel.CancelEdit();

				foreach (var iVM in _ProfileVMs)
				{
					if (iVM.ManagedInputProfileModel != null)
						iVM.ManagedInputProfileModel.CancelEdit();
				}

			}
			return true;
		}

		public void Hide()
		{
			if (!TryCancel()) return;

			// If a previous view can be reactivated, that replaces the tree navigation below.
			if (ActivatePrevious(false)) return;

			// Return to the parent tree node
			if (_IsInputDeleted == false)
			{
				var main = ViewModelFactory.DefaultFactory.MainViewModelInstance;
				if (main != null)
					main.TreeView.SelectUpOneLevel();
			}

		}

		protected void ManageInputProfiles()
		{
			if (InputModel == null) return;
			if (SelectedController == null) return;

			IList<InputProfile> inputProfiles = _InputModel.Data.InputProfiles;
			// Fetches the controller's profile list, whose descriptions name the children at
			// matching indexes.
			var profiles = Profile.FindByControllerId(_SelectedController.SiteId, _SelectedController.ControllerId);

			for (int i = 0; i < inputProfiles.Count(); i++)
			{
				// Dont continue if theres more InputProfiles than we have InputProfileVMs.
				if (_ProfileVMs.Count() <= i)
					break;

				// The input model is set before the profile model because assigning the profile
				// model rewires the children from ManagedInputModel.Data.
				_ProfileVMs[i].ManagedInputModel = _InputModel;
				_ProfileVMs[i].ManagedInputProfileModel = new DataModel<InputProfile>(inputProfiles[i]);
				// Uses the controller profile's description at the same index when one exists and
				// is non-empty. Otherwise it falls back to a numbered name: with two described
				// profiles, index 2 becomes "Profile 3".
				if (profiles != null && i < profiles.Count() && !string.IsNullOrEmpty(profiles[i].Description))
				{
					_ProfileVMs[i].ProfileName = profiles[i].Description;
				}
				else
				{
					_ProfileVMs[i].ProfileName = string.Format("Profile {0}", i + 1);
				}
			}
		}

		public override void PreActivate()
		{
			ViewCore.ResetView();
		}

		/// <summary>
		/// Deactivation is refused when the user keeps unsaved changes.
		/// </summary>
		public override bool PreDeactivate()
		{
			return TryCancel();
		}

		protected bool IsInputProfileChanged()
		{
			foreach (var i in _ProfileVMs)
			{
				// Children without a profile model are ignored. Any one dirty profile model makes
				// the whole set count as changed.
				if (i.ManagedInputProfileModel != null && i.ManagedInputProfileModel.IsDirty)
					return true;
			}

			return false;
		}

		protected void OnEnabledStatusChanged(Input input)
		{
			// Raised only for a non-null input and when at least one handler is attached.
			if (input != null && EnabledStatusChanged != null)
			{
				EnabledStatusChanged(input);
			}
		}
		#endregion Methods
	}
}
