/*
 * Keeps a two-level table of trade signals, with the orders raised for each signal nested beneath
 * it. OnSignal creates one top-level record per signal id, or only refreshes the update time of a
 * signal it already holds. It keeps every signal record in a dictionary keyed by id and in an
 * ordered observable list bound to the table. OnOrder finds the parent signal by SignalId, then
 * either updates the child with the same OrderId or appends a new child; an order whose signal has
 * not arrived yet is not kept. Export flattens parents and children into a temporary grid, and the
 * two converters supply the direction text and the row background.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using VellaTro.gdsyn.model;
using VellaTro.dll;
using zaldenex.core;

namespace zaldenex.tradecpsys
{
    public partial class SignalTreeTable : UserControl
    {
        public SignalTreeTable()
        {
            InitializeComponent();
            // The grid is bound to the observable list once, so later inserts in AddSignalRecord
            // appear without rebinding.
            SignalTable.ItemsSource = m_signalList;
        }

        public void OnSignal(TradeSignal tradeSignal)
        {
            SignalOrderUIRecord item;
            // For a signal id already seen, only UpdateTime changes; every other field keeps the
            // value from the first arrival.
            if(m_signalDict.TryGetValue(tradeSignal.Id, out item))
            {
                item.UpdateTime = tradeSignal.UpdateTime;
                return;
            }
            item = new SignalOrderUIRecord();
            // Level 0 marks a signal row, and Level 1 marks an order row.
            item.Level = 0;
            item.SignalTime = tradeSignal.CreateTime;
            item.UpdateTime = tradeSignal.UpdateTime;
            item.TradeAccountNick = tradeSignal.Nick;
            item.InstrumentCode = tradeSignal.Symbol;
            item.IsBuy = tradeSignal.IsBuy;
            item.Offset = tradeSignal.Offset;
            item.Volume = tradeSignal.Volume;
            item.PriceValue = tradeSignal.Price;
            // Signal rows always show price type 0; only order rows carry the order's own
            // PriceType.
            item.PriceType = 0;
            item.TradingDay = tradeSignal.TradingDay;
            // Add cannot hit a duplicate key here, because TryGetValue has just failed for this
            // id.
            m_signalDict.Add(tradeSignal.Id, item);
            AddSignalRecord(item);
        }

        public void OnOrder(SignalOrder signalOrder)
        {
            // Orders are matched to their parent only through m_signalDict, so an order for an
            // unknown signal id is dropped.
            if(m_signalDict.TryGetValue(signalOrder.SignalId, out SignalOrderUIRecord item))
            {
                // A linear scan over the children matches on OrderId. A repeat order refreshes
                // only TradedVol, Status and UpdateTime, the members that go through Set.
                foreach(var child in item.Children)
                {
                    if(child.OrderId == signalOrder.OrderId)
                    {
                        child.TradedVol = signalOrder.TradedVol;
                        child.Status = signalOrder.Status;
                        child.UpdateTime = signalOrder.UpdateTime;
                        return;
                    }
                }
                var orderItem = new SignalOrderUIRecord();
                orderItem.Level = 1;
                orderItem.OrderId = signalOrder.OrderId;
                orderItem.TradeAccountNick = signalOrder.Nick;
                orderItem.InstrumentCode = signalOrder.InstrumentCode;
                orderItem.IsBuy = signalOrder.IsBuy;
                orderItem.Offset = signalOrder.Offset;
                orderItem.Volume = signalOrder.Volume;
                orderItem.PriceValue = signalOrder.OrderPrice;

                orderItem.PriceType = signalOrder.PriceType;
                orderItem.IsReversed = signalOrder.IsReversed;
                orderItem.Status = signalOrder.Status;
                orderItem.TradedVol = signalOrder.TradedVol;
                orderItem.UpdateTime = signalOrder.UpdateTime;
                orderItem.TradingDay = signalOrder.TradingDay;

                // New orders are appended, so children stay in arrival order.
                item.Children.Add(orderItem);
            }
        }

        /// <summary>
        /// Keeps m_signalList sorted newest first: by TradingDay descending, then by SignalTime,
        /// where a positive CompareCounterTime result puts the record ahead. For example, with
        /// trading days 12 and 10 in the list, a record with day 11 is inserted at index 1. With an
        /// equal day and an equal time, the record goes after the existing rows.
        /// </summary>
        private void AddSignalRecord(SignalOrderUIRecord record)
        {
            for (int i = 0; i < m_signalList.Count; ++i)
            {
                if (record.TradingDay > m_signalList[i].TradingDay)
                {
                    m_signalList.Insert(i, record);
                    return;
                }
                else if (record.TradingDay == m_signalList[i].TradingDay
                    && AlvofenDll.CompareCounterTime(record.SignalTime, m_signalList[i].SignalTime) > 0)
                {
                    m_signalList.Insert(i, record);
                    return;
                }
            }
            // An empty list, or a record older than every row, ends up at the end.
            m_signalList.Add(record);
        }

        /// <summary>
        /// 导出: each signal row followed by its order rows, in the header's columns (raw values).
        /// </summary>
        public void Export()
        {
            var grid = new DataGrid { AutoGenerateColumns = false };
            // Each comma-separated entry is "header:property path". The part before the colon
            // becomes the column header and the part after it the binding path, so neither part
            // may contain ':' or ','.
            foreach (var col in "时间:SignalTime,账户:TradeAccountNick,合约:InstrumentCode,买入:IsBuy,开平:Offset,手数:Volume,价格:PriceValue,价格类型:PriceType,反向:IsReversed,本地单号:OrderId,状态:Status,成交:TradedVol,更新时间:UpdateTime".Split(','))
            {
                grid.Columns.Add(new DataGridTextColumn { Header = col.Split(':')[0], Binding = new Binding(col.Split(':')[1]) });
            }
            // Rows are flattened so that each signal is followed at once by its orders, keeping
            // the sorted signal order.
            var rows = new List<SignalOrderUIRecord>();
            foreach (var item in m_signalList)
            {
                rows.Add(item);
                rows.AddRange(item.Children);
            }
            grid.ItemsSource = rows;
            VellaTro.utility.Helper.exportFile(grid);
        }

        /// <summary>
        /// Maps a signal id to its top-level record; order records are never stored here, and
        /// nothing removes entries.
        /// </summary>
        private Dictionary<string, SignalOrderUIRecord> m_signalDict = new Dictionary<string, SignalOrderUIRecord>();
        /// <summary>
        /// Holds only top-level signal rows in sorted order; order rows are reached through each
        /// row's Children.
        /// </summary>
        private ObservableCollection<SignalOrderUIRecord> m_signalList = new ObservableCollection<SignalOrderUIRecord>();
    }

    /// <summary>
    /// One row type serves both signal rows (Level 0) and order rows (Level 1). Only Status,
    /// TradedVol and UpdateTime go through the base class's Set with their property name. The other
    /// members are plain auto-properties, set once when the row is built.
    /// </summary>
    public class SignalOrderUIRecord : zaldenex.core.TreeNodeBase<SignalOrderUIRecord>
    {
        public long SignalTime { get; set; }    //跟单单触发时间
        public string TradeAccountNick { get; set; }    //交易账号/备注
        public string InstrumentCode { get; set; }  //合约代码
        public bool IsBuy { get; set; }
        public int Offset { get; set; } //开平标志

        public int Volume { get; set; } //手数

        public double PriceValue { get; set; }   //价格值

        public int PriceType { get; set; }  //价格类型

        public string OrderId { get; set; }    //本地单号


        public bool IsReversed { get; set; }

        private int _status = 0;
        public int Status
        {
            get { return _status; }
            set { Set(ref _status, value, "Status"); }
        }

        private int _tradedVol = 0;
        public int TradedVol
        {
            get { return _tradedVol; }
            set { Set(ref _tradedVol, value, "TradedVol"); }
        }

        private long _updateTime = 0;
        public long UpdateTime
        {
            get { return _updateTime; }
            set { Set(ref _updateTime, value, "UpdateTime"); }
        }

        public int TradingDay { get; set; }
    }

    /// <summary>
    /// Expects values[0] as a boxed int and values[1] as a boxed bool; any other type makes a cast
    /// throw. A first value of 0 gives null, so the cell stays empty. Otherwise false gives "同向"
    /// and true gives "反向"; for example, (1, true) returns "反向".
    /// </summary>
    public class GDTradeDirectConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if ((int)values[0] == 0)
            {
                return null;
            }
            if (!(bool)values[1])
            {
                return "同向";
            }
            return "反向";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only one-way conversion is supported.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// An int equal to 1 maps to white, and any other int maps to the light blue-grey brush; a
    /// non-int value makes the cast throw.
    /// </summary>
    public class SignalBgColorConverter : IValueConverter
    {
        /// <summary>
        /// The brushes are static, so every conversion returns the same two brush objects.
        /// </summary>
        private static SolidColorBrush colorBrush1 = new SolidColorBrush(Color.FromRgb(255, 255, 255));
        private static SolidColorBrush colorBrush2 = new SolidColorBrush(Color.FromRgb(223, 230, 240));

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((int)value != 1)
            {
                return colorBrush2;
            }
            return colorBrush1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
