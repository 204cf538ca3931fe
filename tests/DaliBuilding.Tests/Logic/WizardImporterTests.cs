/*
 * Exports a controller's devices with WizardImporter to one XML file per line, then wipes the
 * controller. The files are imported back, either onto a freshly saved bare controller or by
 * importing the whole folder, and the points and settings are checked. Exporting the imported
 * controller again must give identical file text. A second test swaps one file for XML of another
 * shape; the import must still succeed, log an error naming that file, and bring in only the other
 * line.
 */
namespace DaliBuilding.Tests.Logic
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Dali.Data;
    using Dali.Logic;
    using Lorsalix.App.Common;
    using Lorsalix.App.Common.Loggers;
    using Xunit;

    /// <summary>
    /// The wizard files: a controller's devices exported to a folder and imported back, against the
    /// SQL Server stand-in. Each test uses a controller of its own (site 16).
    /// </summary>
    [Collection("Database")]
    public class WizardImporterTests : IDisposable
    {
        /// <summary>
        /// Controller ids 1601 to 1603 keep these tests' rows apart.
        /// </summary>
        private const int SiteId = 16;

        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "dali-wizard-" + Guid.NewGuid().ToString("N"));

        public WizardImporterTests()
        {
            Directory.CreateDirectory(_Folder);
        }

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        /// <summary>
        /// The two cases cover both import paths, each with its own controller id and IP, so their
        /// rows and file names never clash.
        /// </summary>
        [Theory]
        [InlineData(1601, "127.0.0.121", false)]
        [InlineData(1602, "127.0.0.122", true)]
        public void ExportedControllerImportsBackIntoAnEmptyDatabaseTheSame(int controllerId, string ip, bool importAll)
        {
            var importer = new WizardImporter();
            var controller = NewControllerWithDevices(controllerId, ip);
            Assert.True(importer.ExportControllers(new[] { controller }, _Folder));
            var exported = Directory.GetFiles(_Folder).Select(Path.GetFileName).OrderBy(f => f).ToArray();
            // Files are named after the controller IP, one per line: _0 for line A and _1 for line
            // B, as the DeviceDataFile asserts below confirm. Sorting fixes the order for
            // comparison.
            Assert.Equal(new[] { ip + "_0.xml", ip + "_1.xml" }, exported);

            // Wiping deletes the switches, sensors and controller, so whatever is asserted
            // afterwards can only come from the files.
            Wipe(controller);
            // The bare controller is saved in both branches, but only ImportControllers is handed
            // it directly.
            var bare = NewController(controllerId, ip);
            if (importAll)
            {
                Assert.True(importer.ImportAll(_Folder, false));
            }
            else
            {
                Assert.True(importer.ImportControllers(new[] { bare }, _Folder));
            }

            var imported = ControllerInfo.FindById(controllerId);
            Assert.Equal(ip + "_0.xml", imported.DeviceDataFileA);
            Assert.Equal(ip + "_1.xml", imported.DeviceDataFileB);
            // Four points: the ballast, switch, multi-sensor and PE sensor made by
            // NewControllerWithDevices.
            Assert.Equal(4, imported.Points.Count);
            // The ballast is looked up with false as the last argument and the others with true,
            // matching the fourth argument each was created with.
            Assert.Equal("Foyer", Point.FindByAddress(SiteId, controllerId, DaliLine.A, 3, false).Location);
            var sw = Point.FindByAddress(SiteId, controllerId, DaliLine.A, 5, true).Switches.Single();
            Assert.Equal(9, sw.Timing.Debounce);
            Assert.Equal(2, sw.Profiles[1].FunctionType);
            Assert.Equal(7, sw.UserSequences[0].ActionId1);
            var sensor = Point.FindByAddress(SiteId, controllerId, DaliLine.B, 6, true).Sensors.Single();
            Assert.Equal(45, sensor.Profiles[0].IdleOffTime);
            Assert.Equal(60, sensor.Profiles[0].PESettings.RatioTarget2);
            var pe = Point.FindByAddress(SiteId, controllerId, DaliLine.B, 7, true).Sensors.Single();
            Assert.Equal(20, pe.Profiles[3].PESettings.PEStep);

            // Everything the files hold comes back: exported again, the files are the same.
            string again = Path.Combine(_Folder, "again");
            Directory.CreateDirectory(again);
            // The re-export goes to a subfolder, so the first files stay in place for comparison.
            Assert.True(importer.ExportControllers(new[] { imported }, again));
            foreach (var file in exported)
            {
                // Files are compared as whole text, so any field that the import drops or changes
                // shows up here.
                Assert.Equal(File.ReadAllText(Path.Combine(_Folder, file)), File.ReadAllText(Path.Combine(again, file)));
            }
        }

        [Fact]
        public void FileThatIsNotAWizardFileIsReportedAndSkipped()
        {
            var importer = new WizardImporter();
            var controller = NewControllerWithDevices(1603, "127.0.0.123");
            Assert.True(importer.ExportControllers(new[] { controller }, _Folder));
            string notWizard = Path.Combine(_Folder, "127.0.0.123_0.xml");
            // Overwrites the line A file with XML that is not a wizard file.
            File.WriteAllText(notWizard, "<Project><Name>Foyer</Name></Project>");
            Wipe(controller);
            NewController(1603, "127.0.0.123");

            // The wrapping logger is installed only for the import. The logger it wraps is
            // restored in finally, even if the import throws, so later tests log as before.
            var errors = new ErrorLogger(AppLoggerService.DefaultService);
            AppLoggerService.Initialise(errors);
            try
            {
                // The import still returns true even though one file was bad.
                Assert.True(importer.ImportAll(_Folder, false));
            }
            finally
            {
                AppLoggerService.Initialise(errors.Next);
            }

            // Some error message must contain the bad file's full path.
            Assert.Contains(errors.Messages, m => m.Contains(notWizard));
            // Nothing from line A came in, while line B's two sensors did.
            Assert.Empty(Point.FindByControllerId(1603, DaliLine.A));
            Assert.Equal(2, Point.FindByControllerId(1603, DaliLine.B).Count);
        }

        private static ControllerInfo NewController(int controllerId, string ip)
        {
            var controller = new ControllerInfo { SiteId = SiteId, ControllerId = controllerId, IPAddress = ip };
            controller.Save();
            return controller;
        }

        /// <summary>
        /// A controller with a ballast (line A, 3), a switch (line A, 5), a multi-sensor (line B, 6)
        /// and a PE sensor (line B, 7), each with settings of its own.
        /// </summary>
        private static ControllerInfo NewControllerWithDevices(int controllerId, string ip)
        {
            var controller = NewController(controllerId, ip);
            var importer = new WizardImporter();
            // The ballast takes false as the fourth argument where the other devices take true, at
            // address 3 on line A.
            var ballast = importer.CreateNewDevice(controller, 3, DaliLine.A, false, (byte)DeviceModel.LED, 0, false);
            ballast.Location = "Foyer";
            ballast.Groups = 5;
            ballast.Save();

            var sw = importer.CreateNewDevice(controller, 5, DaliLine.A, true, (byte)DeviceModel.Switch, 1, false).Switches.Single();
            sw.Timing.Debounce = 9;
            sw.Profiles[1].FunctionType = 2;
            sw.UserSequences[0].ActionId1 = 7;
            sw.Save();

            var sensor = importer.CreateNewDevice(controller, 6, DaliLine.B, true, (byte)DeviceModel.Sensor, 0, false).Sensors.Single();
            sensor.Profiles[0].IdleOffTime = 45;
            sensor.Profiles[0].PESettings.RatioTarget2 = 60;
            sensor.Save();

            var pe = importer.CreateNewDevice(controller, 7, DaliLine.B, true, (byte)DeviceModel.SensorPE, 0, false).Sensors.Single();
            // The PE sensor has at least four profiles, so index 3 is valid here.
            pe.Profiles[3].LuxTolerance = 8;
            pe.Profiles[3].PESettings.PEStep = 20;
            pe.Save();
            return controller;
        }

        private static void Wipe(ControllerInfo controller)
        {
            // Each point's switch and sensor records are deleted before the controller itself.
            foreach (var point in controller.Points)
            {
                foreach (var sw in point.Switches)
                {
                    sw.Delete();
                }
                foreach (var sensor in point.Sensors)
                {
                    sensor.Delete();
                }
            }
            controller.Delete();
        }

        /// <summary>
        /// Keeps the errors reported and hands every message on to the logger it replaced.
        /// </summary>
        private class ErrorLogger : IAppLogger
        {
            /// <summary>
            /// Next is public so the test can put the previous logger back after the import.
            /// </summary>
            public readonly IAppLogger Next;

            /// <summary>
            /// Only Error calls add to this list.
            /// </summary>
            public readonly List<string> Messages = new List<string>();

            public ErrorLogger(IAppLogger next)
            {
                Next = next;
            }

            /// <summary>
            /// The levels below Error are only forwarded.
            /// </summary>
            public void Trace(string message) { Next.Trace(message); }

            public void Debug(string message) { Next.Debug(message); }

            public void Info(string message) { Next.Info(message); }

            public void Warn(string message) { Next.Warn(message); }

            /// <summary>
            /// The add is made under a lock on the list, so errors from several threads are not
            /// lost, and the message is then forwarded.
            /// </summary>
            public void Error(string message) { lock (Messages) { Messages.Add(message); } Next.Error(message); }

            public void Error(string message, Exception exception) { lock (Messages) { Messages.Add(message); } Next.Error(message, exception); }
        }
    }
}
