/*
 * Shows one timer as a leaf in the controller tree with a code/description label and no icon. Its
 * key is recomputed from the timer's site, controller and code each time it is read.
 */
using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
    public class TimerTreeViewItem : AbstractTreeViewItem<Timer>
    {
        #region Constructors
        public TimerTreeViewItem(Timer timer, ITreeViewMaster master, ITreeViewItem parent)
            : base(timer, master, parent)
        {
            // The label puts the timer code before a slash and the description after it.
            _Label = string.Format("{0:00}/{1}", timer.Code, timer.Description);
            _Icon = null;
        }
        #endregion

        #region Methods
        public static string GenerateKey(int siteId, int controllerId, string code)
        {
            return string.Format("SITE:{0}/CTRL:{1}/{2}", siteId, controllerId, code);
        }
        #endregion

        #region Properties
        public override string Key
        {
            // The key is rebuilt on every read, so it reflects the current Data values rather than
            // those at construction.
            get { return GenerateKey(Data.SiteId, Data.ControllerId, Data.Code); }
        }

        public override TreeViewItemType ItemType
        {
            get { return TreeViewItemType.Timer; }
        }
        #endregion
    }
}
