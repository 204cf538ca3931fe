/*
 * Tree node with the fixed label "ECG" and an ECG icon, holding a ControllerInfo; this class does
 * not override Key.
 */
using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
	public class ECGTreeViewItem : AbstractTreeViewItem<ControllerInfo>
	{
		public ECGTreeViewItem(ControllerInfo controllerInfo, ITreeViewMaster master, ITreeViewItem parent)
			: base(controllerInfo, master, parent)
		{
			_Label = "ECG";
			_Icon = "/images/ecg_ico.png";
		}

		#region Properties

		public override TreeViewItemType ItemType
		{
			get { return TreeViewItemType.ECG; }
		}
		#endregion
	}
}
