/*
 * WPF helpers: the up/down colour of a signed value, a grouped list view, finding a child element
 * in the visual tree, and the check box column of the DataGrids (check all, list checked rows).
 * The check box of a row is the first CheckBox in its first column; when the row item itself has
 * a bool IsChecked property, that property is used instead (it survives row virtualisation).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace VellaTro.utility
{
    public static class UIHelper
    {
        /// <summary>
        /// Red for a rise (positive), green for a fall (negative), black for zero.
        /// </summary>
        public static Brush GetZDBrush(double value)
        {
            if (value > 0)
            {
                return Brushes.Red;
            }
            if (value < 0)
            {
                return Brushes.Green;
            }
            return Brushes.Black;
        }

        public static ListCollectionView CreateListCollectionView(IList source, string groupProperty)
        {
            var view = new ListCollectionView(source);
            view.GroupDescriptions.Add(new PropertyGroupDescription(groupProperty));
            return view;
        }

        /// <summary>
        /// The first descendant of type T (depth first) that pred accepts; null if none.
        /// </summary>
        public static T GetVisualChild<T>(DependencyObject parent, Func<T, bool> pred) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T typed = child as T;
                if (typed != null && (pred == null || pred(typed)))
                {
                    return typed;
                }
                T found = GetVisualChild<T>(child, pred);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static void SetDataGridCheckALL(DataGrid grid, bool isChecked)
        {
            foreach (var item in grid.Items)
            {
                PropertyInfo prop = GetCheckProperty(item);
                if (prop != null)
                {
                    prop.SetValue(item, isChecked);
                    continue;
                }
                CheckBox box = GetRowCheckBox(grid, item);
                if (box != null)
                {
                    box.IsChecked = isChecked;
                }
            }
        }

        public static List<object> GetDataGridCheckedItems(DataGrid grid)
        {
            var list = new List<object>();
            foreach (var item in grid.Items)
            {
                PropertyInfo prop = GetCheckProperty(item);
                if (prop != null)
                {
                    if ((bool)prop.GetValue(item))
                    {
                        list.Add(item);
                    }
                    continue;
                }
                CheckBox box = GetRowCheckBox(grid, item);
                if (box != null && box.IsChecked == true)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        private static PropertyInfo GetCheckProperty(object item)
        {
            if (item == null)
            {
                return null;
            }
            PropertyInfo prop = item.GetType().GetProperty("IsChecked");
            if (prop != null && prop.PropertyType == typeof(bool) && prop.CanRead && prop.CanWrite)
            {
                return prop;
            }
            return null;
        }

        private static CheckBox GetRowCheckBox(DataGrid grid, object item)
        {
            if (item == null || item == CollectionView.NewItemPlaceholder || grid.Columns.Count == 0)
            {
                return null;
            }
            var row = grid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
            if (row == null)
            {
                // A virtualised row exists only once it has been brought into view.
                grid.UpdateLayout();
                grid.ScrollIntoView(item);
                row = grid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
            }
            if (row == null)
            {
                return null;
            }
            FrameworkElement content = grid.Columns[0].GetCellContent(row);
            if (content is CheckBox)
            {
                return (CheckBox)content;
            }
            return GetVisualChild<CheckBox>(content, null);
        }
    }
}
