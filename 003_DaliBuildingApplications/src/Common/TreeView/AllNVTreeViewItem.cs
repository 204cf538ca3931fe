/*
 * Represents the per-controller "Network Variables" folder node and keeps NVTreeViewItem children
 * ordered by NetworkValueNo. The key is fixed in the constructor and combines the site and
 * controller ids with an ALLNVS suffix. AddNV inserts before the first child with a higher number,
 * or appends at the end. RemoveNV removes and destroys the first child whose NetworkValueNo
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
    public class AllNVTreeViewItem
        : AbstractTreeViewItem<ControllerInfo>
    {
        #region Members

        protected string _Key;

        #endregion

        #region Public Constructors

        public AllNVTreeViewItem(ControllerInfo controllerInfo, ITreeViewMaster master, ITreeViewItem parent)
            : base(controllerInfo, master, parent)
        {
            _Label = "Network Variables";
            _Icon = "/images/nv_ico.png";
            _Key = string.Format("SITE:{0}/CTRL:{1}/ALLNVS", controllerInfo.SiteId, controllerInfo.ControllerId);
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
                return TreeViewItemType.AllNV;
            } // get
        } // ItemType

        #endregion

        #region Public methods

        public AbstractTreeViewItem AddNV(NetworkValue newNV)
        {
            var nvNode = new NVTreeViewItem(newNV, _TreeMaster, this);
            // With numbers 0, 10 and 20, a new 15 gets index 2. A duplicate number goes after its
            // twin, since only strictly greater values stop the search.
            var index = Children.ToList().FindIndex(tvi => tvi is NVTreeViewItem && (tvi as NVTreeViewItem).Data.NetworkValueNo > newNV.NetworkValueNo);
            if (index < 0)
            {
                // this is the new greatest NetworkValueNo - insert it at the end of all existing network values
                index = Children.Count();
            }
            Children.Insert(index, nvNode);
            return nvNode;
        } // AddNV

        public void RemoveNV(NetworkValue nv)
        {
            // Network values are identified here by NetworkValueNo, not by object identity.
            var nvs = Children.Where(tvi => (tvi is NVTreeViewItem) && (tvi as NVTreeViewItem).Data.NetworkValueNo == nv.NetworkValueNo);
            if (nvs.Count() > 0)
            {
                var node = nvs.ElementAt(0);

                // Removal comes before Destroy, and Destroy is skipped when the node is not an
                // AbstractTreeViewItem.
                Children.Remove(node);
                if (node is AbstractTreeViewItem)
                {
                    (node as AbstractTreeViewItem).Destroy();
                }
            }
        } // RemoveNV

        #endregion
    }
}
