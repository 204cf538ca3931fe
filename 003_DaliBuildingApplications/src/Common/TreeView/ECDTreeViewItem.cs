/*
 * Tree node with the fixed label "ECD" and an ECD icon, holding a ControllerInfo; this class does
 * not override Key.
 */
using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
	public class ECDTreeViewItem : AbstractTreeViewItem<ControllerInfo>
	{
		public ECDTreeViewItem(ControllerInfo controllerInfo, ITreeViewMaster master, ITreeViewItem parent)
		: base(controllerInfo, master, parent)
		{
			_Label = "ECD";
			_Icon = "/images/ecd_ico.png";
		}

		#region Properties

		public override TreeViewItemType ItemType
		{
			get { return TreeViewItemType.ECD; }
		}
		#endregion
	}
}
