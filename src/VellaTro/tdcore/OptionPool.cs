/*
 * Indexes option instruments as a tree: underlying code, then expiry date, then strike price, then
 * a call/put pair. A flat code map sits beside the tree. One shared instance, Current, is filled
 * while instruments load. Lookups for an unknown underlying or expiry return null. Expiry dates
 * are kept in a SortedSet, so they list in sorted string order.
 */
using VellaTro.dll;
using System.Collections.Generic;

namespace VellaTro.tdcore
{
    class OptionPool
    {

        public static OptionPool Current = new OptionPool();

        /// <summary>
        /// Either side stays null until an instrument of that side is added. A second instrument
        /// with the same strike and side replaces the first.
        /// </summary>
        public class StrikeOption
        {
            public UIInstrumentData Call {get;set;}
            public UIInstrumentData Put {get;set;}
        }

        public class ExpireDateOption
        {
            /// <summary>
            /// Keyed by double strike price, so two strikes match only when exactly equal.
            /// </summary>
            private Dictionary<double, StrikeOption> _optionMap = new Dictionary<double,StrikeOption>();

            public Dictionary<double, StrikeOption> OptionMap
            {
                get { return _optionMap; }
            }
            
            /// <summary>
            /// Any instrument with isCall false is filed as the put.
            /// </summary>
            public void Add(UIInstrumentData instrumentData)
            {
                if (_optionMap.ContainsKey(instrumentData.strikePrice))
                {
                    if(instrumentData.isCall){
                        _optionMap[instrumentData.strikePrice].Call = instrumentData;
                    }else{
                        _optionMap[instrumentData.strikePrice].Put = instrumentData;
                    }
                }
                else
                {
                    StrikeOption so = new StrikeOption();
                    if (instrumentData.isCall)
                    {
                        so.Call = instrumentData;
                    }
                    else
                    {
                        so.Put = instrumentData;
                    }
                    _optionMap.Add(instrumentData.strikePrice,so);
                }
            }
        }

        public class UnderlyInstrument
        {
            /// <summary>
            /// Options of one underlying, grouped by expiry-date string; _expireSet holds the same
            /// dates in sorted order for listing.
            /// </summary>
            private Dictionary<string, ExpireDateOption> _underlyMap = new Dictionary<string, ExpireDateOption>();
            private SortedSet<string> _expireSet = new SortedSet<string>();

            public SortedSet<string> ExpireSet
            {
                get { return _expireSet; }
            }

            public ExpireDateOption GetExpireDateOption(string day) {
                if (_underlyMap.ContainsKey(day)) {
                    return _underlyMap[day];
                }
                return null;
            }

            public void Add(UIInstrumentData instrumentData)
            {
                _expireSet.Add(instrumentData.expireDate);
                if (!_underlyMap.ContainsKey(instrumentData.expireDate)){
                    _underlyMap.Add(instrumentData.expireDate,new ExpireDateOption());
                }
                _underlyMap[instrumentData.expireDate].Add(instrumentData);
            }
        }

        private Dictionary<string, UIInstrumentData> m_optionMap = new Dictionary<string, UIInstrumentData>();
        private Dictionary<string, UnderlyInstrument> m_underlyMap = new Dictionary<string, UnderlyInstrument>();

        /// <summary>
        /// Re-adding a code overwrites its flat-map entry and files it into the tree again, where
        /// it replaces the same side at its strike.
        /// </summary>
        public void Add(UIProductData productData, UIInstrumentData instrumentData)
        {
            m_optionMap[instrumentData.code] = instrumentData;
            string underId = instrumentData.underly;
            UnderlyInstrument ui;
            if (m_underlyMap.ContainsKey(underId))
            {
                ui = m_underlyMap[underId];
            }
            else {
                ui = new UnderlyInstrument();
                m_underlyMap.Add(underId, ui);
            }
            ui.Add(instrumentData);

        }

        /// <summary>
        /// Returns the live key view, which shows later additions; enumerating it while Add runs
        /// throws.
        /// </summary>
        public Dictionary<string, UnderlyInstrument>.KeyCollection GetUnderlyCollection() { 
            return m_underlyMap.Keys;
        }

        /// <summary>
        /// Returns the internal set itself, not a copy.
        /// </summary>
        public SortedSet<string> GetExpireDate(string underlyId)
        {
            if (m_underlyMap.ContainsKey(underlyId))
            {
                return m_underlyMap[underlyId].ExpireSet;
            }
            return null;
        }

        public ExpireDateOption GetExpireDateOption(string underlyId, string expireDate) {
            if (m_underlyMap.ContainsKey(underlyId)) {
                return m_underlyMap[underlyId].GetExpireDateOption(expireDate);
            }
            return null;
        }

    }

   
}
