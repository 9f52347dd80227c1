/*
 * A multi-select account picker: a combo box whose items are check boxes, one for each account
 * from SystemData. Init builds an AccountComboItem for each account and stores the list in
 * ItemsSource, whose change callback hands it to the inner combo box. Each check-box click
 * rebuilds Text, the checked account ids joined by " | ", and SelectedList, the matching account
 * objects, then raises UserControlComBoxClick. When nothing is checked, Text falls back to
 * DefaultText.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;


namespace zaldenex.crystal.cmpt
{
    /// <summary>
    /// AccountComboBox.xaml 的交互逻辑
    /// </summary>
    public partial class AccountComboBox : UserControl
    {
        public AccountComboBox()
        {
            InitializeComponent();
        }

        public void Init()
        {
            // Calling Init again builds fresh items with IsSelect false, so every check mark is
            // cleared and, through the ItemsSource setter, Text resets to DefaultText.
            var items = new List<AccountComboItem>();
            foreach (var account in VellaTro.tdcore.SystemData.Current.getAccountList())
            {
                items.Add(new AccountComboItem()
                {
                    Name = account.AccountId,
                    Key = account,
                });
            }

            ItemsSource = items;
        }

        #region ItemsSource

        /// <summary>
        /// The stored value must be a List&lt;AccountComboItem&gt;, because the CLR getter casts to
        /// that type.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(object), typeof(AccountComboBox),
            new FrameworkPropertyMetadata(null, ItemsSourcePropertyChangedCallback)
            );

        public List<AccountComboItem> ItemsSource
        {
            get
            { return (List<AccountComboItem>)GetValue(ItemsSourceProperty); }
            set
            {
                // SetValue runs the change callback synchronously, so the inner combo box already
                // has the new items when SetText reads them. Only this CLR setter refreshes Text;
                // a binding or a direct SetValue call skips SetText.
                SetValue(ItemsSourceProperty, value);
                SetText();
            }
        }

        private static void ItemsSourcePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var comboBox = dependencyObject as AccountComboBox;
            if (comboBox == null)
            {
                return;
            }
            // comboBox.ItemsSource reads back the value that was just stored, not the old one.
            comboBox.CheckableCombo.ItemsSource = comboBox.ItemsSource;
        }
        #endregion
        #region Text
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(AccountComboBox),
            new FrameworkPropertyMetadata("",
                new PropertyChangedCallback(TextPropertyChangedCallback))
            );
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        private static void TextPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
        }
        #endregion

        #region DefaultText

        public static readonly DependencyProperty DefaultTextProperty =
            DependencyProperty.Register("DefaultText", typeof(string), typeof(AccountComboBox),
            new UIPropertyMetadata(string.Empty)
            );

        public string DefaultText
        {
            get
            {
                return (string)GetValue(DefaultTextProperty);
            }
            set
            {
                SetValue(DefaultTextProperty, value);
            }
        }
        #endregion

        public delegate void ComboxHeand(object sender, EventArgs e);
        public event ComboxHeand UserControlComBoxClick;
        /// <summary>
        /// SetText rebuilds this list on every change, in ItemsSource order rather than click
        /// order.
        /// </summary>
        public List<VellaTro.tdcore.FutTradeAccount> SelectedList = new List<VellaTro.tdcore.FutTradeAccount>();

        /// <summary>
        /// CheckBox单击事件
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is CheckBox))
            {
                return;
            }

            // IsChecked is bound TwoWay to IsSelect, and a check box toggles before raising Click,
            // so IsSelect already holds the new state when SetText reads it.
            SetText();
            if (UserControlComBoxClick != null)
            {
                UserControlComBoxClick(sender, new EventArgs());
            }
        }
        private void SetText()
        {
            // Text is emptied first, so the length check below puts a separator only between
            // names: checking A1 then B2 gives "A1 | B2". ItemsSource must not be null here,
            // because the loop enumerates it.
            Text = "";
            SelectedList.Clear();
            foreach (var item in ItemsSource)
            {
                if (item.IsSelect)
                {
                    if (Text.Length > 0)
                    {
                        Text += " | ";
                    }
                    Text += item.Name;
                    SelectedList.Add(item.Key);
                }
            }

            // With no box checked, Text becomes DefaultText, which is empty unless it has been
            // set.
            if (string.IsNullOrEmpty(this.Text))
            {
                Text = this.DefaultText;
            }
        }

        private void CheckableCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }

    /// <summary>
    /// Row model shared by AccountComboBox and TradeAccountComboBox: Name is the shown text, Key
    /// the account and IsSelect the check state. It raises no change notifications, so setting
    /// IsSelect in code does not update a check box that is already shown.
    /// </summary>
    public class AccountComboItem
    {
        /// <summary>
        /// 键
        /// </summary>
        private VellaTro.tdcore.FutTradeAccount key;
        public VellaTro.tdcore.FutTradeAccount Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }

        /// <summary>
        /// 名字
        /// </summary>
        private string name;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// 是否被选择
        /// </summary>
        private bool isSelect = false;
        public bool IsSelect
        {
            get
            {
                return isSelect;
            }
            set
            {
                isSelect = value;
            }
        }
    }

}
