using System.ComponentModel.Composition;
using System.Linq.Expressions;
using System.Waf.Applications;
using Dali.Data;

using Lorsalix.App.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
	/// <summary>
	/// View model for sequence command selector
	/// - Allow user to set the sequence action
	/// - Create three DALICommandSelectorViewModels
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class SequenceSelectorViewModel : ViewModel<ISequenceSelectorView>
	{
		#region Fields
		
		protected Common.DataModel<ECDSequence> _SelectedSequenceModel;
		protected SwitchDelayConfig _DelayConfigMode;
		
		protected DALICommandSelectorViewModel _CommandSelectorVM1;
		protected DALICommandSelectorViewModel _CommandSelectorVM2;
		protected DALICommandSelectorViewModel _CommandSelectorVM3;
		
		#endregion
	
		#region Constructors
		
		/// <summary>
		/// Constructor for SequenceSelectorViewModel.
		/// Initializes CommandSelectorVM1, 2, and 3, with CommandSelectorVM3
		///  set to be delay not applicable
		/// </summary>
		/// <param name="view">View for this SequenceSelectorViewModel</param>
		[ImportingConstructor]
		public SequenceSelectorViewModel(ISequenceSelectorView view)
			: base(view)
		{
            // Each sequence holds three actions, so there is one selector per action slot. Only
            // the first two slots carry a delay.
            _CommandSelectorVM1 = ViewModelFactory.DefaultFactory.Get<DALICommandSelectorViewModel>();
            _CommandSelectorVM2 = ViewModelFactory.DefaultFactory.Get<DALICommandSelectorViewModel>();
            _CommandSelectorVM3 = ViewModelFactory.DefaultFactory.Get<DALICommandSelectorViewModel>();

            // The third action has no delay to set. OnSelectedSequenceChanged and Store never read
            // or write a delay for this selector.
            _CommandSelectorVM3.IsDelayApplicable = false;
		}
		
		#endregion
		
		#region Properties
		
		/// <summary>
		/// Data model to be edited for this SequenceSelectorViewModel.
		/// </summary>
		public Common.DataModel<ECDSequence> SelectedSequenceModel
		{
			get => _SelectedSequenceModel;
            set
			{
				// Reference comparison, so assigning the same model instance again does not reload
				// the selectors. Any edits made in the selectors are kept.
				if (_SelectedSequenceModel != value)
				{
					_SelectedSequenceModel = value;
					RaisePropertyChanged(() => SelectedSequenceModel);
					
					// This runs after the change notification, so the selectors are refilled from
					// the new model's data.
					OnSelectedSequenceChanged();
				}
			}
		}
		
		/// <summary>
		/// Delay config mode for this SequenceSelectorViewModel.
		/// Passed to individual DALICommandSelectorViewModel
		/// </summary>
		public SwitchDelayConfig DelayConfigMode
		{
			get => _DelayConfigMode;
            set
			{
				if (_DelayConfigMode != value)
				{
					_DelayConfigMode = value;
					RaisePropertyChanged(() => DelayConfigMode);
				}
			}
		}
		
		/// <summary>
		/// CommandSelectorVM1.
		/// Cannot be public (protected, protected internal, internal).
		/// Otherwise, an exception is thrown on the Xaml File.
		/// </summary>
		public DALICommandSelectorViewModel CommandSelectorVM1
		{
			get => _CommandSelectorVM1;
            protected set
			{
				if (_CommandSelectorVM1 != value)
				{
					_CommandSelectorVM1 = value;
					RaisePropertyChanged(() => CommandSelectorVM1);
				}
			}
		}
		
		/// <summary>
		/// CommandSelectorVM2.
		/// Cannot be public (protected, protected internal, internal).
		/// Otherwise, an exception is thrown on the Xaml File.
		/// </summary>
		public DALICommandSelectorViewModel CommandSelectorVM2
		{
			get => _CommandSelectorVM2;
            protected set
			{
				if (_CommandSelectorVM2 != value)
				{
					_CommandSelectorVM2 = value;
					RaisePropertyChanged(() => CommandSelectorVM2);
				}
			}
		}
		
		/// <summary>
		/// CommandSelectorVM3.
		/// Cannot be public (protected, protected internal, internal).
		/// Otherwise, an exception is thrown on the Xaml File.
		/// </summary>
		public DALICommandSelectorViewModel CommandSelectorVM3
		{
			get => _CommandSelectorVM3;
            protected set
			{
				if (_CommandSelectorVM3 != value)
				{
					_CommandSelectorVM3 = value;
					RaisePropertyChanged(() => CommandSelectorVM3);
				}
			}
		}
		#endregion
	
		#region Methods
		
		/// <summary>
		/// Method to be called when the selected sequence (selected model) is changed
		/// </summary>
		protected void OnSelectedSequenceChanged()
		{
			// The selectors are created in the constructor, so in practice only a null model stops
			// the refresh. A null model leaves the selectors showing the previous sequence.
			if (_SelectedSequenceModel != null 
				&& _CommandSelectorVM1 != null 
				&& _CommandSelectorVM2 != null 
				&& _CommandSelectorVM3 != null)
			{
				int delayMs;
				bool isRelative;
				
				// Old-style profile sequences always decode their delays in Old mode, whatever
				// DelayConfigMode is set to. The same mode is passed to the selectors so they
				// present the value the same way.
				SwitchDelayConfig mode = _SelectedSequenceModel.Data.IsOldStyleProfileSequence
							? SwitchDelayConfig.Old
							: _DelayConfigMode;
							
				// GetDelay takes a one-based slot number. Slots 1 and 2 map to Delay1 and Delay2.
				_SelectedSequenceModel.Data.GetDelay(1, mode, out delayMs, out isRelative);
				// The action is set before the delay, so each selector gets its action first and
				// then its delay, decoded with the same mode.
				_CommandSelectorVM1.SelectedActionId = _SelectedSequenceModel.Data.ActionId1;
				_CommandSelectorVM1.UpdateDelay(delayMs, isRelative, mode);
				
				_SelectedSequenceModel.Data.GetDelay(2, mode, out delayMs, out isRelative);
				_CommandSelectorVM2.SelectedActionId = _SelectedSequenceModel.Data.ActionId2;
				_CommandSelectorVM2.UpdateDelay(delayMs, isRelative, mode);
				
				// No delay is read for slot 3, because that selector was marked as having no
				// delay.
				_CommandSelectorVM3.SelectedActionId = _SelectedSequenceModel.Data.ActionId3;
			}
		}
		
		/// <summary>
		/// Method to save input from all DALICommandSelectorViewModel for
		/// ActionId1-3 and Delay1-2
		/// </summary>
		public void Store()
		{
			// Store writes nothing when no model is selected, so calling it with no selection does
			// nothing.
			if (_SelectedSequenceModel != null 
				&& _CommandSelectorVM1 != null 
				&& _CommandSelectorVM2 != null 
				&& _CommandSelectorVM3 != null)
			{
				// The selectors' current values overwrite the model's data directly. Whether the
				// change is saved or thrown away is left to the owner of the DataModel.
				_SelectedSequenceModel.Data.ActionId1 = _CommandSelectorVM1.SelectedAction;
				// GetDecodedDelay converts the selector's value back to the stored form for
				// Delay1.
				_SelectedSequenceModel.Data.Delay1 = _CommandSelectorVM1.GetDecodedDelay();
				_SelectedSequenceModel.Data.ActionId2 = _CommandSelectorVM2.SelectedAction;
				_SelectedSequenceModel.Data.Delay2 = _CommandSelectorVM2.GetDecodedDelay();
				// Delay3 is not written, since the third slot has no delay.
				_SelectedSequenceModel.Data.ActionId3 = _CommandSelectorVM3.SelectedAction;
			}
		}
		#endregion
	}
}
