/*
 * An instrument picker that fills itself from one of SystemData's instrument lists, chosen by a
 * number, and lets callers select an entry by its instrument code. InitEX records the row of each
 * code in m_code2Row while it adds the items, and the Instrument setter uses that map to set
 * SelectedIndex.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
namespace zaldenex.crystal.cmpt
{
    class InstrumentComboBox : ComboBox
    {
        /// <summary>
        /// 初始化品种下拉列表(带全部品种)
        /// </summary>
        public void InitEX(int productType)
        {
            List<VellaTro.tdcore.UIInstrumentData> items = new List<VellaTro.tdcore.UIInstrumentData>();
            List<VellaTro.tdcore.UIInstrumentData> lstInst = null;

            // Values 0 to 3 pick a specific list; any other value, such as the -1 that Init
            // passes, uses getTradeInstList.
            if (productType == 0)
            {
                lstInst = VellaTro.tdcore.SystemData.Current.getFutureAndOptionList();
            }
            else if (productType == 1)
            {
                lstInst = VellaTro.tdcore.SystemData.Current.getSingleProductList();
            }
            else if (productType == 2)
            {
                lstInst = VellaTro.tdcore.SystemData.Current.getCombInstList();
            }
            else if (productType == 3)
            {
                lstInst = VellaTro.tdcore.SystemData.Current.getOptionList();
            }
            else
            {
                lstInst = VellaTro.tdcore.SystemData.Current.getTradeInstList();
            }

            m_code2Row.Clear();
            foreach (var inst in lstInst)
            {
                // The row is recorded before Add, so it equals the item's index. For a repeated
                // code, the later row wins.
                m_code2Row[inst.code] = items.Count;
                items.Add(inst);
            }

            // SelectedValue gives the exchId of the selected item, while the box shows its code.
            this.SelectedValuePath = "exchId";
            this.DisplayMemberPath = "code";
            this.ItemsSource = items;
        }

        /// <summary>
        /// 初始化品种下拉列表
        /// </summary>
        public void Init()
        {
            InitEX(-1);
        }

        /// <summary>
        /// 获取数据
        /// </summary>
        public VellaTro.tdcore.UIInstrumentData Instrument
        {
            get
            {
                if (this.SelectedItem == null)
                {
                    return null;
                }
                return this.SelectedItem as VellaTro.tdcore.UIInstrumentData;
            }
            set
            {
                if (value == null)
                {
                    this.SelectedIndex = -1;
                    return;
                }

                // A code that is not in the map leaves the current selection unchanged instead of
                // clearing it.
                if (m_code2Row.ContainsKey(value.code))
                {
                    this.SelectedIndex = m_code2Row[value.code];
                }
            }
        }

        Dictionary<string, int> m_code2Row = new Dictionary<string, int>();
    }
}
