using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

using Lorsalix.App.Common.Loggers;

using System.Xml;

namespace RenleLio
{
    /// <summary>
    /// The devices of one controller line as the wizard file holds them: control gear in ECGList,
    /// enhanced devices (extended address) in ECDList. The included types let the serializer write
    /// and read each device as its own class.
    /// </summary>
    [XmlRoot("ECGs")]
    [XmlInclude(typeof(CyvetiaSwitchECD))]
    [XmlInclude(typeof(CyvetiaSensorECD))]
    [XmlInclude(typeof(CyvetiaPEECD))]
    [XmlInclude(typeof(CyvetiaDC0402ECD))]
    public class ECGs
    {
        [XmlArray("ECGList")]
        [XmlArrayItem("ECG")]
        public List<ECG> ECGList;

        [XmlArray("ECDList")]
        [XmlArrayItem("ECD")]
        public List<ECG> ECDList;

        public ECGs()
        {
            ECGList = new List<ECG>();
            ECDList = new List<ECG>();
        }

        /// <summary>
        /// A device with an extended address goes to ECDList, any other to ECGList.
        /// </summary>
        public void AddECGs(ECG device)
        {
            if (device.Extended)
            {
                ECDList.Add(device);
            }
            else
            {
                ECGList.Add(device);
            }
        }

        /// <summary>
        /// Writes the devices to the file, replacing it. Failures are only logged.
        /// </summary>
        public void PageHomeSave(ECGs devices, string fileName)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ECGs));
                using (FileStream file = new FileStream(fileName, FileMode.Create))
                {
                    serializer.Serialize(file, devices);
                }
            }
            catch (Exception ex)
            {
                AppLoggerService.DefaultService.Error(string.Format("Fail to export controller as xml: {0}.", fileName), ex);
            }
        }

        /// <summary>
        /// Returns the devices read from the file and leaves this one unchanged. A file that is not
        /// a wizard file, or any other failure, is logged and returns null.
        /// </summary>
        public ECGs PageHomeLoad(string fileName)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ECGs));
                using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;
                    return (ECGs)serializer.Deserialize(XmlReader.Create(file, settings));
                }
            }
            catch (Exception ex)
            {
                AppLoggerService.DefaultService.Error(string.Format("Fail to load devices from xml: {0}.", fileName), ex);
            }
            return null;
        }
    }
}
