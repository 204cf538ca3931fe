/*
 * Tree node for one action list of a controller. It labels itself with the list's code and
 * description, and it builds its key from the site, controller and code, so the same list always
 * gets the same key.
 */
using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
	public class CommandTreeViewItem : AbstractTreeViewItem<Dali.Data.ActionList>
	{
		#region Constructor

		public CommandTreeViewItem(ActionList actionList, ITreeViewMaster master, ITreeViewItem parent)
			: base(actionList, master, parent)
		{
			// The label puts the code and the description on either side of a slash.
			_Label = string.Format("{0:00}/{1}", actionList.Code, actionList.Description);
			_Icon = null;
		}

		#endregion
		
		#region Method

		public static string GenerateKey(int siteId, int controllerId, string code)
		{
			// Device and input nodes use this same key pattern. For site 1, controller 3 and code
			// "A2" the key is "SITE:1/CTRL:3/A2".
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
			get { return TreeViewItemType.CommandList; }
		}
		#endregion
	}
}
