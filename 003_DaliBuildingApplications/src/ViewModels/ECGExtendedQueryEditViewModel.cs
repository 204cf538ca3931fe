/*
 * Drives a modal dialog that asks for a new value to store for an extended query result. Update
 * takes a result, fills the title, prompt text and starting NewValue, and keeps the result so
 * StoreCommandValue can later turn a timing result's DTR into a store code. ShowDialog and Hide
 * delegate to the view, and the cancel command built in WireCommands just calls Hide. StoreCommand
 * is not created here and must be assigned through its property.
 */
using System.ComponentModel.Composition;
using System.Waf.Applications;
using Lorsalix.App.DALI.Common.ExtendedQuery;
using DaliBuilding.Applications.Views;
using System.Windows.Input;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class ECGExtendedQueryEditViewModel : CommsActivatableViewModel<IECGExtendedQueryEditView>
    {
        #region Private fields

        string _Title;
        string _EditedValueText;
        int _NewValue;
        /// <summary>
        /// Last result passed to Update, null if none; StoreCommandValue reads it on every access,
        /// so it always reflects the most recent Update.
        /// </summary>
        IExtendedQueryResult _Result;

        ICommand _StoreCommand;
        ICommand _CancelCommand;

        #endregion // Private fields

        #region Constructors

        [ImportingConstructor]
        public ECGExtendedQueryEditViewModel(IECGExtendedQueryEditView view)
            : base(view)
        {
        }

        #endregion // Constructors

        #region UI properties

        public ICommand StoreCommand
        {
            get { return _StoreCommand; }
            set
            {
                if (_StoreCommand != value)
                {
                    _StoreCommand = value;
                    RaisePropertyChanged(() => StoreCommand);
                }
            }
        }


        public string Title
        {
            get { return _Title; }
            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    RaisePropertyChanged(() => Title);
                }
            }
        }

        public string EditedValueText
        {
            get { return _EditedValueText; }
            set
            {
                if (_EditedValueText != value)
                {
                    _EditedValueText = value;
                    RaisePropertyChanged(() => EditedValueText);
                }
            }
        }

        public int NewValue
        {
            get { return _NewValue; }
            set
            {
                if (_NewValue != value)
                {
                    _NewValue = value;
                    RaisePropertyChanged(() => NewValue);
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

        public override int HelpContextId
        {
            get 
            {
                return 21388;    
            }
        }
        #endregion
          
        #region UI helpers
        protected override void WireCommands()
        {
            // Sets the field directly, so no PropertyChanged is raised for CancelCommand here;
            // StoreCommand is left untouched.
            _CancelCommand = new DelegateCommand(Hide);
        }

        /// <summary>
        /// Stores the result first, then picks one of three cases: a timing result, any other
        /// result, or null.
        /// </summary>
        public void Update(IExtendedQueryResult result)
        {
            _Result = result;
            if (result != null)
            {
                ExtendedEmergencyTimingQueryResult timingQueryResult = result as ExtendedEmergencyTimingQueryResult;
                if (timingQueryResult != null)
                {
                    // For a timing result the dialog starts at the result's low value, and the
                    // text is built from its own query and DTR.
                    this.NewValue = timingQueryResult.LowValue;
                    UpdateText(ExtendedQueryHelper.GetCommandText(result.DeviceType, timingQueryResult.Query, timingQueryResult.Dtr));
                }
                else
                {
                    // For a non-timing result, 255 is passed in place of a DTR and the starting
                    // value is 0.
                    UpdateText(ExtendedQueryHelper.GetCommandText(result.DeviceType, result.Query, (byte)255));
                    this.NewValue = 0;
                }
             
            }
            else
            {
                // With a null result only NewValue is reset; Title and EditedValueText keep the
                // text from the previous call.
                this.NewValue = 0;
            }
        }

        protected void UpdateText(string editedDescription)
        {
            // For a description "D" this gives the title "Store D" and the prompt "New value for
            // D:".
            this.Title = string.Format("Store {0}", editedDescription);
            this.EditedValueText = string.Format("New value for {0}:", editedDescription);
        }

        public void ShowDialog(object owner)
        {
            this.ViewCore.ShowDialog(owner);
        }

        public void Hide()
        {
            this.ViewCore.Hide();
        }

        /// <summary>
        /// Only a timing result with a DTR from 0x04 to 0x07 gives a non-zero value, each being its
        /// DTR plus 0xE8, for example 0x05 gives 0xED; any other DTR, a non-timing result, or no
        /// result gives 0.
        /// </summary>
        public byte StoreCommandValue
        {
            get
            {
                if (_Result != null)
                {
                    ExtendedEmergencyTimingQueryResult timingQueryResult = _Result as ExtendedEmergencyTimingQueryResult;
                    if (timingQueryResult != null)
                    {
                        switch (timingQueryResult.Dtr)
                        {
                            case 0x04:
                                return 0xEC;     // 236

                            case 0x05:
                                return 0xED;     // 237

                            case 0x06:
                                return 0xEE;     // 238

                            case 0x07:
                                return 0xEF;     // 239

                        }
                    }
                }
                return 0;
            }
        }

        #endregion // UI helpers
    }
}
