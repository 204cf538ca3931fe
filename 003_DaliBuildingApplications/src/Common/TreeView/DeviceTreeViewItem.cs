/*
 * Tree node for a single device point. Its item type is ECD when the point is extended and ECG
 * otherwise. Its key follows the same site/controller/code pattern used by the command and input
 * nodes.
 */
using Dali.Common;
using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
	public class DeviceTreeViewItem : AbstractTreeViewItem<Point>
	{
		#region Constructor

		public DeviceTreeViewItem(Dali.Data.Point point, ITreeViewMaster master, ITreeViewItem parent) : base(point, master, parent)
		{
			_Label = GenerateLabel();
			_Icon = null;
		}

		#endregion
		
		#region Method

		public static string GenerateKey(int siteId, int controllerId, string code)
		{
			return string.Format("SITE:{0}/CTRL:{1}/{2}", siteId, controllerId, code);
		}

		#endregion

		#region Properties

		public override string Key
		{
			get { return GenerateKey(Data.SiteId, Data.ControllerId, Data.Code); }
		}

		public override TreeViewItemType ItemType
		{
			// The type follows Data.IsExtended each time it is read, so it always reflects the
			// point's current state.
			get { return Data.IsExtended ? TreeViewItemType.ECD : TreeViewItemType.ECG; }
		}

		public string GenerateLabel()
		{
			if(Data == null)
			{
				return "Device";
			}
			// Extended points show the description of their model, and other points show their own
			// description. When Data is null the label is the fixed word "Device".
			return string.Format("{0:00}/{1}",Data.Code, Data.IsExtended ? DeviceModelHelper.GetDescription(Data.Model):Data.Description);
		}
		#endregion
	}
}
