/*
 * Wraps one CyvetiaSensorECD so it can be saved to and loaded from an XML file as an
 * ECGSensorTemplate element. Saving writes this object. Loading reads a file into a new template
 * and returns it, leaving this instance unchanged. Both log failures instead of throwing.
 */
using System;
using System.Xml.Serialization;
using System.IO;

using Lorsalix.App.Common.Loggers;

using System.Xml;

namespace RenleLio
{
    /// <summary>
    /// Lets the serializer handle CyvetiaSensorECD when it writes or reads the template.
    /// </summary>
    [XmlInclude(typeof(CyvetiaSensorECD))]
    public class ECGSensorTemplate
    {
        private CyvetiaSensorECD tempECG;
        /// <summary>
        /// Holds the stream opened by PageHomeLoad. A successful load closes it, and PageHomeSave
        /// closes any stream still left open before writing.
        /// </summary>
        private System.IO.FileStream m_File;

        public ECGSensorTemplate()
        {
            tempECG = null;
        }

        [XmlElement("ECGSensorTemplate")]
        public CyvetiaSensorECD ECDItem
        {
            get { return (tempECG); }
            set { tempECG = value; }
        }

        public void PageHomeSave(string flieName)
        {
            if (null != m_File)
            {
                try
                {
                    m_File.Close();
                    m_File = null;
                }
                catch (Exception)
                {
                }
            }
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ECGSensorTemplate));
                // FileMode.Create overwrites any existing file from the start.
                System.IO.FileStream file = new System.IO.FileStream(flieName, System.IO.FileMode.Create);
                serializer.Serialize(file, this);
                file.Close();
            }
            catch (Exception ex)
            {
                AppLoggerService.DefaultService.Error(string.Format("Fail to import controller as xml: {0}.", flieName), ex);
                Console.WriteLine(ex.Message);
            }
        }

        public ECGSensorTemplate PageHomeLoad(string fileName)
        {
            ECGSensorTemplate profile = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ECGSensorTemplate));
                m_File = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                XmlReaderSettings settings = new XmlReaderSettings();
                // Prohibiting DTDs and clearing the resolver stops the reader from processing DTD
                // content or fetching external resources while it parses the file.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                profile = (ECGSensorTemplate)serializer.Deserialize(XmlReader.Create(m_File, settings));
                m_File.Close();
                return profile;
            }
            catch (Exception ex)
            {
                AppLoggerService.DefaultService.Error(string.Format("Fail to load template: {0}.", fileName), ex);
                // Any failure, including a missing file or invalid XML, returns null, which the
                // caller must check.
                profile = null;
            }
            return profile;
        }
    }
}
