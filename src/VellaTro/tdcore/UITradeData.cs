/*
 * One fill of an account, from the engine's TradeData.
 */
using VellaTro.dll;

namespace VellaTro.tdcore
{
    public class UITradeData
    {
        private AlvofenDll.TradeData m_data;

        public UITradeData(ref AlvofenDll.TradeData data, bool isFromQry, UIInstrumentData inst)
        {
            m_data = data;
            this.isFromQry = isFromQry;
            Instrument = inst;
        }

        public UIInstrumentData Instrument { get; private set; }
        /// <summary>
        /// True when the fill came with the account's query rather than pushed live.
        /// </summary>
        public bool isFromQry { get; private set; }

        public string id { get { return m_data.id; } }
        public long orderId { get { return m_data.ordId; } }
        /// <summary>
        /// 所属报单的 submitId（报单编号的文字形式）
        /// </summary>
        public string orderSubmitId { get { return m_data.ordId.ToString(); } }
        public long srcId { get { return m_data.srcId; } }
        public string code { get { return m_data.code; } }
        public int exchId { get { return m_data.exchId; } }
        public int isBuy { get { return m_data.isBuy; } }
        public int offset { get { return m_data.offset; } }
        public string Direction { get { return AlvofenDll.getOffsetDirection(m_data.isBuy, m_data.offset); } }
        public double price { get { return m_data.price; } }
        public int vol { get { return m_data.vol; } }
        /// <summary>
        /// 成交时间，柜台时间格式（HHmmss + 6 位微秒）
        /// </summary>
        public long DataUpdateTime { get { return m_data.datetime; } }

        public bool IsOpen
        {
            get { return AlvofenDll.IsOpen(m_data.offset); }
        }
    }
}
