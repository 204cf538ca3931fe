/*
 * Represents the per-controller "Command Lists" folder node and keeps its command children ordered
 * by ascending Id. The constructor fixes the label, the icon and a key built from the controller's
 * site and controller ids. AddCommand creates a CommandTreeViewItem bound to the same tree master
 * and inserts it in order. RemoveCommand detaches the first matching child and then destroys it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
    public class AllCommandTreeViewItem
        : AbstractTreeViewItem<ControllerInfo>
    {
        #region Members

        protected string _Key;

        #endregion

        #region Public Constructors

        public AllCommandTreeViewItem(ControllerInfo controllerInfo, ITreeViewMaster master, ITreeViewItem parent)
            : base(controllerInfo, master, parent)
        {
            _Label = "Command Lists";
            _Icon = "/images/command_ico.png";
            // The key is built once here, so it does not follow later changes to the controller's
            // ids; site 3 and controller 7 give "SITE:3/CTRL:7/ALLCOMMANDS".
            _Key = string.Format("SITE:{0}/CTRL:{1}/ALLCOMMANDS", controllerInfo.SiteId, controllerInfo.ControllerId);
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
                return TreeViewItemType.AllCommandList;
            } // get
        } // ItemType

        #endregion

        #region Public methods

        public AbstractTreeViewItem AddCommand(ActionList newCommand)
        {
            var commandNode = new CommandTreeViewItem(newCommand, _TreeMaster, this);
            // Finds the first command child with a strictly greater Id and skips children of other
            // types. With Ids 2, 5 and 9, a new Id 6 gets index 2 and lands between 5 and 9. A new
            // Id equal to an existing one goes after it.
            var index = Children.ToList().FindIndex(tvi => tvi is CommandTreeViewItem && (tvi as CommandTreeViewItem).Data.Id > newCommand.Id);
            if (index < 0)
            {
                // this is the new greatest Id - insert it at the end of all existing commands
                index = Children.Count();   
            }
            Children.Insert(index, commandNode);
            return commandNode;
        } // AddCommand

        public void RemoveCommand(ActionList command)
        {
            // Matches on Id only. When nothing matches the method does nothing, and only the first
            // match is removed.
            var nodes = Children.Where(tvi => (tvi is CommandTreeViewItem) && (tvi as CommandTreeViewItem).Data.Id == command.Id);
            if (nodes.Count() > 0)
            {
                var node = nodes.ElementAt(0);
                Children.Remove(node);
                if (node is AbstractTreeViewItem)
                {
                    (node as AbstractTreeViewItem).Destroy();
                }
            }
        } // RemoveCommand

        #endregion
    }
}
