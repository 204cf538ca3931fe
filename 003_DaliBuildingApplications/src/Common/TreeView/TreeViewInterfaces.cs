/*
 * Contracts for the navigation tree: the kinds of node, the bindable item interface, and a master
 * that adds, removes, builds and looks up controller nodes. A separate delegate carries a removed
 * item to listeners.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Lorsalix.App.Common;
using Dali.Data;
using Dali.Common;


namespace DaliBuilding.Applications.Common.TreeView
{
    public delegate void TreeViewItemRemovedHandler(ITreeViewItem item);

    /// <summary>
    /// The values are fixed explicitly, so reordering the members keeps the stored or compared
    /// numbers stable. Most kinds pair an All container with its single-item kind, for example
    /// AllGroup = 6 and Group = 7.
    /// </summary>
    public enum TreeViewItemType
    {
        Generic = 0,

        Site = 1,
        Address = 2,
        Level = 3,
        Controller = 4,
        Line = 5,

        AllGroup = 6,
        Group = 7,

        AllTimer = 8,
        Timer = 9,

        AllHoliday = 10,
        Holiday = 11,

        AllIO = 12,
        IO = 13,
        Input = 14,
        Output = 15,

        AllDevice = 16,
        Device = 17,

        ECD = 18,
        ECG = 19,

        AllNV = 20,
        NV = 21,

        AllSequence = 22,
        Sequence = 23,

        AllCommandList = 24,
        CommandList = 25,

        AllCustomZone = 26,
        CustomZone = 27,

        DiscoveryResult = 28,
        SyncOverview = 29,
        FirmwareUpgradeOverview = 30,
    }

    public interface ITreeViewItem : INotifyPropertyChanged
    {
        string Key { get; }
        string Label { get; }

        string Icon { get; }
        bool IsIconAvailable { get; }

        AsyncObservableCollection<ITreeViewItem> Children { get; set; }

        bool IsSelected { get; set; }
        bool IsExpanded { get; set; }
        bool IsVisible { get; set; }
        bool IsEnabled { get; set; }

        bool IsPermanent { get; }

        TreeViewItemType ItemType { get; }
     
        // Methods
        void Select();
    }
    public interface ITreeViewMaster
    {
        void AddController(ControllerInfo controller);
        void RemoveController(ControllerInfo controller);
        void RemoveAllController();
        /// <summary>
        /// GenerateChildren builds nodes under an existing parent for a whole list of controllers.
        /// AddController and RemoveController work on one controller at a time.
        /// </summary>
        void GenerateChildren(ITreeViewItem parent, IList<ControllerInfo> controllersToAdd);

        /// <summary>
        /// Looks up a node by a string identifier. This is separate from the add and remove calls,
        /// which are keyed by ControllerInfo.
        /// </summary>
        ITreeViewItem GetById(string identifierId);
    }
}
