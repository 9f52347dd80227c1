/*
 * Lists pairs of instruments, each shown as one grid row, and keeps their market data current.
 * Pairs are saved as a JSON array of objects with "code1" and "code2" at the path from ConfigFile,
 * and they are reloaded through addItem on construction. Each distinct instrument code gets one
 * MarketSubscriber. Its callbacks go through Helper.ExecInMain into UpdateMarket, which uses
 * m_codeMap to find every pair that uses that code. m_codeMap and m_subscriberMap change together:
 * a subscriber is created when a code gains its first pair and disposed when it loses its last
 * one.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using MahApps.Metro.Controls;
using VellaTro.tdcore;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using VellaTro.cmpt;
using VellaTro.utility;

using Helper = VellaTro.utility.Helper;
using zaldenex.core;

namespace zaldenex
{
    public partial class DLeggedWnd : MetroWindow
    {
        public const string ID = "56789";
        /// <summary>
        /// Bound as the grid's ItemsSource, so adding or removing here changes the rows, and its
        /// order is the order save writes.
        /// </summary>
        private ObservableCollection<DLeggedMarketData> m_dataList = new ObservableCollection<DLeggedMarketData>();
        /// <summary>
        /// Maps an instrument code to the pairs using it as either leg; a pair whose two codes are
        /// equal is added to its code's list twice, once per leg.
        /// </summary>
        private Dictionary<string, List<DLeggedMarketData>> m_codeMap = new Dictionary<string, List<DLeggedMarketData>>();
        /// <summary>
        /// Holds one subscriber per code that is currently a key in m_codeMap.
        /// </summary>
        private Dictionary<string, MarketSubscriber> m_subscriberMap = new Dictionary<string, MarketSubscriber>();
        /// <summary>
        /// Read once by load and fully overwritten by every save.
        /// </summary>
        private String m_savePath = ConfigFile.GetCustomDLegFilePath();
        
        /// <summary>
        /// ItemsSource is set before load so pairs restored from the file appear as rows; each
        /// restored pair goes through addItem, which also calls save and rewrites the file.
        /// </summary>
        public DLeggedWnd()
        {
            this.InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.MarketDataGrid.LoadingRow += new EventHandler<DataGridRowEventArgs>(onDataGridLoadingRow);
            this.MarketDataGrid.ItemsSource = m_dataList;

            this.load();

            WndManager.AddWnd(ID, this);
        }

        /// <summary>
        /// A new maximised window is built only when WndManager.ShowWnd(ID) returns false; the
        /// constructor registers the new one under ID.
        /// </summary>
        public static void ShowWnd()
        {
            if (!WndManager.ShowWnd(ID))
            {
                Window mw = new DLeggedWnd();
                mw.WindowState = WindowState.Maximized;
                mw.Show();
            }
        }

        /// <summary>
        /// Every saved pair is passed to addItem, so pairs already listed are skipped and unknown
        /// codes raise the error message there; if the file is missing or an IOException occurs the
        /// window starts with whatever was added so far.
        /// </summary>
        private void load()
        {
            try
            {
                String json = File.ReadAllText(m_savePath);
                JArray dataList = JsonConvert.DeserializeObject<JArray>(json);
                foreach (JObject data in dataList)
                {
                    addItem(data["code1"].ToString(), data["code2"].ToString());
                }
            }
            catch (FileNotFoundException)
            {
                return;
            }
            catch (IOException)
            {
                return;
            }
        }

        /// <summary>
        /// Writes all current rows in list order, for example [{"code1":"A","code2":"B"}],
        /// replacing the file; called after every add and every removal.
        /// </summary>
        private void save()
        {
            JArray dataList = new JArray();

            foreach (DLeggedMarketData data in m_dataList)
            {
                JObject dataO = new JObject();
                dataO["code1"] = data.InstrumentID1;
                dataO["code2"] = data.InstrumentID2;
                dataList.Add(dataO);
            }
            File.WriteAllText(m_savePath, JsonConvert.SerializeObject(dataList));
        }

        /// <summary>
        /// Disposing every subscriber stops callbacks for a closed window, and removing the ID
        /// means a later ShowWnd builds a fresh window.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            foreach (KeyValuePair<String, MarketSubscriber> p in m_subscriberMap)
            {
                p.Value.Dispose();
            }
            WndManager.RemoveWnd(DLeggedWnd.ID);
            base.OnClosing(e);
        }

        /// <summary>
        /// Pairs are matched by the name "code1&amp;code2", so codes A and B give "A&amp;B", and B
        /// then A gives the separate pair "B&amp;A".
        /// </summary>
        public void addItem(String code1, String code2)
        {
            String instrumentName = String.Format("{0}&{1}", code1, code2);
            foreach (DLeggedMarketData dataE in m_dataList)
            {
                if (dataE.InstrumentName == instrumentName)
                {
                    return;
                }
            }
            // Both codes must resolve through SystemData before any state changes; otherwise an
            // error is shown and nothing is added or saved.
            UIInstrumentData inst1 = SystemData.Current.findInst(code1);
            UIInstrumentData inst2 = SystemData.Current.findInst(code2);
            if (inst1 == null || inst2 == null)
            {
                Helper.showErrorMsg("输入的合约不存在!", null);
                return;
            }
            DLeggedMarketData data = new DLeggedMarketData(code1, code2);
            m_dataList.Add(data);

            // Only the first pair using a code creates a subscriber; later pairs only join the
            // code's list and share it.
            if (!m_codeMap.ContainsKey(code1))
            {
                m_codeMap.Add(code1, new List<DLeggedMarketData>());
                m_subscriberMap[code1] = new MarketSubscriber(inst1, (UIMarketData data1) =>
                {
                    Helper.ExecInMain(new Action(delegate() { UpdateMarket(data1); }));
                });
            }
            m_codeMap[code1].Add(data);

            if (!m_codeMap.ContainsKey(code2))
            {
                m_codeMap.Add(code2, new List<DLeggedMarketData>());
                m_subscriberMap[code2] = new MarketSubscriber(inst2, (UIMarketData data1) =>
                {
                    Helper.ExecInMain(new Action(delegate() { UpdateMarket(data1); }));
                });
            }
            m_codeMap[code2].Add(data);

            save();
        }

        /// <summary>
        /// Row headers show a 1-based position, so the first row shows 1.
        /// </summary>
        void onDataGridLoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        /// <summary>
        /// With no selected row nothing happens. For identical legs, the first block removes one of
        /// the two list entries and the second removes the other, leaving the list empty so the
        /// subscriber is disposed once.
        /// </summary>
        private void onRemoveCustom(object sender, RoutedEventArgs e)
        {
            DLeggedMarketData data = (DLeggedMarketData)MarketDataGrid.SelectedItem;
            if (data == null)
                return;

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
            save();
        }
        /// <summary>
        /// The dialog is modal and hands its two codes to addItem, so the same duplicate and
        /// existence checks apply.
        /// </summary>
        private void onAddCustom(object sender, RoutedEventArgs e)
        {
            Window w = new DLeggedAddWnd((String code1, String code2) =>
            {
                addItem(code1, code2);
            });
            w.Owner = this;
            w.ShowDialog();
        }

        /// <summary>
        /// Updates for a code no longer in m_codeMap, for example one arriving after its last pair
        /// was removed, are ignored.
        /// </summary>
        private void UpdateMarket(UIMarketData marketData)
        {
            List<DLeggedMarketData> spreads;
            if (m_codeMap.TryGetValue(marketData.InstrumentID, out spreads))
            {
                foreach (DLeggedMarketData spread in spreads)
                {
                    // Each leg is checked on its own, so a pair with identical legs gets both legs
                    // updated.
                    if (spread.InstrumentID1 == marketData.InstrumentID)
                    {
                        spread.UpdateMarketData1(marketData);
                    }
                    if (spread.InstrumentID2 == marketData.InstrumentID)
                    {
                        spread.UpdateMarketData2(marketData);
                    }
                }
            }
        }

        /// <summary>
        /// Exports the grid's contents through Helper.exportFile.
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            Helper.exportFile(this.MarketDataGrid);
        }
    }
}
