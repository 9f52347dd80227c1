/*
 * One-shot millisecond tasks: AddMSTask runs an action once, on a pool thread, after the given
 * number of milliseconds, unless RemoveTask cancels it first. Ids start at 1, so 0 never names a
 * task.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace VellaTro.utility
{
    public class MMTimer
    {
        public static MMTimer Current = new MMTimer();

        private readonly object m_lock = new object();
        private readonly Dictionary<long, Timer> m_tasks = new Dictionary<long, Timer>();
        private long m_lastId = 0;

        public long AddMSTask(int ms, Action action)
        {
            long id = Interlocked.Increment(ref m_lastId);
            lock (m_lock)
            {
                var timer = new Timer(_ =>
                {
                    // Only a task still registered runs, so a RemoveTask that wins the race
                    // cancels it.
                    lock (m_lock)
                    {
                        if (!m_tasks.Remove(id, out Timer t))
                        {
                            return;
                        }
                        t.Dispose();
                    }
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLog("[MMTimer] task {0} failed: {1}", id, ex.Message);
                    }
                }, null, Timeout.Infinite, Timeout.Infinite);
                m_tasks.Add(id, timer);
                timer.Change(Math.Max(0, ms), Timeout.Infinite);
            }
            return id;
        }

        public void RemoveTask(long id)
        {
            lock (m_lock)
            {
                if (m_tasks.Remove(id, out Timer t))
                {
                    t.Dispose();
                }
            }
        }
    }
}
