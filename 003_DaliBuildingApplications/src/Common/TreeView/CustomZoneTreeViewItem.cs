/*
 * Tree node for a custom zone. Its label is the zone's name, and its key comes from the zone's ID
 * alone, with no site or controller part.
 */
using System.Collections.Generic;
using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
	public class CustomZoneTreeViewItem : AbstractTreeViewItem<Dali.Data.CustomZone>
	{
		#region Constructor

		public CustomZoneTreeViewItem(CustomZone customZone, List<ControllerInfo> controllers, ITreeViewMaster master, ITreeViewItem parent)
			: base(customZone, controllers, master, parent)
		{
			_Label = customZone.Name;
			_Icon = null; 
		}

		#endregion
		
		#region Method

		public static string GenerateKey(int customZoneId)
		{
			// For zone ID 4 the key is "CUSTOMZONE:4".
			return string.Format("CUSTOMZONE:{0}", customZoneId);
		}

		#endregion

		#region Properties

		public override string Key
		{
			get { return GenerateKey(Data.ID); }
		}

		public override TreeViewItemType ItemType
		{
			get { return TreeViewItemType.CustomZone; }
		}
		#endregion
	}
}
