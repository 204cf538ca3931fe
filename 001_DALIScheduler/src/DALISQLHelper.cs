/*
 * Copies a schedule sent by the scheduler service into per-controller timer, sequence and holiday
 * records, and writes those records to the Timer, Sequence and Holiday tables. The Extract methods
 * copy a subset of DALISchedule's fields but leave SiteID and ControllerID at 0, so the caller
 * must set both before passing the record to a DALISQL update. DALISQL keeps one connection, and
 * Open must run before any write. Each update first tries an UPDATE keyed on site, controller and
 * id, then an INSERT. The two Schedule flag methods record how the schedule ended.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DALISQLHelper
{
    /// <summary>
    /// A schedule as the scheduler service sends it: the fields of Dali.Data.Schedule.
    /// </summary>
    public class DALISchedule
    {
        public int SchID;
        public string SchName;
        public string SchDescription;
        public string SchList;
        public int SchType;
        public int ID;
        public string Code;
        public string Description;
        public bool Enabled;
        public DateTime StartDate;
        public short Duration;
        public byte Frequency;
        public int Mask;
        public int Style;
        public int StartTime;
        public int EndTime;
        public int Interval;
        public DateTime TriggerTime;
        public string Data;
        public bool Done;

        /// <summary>
        /// Copies only the timer columns; SiteID and ControllerID stay 0 until the caller fills
        /// them in.
        /// </summary>
        public DALITimer ExtractTimer()
        {
            return new DALITimer
            {
                ID = ID, Code = Code, Description = Description, Enabled = Enabled, StartDate = StartDate, Duration = Duration,
                Frequency = Frequency, Mask = Mask, Style = Style, StartTime = StartTime, EndTime = EndTime, Interval = Interval
            };
        }

        /// <summary>
        /// A sequence's steps travel in Data.
        /// </summary>
        public DALISequence ExtractSequence()
        {
            // The schedule's Data string becomes the sequence's Steps unchanged, so a null Data is
            // stored as a NULL Steps column.
            return new DALISequence { ID = ID, Code = Code, Description = Description, Enabled = Enabled, Steps = Data };
        }

        public ControllerHoliday ExtractHoliday()
        {
            // The short Duration widens to the holiday's int Duration, which UpdateHistory sends
            // as an Int parameter.
            return new ControllerHoliday { ID = ID, Code = Code, Description = Description, Enabled = Enabled, StartDate = StartDate, Duration = Duration };
        }
    }

    /// <summary>
    /// A timer of one controller, as the Timer table keeps it.
    /// </summary>
    public class DALITimer
    {
        public int SiteID;
        public int ControllerID;
        public int ID;
        public string Code;
        public string Description;
        public bool Enabled;
        public DateTime StartDate;
        public short Duration;
        public byte Frequency;
        public int Mask;
        public int Style;
        public int StartTime;
        public int EndTime;
        public int Interval;
    }

    /// <summary>
    /// A sequence of one controller, as the Sequence table keeps it.
    /// </summary>
    public class DALISequence
    {
        public int SiteID;
        public int ControllerID;
        public int ID;
        public string Code;
        public string Description;
        public bool Enabled;
        public string Steps;
    }

    /// <summary>
    /// A holiday of one controller, as the Holiday table keeps it.
    /// </summary>
    public class ControllerHoliday
    {
        public int SiteID;
        public int ControllerID;
        public int ID;
        public string Code;
        public string Description;
        public bool Enabled;
        public DateTime StartDate;
        public int Duration;
    }

    /// <summary>
    /// The scheduler's own connection to the database: it stores the copies of a schedule that
    /// reached their controllers, and flags the schedule done, or failed.
    /// </summary>
    public class DALISQL
    {
        /// <summary>
        /// Shared by every command this class builds; it is null before Open and after Close.
        /// </summary>
        private SqlConnection m_Connection;

        public bool IsOpen()
        {
            // False after a failed Open, because the new connection object exists but is not in
            // the Open state.
            return m_Connection != null && m_Connection.State == ConnectionState.Open;
        }

        public void Open(string connectionString)
        {
            // Disposes any previous connection first, so calling Open again does not leave the old
            // one open.
            Close();
            m_Connection = new SqlConnection(connectionString);
            m_Connection.Open();
        }

        public void Close()
        {
            if (m_Connection != null)
            {
                m_Connection.Dispose();
                m_Connection = null;
            }
        }

        /// <summary>
        /// Writes the timer over the controller's timer with the same number, or adds it.
        /// </summary>
        public void UpdateTimer(DALITimer t)
        {
            // The INSERT also writes Suspended as 0; the UPDATE leaves Suspended as it is.
            Upsert("UPDATE [dbo].[Timer] SET [Code] = @code, [Description] = @description, [Enabled] = @enabled, [StartDate] = @startDate, " +
                    "[Duration] = @duration, [Frequency] = @frequency, [Mask] = @mask, [Style] = @style, [StartTime] = @startTime, " +
                    "[EndTime] = @endTime, [Interval] = @interval WHERE [SiteId] = @siteId AND [ControllerId] = @controllerId AND [Id] = @id",
                "INSERT INTO [dbo].[Timer] ([SiteId], [ControllerId], [Id], [Code], [Description], [Enabled], [Suspended], [StartDate], [Duration], " +
                    "[Frequency], [Mask], [Style], [StartTime], [EndTime], [Interval]) VALUES (@siteId, @controllerId, @id, @code, @description, " +
                    "@enabled, 0, @startDate, @duration, @frequency, @mask, @style, @startTime, @endTime, @interval)",
                t.SiteID, t.ControllerID, t.ID, t.Code, t.Description, t.Enabled,
                cmd =>
                {
                    cmd.Parameters.Add("@startDate", SqlDbType.DateTime).Value = t.StartDate;
                    cmd.Parameters.Add("@duration", SqlDbType.SmallInt).Value = t.Duration;
                    cmd.Parameters.Add("@frequency", SqlDbType.TinyInt).Value = t.Frequency;
                    // The casts keep the low 16 bits for the SmallInt columns, so a Mask of 65535
                    // is sent as -1.
                    cmd.Parameters.Add("@mask", SqlDbType.SmallInt).Value = (short)t.Mask;
                    cmd.Parameters.Add("@style", SqlDbType.SmallInt).Value = (short)t.Style;
                    cmd.Parameters.Add("@startTime", SqlDbType.Int).Value = t.StartTime;
                    cmd.Parameters.Add("@endTime", SqlDbType.Int).Value = t.EndTime;
                    cmd.Parameters.Add("@interval", SqlDbType.Int).Value = t.Interval;
                });
        }

        /// <summary>
        /// Writes the sequence over the controller's sequence with the same number, or adds it.
        /// </summary>
        public void UpdateSequence(DALISequence s)
        {
            // Steps is sent as nvarchar(max) because of the size of -1, and a null Steps becomes
            // DBNull.
            Upsert("UPDATE [dbo].[Sequence] SET [Code] = @code, [Description] = @description, [Enabled] = @enabled, [Steps] = @steps " +
                    "WHERE [SiteId] = @siteId AND [ControllerId] = @controllerId AND [Id] = @id",
                "INSERT INTO [dbo].[Sequence] ([SiteId], [ControllerId], [Id], [Code], [Description], [Enabled], [Steps]) " +
                    "VALUES (@siteId, @controllerId, @id, @code, @description, @enabled, @steps)",
                s.SiteID, s.ControllerID, s.ID, s.Code, s.Description, s.Enabled,
                cmd => cmd.Parameters.Add("@steps", SqlDbType.NVarChar, -1).Value = (object)s.Steps ?? DBNull.Value);
        }

        /// <summary>
        /// Writes the holiday over the controller's holiday with the same number, or adds it.
        /// </summary>
        public void UpdateHistory(ControllerHoliday h)
        {
            // Despite the method's name, this writes the Holiday table, keyed the same way as
            // timers and sequences.
            Upsert("UPDATE [dbo].[Holiday] SET [Code] = @code, [Description] = @description, [Enabled] = @enabled, [StartDate] = @startDate, " +
                    "[Duration] = @duration WHERE [SiteId] = @siteId AND [ControllerId] = @controllerId AND [Id] = @id",
                "INSERT INTO [dbo].[Holiday] ([SiteId], [ControllerId], [Id], [Code], [Description], [Enabled], [StartDate], [Duration]) " +
                    "VALUES (@siteId, @controllerId, @id, @code, @description, @enabled, @startDate, @duration)",
                h.SiteID, h.ControllerID, h.ID, h.Code, h.Description, h.Enabled,
                cmd =>
                {
                    cmd.Parameters.Add("@startDate", SqlDbType.DateTime).Value = h.StartDate;
                    cmd.Parameters.Add("@duration", SqlDbType.Int).Value = h.Duration;
                });
        }

        /// <summary>
        /// Flags the schedule failed; its controller list becomes the controllers that failed
        /// (so that it can be sent again to those alone) and its description names them.
        /// </summary>
        public void UpdateFlagError(int SchID, string sList, string sErrList)
        {
            // Sets SchList and SchDescription in the same statement as Failed, so a failed
            // schedule never keeps its original controller list.
            using (var cmd = new SqlCommand("UPDATE [dbo].[Schedule] SET [Failed] = 1, [SchList] = @list, [SchDescription] = @errors WHERE [ScheduleId] = @id", m_Connection))
            {
                cmd.Parameters.Add("@list", SqlDbType.NVarChar, -1).Value = sList;
                // C# concatenation treats a null sErrList as empty, which leaves just the prefix.
                cmd.Parameters.Add("@errors", SqlDbType.NVarChar, -1).Value = "Failed controllers: " + sErrList;
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = SchID;
                cmd.ExecuteNonQuery();
            }
        }

        public void UpdateFlagDone(int SchID)
        {
            // Only Done is set; a Failed flag left by an earlier UpdateFlagError is not cleared
            // here.
            using (var cmd = new SqlCommand("UPDATE [dbo].[Schedule] SET [Done] = 1 WHERE [ScheduleId] = @id", m_Connection))
            {
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = SchID;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The three key columns plus code, description and enabled are shared by all three tables;
        /// addParameters adds each table's remaining columns.
        /// </summary>
        private void Upsert(string update, string insert, int siteId, int controllerId, int id, string code, string description, bool enabled, Action<SqlCommand> addParameters)
        {
            // UPDATE runs first, so an existing row is overwritten. INSERT runs only when the
            // UPDATE matched no row, for example on a timer id the controller did not yet have.
            foreach (string sql in new[] { update, insert })
            {
                // Each statement gets a new command, so addParameters runs once per statement and
                // must add new parameters each time.
                using (var cmd = new SqlCommand(sql, m_Connection))
                {
                    cmd.Parameters.Add("@siteId", SqlDbType.Int).Value = siteId;
                    cmd.Parameters.Add("@controllerId", SqlDbType.Int).Value = controllerId;
                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    // Null code or description is sent as DBNull, because a parameter whose Value
                    // is null is not sent at all.
                    cmd.Parameters.Add("@code", SqlDbType.NVarChar, 10).Value = (object)code ?? DBNull.Value;
                    cmd.Parameters.Add("@description", SqlDbType.NVarChar, 200).Value = (object)description ?? DBNull.Value;
                    cmd.Parameters.Add("@enabled", SqlDbType.Bit).Value = enabled;
                    addParameters(cmd);
                    // The method stops at the first statement that affects a row. If neither the
                    // UPDATE nor the INSERT affects a row, it returns without any signal.
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        return;
                    }
                }
            }
        }
    }
}
