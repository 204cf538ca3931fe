/*
 * Represents the per-controller "Inputs/Outputs" folder node, which holds two kinds of children
 * side by side: InputTreeViewItem nodes keyed by InputNo and OutputTreeViewItem nodes keyed by
 * OutputNo. Each add method sorts only among children of its own kind. Each remove method matches
 * only its own kind by number, so an input and an output with the same number do not interfere.
 * The key is fixed at construction from the site and controller ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
    public class AllIOTreeViewItem
        : AbstractTreeViewItem<ControllerInfo>
    {
        #region Members

        protected string _Key;

        #endregion

        #region Public Constructors

        public AllIOTreeViewItem(ControllerInfo controllerInfo, ITreeViewMaster master, ITreeViewItem parent)
            : base(controllerInfo, master, parent)
        {
            _Label = "Inputs/Outputs";
            _Icon = "/images/io_ico.png";
            _Key = string.Format("SITE:{0}/CTRL:{1}/ALLIOS", controllerInfo.SiteId, controllerInfo.ControllerId);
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
                return TreeViewItemType.AllIO;
            } // get
        } // ItemType

        #endregion

        #region Public methods

        public AbstractTreeViewItem AddInput(Input newInput)
        {
            var inputNode = new InputTreeViewItem(newInput, _TreeMaster, this);
            // Only inputs are compared; with inputs 1 and 4, a new input 2 gets the index of input
            // 4. If no input has a higher InputNo, the node is appended after every child, outputs
            // included, so inputs and outputs may interleave.
            var index = Children.ToList().FindIndex(tvi => tvi is InputTreeViewItem && (tvi as InputTreeViewItem).Data.InputNo > newInput.InputNo);
            if (index < 0)
            {
                // this is the new greatest InputNo - insert it at the end of all existing inputs
                index = Children.Count();
            }
            Children.Insert(index, inputNode);
            return inputNode;
        } // AddInput

        public void RemoveInput(Input input)
        {
            // Matches by InputNo alone and removes only the first hit; no match leaves the tree
            // unchanged.
            var inputs = Children.Where(tvi => (tvi is InputTreeViewItem) && (tvi as InputTreeViewItem).Data.InputNo == input.InputNo);
            if (inputs.Count() > 0)
            {
                var node = inputs.ElementAt(0);

                Children.Remove(node);
                if (node is AbstractTreeViewItem)
                {
                    (node as AbstractTreeViewItem).Destroy();
                }
            }
        } // RemoveInput

        public AbstractTreeViewItem AddOutput(Output newOutput)
        {
            var outputNode = new OutputTreeViewItem(newOutput, _TreeMaster, this);
            // Same rule as for inputs: the node goes before the first output with a higher
            // OutputNo, otherwise after all existing children of either kind.
            var index = Children.ToList().FindIndex(tvi => tvi is OutputTreeViewItem && (tvi as OutputTreeViewItem).Data.OutputNo > newOutput.OutputNo);
            if (index < 0)
            {
                // this is the new greatest OutputNo - insert it at the end of all existing outputs
                index = Children.Count();
            }
            Children.Insert(index, outputNode);
            return outputNode;
        } // AddOutput

        public void RemoveOutput(Output output)
        {
            // Output children are matched only by OutputNo; the first hit is removed from Children
            // and then destroyed.
            var outputs = Children.Where(tvi => (tvi is OutputTreeViewItem) && (tvi as OutputTreeViewItem).Data.OutputNo == output.OutputNo);
            if (outputs.Count() > 0)
            {
                var node = outputs.ElementAt(0);

                Children.Remove(node);
                if (node is AbstractTreeViewItem)
                {
                    (node as AbstractTreeViewItem).Destroy();
                }
            }
        } // RemoveOutput

        #endregion
    }
}
