/*
 * Tree node for a NetworkValue, labelled with its code and description and keyed by site,
 * controller and code.
 */
using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
    public class NVTreeViewItem : AbstractTreeViewItem<NetworkValue>
    {
        public NVTreeViewItem(NetworkValue nv, ITreeViewMaster master, ITreeViewItem parent)
            : base(nv, master, parent)
        {
            _Label = string.Format("{0:00}/{1}", nv.Code, nv.Description);
            _Icon = null;
        }

        public static string GenerateKey(int siteId, int controllerId, string code)
        {
            // For site 1, controller 4 and code "N3" this gives "SITE:1/CTRL:4/N3".
            return string.Format("SITE:{0}/CTRL:{1}/{2}", siteId, controllerId, code);
        }

        public override string Key { get { return GenerateKey(this.Data.SiteId, this.Data.ControllerId, this.Data.Code); } }

        public override TreeViewItemType ItemType { get { return TreeViewItemType.NV; } }
    }
}
