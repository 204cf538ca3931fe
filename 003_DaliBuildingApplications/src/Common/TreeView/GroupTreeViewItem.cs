/*
 * Tree node for a Group record, labelled with its code and description and keyed by site,
 * controller and code.
 */
using System.Linq;

using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
    public class GroupTreeViewItem : AbstractTreeViewItem<Group>
    {
        public GroupTreeViewItem(Group group, ITreeViewMaster master, ITreeViewItem parent)
            : base(group, master, parent)
        {
            // The label is the code and then the description, separated by a slash; no icon is
            // set.
            _Label = string.Format("{0:00}/{1}", group.Code, group.Description);
            _Icon = null;
        }


        public static string GenerateKey(int siteId, int controllerId, string code)
        {
            // For site 1, controller 3 and code "G2" this gives "SITE:1/CTRL:3/G2".
            return string.Format("SITE:{0}/CTRL:{1}/{2}", siteId, controllerId, code);
        }

        public override string Key { get { return GenerateKey(this.Data.SiteId, this.Data.ControllerId, this.Data.Code); } }

        public override TreeViewItemType ItemType { get { return TreeViewItemType.Group; } }

        public override bool Contains(int controllerId)
        {
            // The base result is used first; only if it is false and data is present does the
            // group's own controller id decide the match.
            bool result = base.Contains(controllerId);

            if (!result && _Data != null)
            {
                result = _Data.ControllerId == controllerId;
            }

            return result;
        }
    }
}
