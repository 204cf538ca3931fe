using System;
using System.IO;
using System.Xml.Serialization;
using RenleLio;
using Dali.Common;
using Dali.Data;
using Dali.Common.Template;

namespace Dali.Logic
{
    /// <summary>
    /// Manager for DALI device template
    /// </summary>
    public class DeviceTemplateManager
    {
        protected static WizardImporter Importer = new WizardImporter();

        /// <summary>
        /// Deserialises the Cyvetia ECD Switch template to the Dali ECDSwitch object
        /// </summary>
        /// <param name="templateFilePath"></param>
        /// <returns></returns>
        public static ECDSwitch DeserialiseEcdSwitch(string templateFilePath)
        {
            var deserialiser = new XmlSerializer(typeof(EcdSwitchTemplate));
            // The "as" cast yields null when the extracted object is not an ECDSwitch, so callers
            // must check for null as well as catching DaliException.
            return DeserialiseObject(deserialiser, templateFilePath) as ECDSwitch;
        }

        /// <summary>
        /// Deserialises the Cyvetia ECD Sensor template to the Dali ECDSensor object
        /// </summary>
        /// <param name="templateFilePath"></param>
        /// <param name="sensorModel"></param>
        /// <returns></returns>
        public static ECDSensor DeserialiseEcdSensor(string templateFilePath, DeviceModel sensorModel)
        {
            // PIR and plain sensors share one template shape, while PE sensors use a separate one;
            // any other model returns null without touching the file.
            switch (sensorModel)
            {
                case DeviceModel.SensorPIR:
                case DeviceModel.Sensor:
                    {
                        var deserialiser = new XmlSerializer(typeof(EcdSensorTemplate));
                        return DeserialiseObject(deserialiser, templateFilePath) as ECDSensor;
                    }
                case DeviceModel.SensorPE:
                    {
                        var deserialiser = new XmlSerializer(typeof(EcdSensorPETemplate));
                        return DeserialiseObject(deserialiser, templateFilePath) as ECDSensor;
                    }
            }

            return null;
        }

        /// <summary>
        /// Deserialises the Cyvetia Device template to the Dali Device object
        /// </summary>
        /// <param name="templateFilePath"></param>
        /// <returns></returns>
        public static object DeserialiseDevice(string templateFilePath)
        {
            var deserialiser = new XmlSerializer(typeof(DeviceTemplate));
            return DeserialiseObject(deserialiser, templateFilePath);
        }

        /// <summary>
        /// Deserialises the Cyvetia Device template to the Dali Device object.
        /// </summary>
        /// <param name="deserialiser"></param>
        /// <param name="templateFilePath"></param>
        /// <returns></returns>
        protected static object DeserialiseObject(XmlSerializer deserialiser, string templateFilePath)
        {
            // A missing file is reported as a DaliException, not a null result, so callers can
            // tell "not found" apart from "wrong model".
            if (!File.Exists(templateFilePath))
            {
                throw new DaliException("Template file not found", true);
            }
			else
			{
				try
				{
					// The template is opened with read access only, so a read-only template file
					// can still be loaded.
					using (FileStream fs = new FileStream(templateFilePath, FileMode.Open, FileAccess.Read))
					{
						IDeviceTemplate template = null;
						// Deserialisation failures are logged and rethrown as an "invalid
						// template" DaliException, which the outer catch then passes through
						// unchanged rather than rewrapping as an unknown error.
						try
						{
							template = (IDeviceTemplate)deserialiser.Deserialize(fs);
							fs.Close();
						}
						catch (Exception ex)
						{
							DaliLogger.Error("Error on DeserialiseObject()", ex);
							throw new DaliException("Fail to load. Template is invalid.", true);
						}

						// Extract CYVETIA Switch
						if (template is EcdSwitchTemplate)
						{
							var template2 = template as EcdSwitchTemplate;
							return Importer.ExtractCyvetiaSwitch(template2.Switch ?? template2.Device);
						}

						// Extract CYVETIA Sensor
						if (template is EcdSensorTemplate)
						{
							var template2 = template as EcdSensorTemplate;
							return Importer.ExtractCyvetiaSensor(template2.Sensor);
						}

						// Extract CYVETIA Sensor PE
						if (template is EcdSensorPETemplate)
						{
							var template2 = template as EcdSensorPETemplate;
							return Importer.ExtractCyvetiaPESensor(template2.SensorPE);
						}

						// Extract CYVETIA Device
						if (template is DeviceTemplate)
						{
							var template2 = template as DeviceTemplate;
							return Importer.ExtractCyvetiaDevice(template2.Device);
						}

					}
				}
				catch (DaliException)
				{
					throw;
				}
				catch (Exception ex)
				{
					DaliLogger.Error("Error on DeserialiseObject()", ex);
					throw new DaliException("Fail to read template (Unknown Error)", true);
				}
			}

            // Reached only when the deserialised object is none of the four known template types;
            // callers then receive null instead of an exception.
            return null;
        }

        /// <summary>
        /// Serialises the Point switch to the Cyvetia Switch template object
        /// </summary>
        /// <param name="point"></param>
        /// <param name="templateFilePath"></param>
        /// <returns></returns>
        public static bool SerialiseEcdSwitch(Point point, string templateFilePath)
        {
            // A null point is reported as failure rather than throwing; every other failure in
            // this method also becomes false.
            if (point == null) return false;

            try
            {
                if (point.Switches != null)
                {
                    // Profiles are encoded before extraction so that the written template carries
                    // their encoded form.
                    foreach (var ecdSwitch in point.Switches)
                    {
                        ecdSwitch.EncodeProfiles();
                    }
                }

                var serialiser = new XmlSerializer(typeof(EcdSwitchTemplate));
                // When the extracted device is not a CyvetiaSwitchECD, the cast gives null and a
                // template with an empty Switch is still written.
                var product = Importer.ExtractDevice(point) as CyvetiaSwitchECD;
                var template = new EcdSwitchTemplate
                {
                    Switch = product
                };

                var success = SerialiseObject(template, serialiser, templateFilePath);
                return success;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Serialises the Point sesnor to the Cyvetia Sensor template object
        /// </summary>
        /// <param name="point"></param>
        /// <param name="templateFilePath"></param>
        /// <returns></returns>
        public static bool SerialiseEcdSensor(Point point, string templateFilePath)
        {
            if (point == null) return false;

            // Encode all slave profiles
            if (point.Sensors != null)
            {
                foreach (var sensor in point.Sensors)
                {
                    sensor.EncodeProfiles();
                }
            }
            if (point.Switches != null)
            {
                foreach (var ecdSwitch in point.Switches)
                {
                    ecdSwitch.EncodeProfiles();
                }
            }

            try
            {
                // Models other than the three sensor models fall through and return false without
                // writing a file.
                switch (point.Model)
                {
                    case DeviceModel.SensorPIR:
                    case DeviceModel.Sensor:
                        return SerialiseSensor(point, templateFilePath);

                    case DeviceModel.SensorPE:
                        return SerialiseSensorPE(point, templateFilePath);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Serialise Sensor
        /// </summary>
        /// <param name="point"></param>
        /// <param name="templateFilePath"></param>
        /// <returns></returns>
        protected static bool SerialiseSensor(Point point, string templateFilePath)
        {
            var serialiser = new XmlSerializer(typeof(EcdSensorTemplate));
            // As with the switch, a failed cast leaves Sensor null and the file is still written.
            var product = Importer.ExtractDevice(point) as CyvetiaSensorECD;
            var template = new EcdSensorTemplate
            {
                Sensor = product
            };

            var success = SerialiseObject(template, serialiser, templateFilePath);
            return success;
        }

        /// <summary>
        /// Serialise Sensor PE
        /// </summary>
        /// <param name="point"></param>
        /// <param name="templateFilePath"></param>
        /// <returns></returns>
        protected static bool SerialiseSensorPE(Point point, string templateFilePath)
        {
            var serialiser = new XmlSerializer(typeof(EcdSensorPETemplate));
            // A failed cast here leaves SensorPE null and the file is still written.
            var product = Importer.ExtractDevice(point) as CyvetiaPEECD;
            var template = new EcdSensorPETemplate
            {
                SensorPE = product
            };

            var success = SerialiseObject(template, serialiser, templateFilePath);
            return success;
        }

        /// <summary>
        /// Serialises the Device to the Cyvetia Device template object
        /// </summary>
        /// <param name="point"></param>
        /// <param name="templateFilePath"></param>
        /// <returns></returns>
        public static bool SerialiseDevice(Point point, string templateFilePath)
        {
            // Unlike the switch and sensor methods, this one neither checks point for null nor
            // encodes profiles before extraction.
            try
            {
                var serialiser = new XmlSerializer(typeof(DeviceTemplate));
                var product = Importer.ExtractDevice(point);
                var template = new DeviceTemplate
                {
                    Device = product
                };

                var success = SerialiseObject(template, serialiser, templateFilePath);
                return success;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Serialise the Device template object
        /// </summary>
        /// <param name="template"></param>
        /// <param name="serialiser"></param>
        /// <param name="templateFilePath"></param>
        /// <returns></returns>
        protected static bool SerialiseObject(IDeviceTemplate template, XmlSerializer serialiser, string templateFilePath)
        {
            try
            {
                // FileMode.Create overwrites an existing template; if serialisation fails part
                // way, the file is left truncated or partly written.
                using (FileStream fs = new FileStream(templateFilePath, FileMode.Create))
                {
                    serialiser.Serialize(fs, template);
                    fs.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                // Serialisation errors are logged here and turned into false, so callers only ever
                // see the boolean result.
                DaliLogger.Error("Error on SerialiseObject()", ex);
                return false;
            }
        }

    }
}
