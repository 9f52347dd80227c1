/*
 * Edits the parameters of one UIU1Algo trading strategy for one account, in one of three modes
 * chosen by the constructor: new, modify (which with isCreated true prefills a new strategy from
 * an existing one) and view. On Loaded, init fills the instrument and template lists, loadUI
 * copies any initial algo into the controls, and the mode then locks the controls that must not
 * change. Both submit buttons read the controls back through createAlgoObject and pass the result
 * to the account's AlgoManager, which creates a strategy or updates the one with the stored id.
 * Templates travel as JSON both ways: saving serializes the current inputs, and choosing a
 * template reapplies its parameters through loadUI without touching the instrument or direction.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using VellaTro.utility;
using VellaTro.tdcore;
using VellaTro.tdcore.algo;
using VellaTro.tdcore.algo.model;
using VellaTro.dll;

namespace zaldenex.ui_algo
{
    /// <summary>
    /// 设置策略信息
    /// </summary>
    public partial class UAlgoWnd : MetroWindow
    {
        /// <summary>
        /// 窗口标题
        /// </summary>
        public static string WND_TITLE = "M82A1策略下单";

        #region 成员

        //是否新增策略
        bool m_isCreateModel = true;

        //交易账户ID
        string m_accId;

        //算法ID,修改模式时使用.
        long m_algoId;

        //设置算法初始化的参数
        UIU1Algo m_initAlgo;

        //初始化的方式 0:新建 1:修改 2:查看
        int m_initMode;

        #endregion

        #region 构造

        /// <summary>
        /// 新建模式
        /// </summary>
        /// <param name="accId"></param>
        public UAlgoWnd(string accId)
        {
            InitializeComponent();
            // The controls are filled in Window_Loaded, not in the constructors, so every
            // constructor only records mode, account and initial algo.
            Loaded += Window_Loaded;
            Title = WND_TITLE;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            m_accId = accId;
            // New mode leaves m_initAlgo null, so Window_Loaded skips loadUI and the fields keep
            // their XAML defaults, except that the close deadline is reset to 0.
            m_initMode = 0;
        }

        /// <summary>
        /// 修改模式
        /// </summary>
        /// <param name="isCreated">是否新增</param>
        /// <param name="algo"></param>
        public UAlgoWnd(bool isCreated, UIU1Algo algo)
        {
            InitializeComponent();
            Loaded += Window_Loaded;
            Title = Helper.GetTitle(isCreated, algo, WND_TITLE);
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // With isCreated true the algo only prefills a new strategy: m_algoId stays 0 and
            // submitting calls CreateAlgo; with false the id is kept for UpdateAlgo.
            m_isCreateModel = isCreated;
            m_accId = algo.AccId;
            if (!isCreated)
            {
                m_algoId = algo.AlgoId;
            }
            m_initAlgo = algo;
            m_initMode = 1;
        }

        /// <summary>
        /// 查看模式
        /// </summary>
        /// <param name="algo"></param>
        public UAlgoWnd(UIU1Algo algo)
        {
            InitializeComponent();
            Loaded += Window_Loaded;
            Title = Helper.GetTitle(algo, WND_TITLE);
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // View mode also keeps the id and clears the create flag, so submitting from this
            // window updates the viewed strategy whenever its buttons stay enabled.
            m_isCreateModel = false;
            m_accId = algo.AccId;
            m_algoId = algo.AlgoId;

            m_initAlgo = algo;
            m_initMode = 2;
        }
        #endregion

        #region 系统初始化
        /// <summary>
        /// 窗口加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // init must run first so that the instrument loadUI selects is already among
            // CodesComboBox's items.
            init();

            //初始化参数
            if (m_initAlgo != null)
            {
                loadUI(m_initAlgo);
            }

            //初始化显示
            if (m_initMode == 0)
            {
                // 0 matches the fallback createAlgoObject uses when the deadline can't be read.
                OpenEndTime.Timestamp = 0;
            }
            else if (m_initMode == 1)//修改模式
            {
                // Only an existing strategy gets its instrument locked; when cloning (isCreated
                // true) the instrument may still be changed.
                if (!m_isCreateModel)
                {
                    CodesComboBox.IsEditable = false;
                    CodesComboBox.IsHitTestVisible = false;
                }
            }
            else if(m_initMode == 2)//查看模式
            {
                CodesComboBox.IsEditable = false;
                CodesComboBox.IsHitTestVisible = false;
                BuyButton.IsEnabled = false;
                SellButton.IsEnabled = false;

                //算法在执行/完成中.
                if (m_initAlgo.Status == 6 || m_initAlgo.Status == 8)
                {
                    OpenVolume.IsEnabled = false;
                    StopProfitPoint.IsEnabled = false;
                    StopLossPoint.IsEnabled = false;
                    MoveProfitPoint.IsEnabled = false;
                    SaveProfitPoint.IsEnabled = false;
                    MaxSaveDistance.IsEnabled = false;
                    ProfitAddOpenPoint.IsEnabled = false;
                    LossAddOpenPoint.IsEnabled = false;
                    AddOpenTimes.IsEnabled = false;
                    MaxOpenTimes.IsEnabled = false;
                    AddVolRate.IsEnabled = false;
                    BtnSubmit.IsEnabled = false;
                    BtnSubmit2.IsEnabled = false;
                    ChkRepeat.IsEnabled = false;
                    ChkLoadStart.IsEnabled = false;
                    ParamTempleteComboBox.IsEditable = false;
                }

                // Price type, price offset and order timeout are locked in view mode whatever the
                // status.
                PriceTypeComboBox.IsEnabled = false;
                PriceTypeVaule.IsEnabled = false;
                OrderTimeout.IsEnabled = false;
                
            }
        }

        /// <summary>
        /// 加载参数到界面上
        /// </summary>
        /// <param name="algo"></param>
        /// <param name="chgParam">true:修改算法参数， false初始化算法参数</param>
        void loadUI(UIU1Algo algo, bool chgParam = false)
        {
            //合约，方向
            if (!chgParam)
            {
                // With chgParam true (template load) this block is skipped, so the current
                // instrument and direction survive and only the numeric and checkbox parameters
                // are replaced.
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
           
            //数量
            OpenVolume.Text = "" + algo.Vol;

            //触发方式.
            for (int i = 0; i < PriceTypeComboBox.Items.Count; i++)
            {
                // Items are matched by their Tag parsed as an int; e.g. OrderPriceType 2 selects
                // the item tagged "2". If no tag matches, the previous selection is kept.
                if (Helper.toInt((PriceTypeComboBox.Items.GetItemAt(i) as ComboBoxItem).Tag.ToString()) == algo.OrderPriceType)
                {
                    PriceTypeComboBox.SelectedIndex = i;
                    break;
                }
            }

            PriceTypeVaule.Text = "" + algo.OrderPriceValue;

            //超时时间,
            OrderTimeout.Text = "" + algo.OrderTimeout;

            //止盈，止损
            StopProfitPoint.Text = "" + algo.StopProfitPoint;
            StopLossPoint.Text = "" + algo.StopLossPoint;

            //移动止盈，当利润高于某个值后
            MoveProfitPoint.Text = "" + algo.MoveProfitPoint;

            //保护止盈
            SaveProfitPoint.Text = "" + algo.SaveProfitPoint;

            //浮盈时加仓，浮亏时加仓
            ProfitAddOpenPoint.Text = "" + algo.ProfitAddOpenPoint;
            LossAddOpenPoint.Text = "" + algo.LossAddOpenPoint;

            //加仓次数,最大开仓次数.
            AddOpenTimes.Text = "" + algo.AddOpenTimes;
            MaxOpenTimes.Text = "" + algo.MaxOpenTimes;

            //浮盈/浮亏 开仓数增幅
            AddVolRate.Text = ""+ algo.AddVolRate;

            //保护距离
            MaxSaveDistance.Text = "" + algo.MaxSaveDistance;

            //重复
            ChkRepeat.IsChecked = algo.NoStop;

            //断线后自动加载
            ChkLoadStart.IsChecked = algo.EnableLoadStart;

            //平仓截止时间 
            OpenEndTime.Timestamp = algo.OpenEndTime;
        }

        /// <summary>
        /// Builds a fresh algo from the controls on every call, with no id; callers that update
        /// must apply m_algoId themselves. Any exception raised while reading a control propagates,
        /// and every caller catches it and shows an input error.
        /// </summary>
        UIU1Algo createAlgoObject()
        {
            //合约
            UIInstrumentData data = (UIInstrumentData)CodesComboBox.SelectedItem;
            UIU1Algo algo = new UIU1Algo();
            
            //基础设置
            algo.AccId = m_accId;
            algo.ExchId = data.exchId;
            algo.Code = data.code;


            //操作方向
            algo.IsBuy = BuyButton.IsChecked == true;
            //数量
            algo.Vol = Helper.toInt(OpenVolume.Text);

            //触发方式
            algo.OrderPriceType = Helper.toInt((PriceTypeComboBox.SelectedItem as ComboBoxItem).Tag.ToString());
            algo.OrderPriceValue = Helper.toDouble(PriceTypeVaule.Text);

            //超时时间,
            algo.OrderTimeout = Helper.toInt(OrderTimeout.Text);

            //创建时间
            algo.CreateSec = Helper.getCurrentSec();

            //止盈，止损
            algo.StopProfitPoint = Helper.toInt(StopProfitPoint.Text);
            algo.StopLossPoint = Helper.toInt(StopLossPoint.Text);

            //移动止盈，当利润高于某个值后
            algo.MoveProfitPoint = Helper.toInt(MoveProfitPoint.Text);

            //保护止盈
            algo.SaveProfitPoint = Helper.toInt(SaveProfitPoint.Text);

            //浮盈时加仓，浮亏时加仓
            algo.ProfitAddOpenPoint = Helper.toInt(ProfitAddOpenPoint.Text);
            algo.LossAddOpenPoint = Helper.toInt(LossAddOpenPoint.Text);

            //加仓次数,最大开仓次数.
            algo.AddOpenTimes = Helper.toInt(AddOpenTimes.Text);
            algo.MaxOpenTimes = Helper.toInt(MaxOpenTimes.Text);

            //浮盈/浮亏 开仓数增幅
            algo.AddVolRate = Helper.toDouble(AddVolRate.Text);

            //保护距离
            algo.MaxSaveDistance = Helper.toDouble(MaxSaveDistance.Text);

            //重复
            algo.NoStop = (bool)ChkRepeat.IsChecked;

            //断线后启动
            algo.EnableLoadStart = (bool)ChkLoadStart.IsChecked;

            //平仓截止时间 
            try
            {
                // Any exception from reading the picker's timestamp is replaced by 0, the same
                // value new mode starts with.
                algo.OpenEndTime = OpenEndTime.Timestamp;
            }catch(Exception)
            {
                algo.OpenEndTime = 0;
            }
            return algo;
        }
        
        /// <summary>
        /// 初始化界面
        /// </summary>
        public void init()
        {
            // The existing comment states the purpose: switching to English input mode.
            Helper.setInputLanguage();//切换为英文输入模式

            //合约初始化: 读取盘后可交易的合约
            List<UIInstrumentData> list = new List<UIInstrumentData>();
            // Instruments are copied into a list owned by the combo box; items show their code and
            // expose exchId as the selected value.
            foreach (UIInstrumentData inst in SystemData.Current.getTradeInstList())
            {
                list.Add(inst);
            }
            CodesComboBox.SelectedValuePath = "exchId";
            CodesComboBox.DisplayMemberPath = "code";
            CodesComboBox.ItemsSource = list;

            //初始化模板
            List<string> list0 = AlgoTemplete.Current.GetTempleteList(AlgoType.ALGO_UA1);
            // If the template store returns null, the template combo box is left without items.
            if (list0 != null)
            {
                ParamTempleteComboBox.ItemsSource = list0;
            }
        }

        /// <summary>
        /// 设置合约
        /// </summary>
        /// <param name="code"></param>
        public void setCode(string code)
        {
            //合约
            CodesComboBox.SelectedItem = SystemData.Current.findInst(code);
        }
        #endregion

        #region 策略表格点击事件

        /// <summary>
        /// 提交
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Submit(object sender, RoutedEventArgs e)
        {
            //基础要素检查
            if (CodesComboBox.SelectedItem == null)
            {
                // The window stays open so the user can pick an instrument.
                Helper.showErrorMsg("请选择合约");
                return;
            }
            try
            {
                UIU1Algo algo = createAlgoObject();

                //检查委托数
                if (algo.OrderMaxVol > algo.Vol)
                {
                    Helper.showErrorMsg(string.Format("委托数({0}) > 执行数({1}).", algo.OrderMaxVol, algo.Vol));
                    return;
                }

                if (m_isCreateModel)
                {
                    AlgoManager.Get(m_accId).CreateAlgo(algo);
                }
                else
                {
                    // The id must be set before UpdateAlgo so the manager updates the existing
                    // strategy instead of treating it as unknown.
                    algo.SetID(m_algoId);
                    AlgoManager.Get(m_accId).UpdateAlgo(algo);
                }

                // Only reached on success; after any exception the window stays open with the
                // user's inputs intact.
                Close();
            }
            catch (Exception ex)
            {
                Helper.showErrorMsg(string.Format("输入错误,{0}", ex.Message));
            }
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Cancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
        
        /// <summary>
        /// 独家开仓
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSubmit2_Click(object sender, RoutedEventArgs e)
        {
            //基础要素检查
            if (CodesComboBox.SelectedItem == null)
            {
                Helper.showErrorMsg("请选择合约");
                return;
            }
            try
            {
                // Read before the algo is built; with nothing selected, the null cast makes the
                // Tag access throw, and the catch below reports it as an input error.
                int bvol = Helper.toInt((AppendTimesComboBox.SelectedItem as ComboBoxItem).Tag.ToString());
                UIU1Algo algo = createAlgoObject();

                //检查委托数
                if (algo.OrderMaxVol > algo.Vol)
                {
                    Helper.showErrorMsg(string.Format("委托数({0}) > 执行数({1}).", algo.OrderMaxVol, algo.Vol));
                    return;
                }

                if (m_isCreateModel)
                {
                    AlgoManager.Get(m_accId).CreateAlgo(algo);
                }
                else
                {
                    algo.SetID(m_algoId);
                    AlgoManager.Get(m_accId).UpdateAlgo(algo);

                    // Called only when updating an existing strategy, after UpdateAlgo, with the
                    // algo's id and the count taken from AppendTimesComboBox's tag.
                    AlvofenDll.openBAlgo(algo.AlgoId, bvol);
                }

                Close();
            }
            catch (Exception ex)
            {
                Helper.showErrorMsg(string.Format("输入错误,{0}", ex.Message));
            }
        }

        #endregion

        #region

        /// <summary>
        /// 帮助按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAbout(object sender, RoutedEventArgs e)
        {
            // Opens the help page for this strategy type by its file name.
            AlgoAboutWnd.ShowWnd("a_algo.htm");
        }

        /// <summary>
        /// 另存为参数模板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSaveConfig(object sender, RoutedEventArgs e)
        {
            try
            {
                // There is no instrument check here: with none selected, createAlgoObject throws
                // on the null instrument and the catch below shows the error.
                UIU1Algo algo = createAlgoObject();

                // The JSON holds every field, instrument and direction included, but loading a
                // template reapplies only the parameters.
                string json = JsonTools.Obj2Json(algo);

                SaveParamWnd wnd = new SaveParamWnd(AlgoType.ALGO_UA1, json);
                wnd.ShowDialog();
            }
            catch (Exception ex)
            {
                Helper.showErrorMsg(string.Format("输入错误,{0}", ex.Message));
            }
        }
        #endregion

        /// <summary>
        /// 触发方式改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PriceTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while InitializeComponent is still building the window,
            // before these controls exist, hence the null guard.
            if (PriceTypeUnitLabel == null || PriceTypeVaule == null)
            {
                return;
            }

            // Price type 2 needs no offset, so the value box and its unit label are hidden;
            // createAlgoObject still reads the hidden box's text.
            if (Helper.toInt((PriceTypeComboBox.SelectedItem as ComboBoxItem).Tag.ToString()) == 2)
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

        /// <summary>
        /// 模板改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ParamTempleteComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler is skipped when the selection is cleared.
            if (ParamTempleteComboBox.SelectedItem == null)
            {
                return;
            }

            //加载模板内容
            String json = AlgoTemplete.Current.GetTempleteParam(AlgoType.ALGO_UA1, ParamTempleteComboBox.SelectedItem.ToString());
            // Null means the template store could not supply parameters for this name; the current
            // inputs are left unchanged.
            if (json == null)
            {
                Helper.showErrorMsg(string.Format("加载策略模板[{0}]失败!", ParamTempleteComboBox.SelectedItem.ToString()));
                return;
            }

            //加载并反序列化为对象
            UIU1Algo algo = new UIU1Algo(json);
            // true keeps the chosen instrument and direction and replaces only the parameter
            // fields.
            loadUI(algo, true);
        }
    }
}
