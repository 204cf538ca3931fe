/*
 * Turns a Point into the display name of its line, using the controller's own line names when its
 * controller id is known.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Dali.Data;

namespace DaliBuilding.Applications.Common
{
    /// <summary>
    /// Converting point to line. Only used by group dialog
    /// </summary>
    public class GroupByLineConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Point)
            {
                Point p = (Point)value;
                ControllerInfo info = ControllerInfo.FindById(p.ControllerId);

                if (info != null)
                {
                    // Only LineA is tested, so any other LineType value maps to line B. When the
                    // controller is not found, the fixed labels below are used instead.
                    return ((Lorsalix.App.Common.DaliLine)p.LineType == Lorsalix.App.Common.DaliLine.LineA) ? info.LineA : info.LineB;
                }
                else
                {
                    return ((Lorsalix.App.Common.DaliLine)p.LineType == Lorsalix.App.Common.DaliLine.LineA) ? "Line A" : "Line B";
                }
            }

            // Any value that is not a Point, null included, shows this placeholder.
            return "[Unknown Line]";
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Converting back is not supported and always yields false.
            return false;
        }
    }
}
