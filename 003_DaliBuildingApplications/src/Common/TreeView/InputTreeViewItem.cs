/*
 * Tree node for one input of a controller. It labels itself as code/description and builds its key
 * from the site, the controller and the input code.
 */
using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
	public class InputTreeViewItem : AbstractTreeViewItem<Dali.Data.Input>
	{
		#region Constructor

		public InputTreeViewItem(Input input, ITreeViewMaster master, ITreeViewItem parent)
			: base(input, master, parent)
		{
			_Label = string.Format("{0:00}/{1}", input.Code, input.Description);
			_Icon = null;
		}

		#endregion
		
		#region Method

		public static string GenerateKey(int siteId, int controllerId, string code)
		{
			// For site 1, controller 3 and code "I05" this gives "SITE:1/CTRL:3/I05".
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
			get { return TreeViewItemType.Input; }
		}
		#endregion
	}
}
