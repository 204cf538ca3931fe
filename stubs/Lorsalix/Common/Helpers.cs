// Stand-in for the maker's application library (Lorsalix.App): small helpers for tasks, the
// program's version, files, firmware numbers and numbers.
namespace Lorsalix.App.Common
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Threading.Tasks;

    public static class TaskHelper
    {
        /// <summary>
        /// After the task: onError with what it threw (if it failed), then onFinally; either may be null.
        /// </summary>
        public static void Finally(Task task, Action<Exception> onError, Action onFinally)
        {
            task.ContinueWith(t =>
            {
                try
                {
                    if (t.IsFaulted && onError != null)
                    {
                        onError(t.Exception.InnerException);
                    }
                }
                finally
                {
                    if (onFinally != null)
                    {
                        onFinally();
                    }
                }
            });
        }
    }

    public static class VersionHelper
    {
        /// <summary>The version of the running program's assembly.</summary>
        public static Version GetApplicationVersion()
        {
            return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
        }
    }

    public static class FileHelper
    {
        /// <summary>Opens the image file with the program the system gives its type.</summary>
        public static bool ViewImageFile(string fileName, out string errorMessage)
        {
            errorMessage = string.Empty;
            if (string.IsNullOrEmpty(fileName))
            {
                errorMessage = "No image file is set.";
                return false;
            }
            if (!File.Exists(fileName))
            {
                errorMessage = string.Format("The image file '{0}' does not exist.", fileName);
                return false;
            }
            try
            {
                Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = string.Format("The image file '{0}' could not be opened: {1}", fileName, ex.Message);
                return false;
            }
        }
    }

    public static partial class FormatHelper
    {
        /// <summary>A firmware number (major &lt;&lt; 8) + minor as "major.minor": 514 gives "2.2".</summary>
        public static string GetDeviceFirmwareText(int firmwareNo)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", firmwareNo >> 8, firmwareNo & 0xFF);
        }
    }

    public static partial class UtilHelper
    {
        /// <summary>The value's magnitude, positive or negative as asked.</summary>
        public static double Sign(double value, bool positive)
        {
            return positive ? Math.Abs(value) : -Math.Abs(value);
        }
    }
}
