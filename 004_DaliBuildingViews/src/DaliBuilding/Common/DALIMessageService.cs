/*
 * Shows warnings, errors, information and questions in Xceed toolkit message boxes and returns the
 * user's answer. Every public method first compares the calling thread's SynchronizationContext
 * with the one captured when the service was created. On a match it shows the box directly.
 * Otherwise it marshals the call with Send, which blocks the caller until the box closes, so
 * answers can be returned. Overloads without an owner use the MainWindow property, and exceptions
 * are mapped to an error or warning depending on their type and severity.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Waf.Applications.Services;
using System.Windows;

using Dali.Common;

using DaliBuilding.Applications.Common;
using Xceed.Wpf.Toolkit;
using Lorsalix.App.Common.Exceptions;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace DaliBuilding.Common
{

    [Export(typeof(IDaliMessageService))]
    public class DALIMessageService : IDaliMessageService
    {
        /// <summary>
        /// Default owner for the overloads that take no owner; it is used only if it is a Window,
        /// otherwise the boxes have no owner.
        /// </summary>
        object _MainWindow;
        public object MainWindow
        {
            get { return _MainWindow; }
            set { _MainWindow = value; }
        }
        /// <summary>
        /// Captured at construction, so it is the context of whatever thread creates the service;
        /// all boxes are shown through this context.
        /// </summary>
        SynchronizationContext _SynchronizationContext = SynchronizationContext.Current;

        #region IMessageService Members

        public void ShowWarning(string message)
        {
            ShowWarning(_MainWindow, message);
        }

        public void ShowWarning(object owner, string message)
        {
            // Same context means the caller is already on the thread that owns the boxes, so the
            // call runs directly and does not go through Send.
            if (SynchronizationContext.Current == _SynchronizationContext)
            {
                _ShowWarning(owner, message);
            }
            else
            {
                // Send is synchronous, so ShowWarning returns only after the user closes the box.
                _SynchronizationContext.Send(obj => _ShowWarning(owner, message), null);
            }
        }

        void _ShowWarning(object owner, string message)
        {
            // The "as Window" cast turns any non-Window owner, including null, into an unowned
            // box.
            MessageBox.Show(owner as Window,
                message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public void ShowError(object owner, string message)
        {
            if (SynchronizationContext.Current == _SynchronizationContext)
            {
                _ShowError(owner, message);
            }
            else
            {
                _SynchronizationContext.Send(obj => _ShowError(owner, message), null);
            }
        }

        void _ShowError(object owner, string message)
        {
            MessageBox.Show(owner as Window,
                message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ShowMessage(object owner, string message)
        {
            if (SynchronizationContext.Current == _SynchronizationContext)
            {
                _ShowMessage(owner, message);
            }
            else
            {
                _SynchronizationContext.Send(obj => _ShowMessage(owner, message), null);
            }
        }

        public void ShowMessage(string message)
        {
            ShowMessage(_MainWindow, message);
        }

        void _ShowMessage(object owner, string message)
        {
            // Information boxes have an empty caption and no icon, unlike warnings and errors.
            MessageBox.Show(owner as Window, message, string.Empty, MessageBoxButton.OK);
        }

        public string ShowStringQuestion(object owner, string message)
        {
            if (SynchronizationContext.Current == _SynchronizationContext)
            {
                return _ShowStringQuestion(owner, message);
            }
            else
            {
                string result = null;
                // The lambda assigns the captured local; because Send waits for the delegate to
                // finish, result holds the prompt's answer when it is returned.
                _SynchronizationContext.Send(obj => result = _ShowStringQuestion(owner, message), null);
                return result;
            }
        }
        public string ShowStringQuestion(string message)
        {
            return ShowStringQuestion(_MainWindow, message);
        }

        private string _ShowStringQuestion(object owner, string message)
        {
            return UserPromptHelper.Prompt(owner, message);
        }

        public bool? ShowQuestion(object owner, string message)
        {
            if (SynchronizationContext.Current == _SynchronizationContext)
            {
                return _ShowQuestion(owner, message);
            }
            else
            {
                bool? result = null;
                _SynchronizationContext.Send(obj => result = _ShowQuestion(owner, message), null);
                return result;
            }
        }

        public bool? ShowQuestion(string message)
        {
            return ShowQuestion(_MainWindow, message);
        }

        /// <summary>
        /// Maps the three buttons to a nullable bool: Yes gives true, No gives false, Cancel gives
        /// null.
        /// </summary>
        bool? _ShowQuestion(object owner, string message)
        {
            MessageBoxResult result = MessageBox.Show(owner as Window,
                message, string.Empty, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.Cancel)
                return null;
            else
                return result == MessageBoxResult.Yes;
        }

        public bool ShowYesNoQuestion(string message)
        {
            return ShowYesNoQuestion(_MainWindow, message);
        }

        public bool ShowYesNoQuestion(object owner, string message)
        {
            if (SynchronizationContext.Current == _SynchronizationContext)
            {
                return _ShowYesNoQuestion(owner, message);
            }
            else
            {
                // Starts as false, so the value is No until the marshalled delegate overwrites it.
                bool result = false;
                _SynchronizationContext.Send(obj => result = _ShowYesNoQuestion(owner, message), null);
                return result;
            }
        }

        bool _ShowYesNoQuestion(object owner, string message)
        {
            MessageBoxResult result = MessageBox.Show(owner as Window,
                message, string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question);
            return result == MessageBoxResult.Yes;
        }

        public void ShowError(string message)
        {
            ShowError(_MainWindow, message);
        }

        /// <summary>
        /// A DaliException shows its own message, as an error when IsFatal is set and as a warning
        /// otherwise. Any other exception is logged and shows only the generic UnknownError
        /// resource text.
        /// </summary>
        public void ShowError(object owner, Exception ex)
        {
            DaliException dex = ex as DaliException;
            if (dex != null)
            {
                if( dex.IsFatal )
                    ShowError(owner, ex.Message);
                else 
                    ShowWarning(owner, ex.Message);
            }
            else
            {
                DaliLogger.Error("Generic Error.", ex);
                ShowError(owner, Properties.Resources.UnknownError);
            }

        }

        public void ShowError(Exception ex)
        {
            ShowError(_MainWindow, ex);
        }


        #endregion
    }
}
