// Stand-in for the maker's application library (Lorsalix.App): the progress of a long task.
namespace Lorsalix.App.Common
{
    using System.ComponentModel;

    public interface IProgressStatus : INotifyPropertyChanged
    {
        string TaskTitle { get; set; }

        string Status { get; set; }

        int PercentCompleted { get; set; }

        bool IsProgressing { get; set; }

        bool IsInterruptible { get; set; }

        bool IsInterrupted { get; set; }

        ActionStatus Result { get; set; }

        string Message { get; }

        void StartProgressing(string status);

        void StartProgressing(string status, int step, int totalSteps);

        void StartProgressingAuto(string status);

        void UpdateAndAdvance(string status);

        void Interrupt();

        void Complete(ActionStatus result);

        void Complete(string status);

        void Update(string status, int percentCompleted);

        void Complete(string status, ActionStatus result);
    }

    /// <summary>
    /// Reports the progress of a task: started, updated with a status text and a percentage (or
    /// advanced one step of a known count), then completed with its result and message.
    /// </summary>
    public class ProgressStatus : BasePropertyAwareObject, IProgressStatus
    {
        private string _TaskTitle;
        private string _Status;
        private int _PercentCompleted;
        private bool _IsProgressing;
        private ActionStatus _Result;
        private bool _IsInterruptible;
        private bool _IsInterrupted;
        private string _Message = string.Empty;
        private int _Step;
        private int _TotalSteps;

        public ProgressStatus()
        {
        }

        public ProgressStatus(string taskTitle)
        {
            _TaskTitle = taskTitle;
        }

        public string TaskTitle
        {
            get { return _TaskTitle; }
            set { _TaskTitle = value; SendPropertyChanged(() => TaskTitle); }
        }

        public string Status
        {
            get { return _Status; }
            set { _Status = value; SendPropertyChanged(() => Status); }
        }

        public int PercentCompleted
        {
            get { return _PercentCompleted; }
            set { _PercentCompleted = value; SendPropertyChanged(() => PercentCompleted); }
        }

        public bool IsProgressing
        {
            get { return _IsProgressing; }
            set { _IsProgressing = value; SendPropertyChanged(() => IsProgressing); }
        }

        public ActionStatus Result
        {
            get { return _Result; }
            set { _Result = value; SendPropertyChanged(() => Result); }
        }

        public bool IsInterruptible
        {
            get { return _IsInterruptible; }
            set { _IsInterruptible = value; SendPropertyChanged(() => IsInterruptible); }
        }

        public bool IsInterrupted
        {
            get { return _IsInterrupted; }
            set { _IsInterrupted = value; SendPropertyChanged(() => IsInterrupted); }
        }

        /// <summary>The message the task completed with; empty until then.</summary>
        public string Message
        {
            get { return _Message; }
            private set { _Message = value; SendPropertyChanged(() => Message); }
        }

        public void StartProgressing(string status)
        {
            StartProgressing(status, 0, 0);
        }

        /// <summary>Starts a task of totalSteps steps, step of them done.</summary>
        public void StartProgressing(string status, int step, int totalSteps)
        {
            _Step = step;
            _TotalSteps = totalSteps;
            IsInterrupted = false;
            Message = string.Empty;
            Result = ActionStatus.None;
            PercentCompleted = totalSteps > 0 ? step * 100 / totalSteps : 0;
            IsProgressing = true;
            Status = status;
        }

        /// <summary>Starts a task whose steps are not counted.</summary>
        public void StartProgressingAuto(string status)
        {
            StartProgressing(status, 0, 0);
        }

        /// <summary>One more step of the task is done.</summary>
        public void UpdateAndAdvance(string status)
        {
            _Step++;
            Update(status, _TotalSteps > 0 ? System.Math.Min(100, _Step * 100 / _TotalSteps) : PercentCompleted);
        }

        /// <summary>Asks the task to stop; the task reads IsInterrupted.</summary>
        public void Interrupt()
        {
            IsInterrupted = true;
        }

        /// <summary>Completes the task without a message; the last status stays.</summary>
        public void Complete(ActionStatus result)
        {
            PercentCompleted = 100;
            Result = result;
            IsProgressing = false;
        }

        /// <summary>Completes the task with a message and no verdict on it.</summary>
        public void Complete(string status)
        {
            Complete(status, ActionStatus.Complete);
        }

        public void Update(string status, int percentCompleted)
        {
            PercentCompleted = percentCompleted;
            Status = status;
        }

        public void Complete(string status, ActionStatus result)
        {
            PercentCompleted = 100;
            Result = result;
            IsProgressing = false;
            Status = status;
            Message = status;
        }
    }
}
