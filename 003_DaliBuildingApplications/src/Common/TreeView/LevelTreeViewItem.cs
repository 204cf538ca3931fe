/*
 * Represents one building level, identified by an offset level number, in the controller tree. It
 * turns the number into a readable label and builds a SITE/LVL key from the first controller's
 * site. It exposes bindable command slots. When the import command changes, it copies that command
 * down to its address children. Adding controllers generates child items from the new batch and
 * then records the controllers.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using Dali.Data;

namespace DaliBuilding.Applications.Common.TreeView
{
    public class LevelTreeViewItem : AbstractTreeViewItem<int>
    {
        #region Member Variables
        protected string _Key;
        protected ICommand _ImportAllCommand = null;
        protected ICommand _ExportAllCommand = null;
        protected ICommand _SyncAllCommand = null;
        protected ICommand _UpgradeFirmwareCommand = null;
        protected ICommand _UpdateLayoutPropertiesCommand = null;
        protected ICommand _ViewLayoutCommand = null;
        #endregion

        #region Constructors
        public LevelTreeViewItem(int levelId, List<ControllerInfo> controllers, ITreeViewMaster master,
            ITreeViewItem parent)
            : base(levelId, controllers, master, parent)
        {
            // Handle negative levels by adding "20" which is the level offset
            if (levelId >= 20)
            {
                // Example: level 22 is labelled "Level 2" and level 20 is labelled "Level 0".
                _Label = string.Format("Level {0}", levelId - 20);
            }
            else
            {
                // Example: level 18 is labelled "Basement Level 2"; any value under 20 lands here.
                _Label = string.Format("Basement Level {0}", 20 - levelId);
            }
            _Icon = "/images/box_ico.png";
            // An empty controller list gives site 0, so the key becomes "SITE:0/LVL:n".
            int siteId = controllers.Any()
                ? controllers[0].SiteId
                : 0;
            _Key = GenerateKey(siteId, levelId);
        }
        #endregion

        #region Properties
        public override string Key
        {
            get { return _Key; }
        }

        public override TreeViewItemType ItemType
        {
            get { return TreeViewItemType.Level; }
        }

        /// <summary>
        /// The setters notify only when the reference changes, which limits repeated pushes to
        /// children through OnPropertyChanged.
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

        #region Method
        /// <summary>
        /// For site 3 and level 22 this gives "SITE:3/LVL:22"; this key is the prefix of keys that
        /// AddressTreeViewItem builds for the same site and level.
        /// </summary>
        public static string GenerateKey(int siteId, int levelId)
        {
            return string.Format("SITE:{0}/LVL:{1}", siteId, levelId);
        }

        /// <summary>
        /// Runs the base handling first, then reacts to one property name only.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // When an ImportAllCommand notification arrives, the same command is assigned to each
            // child that is an AddressTreeViewItem. Children of other types are skipped, and a
            // null Children collection is tolerated. Only this command is forwarded here; the
            // other commands are not copied down by this method.
            if (e.PropertyName == "ImportAllCommand")
            {
                if (Children != null)
                {
                    foreach (var child in Children)
                    {
                        var addrChild = child as AddressTreeViewItem;
                        if (addrChild != null)
                        {
                            addrChild.ImportAllCommand = ImportAllCommand;
                        }
                    }
                }
            }
        }
        #endregion
        #region Method Overrides
        public override bool AddControllers(IList<ControllerInfo> controllers)
        {
            // Children are generated from the new batch alone before that batch is appended to
            // Controllers. The method returns true whatever the input.
            GenerateChildren(controllers);
            Controllers.AddRange(controllers);
            return true;
        }
        #endregion
    }
}
