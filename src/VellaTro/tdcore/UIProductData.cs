/*
 * One product (品种) of the reference data and the instruments that belong to it.
 */
using System.Collections.Generic;
using VellaTro.dll;

namespace VellaTro.tdcore
{
    public class UIProductData
    {
        public AlvofenDll.ProductData _data;

        private Dictionary<string, UIInstrumentData> m_codeMap = new Dictionary<string, UIInstrumentData>();

        public UIProductData(ref AlvofenDll.ProductData data)
        {
            _data = data;
        }

        /// <summary>
        /// 合约代码 → 合约，由 SystemData.OnInstrument 填入
        /// </summary>
        public Dictionary<string, UIInstrumentData> CodeMap
        {
            get { return m_codeMap; }
        }
    }
}
