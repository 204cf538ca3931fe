/*
 * Represents the per-controller "Sequences" folder node and keeps SequenceTreeViewItem children in
 * ascending Id order. The key is built once from the site and controller ids when the node is
 * created. AddSequence creates the child node with the same tree master and this node as parent,
 * then inserts it in order. RemoveSequence takes out and destroys the first sequence child with a
 * matching Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
    public class AllSequenceTreeViewItem
        : AbstractTreeViewItem<ControllerInfo>
    {
        #region Members

        protected string _Key;

        #endregion

        #region Public Constructors

        public AllSequenceTreeViewItem(ControllerInfo controllerInfo, ITreeViewMaster master, ITreeViewItem parent)
            : base(controllerInfo, master, parent)
        {
            _Label = "Sequences";
            _Icon = "/images/sequence_ico.png";
            _Key = string.Format("SITE:{0}/CTRL:{1}/ALLSEQUENCES", controllerInfo.SiteId, controllerInfo.ControllerId);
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
                return TreeViewItemType.AllSequence;
            } // get
        } // ItemType

        #endregion

        #region Public methods

        public AbstractTreeViewItem AddSequence(Sequence newSequence)
        {
            var sequenceNode = new SequenceTreeViewItem(newSequence, _TreeMaster, this);
            // ToList yields a List so that FindIndex can be used; with Ids 3 and 8, a new Id 5
            // gets index 1 and sits between them. A result of -1 means the new Id is the largest
            // so far.
            var index = Children.ToList().FindIndex(tvi => tvi is SequenceTreeViewItem && (tvi as SequenceTreeViewItem).Data.Id > newSequence.Id);
            if (index < 0)
            {
                // this is the new greatest SequenceId - insert it at the end of all existing Sequences
                index = Children.Count();
            }
            Children.Insert(index, sequenceNode);
            return sequenceNode;
        } // AddSequence

        public void RemoveSequence(Sequence sequence)
        {
            // Only SequenceTreeViewItem children are considered, and a missing Id leaves Children
            // unchanged.
            var sequences = Children.Where(tvi => (tvi is SequenceTreeViewItem) && (tvi as SequenceTreeViewItem).Data.Id == sequence.Id);
            if (sequences.Count() > 0)
            {
                var node = sequences.ElementAt(0);

                Children.Remove(node);
                if (node is AbstractTreeViewItem)
                {
                    (node as AbstractTreeViewItem).Destroy();
                }
            }
        } // RemoveSequence

        #endregion
    }
}
