/*
 * Represents one address, given as a location string, in a tree of controllers, and hands the
 * location and controller list to the generic base item. It builds a path-like key from the site
 * and level of the first controller plus the location. It also exposes six bindable command slots
 * that raise change notifications when they are replaced. Level keys use the same SITE/LVL form,
 * so an address key begins with the key of the level built from the same site and level numbers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
    public class AddressTreeViewItem : AbstractTreeViewItem<string>
    {
        #region Member Variables
        /// <summary>
        /// Computed once in the constructor, so it does not follow later changes to the controller
        /// list.
        /// </summary>
        protected string _Key;
        protected ICommand _ImportAllCommand = null;
        protected ICommand _ExportAllCommand = null;
        protected ICommand _SyncAllCommand = null;
        protected ICommand _UpgradeFirmwareCommand = null;
        protected ICommand _UpdateLayoutPropertiesCommand = null;
        protected ICommand _ViewLayoutCommand = null;
        #endregion

        #region Constructors
        public AddressTreeViewItem(string location, List<ControllerInfo> controllers, ITreeViewMaster master,
            ITreeViewItem parent)
            : base(location, controllers, master, parent)
        {
            _Icon = "/images/address_ico.png";
            // The first controller is taken to speak for the whole group; with an empty list the
            // site falls back to 0.
            int siteId = controllers.Any()
                ? controllers[0].SiteId
                : 0;
            // A null BuildingLevel on the first controller, or an empty list, both give level 0.
            int levelId = controllers.Any()
                ? controllers[0].BuildingLevel ?? 0
                : 0;
            _Key = GenerateKey(siteId, levelId, location);
        }
        #endregion

        #region Properties
        public override string Key
        {
            get { return _Key; }
        }

        public override TreeViewItemType ItemType
        {
            get { return TreeViewItemType.Address; }
        }

        /// <summary>
        /// Each command setter compares references and notifies only on a real change, so assigning
        /// the same instance again raises nothing.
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
        #endregion

        #region Methods
        /// <summary>
        /// For site 3, level 22 and location "Wing A" this gives "SITE:3/LVL:22/ADDR:Wing A"; the
        /// location is inserted as is, without escaping.
        /// </summary>
        public static string GenerateKey(int siteId, int levelId, string address)
        {
            return string.Format("SITE:{0}/LVL:{1}/ADDR:{2}", siteId, levelId, address);
        }
        #endregion
    }
}
