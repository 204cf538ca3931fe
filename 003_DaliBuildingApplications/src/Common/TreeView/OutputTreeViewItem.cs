/*
 * Tree node for an Output record, labelled with its code and description and keyed by site,
 * controller and code.
 */
using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
    public class OutputTreeViewItem : AbstractTreeViewItem<Output>
    {
        public OutputTreeViewItem(Output output, ITreeViewMaster master, ITreeViewItem parent)
            : base(output, master, parent)
        {
            _Label = string.Format("{0:00}/{1}", output.Code, output.Description);
            _Icon = null;
        }

        public static string GenerateKey(int siteId, int controllerId, string code)
        {
            // For site 3, controller 2 and code "O7" this gives "SITE:3/CTRL:2/O7".
            return string.Format("SITE:{0}/CTRL:{1}/{2}", siteId, controllerId, code);
        }

        public override string Key { get { return GenerateKey(this.Data.SiteId, this.Data.ControllerId, this.Data.Code); } }

        public override TreeViewItemType ItemType { get { return TreeViewItemType.Output; } }
    }
}
