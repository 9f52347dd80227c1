/*
 * Shows the order records of one condition algo in a window, with each order's trades nested
 * beneath it as child rows. The constructor registers the window with WndManager under a key built
 * from the algo ID, loads orders through qryStrategyOrder and then trades through
 * qryStrategyTrade, attaching each trade to its order by order ID, and binds the order list to
 * AlgoTradeRecordTable. Closing the window drops its WndManager entry. LevelBgColorConverter turns
 * an int level into a row background, giving level 1 a light tint and every other level white.
 */
using VellaTro.cmpt;
using static VellaTro.dll.AlvofenDll;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using zaldenex.core;

namespace zaldenex.ui_algo.condition
{
    /// <summary>
    /// 条件单算法报单记录界面
    /// </summary>
    public partial class ConditionAlgoDetail : MetroWindow
    {
        /// <summary>
        /// Key under which this window is registered in WndManager; kept so OnClosing removes the
        /// same entry that the constructor added.
        /// </summary>
        private string _wndID;

        /// <summary>
        /// OrderId -> Record
        /// </summary>
        Dictionary<long, AlgoTradeUIRecord> m_orderRecDict = new Dictionary<long, AlgoTradeUIRecord>();
        /// <summary>
        /// Top-level rows bound to the table; it holds only order records, while trade records live
        /// in the Children of their order.
        /// </summary>
        ObservableCollection<AlgoTradeUIRecord> m_tradeRecList = new ObservableCollection<AlgoTradeUIRecord>();

        public ConditionAlgoDetail(ConditionAlgo conditionAlgo)
        {
            InitializeComponent();

            _wndID = GetWndID(conditionAlgo);
            VellaTro.cmpt.WndManager.AddWnd(_wndID, this);
            this.Title = string.Format("算法【{0}】报单记录", conditionAlgo.ID);

            // Running sequence number: the first order delivered gets No 1, the second No 2, and
            // so on; trade records keep the default No of 0.
            int no = 0;
            // Orders are queried before trades because the trade callback looks up its parent
            // order in m_orderRecDict.
            VellaTro.dll.AlvofenDll.qryStrategyOrder(conditionAlgo.ID, delegate (string accId, ref OrderData p)
            {
                AlgoTradeUIRecord rec = new AlgoTradeUIRecord(ref p);
                rec.No = ++no;
                m_tradeRecList.Add(rec);
                // Dictionary.Add throws if the same ordId is delivered twice.
                m_orderRecDict.Add(p.ordId, rec);
            });
            VellaTro.dll.AlvofenDll.qryStrategyTrade(conditionAlgo.ID, delegate (string accId, ref TradeData p)
            {
                AlgoTradeUIRecord rec;
                // A trade whose ordId matches no loaded order is dropped and never shown.
                if (m_orderRecDict.TryGetValue(p.ordId, out rec))
                {
                    AlgoTradeUIRecord tradeRec = new AlgoTradeUIRecord(ref p);
                    rec.Children.Add(tradeRec);
                }
            });
            
            AlgoTradeRecordTable.ItemsSource = m_tradeRecList;
        }

        /// <summary>
        /// Builds the WndManager key from the algo ID alone, e.g. ID 42 gives "algo-detail-42";
        /// being static, it needs no window instance.
        /// </summary>
        public static string GetWndID(ConditionAlgo conditionAlgo)
        {
            return string.Format("algo-detail-{0}", conditionAlgo.ID);
        }

        /// <summary>
        /// Drops the WndManager entry under the key computed in the constructor before the base
        /// closing logic runs.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            VellaTro.cmpt.WndManager.RemoveWnd(this._wndID);
            base.OnClosing(e);
        }
    }

    /// <summary>
    /// 算法交易记录 - 展示记录
    /// </summary>
    public class AlgoTradeUIRecord : TreeNodeBase<AlgoTradeUIRecord>
    {
        /// <summary>
        /// Builds an order row by copying the order fields as they are, turning isBuy 1 into true
        /// and any other value into false.
        /// </summary>
        public AlgoTradeUIRecord(ref OrderData ordData)
        {
            SubmitTime = ordData.submitTime;
            Code = ordData.code;
            IsBuy = (ordData.isBuy == 1);
            Offset = ordData.offset;
            Volume = ordData.originalVol;
            PriceType = ordData.isLimit;
            PriceValue = ordData.price;
            Status = ordData.status;
            StatusMsg = ordData.statusMsg;
            TradedVol = ordData.tradedVol;
            UpdateTime = ordData.updateTime;
            TradingDay = ordData.tradingDay;
        }

        /// <summary>
        /// Builds a trade row at Level 1; fields a trade lacks get fixed values (Volume 0,
        /// PriceType -1, Status 0, TradingDay 0), TradedVol carries the trade's vol and UpdateTime
        /// its datetime, while SubmitTime and StatusMsg keep their defaults.
        /// </summary>
        public AlgoTradeUIRecord(ref TradeData trdData)
        {
            Level = 1;
            Code = trdData.code;
            IsBuy = (trdData.isBuy == 1);
            Offset = trdData.offset;
            Volume = 0;
            PriceType = -1;
            PriceValue = trdData.price;
            Status = 0;
            TradedVol = trdData.vol;
            UpdateTime = trdData.datetime;
            TradingDay = 0;
        }

        /// <summary>
        /// 序号
        /// </summary>
        public int No
        {
            get;
            set;
        }

        /// <summary>
        /// 委托时间
        /// </summary>
        public long SubmitTime
        {
            get;
            set;
        }

        public string Code
        {
            get;
            set;
        }

        public bool IsBuy
        {
            get;
            set;
        }

        /// <summary>
        /// 关键字：枚举FtdcOffsetFlagType
        /// 0开仓1平仓2平今3平昨
        /// 这里OffsetFlag如果为９，那么表示这个ProccessedOrder已经平仓完了。
        /// </summary>
        public int Offset
        {
            get;
            set;
        }

        public int Volume
        {
            get;
            set;
        }

        public int PriceType
        {
            get;
            set;
        }

        public double PriceValue
        {
            get;
            set;
        }

        /// <summary>
        /// 关键字：枚举FtdcOrderStatusType
        /// 状态 0allready1partfilled2allfilled3partfilledbuttotalcanceled4allcanceled5submitted6orderready7orderready8patrallyfilledwaitingcancel9partfilledbutotalcancelingwaitingofficial
        /// </summary>
        private int _status;
        /// <summary>
        /// Status, TradedVol and UpdateTime pass through the base Set with their property name,
        /// unlike the plain auto-properties around them.
        /// </summary>
        public int Status
        {
            get { return _status; }
            set { Set(ref _status, value, "Status"); }
        }

        public string StatusMsg
        {
            get;
            set;
        }

        private int _tradedVol;
        public int TradedVol
        {
            get { return _tradedVol; }
            set { Set(ref _tradedVol, value, "TradedVol"); }
        }

        private long _updateTime;
        public long UpdateTime
        {
            get { return _updateTime; }
            set { Set(ref _updateTime, value, "UpdateTime"); }
        }

        public int TradingDay
        {
            get;
            set;
        }
    }

    public class LevelBgColorConverter : IValueConverter
    {
        /// <summary>
        /// Both brushes are static, so every converter instance hands out the same two brush
        /// objects.
        /// </summary>
        private static SolidColorBrush colorBrush1 = new SolidColorBrush(Color.FromRgb(255, 255, 255));
        private static SolidColorBrush colorBrush2 = new SolidColorBrush(Color.FromRgb(223, 230, 240));

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is unboxed as int, so the binding must supply an int; a null or other type
            // throws here.
            int level = (int)value;
            if (level != 1)
            {
                return colorBrush1;
            }
            else
            {
                return colorBrush2;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The conversion is one-way; converting back always throws.
            throw new NotSupportedException();
        }
    }
}
