/*
 * Edits one UICAlgo record for a single account. The record holds a volume worked as orders no
 * larger than a per-order maximum, a trigger condition taken from the PriceCondPanel control, and
 * the values entered in MoveStartPrice and MoveBackPick. Its three constructors give a blank new
 * record, an edit or template of an existing record, and a read-only view. init fills the
 * instrument list, loadUI copies a record into the controls, and Button_Submit builds a fresh
 * UICAlgo, checks the per-order maximum against the volume, and sends it to
 * AlgoManager.Get(m_accId) as a create or an update. The trigger is stored as four panel
 * properties, not as composed condition text.
 */
using VellaTro;
using VellaTro.tdcore;
using VellaTro.tdcore.algo;
using VellaTro.utility;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using VellaTro.tdcore.algo.model;

namespace zaldenex.ui_algo
{
    /// <summary>
    /// Interaction logic for CAlgoWnd.xaml
    /// </summary>
    public partial class CAlgoWnd
    {
        /// <summary>
        /// The other constructors pass this default title through Helper.GetTitle.
        /// </summary>
        public static string WND_TITLE = "移动下单";
        private string m_accId;
        /// <summary>
        /// Makes Button_Submit choose CreateAlgo over UpdateAlgo. It stays true for the account
        /// constructor and for the edit constructor with isCreated true.
        /// </summary>
        private bool m_isCreateModel = true;
        /// <summary>
        /// Passed to SetID before UpdateAlgo; stays 0 when a new record is being created.
        /// </summary>
        private long m_algoId = 0;

        public CAlgoWnd(string accId)
        {
            InitializeComponent();
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            // init only fills the instrument list and does not read m_accId, so the account can be
            // set after it.
            init();

            this.Title = WND_TITLE;
            m_accId = accId;
        }

        public CAlgoWnd(bool isCreated, UICAlgo algo)
        {
            InitializeComponent();
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            // init has to fill the list before loadUI selects the record's instrument in it.
            init();

            this.Title = Helper.GetTitle(isCreated, algo, WND_TITLE);
            m_isCreateModel = isCreated;
            m_accId = algo.AccId;
            // With isCreated true, the given record is a template: no id is kept, and submitting
            // creates a new record.
            if (!isCreated)
            {
                m_algoId = algo.AlgoId;
            }

            loadUI(algo);

            // 新建以外时禁用修改
            if (!isCreated)
            {
                // An existing record keeps its instrument; without hit testing, the mouse cannot
                // open the drop-down either.
                CodesComboBox.IsEditable = false;
                CodesComboBox.IsHitTestVisible = false;
            }
        }

        //只读
        public CAlgoWnd(UICAlgo algo)
        {
            InitializeComponent();
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            init();

            // The read-only view loads the record, then disables every input, including the
            // condition panel, and the submit button.
            m_isCreateModel = false;

            this.Title = Helper.GetTitle(algo, WND_TITLE);
            m_accId = algo.AccId;
            m_algoId = algo.AlgoId;
            loadUI(algo);
            // 重载时禁用修改
            CodesComboBox.IsEditable = false;
            CodesComboBox.IsHitTestVisible = false;
            BuyButton.IsEnabled = false;
            SellButton.IsEnabled = false;
            OpenButton.IsEnabled = false;
            CloseButton.IsEnabled = false;
            CloseTodayButton.IsEnabled = false;
            ExecVolume.IsEnabled = false;
            // The panel disables its own inner controls through Disabled instead of IsEnabled.
            PriceCondPanel.Disabled();
            MoveStartPrice.IsEnabled = false;
            MoveBackPick.IsEnabled = false;
            PriceTypeComboBox.IsEnabled = false;
            PriceTypeVaule.IsEnabled = false;
            OrderMaxVolume.IsEnabled = false;
            OrderTimeout.IsEnabled = false;
            BtnSubmit.IsEnabled = false;

        }

        public void init()
        {
            Helper.setInputLanguage();

            // The combo box gets its own copy of the trade instrument list, shows each item's code
            // and uses exchId as the selected value.
            List<UIInstrumentData> instList = new List<UIInstrumentData>();
            foreach (UIInstrumentData item in SystemData.Current.getTradeInstList())
            {
                instList.Add(item);
            }

            CodesComboBox.SelectedValuePath = "exchId";
            CodesComboBox.DisplayMemberPath = "code";
            CodesComboBox.ItemsSource = instList;
        }

        private void loadUI(UICAlgo algo)
        {
            // If findInst finds nothing, the selection stays null, and Button_Submit stops with
            // 请选择合约.
            CodesComboBox.SelectedItem = SystemData.Current.findInst(algo.Code);

            if (algo.IsBuy)
            {
                BuyButton.IsChecked = true;
            }
            else
            {
                SellButton.IsChecked = true;
            }

            // Raw 0, 1 and 2 are matched here, while Button_Submit writes ZFOffsetFlag members;
            // any other value checks none of the three buttons.
            if (algo.OffsetFlag == 0)
            {
                OpenButton.IsChecked = true;
            }
            else if (algo.OffsetFlag == 1)
            {
                CloseButton.IsChecked = true;
            }
            else if (algo.OffsetFlag == 2)
            {
                CloseTodayButton.IsChecked = true;
            }

            ExecVolume.Text = algo.Vol.ToString();
            // The trigger condition lives in PriceCondPanel as four properties, copied one to one
            // here and back again in Button_Submit.
            PriceCondPanel.CondDirect = algo.ExecLimitDirect;
            PriceCondPanel.PriceType = algo.ExecPriceType;
            PriceCondPanel.PriceValue = algo.ExecPriceValue;
            PriceCondPanel.PriceUnit = algo.ExecPriceUnit;
            MoveStartPrice.Text = algo.ExecProposedPrice.ToString();
            MoveBackPick.Text = algo.ExecProposedBackPricePick.ToString();
            // Restored by index but read back through the item's Tag, so a record round-trips only
            // when each Tag equals its position.
            PriceTypeComboBox.SelectedIndex = algo.OrderPriceType;
            PriceTypeVaule.Text = algo.OrderPriceValue.ToString();
            OrderMaxVolume.Text = algo.OrderMaxVol.ToString();
            OrderTimeout.Text = algo.OrderTimeout.ToString();
        }

        public void setCode(string code)
        {
            CodesComboBox.SelectedItem = SystemData.Current.findInst(code);
        }

        private void Button_Submit(object sender, RoutedEventArgs e)
        {
            // Checked outside the try block so that a missing instrument gets its own message.
            if (CodesComboBox.SelectedItem == null)
            {
                Helper.showErrorMsg("请选择合约");
                return;
            }

            // Any exception thrown in this block, from a conversion, the ComboBoxItem cast or the
            // save, is shown as 输入错误 with its message, and the window stays open.
            try
            {
                UIInstrumentData inst = (UIInstrumentData)CodesComboBox.SelectedItem;
                UICAlgo algo = new UICAlgo();
                algo.AccId = m_accId;
                algo.ExchId = inst.exchId;
                algo.Code = inst.code;
                algo.IsBuy = BuyButton.IsChecked == true ? true : false;
                if (OpenButton.IsChecked == true)
                {
                    algo.OffsetFlag = (byte)ZFOffsetFlag.ZF_OFS_OPEN;
                }
                else if (CloseButton.IsChecked == true)
                {
                    algo.OffsetFlag = (byte)ZFOffsetFlag.ZF_OFS_CLOSE;
                }
                else if (CloseTodayButton.IsChecked == true)
                {
                    algo.OffsetFlag = (byte)ZFOffsetFlag.ZF_OFS_CLOSE_TODAY;
                }

                algo.Vol = Helper.toInt(ExecVolume.Text);
                algo.OrderPriceType = Helper.toInt(((ComboBoxItem)PriceTypeComboBox.SelectedItem).Tag.ToString());
                algo.OrderPriceValue = Helper.toDouble(PriceTypeVaule.Text);
                algo.OrderMaxVol = Helper.toInt(OrderMaxVolume.Text);
                algo.OrderTimeout = Helper.toInt(OrderTimeout.Text);
                algo.ExecLimitDirect = PriceCondPanel.CondDirect;
                algo.ExecPriceType = PriceCondPanel.PriceType;
                algo.ExecPriceValue = PriceCondPanel.PriceValue;
                algo.ExecPriceUnit = PriceCondPanel.PriceUnit;
                algo.ExecProposedPrice = Helper.toDouble(MoveStartPrice.Text);
                // MoveBackPick is read as an integer, while MoveStartPrice is read as a double.
                algo.ExecProposedBackPricePick = Helper.toInt(MoveBackPick.Text);
                // An update is also rebuilt from scratch, with the current CreateSec, UpdateSec 0
                // and ALGO_INIT status.
                algo.CreateSec = Helper.getCurrentSec();
                algo.UpdateSec = 0;
                algo.Status = (byte)VellaTro.dll.AlgoStatus.ALGO_INIT;

                // Example: a volume of 8 with at most 20 per order fails as 委托数(20) > 执行数(8).
                // Equal values are allowed, and nothing has been saved yet.
                if (algo.OrderMaxVol > algo.Vol)
                {
                    Helper.showErrorMsg(string.Format("委托数({0}) > 执行数({1}).", algo.OrderMaxVol, algo.Vol));
                    return;
                }

                //保存数据
                if (m_isCreateModel)
                {
                    AlgoManager.Get(m_accId).CreateAlgo(algo);
                }
                else
                {
                    // Only updates carry the id, so the stored record opened in this window is the
                    // one replaced.
                    algo.SetID(m_algoId);
                    AlgoManager.Get(m_accId).UpdateAlgo(algo);
                }

                // Reached only after a successful save; every failure returns earlier with the
                // window still open.
                this.Close();
            }
            catch (Exception ex)
            {
                Helper.showErrorMsg(string.Format("输入错误,{0}", ex.Message));
                return;
            }
        }

        private void Button_Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void PriceTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged may fire during XAML loading, before these two elements exist, so
            // the handler does nothing until both are created.
            if (PriceTypeUnitLabel == null || PriceTypeVaule == null)
            {
                return;
            }

            // Index 0 shows the value box with no unit, index 2 hides it, and any other index
            // shows it with the unit 点.
            if (PriceTypeComboBox.SelectedIndex == 0)
            {
                PriceTypeUnitLabel.Content = "";
                PriceTypeVaule.Visibility = Visibility.Visible;
            }else if (PriceTypeComboBox.SelectedIndex == 2)
            {
                PriceTypeUnitLabel.Content = "";
                PriceTypeVaule.Visibility = Visibility.Hidden;
            }
            else
            {
                PriceTypeUnitLabel.Content = "点";
                PriceTypeVaule.Visibility = Visibility.Visible;
            }
        }

    
        private void OnAbout(object sender, RoutedEventArgs e)
        {
            // Opens the help page c_algo.htm in AlgoAboutWnd.
            AlgoAboutWnd.ShowWnd("c_algo.htm");
        }

        private void BuyButton_Click(object sender, RoutedEventArgs e)
        {
            // A click on Buy selects index 1 of MoveDirectComboBox, and a click on Sell selects
            // index 0 (below).
            MoveDirectComboBox.SelectedIndex = 1;
        }

        private void SellButton_Click(object sender, RoutedEventArgs e)
        {
            MoveDirectComboBox.SelectedIndex = 0;
        }
    }
}
