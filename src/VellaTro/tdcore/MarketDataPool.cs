/*
 * Holds, per instrument code, the latest raw depth-market record and a UI market data object, and
 * pushes updated UI objects to registered acceptors. An update takes two calls: UpdateMarket(ref)
 * stores the raw record and returns its holder, or null for an unknown code, and
 * UpdateMarket(holder) applies it to the UI object and publishes it. Instruments must be added
 * before their data arrives. Combination instruments get a DLeggedMarketData.
 */
using VellaTro.dll;
using System;
using System.Collections.Generic;

namespace VellaTro.tdcore
{
    public class OrgMarketData
    {
        public AlvofenDll.CThostFtdcDepthMarketDataField field;
    }

    class MarketDataPool
    {
        private Dictionary<string, OrgMarketData> m_orgMarketDataMap = new Dictionary<string, OrgMarketData>();
        private Dictionary<string, UIMarketData> m_marketDataMap = new Dictionary<string, UIMarketData>();

        private Action<UIMarketData> m_defaultAcceptor;


        public void AddInstrument(UIInstrumentData instrumentData)
        {
            // Dictionary.Add throws for a code already added, so each instrument code can be
            // registered only once.
            m_orgMarketDataMap.Add(instrumentData.code, new OrgMarketData());
            if (instrumentData.IsComb) {
                m_marketDataMap.Add(instrumentData.code,new DLeggedMarketData(instrumentData));
                return;
            }
            m_marketDataMap.Add(instrumentData.code, new UIMarketData(instrumentData));
        }

        public UIMarketData Find(string code) {
            UIMarketData result;
            if (m_marketDataMap.TryGetValue(code, out result)) {
                return result;
            }
            return null;
        }

        /// <summary>
        /// The struct is copied into the existing holder, which is kept and returned. Codes never
        /// added return null.
        /// </summary>
        public OrgMarketData UpdateMarket(ref AlvofenDll.CThostFtdcDepthMarketDataField data)
        {
            OrgMarketData result;
            if (m_orgMarketDataMap.TryGetValue(data.InstrumentID, out result))
            {
                result.field = data;
                return result;
            }
            return null;
        }

        public void UpdateMarket(OrgMarketData data)
        {
            UIMarketData result;
            if (m_marketDataMap.TryGetValue(data.field.InstrumentID, out result))
            {
                result.Update(ref data.field);
                Publish(result);
                return;
            }
            return;
        }

        public void Registry(Action<UIMarketData> acceptor) {
            this.m_defaultAcceptor += acceptor;
        }
        public void UnRegistry(Action<UIMarketData> acceptor) {
            this.m_defaultAcceptor -= acceptor;
        }

        /// <summary>
        /// Acceptors run synchronously on the caller's thread, in registration order.
        /// </summary>
        void Publish(UIMarketData data) {
            if (m_defaultAcceptor != null) {
                m_defaultAcceptor(data);
            }
        }

    }
}
