/*
 * Pushes overdue lighting schedules to DALI controllers and records the outcome in the database.
 * Poll fetches each overdue schedule and converts it with ExtractSchedule into the static m_ds. It
 * primes m_Controllers with the schedule's controller list, then starts PollThread on a new thread
 * for each controller, passing the target through the IP field and reading the result from the
 * static m_PollTask. Poll waits for each thread to end before touching m_ds or IP again, writes
 * the sent item back for each successful controller, and finally flags the schedule done or in
 * error. TestOpen and TestClose wrap the database connection and swallow its failures.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading;

namespace DALIScheduler
{
    class Schedules
    {
        #region Private Fields
        /// <summary>
        /// Controllers for the current schedule: Prime fills it, GetNext hands them out until it
        /// returns null, and AddError collects the failed ones for the final flag.
        /// </summary>
        private Controllers m_Controllers = new Controllers();    
    
        /// <summary>
        /// Cleared from outside to stop. The wait loop in Poll checks it once a second and returns
        /// at once, before the current schedule is flagged.
        /// </summary>
        public bool m_Run = true;

        String m_ConnectionString;
        /// <summary>
        /// Database helper, rebuilt at each Poll and opened with m_ConnectionString; it carries all
        /// the update and flag writes.
        /// </summary>
        DALISQLHelper.DALISQL m_DaliSql;

        Thread m_PollThread;

        /// <summary>
        /// Address of the controller being polled. Poll sets it just before the thread starts and
        /// PollThread reads it, so it must not change while the thread is alive.
        /// </summary>
        String IP;

        /// <summary>
        /// Static, so every Schedules instance shares it; it holds the schedule being sent and is
        /// read by PollThread while Poll waits.
        /// </summary>
        static DALISQLHelper.DALISchedule m_ds = new DALISQLHelper.DALISchedule();
        /// <summary>
        /// Static result slot: PollThread sets LastPassed, and Poll reads it only after the thread
        /// has ended.
        /// </summary>
        static PollTask m_PollTask = new PollTask();
        #endregion

        #region Constructors
        public Schedules()
        {
        }

        #endregion

        public string ConnectionString
        {
            get { return m_ConnectionString; }
            // Setting it also copies the value into the static LinqSupport.m_ConnectionString, so
            // it must be set before Poll runs.
            set 
            { 
                m_ConnectionString = value;
                LinqSupport.m_ConnectionString = m_ConnectionString;
            }
        }

        /// <summary>
        /// Opens the connection if it is not open. If the IsOpen check itself throws, one plain
        /// Open is tried and any failure is dropped, so a failed open shows up only when a later
        /// write throws.
        /// </summary>
        public void TestOpen()
        {
            try
            {
                if (!m_DaliSql.IsOpen())
                    m_DaliSql.Open(m_ConnectionString);
            }
            catch (Exception)
            {
                try
                {
                    m_DaliSql.Open(m_ConnectionString);
                }
                catch
                {
                }
            }            
        }

        /// <summary>
        /// Closes only an open connection and drops any exception.
        /// </summary>
        public void TestClose()
        {
            try
            {
                if (m_DaliSql.IsOpen())
                    m_DaliSql.Close();
            }
            catch (Exception)
            {
            }       
        }

        public void Poll()
        {            
            m_DaliSql = new DALISQLHelper.DALISQL();
            Dali.Common.DaliLogger.Trace("Checking..");
            // A new pass starts only if no earlier poll thread is still alive, which can be the
            // case after a previous Poll returned early through m_Run.
            if (m_PollThread == null || m_PollThread.IsAlive == false)
            {            
                m_DaliSql = new DALISQLHelper.DALISQL();

                TestOpen();

                m_PollTask.ErrorCount = 0;
                Controller ctllr;
                DALISQLHelper.DALITimer tmr;
                DALISQLHelper.ControllerHoliday schedule;
                DALISQLHelper.DALISequence sequence;

                IList<Dali.Data.Schedule> Schedules = Dali.Data.Schedule.FindOverdue();
                foreach (Dali.Data.Schedule schdle in Schedules)
                {
                    // m_ds is replaced before the controller loop because PollThread reads the
                    // schedule only from this static field.
                    m_ds = ExtractSchedule(schdle);
                    m_Controllers.Prime(schdle.SchList, m_DaliSql);
                    ctllr = null;
                    try
                    {
                            ctllr = m_Controllers.GetNext();
                            while (ctllr != null)
                            {
                                Dali.Common.DaliLogger.Debug(string.Format("Processing Schedule (Id: {0}).", m_ds.SchID));                                
                                IP = ctllr.IP;
                                    // LastPassed is reset before each start, so a success from the
                                    // previous controller can't count for this one.
                                    m_PollTask.Init();
                                    m_PollThread = new Thread(PollThread);
                                    m_PollThread.Start();
                                    // Checking IsAlive every second keeps the controllers strictly
                                    // one at a time: the next one is not started, and IP and m_ds
                                    // are not changed, until this thread ends.
                                    while (m_PollThread.IsAlive)
                                    {
                                        Thread.Sleep(1000);
                                        if (m_Run == false)
                                            return;
                                    }
                                Dali.Common.DaliLogger.Debug(string.Format("Schedule (Id: {0}) finished. Status: {1}.", m_ds.SchID, m_PollTask.LastPassed ? "SUCCESS" : "FAIL"));                            
                                // The item just sent is written back with this controller's site
                                // and id, using the same type codes as PollThread: 0 timer, 1
                                // sequence, 2 holiday. Any other SchType leaves LastPassed false,
                                // so the controller lands in the error list.
                                if (m_PollTask.LastPassed)
                                    {
                                        // Rechecks the connection before the write. TestOpen drops
                                        // its own failures, so a closed connection surfaces as an
                                        // exception caught below.
                                        TestOpen();
                                        if (schdle.SchType == 0)
                                        {
                                            tmr = m_ds.ExtractTimer();
                                            tmr.SiteID = ctllr.SiteID;
                                            tmr.ControllerID = ctllr.ControllerID;
                                            m_DaliSql.UpdateTimer(tmr);
                                        }
                                        else if (schdle.SchType == 1)
                                        {
                                            sequence = m_ds.ExtractSequence();
                                            sequence.SiteID = ctllr.SiteID;
                                            sequence.ControllerID = ctllr.ControllerID;
                                            m_DaliSql.UpdateSequence(sequence);
                                        }
                                        else if (schdle.SchType == 2)
                                        {
                                            schedule = m_ds.ExtractHoliday();
                                            schedule.SiteID = ctllr.SiteID;
                                            schedule.ControllerID = ctllr.ControllerID;
                                            m_DaliSql.UpdateHistory(schedule);
                                        }
                                    }
                                    else
                                    {
                                        // A failed send is only recorded here; the loop carries on
                                        // with the next controller.
                                        m_Controllers.AddError(ctllr); 
                                    }
                                ctllr = m_Controllers.GetNext();
                            }
                    }
                    catch (Exception ex)
                    {
                        Dali.Common.DaliLogger.Error("Error on Poll()", ex); 
                        // The controller in hand and those still queued are recorded as failed, so
                        // the schedule is flagged as in error and kept for them.
                        if (ctllr != null)
                            m_Controllers.AddError(ctllr);
                        while ((ctllr = m_Controllers.GetNext()) != null)
                            m_Controllers.AddError(ctllr);
                    }
                    // The flag write below needs an open connection, whatever happened in the
                    // controller loop.
                    TestOpen();
                    try
                    {
                        // A single failed controller flags the whole schedule in error, storing
                        // ExtractErrors and GetControllerList; only a run with no errors marks it
                        // done. Exceptions from these writes are dropped and the next schedule
                        // proceeds.
                        if (m_Controllers.ErrorCount > 0)
                        {
                            string sList = m_Controllers.ExtractErrors();
                            string sErrList = m_Controllers.GetControllerList();
                            m_DaliSql.UpdateFlagError(m_ds.SchID, sList, sErrList);
                        }
                        else
                            m_DaliSql.UpdateFlagDone(m_ds.SchID);                        
                    }
                    catch (Exception)
                    {
                    }
                }
                
                // Closes once, after all overdue schedules are processed.
                TestClose();
            }
        }

        /// <summary>
        /// Copies the data row into the helper type. A missing StartDate becomes DateTime.MinValue.
        /// Duration must fit a 16-bit signed value and Frequency must lie in 0 to 255, or Convert
        /// throws, and this call sits before the per-controller try in Poll.
        /// </summary>
        private DALISQLHelper.DALISchedule ExtractSchedule(Dali.Data.Schedule schedule)
        {
            DALISQLHelper.DALISchedule ds = new DALISQLHelper.DALISchedule();

            ds.SchID = schedule.ScheduleId;
            ds.SchName = schedule.SchName;
            ds.SchDescription = schedule.SchDescription;
            ds.SchList = schedule.SchList;
            ds.SchType = schedule.SchType;

            ds.ID = schedule.Id;
            ds.Code = schedule.Code;
            ds.Description = schedule.Description;
            ds.Enabled = schedule.Enabled;
            ds.StartDate = schedule.StartDate.HasValue ? schedule.StartDate.Value : DateTime.MinValue;
            ds.Duration = Convert.ToInt16(schedule.Duration);
            ds.Frequency = Convert.ToByte(schedule.Frequency);
            ds.Mask = schedule.Mask;
            ds.Style = schedule.Style;
            ds.StartTime = schedule.StartTime;
            ds.EndTime = schedule.EndTime;
            ds.Interval = schedule.Interval;
            ds.TriggerTime = schedule.TriggerTime;
            ds.Data = schedule.Data;
            ds.Done = schedule.Done;

            return ds;
        }

        /// <summary>
        /// Runs on its own thread for one controller. It opens a socket to IP, sends m_ds according
        /// to SchType, and sets m_PollTask.LastPassed only when the send call returns 1. A failed
        /// Open, an exception or an unknown type all leave it false.
        /// </summary>
        private void PollThread()
        {
            DrameDex.DaliSocket daliSocket = new DrameDex.DaliSocket();

            bool gotConnection = false;
            try
            {
                m_PollTask.LastPassed = false;
                daliSocket.IPAddress = IP;

                byte enabled;
                if (m_ds.Enabled)
                    enabled = 1;
                else
                    enabled = 0;

                if (daliSocket.Open())
                {
                    gotConnection = true;
                    if (m_ds.SchType == 0)
                    {
                        // Dates go as single bytes with the year offset from 2000, so year 2000
                        // plus n is sent as n. Duration, Mask and Style are also cut down to
                        // bytes.
                        if (daliSocket.PrimeTimers((byte)m_ds.ID, enabled, (byte)(m_ds.StartDate.Year - 2000),
                                (byte)m_ds.StartDate.Month, (byte)m_ds.StartDate.Day, 
                                (byte)m_ds.Duration, (byte)m_ds.Mask, 
                                m_ds.StartTime, (byte)m_ds.Style, m_ds.EndTime, 
                                m_ds.Interval) == 1)
                            m_PollTask.LastPassed = true;
                    }
                    else if (m_ds.SchType == 1)
                    {
                        // Only the first 64 characters of Data are sent. Substring throws if Data
                        // is null or shorter than that, and the catch below turns this into a
                        // failed send.
                        if (daliSocket.PrimeSeq((byte)m_ds.ID, m_ds.Data.Substring(0, 64)) == 1)
                            m_PollTask.LastPassed = true;
                    }
                    else if (m_ds.SchType == 2)
                    {
                        if (daliSocket.PrimeHolidays((byte)m_ds.ID, enabled, (byte)(m_ds.StartDate.Year - 2000),
                                (byte)m_ds.StartDate.Month, (byte)m_ds.StartDate.Day, 
                                (byte)m_ds.Duration) == 1)
                            m_PollTask.LastPassed = true;
                    }
                }
                else
                {
                    Dali.Common.DaliLogger.Debug(string.Format("Failed to open DaliSocket connection to '{0}' on PollThread()", IP));
                }
            }
            catch (Exception ex)
            {
                Dali.Common.DaliLogger.Error("Error on PollThread()", ex);                
            }
            finally
            {
                // Close is skipped when Open failed, since there is no connection to end.
                if (gotConnection)
                {
                    daliSocket.Close();
                }
            }

            return;

        }
    }

    /// <summary>
    /// Result holder shared between Poll and PollThread through the static m_PollTask.
    /// </summary>
    class PollTask
    {
        public int ErrorCount;
        public bool LastPassed;
        public PollTask()
        {
            ErrorCount = 0;
            LastPassed = false;
        }

        /// <summary>
        /// Resets only LastPassed; ErrorCount is cleared separately at the start of each Poll pass.
        /// </summary>
        public void Init()
        {
            LastPassed = false;
        }
    }
}
