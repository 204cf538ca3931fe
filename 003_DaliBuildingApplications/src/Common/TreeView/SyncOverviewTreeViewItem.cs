namespace DaliBuilding.Applications.Common.TreeView
{
    /// <summary>
    /// Fixed top entry for the sync overview; it holds no data object.
    /// </summary>
    public class SyncOverviewTreeViewItem : AbstractTreeViewItem
    {
        /// <summary>
        /// Initializes a new instance of the SyncOverviewTreeViewItem class.
        /// </summary>
        /// <param name="master">Tree View item to which this object belongs. Only one item can be top-level at a time.</param>
        /// <param name="parent">The parent item for this Tree View item. Can be null.</param>
        public SyncOverviewTreeViewItem(ITreeViewMaster master, ITreeViewItem parent)
            : base(master, parent)
        {
            _Label = "Sync Overview";
            _Icon = "/images/sync_ico.png";
            IsPermanent = true;
        }

        /// <summary>
        /// Constant key, so there is only one such item. It never begins with "SITE:", so no
        /// GenerateKey result can equal it.
        /// </summary>
        public const string SyncOverviewKey = "SYNCOVERVIEW";

        /// <summary>
        /// String representation of key for this Tree View item, to ensure uniqueness at any level.
        /// IMPORTANT: All Item keys are unique at any level and NEVER MODIFIED. 
        /// </summary>
        public override string Key { get { return SyncOverviewKey; } }

        /// <summary>
        /// Gets the type of object represented by this Tree View item.
        /// </summary>
        public override TreeViewItemType ItemType { get { return TreeViewItemType.SyncOverview; } }
    }
}
