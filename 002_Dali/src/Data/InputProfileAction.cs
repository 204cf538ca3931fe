/*
 * Holds one input profile action whose fields can also be read and written as a single numeric
 * Param. Reading Param packs the current fields through DaliFormatHelper.StoreInputProfileAction.
 * Setting Param unpacks the action type, the value and four flag bits through
 * ExtractInputProfileAction. Unpacking writes the backing fields directly, so it raises no
 * property-change notifications, unlike the individual setters.
 */
using System;
using System.Linq.Expressions;
using Lorsalix.App.Common;
using Dali.Common;


namespace Dali.Data
{
    public class InputProfileAction : BasePropertyAwareObject
    {
        protected double _Param;
        protected int _ActionType;
        protected int _ActionValue;
        protected string _ArcLevelPercentage;
        protected bool _Enabled;
        protected bool _OnlyIfUnoccupied;
        protected bool _OnlyIfOn;
        protected bool _OnlyIfOff;

        #region Constructors -----------------
        public InputProfileAction() { }
        #endregion

        #region Public Properties --------------
        /// <summary>
        /// The getter repacks on every read, so the value last assigned is replaced by whatever
        /// StoreValue computes from the unpacked fields.
        /// </summary>
        public double Param
        {
            get
            {
                StoreValue();
                return _Param;
            }
            set
            {
                _Param = value;
                ExtractValue();
            }
        }

        public bool Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                if (_Enabled != value)
                {
                    _Enabled = value;
                    SendPropertyChanged(() => Enabled);
                }
            }
        }

        public bool OnlyIfUnoccupied
        {
            get
            {
                return _OnlyIfUnoccupied;
            }
            set
            {
                if (_OnlyIfUnoccupied != value)
                {
                    _OnlyIfUnoccupied = value;
                    SendPropertyChanged(() => OnlyIfUnoccupied);
                }
            }
        }

        public bool OnlyIfOn
        {
            get
            {
                return _OnlyIfOn;
            }
            set
            {
                if (_OnlyIfOn != value)
                {
                    _OnlyIfOn = value;
                    SendPropertyChanged(() => OnlyIfOn);
                }
            }
        }

        public bool OnlyIfOff
        {
            get
            {
                return _OnlyIfOff;
            }
            set
            {
                if (_OnlyIfOff != value)
                {
                    _OnlyIfOff = value;
                    SendPropertyChanged(() => OnlyIfOff);
                }
            }
        }

        public int ActionType
        {
            get
            {
                return _ActionType;
            }
            set
            {
                if (_ActionType != value)
                {
                    _ActionType = value;
                    SendPropertyChanged(() => ActionType);
                }
            }
        }

        public int ActionValue
        {
            get
            {
                return _ActionValue;
            }
            set
            {
                if (_ActionValue != value)
                {
                    _ActionValue = value;
                    SendPropertyChanged(() => ActionValue);
                    // The percentage text is recomputed only here, and only if ActionType is
                    // already 1. ActionType must therefore be set before ActionValue, and a Param
                    // assignment leaves the text as it was.
                    if (_ActionType == 1)
                    {
                        // The cast to byte keeps only the low eight bits of values above 255.
                        ArcLevelPercentage = DaliQueryHelper.GetArcLevelPercentage((byte)_ActionValue, false, "-");
                    }
                }
            }
        }

        public string ArcLevelPercentage
        {
            get
            {
                return _ArcLevelPercentage;
            }
            set
            {
                if (_ArcLevelPercentage != value)
                {
                    _ArcLevelPercentage = value;
                    SendPropertyChanged(() => ArcLevelPercentage);
                }
            }
        }
        #endregion

        #region Pirvate Methods ---------------------
        protected void StoreValue()
        {
            int param;
            // The flags are passed in the order unoccupied, off, on, enabled, which matches bit
            // positions 0 to 3 in ExtractValue.
            DaliFormatHelper.StoreInputProfileAction(ActionType, ActionValue, OnlyIfUnoccupied, OnlyIfOff, OnlyIfOn, Enabled, out param);
            _Param = Convert.ToDouble(param);
        }

        protected void ExtractValue()
        {
            int hex, actionType, actionValue;
            // Param is parsed from its string form. Each flag is then read from its own bit of
            // hex: 0 is unoccupied, 1 is off, 2 is on and 3 is enabled.
            DaliFormatHelper.ExtractInputProfileAction(_Param.ToString(), out hex, out actionType, out actionValue);
            _ActionType = actionType;
            _ActionValue = actionValue;
            _OnlyIfUnoccupied = (BitwiseHelper.GetBit(hex, 0) == 1);
            _OnlyIfOff = (BitwiseHelper.GetBit(hex, 1) == 1);
            _OnlyIfOn = (BitwiseHelper.GetBit(hex, 2) == 1);
            _Enabled = (BitwiseHelper.GetBit(hex, 3) == 1);
        }
        #endregion
    }
}
