/*
 * Tree node for a Holiday record, labelled with its code and description and keyed by site,
 * controller and code.
 */
using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
    public class HolidayTreeViewItem : AbstractTreeViewItem<Holiday>
    {
        public HolidayTreeViewItem(Holiday holiday, ITreeViewMaster master, ITreeViewItem parent)
            : base(holiday, master, parent)
        {
            _Label = string.Format("{0:00}/{1}", holiday.Code, holiday.Description);
            _Icon = null;
        }

        public static string GenerateKey(int siteId, int controllerId, string code)
        {
            // For site 2, controller 5 and code "H1" this gives "SITE:2/CTRL:5/H1".
            return string.Format("SITE:{0}/CTRL:{1}/{2}", siteId, controllerId, code);
        }

        public override string Key { get { return GenerateKey(this.Data.SiteId, this.Data.ControllerId, this.Data.Code); } }
        
        public override TreeViewItemType ItemType { get { return TreeViewItemType.Holiday; } }
    }
}
