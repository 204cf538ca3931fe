/*
 * Edits one DALI action choice and a switch delay, and turns the delay into a single encoded
 * value. The action is a free integer: IsCustom and SelectedActionId report 150 when it is 150 or
 * missing from ActionOptions. Each delay property setter leads into AdjustDelayLimitation or
 * CorrectDelayValue. These set the maximum, the step and the evenness of the delay according to
 * _Mode and the delay unit. UpdateDelay loads a stored value and mode, and GetDecodedDelay packs
 * the edited value back. In two-bit mode, whole minutes set the high bit, and seconds are stored
 * halved.
 */
using System.Waf.Applications;
using Lorsalix.App.Common;
using Lorsalix.App.DALI.Common;
using DaliBuilding.Applications.Views;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// Associates command value to custom zone settings.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DALICommandSelectorViewModel : ViewModel<IDALICommandSelectorView>
    {
        #region Fields

        /// <summary>
        /// Values for _SelectedDelayType; 1 means minutes and 0 means seconds.
        /// </summary>
        protected const int DELAY_TYPE_SECOND = 0;
        protected const int DELAY_TYPE_MINUTE = 1;
        
        protected int _MaximumDelayValue;
        protected int _DelayIncrementValue;
        /// <summary>
        /// Set only by UpdateDelay; until then it holds its default enum value, which governs the
        /// first AdjustDelayLimitation call in the constructor.
        /// </summary>
        protected SwitchDelayConfig _Mode;
        protected int _SelectedActionId;
        /// <summary>
        /// Backing value for both SelectedAction and SelectedActionId.
        /// </summary>
        protected int _SelectedAction; 
        protected int _SelectedDelay;
        protected byte _SelectedDelayType;
        protected IList<ActionTag> _ActionOptions;
        /// <summary>
        /// Starts true and is changed only through its setter.
        /// </summary>
        protected bool _IsDelayApplicable = true;
        /// <summary>
        /// UpdateDelay sets this to true only for two-bit mode.
        /// </summary>
        protected bool _IsDelayTypeApplicable = true;
        
        #endregion

        #region Constructor

        [ImportingConstructor]
        public DALICommandSelectorViewModel(IDALICommandSelectorView view) : base(view)
        {
            // Options are filled before AdjustDelayLimitation so IsCustom has a list to check
            // against from the start.
            _ActionOptions = ActionTag.SequenceList;
            AdjustDelayLimitation();
        }

        #endregion

        #region Events

        #endregion

        #region Properties

        public bool IsDelayApplicable
        {
            get { return _IsDelayApplicable; }
            set
            {
                if (_IsDelayApplicable != value)
                {
                    _IsDelayApplicable = value;
                    RaisePropertyChanged(() => IsDelayApplicable);
                }
            }
        }

        public bool IsDelayTypeApplicable
        {
            get { return _IsDelayTypeApplicable; }
            set
            {
                if (_IsDelayTypeApplicable != value)
                {
                    _IsDelayTypeApplicable = value;
                    RaisePropertyChanged(() => IsDelayTypeApplicable);
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum delay.
        /// </summary>
        public int MaximumDelayValue
        {
            get { return _MaximumDelayValue; }
            set
            {
                if (_MaximumDelayValue != value)
                {
                    _MaximumDelayValue = value;
                    RaisePropertyChanged(() => MaximumDelayValue);
                }
            }
        }

        /// <summary>
        /// Gets or sets the delay increment value.
        /// </summary>
        public int DelayIncrementValue
        {
            get { return _DelayIncrementValue; }
            set
            {
                if (_DelayIncrementValue != value)
                {
                    _DelayIncrementValue = value;
                    RaisePropertyChanged(() => DelayIncrementValue);
                }
            }
        }

        public bool IsCustom
        {
            get
            {
                // True when no option has this id or the id is 150. For example, if ActionOptions
                // lacks id 42, then 42 is custom. With a null option list, only 150 counts as
                // custom.
                return (_ActionOptions != null &&
                        _ActionOptions.Count(act => act.Id == _SelectedAction) == 0) || _SelectedAction == 150;
            }
        }
        
        public int SelectedAction
        {
            get { return _SelectedAction; }
            set
            {
                if (_SelectedAction != value)
                {
                    _SelectedAction = value;
                    RaisePropertyChanged(() => SelectedAction);
                    OnActionChanged();
                }
            }
        }

        public int SelectedActionId
        {
            // Any custom action reads back as 150, while the real value stays in _SelectedAction;
            // setting this property stores the value as given.
            get { return IsCustom ? 150 : _SelectedAction; }
            set { SelectedAction = value; }
        }
        
        public int SelectedDelay
        {
            get { return _SelectedDelay; }
            set
            {
                if (_SelectedDelay != value)
                {
                    _SelectedDelay = value;
                    RaisePropertyChanged(() => SelectedDelay);
                    // Rounds an odd seconds value down in two-bit mode. Its own nested set raises
                    // this setter once more, which stops because the value is then even.
                    CorrectDelayValue();
                }
            }
        }

        public byte SelectedDelayType
        {
            get { return _SelectedDelayType; }
            set
            {
                if (_SelectedDelayType != value)
                {
                    _SelectedDelayType = value;
                    RaisePropertyChanged(() => SelectedDelayType);
                    // A unit change alters the maximum and the step and can round the current
                    // delay down.
                    AdjustDelayLimitation();
                }
            }
        }

        public IList<ActionTag> ActionOptions
        {
            get { return _ActionOptions; }
            protected set
            {
                if (_ActionOptions != value)
                {
                    _ActionOptions = value;
                    RaisePropertyChanged(() => ActionOptions);
                }
            }
        }

        public IList<KeyValuePair<string, byte>> DelayTypeOptions
        {
            get
            {
                // A new list is built on each read, with minutes listed first.
                return new List<KeyValuePair<string, byte>>() {
                                                                new KeyValuePair<string, byte>("Mins", DELAY_TYPE_MINUTE),
                                                                new KeyValuePair<string, byte>("Secs", DELAY_TYPE_SECOND)
                                                              };
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates properties' states to trigger UI refresh.
        /// </summary>
        protected void OnActionChanged()
        {
            // Both derived properties read _SelectedAction, so they must be re-raised whenever it
            // changes.
            RaisePropertyChanged(() => IsCustom);
            RaisePropertyChanged(() => SelectedActionId);
        }

        public void UpdateDelay(int delayValue, bool isInMinute, SwitchDelayConfig mode)
        {
            // The mode is assigned to the field directly, without its own notification, so the
            // setters below already see the new mode.
            _Mode = mode;
            IsDelayTypeApplicable = (_Mode == SwitchDelayConfig.TwoBitCoded);

            // The unit is set before the value, so its limits exist when the value's setter runs
            // the odd-seconds correction.
            SelectedDelayType = (byte)(isInMinute ? DELAY_TYPE_MINUTE : DELAY_TYPE_SECOND);
            SelectedDelay = delayValue;
            // Called explicitly because the type setter skips AdjustDelayLimitation when the unit
            // is unchanged, while the mode may have changed.
            AdjustDelayLimitation();
        }

        public int GetDecodedDelay()
        {
            if (_Mode == SwitchDelayConfig.TwoBitCoded)
            {
                if (_SelectedDelayType == DELAY_TYPE_MINUTE)
                {
                    // Minutes keep the low seven bits and set the top bit; 5 minutes gives 5 |
                    // 0x80 = 133.
                    return (_SelectedDelay & 0x7F) | 0x80;
                }
                else
                {
                    // Seconds are stored halved without the top bit; 30 seconds gives 15, and 254
                    // gives 127.
                    return (_SelectedDelay / 2) & 0x7F;
                }
            }
            else
            {
                // In any other mode, the value is returned as entered.
                return SelectedDelay;
            }
        }

        protected void AdjustDelayLimitation()
        {
            if (_Mode == SwitchDelayConfig.TwoBitCoded)
            {
                // 2-bit character
                if (_SelectedDelayType == DELAY_TYPE_MINUTE)
                {
                    MaximumDelayValue = 0x7F; // 127 mins
                    DelayIncrementValue = 1;
                }
                else
                {
                    MaximumDelayValue = 0xFE; // 254 secs

                    // only support delay in 2 seconds increment
                    DelayIncrementValue = 2;
                    // Switching to seconds can leave an odd value from minutes mode, so it is
                    // rounded down to the 2-second step at once.
                    CorrectDelayValue();
                }
            }
            else
            {
                // binary, maximum 255 secs
                MaximumDelayValue = 0xFF; // 255
                // The step resets to 1, but an odd value left from two-bit seconds mode is kept as
                // it is.
                DelayIncrementValue = 1;
            }
        }

        protected void CorrectDelayValue()
        {
            if (_Mode == SwitchDelayConfig.TwoBitCoded && _SelectedDelayType == DELAY_TYPE_SECOND && SelectedDelay % 2 != 0)
            {
                // Steps down to the next even value; 7 becomes 6. The new value goes through the
                // setter again, which re-checks and stops.
                SelectedDelay-=1;
            }
        }

        #endregion
    }
}
