/*
 * Sends one value to every callback registered per account id, passing along the source account
 * id.
 */
using System;
using System.Collections.Generic;

namespace VellaTro.tdcore
{
    public class TradeEventSubscriber<T>
    {
        public Dictionary<string, Action<string, T>> m_subscriberDict
            = new Dictionary<string, Action<string, T>>();

        public void Registry(string accId, Action<string, T> cb)
        {
            // Indexer assignment replaces any existing callback for that account instead of
            // throwing.
            m_subscriberDict[accId] = cb;
        }

        public void UnRegistry(string accId)
        {
            m_subscriberDict.Remove(accId);
        }

        public bool HasSubscriber()
        {
            return m_subscriberDict.Count > 0;
        }

        public void Accept(string srcAccId, T orderSignal)
        {            
            foreach (var item in m_subscriberDict)
                item.Value(srcAccId, orderSignal);
        }
    }
}
