/*
 * Orders: OrgOrderData wraps one order report as the engine sent it (or a fill turned into a
 * copy-trade signal); UIOrderData is the row an account keeps for an order and updates in place
 * from later reports.
 */
using System;
using System.ComponentModel;
using VellaTro.dll;

namespace VellaTro.tdcore
{
    /// <summary>
    /// Carries either an order report or a fill rebuilt as a fully traded order. IsOrder tells the
    /// two apart.
    /// </summary>
    public class OrgOrderData
    {
        public AlvofenDll.OrderData _data;

        public OrgOrderData(ref AlvofenDll.OrderData data, bool isFromQry, UIInstrumentData inst)
        {
            _data = data;
            this.isFromQry = isFromQry;
            Instrument = inst;
            IsOrder = true;
            // The text of ordId, the same text UIOrderData.SubmitId gives, so an order report and
            // its row can be matched.
            OrderId = data.ordId.ToString();
        }

        /// <summary>
        /// A fill as a signal: the whole volume is traded at the fill price. Its id is the trade
        /// id, so every fill is a signal of its own.
        /// </summary>
        public OrgOrderData(UITradeData trade)
        {
            _data.ordId = trade.orderId;
            _data.srcId = trade.srcId;
            _data.exchId = trade.exchId;
            _data.code = trade.code;
            _data.isBuy = (byte)trade.isBuy;
            _data.offset = (byte)trade.offset;
            _data.price = trade.price;
            // Original and traded volume are both the fill volume, and the status is set to the
            // all-traded status. The signal therefore looks fully filled whatever the order behind
            // it did.
            _data.originalVol = trade.vol;
            _data.tradedVol = trade.vol;
            _data.status = (int)OrderStatus.ORDER_TRADE_ALL;
            _data.submitTime = trade.DataUpdateTime;
            _data.updateTime = trade.DataUpdateTime;
            // The trading day is the local date at construction, as a yyyyMMdd integer. It is not
            // taken from the fill.
            _data.tradingDay = int.Parse(DateTime.Now.ToString("yyyyMMdd"));
            isFromQry = trade.isFromQry;
            Instrument = trade.Instrument;
            IsOrder = false;
            OrderId = trade.id;
        }

        public UIInstrumentData Instrument { get; private set; }

        /// <summary>
        /// False when built from a fill.
        /// </summary>
        public bool IsOrder { get; private set; }

        public string OrderId { get; private set; }

        public bool isFromQry { get; private set; }

        public bool IsBuy
        {
            get { return _data.isBuy == 1; }
        }

        public bool IsOpen
        {
            // Whether the offset opens a position is decided by AlvofenDll.IsOpen.
            get { return AlvofenDll.IsOpen(_data.offset); }
        }

        public bool IsCanceled()
        {
            // Only the cancel-success status counts here. isCompleted asks AlvofenDll about the
            // status instead.
            return _data.status == (int)OrderStatus.ORDER_CANCEL_SUCESS;
        }

        public bool isCompleted()
        {
            return AlvofenDll.isCompletedStatus((OrderStatus)_data.status);
        }
    }

    /// <summary>
    /// Keeps the latest order record, and every column is a read-only property computed from it.
    /// Replacing the record therefore changes all columns together.
    /// </summary>
    public class UIOrderData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private AlvofenDll.OrderData m_data;

        public UIOrderData(string accId, ref AlvofenDll.OrderData data, UIInstrumentData inst)
        {
            AccountId = accId;
            Instrument = inst;
            m_data = data;
        }

        public UIOrderData(string accId, OrgOrderData order)
        {
            AccountId = accId;
            Instrument = order.Instrument;
            m_data = order._data;
        }

        public void update(OrgOrderData order)
        {
            // Replaces the whole record rather than merging fields. AccountId and Instrument stay
            // as set at construction, so the caller must pass a report of the same order.
            m_data = order._data;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
        }

        public bool isCompleted()
        {
            return AlvofenDll.isCompletedStatus((OrderStatus)m_data.status);
        }

        public string AccountId { get; private set; }
        public UIInstrumentData Instrument { get; private set; }

        public long id { get { return m_data.ordId; } }
        /// <summary>
        /// 报单编号的文字形式，即下单回调给出的 submitId
        /// </summary>
        public string SubmitId { get { return m_data.ordId.ToString(); } }
        public long srcId { get { return m_data.srcId; } }
        public string code { get { return m_data.code; } }
        public int exchId { get { return m_data.exchId; } }
        public int isBuy { get { return m_data.isBuy; } }
        public int offset { get { return m_data.offset; } }
        /// <summary>
        /// Text built by AlvofenDll from isBuy and offset together.
        /// </summary>
        public string Direction { get { return AlvofenDll.getOffsetDirection(m_data.isBuy, m_data.offset); } }
        public double price { get { return m_data.price; } }
        public int OriginalVol { get { return m_data.originalVol; } }
        public int TradedVol { get { return m_data.tradedVol; } }
        public int Status { get { return m_data.status; } }
        public string StatusMsg { get { return m_data.statusMsg; } }
        public long submitTimeValue { get { return m_data.submitTime; } }
    }
}
