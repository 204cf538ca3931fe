using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Waf.Applications;
using System.Windows.Input;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

using Dali.Common;
using Dali.Data;
using Dali.LineControllerPrime;

using Lorsalix.App.Common;
using Lorsalix.App.Common.Loggers;
using Lorsalix.App.UI.WPF.Helper;

using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
	/// <summary>
	/// Sequence Setting View Model
	/// Delegates
	/// - NewSequenceAdded
	/// - SequenceIdUpdated
	/// fields
	/// - Steps: list of CommandStep (NOT setting)
	/// - SelectedStep
	/// - SaveCommand, UpdateCommand, CancelCommand, EditSettingCommand,
	///   DeleteCommand, MoveUpCommand, MoveDownCommand
	/// - StepSettingsViewModel: sequence step setting view model
	///	- _MainVM
	/// - SequenceModel
	/// </summary>
	[Export]
	public class SequenceSettingsViewModel : CommsActivatableViewModel<ISequenceSettingsView> 
	{
		
		#region Fields	
			
		/// <summary>
		/// The data model wraps the current sequence and its cached copy. Update compares Data
		/// against CachedData to detect changes to Id and Description.
		/// </summary>
		protected DataModel<Sequence> _SequenceModel;
		
		protected IList <CommandStep> _Steps;
		protected CommandStep _SelectedStep;
		
		protected ICommand _SaveCommand;
		protected ICommand _UpdateCommand;
		protected ICommand _CancelCommand;
		
		protected ICommand _EditSettingCommand;
		protected ICommand _DeleteCommand;
		protected ICommand _MoveUpCommand;
		protected ICommand _MoveDownCommand;
		
		protected StepSettingsViewModel _StepSettingsViewModel;
		
		protected MainViewModel _MainVM;
		
		
		// SequenceId selection for sequence of the same type (for 'copy to all' feature)
        private IList<KeyValuePair<string, int>> _SequenceIdSelections;
		/// <summary>
		/// States whether all changes need to be copied only to sequence of a similar type
		/// </summary>
		private bool _CopyOnlyToSimilarSequence;

		/// <summary>
		/// This is true when the loaded sequence is not yet in the database. Update separately
		/// works out whether to raise NewSequenceAdded.
		/// </summary>
		private bool _IsNewSequence;
		#endregion
		
		#region Delegates
		
		/// <summary>
		/// NewSequenceAdded delegate
		/// </summary>
		public event NewSequenceAddedHandler NewSequenceAdded;
		/// <summary>
		/// SeqenceIdUpdated delegate
		/// </summary>
		public event SequenceIdUpdatedHandler SequenceIdUpdated;
		
		#endregion
		
		#region Constructor
		
		/// <summary>
		/// Initialise and create sequence view model.
		/// </summary>
		/// <param name="view">the associated view</param>
		[ImportingConstructor]
		public SequenceSettingsViewModel(ISequenceSettingsView view)
			: base(view)
		{
			CurrentProgressStatus = new ProgressStatus();
			_StepSettingsViewModel = ViewModelFactory.DefaultFactory.Get<StepSettingsViewModel>();            
			_MainVM = ViewModelFactory.DefaultFactory.Get<MainViewModel>();
            // The list is created once and refilled in place by RefreshSequenceIdSelections, so
            // bindings keep the same instance.
            _SequenceIdSelections = new SimpleAsyncObservableCollection<KeyValuePair<string, int>>();
		}
		#endregion
		
		#region Properties
		
		/// <summary>
		/// HelpContextId for this SequenceSettingsViewModel
		/// </summary>
		public override int HelpContextId
		{
			get => 20566;
        }
		
		#region Commands
		
		/// <summary>
		/// Get or Set SaveCommand
		/// </summary>
		public ICommand SaveCommand
		{
			get => _SaveCommand;

			set
			{
				if (_SaveCommand != value)
				{
					_SaveCommand = value;
					RaisePropertyChanged(() => SaveCommand);
				}
			}
		}
		
		/// <summary>
		/// Get or Set UpdateSequenceCommand
		/// </summary>
		public ICommand UpdateCommand
		{
			get => _UpdateCommand;

			set
			{
				if (_UpdateCommand != value)
				{
					_UpdateCommand = value;
					RaisePropertyChanged(() => UpdateCommand);
				}
			}
		}
		
		/// <summary>
		/// Get or Set CancelSequenceCommand
		/// </summary>
		public ICommand CancelCommand
		{
			get => _CancelCommand;

			set
			{
				if (_CancelCommand != value)
				{
					_CancelCommand = value;
					RaisePropertyChanged(() => CancelCommand);
				}
			}
		}
		
		/// <summary>
		/// Get or Set SetSettingCommand
		/// </summary>
		public ICommand EditSettingCommand
		{
			get => _EditSettingCommand;

			set
			{
				if (_EditSettingCommand != value)
				{
					_EditSettingCommand = value;
					RaisePropertyChanged(() => EditSettingCommand);
				}
			}
		}
		
		/// <summary>
		/// Get or Set DeleteCommand
		/// </summary>
		public ICommand DeleteCommand
		{
			get => _DeleteCommand;

			set
			{
				if (_DeleteCommand != value)
				{
					_DeleteCommand = value;
					RaisePropertyChanged(() => DeleteCommand);
				}
			}
		}
		
		/// <summary>
		/// Get or Set MoveUpCommand
		/// </summary>
		public ICommand MoveUpCommand
		{
			get => _MoveUpCommand;

			set
			{
				if (_MoveUpCommand != value)
				{
					_MoveUpCommand = value;
					RaisePropertyChanged(() => MoveUpCommand);
				}
			}
		}
		
		/// <summary>
		/// Get or Set MoveDownCommand
		/// </summary>
		public ICommand MoveDownCommand
		{
			get => _MoveDownCommand;

			set
			{
				if (_MoveDownCommand != value)
				{
					_MoveDownCommand = value;
					RaisePropertyChanged(() => MoveDownCommand);
				}
			}
		}
		
		#endregion
		
		/// <summary>
		/// List of sequence command steps, get or set.
		/// Only those that have been successfully downloaded should
		///  be stored in this field.
		/// Only item 'IsEnabled' should be edit-able,
		///  for disabled steps, that value should be display in red.
		/// </summary>
		public IList<CommandStep> Steps
		{
			get => _Steps;

			set
			{
				if (_Steps != value)
				{
					_Steps = value;
					RaisePropertyChanged(() => Steps);
				}
			}
		}
		
		/// <summary>
		/// Selected CommandStep in 'Steps'
		/// </summary>
		public CommandStep SelectedStep
		{
			get => _SelectedStep;

			set
			{
				if (_SelectedStep != value)
				{
					_SelectedStep = value;
					RaisePropertyChanged(() => SelectedStep);
				}				
				// This runs even when the value has not changed, so the Delete and Move commands
				// always re-check CanExecute after any selection assignment.
				UpdateCommandsState();
			}
		}
		
		/// <summary>
		/// Model to be edited for this SequenceSettingsViewModel
		/// </summary>
		public DataModel<Sequence> SequenceModel
		{
			get => _SequenceModel;

			set
			{
				// update sequence id selections upon controller change
				if (value != null)
				{
                    // The selectable ids are rebuilt before the field changes and before the
                    // equality check. Setting the same model again still refreshes the ids for the
                    // current controller.
                    RefreshSequenceIdSelections(value.Data.Id);
					// This is updated on every non-null assignment, even when the reference is
					// unchanged.
					IsNewSequence = !value.Data.IsInDatabase;
				}
				
				if (_SequenceModel != value)
				{
					_SequenceModel = value;
                    RaisePropertyChanged(() => SequenceModel);
                    
                    if (_SequenceModel != null)
                    {
                        // ViewId and ViewTitle are kept at their last values when the model is set
                        // to null.
                        ViewId = _SequenceModel.Data.IdentificationId;
					    ViewTitle = string.Format("{0}: {1}", _SequenceModel.Data.IdentificationId, _SequenceModel.Data.Description);
                    }


                    // This is called even when the model becomes null, which clears the steps.
                    OnSelectedSequenceChanged();
				}
			}
		}
		
		/// <summary>
        /// The key-value pair list (&lt;sequenceId, sequenceCode&gt;) for the 'copy to all ' feature
        /// </summary>
        public IList<KeyValuePair<string, int>> SequenceIdSelections
        {
        	get => _SequenceIdSelections;
            set
            {
                if (_SequenceIdSelections != value)
                {
                    _SequenceIdSelections = value;
                    RaisePropertyChanged(() => SequenceIdSelections);
                }
            }
        }
        
        /// <summary>
		/// States whether settings needs to be copied only to sequence of similar type
		/// </summary>
		public bool CopyOnlyToSimilarSequence
		{
			get => _CopyOnlyToSimilarSequence;

			set
			{
				if (_CopyOnlyToSimilarSequence != value)
				{
					_CopyOnlyToSimilarSequence = value;
					RaisePropertyChanged(() => CopyOnlyToSimilarSequence);
				}
			}
		}
		
		public bool IsNewSequence
		{
			get => _IsNewSequence;

			set
			{
				if (_IsNewSequence != value)
				{
					_IsNewSequence = value;
					RaisePropertyChanged(()  => IsNewSequence);
				}
			}
		}
		
		#endregion
		
		#region Methods
		
		/// <summary>
		/// Set StepSettingsViewModel target controller
		/// Overriden to set _StepSettingsViewModel controller
		/// </summary>
		/// <param name="newController">new target controller</param>
		protected override void AfterSelectedControllerChanged(ControllerInfo newController)
		{
			base.AfterSelectedControllerChanged(newController);
			
			if (_StepSettingsViewModel != null)
			{
				_StepSettingsViewModel.ChangeController(newController);
			}
		}
		
		protected void OnSelectedSequenceChanged()
        {
			// The steps are copied into a new collection that the view can edit. StoreStepSettings
			// writes this collection back to the model.
			Steps = _SequenceModel != null ? new AsyncObservableCollection<CommandStep>(_SequenceModel.Data.CommandSteps) : null;
		}
        
       
        
        /// <summary>
        /// Overriden method to wire all commands
        /// </summary>
		protected override void WireCommands()
		{
			
			// Global Commands
			SaveCommand = new DelegateCommand(Save);
            UpdateCommand = new DelegateCommand(Update);
			CancelCommand = new DelegateCommand(Hide);
			EditSettingCommand = new DelegateCommand(EditSetting);				
			// Delete, MoveUp and MoveDown have CanExecute checks. UpdateCommandsState refreshes
			// them whenever SelectedStep is set.
			DeleteCommand = new DelegateCommand(Delete, CanDelete);
			MoveUpCommand = new DelegateCommand(MoveUp, CanMoveUp);
			MoveDownCommand = new DelegateCommand(MoveDown, CanMoveDown);
			
		}
		
		/// <summary>
		/// Method to save and update this sequence settings
		/// </summary>
		public void Save()
		{
				
			// Fire and forget
			Task.Factory.StartNew(() => 
			                      {	
										// Update and Hide run on a worker thread. Any exception is
										// reported to the user and logged here, and
										// CurrentProgressStatus is also marked as failed.
										try
										{
											Update();
											// Hide runs only if Update does not throw. Because
											// Update has already saved, TryCancel finds nothing
											// dirty and closes without asking.
											Hide();
										}
										catch(Exception ex)
										{
											string str = string.Format("Failed to update Sequence '{0}'.", _SequenceModel.Data.Code);
          		
	                      					// show error
	                      					MessageServiceHelper.DefaultService.ShowError(str);	                      					
	                      					
											// Set status as complete
											CurrentProgressStatus.Complete(str, ActionStatus.Error);
											
						          			// Log error
	                      					DaliLogger.Error(str, ex);	                      					
                      					
										}
			                      });
		}
		
		/// <summary>
		/// Method to update this sequence settings
		/// </summary>
		public void Update()
		{
				// Make sure all local changes are stored
				StoreStepSettings();
		
				// && binds tighter than ||. Saving happens when the model is dirty, or whenever
				// more than one controller is targeted, even if nothing was edited.
				if (_SequenceModel != null 
                    && _SequenceModel.IsDirty 
                    || _TargetControllerCount > 1)
                {
                	// Start progress
                	CurrentProgressStatus.StartProgressingAuto("Updating Database..");
                	
                	bool isSyncedToController = false;
                	
                    // Get states
                    bool isNewAddress = !_SequenceModel.Data.IsInDatabase;
                    // These are compared against CachedData before Save, because Save may refresh
                    // the cached copy.
                    bool isDescriptionModified = _SequenceModel.Data.Description != _SequenceModel.CachedData.Description;
                    bool isIdModified = _SequenceModel.Data.Id != _SequenceModel.CachedData.Id;
                    
                    // The code is always regenerated from the Id, so changing the Id changes the
                    // code too.
                    _SequenceModel.Data.Code = Sequence.GenerateCode(_SequenceModel.Data.Id);
                    _SequenceModel.Save();

                    // Update the same sequence in other controllers                   
					DateTime dateTime = DateTime.Now;
					int numColsUpdated = 0;
					
					if (_TargetControllers != null)
					{
						// skip the sequence that has been updated already, which is
						// in the single controller

						foreach(ControllerInfo newController in _TargetControllers)
						{
							// The edited sequence was already saved above, so its own controller
							// is skipped.
							if(newController.ControllerId == _SequenceModel.Data.ControllerId)
								continue;

							// save old sequence Id first
							byte oldSeqId = (byte)_SequenceModel.CachedData.Id;
							
							// In copy-only-to-similar mode, only controllers that already have a
							// sequence with the old id are updated. Otherwise a new sequence is
							// created on each controller under the old id.
							Sequence sequence = _CopyOnlyToSimilarSequence
											    ? Sequence.FindByID(newController.ControllerId, (int)oldSeqId)
											    : Sequence.CreateNew(newController.SiteId, newController.ControllerId, (int)oldSeqId);
							
							// This must be worked out before the copy, while the target still has
							// its own description.
							bool isModified = sequence != null && _SequenceModel.Data.Description != sequence.Description;                                    
							
							if(sequence != null)
							{
								// This counts only the copies made to other controllers, not the
								// one just saved.
								numColsUpdated++;
								
								// copy all control gear settings
								DataCopierService.DefaultService.Copy(_SequenceModel.Data, sequence);
								sequence.Save();

								// No need update tree view if the sequence id and description is not changed
								// Update tree view and check box list
                                if(_CopyOnlyToSimilarSequence && !isIdModified)
                                {
                                    if(isDescriptionModified || isModified)
									    _MainVM.TreeView.UpdateItemName(sequence); 
                                }
                                else
                                    OnSequenceIdUpdated(oldSeqId, sequence);
						    }
                        }
					}
					
					
					// A license check is needed before anything is queued or sent to the hardware.
					// Database saves are not gated by it.
					if (_TargetControllers != null && AuthoriseLicense(false))
					{
						// append a sync schedule for multiple controller
						if (_TargetControllers.Count > 1)
						{                                    
							// Convert selected multiple controllers into strings
							string controllerStrings = BuildingHelper.FormatControllerList(_TargetControllers, true);

							// Record sync sequence command as a special schedule	
							if (!string.IsNullOrEmpty(controllerStrings))
							{
								// The schedule is named "Code-Description", for example
								// "S05-Lobby" for code S05 and description Lobby.
								String sName = string.Format ("{0}-{1}", _SequenceModel.Data.Code, _SequenceModel.Data.Description);
								Schedule schedule = new Schedule()
								{
									 SchName        = sName,
									 SchDescription = string.Empty,
									 SchList        = controllerStrings,								     
									 TriggerTime    = dateTime,
									 StartDate      = dateTime,
									 SchType        = 1,
									 Id             = _SequenceModel.Data.Id,
									 Code           = _SequenceModel.Data.Code,
									 Description    = _SequenceModel.Data.Description,
									 Enabled        = _SequenceModel.Data.Enabled, 
									 Suspended      = false, //for temporary store
									 Duration       = 0,
	     
									 Frequency      = 0, //Once
									 Mask           = 0,
									 Style          = 0,
									 StartTime      = 0,
									 EndTime        = 0,
									 Interval       = 0,

								 	 Data 		    = _SequenceModel.Data.Steps //Copy sequences data here.								 
								};
                                // For several controllers the change is queued as a type 1
                                // schedule that fires once, instead of being downloaded now.
                                schedule.Save();
							}
						}
						else if (IsConnectedToController())
						{
							CurrentProgressStatus.Status = "Syncing to Controller..";
							
							// This is reached only when Count is not above 1. The check also rules
							// out an empty target list.
							if(_TargetControllers.Count == 1)
							{
								ControllerInfo ctrl = _TargetControllers[0];
								byte btSeqNo = (byte)_SequenceModel.Data.Id;
								DCBMPrime gw = DaliCommServiceHelper.DefaultService.Gateway;
								
								// This downloads the sequence with this id to the single connected
								// controller. If it throws, the failure is reported by Save's
								// catch block.
								gw.DCBN_DownloadSequence(ctrl, btSeqNo);
								isSyncedToController = true;
							}
						}
					}
					
					
					// This needs at least two copies to other controllers, so a change to exactly
					// one other controller gets the single-controller message.
					if (numColsUpdated > 1)
					{
						
						string msg = string.Format("Sequence '{0}' successfully updated to {1} controller(s).", SequenceModel.Data.Code, _TargetControllerCount);
				
						// Show complete
						CurrentProgressStatus.Complete(msg, ActionStatus.Success);
					}
					else
					{
						string msg = string.Format("Sequence 'CTRL:{0}/{1}' successfully {2}.", 
							                       SequenceModel.Data.ControllerId,
						                           SequenceModel.Data.Code,
						                           isSyncedToController ? "synced" : "updated");
				
						// Show complete
						CurrentProgressStatus.Complete(msg, ActionStatus.Success);
					}
					
					// Only one tree notification is sent: a new sequence first, then an id change,
					// then a change to the description only.
					if (isNewAddress)
					{
						// Fire new sequence added
						OnNewSequenceAdded(SequenceModel.Data);						
					}
					else if(isIdModified)
					{
						// Fire sequence Id updated
						OnSequenceIdUpdated(SequenceModel.CachedData.Id, SequenceModel.Data);	
					}
					else if(isDescriptionModified)
					{
						// Update existing tree item if just description modified
						_MainVM.TreeView.UpdateItemName(_SequenceModel.Data);
					}
					
				} 
		}

		/// <summary>
		/// This returns false only when the user chooses to keep unsaved changes. Otherwise any
		/// edits are rolled back and it returns true.
		/// </summary>
		protected bool TryCancel()
		{
			// Make sure all local changes are stored
			StoreStepSettings();
			
			// Cancel editing address
			if (_SequenceModel != null && _SequenceModel.IsDirty)
			{
				bool result = MessageServiceHelper.DefaultService.ShowYesNoQuestion(
					ViewCore, "Data is modified. Discard all changes?");
				
				if (!result)
				{
					return false;	
				}
				
				_SequenceModel.CancelEdit();
			}
			return true;
		}
		
		/// <summary>
		/// Method to cancel editing
		/// </summary>
		public void Hide()
		{
			// Focus moves up one tree level only if no previous view could be activated and this
			// view is still active.
			if (TryCancel())
			{
				// Then try activate last view
				if (!ActivatePrevious(false) && IsViewActive)
				{
					MainViewModel vm = ViewModelFactory.DefaultFactory.MainViewModelInstance;
					if (vm != null)
					{                        
						vm.TreeView.SelectUpOneLevel();
					}
				}
			}
		}
		

		/// <summary>
		/// Method to activate Basic Settings
		/// </summary>
		public override void PreActivate()
		{
			base.PreActivate();
			
			// Select basic settings on activate
			base.ViewCore.ActivateDefaultTab();
		}
		
		/// <summary>
		/// Store step settings
		/// </summary>	
		protected void StoreStepSettings()
		{
			if (_SequenceModel != null)
			{
				// The model takes the edited collection itself, so later edits to the steps also
				// reach the model.
				_SequenceModel.Data.CommandSteps = _Steps; 
			}
		}
		
		/// <summary>
		/// Edit selected CommandStep _SelectedStep in _StepSettingsViewModel
		/// Activate _StepSettingsViewModel
		/// </summary>
		protected void EditSetting()
		{
			if (_SelectedStep != null)
			{
				_StepSettingsViewModel.IsTargetted = false;
				// The step is edited in place, not as a copy: the new DataModel wraps the same
				// CommandStep object.
				_StepSettingsViewModel.SelectedStepModel = new DataModel<CommandStep>(_SelectedStep);
				// Opening a step for editing enables it.
				_StepSettingsViewModel.SelectedStepModel.Data.IsEnabled = true;
				Activate(_StepSettingsViewModel, true);
			}
		}
		
		/// <summary>
		/// Delete the selected CommandStep, _SelectedStep
		/// </summary>
		protected void Delete()
		{
			if (_SelectedStep != null)
			{
				// The step is cleared in place, not removed, so step numbers and the list length
				// stay fixed.
				_SelectedStep.Reset();
			}
		}
		
		/// <summary>
		/// Determines whether the element from _SelectedStep CommandStep
		///  can be deleted.
		/// Return True only if _SelectedStep is not null and _SelectedStep
		///  'IsEnabled'
		/// Return False otherwise
		/// </summary>
		protected bool CanDelete()
		{
			// Disabled steps are already empty, so Delete is offered only for enabled steps.
			return _SelectedStep != null 
				   && _SelectedStep.IsEnabled;
		}
		
		/// <summary>
		/// Move up or down the CommandStep for selected element, _SelectedStep
		/// </summary>
		/// <param name="selected">CommandStep to move, must in _Steps</param>
		/// <param name="isMoveUp">Move up if true, otherwise move down</param>
		protected void Move(CommandStep selected, bool isMoveUp)
		{
			int selectedIndex = _Steps.IndexOf(selected);
			// The selection is cleared first so bindings let go of the item while the list is
			// swapped. Selecting it again afterwards also refreshes the command states.
			SelectedStep = null;
			
			// The caller must ensure the neighbour exists. CanMoveUp and CanMoveDown prevent an
			// index of -1 or Count.
			int index = selectedIndex + (isMoveUp ? -1 : 1);
			
			// Swap Order
			int stepNo = _Steps[selectedIndex].StepNo;
			_Steps[selectedIndex].StepNo = _Steps[index].StepNo;
			_Steps[index].StepNo = stepNo;
			
			_Steps.Swap(selectedIndex, index);
			
			SelectedStep = selected;
		}
		
		/// <summary>
		/// Method to move up the selected element, _SelectedStep,
		///  if _SelectedStep is not null and can be moved up
		///  as determined by the CanMoveUp method
		/// </summary>		
		protected void MoveUp()
		{
			if (_SelectedStep != null && CanMoveUp())
			{
				Move(_SelectedStep, true);
			}
		}
		
		/// <summary>
		/// Determines whether the element from _SelectedStep CommandStep
		///  can be moved up.
		/// Return true for all cases, EXCEPT when _SelectedStep is not null,
		///  and is currently the first element, hence cannot be moved up.
		/// Return false if _SelectedStep is null.
		/// </summary>	
		protected bool CanMoveUp()
		{
			if (_SelectedStep != null)
			{
				int index = _Steps.IndexOf(_SelectedStep);
				return index > 0;
			}
			return false;
		}
		
		/// <summary>
		/// Method to move down the selected element, _SelectedStep,
		///  if _SelectedStep is not null and can be moved up
		///  as determined by the CanMoveDown method
		/// </summary>	
		protected void MoveDown()
		{
			if (_SelectedStep != null && CanMoveDown())
			{
				Move(_SelectedStep, false);
			}
		}
		
		/// <summary>
		/// Determines whether the element from _SelectedStep CommandStep
		///  can be moved down.
		/// Return true for all cases, EXCEPT when _SelectedStep is not null,
		///  and is currently the last element, hence cannot be moved down.
		/// Return false if _SelectedStep is null
		/// </summary>	
		protected bool CanMoveDown()
		{
			if (_SelectedStep != null)
			{
				int index = _Steps.IndexOf(_SelectedStep);
				return index < _Steps.Count - 1;
			}
			return false;
		}
		
		/// <summary>
		/// Fire the NewSequenceAdded delegate, passing the new Sequence
		/// </summary>
		/// <param name="newSequence">New sequence passed into the delegate</param>
		protected void OnNewSequenceAdded(Sequence newSequence)
		{
			if (NewSequenceAdded != null)
			{
				NewSequenceAdded(newSequence);
			}
		}
		
		/// <summary>
		/// Fire the SequenceIdUpdated delegate, passing the sequence itself
		///  and the sequence id before change as well.
		/// </summary>
		/// <param name="previousSequenceId">Sequence id before being updated</param>
		/// <param name="sequence">Sequence that has just been updated</param>
		protected void OnSequenceIdUpdated(int previousSequenceId, Sequence sequence)
        {
            if (SequenceIdUpdated != null)
            {
                SequenceIdUpdated(previousSequenceId, sequence);
            }
        }
		
		
        
		/// <summary>
		/// Update the set of commands state dependent on selected list
		/// </summary>
		private void UpdateCommandsState()
		{
			CommandHelper.RaiseCanExecuteChanged(_DeleteCommand);
			CommandHelper.RaiseCanExecuteChanged(_MoveUpCommand);
			CommandHelper.RaiseCanExecuteChanged(_MoveDownCommand);
		}

        /// <summary>
        /// Refresh the sequence Id selections which are unassigned, plus the active one
        /// </summary>
        /// <param name="activeSequenceId">Active sequence Id</param>
        protected void RefreshSequenceIdSelections(int activeSequenceId)
        {
            // Without a selected controller, the list keeps whatever it held before.
            if (_SelectedController != null)
            {
                try
                {
                    _SequenceIdSelections.Clear(); // Reset the Id selections list

                    IList<Sequence> loadedSequences = Sequence.FindByController(_SelectedController.ControllerId);

                    if (loadedSequences != null)
                    {
                        // Sequence ids range from 1 to 32. The list offers the free ids plus the
                        // sequence's own id, so the current id can stay selected.
                        for (int sequenceId = 1; sequenceId <= 32; sequenceId++)
                        {
                            if (sequenceId == activeSequenceId || loadedSequences.All(seq => seq.Id != sequenceId))
                            {
                                string code = Dali.Data.Sequence.GenerateCode(sequenceId);

                                _SequenceIdSelections.Add(new KeyValuePair<string, int>(code, sequenceId));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A lookup failure is logged and the list may be left partly filled or empty.
                    // The error is not rethrown to the setter.
                    AppLoggerService.DefaultService.Error("Fail to populate sequence list.", ex);
                }
            }
        }
        
		

		#endregion
	}
}
