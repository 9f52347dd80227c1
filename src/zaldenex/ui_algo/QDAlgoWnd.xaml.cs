/*
 * Builds, edits or displays a UIShikarAlgo through an input form. The account-only constructor
 * opens an empty form for creating. The (isCreated, algo) constructor prefills the form for
 * creating or editing. The algo-only constructor shows a read-only view. loadUI copies an
 * algorithm into the controls, and CreateAlgoObject builds a new one from them. Button_Submit
 * validates the input, then either creates through AlgoManager or updates the algorithm under the
 * stored id and calls openBAlgo, closing the window on success.
 */
using VellaTro.cmpt;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.tdcore.algo;
using VellaTro.tdcore.algo.model;
using VellaTro.utility;
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;

namespace zaldenex.ui_algo
{
    /// <summary>
    /// QDAlgoWnd.xaml 的交互逻辑
    /// </summary>
    public partial class QDAlgoWnd : MetroWindow
    {
        #region Data member

        public static string WND_TITLE = "抢时策略下单";
        /// <summary>
        /// Starts as true, so the account-only constructor always creates a new algorithm.
        /// </summary>
        private bool m_isCreateModel = true;
        private String m_accId;
        /// <summary>
        /// Set only when editing or viewing. Button_Submit stamps it onto the rebuilt object so
        /// that the update targets the existing algorithm.
        /// </summary>
        private long m_algoId;

        #endregion Data member

        #region Constructer

        public QDAlgoWnd(String accId)
        {
            this.m_accId = accId;

            InitializeComponent();
            this.Title = WND_TITLE;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            Helper.setInputLanguage();

            Loaded += QDAlgoWnd_Loaded;
        }

        /// <summary>
        /// When isCreated is true, the algorithm only supplies starting values. Its id is not kept,
        /// so submitting creates a new algorithm.
        /// </summary>
        public QDAlgoWnd(bool isCreated,  UIShikarAlgo algo)
        {
            m_isCreateModel = isCreated;
            m_accId = algo.AccId;
            if (!isCreated)
            {
                m_algoId = algo.AlgoId;
            }

            InitializeComponent();
            this.Title = Helper.GetTitle(isCreated, algo, WND_TITLE);
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            loadUI(algo);
            if (!isCreated)
            {
                // When editing, the contract code cannot be typed over.
                this.CodesComboBox.IsEditable = false;
            }

            Helper.setInputLanguage();
        }

        public QDAlgoWnd(UIShikarAlgo algo)
        {
            this.m_isCreateModel = false;
            this.m_accId = algo.AccId;
            this.m_algoId = algo.AlgoId;

            InitializeComponent();
            this.Title = Helper.GetTitle(algo, WND_TITLE);
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            loadUI(algo);

            // 禁用所有输入
            this.CodesComboBox.IsEditable = false;
            // Every input is disabled so the form only shows the stored values.
            OpenVol.IsEnabled = false;
            OrderParam.IsEnabled = false;
            TimeDuration.IsEnabled = false;
            Volatility.IsEnabled = false;
            StopProfitPoint.IsEnabled = false;
            StopLossPoint.IsEnabled = false;
            MoveProfitPoint.IsEnabled = false;
            SaveProfitPoint.IsEnabled = false;
            MaxSaveDistance.IsEnabled = false;
        }

        #endregion Constructer

        #region Ui logic

        private void loadUI(UIShikarAlgo algo)
        {
            this.CodesComboBox.Code = algo.Code;
            this.OpenVol.Text = algo.Vol.ToString();
            this.OrderParam.OrderPriceType = algo.OrderPriceType;
            this.OrderParam.PriceVaule = algo.OrderPriceValue;
            this.OrderParam.MaxVolume = algo.OrderMaxVol;
            this.OrderParam.Timeout = algo.OrderTimeout;
            this.TimeDuration.Text = algo.IntervalSec.ToString();
            this.Volatility.Text = algo.Volatility.ToString();
            this.StopProfitPoint.Text = algo.StopProfitPoint.ToString();
            this.StopLossPoint.Text = algo.StopLossPoint.ToString();
            this.MoveProfitPoint.Text = algo.MoveProfitPoint.ToString();
            this.SaveProfitPoint.Text = algo.SaveProfitPoint.ToString();
            this.MaxSaveDistance.Text = algo.MaxSaveDistance.ToString();
        }

        /// <summary>
        /// Reads Instrument without a null check; Button_Submit checks it before calling this
        /// method. Any exception from converting the text fields is caught by Button_Submit's
        /// handler.
        /// </summary>
        private UIShikarAlgo CreateAlgoObject()
        {
            UIShikarAlgo algo = new UIShikarAlgo()
            {
                AccId = this.m_accId,
                ExchId = this.CodesComboBox.Instrument.exchId,
                Code = this.CodesComboBox.Instrument.code,
                Vol = Helper.toInt(this.OpenVol.Text),
                IntervalSec = Helper.toInt(this.TimeDuration.Text),
                Volatility = Helper.toDouble(this.Volatility.Text),
                OrderPriceType = this.OrderParam.OrderPriceType,
                OrderPriceValue = this.OrderParam.PriceVaule,
                OrderMaxVol = this.OrderParam.MaxVolume,
                OrderTimeout = this.OrderParam.Timeout,
                StopProfitPoint = Helper.toInt(this.StopProfitPoint.Text),
                StopLossPoint = Helper.toInt(this.StopLossPoint.Text),
                MoveProfitPoint = Helper.toInt(this.MoveProfitPoint.Text),
                SaveProfitPoint = Helper.toInt(this.SaveProfitPoint.Text),
                MaxSaveDistance = Helper.toDouble(this.MaxSaveDistance.Text),
                CreateSec = Helper.getCurrentSec(),
            };

            return algo;
        }

        #endregion Ui logic

        #region Event

        private void QDAlgoWnd_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 设置合约
        /// </summary>
        /// <param name="code"></param>
        public void setCode(String code)
        {
            this.CodesComboBox.Code = code;
        }

        // 提交按钮
        private void Button_Submit(object sender, RoutedEventArgs e)
        {
            if (null == this.CodesComboBox.Instrument)
            {
                Helper.showErrorMsg("请选择合约", null);
                return;
            }

            try
            {
                UIShikarAlgo algo = this.CreateAlgoObject();

                // Rejects a per-order volume above the total volume. For example, 5 against 3 is
                // refused, while equal values pass.
                if (algo.OrderMaxVol > algo.Vol)
                {
                    Helper.showErrorMsg(String.Format("委托数({0}) > 执行数({1}).",
                        algo.OrderMaxVol, algo.Vol), null);
                    return;
                }

                if (m_isCreateModel)
                {
                    AlgoManager.Get(this.m_accId).CreateAlgo(algo);
                }
                else
                {
                    // The form builds a new object, so the original id must be set on it before
                    // UpdateAlgo.
                    algo.SetID(this.m_algoId);

                    AlgoManager.Get(this.m_accId).UpdateAlgo(algo);
                    AlvofenDll.openBAlgo(algo.AlgoId, 0);
                }

                // Reached only on success. After a validation or input error the window stays open
                // so the values can be corrected.
                this.Close();
            }
            catch (Exception ex)
            {
                Helper.showErrorMsg(String.Format("输入错误,{0}", ex.Message), null);
            }
        }

        // 取消按钮
        private void Button_Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        // 算法说明
        private void OnAbout(object sender, RoutedEventArgs e)
        {
            // Opens the strategy's help page from the about folder through AlgoAboutWnd.ShowWnd.
            AlgoAboutWnd.ShowWnd("a_algo_qs.htm");
        }

        #endregion Event
    }
}
