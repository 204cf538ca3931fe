using System;
using System.Configuration;
using System.ServiceProcess;
using System.Threading;

namespace DALIScheduler
{
    /// <summary>
    /// The DALIBuildings Background Task Scheduler: sends each overdue schedule to its
    /// controllers, polling the database at a fixed interval.
    /// </summary>
    public class DALISchedulerService : ServiceBase
    {
        public const string SERVICE_NAME = "DALIBuildingsScheduler.vNEW";
        private const string CONFIG_CONNECTION_STRING = "DALIBuildingsConnectionString";

        /// <summary>
        /// The pause between two polls.
        /// </summary>
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(5);

        private Schedules m_Schedules;
        private Thread m_Thread;
        private readonly ManualResetEvent m_Stopping = new ManualResetEvent(false);

        public DALISchedulerService()
        {
            ServiceName = SERVICE_NAME;
        }

        public static void Main()
        {
            ServiceBase.Run(new DALISchedulerService());
        }

        protected override void OnStart(string[] args)
        {
            m_Stopping.Reset();
            m_Schedules = new Schedules();
            m_Schedules.ConnectionString = ConfigurationManager.ConnectionStrings[CONFIG_CONNECTION_STRING].ConnectionString;
            m_Thread = new Thread(Run) { IsBackground = true, Name = "Scheduler" };
            m_Thread.Start();
        }

        protected override void OnStop()
        {
            m_Schedules.m_Run = false;
            m_Stopping.Set();
            m_Thread.Join();
        }

        private void Run()
        {
            do
            {
                try
                {
                    m_Schedules.Poll();
                }
                catch (Exception ex)
                {
                    Dali.Common.DaliLogger.Error("Error on Poll()", ex);
                }
            }
            while (!m_Stopping.WaitOne(PollInterval));
        }
    }
}
