/*
 * Shows a modal splash dialog while a loading action runs on a background task. StartLoading sets
 * the progress status, starts the task and then blocks in ShowDialog. The task closes the view
 * through CommandHelper.Execute once loading has finished. WaitForLoadingTask logs loading errors
 * instead of throwing them and pads short loads so that the splash stays visible for at least
 * MinimumWaitingTime milliseconds.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using Dali.Common;
using Dali.Data;
using Dali.Logic;
using Lorsalix.App.UI.WPF.Common;
using Lorsalix.App.UI.WPF.Helper;
using Lorsalix.App.Common;
using DaliBuilding.Applications.Views;
using DaliBuilding.Applications.Common;
using System.Windows;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class SplashScreenViewModel : ActivatableViewModel<ISplashScreenView>
    {
        /// <summary>
        /// The minimum time the splash stays visible, in milliseconds.
        /// </summary>
        private const int MinimumWaitingTime = 2000;
        private string _VersionDescription;

        [ImportingConstructor]
        public SplashScreenViewModel(ISplashScreenView view)
            : base(view)
        {
        }

        public string VersionDescription
        {
            get { return _VersionDescription; }

            set
            {
                if (_VersionDescription != value)
                {
                    _VersionDescription = value;
                    RaisePropertyChanged(() => VersionDescription);
                }
            }
        }

        protected override void WireCommands()
        {
        }

        public void ShowDialog()
        {
            ViewCore.ShowDialog();
        }

        public void StartLoading(Action loadingTask, Lorsalix.App.Common.IProgressStatus progressStatus)
        {
            // The status is set before the task starts, because WaitForLoadingTask writes to it in
            // its finally block.
            CurrentProgressStatus = progressStatus;

            Task.Factory.StartNew(() => {
                WaitForLoadingTask(loadingTask);
                
                CommandHelper.Execute(() => ViewCore.Close());
                }
            );

            // The call blocks the calling thread until the task closes the view.
            ShowDialog();
        }

        /// <summary>
        /// Errors from the loading action are logged and swallowed, so the splash still closes.
        /// </summary>
        protected void WaitForLoadingTask(Action loadingTask)
        {
            DateTime startTime = DateTime.Now;
            try
            {
                loadingTask.Invoke();
            }
            catch (Exception exc)
            {
                DaliLogger.Error("Error when loading.", exc);
            }
            finally
            {
                // For example, a load that takes 500 ms makes the status show "Loading.." at 90
                // percent, followed by a further 1500 ms of sleep.
                TimeSpan span = DateTime.Now.Subtract(startTime);
                if (span.TotalMilliseconds < MinimumWaitingTime)
                {
                    CurrentProgressStatus.Status = "Loading..";
                    CurrentProgressStatus.PercentCompleted = 90;
                    double extraTime = MinimumWaitingTime
                        - span.TotalMilliseconds;
                    Thread.Sleep((int)extraTime);
                }
            }
        }
    }
}
