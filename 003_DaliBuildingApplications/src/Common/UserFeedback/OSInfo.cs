using System;
using Microsoft.Win32;

namespace DaliBuilding.Applications.Common.UserFeedback
{
    /// <summary>
    /// The operating system the program runs on, for the diagnostics report (CollectSysInfo).
    /// </summary>
    public static class OSInfo
    {
        /// <summary>
        /// "Windows" with the release its NT version number stands for (6.1 is Windows 7); the
        /// platform name elsewhere.
        /// </summary>
        public static string Name
        {
            get
            {
                var os = Environment.OSVersion;
                if (os.Platform != PlatformID.Win32NT)
                {
                    return os.Platform.ToString();
                }
                switch (os.Version.Major * 10 + os.Version.Minor)
                {
                    case 50: return "Windows 2000";
                    case 51: return "Windows XP";
                    case 52: return "Windows Server 2003";
                    case 60: return "Windows Vista";
                    case 61: return "Windows 7";
                    case 62: return "Windows 8";
                    case 63: return "Windows 8.1";
                    case 100: return "Windows 10";
                    default: return "Windows NT " + os.Version.ToString(2);
                }
            }
        }

        /// <summary>
        /// The edition Windows records (EditionID, e.g. "Professional"); empty where there is none.
        /// </summary>
        public static string Edition
        {
            get
            {
                try
                {
                    return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "EditionID", string.Empty) as string ?? string.Empty;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public static string ServicePack
        {
            get { return Environment.OSVersion.ServicePack; }
        }

        public static string VersionString
        {
            get { return Environment.OSVersion.Version.ToString(); }
        }

        /// <summary>
        /// The width of the application's pointers.
        /// </summary>
        public static int Bits
        {
            get { return IntPtr.Size * 8; }
        }

        public static int OSBits
        {
            get { return Environment.Is64BitOperatingSystem ? 64 : 32; }
        }

        public static int ProcessBits
        {
            get { return Environment.Is64BitProcess ? 64 : 32; }
        }
    }
}
