/*
 * Represents the per-controller "Devices" folder node and holds one DeviceTreeViewItem per point.
 * The key is fixed in the constructor from the controller's site and controller ids. AddPoint
 * orders new points by address within the same line. RemovePoint detaches and destroys the first
 * child with the same PointId.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
    public class AllDeviceTreeViewItem
        : AbstractTreeViewItem<ControllerInfo>
    {
        #region Members

        protected string _Key;

        #endregion

        #region Public Constructors

        public AllDeviceTreeViewItem(ControllerInfo controllerInfo, ITreeViewMaster master, ITreeViewItem parent)
            : base(controllerInfo, master, parent)
        {
            _Label = "Devices";
            _Icon = "/images/device_ico.png";
            _Key = string.Format("SITE:{0}/CTRL:{1}/ALLDEVICES", controllerInfo.SiteId, controllerInfo.ControllerId);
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
                return TreeViewItemType.AllDevice;
            } // get
        } // ItemType

        #endregion

        #region Public methods

        public AbstractTreeViewItem AddPoint(Point newPoint)
        {
            var deviceNode = new DeviceTreeViewItem(newPoint, _TreeMaster, this);
            var index = Children.ToList().FindIndex(tvi => tvi is DeviceTreeViewItem && newPoint.Address < (tvi as DeviceTreeViewItem).Data.Address && (tvi as DeviceTreeViewItem).Data.Line == newPoint.Line);
            if (index < 0)
            {
                // this is the new greatest address - insert it at the end of all existing points
                index = Children.Count();
            }
            Children.Insert(index, deviceNode);
            
            return deviceNode;
        } // AddPoint

        public void RemovePoint(Point point)
        {
            // Lookup is by PointId, not by line and address, and nothing happens when no child
            // matches.
            var points = Children.Where(tvi => (tvi is DeviceTreeViewItem) && (tvi as DeviceTreeViewItem).Data.PointId == point.PointId);
            if (points.Any())
            {
                var node = points.ElementAt(0);
                Children.Remove(node);
                if (node is AbstractTreeViewItem)
                {
                    (node as AbstractTreeViewItem).Destroy();
                }
            }
        } // RemovePoint

        #endregion
    }
}
