/*
 * Builds a plain-text diagnostic report for user feedback: a timestamp header followed by
 * operating system, user, machine, process and environment details. Reading SysInfoStr calls
 * GetSysInfo, which wraps the output of SysInfo. Nothing is cached, so every read gathers fresh
 * values and a new timestamp. Every line ends with CRLF whatever the platform.
 */
using System;
using System.Collections;

namespace DaliBuilding.Applications.Common.UserFeedback
{
    public static class CollectSysInfo
    {
        #region 公有方法

        /// <summary>
        /// 获取系统信息
        /// </summary>
        public static string SysInfoStr
        {
            get
            {
             // The report is computed on each access rather than stored, so it reflects the moment
             // it is read.
             return GetSysInfo();
            }
        }

        private static string GetSysInfo()
        {
            // 获取系统信息
            string strInfo = string.Empty;
            // Local time with a 24-hour clock and milliseconds, so two reports taken within the
            // same second still differ.
            strInfo = String.Format("Diagnostic information collected on {0}\r\n",
                DateTime.Now.ToString("yyyyMMdd-HH:mm:ss.fff"));

            // The SysInfo block follows its label on the same line, because SysInfo does not begin
            // with a line break.
            strInfo += "System Info:" + SysInfo() + "\r\n";
           
            return strInfo;
        }


        private static string SysInfo()
        {
            string strInfo = string.Empty;
            strInfo = "OS Version:" + Environment.OSVersion.ToString() + "\r\n";
            strInfo += "User Name:" + Environment.UserName + "\r\n";
            strInfo += "Machine Name:" + Environment.MachineName + "\r\n";
            strInfo += "User Domain Name:" + Environment.UserDomainName + "\r\n";

            // The dictionary returned here is unordered, so the order of the name=value lines can
            // change from run to run.
            var environmentVariables = Environment.GetEnvironmentVariables();
            foreach (DictionaryEntry de in environmentVariables)
            {
                strInfo += String.Format("{0}={1}", de.Key, de.Value) + "\r\n";
            }
            strInfo += String.Format("Current Directory={0}",Environment.CurrentDirectory) + "\r\n";
            strInfo += String.Format("CommandLine={0}", Environment.CommandLine) + "\r\n";
            strInfo += String.Format("MachineName={0}", Environment.MachineName) + "\r\n";
            // The value of NewLine is itself a line break, so this entry is followed by an extra
            // empty line.
            strInfo += String.Format("NewLine={0}", Environment.NewLine) + "\r\n";
            strInfo += String.Format("OSVersion={0}", Environment.OSVersion) + "\r\n";
            strInfo += String.Format("ProcessorCount={0}", Environment.ProcessorCount) + "\r\n";
            // Captured here, so it shows the multi-line call chain through SysInfo and GetSysInfo
            // up to the reader of SysInfoStr.
            strInfo += String.Format("StackTrace={0}", Environment.StackTrace) + "\r\n";
            strInfo += String.Format("SystemDirectory={0}", Environment.SystemDirectory) + "\r\n";
            // Milliseconds since system start, held in a 32-bit int, so it turns negative after
            // about 24.9 days of uptime.
            strInfo += String.Format("TickCount={0}", Environment.TickCount) + "\r\n";
            strInfo += String.Format("UserDomainName={0}", Environment.UserDomainName) + "\r\n";
            strInfo += String.Format("UserName={0}", Environment.UserName) + "\r\n";
            strInfo += String.Format("Version={0}", Environment.Version) + "\r\n";
            strInfo += String.Format("WorkingSet={0}", Environment.WorkingSet) + "\r\n";
            // Expands %PATH% inside a sample sentence; if the variable is undefined, the literal
            // %PATH% is left in place.
            strInfo += String.Format("ExpandEnvironentVariables={0}",
                Environment.ExpandEnvironmentVariables("This system has the following path: %PATH%")) + "\r\n";

            // The first element is the executable path, followed by the arguments.
            string[] args = Environment.GetCommandLineArgs();
            strInfo += String.Format("CommandLineArgs={0}", String.Join(", ", args)) + "\r\n";

            string[] logicalDrives = Environment.GetLogicalDrives();
            strInfo += String.Format("GetLogicalDrives: {0}", String.Join(", ", logicalDrives)) + "\r\n";

            OperatingSystem os = Environment.OSVersion;
            strInfo += String.Format("Platform is: {0}", os.Platform) + "\r\n";
            strInfo += String.Format("Service Pack is: {0}", os.ServicePack) + "\r\n";
            strInfo += String.Format("Version is: {0}", os.Version) + "\r\n";
            strInfo += String.Format("VersionString is: {0}", os.VersionString) + "\r\n";

            strInfo += String.Format("CLR Version is: {0}", Environment.Version) + "\r\n";

            strInfo += String.Format("Operation System Information") + "\r\n";
            strInfo += String.Format("----------------------------") + "\r\n";
            strInfo += String.Format("Name = {0}", OSInfo.Name) + "\r\n";
            strInfo += String.Format("Edition = {0}", OSInfo.Edition) + "\r\n";
            strInfo += String.Format("Service Pack = {0}", OSInfo.ServicePack) + "\r\n";
            strInfo += String.Format("Version = {0}", OSInfo.VersionString) + "\r\n";
            strInfo += String.Format("Current Application = {0} Bits", OSInfo.Bits) + "\r\n";
            strInfo += String.Format("OS = {0} Bits", OSInfo.OSBits) + "\r\n";
            strInfo += String.Format("Process = {0} Bits", OSInfo.ProcessBits) + "\r\n";

            return strInfo;
        }


        #endregion
    }
}
