/*
 * Edits the shared TradeBlackList.Current through local copies, so nothing global changes until
 * Save. The constructor copies the current product classes, instrument codes and enabled flag into
 * two observable collections and the checkbox. The add and remove handlers change only those
 * collections. Save replaces the global sets with them, writes the file and reapplies the
 * instrument flags, while Cancel closes and leaves the global list as it was.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MahApps.Metro.Controls;
using VellaTro.module.gdsyn.model;

namespace zaldenex.tradecpsys
{
    /// <summary>
    /// BlackListWnd.xaml 的交互逻辑
    /// </summary>
    public partial class BlackListWnd : MetroWindow
    {
        /// <summary>
        /// Working copies bound to the two list boxes in the constructor, so inserting or removing
        /// here updates the UI directly.
        /// </summary>
        ObservableCollection<String> m_targetCollection = new ObservableCollection<String>();
        ObservableCollection<String> m_productCollection = new ObservableCollection<String>();

        public BlackListWnd()
        {            
            InitializeComponent();
            //init combox
            TradeProductComboBox.Init();
            CodesComboBox.Init();

            foreach (String str in TradeBlackList.Current.ProductClassSet)
            {
                m_productCollection.Add(str);
            }

            foreach (String str in TradeBlackList.Current.TargetSet)
            {
                m_targetCollection.Add(str);
            }
            
            ProductClassList.ItemsSource = m_productCollection;
            TargetList.ItemsSource = m_targetCollection;

            EnabledCheckBox.IsChecked = TradeBlackList.Current.IsEnabled;
        }


        private void AddProduct_Click(object sender, RoutedEventArgs e)
        {
            // Empty text is ignored, and the duplicate check is an exact string compare. New
            // entries go in at index 0, so the newest shows first.
            if (string.IsNullOrEmpty(TradeProductComboBox.Text))
            {
                return;
            }

            foreach (String str in m_productCollection)
            {
                if (str == TradeProductComboBox.Text)
                {
                    return;
                }
            }

            m_productCollection.Insert(0, TradeProductComboBox.Text);
        }

        private void RemoveProduct_Click(object sender, RoutedEventArgs e)
        {
            // Selected items are copied out first because removing bound items changes
            // SelectedItems while it would still be enumerated.
            List<String> removeList = new List<string>();

            foreach (Object obj in ProductClassList.SelectedItems)
            {
                removeList.Add(obj.ToString());
            }

            foreach (String str in removeList)
            {
                m_productCollection.Remove(str);
            }
        }

        private void AddTarget_Click(object sender, RoutedEventArgs e)
        {
            // Only an instrument actually resolved by the combo box is added, and its code is what
            // gets stored and compared.
            if (CodesComboBox.Instrument == null)
            {
                return;
            }

            foreach (String str in m_targetCollection)
            {
                if (str == CodesComboBox.Instrument.code)
                {
                    return;
                }
            }

            m_targetCollection.Insert(0, CodesComboBox.Instrument.code);
        }

        private void RemoveTarget_Click(object sender, RoutedEventArgs e)
        {
            List<String> removeList = new List<string>();

            foreach (Object obj in TargetList.SelectedItems)
            {
                removeList.Add(obj.ToString());
            }

            foreach (String str in removeList)
            {
                m_targetCollection.Remove(str);
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Flags from the previous list are cleared while the old sets are still in place,
                // before they are replaced below.
                if (TradeBlackList.Current.IsEnabled)
                {
                    //cancel pre set
                    TradeBlackList.Current.SetInstrumentBlackFlag(false);
                }

                TradeBlackList.Current.ProductClassSet.Clear();
                foreach (String str in m_productCollection)
                {
                    TradeBlackList.Current.AddProductClass(str);
                }

                TradeBlackList.Current.TargetSet.Clear();
                foreach (String str in m_targetCollection)
                {
                    TradeBlackList.Current.AddTarget(str);
                }

                // An indeterminate (null) checkbox state counts as disabled.
                TradeBlackList.Current.IsEnabled = EnabledCheckBox.IsChecked.GetValueOrDefault();

                TradeBlackList.Current.SaveToFile(core.ConfigFile.GetBlackListPath());

                // Flags are set only after the new sets and the enabled state are stored and
                // written, so they follow the saved list.
                if (TradeBlackList.Current.IsEnabled)
                {
                    //immediatelly set
                    TradeBlackList.Current.SetInstrumentBlackFlag(true);
                }

                this.Close();

            }
            catch (Exception)
            {
                // Any failure ends here and the window stays open. Steps already done, such as
                // clearing or refilling the sets, are not rolled back.
                VellaTro.utility.Helper.showErrorMsg("保存黑名单失败，请检查内容!", this);
            }

        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
