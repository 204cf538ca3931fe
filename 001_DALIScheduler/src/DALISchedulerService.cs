using System;
using System.Configuration;
using System.ServiceProcess;
using System.Threading;
using DALIScheduler.Services;
using DALIUDPData;

namespace DALIScheduler
{
    /// <summary>
    /// The DALIBuildings Background Task Scheduler: sends each overdue schedule to its
    /// controllers, polling the database at a fixed interval. While it runs it also collects the
    /// status data controllers send to the data collection port and tells the subscribers of the
    /// status callback service (UDP 1237) of each change, polls the lux levels of the sensors
    /// chosen for it, and hosts the IDALIControl web service.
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
        private StatusCallbackMgr m_StatusCallbacks;
        private StatusUDPData m_StatusData;
        private LuxLevelPolling m_LuxLevels;
        private DALIControlHost m_WebService;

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
            StartDataCollection();
            m_LuxLevels = new LuxLevelPolling();
            m_LuxLevels.Start();
            // A web service that can't be hosted is logged; the other jobs still run.
            m_WebService = new DALIControlHost(m_LuxLevels);
            m_WebService.Open();
        }

        protected override void OnStop()
        {
            m_WebService.Close();
            m_LuxLevels.Stop();
            StopDataCollection();
            m_Schedules.m_Run = false;
            m_Stopping.Set();
            m_Thread.Join();
        }

        /// <summary>
        /// A port that can't be bound is logged and the schedules are still polled.
        /// </summary>
        private void StartDataCollection()
        {
            m_StatusCallbacks = new StatusCallbackMgr();
            if (!m_StatusCallbacks.Connect())
            {
                Dali.Common.DaliLogger.Error("The status callback service can't listen on UDP 1237.");
            }

            m_StatusData = new StatusUDPData(m_StatusCallbacks);
            m_StatusData.Connect(StatusUDPData.ConfiguredPort);
        }

        private void StopDataCollection()
        {
            m_StatusData.Disconnect();
            m_StatusCallbacks.Disconnect();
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
