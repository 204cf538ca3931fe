// Stand-in for the maker's application library (Lorsalix.App): an action repeated on a worker.
namespace Lorsalix.App.Common
{
    using System;
    using System.Threading;
    using Lorsalix.App.Common.Loggers;

    /// <summary>
    /// Runs its action every period (milliseconds) on a worker thread from Start until Stop. What
    /// the action throws is logged, and the next run still comes.
    /// </summary>
    public class RepetitiveTask
    {
        private readonly Action _Action;
        private readonly int _Period;
        private readonly object _SyncRoot = new object();
        private ManualResetEvent _StopEvent;

        /// <param name="start">whether to start at once, the first run after one period</param>
        public RepetitiveTask(Action action, int period, bool start)
        {
            if (action == null) { throw new ArgumentNullException("action"); }
            _Action = action;
            _Period = period;
            if (start)
            {
                Start(false);
            }
        }

        public bool Running { get; private set; }

        /// <param name="runNow">whether the first run comes at once rather than after one period</param>
        public void Start(bool runNow)
        {
            lock (_SyncRoot)
            {
                if (Running)
                {
                    return;
                }
                ManualResetEvent stopEvent = new ManualResetEvent(false);
                _StopEvent = stopEvent;
                Running = true;
                Thread worker = new Thread(() => Repeat(stopEvent, runNow)) { IsBackground = true, Name = "RepetitiveTask" };
                worker.Start();
            }
        }

        public void Stop()
        {
            lock (_SyncRoot)
            {
                if (!Running)
                {
                    return;
                }
                Running = false;
                _StopEvent.Set();
            }
        }

        private void Repeat(ManualResetEvent stopEvent, bool runNow)
        {
            if (!runNow && stopEvent.WaitOne(_Period))
            {
                return;
            }
            do
            {
                try
                {
                    _Action();
                }
                catch (Exception ex)
                {
                    AppLoggerService.DefaultService.Error("The repetitive task failed", ex);
                }
            }
            while (!stopEvent.WaitOne(_Period));
        }
    }
}
