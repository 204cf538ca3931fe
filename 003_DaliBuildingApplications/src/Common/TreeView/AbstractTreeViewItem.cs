/*
 * A base tree-view node that keeps its label, icon, parent link, child collection and a list of
 * controller records, and raises a property-change notification for each bound state. The node
 * does not build its own children: it passes itself and a list of controllers to the tree master,
 * which adds them. RegenerateChildren clears the children and rebuilds them from the full
 * Controllers list, while AddControllers builds children from only the new controllers. Removing a
 * controller goes through the children that list it, destroys the ones that qualify and recurses
 * into each. Destroy tears the subtree down depth first, then raises the removed event and
 * detaches the parent.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Waf.Applications;
using Dali.Data;
using Lorsalix.App.Common;

#endregion

namespace DaliBuilding.Applications.Common.TreeView
{
    public abstract class AbstractTreeViewItem : DataModel, ITreeViewItem
    {
        public event TreeViewItemRemovedHandler OnTreeViewItemRemoved;

        protected ITreeViewMaster _TreeMaster = null;
        protected ITreeViewItem _Parent = null;
        protected string _Label = string.Empty;
        protected string _Icon = string.Empty;
        protected AsyncObservableCollection<ITreeViewItem> _Children = null;
        private bool _IsExpanded = false;
        private bool _IsSelected = false;
        private bool _IsVisible = false;
        private bool _IsEnabled = false;
        private bool _IsPermanent = false;
        /// <summary>
        /// Stays null until assigned, so Contains, RemoveController and AddControllers check for
        /// null before using it.
        /// </summary>
        protected List<ControllerInfo> _Controllers;

        public abstract string Key { get; }
        public abstract TreeViewItemType ItemType { get; }

        public AbstractTreeViewItem(ITreeViewMaster master, ITreeViewItem parent)
        {
            _TreeMaster = master;
            _Parent = parent;
            _IsEnabled = true;
            _IsPermanent = false;
        }

        public virtual string Label
        {
            get { return _Label; }
            set
            {
                if (_Label != value)
                {
                    _Label = value;
                    RaisePropertyChanged(() => Label);
                }
            }
        }

        public string Icon
        {
            // A null or empty icon path gives the fixed placeholder image instead, so the getter
            // never returns an empty value.
            get { return IsIconAvailable ? _Icon : "/images/1x1.gif"; }
            protected set
            {
                if (_Icon != value)
                {
                    _Icon = value;
                    RaisePropertyChanged(() => Icon);
                }
            }
        }

        public virtual bool IsIconAvailable
        {
            get { return !String.IsNullOrEmpty(_Icon); }
        }

        public ITreeViewItem Parent
        {
            get { return _Parent; }
            protected set
            {
                _Parent = value;
                RaisePropertyChanged(() => Parent);
            }
        }

        public virtual AsyncObservableCollection<ITreeViewItem> Children
        {
            get { return _Children; }
            set
            {
                _Children = value;
                RaisePropertyChanged(() => Children);
            }
        }

        public virtual bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                // There is no equality check here, so every assignment raises the notification and
                // sets each ancestor's IsExpanded to true, one level at a time, up to the root.
                // Collapsing a child (false) still expands its parent.
                _IsExpanded = value;
                //Expand Parents
                if (Parent != null)
                    Parent.IsExpanded = true;

                RaisePropertyChanged(() => IsExpanded);
            }
        }

        public virtual bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    RaisePropertyChanged(() => IsSelected);
                }
            }
        }

        public virtual bool IsVisible
        {
            get { return _IsVisible; }
            set
            {
                if (_IsVisible != value)
                {
                    _IsVisible = value;
                    RaisePropertyChanged(()=> IsVisible);
                }
            }
        }

        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                if (_IsEnabled != value)
                {
                    _IsEnabled = value;
                    RaisePropertyChanged(() => IsEnabled);
                }
            }
        }

        public bool IsPermanent 
        { 
            get { return _IsPermanent; }
            protected set
            {
                if (_IsPermanent != value)
                {
                    _IsPermanent = value;
                    RaisePropertyChanged(() => IsPermanent);
                }
            }
        }

        public List<ControllerInfo> Controllers
        {
            get { return _Controllers; }
            protected set { _Controllers = value; RaisePropertyChanged( ()=> this.Controllers); }
        }

        protected virtual void RegenerateChildren()
        {
            // With no Children collection nothing is cleared or generated, so setting Data on such
            // a node leaves it without children.
            if (this.Children != null)
            {
                this.Children.Clear();
                GenerateChildren(this.Controllers);
            }
        }

        protected virtual void GenerateChildren(IList<ControllerInfo> controllers)
        {
            // Without a master no children appear; the master decides which child nodes to add for
            // the given controllers.
            if (_TreeMaster != null)
                _TreeMaster.GenerateChildren(this, controllers);                
        }

        public virtual bool Contains(int controllerId)
        {
            if (this.Controllers != null)
                return this.Controllers.Any(ctrl => ctrl.ControllerId == controllerId);

            return false;
        }       

        public virtual IList<AbstractTreeViewItem> FindChildrenByController(int controllerId)
        {
            if (this.Children != null)
            {
                // Only children derived from AbstractTreeViewItem that list the id are returned,
                // and any other child is skipped. The method returns null, not an empty list, when
                // there is no child collection.
                return Children.Select(item=> item as AbstractTreeViewItem).Where(item=> item!=null && item.Contains(controllerId)).ToList();
            }           

            return null;
        }      

        public virtual bool AddControllers(IList<ControllerInfo> controllers)
        {
            // Children are generated from only the new controllers before they join the list. An
            // empty list is created first if Controllers was never set.
            if (this.Controllers == null)
                this.Controllers = new List<ControllerInfo>();
            GenerateChildren(controllers);
            this.Controllers.AddRange(controllers);
            return true;
        }

        public virtual bool RemoveController(ControllerInfo controller)
        {
            // When this node does not list the id, nothing changes and the result is false.
            // Matching is by ControllerId alone, so every entry with that id is removed.
            if (Contains(controller.ControllerId))
            {
                if (this.Controllers != null)
                    this.Controllers.RemoveAll(ctrl => ctrl.ControllerId == controller.ControllerId);

                var items = FindChildrenByController(controller.ControllerId);

                foreach (var item in items)
                {                    

                    // A child is dropped when it is a ControllerTreeViewItem, lists at most one
                    // controller, or has no children of its own. For example, a plain child
                    // listing controllers 3 and 5 that still has children is kept when 5 is
                    // removed, and the recursive call below strips 5 from it.
                    bool canRemove = item is ControllerTreeViewItem ||
                                       (item.Controllers != null && item.Controllers.Count() <= 1) ||
                                       (!item.Children.Any());

                    if (canRemove)
                    {
                        // Deselected first, so a selection binding does not keep pointing at a
                        // node that is being torn down.
                        item.IsSelected = false;
                        item.Destroy();
                        Children.Remove(item);
                    }
                    // The recursion runs whether or not the item was removed, so a detached
                    // subtree also loses the controller.
                    item.RemoveController(controller);
                }

                return true;
            }
            return false;
        }

        protected virtual void Cleanup()
        {
            // raise the remove event
            if (OnTreeViewItemRemoved != null)
                OnTreeViewItemRemoved(this);

            Parent = null;
        }

        public virtual void Destroy()
        {
            if (Children != null)
            {
                // Iterating a copy lets each child be removed from Children inside the loop. Every
                // child must be an AbstractTreeViewItem, because the foreach casts each element.
                var children = Children.ToList(); // create copy
                foreach (AbstractTreeViewItem child in children)
                {
                    child.Destroy();
                    Children.Remove(child);
                }
            }
            Cleanup();
        }

        public virtual void Select()
        {
            // Expanding first opens every ancestor through the IsExpanded setter before this node
            // is marked selected.
            IsExpanded = true;
            IsSelected = true;
        }


    }
}
