/*
 * Represents the per-controller "Holidays" folder node and keeps HolidayTreeViewItem children
 * sorted by ascending Id. The key is built once in the constructor from the site and controller
 * ids, for example "SITE:1/CTRL:2/ALLHOLIDAYS". AddHoliday places the new node before the first
 * holiday with a higher Id, or else at the end. RemoveHoliday takes out and destroys the first
 * child with a matching Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
    public class AllHolidayTreeViewItem
        : AbstractTreeViewItem<ControllerInfo>
    {
        #region Members

        protected string _Key;

        #endregion

        #region Public Constructors

        public AllHolidayTreeViewItem(ControllerInfo controllerInfo, ITreeViewMaster master, ITreeViewItem parent)
            : base(controllerInfo, master, parent)
        {
            _Label = "Holidays";
            _Icon = "/images/holiday_ico.png";
            _Key = string.Format("SITE:{0}/CTRL:{1}/ALLHOLIDAYS", controllerInfo.SiteId, controllerInfo.ControllerId);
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
                return TreeViewItemType.AllHoliday;
            } // get
        } // ItemType

        #endregion

        #region Public methods

        public AbstractTreeViewItem AddHoliday(Holiday newHoliday)
        {
            var holidayNode = new HolidayTreeViewItem(newHoliday, _TreeMaster, this);
            // Ties go after existing nodes because the test is strictly greater; non-holiday
            // children never match and are passed over.
            var index = Children.ToList().FindIndex(tvi => tvi is HolidayTreeViewItem && (tvi as HolidayTreeViewItem).Data.Id > newHoliday.Id);
            if (index < 0)
            {
                // this is the new greatest holidayid - insert it at the end of all existing holidays
                index = Children.Count();
            }
            Children.Insert(index, holidayNode);
            return holidayNode;
        } // AddHoliday

        public void RemoveHoliday(Holiday holiday)
        {
            // If no holiday matches, the tree is left untouched.
            var holidays = Children.Where(tvi => ((tvi is HolidayTreeViewItem) && (tvi as HolidayTreeViewItem).Data.Id == holiday.Id));
            if (holidays.Count() > 0)
            {
                // The lazy query is enumerated again here, so the node is picked out before
                // Children is changed by Remove.
                var node = holidays.ElementAt(0);

                Children.Remove(node);
                if (node is AbstractTreeViewItem)
                {
                    (node as AbstractTreeViewItem).Destroy();
                }
            }
        } // RemoveHoliday

        #endregion
    }
}
