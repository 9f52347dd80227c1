/*
 * Dispatches (key, data) events to listeners registered either for one key or for every key.
 * execute calls the all-key listeners first and then those registered for that key. A key whose
 * handlers have all been removed is dropped from the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VellaTro.tdcore
{
    public class DictionaryListener<K,T>
    {
        private Dictionary<K, Action<K, T>> m_listenMap = new Dictionary<K, Action<K, T>>();
        private Action<K, T> m_listener;
        public void registry(K key, Action<K, T> listener) {
            if (m_listenMap.ContainsKey(key)) {
                m_listenMap[key] += listener;
            } else {
                m_listenMap.Add(key, listener);
            }
        }

        /// <summary>
        /// After unsubscribing, the key is removed once its delegate chain becomes null, so the map
        /// keeps no dead keys.
        /// </summary>
        public void remove(K code, Action<K, T> listener) {
            if (m_listenMap.ContainsKey(code)) {
                m_listenMap[code] -= listener;
                Action<K,T> al = m_listenMap[code];
                if (al == null || al.GetInvocationList().Count() == 0) {
                    m_listenMap.Remove(code);
                }
            }
        }

        public void registry(Action<K, T> listener) {
            m_listener += listener;
        }

        public void remove(Action<K, T> listener)
        {
            m_listener -= listener;
        }

        /// <summary>
        /// A key with no specific listeners still reaches the all-key listeners.
        /// </summary>
        public void execute(K key, T data) {
            if (m_listener != null) {
                m_listener(key,data);
            }
            if (m_listenMap.ContainsKey(key))
            {
                Action<K, T> t;
                if ((t = m_listenMap[key]) != null) {
                    t(key, data);
                }
            }
        }
    }
}
