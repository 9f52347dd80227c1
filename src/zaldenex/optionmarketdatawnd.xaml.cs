/*
 * Shows an option chain for one underlying futures contract and one expiry, with the underlyings
 * listed in a second grid. The constructor lists and subscribes the underlyings that OptionPool
 * provides. Window_Loaded finds the expiry combo box and registers onUpdateMarket with the future
 * market pool. Double-clicking an underlying or choosing an expiry flows through refreshExpireDate
 * and refreshOptionTable, which rebuild the rows, the code-to-row map and the highlight state
 * together. onUpdateMarket then sends underlying ticks to every row and to the strike highlight,
 * and option ticks to their own row, until OnClosing removes the registration.
 */
using VellaTro.cmpt;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace zaldenex
{
    /// <summary>
    /// Interaction logic for OptionMarketDataWnd.xaml
    /// </summary>
    public partial class OptionMarketDataWnd
    {
        /// <summary>
        /// Key under which WndManager tracks this window. ShowWnd looks it up, the constructor adds
        /// it and OnClosing removes it.
        /// </summary>
        public static String WND_ID
        {
            get {
                return "OptionTableMarket";
            }
        }

        public static void ShowWnd()
        {
            // A new maximized window is created only when WndManager.ShowWnd returns false.
            if (!WndManager.ShowWnd(OptionMarketDataWnd.WND_ID)) {
                var wnd = new OptionMarketDataWnd();
                wnd.WindowState = WindowState.Maximized;
                wnd.Show();
            }
        }

        /// <summary>
        /// One row of the chain, holding the call and put of one strike. update routes an option
        /// tick to its side by instrument code. updateUnderlyMarket recalculates intrinsic value,
        /// time value and implied volatility from the underlying's last price. Each value that
        /// changes after construction is a notifying property for the grid.
        /// </summary>
        public class UIOptionTItemData : INotifyPropertyChanged
        {
            private double _underlyLatPrice;
            /// <summary>
            /// Time to expiry in years, computed as days / 365; for example, 73 days gives 0.2.
            /// </summary>
            private double _expireTime;
            /// <summary>
            /// Fixed value passed as the last argument of both implied volatility calls.
            /// </summary>
            private const double _r = 0.032;

            /// <summary>
            /// Null until the call side receives its first tick; updateUnderlyMarket skips the
            /// call-side recalculation while it is null. _putLastUpdateTime plays the same role for
            /// the put.
            /// </summary>
            public String _callLastUpdateTime;
            private double _callImpVol;
            private double _callTimePrice;
            private double _callInPrice;

            private Double _callLastPrice;

            private Double _callBidPrice;

            private Double _callAskPrice;

            private Double _callChange;

            private Double _callChangeRate;
           
            public String _putLastUpdateTime;
            private double _putImpVol;

            private Double _putLastPrice;

            private Double _putBidPrice;

            private Double _putAskPrice;

            private Double _putChange;

            private Double _putChangeRate;

            private double _putTimePrice;

            private double _putInPrice;

            private string _putPriceColor;

            private string _callPriceColor;

            /// <summary>
            /// Default strike cell colour. refreshStrikeBgColor sets highlighted rows to red and
            /// resets them back to this value.
            /// </summary>
            private String _strikePriceBgColor = "#cccccc";

            /// <summary>
            /// The row's strike is taken from the call only. Prices start at 0 and colours at black
            /// until ticks arrive.
            /// </summary>
            public UIOptionTItemData(UIInstrumentData call, UIInstrumentData put, int expireDays)
            {
                StrikePrice = call.strikePrice;
                CallInstrumentName = call.code;
                CallDotLen = call.dotLen;
                CallPriceColor = "#000000";

                PutInstrumentName = put.code;
                PutDotLen = put.dotLen;
                PutPriceColor = "#000000";

                _expireTime = expireDays / 365d;
            }

            public void update(UIMarketData marketData)
            {
                // A tick matching neither code leaves the row unchanged.
                if (CallInstrumentName == marketData.InstrumentID) {
                    CallLastPrice = marketData.LastPrice;
                    CallAskPrice = marketData.AskPrice1;
                    CallBidPrice = marketData.BidPrice1;
                    // Change is measured against the previous settlement price. For example, last
                    // 105 against settlement 100 gives a change of 5 and a rate of 0.05. When
                    // Helper.NOR_VALUE of the settlement is not positive, the rate is 0 instead of
                    // a division by it.
                    CallChange = marketData.LastPrice - marketData.PreSettlementPrice;
                    CallChangeRate = Helper.NOR_VALUE(marketData.PreSettlementPrice) > 0 ? (CallChange/marketData.PreSettlementPrice) : 0;
                    // A zero change counts as Green; only a positive change is Red.
                    CallPriceColor = CallChange > 0 ? "Red" : "Green";
                    CallLastUpdateTime = String.Format("{0}.{1:D3}", marketData.UpdateTime, marketData.UpdateMillisec);

                    // Time value uses the intrinsic value from the latest updateUnderlyMarket. The
                    // volatility uses the cached underlying price, which is 0 until an underlying
                    // tick has been applied, so refreshOptionTable calls updateUnderlyMarket after
                    // update.
                    CallTimePrice = CallLastPrice - CallInPrice;
                    if (_callLastUpdateTime != null) {
                        CallImpVol = AlvofenDll.calcCallImpVol(marketData.LastPrice, _underlyLatPrice, StrikePrice, _expireTime, _r);
                    }
                } else if (PutInstrumentName == marketData.InstrumentID) {
                    PutLastPrice = marketData.LastPrice;
                    PutAskPrice = marketData.AskPrice1;
                    PutBidPrice = marketData.BidPrice1;
                    PutChange = marketData.LastPrice - marketData.PreSettlementPrice;
                    PutChangeRate = Helper.NOR_VALUE(marketData.PreSettlementPrice) > 0 ? (PutChange/marketData.PreSettlementPrice) : 0;
                    PutPriceColor = PutChange > 0 ? "Red" : "Green";
                    PutLastUpdateTime = String.Format("{0}.{1:D3}", marketData.UpdateTime, marketData.UpdateMillisec);

                    // Same steps as the call side, using put intrinsic value and calcPutImpVol.
                    PutTimePrice = PutLastPrice - PutInPrice;
                    if (_putLastUpdateTime != null) {
                        PutImpVol = AlvofenDll.calcPutImpVol(marketData.LastPrice, _underlyLatPrice, StrikePrice, _expireTime, _r);
                    }
                }
            }

            /// <summary>
            /// Intrinsic values are recalculated for both sides on every underlying tick; for
            /// example, underlying 3500 and strike 3400 give call 100 and put 0. Time value and
            /// volatility are recalculated only for a side that has had a tick, so a side without
            /// quotes keeps its zero values.
            /// </summary>
            public void updateUnderlyMarket(UIMarketData underlyMarket)
            {
                _underlyLatPrice = underlyMarket.LastPrice;
                CallInPrice = Math.Max(_underlyLatPrice - StrikePrice, 0);
                if (_callLastUpdateTime != null) {
                    CallTimePrice = CallLastPrice - CallInPrice;
                    CallImpVol = AlvofenDll.calcCallImpVol(CallLastPrice, _underlyLatPrice, StrikePrice, _expireTime, _r);
                }

                PutInPrice = Math.Max(StrikePrice - _underlyLatPrice, 0);
                if (_putLastUpdateTime != null) {
                    PutTimePrice = PutLastPrice - PutInPrice;
                    PutImpVol = AlvofenDll.calcPutImpVol(PutLastPrice, _underlyLatPrice, StrikePrice, _expireTime, _r);
                }
            }

            /// <summary>
            /// This setter and the ones below raise PropertyChanged only when the value differs, so
            /// repeated identical ticks cause no grid refresh.
            /// </summary>
            public String CallLastUpdateTime
            {
                get {
                    return _callLastUpdateTime;
                }
                set {
                    if (value != _callLastUpdateTime) {
                        _callLastUpdateTime = value;
                        SendPropertyChanged("CallLastUpdateTime");
                    }
                }
            }

            public double CallImpVol
            {
                get => _callImpVol;
                set {
                    if (value != _callImpVol) {
                        _callImpVol = value;
                        SendPropertyChanged("CallImpVol");
                    }
                }
            }

            public Double CallTimePrice
            {
                get {
                    return _callTimePrice;
                }
                set {
                    if (value != _callTimePrice) {
                        _callTimePrice = value;
                        SendPropertyChanged("CallTimePrice");
                    }
                }
            }

            public Double CallInPrice
            {
                get {
                    return _callInPrice;
                }
                set {
                    if (value != _callInPrice) {
                        _callInPrice = value;
                        SendPropertyChanged("CallInPrice");
                    }
                }
            }

            public Double CallLastPrice
            {
                get {
                    return _callLastPrice;
                }
                set {
                    if (value != _callLastPrice) {
                        _callLastPrice = value;
                        SendPropertyChanged("CallLastPrice");
                    }
                }
            }

            public Double CallBidPrice
            {
                get {
                    return _callBidPrice;
                }
                set {
                    if (value != _callBidPrice) {
                        _callBidPrice = value;
                        SendPropertyChanged("CallBidPrice");
                    }
                }
            }

            public Double CallAskPrice
            {
                get {
                    return _callAskPrice;
                }
                set {
                    if (value != _callAskPrice) {
                        _callAskPrice = value;
                        SendPropertyChanged("CallAskPrice");
                    }
                }
            }

            public Double CallChange
            {
                get {
                    return _callChange;
                }
                set {
                    if (value != _callChange) {
                        _callChange = value;
                        SendPropertyChanged("CallChange");
                    }
                }
            }

            public Double CallChangeRate
            {
                get {
                    return _callChangeRate;
                }
                set {
                    if (value != _callChangeRate) {
                        _callChangeRate = value;
                        SendPropertyChanged("CallChangeRate");
                    }
                }
            }

            /// <summary>
            /// Plain properties without notification. They are set in the constructor, and the grid
            /// is not told of any later change.
            /// </summary>
            public Int32 CallDotLen { get; set; }
            public String CallInstrumentName { get; set; }
            public double StrikePrice { get; set; }

            public String PutLastUpdateTime
            {
                get {
                    return _putLastUpdateTime;
                }
                set {
                    if (value != _putLastUpdateTime) {
                        _putLastUpdateTime = value;
                        SendPropertyChanged("PutLastUpdateTime");
                    }
                }
            }

            public double PutImpVol
            {
                get => _putImpVol;
                set {
                    if (value != _putImpVol) {
                        _putImpVol = value;
                        SendPropertyChanged("PutImpVol");
                    }
                }
            }

            public Double PutLastPrice
            {
                get {
                    return _putLastPrice;
                }
                set {
                    if (value != _putLastPrice) {
                        _putLastPrice = value;
                        SendPropertyChanged("PutLastPrice");
                    }
                }
            }

            public Double PutBidPrice
            {
                get {
                    return _putBidPrice;
                }
                set {
                    if (value != _putBidPrice) {
                        _putBidPrice = value;
                        SendPropertyChanged("PutBidPrice");
                    }
                }
            }

            public Double PutAskPrice
            {
                get {
                    return _putAskPrice;
                }
                set {
                    if (value != _putAskPrice) {
                        _putAskPrice = value;
                        SendPropertyChanged("PutAskPrice");
                    }
                }
            }

            public String PutInstrumentName { get; set; }
            public Int32 PutDotLen { get; set; }

            public Double PutChange
            {
                get {
                    return _putChange;
                }
                set {
                    if (value != _putChange) {
                        _putChange = value;
                        SendPropertyChanged("PutChange");
                    }
                }
            }

            public Double PutChangeRate
            {
                get {
                    return _putChangeRate;
                }
                set {
                    if (value != _putChangeRate) {
                        _putChangeRate = value;
                        SendPropertyChanged("PutChangeRate");
                    }
                }
            }

            public Double PutTimePrice
            {
                get {
                    return _putTimePrice;
                }
                set {
                    if (value != _putTimePrice) {
                        _putTimePrice = value;
                        SendPropertyChanged("PutTimePrice");
                    }
                }
            }

            public Double PutInPrice
            {
                get {
                    return _putInPrice;
                }
                set {
                    if (value != _putInPrice) {
                        _putInPrice = value;
                        SendPropertyChanged("PutInPrice");
                    }
                }
            }

            public string PutPriceColor
            {
                get {
                    return _putPriceColor;
                }
                set {
                    if (value != _putPriceColor) {
                        _putPriceColor = value;
                        SendPropertyChanged("PutPriceColor");
                    }
                }
            }

            public string CallPriceColor
            {
                get {
                    return _callPriceColor;
                }
                set {
                    if (value != _callPriceColor) {
                        _callPriceColor = value;
                        SendPropertyChanged("CallPriceColor");
                    }
                }
            }

            public String StrikePriceBgColor
            {
                get {
                    return _strikePriceBgColor;
                }
                set {
                    if (value != _strikePriceBgColor) {
                        _strikePriceBgColor = value;
                        SendPropertyChanged("StrikePriceBgColor");
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Every setter passes its name explicitly, so none of them relies on the
            /// CallerMemberName default.
            /// </summary>
            private void SendPropertyChanged([CallerMemberName] String propertyName = "none passed")
            {
                // With no subscribers there is nothing to notify.
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Rows of the chain in ascending strike order; refreshStrikeBgColor depends on this order.
        /// </summary>
        ObservableCollection<UIOptionTItemData> m_optionList = new ObservableCollection<UIOptionTItemData>();

        /// <summary>
        /// Combo box item wrapping one expiry day string in yyyyMMdd form, as read from OptionPool.
        /// </summary>
        private class ExpireDate
        {
            public ExpireDate(String day)
            {
                Day         = day;
            }

            public String Day { get; set; }
        }
        /// <summary>
        /// Items of the expiry combo box; refreshExpireDate refills this collection in place.
        /// </summary>
        ObservableCollection<ExpireDate> m_expireDateList = new ObservableCollection<ExpireDate>();
        /// <summary>
        /// Found in the table's visual tree in Window_Loaded; null until then.
        /// </summary>
        ComboBox m_expireDateComboBox;

        /// <summary>
        /// Underlying futures shown in the upper grid; the same market data objects are stored in
        /// m_idxMap.
        /// </summary>
        ObservableCollection<UIMarketData> m_futureList = new ObservableCollection<UIMarketData>();
        /// <summary>
        /// Maps each underlying code to its market data, for the underlyings whose market data
        /// existed at construction. onUpdateMarket uses it to recognise underlying ticks.
        /// </summary>
        Dictionary<String, UIMarketData>   m_idxMap     = new Dictionary<String, UIMarketData>();
        
        /// <summary>
        /// Selected underlying code; defaults to the first underlying with a known instrument.
        /// </summary>
        String _currCode;
        /// <summary>
        /// Selected expiry, a yyyyMMdd string taken from the combo box.
        /// </summary>
        String _currDate;

        public OptionMarketDataWnd()
        {
            InitializeComponent();
            // Bound once; refreshOptionTable changes the collection's contents, not the binding.
            OptionMarketTPanel.DataTable.ItemsSource = m_optionList;

            this.FutureMarketPanel.DataTable.ItemsSource = m_futureList;
            // Double-clicking a future makes it the current underlying and reloads its expiries,
            // which in turn rebuilds the table.
            this.FutureMarketPanel.DataTable.MouseDoubleClick += (sender, e) => {
                try {
                    UIMarketData selected = (UIMarketData)this.FutureMarketPanel.DataTable.SelectedItem;
                    if (selected != null) {
                        _currCode = selected.InstrumentID;
                        refreshExpireDate();
                    }
                } catch (Exception ex) {
                    // Any failure here is shown as a message with the stack trace instead of
                    // propagating out of the handler.
                    Helper.showErrorMsg(ex.StackTrace);
                }
            };
            // An underlying is listed only if SystemData knows its instrument and has market data
            // for it. It is subscribed, and can become the default, whenever the instrument is
            // known.
            foreach (var it in OptionPool.Current.GetUnderlyCollection()) {
                UIInstrumentData inst = SystemData.Current.findInst(it);
                if (inst != null) {
                    UIMarketData marketData = SystemData.Current.FutureMarketPool.Find(it);
                    if (marketData != null) {
                        m_idxMap.Add(it, marketData);
                        this.m_futureList.Add(marketData);
                    }

                    if (_currCode == null) _currCode = inst.code;

                    AlvofenDll.subscribe(it, CSubscribeType.SUBSCRIBE_BASE);
                }
            }

            WndManager.AddWnd(WND_ID, this);
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The expiry combo box lives inside the table's template, so it can only be looked up
            // by name once the visual tree exists after loading.
            m_expireDateComboBox = UIHelper.GetVisualChild<ComboBox>(OptionMarketTPanel.DataTable, v => v.Name == "ExpireDateList");
            if (m_expireDateComboBox != null) {
                m_expireDateComboBox.SelectionChanged += (sender1, e1) => {
                    // SelectedItem is null while the expiry list is being cleared and refilled,
                    // and those changes are ignored.
                    if (m_expireDateComboBox.SelectedItem == null) return;

                    _currDate = ((ExpireDate)m_expireDateComboBox.SelectedItem).Day;
                    refreshOptionTable();
                };

                // Initial fill of the expiries for the default underlying.
                refreshExpireDate();
            }

            // Ticks are routed to onUpdateMarket from here on; OnClosing removes the registration.
            SystemData.Current.FutureMarketPool.Registry(onUpdateMarket); 
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Undo both registrations so that neither the pool nor WndManager keeps referring to
            // this window.
            SystemData.Current.FutureMarketPool.UnRegistry(onUpdateMarket);
            WndManager.RemoveWnd(WND_ID);
            base.OnClosing(e);
        }

        /// <summary>
        /// Maps each option code to its row, covering both the call and the put code of every row
        /// in the current table. It is rebuilt together with the rows.
        /// </summary>
        private Dictionary<String, UIOptionTItemData> m_optionMarketMap = new Dictionary<string, UIOptionTItemData>();
        private void onUpdateMarket(UIMarketData data)
        {
            // Only ticks of the selected underlying drive the rows; ticks of other listed
            // underlyings are ignored. Every row receives the stored m_idxMap entry, and the
            // highlight follows the tick's last price.
            if (this.m_idxMap.TryGetValue(data.InstrumentID, out UIMarketData marketData) && _currCode == data.InstrumentID) {
                foreach (var it in m_optionList) {
                    it.updateUnderlyMarket(marketData);
                }

                refreshStrikeBgColor(data.LastPrice);
            }

            // An option tick goes to the row holding its code. Codes of other expiries or
            // underlyings are not in the map.
            if (m_optionMarketMap.TryGetValue(data.InstrumentID, out UIOptionTItemData itemData)) {
                itemData.update(data);
            }
        }

        private void refreshExpireDate()
        {
            // The list is cleared first, so with no underlying selected the combo box ends up
            // empty.
            m_expireDateList.Clear();
            if (_currCode == null) return;

            var coll = OptionPool.Current.GetExpireDate(_currCode);
            if (coll != null) {
                foreach (var it in coll) {
                    DateTime expDate = DateTime.ParseExact(it, "yyyyMMdd", CultureInfo.CurrentCulture);
                    // Each expiry parses to midnight of its day, so DateTime.Now is already later
                    // on the expiry day itself. That date is dropped along with earlier ones.
                    if (DateTime.Now > expDate) continue;
                    this.m_expireDateList.Add(new ExpireDate(it));
                }
                // Bind the combo box once; later refills reuse the same collection.
                if (this.m_expireDateComboBox.ItemsSource == null) {
                    this.m_expireDateComboBox.ItemsSource = this.m_expireDateList;
                }

                // Selecting the first remaining expiry normally rebuilds the table through the
                // SelectionChanged handler. With exactly one expiry, the date is also read and the
                // table rebuilt here directly.
                this.m_expireDateComboBox.SelectedIndex = 0;
                if (this.m_expireDateList.Count == 1) {
                    _currDate = ((ExpireDate)m_expireDateComboBox.SelectedItem).Day;
                    refreshOptionTable();
                }  
            } else {
                // No expiries are known, so the cleared list is bound and the combo box shows
                // nothing.
                this.m_expireDateComboBox.ItemsSource = this.m_expireDateList;
            }
        }

        /// <summary>
        /// First row and number of rows currently highlighted by refreshStrikeBgColor.
        /// </summary>
        int _strikeColorBeginIndex;
        int _strikeColorLength;
        private void refreshOptionTable()
        {
            // Highlight bookkeeping is reset together with the rows so that refreshStrikeBgColor
            // never indexes rows that have been removed.
            _strikeColorBeginIndex = _strikeColorLength = 0;
            this.m_optionList.Clear();
            m_optionMarketMap.Clear();

            // Without both an underlying and an expiry, the table stays empty.
            if (_currDate == null || _currCode == null) return;
            var expiryOptions = OptionPool.Current.GetExpireDateOption(_currCode, _currDate);
            if (expiryOptions == null) return;            
            // Sort strikes ascending; the scan in refreshStrikeBgColor relies on this row order.
            SortedSet<double> sortSet = new SortedSet<double>();
            foreach (var it in expiryOptions.OptionMap.Keys)
                sortSet.Add(it);
            
            DateTime expireDay = DateTime.ParseExact(_currDate, "yyyyMMdd", CultureInfo.CurrentCulture);
            // timeSpan.Days is the number of whole days to midnight of the expiry, truncated; for
            // example, 2 days 14 hours gives 2.
            var timeSpan = expireDay.Subtract(DateTime.Now);
            var underlyMarket = SystemData.Current.FutureMarketPool.Find(_currCode);
            // Without market data for the underlying the table stays empty, and no option ticks
            // are routed because the map is empty too.
            if (underlyMarket == null) return;

            foreach (var it in sortSet) {
                OptionPool.StrikeOption model = expiryOptions.OptionMap[it];
                UIOptionTItemData tableItem = new UIOptionTItemData(model.Call, model.Put, timeSpan.Days);
                // Dictionary.Add throws on a duplicate key, so a code that is already mapped keeps
                // its first row.
                if (!m_optionMarketMap.ContainsKey(model.Call.code))
                    m_optionMarketMap.Add(model.Call.code, tableItem);
                if (!m_optionMarketMap.ContainsKey(model.Put.code))
                    m_optionMarketMap.Add(model.Put.code, tableItem);
                                
                // Apply any existing snapshots so the row is filled before the first live tick.
                // updateUnderlyMarket follows update so that intrinsic value, time value and
                // volatility use the underlying price.
                UIMarketData md = SystemData.Current.FutureMarketPool.Find(model.Call.code);
                if (md != null) {
                    tableItem.update(md);
                    if (underlyMarket != null) {
                        tableItem.updateUnderlyMarket(underlyMarket);
                    }
                }
                

                md = SystemData.Current.FutureMarketPool.Find(model.Put.code);
                if (md != null) {
                    tableItem.update(md);
                    if (underlyMarket != null) {
                        tableItem.updateUnderlyMarket(underlyMarket);
                    }
                }        
                m_optionList.Add(tableItem);
                // Both option codes of every shown row are subscribed.
                AlvofenDll.subscribe(model.Call.code, CSubscribeType.SUBSCRIBE_BASE);
                AlvofenDll.subscribe(model.Put.code,  CSubscribeType.SUBSCRIBE_BASE);
            }

            // Highlight the strikes around the underlying's current last price.
            refreshStrikeBgColor(underlyMarket.LastPrice);
        }

        /// <summary>
        /// Highlights the strike equal to the underlying price, or the two strikes around it. The
        /// scan leaves beginIdx at the last strike below the price and oldIdx at the first strike
        /// at or above it. With strikes 3400, 3500 and 3600, price 3450 gives begin 0 and old 1, so
        /// rows 0 and 1; price 3500 gives row 1 only. Price 3300 leaves begin at -1 and price 3700
        /// leaves begin at the last row, and both return without changing the highlight.
        /// </summary>
        private void refreshStrikeBgColor(double underlyPrice)
        {
            int beginIdx = -1;
            int oldIdx   = -1;
            foreach (var it in m_optionList) {
                if (it.StrikePrice == underlyPrice) {
                    ++oldIdx;
                    beginIdx = oldIdx;
                    break;
                } else if (it.StrikePrice > underlyPrice) {
                    ++oldIdx;
                    break;
                } else {
                    beginIdx++;
                    oldIdx++;
                }
            }
            // Also returns for an empty table, and when the price equals the highest strike,
            // because beginIdx is then the last row.
            if (oldIdx == -1 || beginIdx == -1 || beginIdx == m_optionList.Count - 1) 
                return;
            Int32 length = oldIdx - beginIdx + 1;
            // The range is unchanged, so there is nothing to repaint.
            if (_strikeColorBeginIndex == beginIdx && _strikeColorLength == length) {
                return;
            }

            // Reset the previous range to the default colour. The stored indices are valid because
            // refreshOptionTable zeroes them whenever the rows are replaced.
            for (int idx = _strikeColorBeginIndex; idx < _strikeColorBeginIndex + _strikeColorLength; ++idx) {
                m_optionList[idx].StrikePriceBgColor = "#cccccc";
            }
            
            _strikeColorBeginIndex = beginIdx;
            _strikeColorLength     = length;
            
            for (int idx = _strikeColorBeginIndex; idx < _strikeColorBeginIndex + _strikeColorLength; ++idx) {
                m_optionList[idx].StrikePriceBgColor = "#ff0000";
            }
        }
    }
}
