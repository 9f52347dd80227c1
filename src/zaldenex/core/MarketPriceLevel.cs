/*
 * One row of the price ladder (GridTradePanel): a price, its place against the book (ask side,
 * bid side or between, ask1/bid1 row), the bid/ask volume and last-trade volume shown on it, the
 * session high/low marks, the account's position opened at that price, and the resting buy and
 * sell orders at that price with their unfilled volume.
 */
using System.Collections.Generic;
using System.ComponentModel;

using VellaTro.tdcore;
using VellaTro.utility;

namespace zaldenex.core
{
    public class MarketPriceLevel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void Set<T>(ref T field, T value, string name)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        private double _price;
        /// <summary>
        /// 价格
        /// </summary>
        public double Price
        {
            get { return _price; }
            set { Set(ref _price, value, "Price"); }
        }

        private int _isUpMidDown;
        /// <summary>
        /// 0 = 买一与卖一之间, 1 = 卖方(卖一及以上), 2 = 买方(买一及以下)
        /// </summary>
        public int IsUpMidDown
        {
            get { return _isUpMidDown; }
            set { Set(ref _isUpMidDown, value, "IsUpMidDown"); }
        }

        private int _priceType;
        /// <summary>
        /// 0 = 普通价位, 2 = 卖一价, 3 = 买一价
        /// </summary>
        public int PriceType
        {
            get { return _priceType; }
            set { Set(ref _priceType, value, "PriceType"); }
        }

        private int _vol;
        /// <summary>
        /// 买一/卖一挂单量
        /// </summary>
        public int Vol
        {
            get { return _vol; }
            set { Set(ref _vol, value, "Vol"); }
        }

        private int _tradeVol;
        /// <summary>
        /// 最新成交量(现手)
        /// </summary>
        public int TradeVol
        {
            get { return _tradeVol; }
            set { Set(ref _tradeVol, value, "TradeVol"); }
        }

        private int _buyPosition;
        /// <summary>
        /// 该价位的多头持仓
        /// </summary>
        public int BuyPosition
        {
            get { return _buyPosition; }
            set { Set(ref _buyPosition, value, "BuyPosition"); }
        }

        private int _sellPosition;
        /// <summary>
        /// 该价位的空头持仓
        /// </summary>
        public int SellPosition
        {
            get { return _sellPosition; }
            set { Set(ref _sellPosition, value, "SellPosition"); }
        }

        private int _buyOrderLeave;
        /// <summary>
        /// 该价位买委托的未成交量
        /// </summary>
        public int BuyOrderLeave
        {
            get { return _buyOrderLeave; }
            private set { Set(ref _buyOrderLeave, value, "BuyOrderLeave"); }
        }

        private int _sellOrderLeave;
        /// <summary>
        /// 该价位卖委托的未成交量
        /// </summary>
        public int SellOrderLeave
        {
            get { return _sellOrderLeave; }
            private set { Set(ref _sellOrderLeave, value, "SellOrderLeave"); }
        }

        private bool _isHighest;
        /// <summary>
        /// 当日最高价
        /// </summary>
        public bool IsHighest
        {
            get { return _isHighest; }
            private set { Set(ref _isHighest, value, "IsHighest"); }
        }

        private bool _isLowest;
        /// <summary>
        /// 当日最低价
        /// </summary>
        public bool IsLowest
        {
            get { return _isLowest; }
            private set { Set(ref _isLowest, value, "IsLowest"); }
        }

        private List<PriceOrderValue> _buyOrderList = new List<PriceOrderValue>();
        public List<PriceOrderValue> BuyOrderList
        {
            get { return _buyOrderList; }
        }

        private List<PriceOrderValue> _sellOrderList = new List<PriceOrderValue>();
        public List<PriceOrderValue> SellOrderList
        {
            get { return _sellOrderList; }
        }

        /// <summary>
        /// Marks the row as the session high or low when its price equals the quote's.
        /// </summary>
        public void SetPriceFlag(UIMarketData marketData)
        {
            IsHighest = Helper.isZero(Price - marketData.HighestPrice);
            IsLowest = Helper.isZero(Price - marketData.LowestPrice);
        }

        public void SetHighestFlag()
        {
            IsHighest = true;
        }

        public void RemoveHighestFlag()
        {
            IsHighest = false;
        }

        public void SetLowestFlag()
        {
            IsLowest = true;
        }

        public void RemoveLowestFlag()
        {
            IsLowest = false;
        }

        /// <summary>
        /// Applies an order report: a live order is added or its unfilled volume refreshed, a
        /// completed one (filled or cancelled) leaves the row.
        /// </summary>
        public void UpdateOrder(OrgOrderData order)
        {
            int leave = order.isCompleted() ? 0 : order._data.originalVol - order._data.tradedVol;
            SetOrder(order.IsBuy, order._data.ordId, leave);
        }

        /// <summary>
        /// Puts a running order of the account on the row (used after a contract or account
        /// switch).
        /// </summary>
        public void LoadOrderList(UIOrderData order)
        {
            SetOrder(order.isBuy == 1, order.id, order.OriginalVol - order.TradedVol);
        }

        /// <summary>
        /// 清除委托及持仓信息
        /// </summary>
        public void ClearOrderInfo()
        {
            _buyOrderList.Clear();
            _sellOrderList.Clear();
            BuyOrderLeave = 0;
            SellOrderLeave = 0;
            BuyPosition = 0;
            SellPosition = 0;
        }

        private void SetOrder(bool isBuy, long ordId, int leave)
        {
            List<PriceOrderValue> list = isBuy ? _buyOrderList : _sellOrderList;
            int idx = list.FindIndex(v => v.OrdId == ordId);
            if (leave > 0)
            {
                if (idx < 0)
                {
                    list.Add(new PriceOrderValue() { OrdId = ordId, Vol = leave });
                }
                else
                {
                    list[idx].Vol = leave;
                }
            }
            else if (idx >= 0)
            {
                list.RemoveAt(idx);
            }

            int sum = 0;
            foreach (var v in list)
            {
                sum += v.Vol;
            }
            if (isBuy)
            {
                BuyOrderLeave = sum;
            }
            else
            {
                SellOrderLeave = sum;
            }
        }
    }
}
