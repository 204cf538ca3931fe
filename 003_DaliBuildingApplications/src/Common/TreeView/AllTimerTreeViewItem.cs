/*
 * Represents the per-controller "Timers" folder node and keeps TimerTreeViewItem children ordered
 * by Id. The constructor sets the label, the icon and a key such as "SITE:2/CTRL:5/ALLTIMERS" from
 * the controller's ids. AddTimer inserts before the first timer with a larger Id, or at the end.
 * RemoveTimer detaches and destroys the first timer child whose Id matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
    public class AllTimerTreeViewItem
        : AbstractTreeViewItem<ControllerInfo>
    {
        #region Members

        protected string _Key;

        #endregion

        #region Public Constructors

        public AllTimerTreeViewItem(ControllerInfo controllerInfo, ITreeViewMaster master, ITreeViewItem parent)
            : base(controllerInfo, master, parent)
        {
            _Label = "Timers";
            _Icon = "/images/timer_ico.png";
            _Key = string.Format("SITE:{0}/CTRL:{1}/ALLTIMERS", controllerInfo.SiteId, controllerInfo.ControllerId);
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
                return TreeViewItemType.AllTimer;
            } // get
        } // ItemType

        #endregion

        #region Public methods

        public AbstractTreeViewItem AddTimer(Timer newTimer)
        {
            var timerNode = new TimerTreeViewItem(newTimer, _TreeMaster, this);
            // In an empty folder FindIndex returns -1 and Children.Count() is 0, so the first
            // timer goes at index 0.
            var index = Children.ToList().FindIndex(tvi => tvi is TimerTreeViewItem && (tvi as TimerTreeViewItem).Data.Id > newTimer.Id);
            if (index < 0)
            {
                // this is the new greatest timerid - insert it at the end of all existing timers
                index = Children.Count();
            }
            Children.Insert(index, timerNode);
            return timerNode;
        } // AddTimer

        public void RemoveTimer(Timer timer)
        {
            // Only the first match is handled; any further children with the same Id stay in
            // place.
            var timers = Children.Where(tvi => ((tvi is TimerTreeViewItem) && (tvi as TimerTreeViewItem).Data.Id == timer.Id));
            if (timers.Count() > 0)
            {
                var node = timers.ElementAt(0);

                Children.Remove(node);
                if (node is AbstractTreeViewItem)
                {
                    (node as AbstractTreeViewItem).Destroy();
                }
            }
        } // RemoveTimer

        #endregion
    }
}
