/*
 * Backs a dialog for editing a switch's advanced timing values. Callers set SwitchTimingModel and
 * then call ShowDialog, which sets this dialog's help context and opens the view modally. The OK
 * command recomputes the long-press start from the short-press value and closes only when the
 * short press does not exceed it. The Cancel command calls CancelEdit on the timing model, clears
 * it and closes. Both close paths go through Hide, which clears the help context.
 */
namespace DaliBuilding.Applications.ViewModels
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq.Expressions;
    using System.Waf.Applications;
    using System.Windows.Input;
    using Dali.Data;
    using DaliBuilding.Applications.Common;
    using DaliBuilding.Applications.Views;
    
    
    [Export()]
    public class SwitchAdvancedSettingsViewModel : ViewModel<ISwitchAdvancedSettingsView>, IHelpContextSensitiveViewModel
    {
        protected string _Title;

        protected ICommand _OKCommand;
        protected ICommand _CancelCommand;

        private DataModel<Point> _PointParent;
        private DataModel<ECDSwitch> _SwitchModel;
        /// <summary>
        /// Holds the record being edited; Store and Cancel both read it, so it must be set before
        /// either command runs.
        /// </summary>
        private DataModel<ECDSwitchTiming> _SwitchTimingModel;

        [ImportingConstructor]
        public SwitchAdvancedSettingsViewModel(ISwitchAdvancedSettingsView view) : base(view)
        {
            Title = "Edit Advanced Timings";
            WireCommands();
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

        public DataModel<Point> PointParent
        {
            get
            {
                return _PointParent;
            }
            set
            {
                if (_PointParent != value)
                {
                    _PointParent = value;
                    RaisePropertyChanged(() => PointParent);
                }
            }
        }

        public DataModel<ECDSwitch> SwitchModel
        {
            get
            {
                return _SwitchModel;
            }
            set
            {
                if (_SwitchModel != value)
                {
                    _SwitchModel = value;
                    RaisePropertyChanged(() => SwitchModel);
                }
            }
        }

        public DataModel<ECDSwitchTiming> SwitchTimingModel
        {
            get
            {
                return _SwitchTimingModel;
            }
            set
            {
                if (_SwitchTimingModel != value)
                {
                    _SwitchTimingModel = value;
                    RaisePropertyChanged(() => SwitchTimingModel);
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
        /// Pairs a display label with the short value stored for each power-on mode; a new list is
        /// built on every read, so changes made to a returned list are not kept.
        /// </summary>
        public IList<KeyValuePair<string, short>> PowerOnModeOptions
        {
            get
            {
                return new List<KeyValuePair<string, short>>()
                {
                    new KeyValuePair<string,short>("On", 0),
                    new KeyValuePair<string,short>("Off", 85),
                    new KeyValuePair<string,short>("Restore Last", 255)
                };
            }
        }

        /// <summary>
        /// Assigns the backing fields directly, so no property-change notification is raised; it
        /// runs from the constructor.
        /// </summary>
        protected void WireCommands()
        {
            this._OKCommand = new DelegateCommand(Store);
            this._CancelCommand = new DelegateCommand(Cancel);
        }

        #region IControllableViewModel Members

        /// <summary>
        /// Fixed help topic id that ShowDialog sets as the temporary help context and Hide clears.
        /// </summary>
        public int HelpContextId
        {
            get { return 21983; }
        }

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
            // LongPressStart is always overwritten with the value forced from ShortPress before
            // the check, so any value entered for it is replaced; ShortPress is narrowed to a byte
            // for the lookup.
            this._SwitchTimingModel.Data.LongPressStart = (int)ECDSwitchTiming.GetForcedLongPressValue((byte) _SwitchTimingModel.Data.ShortPress);
            // When ShortPress still exceeds the forced start, the error is shown and the method
            // returns without calling Hide, leaving the dialog open for correction.
            if (this._SwitchTimingModel != null && this._SwitchTimingModel.Data.ShortPress > this._SwitchTimingModel.Data.LongPressStart)
            {
                MessageServiceHelper.DefaultService.ShowError("Short Press Period value can not be bigger than Long Press Start.");
                return;
            }
            Hide();
        }

        protected void Cancel()
        {
            // CancelEdit runs before the model is cleared; setting the property to null raises its
            // change notification, and a null model at this point would throw.
            SwitchTimingModel.CancelEdit();
            SwitchTimingModel = null;

            Hide();
        }

        /// <summary>
        /// Hide the view.
        /// </summary>
        public void Hide()
        {
            // The help context is cleared before hiding, on both the OK and Cancel close paths.
            HelpFileServiceHelper.DefaultService.ClearTemporaryContextId();
            this.ViewCore.Hide();
        }

        #endregion
    }
}
