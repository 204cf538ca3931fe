/*
 * Permanent tree node for discovery results. Its key is a public constant, which
 * NetworkTreeViewMaster.GetById also accepts when the base lookup finds nothing.
 */
namespace DaliBuilding.Applications.Common.TreeView
{
	public class DiscoveryResultTreeViewItem : AbstractTreeViewItem
	{
		#region Constants

		public const string DiscoveryResultIdentifier = "DISCOVERYRESULT";

		#endregion

		public DiscoveryResultTreeViewItem(ITreeViewMaster master, ITreeViewItem parent)
			: base(master, parent)
		{
			_Label = "Discovery Result";
			_Icon = "/images/discovery_ico.png";
			// Marked permanent, as are the other fixed root nodes.
			IsPermanent = true;
		}

		#region Properties

		public override string Key
		{
			get { return DiscoveryResultIdentifier; }
		}

		public override TreeViewItemType ItemType
		{
			get { return TreeViewItemType.DiscoveryResult; }
		}
		#endregion
	}
}
