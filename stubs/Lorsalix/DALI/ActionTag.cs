// Stand-in for the maker's application library (Lorsalix.App): the actions a DALI switch slot
// offers. The maker's table of actions per switch function is not known here; this plain
// stand-in offers every slot the custom action, whose value is a DALI command chosen by the user.
namespace Lorsalix.App.DALI.Common
{
    using System.Collections.Generic;

    public partial class ActionTag
    {
        /// <summary>The id that stands for a custom action.</summary>
        public const int CustomId = 150;

        /// <summary>The options of a slot that takes no action.</summary>
        public static readonly IList<ActionTag> EmptyList = new List<ActionTag>().AsReadOnly();

        private static readonly IList<ActionTag> CustomList = new List<ActionTag> { new ActionTag(CustomId, true) }.AsReadOnly();

        public ActionTag(int id, bool isCustom)
        {
            Id = id;
            IsCustom = isCustom;
        }

        public int Id { get; private set; }

        public bool IsCustom { get; private set; }

        /// <summary>
        /// The options of action slot <paramref name="actionNo"/> (from 1) of a switch profile
        /// with the function type given, its default value, its description and whether it can be
        /// configured.
        /// </summary>
        public static void GetActionOptions(int functionType, int actionNo, out IList<ActionTag> actionOptions, out int defaultValue, out string description, out bool isConfigurable)
        {
            actionOptions = CustomList;
            defaultValue = 0xFF;
            description = string.Format("Action {0}", actionNo);
            isConfigurable = true;
        }
    }
}
