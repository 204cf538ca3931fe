/*
 * Permanent root node for the firmware upgrade overview. It has a fixed key and reuses the
 * discovery icon.
 */
namespace DaliBuilding.Applications.Common.TreeView
{
	public class FirmwareUpgradeTreeViewItem : AbstractTreeViewItem
	{
		public FirmwareUpgradeTreeViewItem(ITreeViewMaster master, ITreeViewItem parent)
			: base(master, parent)
		{
			_Label = "Upgrade Overview";

			_Icon = "/images/discovery_ico.png";
			IsPermanent = true;
		}

		#region Properties

		public override string Key
		{
			// NetworkTreeViewMaster.GetById has no fallback for this key. It has one only for the
			// discovery constant.
			get { return "FIRMWAREUPGRADELIST"; }
		}

		public override TreeViewItemType ItemType
		{
			get { return TreeViewItemType.FirmwareUpgradeOverview; }
		}

		#endregion
	}
}
