// Stand-in for the maker's application library (Lorsalix.App): the actions a sequence step and a
// sensor's detection and power-on offer. As for the switch slots, the maker's tables are not known
// here; this plain stand-in offers the custom action, whose value is a DALI command chosen by the user.
namespace Lorsalix.App.DALI.Common
{
    using System.Collections.Generic;

    public partial class ActionTag
    {
        public static IList<ActionTag> SequenceList
        {
            get { return CustomList; }
        }

        public static IList<ActionTag> SensorDetectionList
        {
            get { return CustomList; }
        }

        public static IList<ActionTag> SensorPowerOnList
        {
            get { return CustomList; }
        }
    }
}
