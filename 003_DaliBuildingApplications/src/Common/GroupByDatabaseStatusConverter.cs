/*
 * Maps a ControllerInfo to a text label saying whether it is already in the database, for use as a
 * WPF binding converter. Items can then be grouped or displayed by that status.
 */
using System;
using System.Windows.Data;
using System.Globalization;

using Dali.Data;

namespace DaliBuilding.Applications.Common
{
    public class GroupByDatabaseStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ControllerInfo)
            {
                ControllerInfo c = (ControllerInfo) value;

                if (!c.IsInDatabase)
                {
                    return "Not in Database";
                }
                else
                {
                    return "Already in Database";
                }
            }

            // Any value that is not a ControllerInfo, including null, gets this single fallback
            // label.
            return "[Unknown Status]";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }
    }
}
