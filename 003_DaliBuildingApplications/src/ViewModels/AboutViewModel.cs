using System.ComponentModel.Composition;
using System.Linq.Expressions;
using System.Windows.Input;
using System;
using Lorsalix.App.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class AboutViewModel : ActivatableViewModel<IAboutView>, IHelpContextSensitiveViewModel
    {
        #region Fields
        private string _VersionText;
        private string _CopyrightText;
        private string _WarningText;

        private ICommand _OKCommand;
        #endregion

        #region Constructors
        [ImportingConstructor]
        public AboutViewModel(IAboutView view)
            : base(view)
        {
            CurrentProgressStatus = new ProgressStatus();
            VersionText = string.Format("Version {0}", VersionHelper.GetApplicationVersion());
            CopyrightText = string.Format("Copyright © 2002-{0} Lorsalix Australia Pty Ltd", DateTime.Now.Year.ToString("0000"));
        }
        #endregion

        #region Properties

        public override bool IsInTreeView
        {
            get
            {
                return false;
            }
        }

        public string VersionText
        {
            get { return this._VersionText; }
            set
            {
                if (_VersionText != value)
                {
                    _VersionText = value;
                    this.RaisePropertyChanged(() => this.VersionText);
                }
            }
        }

        public string CopyrightText
        {
            get { return this._CopyrightText; }
            set
            {
                if (_CopyrightText != value)
                {
                    _CopyrightText = value;
                    this.RaisePropertyChanged(() => this.CopyrightText);
                }
            }
        }

        public string WarningText
        {
            get { return this._WarningText; }
            set
            {
                if (_WarningText != value)
                {
                    _WarningText = value;
                    this.RaisePropertyChanged(() => this.WarningText);
                }
            }
        }

        public ICommand OKCommand
        {
            get { return this._OKCommand; }
            set
            {
                if (_OKCommand != value)
                {
                    _OKCommand = value;
                    this.RaisePropertyChanged(() => this.OKCommand);
                }
            }
        }

        /// <summary>
        /// A fixed help topic id for this view.
        /// </summary>
        public int HelpContextId
        {
            get
            {
                return 20471;
            }
        }
        #endregion
        
        #region Methods
        /// <summary>
        /// Left empty, so OKCommand stays null unless something assigns it. This runs from the base
        /// constructor, before this class's constructor body.
        /// </summary>
        protected override void WireCommands()
        {
        }
        #endregion

    }
}
