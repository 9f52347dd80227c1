/*
 * Observers of one value (ObjectSubscriber<T>) and of values keyed by K (ObjectSubscriberPool):
 * registering gives a handle (an Observer to dispose, or an id to unregistry); emit calls every
 * registered action with the new value. Registering and disposing are safe from any thread and
 * from inside an action.
 */
using System;
using System.Collections.Generic;

namespace VellaTro.utility
{
    public class ObjectSubscriber<T>
    {
        /// <summary>
        /// Handle of one registration; dispose removes it.
        /// </summary>
        public class Observer
        {
            private ObjectSubscriber<T> m_owner;
            internal int m_id;

            internal Observer(ObjectSubscriber<T> owner, int id)
            {
                m_owner = owner;
                m_id = id;
            }

            public void dispose()
            {
                m_owner.unregistry(m_id);
            }
        }

        private readonly object m_lock = new object();
        private Dictionary<int, Action<T>> m_actions = new Dictionary<int, Action<T>>();
        private int m_lastId = 0;

        public Observer registry(Action<T> action)
        {
            return new Observer(this, RegistryWithID(action));
        }

        /// <summary>
        /// Ids start at 1, so 0 can stand for "not registered".
        /// </summary>
        public int RegistryWithID(Action<T> action)
        {
            lock (m_lock)
            {
                int id = ++m_lastId;
                m_actions.Add(id, action);
                return id;
            }
        }

        public void unregistry(int id)
        {
            lock (m_lock)
            {
                m_actions.Remove(id);
            }
        }

        public void emit(T value)
        {
            List<Action<T>> actions;
            lock (m_lock)
            {
                actions = new List<Action<T>>(m_actions.Values);
            }
            foreach (var action in actions)
            {
                action(value);
            }
        }
    }

    public class ObjectSubscriberPool<K, V>
    {
        private readonly object m_lock = new object();
        private Dictionary<K, ObjectSubscriber<V>> m_pool = new Dictionary<K, ObjectSubscriber<V>>();

        public ObjectSubscriber<V>.Observer subscribe(K key, Action<V> action)
        {
            ObjectSubscriber<V> subscriber;
            lock (m_lock)
            {
                if (!m_pool.TryGetValue(key, out subscriber))
                {
                    subscriber = new ObjectSubscriber<V>();
                    m_pool.Add(key, subscriber);
                }
            }
            return subscriber.registry(action);
        }

        /// <summary>
        /// A key nobody subscribed is ignored.
        /// </summary>
        public void emit(K key, V value)
        {
            ObjectSubscriber<V> subscriber;
            lock (m_lock)
            {
                if (!m_pool.TryGetValue(key, out subscriber))
                {
                    return;
                }
            }
            subscriber.emit(value);
        }

        public void Clear()
        {
            lock (m_lock)
            {
                m_pool.Clear();
            }
        }
    }
}
