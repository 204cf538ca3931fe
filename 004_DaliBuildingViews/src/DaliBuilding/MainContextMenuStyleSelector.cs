/*
 * Chooses a context menu style for each main tree item based on the item's runtime type. The six
 * styles are assigned as properties, typically in XAML, and SelectStyle returns one of them.
 */
using System.Windows;
using System.Windows.Controls;
using DaliBuilding.Applications.Common.TreeView;

namespace DaliBuilding
{  
    public class MainContextMenuStyleSelector : StyleSelector
    {
        /// <summary>
        /// Fields are protected, so derived selectors can read or replace the styles directly.
        /// </summary>
        protected Style _GenericMenuStyle;
        protected Style _ControllerMenuStyle;
        protected Style _ControllerGroupMenuStyle;
        protected Style _SiteMenuStyle;
        protected Style _ItemGroupMenuStyle;
        protected Style _ItemMenuStyle;

        public Style GenericMenuStyle
        {
            get { return _GenericMenuStyle; }
            set { _GenericMenuStyle = value; }
        }
        public Style ControllerMenuStyle
        {
            get { return _ControllerMenuStyle; }
            set { _ControllerMenuStyle = value; }
        }
        public Style ControllerGroupMenuStyle
        {
            get { return _ControllerGroupMenuStyle; }
            set { _ControllerGroupMenuStyle = value; }
        }
        public Style SiteMenuStyle
        {
            get { return _SiteMenuStyle; }
            set { _SiteMenuStyle = value; }
        }
        public Style ItemGroupMenuStyle
        {
            get { return _ItemGroupMenuStyle; }
            set { _ItemGroupMenuStyle = value; }
        }
        public Style ItemMenuStyle
        {
            get { return _ItemMenuStyle; }
            set { _ItemMenuStyle = value; }
        }

        /// <summary>
        /// Order matters: the specific tree item types are tested before the ITreeViewItem
        /// catch-all. An item that is not an ITreeViewItem gets null, meaning no style.
        /// </summary>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is ControllerTreeViewItem)
            {
                return ControllerMenuStyle;
            }
            else if (item is SiteTreeViewItem)
            {
                return SiteMenuStyle;
            }
            else if (item is LevelTreeViewItem || item is AddressTreeViewItem)
            {
                // Level and address nodes share the controller group menu.
                return ControllerGroupMenuStyle;
            }
            else if (item is AllGroupTreeViewItem || item is AllCommandTreeViewItem ||
                    item is AllDeviceTreeViewItem || item is AllHolidayTreeViewItem ||
                    item is AllIOTreeViewItem || item is AllNVTreeViewItem)
            {
                return GenericMenuStyle;
            }

            else if (item is ITreeViewItem)
            {
                return GenericMenuStyle;
            }

            return null;
        }
    }
}
