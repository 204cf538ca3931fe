// Stand-in for the maker's application library (Lorsalix.App): text and number helpers.
namespace Lorsalix.App.Common
{
    using System.Globalization;

    public static partial class FormatHelper
    {
        /// <summary>Cuts the text to at most <paramref name="maxLength"/> characters.</summary>
        public static string LimitTextLength(string text, int maxLength)
        {
            return (text != null && text.Length > maxLength) ? text.Substring(0, maxLength) : text;
        }

        /// <summary>
        /// Reads a firmware number "major.minor" as (major &lt;&lt; 8) + minor: "2.002" gives 514.
        /// </summary>
        public static bool TryParseFirmwareNo(string firmwareNo, out int value)
        {
            value = 0;
            if (string.IsNullOrEmpty(firmwareNo))
            {
                return false;
            }

            string[] parts = firmwareNo.Trim().Split('.');
            int major, minor = 0;
            if (parts.Length > 2
                || !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out major)
                || (parts.Length == 2 && !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out minor)))
            {
                return false;
            }

            value = (major << 8) + minor;
            return true;
        }
    }

    public static partial class UtilHelper
    {
        /// <summary>Keeps the value within [min, max].</summary>
        public static int Limit(int value, int min, int max)
        {
            return value < min ? min : (value > max ? max : value);
        }
    }
}
