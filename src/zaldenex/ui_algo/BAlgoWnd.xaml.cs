/*
 * Edits one UIBAlgo record for a single account. The record holds a total volume, a per-order
 * maximum, an execution price range and a cancel price range. The constructor chosen sets the
 * mode: a blank new record, an edit or template of an existing record, or a read-only view. Every
 * constructor runs init to fill the instrument list before loadUI picks an instrument from it.
 * loadUI copies a record into the controls. Button_Submit builds a fresh UIBAlgo from the
 * controls, checks it, and passes it to AlgoManager.Get(m_accId) as a create or an update,
 * depending on m_isCreateModel and m_algoId.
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
    /// Interaction logic for BAlgoWnd.xaml
    /// </summary>
    public partial class BAlgoWnd
    {
        /// <summary>
        /// The edit and read-only constructors pass this to Helper.GetTitle instead of using it
        /// directly.
        /// </summary>
        public static string WND_TITLE = "拆分下单";
        private string m_accId;
        /// <summary>
        /// Makes Button_Submit call CreateAlgo instead of UpdateAlgo. It stays true only for the
        /// account constructor and for the edit constructor called with isCreated true.
        /// </summary>
        private bool m_isCreateModel = true;
        /// <summary>
        /// SetID receives this value before UpdateAlgo. It stays 0 whenever the window creates a
        /// new record.
        /// </summary>
        private long m_algoId = 0;

        // 新建
        public BAlgoWnd(string accId)
        {
            // Opens a blank form; callers can preselect an instrument afterwards with setCode.
            m_accId = accId;
            InitializeComponent();
            this.Title = WND_TITLE;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            // init has to follow InitializeComponent, because CodesComboBox only exists once the
            // XAML is loaded.
            init();
        }

        // 修改
        public BAlgoWnd(bool isCreated, UIBAlgo algo)
        {
            InitializeComponent();
            this.Title = Helper.GetTitle(isCreated, algo, WND_TITLE);
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            // init runs before loadUI so the instrument that findInst returns can be matched
            // against the filled list.
            init();
            m_isCreateModel = isCreated;
            m_accId = algo.AccId;
            // When isCreated is true, the existing record is only a template: m_algoId stays 0 and
            // submitting creates a new record.
            if (!isCreated)
            {
                m_algoId = algo.AlgoId;
            }
            loadUI(algo);

            if(!isCreated)
            {
                // Once the record exists, its instrument is locked; turning off hit testing also
                // blocks the mouse from opening the drop-down.
                CodesComboBox.IsEditable = false;
                CodesComboBox.IsHitTestVisible = false;
                
            }
        }

        //只读
        public BAlgoWnd(UIBAlgo algo)
        {
            InitializeComponent();
            this.Title = Helper.GetTitle(algo, WND_TITLE);
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            init();
            // The read-only view still loads the record, then disables every input and the submit
            // button, so nothing can be saved from it.
            m_isCreateModel = false;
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
            OpenVolume.IsEnabled = false;
            ExecBeginPrice.IsEnabled = false;
            ExecEndPrice.IsEnabled = false;
            CancelBeginPrice.IsEnabled = false;
            CancelEndPrice.IsEnabled = false;
            PriceTypeComboBox.IsEnabled = false;
            PriceTypeVaule.IsEnabled = false;
            OrderMaxVolume.IsEnabled = false;
            OrderTimeout.IsEnabled = false;
            BtnSubmit.IsEnabled = false;
        }

        public void init()
        {
            Helper.setInputLanguage();

            // The trade instrument list is copied into a new List for the combo box, which shows
            // each item's code and uses exchId as the selected value.
            List<UIInstrumentData> instList = new List<UIInstrumentData>();
            foreach(UIInstrumentData item in SystemData.Current.getTradeInstList())
            {
                instList.Add(item);
            }

            CodesComboBox.SelectedValuePath = "exchId";
            CodesComboBox.DisplayMemberPath = "code";
            CodesComboBox.ItemsSource = instList;
        }

        public void setCode(string code)
        {
           // Whatever findInst returns becomes the selection, and Button_Submit refuses to go on
           // while the selection is null.
           CodesComboBox.SelectedItem = SystemData.Current.findInst(code);
        }

        private void PriceTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while the XAML is still loading, before the label and
            // value box exist, so the handler waits until both are created.
            if (PriceTypeUnitLabel == null || PriceTypeVaule == null)
            {
                return;
            }

            // Index 0 shows the value box with no unit, index 2 hides it, and every other index
            // shows it with the unit 点.
            if (PriceTypeComboBox.SelectedIndex == 0)
            {
                PriceTypeUnitLabel.Content = "";
                PriceTypeVaule.Visibility = Visibility.Visible;
            }
            else if (PriceTypeComboBox.SelectedIndex == 2)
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

        private void loadUI(UIBAlgo algo)
        {
            CodesComboBox.SelectedItem = SystemData.Current.findInst(algo.Code);
            if(algo.IsBuy)
            {
                BuyButton.IsChecked = true;
            }else
            {
                SellButton.IsChecked = true;
            }

            // Raw 0, 1 and 2 are compared here, while Button_Submit writes ZFOffsetFlag members;
            // any other value leaves all three buttons untouched.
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

            OpenVolume.Text = algo.Vol.ToString();
            ExecBeginPrice.Text = algo.ExecPriceFrom.ToString();
            ExecEndPrice.Text = algo.ExecPriceTo.ToString();
            CancelBeginPrice.Text = algo.StopPriceFrom.ToString();
            CancelEndPrice.Text = algo.StopPriceTo.ToString();

            // The price type is restored by position, but Button_Submit reads the item's Tag, so a
            // record only round-trips when every item's Tag equals its index.
            PriceTypeComboBox.SelectedIndex = algo.OrderPriceType;
            PriceTypeVaule.Text = algo.OrderPriceValue.ToString();
            OrderMaxVolume.Text = algo.OrderMaxVol.ToString();
            OrderTimeout.Text = algo.OrderTimeout.ToString();
        }

        private void Button_Submit(object sender, RoutedEventArgs e)
        {
            // This check comes before the try block so a missing instrument gets its own message
            // instead of the generic input error.
            if (CodesComboBox.SelectedItem == null)
            {
                Helper.showErrorMsg("请选择合约");
                return;
            }

            // Any exception raised inside this block, from a conversion, the cast of the price
            // type item, or the save itself, is shown as 输入错误 with its message, and the window
            // stays open.
            try
            {
                UIInstrumentData inst = (UIInstrumentData)CodesComboBox.SelectedItem;
                UIBAlgo algo = new UIBAlgo();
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
                
                algo.Vol = Helper.toInt(OpenVolume.Text);
                algo.ExecPriceFrom = Helper.toDouble(ExecBeginPrice.Text);
                algo.ExecPriceTo = Helper.toDouble(ExecEndPrice.Text);
                algo.StopPriceFrom = Helper.toDouble(CancelBeginPrice.Text);
                algo.StopPriceTo = Helper.toDouble(CancelEndPrice.Text);
                algo.OrderPriceType = Helper.toInt(((ComboBoxItem)PriceTypeComboBox.SelectedItem).Tag.ToString());
                algo.OrderPriceValue = Helper.toDouble(PriceTypeVaule.Text);
                algo.OrderMaxVol = Helper.toInt(OrderMaxVolume.Text);
                algo.OrderTimeout = Helper.toInt(OrderTimeout.Text);
                // Even an update rebuilds the record from scratch, with the current time as
                // CreateSec, UpdateSec 0 and the ALGO_INIT status.
                algo.CreateSec = Helper.getCurrentSec();
                algo.UpdateSec = 0;
                algo.Status = (byte)VellaTro.dll.AlgoStatus.ALGO_INIT;

                // Example: a volume of 5 with at most 10 per order is rejected as 委托数(10) >
                // 执行数(5). Equal values pass. Nothing is saved yet at this point.
                if (algo.OrderMaxVol > algo.Vol)
                {
                    Helper.showErrorMsg(string.Format("委托数({0}) > 执行数({1}).", algo.OrderMaxVol, algo.Vol));
                    return;
                }

                // A range counts as set only when both ends are non-zero. From 3500 to 3600 gives
                // "3500 < 当前价 < 3600", while a 0 at either end gives an empty string.
                algo.ExecCondition = (algo.ExecPriceFrom == 0 || algo.ExecPriceTo == 0) ? "" :
                                    string.Format("{0} < 当前价 < {1}", algo.ExecPriceFrom, algo.ExecPriceTo);
                algo.CancelCondition = (algo.StopPriceFrom == 0 || algo.StopPriceTo == 0) ? "" :
                                    string.Format("{0} < 当前价 < {1}", algo.StopPriceFrom, algo.StopPriceTo);

                //保存数据
                if (m_isCreateModel)
                {
                    AlgoManager.Get(m_accId).CreateAlgo(algo);
                }
                else
                {
                    // The id is set only on this path, so the update targets the record this
                    // window was opened with.
                    algo.SetID(m_algoId);
                    AlgoManager.Get(m_accId).UpdateAlgo(algo);
                }
                // The window closes only after a successful save; every error path returns earlier
                // and leaves it open.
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
    }
}
