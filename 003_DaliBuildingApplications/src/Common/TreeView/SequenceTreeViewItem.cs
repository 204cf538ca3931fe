/*
 * Tree node for a Sequence record, labelled with its code and description and keyed by site,
 * controller and code.
 */
using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
    public class SequenceTreeViewItem : AbstractTreeViewItem<Sequence>
    {
        public SequenceTreeViewItem(Sequence sequence, ITreeViewMaster master, ITreeViewItem parent)
            : base(sequence, master, parent)
        {
            _Label = string.Format("{0:00}/{1}", sequence.Code, sequence.Description);
            _Icon = null;
        }

        public static string GenerateKey(int siteId, int controllerId, string code)
        {
            // For site 1, controller 6 and code "S4" this gives "SITE:1/CTRL:6/S4".
            return string.Format("SITE:{0}/CTRL:{1}/{2}", siteId, controllerId, code);
        }

        public override string Key { get { return GenerateKey(this.Data.SiteId, this.Data.ControllerId, this.Data.Code); } }

        
        public override TreeViewItemType ItemType { get { return TreeViewItemType.Sequence; } }
    }
}
