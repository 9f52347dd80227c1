/*
 * A WPF window that creates, edits or shows a trace algo for one account. Its three constructors
 * choose the mode: a blank form for a new algo, a prefilled form that creates or edits, or a
 * read-only view. loadUI copies an existing UITraceAlgo into the input controls. Button_Submit
 * reads the controls into a new UITraceAlgo, checks it, and passes it to the account's AlgoManager
 * as a create or an update, using the stored m_accId, m_isCreateModel and m_algoId.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using VellaTro.utility;
using VellaTro.tdcore;

namespace zaldenex.ui_algo
{
    /// <summary>
    /// TraceAlgoWnd.xaml 的交互逻辑
    /// </summary>
    public partial class TraceAlgoWnd 
    {
        /// <summary>
        /// Blank-form constructor. m_isCreateModel keeps its default of true and m_algoId stays 0,
        /// so submitting creates a new algo; the instrument is picked by the user or set through
        /// setCode.
        /// </summary>
        public TraceAlgoWnd(string accId)
        {
            InitializeComponent();

            this.Title = WND_TITLE;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            init();
            m_accId = accId;
        }
        /// <summary>
        /// When isCreated is true, the prefilled values are submitted as a new algo. When it is
        /// false, the stored AlgoId is kept so submit updates that algo.
        /// </summary>
        public TraceAlgoWnd(bool isCreated, UITraceAlgo algo)
        {
            InitializeComponent();

            this.Title = Helper.GetTitle(isCreated,algo, WND_TITLE);
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            init();

            m_isCreateModel = isCreated;
            m_accId = algo.AccId;

            if (!isCreated)
            {
                m_algoId = algo.AlgoId;
            }

            loadUI(algo);

            if (!isCreated)
            {
                //组合合约不可修改
                CodesComboBox.IsEditable = false;
                // Turning off hit testing blocks mouse input, so the dropdown cannot be opened.
                // Together with IsEditable false, an update keeps the original instrument.
                CodesComboBox.IsHitTestVisible = false;
            }
        }

        /// <summary>
        /// Read-only view: every input and BtnSubmit are disabled after loading, so Button_Submit
        /// cannot run from this window.
        /// </summary>
        public TraceAlgoWnd(UITraceAlgo algo)
        {
            InitializeComponent();

            this.Title = Helper.GetTitle(algo, WND_TITLE);
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            init();

            m_isCreateModel = false;
            m_accId = algo.AccId;
            m_algoId = algo.AlgoId;

            loadUI(algo);

            //组合合约不可修改
            CodesComboBox.IsEditable = false;
            CodesComboBox.IsHitTestVisible = false;

            BuyButton.IsEnabled = false;
            SellButton.IsEnabled = false;
            OpenVolume.IsEnabled = false;
            OpenBeginPrice.IsEnabled = false;
            OpenEndPrice.IsEnabled = false;
            StopProfitPoint.IsEnabled = false;
            StopLossPoint.IsEnabled = false;

            MoveProfitPoint.IsEnabled = false;
            SaveProfitPoint.IsEnabled = false;
            MaxSaveDistance.IsEnabled = false;

            PriceTypeComboBox.IsEnabled = false;
            PriceTypeVaule.IsEnabled = false;
            OrderMaxVolume.IsEnabled = false;
            OrderTimeout.IsEnabled = false;

            BtnSubmit.IsEnabled = false;
        }

        /// <summary>
        /// Fills each control with the algo's stored value using ToString. The instrument is looked
        /// up by code through SystemData.
        /// </summary>
        void loadUI(UITraceAlgo algo)
        {
            CodesComboBox.Instrument = SystemData.Current.findInst(algo.Code);

            if (algo.IsBuy)
            {
                BuyButton.IsChecked = true;
            }
            else
            {
                SellButton.IsChecked = true;
            }

            OpenVolume.Text = algo.Vol.ToString();

            OpenBeginPrice.Text = algo.OpenPriceFrom.ToString();
            OpenEndPrice.Text = algo.OpenPriceTo.ToString();

            StopProfitPoint.Text = algo.StopProfitPoint.ToString();
            StopLossPoint.Text = algo.StopLossPoint.ToString();

            MoveProfitPoint.Text = algo.MoveProfitPoint.ToString();
            SaveProfitPoint.Text = algo.SaveProfitPoint.ToString();
            MaxSaveDistance.Text = algo.MaxSaveDistance.ToString();

            // The stored price type is used as the item index here, but Button_Submit reads the
            // selected item's Tag. The value survives a round trip only when each item's Tag
            // equals its index. Setting SelectedIndex also fires
            // PriceTypeComboBox_SelectionChanged.
            PriceTypeComboBox.SelectedIndex = algo.OrderPriceType;
            PriceTypeVaule.Text = algo.OrderPriceValue.ToString();

            OrderMaxVolume.Text = algo.OrderMaxVol.ToString();
            OrderTimeout.Text = algo.OrderTimeout.ToString();
        }

        /// <summary>
        /// Must run after InitializeComponent, because it uses the named CodesComboBox.
        /// </summary>
        public void init()
        {
            CodesComboBox.Init();
        }
        public void setCode(string code)
        {
            CodesComboBox.Instrument = SystemData.Current.findInst(code);
        }

        /// <summary>
        /// A missing instrument is rejected before any parsing, and the window stays open.
        /// </summary>
        void Button_Submit(object sender, RoutedEventArgs e)
        {
            if (CodesComboBox.Instrument == null)
            {
                Helper.showErrorMsg("请选择合约");
                return;
            }

            try
            {
                UIInstrumentData data = CodesComboBox.Instrument;
                UITraceAlgo algo = new UITraceAlgo();
                algo.AccId       = m_accId;
                algo.ExchId      = data.exchId;
                algo.Code        = data.code;
                // IsChecked is a nullable bool, so a null value counts as a sell.
                algo.IsBuy       = BuyButton.IsChecked == true;
                algo.Vol         = Helper.toInt(OpenVolume.Text);
                algo.OpenPriceFrom = Helper.toDouble(OpenBeginPrice.Text);
                algo.OpenPriceTo = Helper.toDouble(OpenEndPrice.Text);
                algo.StopProfitPoint = Helper.toInt(StopProfitPoint.Text);
                algo.StopLossPoint = Helper.toInt(StopLossPoint.Text);
                algo.MoveProfitPoint = Helper.toInt(MoveProfitPoint.Text);
                algo.SaveProfitPoint = Helper.toInt(SaveProfitPoint.Text);
                algo.MaxSaveDistance = Helper.toInt(MaxSaveDistance.Text);
                // If nothing is selected, the as-cast yields null and the exception lands in the
                // catch below.
                algo.OrderPriceType = Helper.toInt((PriceTypeComboBox.SelectedItem as ComboBoxItem).Tag.ToString());
                algo.OrderPriceValue = Helper.toDouble(PriceTypeVaule.Text);
                algo.OrderMaxVol = Helper.toInt(OrderMaxVolume.Text);
                algo.OrderTimeout= Helper.toInt(OrderTimeout.Text);
                // Each submit stamps a fresh creation time and resets UpdateSec and Status to 0,
                // for updates as well as creates.
                algo.CreateSec   = Helper.getCurrentSec();
                algo.UpdateSec   = 0;
                algo.Status      = 0;

                // For example, OrderMaxVol 5 with Vol 3 shows an error and returns without
                // closing, so the user can correct it.
                if (algo.OrderMaxVol > algo.Vol)
                {
                    Helper.showErrorMsg(string.Format("委托数({0}) > 执行数({1}).", algo.OrderMaxVol, algo.Vol));
                    return;
                }

                if (m_isCreateModel)
                {
                    VellaTro.tdcore.algo.AlgoManager.Get(m_accId).CreateAlgo(algo);
                }
                else
                {
                    // The new object receives the stored id, so UpdateAlgo targets the existing
                    // algo rather than adding one.
                    algo.SetID(m_algoId);

                    VellaTro.tdcore.algo.AlgoManager.Get(m_accId).UpdateAlgo(algo);
                }

                // Reached only after the create or update call returns without throwing.
                Close();
            }
            catch (Exception e3)
            {

                // Any exception while reading fields or calling AlgoManager is shown with its
                // message, and the window stays open.
                Helper.showErrorMsg(string.Format("输入错误,{0}", e3.Message));
            }
        }

        void Button_Cancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void PriceTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler can fire while InitializeComponent is still running, before these named
            // elements are assigned.
            if (PriceTypeUnitLabel == null || PriceTypeVaule == null) return;

            // Only index 2 hides the value box. Indices 0 and 2 clear the unit label, and every
            // other index shows the label text and the box.
            if (PriceTypeComboBox.SelectedIndex == 0)
            {
                //对价
                PriceTypeUnitLabel.Content = "";
                PriceTypeVaule.Visibility = System.Windows.Visibility.Visible;
            }
            else if (PriceTypeComboBox.SelectedIndex == 2)
            {
                //最新价
                PriceTypeUnitLabel.Content = "";
                PriceTypeVaule.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                //挂单价
                PriceTypeUnitLabel.Content = "点";
                PriceTypeVaule.Visibility = System.Windows.Visibility.Visible;
            }
        }
     
        /// <summary>
        /// Account the algo belongs to; it also selects which AlgoManager receives the submit.
        /// </summary>
        private string   m_accId;
        /// <summary>
        /// True means submit creates a new algo; false means submit updates the algo with m_algoId.
        /// </summary>
        private bool     m_isCreateModel = true;
        private long     m_algoId;

        /// <summary>
        /// Default title, passed to Helper.GetTitle by the constructors that take an algo.
        /// </summary>
        public static string WND_TITLE = "趋势下单";

    }
}
