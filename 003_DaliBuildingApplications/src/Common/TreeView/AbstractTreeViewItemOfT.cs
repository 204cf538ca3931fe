/*
 * A generic node bound to a data object. The constructor makes the node visible, takes its label
 * from the data's text, creates an empty child collection and stores the controllers, then assigns
 * Data, whose setter rebuilds the children through the master. Key joins ancestor keys with
 * slashes.
 */
#region Using Directives

using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Waf.Applications;
using Dali.Data;
using Lorsalix.App.Common;

#endregion

namespace DaliBuilding.Applications.Common.TreeView
{
    public abstract class AbstractTreeViewItem<T> : AbstractTreeViewItem
    {
        protected T _Data;

        public AbstractTreeViewItem(T data, ITreeViewMaster master, ITreeViewItem parent)
            :this(data, null, master, parent)
        { 
        }

        public AbstractTreeViewItem(T data, List<ControllerInfo> controllers, ITreeViewMaster master, ITreeViewItem parent)
            : base(master, parent)
        {
            IsVisible = true;
            _Label = data.ToString();            
            // Children must exist before Data is assigned, because RegenerateChildren skips
            // generation when the collection is null.
            Children = new AsyncObservableCollection<ITreeViewItem>();
            WireCommands();

            // Stored before Data is assigned so the regeneration passes these controllers to the
            // master; the three-argument constructor leaves this null.
            _Controllers = controllers;
            Data = data;
        }

        public virtual T Data
        {
            get { return _Data; }
            set
            {
                // Each assignment, even of the same object, clears the children and regenerates
                // them.
                _Data = value;
                RegenerateChildren();
            }
        }

        public override string Key
        {
            get
            {
                string key = _Data!=null? _Data.ToString():string.Empty;
                string parentKey = _Parent!=null? _Parent.Key : string.Empty;
                // With parent key "A" and data text "B" the key is "A/B"; a root node or a parent
                // with an empty key gives just "B".
                return parentKey.Length > 0 ? string.Format("{0}/{1}",parentKey,key) : key;
            }
        }       

        protected virtual void WireCommands()
        {
        }
    }
}
