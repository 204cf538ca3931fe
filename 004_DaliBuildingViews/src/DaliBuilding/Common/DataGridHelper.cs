/*
 * Gives data grid cells single-click editing. The caller passes a cell and the routed event. The
 * helper focuses the cell, then selects check box cells or their rows, or opens a combo box cell's
 * drop-down.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace DaliBuilding.Common
{
    public static class DataGridHelper
    {
        public static void GridColumnFastEdit(this DataGridCell cell, RoutedEventArgs e)
        {
            // Cells already editing or read-only are left alone, as are cells not inside a
            // DataGrid.
            if (cell == null || cell.IsEditing || cell.IsReadOnly)
                return;

            //find the parent DataGrid
            var dataGrid = FindVisualParent<DataGrid>(cell);
            if (dataGrid == null) return;

            if (!cell.IsFocused)
            {
                cell.Focus();
            }

            if (cell.Content is CheckBox)
            {
                // Selects the cell or its whole row depending on the grid's SelectionUnit.
                if (dataGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
                {
                    if (!cell.IsSelected)
                        cell.IsSelected = true;
                }
                else
                {
                    DataGridRow row = FindVisualParent<DataGridRow>(cell);
                    if (row != null && !row.IsSelected)
                    {
                        row.IsSelected = true;
                    }
                }
            }
            else if (cell.Content is ComboBox)
            {
                dataGrid.BeginEdit(e);
                // Running an empty delegate synchronously at Background priority lets the
                // dispatcher first process the higher-priority work that BeginEdit queued, so the
                // editing ComboBox exists before its drop-down is opened.
                cell.Dispatcher.Invoke(
                        DispatcherPriority.Background,
                        new Action(delegate { })
                    );

                ComboBox cmbox = cell.Content as ComboBox;
                if (cmbox != null)
                    cmbox.IsDropDownOpen = true;
            }

        }

        /// <summary>
        /// Walks up the visual tree starting at the element itself. It returns the first ancestor
        /// of type T, or null at the root.
        /// </summary>
        static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }
            return null;
        }

    }
}
