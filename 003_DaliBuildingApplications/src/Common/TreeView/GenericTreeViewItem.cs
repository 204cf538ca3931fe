/*
 * Tree node that shows plain text. It has two constructors: one without an icon that marks the
 * node permanent, and one with an icon that leaves IsPermanent unset here.
 */
namespace DaliBuilding.Applications.Common.TreeView
{
	public class GenericTreeViewItem : AbstractTreeViewItem<string>
	{
		public GenericTreeViewItem(string text, ITreeViewMaster master, ITreeViewItem parent)
			: base(text, master, parent)
		{
			_Label = text;
			_Icon = string.Empty;
			IsPermanent = true;
		}

		/// <summary>
		/// Unlike the text-only constructor, this one does not set IsPermanent.
		/// </summary>
		public GenericTreeViewItem(string text, string icon, ITreeViewMaster master, ITreeViewItem parent)
			: base(text, master, parent)
		{
			_Label = text;
			_Icon = icon;
		}

		#region Properties

		public override TreeViewItemType ItemType
		{
			get { return TreeViewItemType.Generic; }
		}

		#endregion
	}
}
