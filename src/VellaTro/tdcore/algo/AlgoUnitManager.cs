/*
 * Holds unit statuses keyed by unit number in a dictionary for lookup, mirrored in an
 * ObservableCollection for binding, and merges repeat updates into the existing entry. Price
 * decimals and volume multiple are looked up once, from the first new status's instrument code,
 * and stamped on every unit added.
 */
using VellaTro.dll;
using VellaTro.tdcore.algo.model;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VellaTro.tdcore.algo
{
    public class AlgoUnitManager
    {
        public ObservableCollection<UIAlgoUnitStatus> Data
        {
            get
            {
                return m_items;
            }
        }

        public int DotLen
        {
            get { return m_dotLen; }
        }

        Dictionary<long, UIAlgoUnitStatus> m_pool = new Dictionary<long, UIAlgoUnitStatus>();
        ObservableCollection<UIAlgoUnitStatus> m_items = new ObservableCollection<UIAlgoUnitStatus>();

        bool m_hasDotValue;
        int m_dotLen;
        int m_volumeSize = 1;

        public void Update(UIAlgoUnitStatus status)
        {
            if (m_pool.ContainsKey(status.UnitNo))
            {
                m_pool[status.UnitNo].Update(status);
            }
            else
            {
                // The flag is set even when the instrument isn't found, so later units keep the
                // defaults of 0 decimals and volume size 1.
                if (!m_hasDotValue)
                {
                    m_hasDotValue = true;
                    if (SystemData.Current.getInstMap().TryGetValue(status.Code, out UIInstrumentData inst))
                    {
                        m_dotLen = inst.dotLen;
                        m_volumeSize = inst.volumeMultiple;
                    }
                }
                status.DotLen = m_dotLen;
                status.VolumeSize = m_volumeSize;
                m_pool.Add(status.UnitNo, status);
                m_items.Add(status);
            }
        }

        /// <summary>
        /// Pushes the price to every unit in the collection.
        /// </summary>
        public void UpdateLastPrice(double lastPrice)
        {
            foreach (var item in m_items)
            {
                item.UpdateLastPrice(lastPrice);
            }
        }
    }
}
