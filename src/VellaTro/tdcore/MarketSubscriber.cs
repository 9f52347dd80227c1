/*
 * Quotes of one instrument for a window or an algo (MarketSubscriber), and of a spread of two
 * instruments (BaseCombMarketSubscriber). Creating one subscribes the code at the engine and
 * hooks the pool's quote object; Dispose unhooks it. The actions are called on the thread that
 * updates the pool (the UI thread) and at once with the current quote if one has arrived.
 */
using System;
using VellaTro.dll;
using VellaTro.utility;

namespace VellaTro.tdcore
{
    public class MarketSubscriber : IDisposable
    {
        private ObjectSubscriber<UIMarketData>.Observer m_observer;

        public MarketSubscriber(UIInstrumentData inst, Action<UIMarketData> onMarket)
        {
            UIMarketData md = SystemData.Current.FutureMarketPool.Find(inst.code);
            if (md == null)
            {
                return;
            }
            m_observer = md.Observer.registry(onMarket);
            AlvofenDll.subscribe(inst.code, CSubscribeType.SUBSCRIBE_BASE);
            if (md.IsValid)
            {
                onMarket(md);
            }
        }

        public void Dispose()
        {
            if (m_observer != null)
            {
                m_observer.dispose();
                m_observer = null;
            }
        }
    }

    /// <summary>
    /// Two legs and their spread: LastPrice is leg1 − leg2 by last price, known once both legs
    /// have quoted.
    /// </summary>
    public class BaseCombMarketSubscriber : IDisposable
    {
        private MarketSubscriber m_leg1;
        private MarketSubscriber m_leg2;
        private UIMarketData m_md1;
        private UIMarketData m_md2;
        private Action<BaseCombMarketSubscriber> m_onComb;

        public BaseCombMarketSubscriber(string leg1, Action<UIMarketData> onLeg1, string leg2, Action<UIMarketData> onLeg2, Action<BaseCombMarketSubscriber> onComb)
        {
            m_onComb = onComb;
            UIInstrumentData inst1 = SystemData.Current.findInst(leg1);
            UIInstrumentData inst2 = SystemData.Current.findInst(leg2);
            if (inst1 != null)
            {
                m_leg1 = new MarketSubscriber(inst1, (md) =>
                {
                    m_md1 = md;
                    onLeg1(md);
                    OnLeg();
                });
            }
            if (inst2 != null)
            {
                m_leg2 = new MarketSubscriber(inst2, (md) =>
                {
                    m_md2 = md;
                    onLeg2(md);
                    OnLeg();
                });
            }
        }

        public double LastPrice { get; private set; }

        private void OnLeg()
        {
            if (m_md1 == null || m_md2 == null || !m_md1.IsValid || !m_md2.IsValid)
            {
                return;
            }
            LastPrice = m_md1.LastPrice - m_md2.LastPrice;
            m_onComb(this);
        }

        public void Dispose()
        {
            if (m_leg1 != null) m_leg1.Dispose();
            if (m_leg2 != null) m_leg2.Dispose();
        }
    }
}
