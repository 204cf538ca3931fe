/*
 * Builds and maintains the building view of the tree, where each level node holds the group nodes
 * of the controllers on that level, labelled by group description. Level and group nodes are found
 * through the _LevelNodes and _GroupNodes lookups, keyed by the GenerateKey strings. A group's
 * site, controller and code must therefore match the values used when its node was registered.
 * AddGroup creates, labels, inserts and registers every group node added here. The add, remove and
 * rename entry points accept any object but act only on a Dali.Data.Group.
 */
using System;
using System.Linq;

namespace DaliBuilding.Applications.Common.TreeView
{
    public class BuildingTreeViewMaster
        : AbstractTreeViewMaster
    {

        #region Implemented Methods

        protected override void GenerateLevelChildren(LevelTreeViewItem parent, System.Collections.Generic.IList<Dali.Data.ControllerInfo> controllersToAdd)
        {
            foreach (var ctrlr in controllersToAdd)
            {
                // Each controller's groups are sorted by description before they are added one by
                // one through AddGroup.
                var sortedGroups = (from grp in ctrlr.Groups orderby grp.Description select grp).ToList();

                foreach (var grp in sortedGroups)
                {
                    AddGroup(grp, parent);
                }
            }
        } // GenerateLevelChildren

        public override void UpdateName(Object item)
        {
            if (item is Dali.Data.Group)
            {
                var group = item as Dali.Data.Group;
                var groupKey = GroupTreeViewItem.GenerateKey(group.SiteId, group.ControllerId, group.Code);
                // A group without a registered node is ignored, so a rename that arrives before
                // the node exists has no effect.
                if (_GroupNodes.ContainsKey(groupKey))
                {
                    var groupNode = _GroupNodes[groupKey];
                    groupNode.Label = group.Description;
                }
            }
        } // UpdateName

        public override void AddControllerItem(Object item)
        {
            if (item is Dali.Data.Group)
            {
                var group = item as Dali.Data.Group;
                var controller = Dali.Data.ControllerInfo.FindById(group.ControllerId);
                if (controller != null)
                {
                    // A controller without a building level, or whose level node is not
                    // registered, gets no group node, and the call returns silently.
                    if (controller.BuildingLevel.HasValue)
                    {
                        var levelKey = LevelTreeViewItem.GenerateKey(group.SiteId, controller.BuildingLevel.Value);
                        if (_LevelNodes.ContainsKey(levelKey))
                        {
                            var level = _LevelNodes[levelKey];
                            AddGroup(group, level);
                        }
                    }
                }
            }
        } // AddControllerItem

        public override void RemoveControllerItem(Object item)
        {
            if (item is Dali.Data.Group)
            {
                var group = item as Dali.Data.Group;
                var controller = Dali.Data.ControllerInfo.FindById(group.ControllerId);
                if (controller != null)
                {
                    if (controller.BuildingLevel.HasValue)
                    {
                        var levelKey = LevelTreeViewItem.GenerateKey(group.SiteId, controller.BuildingLevel.Value);
                        var groupKey = GroupTreeViewItem.GenerateKey(group.SiteId, group.ControllerId, group.Code);
                        // Both nodes must be registered. The group node is then detached from its
                        // level and destroyed, in that order.
                        if (_LevelNodes.ContainsKey(levelKey) && _GroupNodes.ContainsKey(groupKey))
                        {
                            var level = _LevelNodes[levelKey];
                            var groupNode = _GroupNodes[groupKey];
                            level.Children.Remove(groupNode);
                            groupNode.Destroy();
                        }
                    }
                }
            }
        } // RemoveControllerItem

        #endregion

        #region Private Methods

        protected void AddGroup(Dali.Data.Group newGroup, AbstractTreeViewItem parent)
        {
            var groupNode = new GroupTreeViewItem(newGroup, this, parent);
            groupNode.Label = newGroup.Description;
            // The label is set before AddChild. The node is then registered under its Key so that
            // UpdateName and RemoveControllerItem can find it.
            AddChild(parent, groupNode, sortByKey:true);
            _GroupNodes.Add(groupNode.Key, groupNode);
        } // AddGroup

        protected override int FindIndexToInsert(AbstractTreeViewItem parent, AbstractTreeViewItem newChild)
        {
            var newGroupNode = newChild as GroupTreeViewItem;
            if (newGroupNode != null)
            {
                // Non-group children become null rather than being filtered out, so positions in
                // tempList line up with parent.Children.
                var tempList = (from tvi in parent.Children
                               let gtvi = tvi as GroupTreeViewItem
                               select gtvi).ToList();
                // CompareOrdinal compares character codes, so with "Hall" and "Office" present,
                // "Lobby" gets index 1, and "Zone" sorts before "atrium". A description equal to
                // an existing one goes after it.
                var index = tempList.FindIndex(0, gtvi => gtvi != null && String.CompareOrdinal(gtvi.Data.Description, newGroupNode.Data.Description) > 0);
                if (index >= 0)
                {
                    return index;
                }
                else
                {
                    // When no group has a greater description, the node is appended after every
                    // child.
                    return parent.Children.Count;
                }
            }
            else
            {
                // Any other node type falls back to the base class placement.
                return base.FindIndexToInsert(parent, newChild);
            }
        } // FindIndexToInsert

        #endregion

    }
}
