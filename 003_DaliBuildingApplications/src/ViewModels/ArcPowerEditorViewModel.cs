/*
 * Edits the value of a single ArcPowerLevel held in Scene. The constructor wires SetLevelCommand
 * to SetLevel, which parses the command parameter as an integer, stores it as the scene's byte
 * Value and then closes the selector by clearing IsSelectorOpen. Setting Scene to null also forces
 * IsEnabled to false.
 */
using System;
using Dali.Data;
using Lorsalix.App.Common;
using Dali.Common;
using Dali.LineControllerPrime;
using System.Waf.Applications;
using System.ComponentModel.Composition;
using DaliBuilding.Applications.Views;
using System.Windows.Input;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// NonShared creation gives each MEF import its own instance, built through the importing
    /// constructor with the view injected.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ArcPowerEditorViewModel : ViewModel<IArcPowerEditorView>
    {
        private ICommand _SetLevelCommand;
        private bool _IsEnabled;
        private bool _AvailabilityApplicable;
        private bool _IsSelectorOpen;
        private ArcPowerLevel _Scene;

        [ImportingConstructor]
        public ArcPowerEditorViewModel(IArcPowerEditorView view)
            : base(view)
        {
            AvailabilityApplicable = true;
            // WireCommands writes the backing field directly, so no SetLevelCommand change
            // notification is raised during construction.
            WireCommands();
        }

        public ICommand SetLevelCommand
        {
            get { return _SetLevelCommand; }
            set
            {
                if (_SetLevelCommand != value)
                {
                    _SetLevelCommand = value;
                    RaisePropertyChanged("SetLevelCommand");
                }
            }
        }

        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                if (_IsEnabled != value)
                {
                    _IsEnabled = value;
                    RaisePropertyChanged("IsEnabled");
                }
            }
        }

        public bool AvailabilityApplicable
        {
            get { return _AvailabilityApplicable; }
            set
            {
                if (_AvailabilityApplicable != value)
                {
                    _AvailabilityApplicable = value;
                    RaisePropertyChanged("AvailabilityApplicable");
                }
            }
        }

        public bool IsSelectorOpen
        {
            get { return _IsSelectorOpen; }
            set
            {
                if (_IsSelectorOpen != value)
                {
                    _IsSelectorOpen = value;
                    RaisePropertyChanged("IsSelectorOpen");
                }
            }
        }

        public ArcPowerLevel Scene
        {
            get { return _Scene; }
            set
            {
                if (_Scene != value)
                {
                    _Scene = value;
                    RaisePropertyChanged("Scene");

                    // Only clearing the scene touches IsEnabled; assigning a non-null scene leaves
                    // it as it was, so callers must enable the editor themselves.
                    if (_Scene == null)
                        IsEnabled = false;
                }
            }
        }

        protected void WireCommands()
        {
            _SetLevelCommand = new DelegateCommand(SetLevel);
        }

        protected void SetLevel(object param)
        {
            int intValue;

            // A parameter of "200" is stored as 200, while a null parameter, a non-numeric string
            // such as "abc" or a missing scene leaves Value unchanged; in the default unchecked
            // context the byte cast keeps only the low 8 bits, so 300 would be stored as 44.
            if (_Scene != null && param != null && Int32.TryParse(param.ToString(), out intValue))
            {
                _Scene.Value = (byte)intValue;
            }

            // The selector closes whether or not a value was applied.
            IsSelectorOpen = false;
        }
    }
}
