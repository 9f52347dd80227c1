/*
 * Window for creating or editing one UA3 conditional order. A constructor fills the instrument and
 * template lists through init. When it gets an existing UIMUA3Algo, it copies it into the controls
 * with loadUI, and in edit mode it locks controls according to the order's status. On submit,
 * createAlgoObject reads every control back into a new UIMUA3Algo, and the account's AlgoManager
 * either creates it or, carrying the stored id, updates it. m_accId, m_isCreateModel and m_algoId
 * are set only in the constructors and decide which of those paths the submit handlers take.
 */
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using VellaTro.tdcore;
using VellaTro.utility;

namespace zaldenex.ui_algo
{
    /// <summary>
    /// 突破策略下单
    /// </summary>
    public partial class UA3AlgoWnd : MetroWindow
    {
        public static string WND_TITLE = "M82A3策略下单";
        /// <summary>
        /// Account whose AlgoManager receives every create or update from this window.
        /// </summary>
        string m_accId;
        /// <summary>
        /// Defaults to true, so the account-only constructor always creates a new order.
        /// </summary>
        bool m_isCreateModel = true;
        /// <summary>
        /// Assigned only when editing; in create mode it stays 0 and is never used, because SetID
        /// runs only on the update path.
        /// </summary>
        long m_algoId;
        /// <summary>
        /// Create mode for the given account: controls keep their XAML defaults and no existing
        /// order is loaded.
        /// </summary>
        public UA3AlgoWnd(string accId)
        {
            InitializeComponent();
            Title = WND_TITLE;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;//窗口打开在屏幕中间(而非启动器中间)
            init();
            m_accId = accId;
        }
        /// <summary>
        /// 创建条件单时,显示编辑界面
        /// </summary>
        /// <param name="isCreated"></param>
        /// <param name="algo"></param>
        public UA3AlgoWnd(bool isCreated, VellaTro.tdcore.algo.model.UIMUA3Algo algo)
        {
            InitializeComponent();
            Title = Helper.GetTitle(isCreated, algo, WND_TITLE);
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;//窗口打开在屏幕中间(而非启动器中间)
            init();
            m_isCreateModel = isCreated;
            m_accId = algo.AccId;
            // In create mode the algo's own id is deliberately not kept, so the submit handlers
            // call CreateAlgo rather than UpdateAlgo.
            if (!isCreated)
            {
                m_algoId = algo.AlgoId;
            }
            loadUI(algo);
            //非创建时,不允许修改品种
            if (!isCreated)
            {
                CodesComboBox.IsEditable = false;
                CodesComboBox.IsHitTestVisible = false;
            }
        }
        /// <summary>
        /// 修改条件单时,显示编辑界面
        /// </summary>
        /// <param name="algo"></param>
        public UA3AlgoWnd(VellaTro.tdcore.algo.model.UIMUA3Algo algo)
        {
            InitializeComponent();
            Title = Helper.GetTitle(algo, WND_TITLE);
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;//窗口打开在屏幕中间(而非启动器中间)
            init();
            m_isCreateModel = false;
            m_accId = algo.AccId;
            m_algoId = algo.AlgoId;
            loadUI(algo);
            //修改时,不允许修改品种和方向
            CodesComboBox.IsEditable = false;
            CodesComboBox.IsHitTestVisible = false;
            BuyButton.IsEnabled = false;
            SellButton.IsEnabled = false;
            //修改时,已触发、已完成的条件单,不允许修改参数
            if ((algo.Status == (int)ALGO_STATUS.TRIGGERRED) || (algo.Status == (int)ALGO_STATUS.COMPLETED))
            {
                OpenVolume.IsEnabled = false;
                StopProfitPoint.IsEnabled = false;
                StopLossPoint.IsEnabled = false;
                MoveProfitPoint.IsEnabled = false;
                SaveProfitPoint.IsEnabled = false;
                MaxSaveDistance.IsEnabled = false;

                ProfitAddOpenPoint.IsEnabled = false;
                ProfitAddOpenLevel.IsEnabled = false;
                ProfitAddOpenVolRate.IsEnabled = false;

                LossAddOpenPoint.IsEnabled = false;
                LossAddOpenLevel.IsEnabled = false;
                LossAddOpenVolRate.IsEnabled = false;
            }
            // The trigger condition stays editable only while the order is still in INIT, which is
            // a wider lock than the parameter lock above that applies only to TRIGGERRED and
            // COMPLETED.
            if (algo.Status != (int)ALGO_STATUS.INIT)
            {
                PriceCondPanel.Disabled();
            }
            //不允许修改价格和有效期
            PriceTypeComboBox.IsEnabled = false;
            PriceTypeVaule.IsEnabled = false;
            OrderTimeout.IsEnabled = false;
        }
        /// <summary>
        /// 将策略参数显示到界面
        /// </summary>
        /// <param name="algo"></param>
        /// <param name="chgParam"></param>
        void loadUI(VellaTro.tdcore.algo.model.UIMUA3Algo algo, bool chgParam = false)
        {
            // chgParam is true when a template is applied, so the instrument and buy/sell choice
            // already on screen are kept.
            if (!chgParam)
            {
                CodesComboBox.SelectedItem = SystemData.Current.findInst(algo.Code);
                if (algo.IsBuy)
                {
                    BuyButton.IsChecked = true;
                }
                else
                {
                    SellButton.IsChecked = true;
                }
            }
            OpenVolume.Text = algo.Vol.ToString();
            //价格：
            foreach (System.Windows.Controls.ComboBoxItem item in PriceTypeComboBox.Items)
            {
                if (Helper.toInt(item.Tag.ToString()) == algo.OrderPriceType)
                {
                    PriceTypeComboBox.SelectedItem = item;
                    break;
                }
            }
            PriceTypeVaule.Text = algo.OrderPriceValue.ToString();
            OrderTimeout.Text = algo.OrderTimeout.ToString();

            StopProfitPoint.Text = algo.StopProfitPoint.ToString();
            StopLossPoint.Text = algo.StopLossPoint.ToString();
            MoveProfitPoint.Text = algo.MoveProfitPoint.ToString();
            SaveProfitPoint.Text = algo.SaveProfitPoint.ToString();
            MaxSaveDistance.Text = algo.MaxSaveDistance.ToString();

            ProfitAddOpenPoint.Text = algo.ProfitAddOpenPoint.ToString();
            ProfitAddOpenLevel.Text = algo.ProfitAddOpenLevel.ToString();
            ProfitAddOpenVolRate.Text = algo.ProfitAddOpenVolRate.ToString();

            LossAddOpenPoint.Text = algo.LossAddOpenPoint.ToString();
            LossAddOpenLevel.Text = algo.LossAddOpenLevel.ToString();
            LossAddOpenVolRate.Text = algo.LossAddOpenVolRate.ToString();

            //触发条件
            PriceCondPanel.CondDirect = algo.OpenCond;
            PriceCondPanel.PriceType = algo.OpenCondType;
            PriceCondPanel.PriceValue = algo.OpenCondValue;
            // The value unit is copied only for condition type 0; for any other type the panel
            // keeps the unit it already shows.
            if (algo.OpenCondType == 0)
            {
                PriceCondPanel.PriceUnit = algo.OpenCondValueUnit;
            }
        }
        /// <summary>
        /// Builds a fresh model from the controls. It throws if no instrument or no price type is
        /// selected, since both selections are cast and dereferenced. AlgoId is not set here, and
        /// CreateSec gets the current time on every call, including for updates.
        /// </summary>
        VellaTro.tdcore.algo.model.UIMUA3Algo createAlgoObject()
        {
            var ss = (VellaTro.tdcore.UIInstrumentData)CodesComboBox.SelectedItem;

            var info = new VellaTro.tdcore.algo.model.UIMUA3Algo
            {
                AccId = m_accId,
                ExchId = ss.exchId,
                Code = ss.code,

                IsBuy = BuyButton.IsChecked == true ? true : false,
                Vol = Helper.toInt(OpenVolume.Text),
                OrderPriceType = Helper.toInt(
                ((System.Windows.Controls.ComboBoxItem)PriceTypeComboBox.SelectedItem).Tag.ToString()),
                OrderPriceValue = Helper.toDouble(PriceTypeVaule.Text),
                OrderTimeout = Helper.toInt(OrderTimeout.Text),
                CreateSec = Helper.getCurrentSec(),

                StopProfitPoint = Helper.toInt(StopProfitPoint.Text),
                StopLossPoint = Helper.toInt(StopLossPoint.Text),
                MoveProfitPoint = Helper.toInt(MoveProfitPoint.Text),
                SaveProfitPoint = Helper.toInt(SaveProfitPoint.Text),
                MaxSaveDistance = Helper.toDouble(MaxSaveDistance.Text),
                ProfitAddOpenPoint = Helper.toInt(ProfitAddOpenPoint.Text),
                ProfitAddOpenLevel = Helper.toInt(ProfitAddOpenLevel.Text),
                ProfitAddOpenVolRate = Helper.toDouble(ProfitAddOpenVolRate.Text),
                LossAddOpenPoint = Helper.toInt(LossAddOpenPoint.Text),
                LossAddOpenLevel = Helper.toInt(LossAddOpenLevel.Text),
                LossAddOpenVolRate = Helper.toDouble(LossAddOpenVolRate.Text),

                OpenCond = PriceCondPanel.CondDirect,
                OpenCondType = PriceCondPanel.PriceType,
                OpenCondValue = PriceCondPanel.PriceValue,
                OpenCondValueUnit = PriceCondPanel.PriceUnit,
            };
            return info;
        }
        /// <summary>
        /// Binds the tradable instruments, shown by code with exchId as the selected value, and the
        /// names of the saved ALGO_UA3 templates. The template combo is left unbound when the
        /// lookup returns null.
        /// </summary>
        public void init()
        {
            Helper.setInputLanguage();
            //合约
            List<UIInstrumentData> list = new List<UIInstrumentData>();
            foreach (var inst in SystemData.Current.getTradeInstList())
            {
                list.Add(inst);
            }
            this.CodesComboBox.SelectedValuePath = "exchId";
            this.CodesComboBox.DisplayMemberPath = "code";
            this.CodesComboBox.ItemsSource = list;

            var templateNames = VellaTro.tdcore.algo.AlgoTemplete.Current.GetTempleteList(VellaTro.dll.AlgoType.ALGO_UA3);
            if (templateNames != null)
            {
                this.ParamTempleteComboBox.ItemsSource = templateNames;
            }
        }
        /// <summary>
        /// Lets a caller preselect an instrument by code after the window is built.
        /// </summary>
        public void setCode(string code)
        {
            CodesComboBox.SelectedItem = SystemData.Current.findInst(code);
        }
        /// <summary>
        /// The instrument is checked first because createAlgoObject casts the selection. Any
        /// exception inside the try is reported as an input error and leaves the window open.
        /// </summary>
        private void Button_Submit(object sender, System.Windows.RoutedEventArgs e)
        {
            if (CodesComboBox.SelectedItem == null)
            {
                Helper.showErrorMsg("请选择合约");
                return;
            }
            try
            {
                var condition = createAlgoObject();
                //委托数<已执行,允许保存
                if (condition.OrderMaxVol > condition.Vol)
                {
                    Helper.showErrorMsg(string.Format("委托数({0}) > 执行数({1}).", condition.OrderMaxVol, condition.Vol));
                    return;
                }
                if (m_isCreateModel)
                {
                    VellaTro.tdcore.algo.AlgoManager.Get(m_accId).CreateAlgo(condition);
                }
                else
                {
                    // The new object gets the stored id so that UpdateAlgo targets the existing
                    // order rather than a new one.
                    condition.SetID(m_algoId);
                    VellaTro.tdcore.algo.AlgoManager.Get(m_accId).UpdateAlgo(condition);
                }
                // Reached only after a create or update without an exception; otherwise the window
                // stays open with the user's input.
                Close();
            }
            catch (Exception ex)
            {
                Helper.showErrorMsg(string.Format("输入错误,{0}", ex.Message));
            }
        }
        /// <summary>
        /// Same flow as Button_Submit. The only difference is that after an update it also calls
        /// AlvofenDll.openBAlgo with the order's id and 0; in create mode the two handlers behave
        /// identically.
        /// </summary>
        private void BtnSubmit3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (CodesComboBox.SelectedItem == null)
            {
                Helper.showErrorMsg("请选择合约");
                return;
            }
            try
            {
                var condition = createAlgoObject();
                //委托数<已执行,允许保存
                if (condition.OrderMaxVol > condition.Vol)
                {
                    Helper.showErrorMsg(string.Format("委托数({0}) > 执行数({1}).", condition.OrderMaxVol, condition.Vol));
                    return;
                }
                if (m_isCreateModel)
                {
                    VellaTro.tdcore.algo.AlgoManager.Get(m_accId).CreateAlgo(condition);
                }
                else
                {
                    condition.SetID(m_algoId);
                    VellaTro.tdcore.algo.AlgoManager.Get(m_accId).UpdateAlgo(condition);
                    VellaTro.dll.AlvofenDll.openBAlgo(condition.AlgoId, 0);
                }

                Close();
            }
            catch (Exception ex)
            {
                Helper.showErrorMsg(string.Format("输入错误,{0}", ex.Message));
            }
        }
        private void Button_Cancel(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        private void OnAbout(object sender, System.Windows.RoutedEventArgs e)
        {
            // Opens the help page for this strategy type.
            AlgoAboutWnd.ShowWnd("a_algo_a3.htm");
        }

        /// <summary>
        /// Serializes the current inputs as JSON and hands them to SaveParamWnd under ALGO_UA3, the
        /// same type that init and the template handler use for their lookups. The dialog is not
        /// shown if building the model throws.
        /// </summary>
        private void OnSaveConfig(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                string json = JsonTools.Obj2Json(createAlgoObject(), false);

                SaveParamWnd wnd = new SaveParamWnd(VellaTro.dll.AlgoType.ALGO_UA3, json);
                wnd.ShowDialog();
            }
            catch (Exception ex)
            {
                Helper.showErrorMsg(string.Format("输入错误,{0}", ex.Message));
            }
        }

        /// <summary>
        /// SelectionChanged can fire while InitializeComponent is still loading the XAML, before
        /// these named controls are assigned, so the handler returns early then.
        /// </summary>
        private void PriceTypeComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (PriceTypeUnitLabel == null || PriceTypeVaule == null)
            {
                return;
            }

            // For price type Tag 2 the value box is hidden and the unit label cleared; any other
            // type shows the box with the unit 点. A hidden box's text is still parsed by
            // createAlgoObject.
            if (2 == Helper.toInt(((System.Windows.Controls.ComboBoxItem)PriceTypeComboBox.SelectedItem).Tag.ToString()))
            {
                this.PriceTypeUnitLabel.Content = "";
                this.PriceTypeVaule.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                this.PriceTypeUnitLabel.Content = "点";
                this.PriceTypeVaule.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void ParamTempleteComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Returns early when the selection is cleared, so nothing is loaded.
            if (this.ParamTempleteComboBox.SelectedItem == null)
            {
                return;
            }
            var templateParam = VellaTro.tdcore.algo.AlgoTemplete.Current.GetTempleteParam(VellaTro.dll.AlgoType.ALGO_UA3, this.ParamTempleteComboBox.SelectedItem.ToString());

            // On a failed lookup the error is shown and the current fields stay as they are.
            if (templateParam == null)
            {
                Helper.showErrorMsg(string.Format("加载策略模板[{0}]失败!", this.ParamTempleteComboBox.SelectedItem.ToString()));
                return;
            }
            // The template is turned into a model and loaded with chgParam true, so only parameter
            // fields change. loadUI writes to disabled controls too, so in edit mode a template
            // also replaces the locked price type, price value and timeout.
            VellaTro.tdcore.algo.model.UIMUA3Algo algoinfo = new VellaTro.tdcore.algo.model.UIMUA3Algo(templateParam);
            loadUI(algoinfo, true);
        }
    }
}
