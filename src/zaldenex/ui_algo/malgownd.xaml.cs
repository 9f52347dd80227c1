/*
 * Builds, edits and submits a two-leg spread order for one account, using a window whose inputs
 * map onto the fields of a UIMAlgo. Every constructor first fills both instrument lists through
 * init. The editing constructors then copy an existing algo into the controls with loadUI. Picking
 * an instrument in either list runs ChangedCode, which swaps that leg's market subscriber and
 * keeps the live price difference (leg one minus leg two) current. Submitting reads the controls
 * back into a new UIMAlgo and passes it to the account's AlgoManager, which creates it or updates
 * it by the kept id.
 */
namespace zaldenex.ui_algo
{
    using VellaTro.dll;
    using VellaTro.tdcore;
    using VellaTro.tdcore.algo;
    using VellaTro.tdcore.algo.model;
    using VellaTro.utility;

    using MahApps.Metro.Controls;

    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    public partial class MAlgoWnd : MetroWindow
    {
        public static string WND_TITLE = "套利下单";
        
        /// <summary>
        /// Chooses between CreateAlgo and UpdateAlgo on submit; it stays true unless a constructor
        /// loads an algo for editing.
        /// </summary>
        private bool m_isCreateModel = true;
        private string m_accId ;
         /// <summary>
         /// Id of the algo being edited; it stays 0 in create mode, where submit never reads it.
         /// </summary>
         private long m_algoId;
        /// <summary>
        /// Latest price per leg, index 0 for the first list and 1 for the second; 0 means no price
        /// has arrived yet for the current code.
        /// </summary>
        private double[] m_lastPrice = new double[2];
        /// <summary>
        /// Live market subscriber per leg, indexed like the prices; null while that leg has no
        /// instrument.
        /// </summary>
        private MarketSubscriber[] m_codeUnit = new MarketSubscriber[2];

//新建
        public MAlgoWnd(string accId)
        {
            // This constructor leaves m_isCreateModel at true, so submit creates a brand new algo.
            m_accId = accId;
            InitializeComponent();
            this.Title = WND_TITLE;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            init();
        }

        //修改
        public MAlgoWnd(bool isCreated, UIMAlgo algo)
        {
            InitializeComponent();
            this.Title = Helper.GetTitle(isCreated, algo, WND_TITLE);
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            // init must run before loadUI, because a list can only select an instrument once its
            // items are set.
            init();

            m_isCreateModel =isCreated;
            m_accId = algo.AccId;
            // When isCreated is true the id is not kept, so the loaded values only prefill the
            // form and submit creates a separate algo.
            if (!isCreated)
            {
                m_algoId = algo.AlgoId;
            }

            loadUI(algo);
        }

        public MAlgoWnd(UIMAlgo algo)
        {
            InitializeComponent();
            this.Title = Helper.GetTitle(algo, WND_TITLE);
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            init();

            m_isCreateModel = false;
            m_accId = algo.AccId;
            m_algoId = algo.AlgoId;
            loadUI(algo);

            // Every input is enabled, but the submit button starts disabled.
            ExecCondComboBox.IsEnabled = true;
            ExecPriceDiff.IsEnabled = true;
            PriceTypeComboBox.IsEnabled = true;
            PriceTypeVaule.IsEnabled = true;
            OrderTimeout.IsEnabled = true;
            OpenButton.IsEnabled = true;
            CloseButton.IsEnabled = true;
            CloseTodayButton.IsEnabled = true;
            CodesComboBox1.IsEnabled = true;
            BuyButton1.IsEnabled = true;
            SellButton1.IsEnabled = true;
            ExecVolume1.IsEnabled = true;
            CodesComboBox2.IsEnabled = true;
            BuyButton2.IsEnabled = true;
            SellButton2.IsEnabled = true;
            ExecVolume2.IsEnabled = true;
            BtnSubmit.IsEnabled = false;

        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Releases each leg's subscriber; slots that never received an instrument are null and
            // are skipped.
            if (m_codeUnit[0] != null)
            {
                m_codeUnit[0].Dispose();
            }
            if(m_codeUnit[1] != null)
            {
                m_codeUnit[1].Dispose();
            }
        }

        private void loadUI(UIMAlgo algo)
        {
            // Index 1 of the condition list means greater-than and index 0 means less-than,
            // matching how submit sets ExecCondGT.
            ExecCondComboBox.SelectedIndex = algo.ExecCondGT ? 1 : 0;
            ExecPriceDiff.Text = algo.ExecPriceDiff.ToString();
            // The stored type is used here as a list index, while submit reads the selected item's
            // Tag, so load and save agree only while each item's Tag equals its position.
            PriceTypeComboBox.SelectedIndex = algo.OrderPriceType;
            PriceTypeVaule.Text = algo.OrderPriceValue.ToString();
            OrderTimeout.Text = algo.OrderTimeout.ToString();

            // Offset flags 0, 1 and 2 check the open, close and close-today buttons; any other
            // value leaves all three unchecked.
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

            // Setting the selection fires the list's selection handler, which starts the live
            // price subscription for this leg.
            CodesComboBox1.SelectedItem = SystemData.Current.findInst(algo.Product1.Code);
            if (algo.Product1.IsBuy)
            {
                BuyButton1.IsChecked = true;
            }
            else
            {
                SellButton1.IsChecked = true;
            }
            ExecVolume1.Text = algo.Product1.ExecVolume.ToString();

            CodesComboBox2.SelectedItem = SystemData.Current.findInst(algo.Product2.Code);
            if (algo.Product2.IsBuy)
            {
                BuyButton2.IsChecked = true;
            }
            else
            {
                SellButton2.IsChecked = true;
            }
            ExecVolume2.Text = algo.Product2.ExecVolume.ToString();
        }

        /// <summary>
        /// Both lists share one copy of the tradable instruments, displayed by code with the
        /// exchange id as the selected value.
        /// </summary>
        public void init()
        {
            Helper.setInputLanguage();

            List<UIInstrumentData> tradeInstruments = new List<UIInstrumentData>();
            foreach( UIInstrumentData item in SystemData.Current.getTradeInstList())
            {
                tradeInstruments.Add(item);
            }
            CodesComboBox1.SelectedValuePath = "exchId";
            CodesComboBox1.DisplayMemberPath = "code";
            CodesComboBox1.ItemsSource = tradeInstruments;
            CodesComboBox2.SelectedValuePath = "exchId";
            CodesComboBox2.DisplayMemberPath = "code";
            CodesComboBox2.ItemsSource = tradeInstruments;
        }

        /// <summary>
        /// Preselects the first leg; like a user choice, this starts its subscription through the
        /// selection handler.
        /// </summary>
        public void setCode(string code)
        {
            CodesComboBox1.SelectedItem = SystemData.Current.findInst(code);
        }

        public void setCode2(string code)
        {
            CodesComboBox2.SelectedItem = SystemData.Current.findInst(code);
        }

        private void showPriceDiffInfo()
        {
            // A difference is shown only once both legs have a positive price; otherwise the
            // previous text stays on screen.
            if (m_lastPrice[0] > 0 && m_lastPrice[1] > 0)
            {
                // Truncates toward zero to four decimals: 3512.123456 becomes 35121234.56, the
                // cast drops it to 35121234, and the division gives 3512.1234.
                double lastPrice1 = (long)(m_lastPrice[0]*10000)/10000.0;
                double lastPrice2 = (long)(m_lastPrice[1] * 10000) / 10000.0;

                double diff = lastPrice1 - lastPrice2;
                CurrentPriceDiff.Text = diff.ToString();
            }
        }

        private void PriceTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler can run while the window's XAML is still loading, before these controls
            // exist, so it returns until they do.
            if (PriceTypeUnitLabel == null || PriceTypeVaule == null)
            {
                return;
            }
            // Index 0 shows the value with no unit, index 2 hides the value, and every other index
            // shows it with a points unit.
            if (PriceTypeComboBox.SelectedIndex == 0)
            {
                PriceTypeUnitLabel.Content = "";
                PriceTypeVaule.Visibility = System.Windows.Visibility.Visible;
            }
            else if (PriceTypeComboBox.SelectedIndex == 2)
            {
                PriceTypeUnitLabel.Content = "";
                PriceTypeVaule.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                PriceTypeUnitLabel.Content = "点";
                PriceTypeVaule.Visibility = System.Windows.Visibility.Visible;
            }
        }
        private void Button_Submit(object sender, RoutedEventArgs e)
        {
            // Both legs need an instrument, because their data are read below without a null
            // check.
            if (CodesComboBox1.SelectedItem == null || CodesComboBox2.SelectedItem == null)
            {
                Helper.showErrorMsg("请选择合约");
                return;
            }

            // Any exception while reading the inputs or sending the algo is reported as an input
            // error, and the window stays open for correction.
            try
            {
                UIMAlgo algo = new UIMAlgo();
                algo.AccId = m_accId;
                // If no offset button is checked, OffsetFlag keeps whatever value a new UIMAlgo
                // starts with.
                if (OpenButton.IsChecked == true)
                {
                    algo.OffsetFlag = 0;
                }
                else if (CloseButton.IsChecked == true)
                {
                    algo.OffsetFlag = 1;
                }
                else if (CloseTodayButton.IsChecked == true)
                {
                    algo.OffsetFlag = 2;
                }
                algo.ExecCondGT = ExecCondComboBox.SelectedIndex == 1;
                algo.ExecPriceDiff = Helper.toDouble(ExecPriceDiff.Text);
                algo.OrderPriceType = Helper.toInt((PriceTypeComboBox.SelectedItem as ComboBoxItem).Tag.ToString());
                algo.OrderPriceValue = Helper.toDouble(PriceTypeVaule.Text);
                algo.OrderTimeout = Helper.toInt(OrderTimeout.Text);
                algo.CreateSec = Helper.getCurrentSec();
                algo.UpdateSec = 0;
                algo.Status = 0;
                // Readable text of the trigger, built from the same flag and threshold: a
                // greater-than or less-than sign followed by the difference, e.g. 5.
                algo.ExecCondition = algo.ExecCondGT ? string.Format("当前价差 > {0}",algo.ExecPriceDiff): string.Format("当前价差 < {0}", algo.ExecPriceDiff);

                UIInstrumentData instrumentData = CodesComboBox1.SelectedItem as UIInstrumentData;
                algo.Product1.Code = instrumentData.code;
                algo.Product1.ExchId = instrumentData.exchId;
                // Sell is recorded whenever the buy button is not checked.
                algo.Product1.IsBuy = BuyButton1.IsChecked == true;
                algo.Product1.ExecVolume = Helper.toInt(ExecVolume1.Text);

                instrumentData = CodesComboBox2.SelectedItem as UIInstrumentData;
                algo.Product2.Code = instrumentData.code;
                algo.Product2.ExchId = instrumentData.exchId;
                algo.Product2.IsBuy = BuyButton2.IsChecked == true;
                algo.Product2.ExecVolume = Helper.toInt(ExecVolume2.Text);

                if (m_isCreateModel)
                {
                    AlgoManager.Get(m_accId).CreateAlgo(algo);
                }
                else
                {
                    // The edited algo keeps its identity because its stored id is copied onto the
                    // freshly built object.
                    algo.SetID(m_algoId);
                    AlgoManager.Get(m_accId).UpdateAlgo(algo);
                }

                // The window closes only after a successful create or update.
                this.Close();
            }
            catch (Exception ex)
            {
                Helper.showErrorMsg( string.Format( "输入错误,{0}", ex.Message));
            }
        }

        private void Button_Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CodesComboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UIInstrumentData instrumentData = CodesComboBox1.SelectedItem as UIInstrumentData;
            ChangedCode(instrumentData,0);
        }

        private void CodesComboBox2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
          
            UIInstrumentData instrumentData = CodesComboBox2.SelectedItem as UIInstrumentData;
            ChangedCode(instrumentData, 1);
        }

        /// <summary>
        /// Each choice of a leg's instrument replaces that leg's subscriber, so the leg always
        /// listens to its current code. The callback redraws the difference only when the
        /// price actually moved, and it marshals to the UI thread because the text box belongs to
        /// it.
        /// </summary>
        private void ChangedCode(UIInstrumentData instrumentData, int codeIdx)
        {
            // The old subscriber is disposed and its slot cleared first, so a cleared selection
            // leaves no subscriber behind for closing to dispose again.
            if (m_codeUnit[codeIdx] != null)
            {
                m_codeUnit[codeIdx].Dispose();
                m_codeUnit[codeIdx] = null;
            }
            if (instrumentData != null)
            {
                m_codeUnit[codeIdx] = new MarketSubscriber(instrumentData, (UIMarketData data) => {
                    if (m_lastPrice[codeIdx] != data.LastPrice)
                    {
                        m_lastPrice[codeIdx] = data.LastPrice;
                        Helper.ExecInMain(()=> {
                            showPriceDiffInfo();
                        });
                    }
                });
            }

            if (instrumentData != null)
            {
                // Also registers the new code through AlvofenDll, in addition to the subscriber
                // created above.
                AlvofenDll.subscribe(instrumentData.code,1);
            }

            // Forgets the previous code's price, so the difference is not recomputed from it until
            // the new code reports a positive price; the shown text is left unchanged meanwhile.
            m_lastPrice[codeIdx] = 0;
            showPriceDiffInfo();
        }

        private void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Disposes every subscriber still held, in the same way as OnClosing.
            foreach(MarketSubscriber item in m_codeUnit)
            {
                if (item != null)
                {
                    item.Dispose();
                }
            }
        }
    }
}
