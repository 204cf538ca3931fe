/*
 * Represents the site-level "Custom Zones" folder node, whose data is only the site id, and keeps
 * its custom zone children ordered by name. The key is recomputed from that id on every read
 * through GenerateKey, which can also be called without an instance. AddCustomZone derives the
 * zone's controllers from its member list before building the child node. RemoveCustomZone
 * detaches and destroys the first child with the same zone ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
    public class AllCustomZoneTreeViewItem
        : AbstractTreeViewItem<int>
    {
        #region Public Constructors

        public AllCustomZoneTreeViewItem(int siteId, List<ControllerInfo> controllers, ITreeViewMaster master, ITreeViewItem parent)
            : base(siteId, controllers, master, parent)
        {
            _Label = "Custom Zones";
            _Icon = "/images/box_ico.png";
        }

        #endregion

        #region Properties

        public override string Key
        {
            get
            {
                return GenerateKey(Data);
            } // get
        } // Key

        #endregion

        #region Static Methods

        public static string GenerateKey(int siteId)
        {
            return String.Format("SITE:{0}/ALLCUSTOMZONES", siteId);
        } // GenerateKey

        #endregion

        #region Properties

        public override TreeViewItemType ItemType
        {
            get
            {
                return TreeViewItemType.AllCustomZone;
            } // get
        } // ItemType

        #endregion

        #region Public methods

        public AbstractTreeViewItem AddCustomZone(CustomZone newCustomZone)
        {
            // The controller list given to the child comes from the zone's own member list, not
            // from the controllers passed to this folder.
            var controllerInfoLists = BuildingHelper.ExtractControllerList(newCustomZone.List);
            var customZoneNode = new CustomZoneTreeViewItem(newCustomZone, controllerInfoLists as List<ControllerInfo>, _TreeMaster, this);
            // String.Compare is culture-sensitive and the test is strictly greater, so a zone with
            // the same name as an existing one is placed after it. With "Atrium" and "Roof"
            // present, "Lobby" gets index 1.
            var index = Children.ToList().FindIndex(tvi => tvi is CustomZoneTreeViewItem && String.Compare((tvi as CustomZoneTreeViewItem).Data.Name, newCustomZone.Name) > 0);
            if (index < 0)
            {
                // this is the new greatest name - insert it at the end of all existing customZones
                index = Children.Count();
            }
            Children.Insert(index, customZoneNode);
            return customZoneNode;
        } // AddCustomZone

        public void RemoveCustomZone(CustomZone deletedCustomZone)
        {
            // Matching is by ID, not by name, so a renamed zone is still found; when no child
            // matches, nothing changes.
            var nodes = Children.ToList().Where(tvi => (tvi is CustomZoneTreeViewItem) && (tvi as CustomZoneTreeViewItem).Data.ID == deletedCustomZone.ID).ToList();
            if (nodes.Count() > 0)
            {
                var node = nodes.ElementAt(0);

                Children.Remove(node);
                if (node is AbstractTreeViewItem)
                {
                    (node as AbstractTreeViewItem).Destroy();
                }
            }
        } // RemoveCustomZone

        #endregion
    }
}
