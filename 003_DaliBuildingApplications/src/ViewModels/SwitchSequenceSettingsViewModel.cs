/*
 * Backs a dialog for choosing a sequence, delegating the selection and its storage to a
 * SequenceSelectorViewModel obtained from the view-model factory at construction. The delay
 * configuration mode and the selected sequence model are forwarded to that selector rather than
 * kept here. ShowDialog sets this dialog's help context and opens the view modally. OK asks the
 * selector to store and then closes. Cancel calls CancelEdit on any selected sequence, clears the
 * selection and closes. Both close paths go through Hide, which clears the help context.
 */
namespace DaliBuilding.Applications.ViewModels
{
    using System.ComponentModel.Composition;
    using System.Linq.Expressions;
    using System.Waf.Applications;
    using System.Windows;
    using System.Windows.Input;
    using Lorsalix.App.Common;
    using Dali.Data;
    using DaliBuilding.Applications.Common;
    using DaliBuilding.Applications.Views;


    [Export()]
    public class SwitchSequenceSettingsViewModel : ViewModel<ISwitchSequenceSettingsView>, IHelpContextSensitiveViewModel
    {
        protected string _Title;

        protected ICommand _OKCommand;
        protected ICommand _CancelCommand;
        protected int _HelpContextId;

        protected SwitchDelayConfig _DelayConfigMode;
        protected SequenceSelectorViewModel _SequenceSelectorVM;

        [ImportingConstructor]
        public SwitchSequenceSettingsViewModel(ISwitchSequenceSettingsView view) : base(view)
        {
            // Fetched here so DelayConfigMode and SelectedSequenceModel have a target; Store and
            // Cancel use it without a null check, so it must not be set to null while the dialog
            // is open.
            this._SequenceSelectorVM = ViewModelFactory.DefaultFactory.Get<SequenceSelectorViewModel>();
            
            // Default help topic id; callers can change it through HelpContextId before ShowDialog
            // reads it.
            _HelpContextId = 20471;
            WireCommand();
        }
        
        public int HelpContextId
        {
            get
            {
                return _HelpContextId;
            }
            set
            {
                // Unlike the other setters, no change notification is raised, so a bound view will
                // not see a new id.
                if (_HelpContextId != value)
                {
                    _HelpContextId = value;
                }
            }
        }

        public SwitchDelayConfig DelayConfigMode
        {
            get
            {
                return _DelayConfigMode;
            }
            set
            {
                if (_DelayConfigMode != value)
                {
                    _DelayConfigMode = value;
                    RaisePropertyChanged(() => DelayConfigMode);

                    // The mode reaches only the selector present when it changes; a selector
                    // assigned later through SequenceSelectorVM does not receive the current mode.
                    if (_SequenceSelectorVM != null)
                    {
                        _SequenceSelectorVM.DelayConfigMode = _DelayConfigMode;
                    }
                }
            }
        }

        public SequenceSelectorViewModel SequenceSelectorVM
        {
            get
            {
                return _SequenceSelectorVM;
            }
            set
            {
                if (_SequenceSelectorVM != value)
                {
                    _SequenceSelectorVM = value;
                    RaisePropertyChanged(() => SequenceSelectorVM);
                }
            }
        }

        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    RaisePropertyChanged(() => Title);
                }
            }
        }

        public ICommand OKCommand
        {
            get
            {
                return _OKCommand;
            }
            set
            {
                if (_OKCommand != value)
                {
                    _OKCommand = value;
                    RaisePropertyChanged(() => OKCommand);
                }
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return _CancelCommand;
            }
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
        /// Reads and writes pass through to the selector; with no selector the getter returns null
        /// and the setter does nothing, and no change notification is raised here.
        /// </summary>
        public DataModel<ECDSequence> SelectedSequenceModel
        {
            get
            {
                if (_SequenceSelectorVM == null)
                {
                    return null;
                }
                return _SequenceSelectorVM.SelectedSequenceModel;
            }
            set
            {
                if (_SequenceSelectorVM != null)
                {
                    _SequenceSelectorVM.SelectedSequenceModel = value;
                }
            }
        }

        protected void WireCommand()
        {
            // Backing fields are assigned directly, so no property-change notification is raised.
            this._OKCommand = new DelegateCommand(Store);
            this._CancelCommand = new DelegateCommand(Cancel);
        }



        #region IControllableViewModel Members

        /// <summary>
        /// Show the view as dialog.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public void ShowDialog(object owner)
        {
            HelpFileServiceHelper.DefaultService.SetTemporaryContextId(HelpContextId);
            this.ViewCore.ShowDialog(owner);
        }

        protected void Store()
        {
            // Saving is delegated to the selector before the dialog hides.
            _SequenceSelectorVM.Store();
            Hide();
        }

        protected void Cancel()
        {
            // With no selection there is nothing to roll back, so only the dialog closes;
            // otherwise the edit is cancelled and the selection cleared before hiding.
            if (_SequenceSelectorVM.SelectedSequenceModel != null)
            {
                _SequenceSelectorVM.SelectedSequenceModel.CancelEdit();
                _SequenceSelectorVM.SelectedSequenceModel = null;
            }

            Hide();
        }

        /// <summary>
        /// Hide the view.
        /// </summary>
        public void Hide()
        {
            // Clears the help context set in ShowDialog before hiding, on both the OK and Cancel
            // paths.
            HelpFileServiceHelper.DefaultService.ClearTemporaryContextId();
            this.ViewCore.Hide();
        }

        #endregion
    }
}
