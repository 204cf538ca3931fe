/*
 * Dialog view model that writes one location string to a list of selected items. Reset with a list
 * of locations builds the options, using each string as both key and value, and preselects a
 * default. The OK command applies SelectedLocation to each selected item that also implements
 * IData, saves it and hides the dialog. A null or empty location shows an error instead and leaves
 * the dialog open. The parameterless Reset only clears the current choice.
 */
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Waf.Foundation;
using System.Windows.Input;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class SetLocationViewModel : ViewModel<ISetLocationView>, Dali.Common.IProgressTrackable
    {
        #region Fields

        protected IList<Dali.Data.ILocatable>   _SelectedItems;
        protected string                        _SelectedLocation;
        /// <summary>
        /// Key and value are always the same string, as built in Reset.
        /// </summary>
        protected IList<KeyValuePair<string, string>> _LocationOptions;

        protected ICommand _StopTaskCommand;
        protected ICommand _OKCommand;
        protected ICommand _CancelCommand;

        #endregion

        [ImportingConstructor]
        public SetLocationViewModel(ISetLocationView view) : base(view)
        {
            WireCommands();
        }

        #region Properties

        public Lorsalix.App.Common.IProgressStatus CurrentProgressStatus    { get; protected set; }

        public bool IsBusy { get; protected set; }

        public ICommand StopTaskCommand
        {
            get { return _StopTaskCommand; }
            set
            {
                if (_StopTaskCommand != value)
                {
                    _StopTaskCommand = value;
                    RaisePropertyChanged(() => StopTaskCommand);
                }
            }
        }

        public ICommand OKCommand
        {
            get { return _OKCommand; }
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

        public IList<Dali.Data.ILocatable> SelectedItems
        {
            get { return _SelectedItems; }
            set
            {
                if (_SelectedItems != value)
                {
                    _SelectedItems = value;
                    RaisePropertyChanged(() => SelectedItems);
                }
            }
        }

        public string SelectedLocation
        {
            get { return _SelectedLocation; }
            set
            {
                if (_SelectedLocation != value)
                {
                    _SelectedLocation = value;
                    RaisePropertyChanged(() => SelectedLocation);
                }
            }
        }

        public IList<KeyValuePair<string, string>> LocationOptions
        {
            get { return _LocationOptions; }
            set
            {
                if (_LocationOptions != value)
                {
                    _LocationOptions = value;
                    RaisePropertyChanged(() => LocationOptions);
                }
            }
        }

        #endregion

        #region Command Handling

        /// <summary>
        /// Sets the backing fields directly, so no PropertyChanged is raised for these two
        /// commands.
        /// </summary>
        protected void WireCommands()
        {
            _OKCommand      = new DelegateCommand(this.SetLocation);
            _CancelCommand  = new DelegateCommand(this.Hide);
        }
        #endregion

        /// <summary>
        /// Requires _SelectedItems to be non-null once a location is set. Nothing is validated
        /// beyond emptiness, so any non-empty string, including whitespace, is written.
        /// </summary>
        protected void SetLocation()
        {
            if (!string.IsNullOrEmpty(_SelectedLocation))
            {
                foreach (Dali.Data.ILocatable item in _SelectedItems)
                {
                    // Items that do not implement IData are skipped silently: their Location is
                    // neither changed nor saved.
                    if (item is Dali.Common.IData)
                    {
                        item.Location      = _SelectedLocation;
                        ((Dali.Common.IData)item).Save();
                    }
                }

                Hide();
            }
            else
            {
                var view    = MessageServiceHelper.DefaultService;
                view.ShowError("Location can not be empty.");
            }
        }

        public void ShowDialog(object owner)
        {
            ViewCore.ShowDialog(owner);
        }

        public void Hide()
        {
            ViewCore.Hide();
        }

        /// <summary>
        /// Keeps the current LocationOptions; pressing OK right after this shows the empty-location
        /// error until a location is chosen.
        /// </summary>
        public void Reset()
        {
            this.SelectedLocation      = null;
        }

        /// <summary>
        /// A null locations list throws in the foreach. Duplicate strings produce duplicate
        /// options. The default is assigned as given, even if it is not among the options.
        /// </summary>
        public void Reset(IList<string> locations, string defaultLocation)
        {
            var options     = new List<KeyValuePair<string, string>>();
            foreach (var loc in locations)
            {
                options.Add(new KeyValuePair<string, string>(loc, loc));
            }
            // Options are published before the default is selected, so the selection is raised
            // against the new list.
            this.LocationOptions    = options;
            this.SelectedLocation   = defaultLocation;
        }
    }
}
