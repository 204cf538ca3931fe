/*
 * Round-trips switch and sensor settings through template files. Each test makes a point on a
 * controller of its own, changes and saves its settings, and serialises it to an XML file in a
 * per-instance temporary folder. The file is then read back and either saved as a new record
 * linked to another point or copied onto that point's existing record with DataCopierService.
 * Stored values are checked afterwards, and two tests also serialise the target and require text
 * equal to the template. The constructor prepares the program maps and the copier service, and
 * Dispose removes the folder.
 */
namespace DaliBuilding.Tests.Logic
{
    using System;
    using System.IO;
    using System.Linq;
    using Dali.Common;
    using Dali.Data;
    using Dali.Logic;
    using DaliBuilding.Tests.Support;
    using Lorsalix.App.Common;
    using Xunit;

    /// <summary>
    /// Switch and sensor templates saved from one point and loaded onto another, against the SQL
    /// Server stand-in, also copied through DataCopierService with the program's maps as the
    /// switch and sensor screens load them. The points are on controllers of their own (site 16).
    /// </summary>
    [Collection("Database")]
    public class DeviceTemplateManagerTests : IDisposable
    {
        /// <summary>
        /// Every point here is on site 16, and each test uses controller ids of its own (1604 to
        /// 1613), so rows from different tests do not meet in the shared database.
        /// </summary>
        private const int SiteId = 16;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a fresh GUID-named folder.
        /// </summary>
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "dali-templates-" + Guid.NewGuid().ToString("N"));

        public DeviceTemplateManagerTests()
        {
            Directory.CreateDirectory(_Folder);
            // Both run in the constructor, so the maps and DataCopierService.DefaultService are
            // ready before any test body copies.
            ProgramMaps.Ensure();
            DataCopierService.Initialise();
        }

        public void Dispose()
        {
            // The recursive delete also removes every template file and subfolder written by the
            // test.
            Directory.Delete(_Folder, true);
        }

        [Fact]
        public void SwitchTemplateGivesAnotherPointTheSameSettings()
        {
            var source = NewDevice(1604, DeviceModel.Switch);
            // Single also asserts that a switch-model point got exactly one switch record.
            var sw = source.Switches.Single();
            sw.Timing.ShortPress = 30;
            sw.Profiles[2].FunctionType = 2;
            sw.Profiles[2].LEDBrightness = 12;
            sw.UserSequences[1].Delay1 = 4;
            sw.Save();
            string template = Path.Combine(_Folder, "switch.xml");
            // The point is reloaded from the store, so the template is built from what Save
            // persisted.
            Assert.True(DeviceTemplateManager.SerialiseEcdSwitch(Point.FindByPointId(source.PointId), template));

            var target = NewDevice(1605, DeviceModel.Switch);
            var loaded = DeviceTemplateManager.DeserialiseEcdSwitch(template);
            // The target's own switches are deleted first. After the loaded switch is saved and
            // linked, the point has exactly one switch and Single below succeeds.
            foreach (var old in target.Switches)
            {
                old.Delete();
            }
            loaded.Save();
            // This row links the newly saved switch, by loaded.SwitchId, to the target point.
            new DeviceSwitch { DeviceId = target.PointId, SwitchId = loaded.SwitchId }.Save();

            var targetSwitch = Point.FindByPointId(target.PointId).Switches.Single();
            Assert.Equal(30, targetSwitch.Timing.ShortPress);
            Assert.Equal(12, targetSwitch.Profiles[2].LEDBrightness);
            Assert.Equal(4, targetSwitch.UserSequences[1].Delay1);
            // The target must serialise to text equal to the template, which fails if any setting
            // is lost or altered in the round trip.
            AssertSavesTheSameTemplate(template, target, DeviceTemplateManager.SerialiseEcdSwitch);
        }

        [Fact]
        public void SensorTemplateGivesAnotherPointTheSameSettings()
        {
            var source = NewDevice(1606, DeviceModel.Sensor);
            var sensor = source.Sensors.Single();
            sensor.Profiles[1].IdleOffTime = 90;
            sensor.Profiles[0].TargetLuxHighBytes = 450;
            sensor.Profiles[0].PESettings.TwilightOn = 120;
            sensor.Switch.Profiles[0].FunctionType = 2;
            sensor.Save();
            string template = Path.Combine(_Folder, "sensor.xml");
            Assert.True(DeviceTemplateManager.SerialiseEcdSensor(Point.FindByPointId(source.PointId), template));

            var target = NewDevice(1607, DeviceModel.Sensor);
            // The expected model is passed in. The refusal test shows that a mismatching sensor
            // model throws.
            var loaded = DeviceTemplateManager.DeserialiseEcdSensor(template, DeviceModel.Sensor);
            foreach (var old in target.Sensors)
            {
                old.Delete();
            }
            // A sensor point also carries switch records, so these are cleared too before the
            // loaded sensor and its own switch are linked.
            foreach (var old in target.Switches)
            {
                old.Delete();
            }
            loaded.Save();
            new DeviceSensor { DeviceId = target.PointId, SensorId = loaded.SensorId }.Save();
            // The sensor's switch needs its own DeviceSwitch link to the point.
            new DeviceSwitch { DeviceId = target.PointId, SwitchId = loaded.Switch.SwitchId }.Save();

            var targetSensor = Point.FindByPointId(target.PointId).Sensors.Single();
            Assert.Equal(90, targetSensor.Profiles[1].IdleOffTime);
            Assert.Equal(120, targetSensor.Profiles[0].PESettings.TwilightOn);
            AssertSavesTheSameTemplate(template, target, DeviceTemplateManager.SerialiseEcdSensor);
        }

        [Fact]
        public void SwitchModelsTemplateLoadsItsTimingProfilesAndActionsOntoAnotherSwitch()
        {
            var source = NewDevice(1610, DeviceModel.Switch);
            var sw = source.Switches.Single();
            sw.Timing.Debounce = 9;
            sw.Profiles[1].FunctionType = 2;
            sw.Profiles[1].Actions[0].Action = 77;
            sw.Profiles[1].Sequence.ActionId1 = 11;
            sw.UserSequences[0].ActionId1 = 7;
            sw.Save();
            string template = Path.Combine(_Folder, "device.xml");
            // As ECDSwitchSettingsViewModel saves a Switch-model ECD (ShowSaveTemplate) and loads
            // it (DeserialiseDc0402: no DC0402 in it, so it is read as a switch template).
            Assert.True(DeviceTemplateManager.SerialiseDevice(Point.FindByPointId(source.PointId), template));
            Assert.Null(DeviceTemplateManager.DeserialiseDevice(template));
            var loaded = DeviceTemplateManager.DeserialiseEcdSwitch(template);

            var target = Point.FindByPointId(NewDevice(1611, DeviceModel.Switch).PointId).Switches.Single();
            // The target's sequence ids are taken before the copy, so the asserts can show that
            // Copy brings the settings over but keeps the target's own ProfileSequenceId and
            // SequenceId.
            int sequenceId = target.Profiles[1].ProfileSequenceId;
            int userSequenceId = target.UserSequences[0].SequenceId;
            // Copy writes into the target's existing switch rather than making a new record, so no
            // link rows are needed; Save then persists it.
            DataCopierService.DefaultService.Copy(loaded, target);
            target.Save();

            var stored = ECDSwitch.FindById(target.SwitchId);
            Assert.Equal(9, stored.Timing.Debounce);
            // Expected: FunctionType 2, action 77 and sequence action 11 from the source, with the
            // target's own sequence id kept.
            Assert.Equal(new[] { 2, 77, 11, sequenceId }, new[] { stored.Profiles[1].FunctionType, stored.Profiles[1].Actions[0].Action, stored.Profiles[1].Sequence.ActionId1, stored.Profiles[1].ProfileSequenceId });
            Assert.Equal(new[] { 7, userSequenceId }, new[] { stored.UserSequences[0].ActionId1, stored.UserSequences[0].SequenceId });
        }

        [Fact]
        public void SensorTemplateLoadsItsProfilesOntoAnotherSensor()
        {
            var source = NewDevice(1612, DeviceModel.Sensor);
            var sensor = source.Sensors.Single();
            sensor.Profiles[1].IdleOffTime = 90;
            sensor.Profiles[0].PESettings.TwilightOn = 120;
            sensor.Switch.Profiles[0].FunctionType = 2;
            sensor.Save();
            string template = Path.Combine(_Folder, "sensor.xml");
            Assert.True(DeviceTemplateManager.SerialiseEcdSensor(Point.FindByPointId(source.PointId), template));

            // As ECDSensorSettingsViewModel.ShowLoadTemplate loads it onto its sensor.
            var target = Point.FindByPointId(NewDevice(1613, DeviceModel.Sensor).PointId);
            // The loaded sensor is checked against the Sensor model and copied onto the target's
            // existing sensor, so no new link rows are needed.
            DataCopierService.DefaultService.Copy(DeviceTemplateManager.DeserialiseEcdSensor(template, DeviceModel.Sensor), target.Sensors.Single());
            target.Sensors.Single().Save();

            var stored = Point.FindByPointId(target.PointId).Sensors.Single();
            // One profile value, one PE setting and the attached switch's function type must all
            // have come across.
            Assert.Equal(new[] { 90, 120, 2 }, new[] { stored.Profiles[1].IdleOffTime, stored.Profiles[0].PESettings.TwilightOn, stored.Switch.Profiles[0].FunctionType });
        }

        [Fact]
        public void TemplateOfAnotherModelIsRefused()
        {
            string switchTemplate = Path.Combine(_Folder, "switch.xml");
            string sensorTemplate = Path.Combine(_Folder, "sensor.xml");
            // Both templates come from fresh points with default settings; only their model
            // matters here.
            Assert.True(DeviceTemplateManager.SerialiseEcdSwitch(NewDevice(1608, DeviceModel.Switch), switchTemplate));
            Assert.True(DeviceTemplateManager.SerialiseEcdSensor(NewDevice(1609, DeviceModel.Sensor), sensorTemplate));

            // The switch loader gives null for a sensor template. The sensor loader throws
            // DaliException for a switch template or for a model other than the template's, but
            // returns null when the model given is Switch.
            Assert.Null(DeviceTemplateManager.DeserialiseEcdSwitch(sensorTemplate));
            Assert.Throws<DaliException>(() => DeviceTemplateManager.DeserialiseEcdSensor(switchTemplate, DeviceModel.Sensor));
            Assert.Throws<DaliException>(() => DeviceTemplateManager.DeserialiseEcdSensor(sensorTemplate, DeviceModel.SensorPE));
            Assert.Null(DeviceTemplateManager.DeserialiseEcdSensor(sensorTemplate, DeviceModel.Switch));
            // A multi-switch device tries a single-switch template as a device template first and
            // gets nothing, so that it can fall back to the switch template.
            Assert.Null(DeviceTemplateManager.DeserialiseDevice(switchTemplate));
            Assert.NotNull(DeviceTemplateManager.DeserialiseEcdSwitch(switchTemplate));
        }

        /// <summary>
        /// A point of this model at address 5 of line A of a controller of its own.
        /// </summary>
        private static Point NewDevice(int controllerId, DeviceModel model)
        {
            // Each point gets its own controller id, but all share the IP 127.0.0.124.
            var controller = new ControllerInfo { SiteId = SiteId, ControllerId = controllerId, IPAddress = "127.0.0.124" };
            controller.Save();
            // The model enum is cast to byte, the form CreateNewDevice takes.
            return new WizardImporter().CreateNewDevice(controller, 5, DaliLine.A, true, (byte)model, 1, false);
        }

        private void AssertSavesTheSameTemplate(string template, Point target, Func<Point, string, bool> serialise)
        {
            // Every call writes target.xml, overwriting any earlier file of that name in the
            // folder.
            string saved = Path.Combine(_Folder, "target.xml");
            // The target is reloaded, so its stored state is what gets serialised and compared.
            Assert.True(serialise(Point.FindByPointId(target.PointId), saved));
            Assert.Equal(File.ReadAllText(template), File.ReadAllText(saved));
        }
    }
}
