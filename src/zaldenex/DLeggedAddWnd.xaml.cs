/*
 * Picks two different tradable instruments and passes their codes, in combo-box order, to the
 * action supplied by the caller, then closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using VellaTro.tdcore;

namespace zaldenex
{
    /// <summary>
    /// DLeggedAddWnd.xaml 的交互逻辑
    /// </summary>
    public partial class DLeggedAddWnd
    {
        Action<string, string> m_addAction;

        public DLeggedAddWnd(Action<string, string> action)
        {
            this.m_addAction = action;

            this.InitializeComponent();

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // Copies getTradeInstList into a new list, which both combo boxes share as their item
            // source.
            List<UIInstrumentData> instList = new List<UIInstrumentData>();
            IList<UIInstrumentData> instTradeList = SystemData.Current.getTradeInstList();
            foreach (UIInstrumentData t in instTradeList)
            {
                instList.Add(t);
            }

            // SelectedValue would give exchId, but BtAdd_Click reads SelectedItem and uses its
            // code instead.
            this.codesComboBox1.SelectedValuePath = "exchId";
            this.codesComboBox1.DisplayMemberPath = "code";
            this.codesComboBox1.ItemsSource = instList;

            this.codesComboBox2.SelectedValuePath = "exchId";
            this.codesComboBox2.DisplayMemberPath = "code";
            this.codesComboBox2.ItemsSource = instList;
        }

        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtAdd_Click(object sender, RoutedEventArgs e)
        {
            UIInstrumentData uiInstrument1 = (UIInstrumentData)this.codesComboBox1.SelectedItem;
            UIInstrumentData uiInstrument2 = (UIInstrumentData)this.codesComboBox2.SelectedItem;
            // Selections are compared by reference; because both boxes draw from the same list,
            // picking one instrument in both boxes, or leaving either box empty, skips the action
            // and only closes.
            if (uiInstrument1 != null && uiInstrument2 != null && (uiInstrument1 != uiInstrument2))
            {
                m_addAction(uiInstrument1.code, uiInstrument2.code);
            }
            this.Close();
        }
    }
}
