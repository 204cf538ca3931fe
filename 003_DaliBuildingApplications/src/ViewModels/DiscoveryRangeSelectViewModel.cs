/*
 * Holds the input for a discovery dialog bound to IDiscoveryRangeSelectView: three address parts
 * plus a start and end value, all kept as strings. Each setter raises a change notification only
 * when the value differs, and setting StartRange also fills an empty EndRange. The caller opens
 * the view with ShowDialog. ValidateData reports whether every field is filled, and first swaps
 * the two range values when both parse as integers and are in descending order. CancelCommand
 * closes the view through Hide.
 */
using System;
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Input;

using DaliBuilding.Applications.Views;
using System.Globalization;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class DiscoveryRangeSelectViewModel : ViewModel<IDiscoveryRangeSelectView>
    {
        #region Construction

        [ImportingConstructor]
        public DiscoveryRangeSelectViewModel(IDiscoveryRangeSelectView view) : base(view)
        {
            // Only CancelCommand is created here; SearchCommand stays null unless a caller assigns
            // it through its setter.
            WireCommands();
            // Starting every field at an empty string rather than null keeps IsDataComplete false
            // until the user fills them in.
            _Address1 = String.Empty;
            _Address2 = String.Empty;
            _Address3 = String.Empty;
            _StartRange = String.Empty;
            _EndRange = String.Empty;
        }
        #endregion

        #region Block of protected fields backing the public properties
        protected string _Address1;
        protected string _Address2;
        protected string _Address3;
        protected string _StartRange;
        protected string _EndRange;

        
        protected ICommand _SearchCommand;
        protected ICommand _CancelCommand;
        #endregion

        #region Block of public properties
        public string Address1
        {
            get
            {
                return _Address1;
            }
            set
            {
                if (_Address1 != value)
                {
                    _Address1 = value;
                    RaisePropertyChanged(() => Address1);
                }
            }
        }
        public string Address2
        {
            get
            {
                return _Address2;
            }
            set
            {
                if (_Address2 != value)
                {
                    _Address2 = value;
                    RaisePropertyChanged(() => Address2);
                }
            }
        }
        public string Address3
        {
            get
            {
                return _Address3;
            }
            set
            {
                if (_Address3 != value)
                {
                    _Address3 = value;
                    RaisePropertyChanged(() => Address3);

                }
            }
        }
        public string StartRange
        {
            get
            {
                return _StartRange;
            }
            set
            {
                if (_StartRange != value)
                {
                    _StartRange = value;
                    RaisePropertyChanged(() => StartRange);

                    // Copies the start into an empty EndRange so a single-value range needs only
                    // one entry. Once EndRange holds text, later StartRange changes leave it
                    // alone: start "7" on an empty end gives end "7", and a later start of "9"
                    // keeps end "7".
                    if (String.IsNullOrEmpty(_EndRange))
                    {
                        this.EndRange = _StartRange;
                    }

                }
            }
        }
        public string EndRange
        {
            get
            {
                return _EndRange;
            }
            set
            {
                if (_EndRange != value)
                {
                    _EndRange = value;
                    RaisePropertyChanged(() => EndRange);
                }
            }
        }
        public ICommand SearchCommand
        {
            get
            {
                return _SearchCommand;
            }
            set
            {
                if (_SearchCommand != value)
                {
                    _SearchCommand = value;
                    RaisePropertyChanged(() => SearchCommand);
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
        #endregion

        #region Block of actions

        public void ShowDialog(object owner)
        {
            ViewCore.ShowDialog(owner);
        }

        public void Hide()
        {
            ViewCore.Hide();
        }

        #endregion

        #region Block of functions

        /// <summary>
        /// True only when all five fields are non-null and non-empty; whitespace-only text counts
        /// as filled.
        /// </summary>
        protected bool IsDataComplete
        {
            get
            {
                return (!String.IsNullOrEmpty(_Address1) &&
                        !String.IsNullOrEmpty(_Address2) &&
                        !String.IsNullOrEmpty(_Address3) &&
                        !String.IsNullOrEmpty(_StartRange) &&
                        !String.IsNullOrEmpty(_EndRange));
            }
        }

        /// <summary>
        /// Returns false when any field is empty. Otherwise it returns true, even when the range
        /// values are not integers, and in that case leaves them as typed.
        /// </summary>
        public bool ValidateData()
        {
            if (IsDataComplete)
            {
                int s, e;

                // Swaps descending numeric ranges, so start "20" and end "5" become start "5" and
                // end "20". Equal or ascending values and any non-integer text are left unchanged.
                if (Int32.TryParse(_StartRange, out s) && Int32.TryParse(_EndRange, out e) && s > e)
                {
                    // EndRange is non-empty at this point, so the StartRange setter does not copy
                    // into it. The next assignment then completes the swap, using
                    // invariant-culture formatting.
                    this.StartRange = e.ToString(CultureInfo.InvariantCulture);
                    this.EndRange = s.ToString(CultureInfo.InvariantCulture);
                }

                return true;
            }

            return false;
        }



        #endregion

        #region Block of Command wiring functions

        protected void WireCommands()
        {
            // Cancelling only hides the view; the field values stay as entered for the next
            // ShowDialog.
            _CancelCommand = new DelegateCommand(() => Hide());
        }

        #endregion

    }
}
