using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;
using Dali.Common;
using Dali.Data;
using Dali.Logic;
using RenleLio;

namespace DALIScheduler
{
    /// <summary>
    /// Reads the lux level of every sensor chosen for lux level polling
    /// (ECDSensor.GetSensorsForLuxLevelPolling) while "LuxLevelReadingEnabled" is set: one pass at
    /// start, then one every "LuxLevelPollingPeriod" seconds, waiting "LuxLevelPollingDelay"
    /// milliseconds between two sensors. The last level read of each sensor is kept for the web
    /// service.
    /// </summary>
    public class LuxLevelPolling
    {
        private readonly Dictionary<Tuple<int, int, int, int>, int> m_Levels = new Dictionary<Tuple<int, int, int, int>, int>();
        private readonly ManualResetEvent m_Stopping = new ManualResetEvent(false);
        private Thread m_Thread;
        private TimeSpan m_Period;
        private TimeSpan m_Delay;

        /// <summary>
        /// Does nothing unless "LuxLevelReadingEnabled" is true. A period or delay that is
        /// missing or not a number takes its default.
        /// </summary>
        public void Start()
        {
            bool enabled;
            if (!bool.TryParse(ConfigurationManager.AppSettings[DaliHelper.ConfigLuxLevelReadingEnabled], out enabled))
            {
                enabled = DaliHelper.DefaultConfigLuxLevelReadingEnabled;
            }
            if (!enabled)
            {
                return;
            }

            int period;
            if (!int.TryParse(ConfigurationManager.AppSettings[DaliHelper.ConfigLuxLevelPollingPeriod], out period) || period <= 0)
            {
                period = DaliHelper.DefaultConfigLuxLevelPollingPeriod;
            }
            int delay;
            if (!int.TryParse(ConfigurationManager.AppSettings[DaliHelper.ConfigLuxLevelPollingDelay], out delay) || delay < 0)
            {
                delay = DaliHelper.DefaultConfigLuxLevelPollingDelay;
            }
            m_Period = TimeSpan.FromSeconds(period);
            m_Delay = TimeSpan.FromMilliseconds(delay);

            m_Stopping.Reset();
            m_Thread = new Thread(Run) { IsBackground = true, Name = "Lux Level Polling" };
            m_Thread.Start();
        }

        /// <summary>
        /// Waits for the sensor being read.
        /// </summary>
        public void Stop()
        {
            m_Stopping.Set();
            if (m_Thread != null)
            {
                m_Thread.Join();
                m_Thread = null;
            }
        }

        /// <summary>
        /// The last lux level read from the sensor at this address and line (0 for A, 1 for B),
        /// or null when none was read.
        /// </summary>
        public int? GetLastLuxLevel(int siteId, int controllerId, byte line, byte address)
        {
            int level;
            lock (m_Levels)
            {
                return m_Levels.TryGetValue(Key(siteId, controllerId, line, address), out level) ? level : (int?)null;
            }
        }

        private static Tuple<int, int, int, int> Key(int siteId, int controllerId, int line, int address)
        {
            return Tuple.Create(siteId, controllerId, line, address);
        }

        private void Run()
        {
            do
            {
                Poll();
            }
            while (!m_Stopping.WaitOne(m_Period));
        }

        private void Poll()
        {
            IList<Point> sensors;
            try
            {
                sensors = ECDSensor.GetSensorsForLuxLevelPolling();
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Lux level polling can't read the sensors to poll.", ex);
                return;
            }

            for (int i = 0; i < sensors.Count; i++)
            {
                if (i > 0 && m_Stopping.WaitOne(m_Delay))
                {
                    return;
                }
                Read(sensors[i]);
            }
        }

        /// <summary>
        /// A sensor that can't be reached or does not answer keeps the level read before.
        /// </summary>
        private void Read(Point sensor)
        {
            try
            {
                ControllerInfo controller = ControllerInfo.FindById(sensor.SiteId, sensor.ControllerId);
                Comms comms = DaliHelper.GetComms(controller, sensor.LineType, true);
                try
                {
                    if (!comms.IsConnected())
                    {
                        DaliLogger.Warn(string.Format("Lux level polling can't reach controller {0} of site {1}.", sensor.ControllerId, sensor.SiteId));
                        return;
                    }

                    var manager = new ECDSensorManager();
                    manager.StartUpdateSource(controller, sensor.LineType, comms);
                    int? lux = manager.ReadLux((byte)sensor.Address);
                    if (lux.HasValue)
                    {
                        lock (m_Levels)
                        {
                            m_Levels[Key(sensor.SiteId, sensor.ControllerId, sensor.Line, sensor.Address)] = lux.Value;
                        }
                    }
                }
                finally
                {
                    comms.Disconnect();
                }
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Lux level polling failed for sensor " + sensor.IdentificationId, ex);
            }
        }
    }
}
