// Stand-in for the maker's application library (Lorsalix.App): the progress of a long task.
namespace Lorsalix.App.Common
{
    using System.ComponentModel;

    public interface IProgressStatus : INotifyPropertyChanged
    {
        string TaskTitle { get; set; }

        string Status { get; set; }

        int PercentCompleted { get; }

        bool IsProgressing { get; }

        ActionStatus Result { get; }

        void StartProgressing(string status);

        void Update(string status, int percentCompleted);

        void Complete(string status, ActionStatus result);
    }

    /// <summary>
    /// Reports the progress of a task: started, updated with a status text and a percentage,
    /// then completed with its result.
    /// </summary>
    public class ProgressStatus : BasePropertyAwareObject, IProgressStatus
    {
        private string _TaskTitle;
        private string _Status;
        private int _PercentCompleted;
        private bool _IsProgressing;
        private ActionStatus _Result;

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
            private set { _PercentCompleted = value; SendPropertyChanged(() => PercentCompleted); }
        }

        public bool IsProgressing
        {
            get { return _IsProgressing; }
            private set { _IsProgressing = value; SendPropertyChanged(() => IsProgressing); }
        }

        public ActionStatus Result
        {
            get { return _Result; }
            private set { _Result = value; SendPropertyChanged(() => Result); }
        }

        public void StartProgressing(string status)
        {
            Result = ActionStatus.None;
            PercentCompleted = 0;
            IsProgressing = true;
            Status = status;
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
        }
    }
}
