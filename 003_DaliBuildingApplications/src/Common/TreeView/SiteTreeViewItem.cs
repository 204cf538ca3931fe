/*
 * Represents the top-level site node in the controller tree. Its label and its SITE:n key both
 * come from the site number. It carries eight bindable command slots plus a separately settable
 * node that holds all custom zones. The command setters raise a change notification only when a
 * different instance is assigned. The site key forms the start of the level and address keys built
 * for the same site. The WireCommands hook is overridden with an empty body, so this type wires no
 * commands itself and leaves the command properties to be filled through their public setters.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Input;
using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
    /// <summary>
    /// Unlike the level and address items, the command fields here are private, so subclasses reach
    /// them only through the properties.
    /// </summary>
    public class SiteTreeViewItem : AbstractTreeViewItem<int>
    {
        #region Member Variables
        protected string _Key;
        protected AllCustomZoneTreeViewItem _AllCustomZoneChildren;
        private ICommand _ImportAllCommand;
        private ICommand _ExportAllCommand;
        private ICommand _SyncAllCommand;
        private ICommand _UpgradeFirmwareCommand;
        private ICommand _EditCustomZoneCommand;
        private ICommand _UpdateLayoutPropertiesCommand;
        private ICommand _ViewLayoutCommand;
        private ICommand _LocationSettingsCommand;
        #endregion

        #region Constructors
        /// <summary>
        /// The site number comes straight from the argument rather than from the controllers, so an
        /// empty list still gives a proper label and key.
        /// </summary>
        public SiteTreeViewItem(int siteId, List<ControllerInfo> controllers, ITreeViewMaster master, ITreeViewItem parent)
            : base(siteId, controllers, master, parent)
        {
            _Label = string.Format("Site {0}", siteId);
            _Icon = "/images/building_ico.png";
            // Example: site 3 gets the label "Site 3" and the key "SITE:3".
            _Key = GenerateKey(siteId);
        }
        #endregion

        #region Properties
        public override string Key
        {
            get { return _Key; }
        }

        public override TreeViewItemType ItemType
        {
            get { return TreeViewItemType.Site; }
        }

        public AllCustomZoneTreeViewItem AllCustomZoneChildren
        {
            get
            {
                return _AllCustomZoneChildren;
            }
            set
            {
                // This setter notifies on every assignment, even when the same node is set again,
                // unlike the command setters below.
                _AllCustomZoneChildren = value;
                RaisePropertyChanged(() => AllCustomZoneChildren);
            }
        }

        /// <summary>
        /// Each command setter writes and notifies only when the reference differs from the stored
        /// one.
        /// </summary>
        public ICommand ImportAllCommand
        {
            get { return _ImportAllCommand; }
            set
            {
                if (_ImportAllCommand != value)
                {
                    _ImportAllCommand = value;
                    RaisePropertyChanged(() => ImportAllCommand);
                }
            }
        }

        public ICommand ExportAllCommand
        {
            get { return _ExportAllCommand; }
            set
            {
                if (_ExportAllCommand != value)
                {
                    _ExportAllCommand = value;
                    RaisePropertyChanged(() => ExportAllCommand);
                }
            }
        }

        public ICommand SyncAllCommand
        {
            get { return _SyncAllCommand; }
            set
            {
                if (_SyncAllCommand != value)
                {
                    _SyncAllCommand = value;
                    RaisePropertyChanged(() => SyncAllCommand);
                }
            }
        }

        public ICommand UpgradeFirmwareCommand
        {
            get { return _UpgradeFirmwareCommand; }
            set
            {
                if (_UpgradeFirmwareCommand != value)
                {
                    _UpgradeFirmwareCommand = value;
                    RaisePropertyChanged(() => UpgradeFirmwareCommand);
                }
            }
        }

        /// <summary>
        /// Only the site node carries a custom-zone edit command; level and address items have no
        /// such slot.
        /// </summary>
        public ICommand EditCustomZoneCommand
        {
            get { return _EditCustomZoneCommand; }
            set
            {
                if (_EditCustomZoneCommand != value)
                {
                    _EditCustomZoneCommand = value;
                    RaisePropertyChanged(() => EditCustomZoneCommand);
                }
            }
        }

        public ICommand UpdateLayoutPropertiesCommand
        {
            get { return _UpdateLayoutPropertiesCommand; }
            set
            {
                if (_UpdateLayoutPropertiesCommand != value)
                {
                    _UpdateLayoutPropertiesCommand = value;
                    RaisePropertyChanged(() => UpdateLayoutPropertiesCommand);
                }
            }
        }

        public ICommand ViewLayoutCommand
        {
            get { return _ViewLayoutCommand; }
            set
            {
                if (_ViewLayoutCommand != value)
                {
                    _ViewLayoutCommand = value;
                    RaisePropertyChanged(() => ViewLayoutCommand);
                }
            }
        }

        /// <summary>
        /// The location settings command is also specific to the site node among the tree items
        /// here.
        /// </summary>
        public ICommand LocationSettingsCommand
        {
            get { return _LocationSettingsCommand; }
            set
            {
                if (_LocationSettingsCommand != value)
                {
                    _LocationSettingsCommand = value;
                    RaisePropertyChanged(() => LocationSettingsCommand);
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The other tree items use this SITE:n prefix as the first segment of their own keys.
        /// </summary>
        public static string GenerateKey(int siteId)
        {
            return string.Format("SITE:{0}", siteId);
        }

        /// <summary>
        /// The body is empty, so any command wiring the base class would perform through this hook
        /// does not happen for site items.
        /// </summary>
        protected override void WireCommands()
        {
        }
        #endregion
    }
}
