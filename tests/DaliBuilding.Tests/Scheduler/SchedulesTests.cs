/*
 * Queues overdue timer, sequence and holiday schedules (types 0, 1 and 2), each listing an
 * answering controller and a silent one. It then runs one scheduler Poll. The checks cover what
 * the answering controller stored and the rows saved for it but not for the silent one. They also
 * check that every schedule keeps only its silent entry and names it in the description, and that
 * a schedule listing only the answering controller is marked Done and leaves the overdue list.
 */
namespace DaliBuilding.Tests.Scheduler
{
    using System;
    using System.Configuration;
    using System.Linq;
    using Dali.Data;
    using DALIScheduler;
    using global::LineController;
    using Xunit;

    /// <summary>
    /// The scheduler's poll, as the service runs it, against the stand-ins: controller 34 answers
    /// on 127.0.0.34, nothing listens for controller 35 on 127.0.0.35.
    /// </summary>
    [Collection("Database")]
    public class SchedulesTests
    {
        /// <summary>
        /// Each list entry is eleven characters, and SchList is the entries joined together. The
        /// description checks look only at the last three digits, 022 and 023.
        /// </summary>
        private const string Answering = "00000001022";
        private const string Silent = "00000001023";

        [Fact]
        public void OverdueSchedulesReachTheirControllersAndAreFlagged()
        {
            new ControllerInfo { SiteId = 1, ControllerId = 34, IPAddress = "127.0.0.34" }.Save();
            new ControllerInfo { SiteId = 1, ControllerId = 35, IPAddress = "127.0.0.35" }.Save();
            var startDate = new DateTime(2026, 12, 25);
            // Sixty-four 1s fill the whole step string, so the stored sequence can be compared
            // exactly.
            string steps = new string('1', 64);
            var timer = Queue(0, 5, "TIM005", Answering + Silent, startDate, null);
            var sequence = Queue(1, 6, "SEQ06", Answering + Silent, startDate, steps);
            var holiday = Queue(2, 7, "HOL07", Answering + Silent, startDate, null);
            var done = Queue(2, 8, "HOL08", Answering, startDate, null);

            using (var controller = new StandInController("127.0.0.34", 34, 1))
            {
                controller.Start();
                // The assertions follow straight after Poll, so Poll must have sent every overdue
                // schedule before it returns.
                new Schedules { ConnectionString = ConfigurationManager.ConnectionStrings["DALIBuildingsConnectionString"].ConnectionString }.Poll();

                // Stored finds a record by command and record number: 061 for timer 5, 091 for
                // sequence 6 and 071 for holiday 7. Each record starts with the schedule's
                // three-digit id.
                Assert.StartsWith("0051261225", controller.Stored("061", "005"));
                Assert.Equal("006" + steps, controller.Stored("091", "006"));
                Assert.StartsWith("0071261225", controller.Stored("071", "007"));
            }

            Assert.Equal("TIM005", Timer.FindByID(34, 5).Code);
            Assert.Equal(steps, Sequence.FindByID(34, 6).Steps);
            Assert.Equal(startDate, Holiday.FindById(34, 7).StartDate);
            // The silent controller never answered, so no timer row was written for it.
            Assert.Null(Timer.FindByID(35, 5));

            var failed = Schedule.FindFailedSchedules();
            foreach (var schedule in new[] { timer, sequence, holiday })
            {
                var flagged = failed.Single(s => s.ScheduleId == schedule.ScheduleId);
                // After the poll, SchList holds only the entry that failed.
                Assert.Equal(Silent, flagged.SchList);
                Assert.Contains("023", flagged.SchDescription);
                Assert.DoesNotContain("022", flagged.SchDescription);
            }
            Assert.True(Schedule.FindAll().Single(s => s.ScheduleId == done.ScheduleId).Done);
            Assert.DoesNotContain(Schedule.FindOverdue(), s => s.ScheduleId == done.ScheduleId);
        }

        private static Schedule Queue(int type, int id, string code, string controllers, DateTime startDate, string data)
        {
            // TriggerTime is one minute in the past, which makes every queued schedule overdue for
            // the Poll.
            var schedule = new Schedule
            {
                SchName = code, SchDescription = string.Empty, SchList = controllers, SchType = type, TriggerTime = DateTime.Now.AddMinutes(-1),
                Id = id, Code = code, Description = code, Enabled = true, StartDate = startDate, Duration = 1, Data = data,
            };
            schedule.Save();
            return schedule;
        }
    }
}
