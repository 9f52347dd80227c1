/*
 * Maintains a user-edited list of two-leg pairs, saved as a JSON array of {code1, code2} objects.
 * m_dataList holds the grid rows, m_codeMap maps each leg code to every pair that uses it, and
 * m_subscriberMap holds one MarketSubscriber per distinct leg code. Quote callbacks go through
 * Helper.ExecInMain into UpdateMarket, which uses m_codeMap to update the matching legs. Adding
 * and removing keep all three collections in step and rewrite the file after each change. Dispose
 * releases the subscribers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using VellaTro.tdcore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace zaldenex.ui_market
{
    /// <summary>
    /// ZFCombMarketPanel.xaml 的交互逻辑
    /// </summary>
    public partial class ZFCombMarketPanel : UserControl
    {
        ObservableCollection<DLeggedMarketData> m_dataList = new ObservableCollection<DLeggedMarketData>();
        /// <summary>
        /// A leg shared by several pairs has one entry listing all of them; the entry is dropped
        /// once its list is empty.
        /// </summary>
        Dictionary<String, List<DLeggedMarketData>> m_codeMap = new Dictionary<string, List<DLeggedMarketData>>();
        Dictionary<String, MarketSubscriber> m_subscriberMap = new Dictionary<String, MarketSubscriber>();
        /// <summary>
        /// The path is resolved once, when the panel is constructed.
        /// </summary>
        String m_savePath = core.ConfigFile.GetCustomDLegFilePath();

        public ZFCombMarketPanel()
        {
            InitializeComponent();
            MarketDataGrid.LoadingRow += OnDataGridLoadingRow;

            MarketDataGrid.ItemsSource = m_dataList;
        }

        /// <summary>
        /// A missing or unreadable file leaves the list empty; malformed JSON or missing keys are
        /// not caught. Pairs whose instruments are unknown are skipped, and because each successful
        /// AddItem rewrites the file from the current rows, skipped pairs are left out of the
        /// rewritten file.
        /// </summary>
        public void Load()
        {
            try
            {
                String text = File.ReadAllText(m_savePath);
                JArray combList = JsonConvert.DeserializeObject<JArray>(text);
                foreach( JObject item in combList )
                {
                    AddItem(item["code1"].ToString(), item["code2"].ToString());
                }
            }
            catch (FileNotFoundException)
            { }
            catch (IOException)
            { }
        }

        /// <summary>
        /// Subscribers are disposed but the maps are not cleared.
        /// </summary>
        public void Dispose()
        {
            foreach( var sub in m_subscriberMap )
            {
                sub.Value.Dispose();
            }
        }

        /// <summary>
        /// The key joins the codes in order, e.g. "A" and "B" give "A&amp;B", so "B&amp;A" is a
        /// different pair. A row whose InstrumentName equals the key counts as success with no
        /// change.
        /// </summary>
        public Boolean AddItem(String code1, String code2)
        {
            String key = String.Format("{0}&{1}", code1, code2);

            foreach (var item in m_dataList)
            {
                if (item.InstrumentName == key)
                {
                    return true;
                }
            }

            UIInstrumentData inst1 = SystemData.Current.findInst(code1);
            UIInstrumentData inst2 = SystemData.Current.findInst(code2);

            // Both legs must be known instruments; otherwise nothing changes and false is
            // returned.
            if (inst1 == null || inst2 == null)
            {
                return false;
            }

            DLeggedMarketData combData = new DLeggedMarketData(code1, code2);
            m_dataList.Add(combData);

            // Only the first pair using a leg creates its list and subscriber; later pairs reuse
            // them.
            if (!m_codeMap.ContainsKey(code1))
            {
                m_codeMap.Add(code1, new List<DLeggedMarketData>());
                m_subscriberMap[code1] = new MarketSubscriber(inst1, data =>
                {
                    VellaTro.utility.Helper.ExecInMain(() =>
                    {
                        UpdateMarket(data);
                    });
                });
            }
            m_codeMap[code1].Add(combData);

            // When both codes are the same, this key already exists, so no second subscriber is
            // made and the pair is listed twice under that code.
            if (!m_codeMap.ContainsKey(code2))
            {
                m_codeMap.Add(code2, new List<DLeggedMarketData>());
                m_subscriberMap[code2] = new MarketSubscriber(inst2, data =>
                {
                    VellaTro.utility.Helper.ExecInMain(() =>
                    {
                        UpdateMarket(data);
                    });
                });
            }
            m_codeMap[code2].Add(combData);
            // The whole file is rewritten on each successful add; any write exception propagates
            // to the caller.
            SaveToFile();

            return true;
        }

        private void SaveToFile()
        {
            // Rows are written in grid order, so a reload reproduces the same order.
            JArray combList = new JArray();
            foreach( var combData in m_dataList )
            {
                JObject combObj = new JObject();
                combObj["code1"] = combData.InstrumentID1;
                combObj["code2"] = combData.InstrumentID2;
                combList.Add(combObj);
            }

            System.IO.File.WriteAllText(m_savePath, JsonConvert.SerializeObject( combList ));
        }

        private void OnDataGridLoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row headers are 1-based: the row at index 0 shows 1.
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        /// <summary>
        /// The row is removed first, then detached from each leg's list. A leg's subscriber is
        /// disposed only when no remaining pair uses it. For identical legs, the two Remove calls
        /// take out both listings, so the subscriber is disposed on the second.
        /// </summary>
        private void OnRemoveCustom(object sender, RoutedEventArgs e)
        {
            DLeggedMarketData data = (DLeggedMarketData)MarketDataGrid.SelectedItem;

            if (data != null)
            {
                m_dataList.Remove(data);
                if (m_codeMap.ContainsKey(data.InstrumentID1))
                {
                    m_codeMap[data.InstrumentID1].Remove(data);
                    if (m_codeMap[data.InstrumentID1].Count == 0)
                    {
                        m_codeMap.Remove(data.InstrumentID1);
                        m_subscriberMap[data.InstrumentID1].Dispose();
                        m_subscriberMap.Remove(data.InstrumentID1);
                    }
                }
                if (m_codeMap.ContainsKey(data.InstrumentID2))
                {
                    m_codeMap[data.InstrumentID2].Remove(data);
                    if (m_codeMap[data.InstrumentID2].Count == 0)
                    {
                        m_codeMap.Remove(data.InstrumentID2);
                        m_subscriberMap[data.InstrumentID2].Dispose();
                        m_subscriberMap.Remove(data.InstrumentID2);
                    }
                }
                SaveToFile();
            }
        }

        private void OnAddCustom(object sender, RoutedEventArgs e)
        {
            // The dialog calls back with the two codes; an unknown instrument leads to an error
            // message, and an existing pair is accepted silently.
            Window wnd = new DLeggedAddWnd((code1, code2) =>
            {
                if (!AddItem(code1, code2))
                {
                    VellaTro.utility.Helper.showErrorMsg("输入的合约不存在!");
                }
            });
            wnd.Owner = Window.GetWindow(this);
            wnd.ShowDialog();
        }


        /// <summary>
        /// Quotes for a code with no remaining pairs, such as a callback after removal, are
        /// ignored.
        /// </summary>
        private void UpdateMarket(UIMarketData marketData)
        {
            List<DLeggedMarketData> foundList;
            if (m_codeMap.TryGetValue(marketData.InstrumentID, out foundList))
            {
                foreach (DLeggedMarketData combData in foundList)
                {
                    // Each leg is checked on its own, so a pair with identical legs gets both legs
                    // updated.
                    if (combData.InstrumentID1 == marketData.InstrumentID)
                    {
                        combData.UpdateMarketData1(marketData);
                    }
                    if (combData.InstrumentID2 == marketData.InstrumentID)
                    {
                        combData.UpdateMarketData2(marketData);
                    }
                }
            }
        }

        /// <summary>
        /// Exports the pairs as currently shown in the grid.
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            VellaTro.utility.Helper.exportFile(MarketDataGrid);
        }
    }
}
