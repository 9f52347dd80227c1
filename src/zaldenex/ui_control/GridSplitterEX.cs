/*
 * A grid splitter that collapses and restores one column of a given Grid, either through a
 * BtnExpend button in its template or through IsExpand. Collapsing stores the column's width and
 * sets it to zero, and expanding puts the stored width back. Init must run before any toggle,
 * because Expand uses the grid and column index that Init stores.
 */
using System.Windows;
using System.Windows.Controls;

namespace zaldenex.ui_control
{
    public class GridSplitterEX : GridSplitter
    {
        private int m_col;
        private GridLength m_oldWidth;
        private Grid m_grid;
        /// <summary>
        /// Starts true, so the target column is assumed visible at first.
        /// </summary>
        private bool m_expend = true;

        public void Init(Grid g, int col = 0)
        {
            m_col = col;
            m_grid = g;
            Button expand = this.Template.FindName("BtnExpend", this) as Button;
            if (expand != null)
                expand.Click += Expand;
        }

        public bool IsExpand
        {
            get { return m_expend; }
            set
            {
                if (value != m_expend)
                    Expand(null, null);
            }
        }

        private void Expand(object sender, RoutedEventArgs e)
        {
            GridLength zero = new GridLength(0);
            if (!m_expend)
                m_grid.ColumnDefinitions[m_col].Width = m_oldWidth;
            else
            {
                m_oldWidth = m_grid.ColumnDefinitions[m_col].Width;
                m_grid.ColumnDefinitions[m_col].Width = zero;
            }

            m_expend = !m_expend;
        }
    }
}
