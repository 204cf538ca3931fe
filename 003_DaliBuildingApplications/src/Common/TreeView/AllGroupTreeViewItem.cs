/*
 * Represents the per-controller "Groups" folder node and keeps GroupTreeViewItem children in
 * ascending Id order. The constructor fixes the label, the icon and a key combining the site and
 * controller ids. AddGroup inserts a new group node tied to the same tree master. RemoveGroup
 * detaches and destroys the first group child whose Id matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
    public class AllGroupTreeViewItem
        : AbstractTreeViewItem<ControllerInfo>
    {
        #region Members

        protected string _Key;

        #endregion

        #region Public Constructors

        public AllGroupTreeViewItem(ControllerInfo controllerInfo, ITreeViewMaster master, ITreeViewItem parent)
            : base(controllerInfo, master, parent)
        {
            _Label = "Groups";
            _Icon = "/images/groups_ico.png";
            _Key = string.Format("SITE:{0}/CTRL:{1}/ALLGROUPS", controllerInfo.SiteId, controllerInfo.ControllerId);
        }

        #endregion

        #region Properties

        public override string Key
        {
            get
            {
                return _Key;
            } // get
        } // Key

        public override TreeViewItemType ItemType
        {
            get
            {
                return TreeViewItemType.AllGroup;
            } // get
        } // ItemType

        #endregion

        #region Public methods

        public AbstractTreeViewItem AddGroup(Group newGroup)
        {
            var groupNode = new GroupTreeViewItem(newGroup, _TreeMaster, this);
            // Ordering here is by Id, not by description. With Ids 1, 3 and 7, a new Id 4 gets the
            // index of the Id 7 node, and a new Id above all of them is appended at the end.
            var index = Children.ToList().FindIndex(tvi => tvi is GroupTreeViewItem && (tvi as GroupTreeViewItem).Data.Id > newGroup.Id);
            if (index < 0)
            {
                // this is the new greatest groupid - insert it at the end of all existing groups
                index = Children.Count();
            }
            Children.Insert(index, groupNode);
            return groupNode;
        } // AddGroup

        public void RemoveGroup(Group group)
        {
            // Only the first matching child is taken, and Destroy runs only after that node is out
            // of Children.
            var groups = Children.Where(tvi => ((tvi is GroupTreeViewItem) && (tvi as GroupTreeViewItem).Data.Id == group.Id));
            if (groups.Any())
            {
                var node = groups.ElementAt(0);
                Children.Remove(node);
                if (node is AbstractTreeViewItem)
                {
                    (node as AbstractTreeViewItem).Destroy();
                }
            }
        } // RemoveGroup

        #endregion
    }
}
