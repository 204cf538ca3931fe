/*
 * Exercises the data classes against the database. The tests save and find controllers, points and
 * holidays, sort schedules into overdue and future by trigger time, copy device types between
 * controllers and clear a point's reference when its type is deleted. A failing insert must
 * surface as SqlException.
 */
namespace DaliBuilding.Tests.Data
{
    using System;
    using System.Data.SqlClient;
    using System.Linq;
    using Dali.Data;
    using DaliBuilding.Tests.Support;
    using Lorsalix.App.Common;
    using Xunit;

    /// <summary>
    /// The data classes against the SQL Server stand-in. Each test uses controllers of its own.
    /// </summary>
    [Collection("Database")]
    public class DataClassesTests
    {
        [Fact]
        public void ControllerIsSavedFoundByIdAndAddressAndListed()
        {
            new ControllerInfo { SiteId = 1, ControllerId = 101, IPAddress = "127.0.0.21", Description = "first" }.Save();
            // The found row is edited and saved again, and the address lookup then reads the new
            // description.
            var found = ControllerInfo.FindById(101);
            found.Description = "changed";
            found.Save();

            Assert.Equal("changed", ControllerInfo.FindByIPAddress("127.0.0.21").Description);
            Assert.Equal(101, ControllerInfo.FindByIPAddress(1, "127.0.0.21").ControllerId);
            Assert.Contains(ControllerInfo.FindAll(), c => c.ControllerId == 101);
            Assert.Null(ControllerInfo.FindById(199));
        }

        [Fact]
        public void PointIsFoundByControllerLineAndAddress()
        {
            var point = new Point { SiteId = 1, ControllerId = 102, Line = 1, Address = 7, DeviceType = (int)DeviceModel.LED, Enabled = true };
            point.Save();

            Assert.True(point.PointId > 0);
            Assert.Equal(point.PointId, Point.FindByAddress(1, 102, DaliLine.B, 7, false).PointId);
            Assert.Null(Point.FindByAddress(1, 102, DaliLine.A, 7, false));
            // Filtered by line A there are none, while the unfiltered lookup returns the single
            // point.
            Assert.Empty(Point.FindByControllerId(102, DaliLine.A));
            Assert.Single(Point.FindByControllerId(102));
        }

        [Fact]
        public void OverdueScheduleIsNotAFutureOne()
        {
            // A trigger an hour on either side of now puts one schedule in each list and neither
            // schedule in both.
            var overdue = NewSchedule("overdue", DateTime.Now.AddHours(-1));
            var future = NewSchedule("future", DateTime.Now.AddHours(1));

            Assert.Contains(Schedule.FindOverdue(), s => s.ScheduleId == overdue.ScheduleId);
            Assert.DoesNotContain(Schedule.FindOverdue(), s => s.ScheduleId == future.ScheduleId);
            Assert.Contains(Schedule.FindFutureSchedules(), s => s.ScheduleId == future.ScheduleId);
            Assert.DoesNotContain(Schedule.FindFutureSchedules(), s => s.ScheduleId == overdue.ScheduleId);
        }

        [Fact]
        public void HolidayIsUpdatedThroughAttachAndDeleted()
        {
            new Holiday { SiteId = 1, ControllerId = 103, Id = 2, Code = "HOL02", Description = "first", Enabled = true, StartDate = new DateTime(2026, 12, 25), Duration = 1 }.Save();
            var holiday = Holiday.FindById(103, 2);
            holiday.Description = "changed";
            holiday.Save();

            Assert.Equal("changed", Holiday.FindById(103, 2).Description);
            Holiday.FindById(103, 2).Delete();
            Assert.Null(Holiday.FindById(103, 2));
        }

        [Fact]
        public void DeviceTypesAreCopiedAndTheirPointsClearedByRawSql()
        {
            var deviceType = NewPointDevice(104, 3);
            deviceType.Save();
            var point = new Point { SiteId = 1, ControllerId = 104, Address = 1, DeviceTypeId = 3 };
            point.Save();

            // Controller 104's device types are copied onto 105 before the source is deleted, so
            // the copy must stand on its own.
            PointDevice.Copy(1, 104, 1, 105);
            deviceType.Delete();

            Assert.Equal(3, PointDevice.FindByController(1, 105).Single().DeviceId);
            Assert.Empty(PointDevice.FindByController(1, 104));
            // Deleting the device type leaves the point row in place with DeviceTypeId set to
            // null.
            Assert.Null(Point.FindByPointId(point.PointId).DeviceTypeId);
        }

        [Fact]
        public void FailedStatementSurfacesAsSqlException()
        {
            var deviceType = NewPointDevice(106, 1);
            // A null Code makes the insert fail at the database, and the failure reaches the
            // caller as SqlException.
            deviceType.Code = null;

            Assert.Throws<SqlException>(() => deviceType.Save());
        }

        private static Schedule NewSchedule(string name, DateTime triggerTime)
        {
            var schedule = new Schedule { SchName = name, SchList = "00000001065", SchType = 2, TriggerTime = triggerTime, Id = 1, Code = "HOL01", Enabled = true };
            schedule.Save();
            return schedule;
        }

        private static PointDevice NewPointDevice(int controllerId, int deviceId)
        {
            // Builds a device type without saving it, so callers can change it before Save.
            return new PointDevice { SiteId = 1, ControllerId = controllerId, DeviceId = deviceId, Code = "DEV" + deviceId, Manufacturer = "M", Enabled = true };
        }
    }
}
