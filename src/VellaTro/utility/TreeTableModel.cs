/*
 * A two-level table for DataGrids that have no tree view: root rows, each with child rows that are
 * shown under it while it is expanded. Source is the list of visible rows in display order (a
 * root, then its children when expanded), kept as one collection so that a grid bound to it
 * follows Expand, queryHandle and Clear. The filter of queryHandle picks root rows; children go
 * with their root; Clear drops it. Rows start collapsed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace VellaTro.utility
{
    /// <summary>
    /// Row kinds, as the RowType of the rows: a root (subject) row or a child (item) row.
    /// </summary>
    public enum EntryType
    {
        ptSubject = 0,
        ptItem = 1,
    }

    public class TreeTableRow
    {
        internal readonly List<TreeTableRow> m_children = new List<TreeTableRow>();

        public TreeTableRow()
        {
        }

        /// <summary>
        /// Key that Add(row, parentId) looks for; rows that do not override it have none.
        /// </summary>
        public virtual string GetID()
        {
            return null;
        }

        /// <summary>
        /// Number shown in the table, set by TreeTableModel.resetRowNo: roots 1..n, and the
        /// children of each root 1..m.
        /// </summary>
        public int RowNo { get; internal set; }

        [Browsable(false)]
        public int Level { get; internal set; }

        [Browsable(false)]
        public bool IsExpanded { get; internal set; }

        [Browsable(false)]
        public IEnumerable<TreeTableRow> Children
        {
            get { return m_children; }
        }

        internal TreeTableRow Parent { get; set; }
    }

    public class TreeTableModel
    {
        /// <summary>
        /// An ObservableCollection whose whole content can be replaced with one Reset notice.
        /// </summary>
        private class RowCollection : ObservableCollection<object>
        {
            public void ResetTo(List<TreeTableRow> rows)
            {
                Items.Clear();
                foreach (var row in rows)
                {
                    Items.Add(row);
                }
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        private readonly List<TreeTableRow> m_roots = new List<TreeTableRow>();
        private readonly Dictionary<string, TreeTableRow> m_idMap = new Dictionary<string, TreeTableRow>();
        private readonly RowCollection m_source = new RowCollection();
        private Func<TreeTableRow, bool> m_filter = null;
        private bool m_dirty = false;

        /// <summary>
        /// The visible rows; typed object so a DataGrid that generates its columns takes them
        /// from the rows' own type.
        /// </summary>
        public ObservableCollection<object> Source
        {
            get
            {
                if (m_dirty)
                {
                    Refresh();
                }
                return m_source;
            }
        }

        /// <summary>
        /// Adds a root row.
        /// </summary>
        public void Add(TreeTableRow row)
        {
            row.Level = 0;
            row.Parent = null;
            m_roots.Add(row);
            Index(row);
            m_dirty = true;
        }

        /// <summary>
        /// Adds a child row under parent; a null parent makes it a root.
        /// </summary>
        public void Add(TreeTableRow row, TreeTableRow parent)
        {
            if (parent == null)
            {
                Add(row);
                return;
            }
            row.Level = parent.Level + 1;
            row.Parent = parent;
            parent.m_children.Add(row);
            Index(row);
            m_dirty = true;
        }

        /// <summary>
        /// Adds a child row under the row whose GetID() is parentId; the row is dropped when no
        /// such row has been added.
        /// </summary>
        public void Add(TreeTableRow row, string parentId)
        {
            TreeTableRow parent;
            if (parentId != null && m_idMap.TryGetValue(parentId, out parent))
            {
                Add(row, parent);
            }
        }

        /// <summary>
        /// Removes every row and the filter, so the next rows start unfiltered.
        /// </summary>
        public void Clear()
        {
            m_roots.Clear();
            m_idMap.Clear();
            m_filter = null;
            Refresh();
        }

        /// <summary>
        /// Expands (true) or collapses (false) every row.
        /// </summary>
        public void Expand(bool isExpand)
        {
            foreach (var root in m_roots)
            {
                SetExpand(root, isExpand);
            }
            Refresh();
        }

        public void resetRowNo()
        {
            int no = 1;
            foreach (var root in m_roots)
            {
                root.RowNo = no++;
                NumberChildren(root);
            }
            Refresh();
        }

        /// <summary>
        /// Shows only the roots that filter accepts (with their children); a filter that accepts
        /// every row shows all again.
        /// </summary>
        public void queryHandle(Func<TreeTableRow, bool> filter)
        {
            m_filter = filter;
            Refresh();
        }

        private void Index(TreeTableRow row)
        {
            string id = row.GetID();
            if (id != null && !m_idMap.ContainsKey(id))
            {
                m_idMap.Add(id, row);
            }
        }

        private static void SetExpand(TreeTableRow row, bool isExpand)
        {
            row.IsExpanded = isExpand;
            foreach (var child in row.m_children)
            {
                SetExpand(child, isExpand);
            }
        }

        private static void NumberChildren(TreeTableRow row)
        {
            int no = 1;
            foreach (var child in row.m_children)
            {
                child.RowNo = no++;
                NumberChildren(child);
            }
        }

        private void Refresh()
        {
            m_dirty = false;
            var rows = new List<TreeTableRow>();
            foreach (var root in m_roots)
            {
                if (m_filter != null && !m_filter(root))
                {
                    continue;
                }
                AddVisible(root, rows);
            }
            m_source.ResetTo(rows);
        }

        private static void AddVisible(TreeTableRow row, List<TreeTableRow> rows)
        {
            rows.Add(row);
            if (!row.IsExpanded)
            {
                return;
            }
            foreach (var child in row.m_children)
            {
                AddVisible(child, rows);
            }
        }
    }
}
