/*
 * Tree node for a generic IData item, shown with a fixed "Unknown" label and no icon, and keeping
 * the inherited key.
 */
using Dali.Data;
using Dali.Common;

namespace DaliBuilding.Applications.Common.TreeView
{
    public class IOTreeViewItem : AbstractTreeViewItem<IData>
    {
        public IOTreeViewItem(IData io, ITreeViewMaster master, ITreeViewItem parent)
            : base(io, master, parent)
        {
            _Label = "Unknown";
            _Icon = null;
        }

        public override TreeViewItemType ItemType { get {return TreeViewItemType.IO;} }
    }
}
