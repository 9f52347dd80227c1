/*
 * Keeps one account's algorithms in an observable list for binding and in an id-keyed dictionary
 * for lookup, and routes order, trade, status and unit updates to them. Init must run first. It
 * gets the account's AlgoManager and registers create and update handlers, each of which prepares
 * UI data before adding or refreshing an entry. Only after that does it ask the manager to load.
 * Unit statuses go to per-algorithm unit managers, which are created on demand whether or not the
 * algorithm itself is known.
 */
using VellaTro.tdcore.algo;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VellaTro.tdcore {
    public class AlgoCollection {
        private ObservableCollection<AlgoBase> m_items = new ObservableCollection<AlgoBase>();
        private Dictionary<long, AlgoBase> m_itemPool = new Dictionary<long, AlgoBase>();
        /// <summary>
        /// Unit managers keyed by algorithm id; entries are never removed here, even when remove
        /// drops the algorithm.
        /// </summary>
        private Dictionary<long, AlgoUnitManager> m_algoUnitMap = new Dictionary<long, AlgoUnitManager>();

        private AlgoManager m_algoManager;

        public void Init(string accId) {

            m_algoManager = AlgoManager.Get(accId);
            m_algoManager.RegCreateAlgoHandler(delegate(AlgoBase algo)
            {
                algo.InitUIData();
                this.add(algo);
            });

            m_algoManager.RegUpdateAlgoHandler(delegate(AlgoBase algo) {
                algo.InitUIData();
                this.update(algo);
            });
            // Both handlers are registered before loading starts, so they are already in place for
            // anything the load reports.
            m_algoManager.LoadAlgo();
        }

        /// <summary>
        /// Events whose srcId matches no known algorithm are dropped silently, and the same holds
        /// for trades and statuses below.
        /// </summary>
        public void UpdateOrder(UIOrderData item) {
            var algo = find(item.srcId);
            if (algo != null) {
                algo.UpdateOrder(item);
            }
        }

        public void UpdateTrade(UITradeData item) {
            var algo = find(item.srcId);
            if (algo != null) {
                algo.UpdateTrade(item);
            }
        }

        public void UpdateStatus(UIAlgoStatus algoStatus) {
            var algo = find(algoStatus.AlgoID);
            if (algo != null) {
                algo.UpdateStatus(algoStatus);
            }
        }

        /// <summary>
        /// Unlike the other update paths this never drops an update, because an unknown id gets a
        /// fresh unit manager.
        /// </summary>
        public void UpdateUnit(UIAlgoUnitStatus item) {
            var unitManager = this.GetAlgoUnitManager(item.AlgoId);
            unitManager.Update(item);
        }

        public AlgoUnitManager GetAlgoUnitManager(long algoId) {
            AlgoUnitManager result;
            if (!m_algoUnitMap.TryGetValue(algoId, out result)) {
                result = new AlgoUnitManager();
                m_algoUnitMap.Add(algoId, result);
            }
            return result;

        }

        public AlgoManager.AlgoMetaData FindAlgoMeta(AlgoBase algo) {

            return m_algoManager.FindAlgoMeta(algo);
        }

        public ObservableCollection<AlgoBase> Items {
            get { return m_items; }
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate id before the list is touched, so the list and the
        /// pool stay in step.
        /// </summary>
        public void add(AlgoBase algo) {
            m_itemPool.Add(algo.GetID(), algo);
            m_items.Add(algo);
        }

        /// <summary>
        /// The id entry is removed whether or not the list held this instance; the return value
        /// reports only the list removal.
        /// </summary>
        public bool remove(AlgoBase algo) {
            m_itemPool.Remove(algo.GetID());
            return m_items.Remove(algo);
        }

        public AlgoBase find(long algoID) {
            if (m_itemPool.ContainsKey(algoID)) {
                return m_itemPool[algoID];
            }
            return null;
        }


        /// <summary>
        /// The stored instance stays in the list and is not swapped for the incoming object, so
        /// bindings keep the same reference. Unknown ids return false and add nothing.
        /// </summary>
        public bool update(AlgoBase algo) {
            AlgoBase a = this.find(algo.GetID());
            if (a != null) {
                algo.Copy(a);
                a.InitUIData();
                return true;
            }
            return false;
        }
    }
}
