/*
 * Static helpers for the DALI application. They read and write the executable's config file
 * through ConfigurationManager, and writes to the running program's own config refresh the cached
 * section so later reads see the new value. They also build a database context from the stored
 * connection string, map a group code to a bank and index, and restart a Windows service. The rest
 * wrap a DaliSocket in a Comms object and provide small text and resource utilities.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Lorsalix.App.Common;
using DrameDex;
using RenleLio;
using Dali.Data;
using System.Reflection;

namespace Dali.Common
{
    public class DaliHelper
    {
        /// <summary>
        /// The connectionStrings entry must exist in the config file, because each method below
        /// reads or assigns its ConnectionString directly.
        /// </summary>
        private const string CONFIG_CONNECTION_STRING = "DALIBuildingsConnectionString";
        private const string CONFIG_ACCESS_DB_FOLDER = "Folder";
        /// <summary>
        /// Each appSettings key name has a Default constant of the same name.
        /// </summary>
        public const string ConfigUseUDPUnicast = "UseUDPUnicast";
        public const string ConfigBroadcastAddress = "BroadcastAddress";
        public const string ConfigListenAddress = "ListenAddress";
        public const string ConfigUseFasterECDSync = "UseFasterECDSync";
        public const string ConfigDataCollectionPort = "DataCollectionPort";
        public const string ConfigLuxLevelReadingEnabled = "LuxLevelReadingEnabled";
        public const string ConfigLuxLevelPollingPeriod = "LuxLevelPollingPeriod";
        public const string ConfigLuxLevelPollingDelay = "LuxLevelPollingDelay";
        public const string ConfigWebServiceIpAddress = "WebServiceIpAddress";
        public const string ConfigWebServicePort = "WebServicePort";
        public const string ConfigWebServiceNamespace = "WebServiceNamespace";
        public const bool DefaultConfigUseUDPUnicast = false;
        public const string DefaultConfigBroadcastAddress = "255.255.255.255";
        public const string DefaultConfigListenAddress = "0.0.0.0";
        public const bool DefaultConfigUseFasterECDSync = true;
        public const int DefaultConfigDataCollectionPort = 1236;
        public const bool DefaultConfigLuxLevelReadingEnabled = false;
        /// <summary>
        /// The lux level polling period is in seconds, the delay between two sensors in
        /// milliseconds.
        /// </summary>
        public const int DefaultConfigLuxLevelPollingPeriod = 60;
        public const int DefaultConfigLuxLevelPollingDelay = 5000;
        public const string DefaultConfigWebServiceIpAddress = "127.0.0.1";
        public const int DefaultConfigWebServicePort = 1239;
        public const string DefaultConfigWebServiceNamespace = "http://DALIcontrol/lighting";
        private const string DaliConn = "DALI";

        public static string GetConnectionString()
        {
            return ConfigurationManager.ConnectionStrings[CONFIG_CONNECTION_STRING].ConnectionString;
        }

        public static void UpdateConnectionString(string newConnectionString)
        {
            // Saves only modified sections, then refreshes the cached section so
            // GetConnectionString in this process returns the new value.
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.ConnectionStrings.ConnectionStrings[CONFIG_CONNECTION_STRING].ConnectionString = newConnectionString;
            config.Save(ConfigurationSaveMode.Modified, false);
            ConfigurationManager.RefreshSection("connectionStrings");
        }

        public static void UpdateConnectionString(string applicationName, string newConnectionString)
        {
            // The other program's path is resolved against the working directory, not the
            // executable's folder, and this process's cached section is not refreshed.
            var applicationPath = Path.Combine(Environment.CurrentDirectory, applicationName);
            var config = ConfigurationManager.OpenExeConfiguration(applicationPath);
            config.ConnectionStrings.ConnectionStrings[CONFIG_CONNECTION_STRING].ConnectionString = newConnectionString;
            config.Save(ConfigurationSaveMode.Modified, false);
        }

        public static string GetAccessDbFolder()
        {
            return ConfigurationManager.AppSettings[CONFIG_ACCESS_DB_FOLDER];
        }

        public static void UpdateAccessDbFolder(string path)
        {
            UpdateConfig(CONFIG_ACCESS_DB_FOLDER, path);
        }

        private static void UpdateConfig(string configName, string newValue)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The key must already exist; a missing key makes the indexer return null and this
            // assignment throw.
            config.AppSettings.Settings[configName].Value = newValue;
            config.Save(ConfigurationSaveMode.Modified, false);
            ConfigurationManager.RefreshSection("appSettings");
        }


        public static DALIBuildings GetDB()
        {
            var connString = GetConnectionString();
            // Each call builds a new context from the current connection string.
            var db = new DALIBuildings(connString);

            return db;
        }

        public static void GroupIndex(string sCode, out int nGroupIndex, out int nBank)
        {
            nBank = 0;
            nGroupIndex = 0;

            // The text after the first two characters must parse as an integer, or int.Parse
            // throws.
            int nGroupAddr = int.Parse(sCode.Substring(2));

            // GB codes are shifted past the first Group.MAX_GROUP_NO addresses.
            if (sCode.Substring(0, 2) == "GB")
                nGroupAddr += Group.MAX_GROUP_NO;

            // Splits the 1-based address into 16-slot banks: address 20 gives bank 19/16+1 = 2 and
            // index 20-16-1 = 3; address 16 gives bank 1, index 15; banks are 1-based and indexes
            // run 0 to 15.
            nBank = (nGroupAddr - 1) / 16;
            nGroupIndex = nGroupAddr - ((nBank) * 16);
            nGroupIndex = nGroupIndex - 1;
            nBank = nBank + 1;
        }

        /// <summary>
        /// performs a 'hard' reset on the specified service
        /// - stops the service
        /// - starts the service
        /// </summary>
        public static void RestartService(string serviceName)
        {
            try
            {
                var services = ServiceController.GetServices();
                // SingleOrDefault throws if several services match; every exception here is caught
                // and logged, not rethrown.
                var service = services.Where(s => s.ServiceName == serviceName).SingleOrDefault();
                if (service != null)
                {
                    if (service.Status != ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                        // If the service is not Stopped within five seconds, WaitForStatus throws,
                        // so Start is skipped.
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(5));
                    }

                    service.Start();
                }
            }
            catch (Exception e) 
            {
                DaliLogger.Error(string.Format("Error when restarting service '{0}'.", serviceName), e);
            }
        }

        public static Comms GetComms(ControllerInfo controller, DaliLine line, bool shouldOpen = false)
        {
            var comms = new Comms();

            // A null controller or empty IP address gives a Comms with no socket rather than null.
            if (controller != null && controller.IPAddress != string.Empty)
            {
                var daliSocket = new DaliSocket();
                daliSocket.Loop = (byte)line;
                daliSocket.IPAddress = controller.IPAddress;
                comms.m_DaliSkt = daliSocket;

                if (shouldOpen)
                    daliSocket.Open();
            }

            return comms;
        }

        public static Comms GetComms(DaliSocket socket, DaliLine line, bool shouldOpen = false)
        {
            Comms comms = null;

            if (socket != null)
            {
                comms = new Comms();
                socket.Loop = (byte)line;
                comms.m_DaliSkt = socket;

                // The caller's socket is reused and opened only when closed, and its Loop is
                // overwritten for every other holder of it; a null socket yields null.
                if (shouldOpen && !socket.IsOpen())
                    socket.Open();
            }

            return comms;
        }

        public static string Pluralise(int value, string text, string pluralText = "")
        {
            // Only values above 1 take the plural: (2, "lamp") gives "lamps", (1, "lamp") or (0,
            // "lamp") gives "lamp", and a non-empty pluralText replaces the appended s.
            if (value > 1)
            {
                if (pluralText != string.Empty)
                    return pluralText;

                return string.Format("{0}s", text);
            }

            return text;
        }

        public static string GetBasePath()
        {
            // The executable's directory, unaffected by working-directory changes.
            return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        }

        public static string GetResourceTextFile(Type type, string filename)
        {
            string result = string.Empty; 
            // The type only selects the assembly; the prefix is fixed, so "x.txt" becomes
            // "Dali.Resources.x.txt".
            var path = string.Format("{0}.Resources.{1}", "Dali", filename);

            // An unknown name gives a null stream, and the StreamReader constructor then throws
            // ArgumentNullException.
            using (var stream = type.Assembly.GetManifestResourceStream(path))
            using (var sr = new StreamReader(stream))
            {
                result = sr.ReadToEnd();
            }
            return result;
        }
    }
}
