/*
 * Collects a user's comment for a problem report and hands it to a mail message, with system
 * information and log files attached. The comment setter re-evaluates whether Send is enabled.
 * ResetMessage sets the heading and warning flag and clears the comment. SendFeedback builds and
 * shows the message and wraps any failure in an AppException. ShowDialog and Close forward to the
 * view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Waf.Applications;
using System.Windows;
using System.Windows.Input;
using Lorsalix.App.Common;
using Lorsalix.App.Common.Exceptions;
using Lorsalix.App.UI.WPF.Helper;
using Dali.Common;
using DaliBuilding.Applications.Common.UserFeedback;
using DaliBuilding.Applications.Views;


namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class UserFeedbackViewModel : ActivatableViewModel<IUserFeedbackView>
    {
        #region Variables

        private string _UserComment;
        private string _ActionText;
        private bool _ShouldDisplayWarning;
        private ICommand _SendCommand;
        private ICommand _CloseCommand;

        #endregion


        #region Constructor

        [ImportingConstructor]
        public UserFeedbackViewModel(IUserFeedbackView view)
            : base(view)
        {
        }

        #endregion


        #region Properties

        public string UserComment
        {
            get { return _UserComment; }
            set
            {
                if (_UserComment != value)
                {
                    _UserComment = value;
                    RaisePropertyChanged(() => UserComment);

                    // Re-evaluating here enables Send as soon as the comment becomes non-empty,
                    // and disables it again when the comment is cleared.
                    UpdateCommandState();
                }
            }
        }
        public string ActionText
        {
            get { return _ActionText; }
            set
            {
                if (_ActionText != value)
                {
                    _ActionText = value;
                    RaisePropertyChanged(() => ActionText);
                }
            }
        }
        public bool ShouldDisplayWarning
        {
            get { return _ShouldDisplayWarning; }
            set
            {
                if (_ShouldDisplayWarning != value)
                {
                    _ShouldDisplayWarning = value;
                    RaisePropertyChanged(() => ShouldDisplayWarning);
                }
            }
        }

        public ICommand SendCommand
        {
            get { return _SendCommand; }
            set
            {
                if (_SendCommand != value)
                {
                    _SendCommand = value;
                    RaisePropertyChanged(() => SendCommand);
                }
            }
        }
        public ICommand CloseCommand
        {
            get { return _CloseCommand; }
            set
            {
                if (_CloseCommand != value)
                {
                    _CloseCommand = value;
                    RaisePropertyChanged(() => CloseCommand);
                }
            }
        }

        #endregion


        #region Public/Protected Methods

        protected override void WireCommands()
        {
            // CanSendFeedback gates the Send command, while CloseCommand has no condition.
            _SendCommand = new DelegateCommand(SendFeedback, CanSendFeedback);
            _CloseCommand = new DelegateCommand(Close);
        }
        protected void UpdateCommandState()
        {
            CommandHelper.RaiseCanExecuteChanged(_SendCommand);
        }

        /// <summary>
        /// An empty or omitted title gives the default heading with the warning hidden. Any other
        /// title becomes the heading with the warning shown. In both cases the comment is cleared,
        /// which disables Send.
        /// </summary>
        public void ResetMessage(string warningTitle = "")
        {
            if (string.IsNullOrEmpty(warningTitle))
            {
                ActionText = "Report a Problem";
                ShouldDisplayWarning = false;
            }
            else
            {
                ActionText = warningTitle;
                ShouldDisplayWarning = true;
            }

            ResetUserComment();
        }
        protected void ResetUserComment()
        {
            UserComment = string.Empty;
        }

        public void ShowDialog(object owner)
        {
            ViewCore.ShowDialog(owner);
        }

        public void Close()
        {
            ViewCore.Hide();
        }

        protected void SendFeedback()
        {
            try
            {
                DoSendFeedback();
            }
            catch (Exception ex)
            {
                // A failure anywhere in DoSendFeedback outside its own archive-log block is
                // rethrown as an AppException, with the original as the inner exception.
                throw new AppException("Fail to send mail.", ex, false);
            }
        }
        protected void DoSendFeedback()
        {
            // Repeats the command's condition, so an empty comment produces no message even when
            // this method is called directly.
            if (CanSendFeedback())
            {
                MapiMailMessage exceptionMsg = new MapiMailMessage("[Exception] DALIBuildings v" + VersionHelper.GetApplicationVersion());

                exceptionMsg.Recipients.Add("error.reports@mail.example");
                // {0} is the comment, {1} a newline and {2} the system information. The body
                // therefore reads "User Comment:", a blank line, the comment, a blank line, then
                // the system information.
                exceptionMsg.Body = string.Format("User Comment:{1}{1}{0}{1}{1}{2}", _UserComment, Environment.NewLine, CollectSysInfo.SysInfoStr);

                string basePath = DaliHelper.GetBasePath();
                // The current log is expected at logs\currentlog.txt under the base path, and it
                // is attached only when present.
                string currentLogFilePath = string.Format("{0}\\logs\\currentlog.txt", basePath);

                if (File.Exists(currentLogFilePath))
                {
                    exceptionMsg.Files.Add(currentLogFilePath);
                }

                try
                {
                    FileInfo fileInfo = new FileInfo(currentLogFilePath);
                    // 10 << 10 is 10240 bytes. When the current log is that size or smaller, the
                    // archive log is also attached. If the current log is missing, reading Length
                    // throws, and the empty catch below skips the archive.
                    if (fileInfo.Length <= (10 << 10)) // 10K
                    {
                        // GetFiles returns full paths, so Contains tests the whole path. Sorting
                        // descending puts the name that sorts last first; for example,
                        // archivelog_2 comes before archivelog_1.
                        IList<string> archLogFiles = Directory.GetFiles(basePath + "\\logs").Where(fileName => fileName.Contains("archivelog_")).OrderByDescending(fileName => fileName).ToList();
                        if (archLogFiles.Any())
                        {
                            string firstFile = archLogFiles.First();
                            exceptionMsg.Files.Add(firstFile);
                        }
                    }
                }
                catch (Exception)
                {
                    // We don't really care if things gets wrong for getting the Archive log for error reporting
                }

                // Every attachment must already be added before the message is handed to
                // ShowDialog.
                exceptionMsg.ShowDialog();
            }
        }
        protected bool CanSendFeedback()
        {
            // Null and empty comments both block sending, but a comment made only of spaces is
            // accepted.
            return !string.IsNullOrEmpty(_UserComment);
        }

        #endregion
    }
}
