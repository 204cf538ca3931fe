/*
 * Converts dotted IPv4 strings between zero-padded and plain forms by parsing four numeric parts
 * and reformatting them with a format string.
 */
namespace Dali.Common
{
    using System;

    public class IPAddressHelper
    {
        public static string GetFormattedIPAddress(string ipAddress)
        {
            return FormatIPAddress(ipAddress, "{0:000}.{1:000}.{2:000}.{3:000}");
        }

        public static string GetNonFormattedIPAddress(string formattedIpAddress)
        {
            return FormatIPAddress(formattedIpAddress, "{0}.{1}.{2}.{3}");
        }

        private static string FormatIPAddress(string ipAddress, string format)
        {
            string[] strArray;
            int[] numArray;
            int num;
            try
            {
                if (string.IsNullOrEmpty(ipAddress))
                {
                    return ipAddress;
                }
                strArray = ipAddress.Split(new string[] { "." }, StringSplitOptions.None);
                numArray = new int[4];
                for (num = 0; num < 4; num++)
                {
                    numArray[num] = (num < strArray.Length) ? int.Parse(strArray[num]) : 0;
                }
                return string.Format(format, new object[] { numArray[0], numArray[1], numArray[2], numArray[3] });
            }
            catch (Exception)
            {
                // Any part that int.Parse rejects, such as "a" or the empty segment in "1..2",
                // yields an empty string.
                return string.Empty;
            }
        }
    }
}
