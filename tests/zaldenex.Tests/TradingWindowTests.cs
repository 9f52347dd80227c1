using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.utility;
using Xunit;
using zaldenex.core;
using QueryRow = zaldenex.ui_module.RowDataNode;

namespace zaldenex.Tests
{
    /// <summary>
    /// What the trading and market windows call outside WPF: the code filter of the trade query
    /// (TradeQueryPanel), the option chain, the two-leg spread and the watchlist the market views
    /// list, the broker list of the account windows and the account groups. The query panels'
    /// own query-to-rows code, the fee calculator and the option T table's rows live in a
    /// UserControl / Window (or classes nested in one), whose loading needs WPF, so they are not here.
    /// </summary>
    [Collection("engine")]
    public class TradingWindowTests
    {
        private static readonly object s_initLock = new object();

        public TradingWindowTests()
        {
            lock (s_initLock)
            {
                // The reference data is loaded once for the collection by the program's start (ProgramStart).
                Assert.True(AlvofenDll.initEngine());
            }
        }

        // ---------------------------------------------------------------- code filter

        /// <summary>Adds the trade query's rows: one root per code, its fill as the child.</summary>
        private static TreeTableModel Fill(TreeTableModel model, params string[] codes)
        {
            foreach (string code in codes)
            {
                var root = new QueryRow(code);
                model.Add(root);
                var trade = new AlvofenDll.TradeData { id = code + ".1", code = code, exchId = 1, isBuy = 1, price = 1, vol = 1 };
                model.Add(new QueryRow(ref trade), root);
            }
            model.Expand(true);
            return model;
        }

        private static string[] Visible(TreeTableModel model)
        {
            return model.Source.Cast<QueryRow>().Select(r => r.ID ?? r.Code).ToArray();
        }

        [Fact]
        public void CheckingCodesShowsOnlyTheirContractsWithTheirFills()
        {
            var model = Fill(new TreeTableModel(), "rb2605", "m2605", "i2605");
            var codes = new ui_module.CodeListModel(model);
            foreach (string code in new[] { "rb2605", "m2605", "i2605" })
            {
                codes.ComboBoxDataItems.Add(new ui_module.CodeComboBoxDataItem(code));
            }
            Assert.Equal(6, model.Source.Count);

            codes.ComboBoxDataItems[0].IsChecked = true;
            codes.ComboBoxDataItems[2].IsChecked = true;
            Assert.Equal(new[] { "rb2605", "rb2605.1", "i2605", "i2605.1" }, Visible(model));
            Assert.Equal("rb2605 i2605 ", codes.getSelectedText());

            // With every code unchecked again, no contract is shown.
            codes.ComboBoxDataItems[0].IsChecked = false;
            codes.ComboBoxDataItems[2].IsChecked = false;
            Assert.Empty(model.Source);
        }

        [Fact]
        public void CodeListRebuiltForANewQueryIgnoresTheOldItems()
        {
            var model = Fill(new TreeTableModel(), "rb2605", "m2605");
            var codes = new ui_module.CodeListModel(model);
            var old = new ui_module.CodeComboBoxDataItem("rb2605");
            codes.ComboBoxDataItems.Add(old);

            // A new query clears the table (and its filter) and the list, then adds its codes.
            model.Clear();
            codes.ComboBoxDataItems.Clear();
            Fill(model, "rb2605", "m2605");
            codes.ComboBoxDataItems.Add(new ui_module.CodeComboBoxDataItem("m2605"));

            old.IsChecked = true;
            Assert.Equal(4, model.Source.Count);
        }

        // ---------------------------------------------------------------- market views

        [Fact]
        public void OptionChainGroupsTheEnginesOptionsByUnderlyingExpiryAndStrike()
        {
            // What the option T table lists: the underlyings, their expiry dates, the call and
            // put of each strike (m_o in alvofen.dat).
            Assert.Contains("m2605", OptionPool.Current.GetUnderlyCollection());
            Assert.Equal(new[] { "20290408" }, OptionPool.Current.GetExpireDate("m2605"));

            var strike = OptionPool.Current.GetExpireDateOption("m2605", "20290408").OptionMap.Single();
            Assert.Equal(3000, strike.Key);
            Assert.Equal("m2605-C-3000", strike.Value.Call.code);
            Assert.Equal("m2605-P-3000", strike.Value.Put.code);
        }

        /// <summary>The engine's quote of a code as the pool's quote object takes it.</summary>
        private static UIMarketData Quote(string code)
        {
            var md = new AlvofenDll.CThostFtdcDepthMarketDataField();
            Assert.Equal(1, AlvofenDll.qryMarketData(code, ref md));
            var quote = new UIMarketData(SystemData.Current.findInst(code));
            quote.Update(ref md);
            return quote;
        }

        [Fact]
        public void SpreadIsPricedFromItsTwoLegsOnceBothHaveQuoted()
        {
            // As the 组合行情 tab's row takes each leg's quotes (ZFCombMarketPanel.UpdateMarket).
            var spread = new DLeggedMarketData("rb2610", "rb2605");
            UIMarketData leg1 = Quote("rb2610"), leg2 = Quote("rb2605");
            spread.UpdateMarketData1(leg1);
            Assert.False(spread.IsValid);

            spread.UpdateMarketData2(leg2);
            Assert.Equal(leg1.LastPrice - leg2.LastPrice, spread.LastPrice, 6);
            // Selling leg1 and buying leg2 gives the bid, the reverse the ask.
            Assert.Equal(leg1.BidPrice1 - leg2.AskPrice1, spread.BidPrice1, 6);
            Assert.Equal(leg1.AskPrice1 - leg2.BidPrice1, spread.AskPrice1, 6);
        }

        [Fact]
        public void WatchlistEntryAddedThroughTheCustomEventIsSavedAndListed()
        {
            string path = ConfigFile.GetCustomProductFilePath();
            string before = File.Exists(path) ? File.ReadAllText(path) : null;
            try
            {
                // As CustomAddWnd, SecurityWnd and the market lists raise it.
                SystemEvent.Current.addCustomlistener("rb2610", "SHFE");

                Assert.Equal("SHFE", new CustomProduct(path).load()["rb2610"]);
                Assert.Contains("rb2610", SystemData.Current.getCustomProduct().load().Keys);

                SystemEvent.Current.delCustomlistener("rb2610");
                Assert.DoesNotContain("rb2610", new CustomProduct(path).load().Keys);
            }
            finally
            {
                if (before != null) File.WriteAllText(path, before); else File.Delete(path);
                SystemData.Current.getCustomProduct().load();
            }
        }

        // ---------------------------------------------------------------- broker list

        /// <summary>Runs body with the broker files of the program folder put back afterwards.</summary>
        private static void WithBrokerFiles(Action body)
        {
            string custom = ConfigFile.GetCustomBrokerFilePath();
            string encoded = ConfigFile.GetBrokerFilePath();
            string customText = File.Exists(custom) ? File.ReadAllText(custom) : null;
            string encodedText = File.Exists(encoded) ? File.ReadAllText(encoded) : null;
            try
            {
                body();
            }
            finally
            {
                if (customText != null) File.WriteAllText(custom, customText); else File.Delete(custom);
                if (encodedText != null) File.WriteAllText(encoded, encodedText); else File.Delete(encoded);
            }
        }

        private static BrokerObject Broker(string id, string name, string address)
        {
            var trade = new List<string> { address };
            return new BrokerObject
            {
                brokerID = id, brokerName = name, brokerType = 0, appID = "", authCode = "",
                address = new List<BrokerObject.Address>
                {
                    new BrokerObject.Address { name = "期货", type = "future", trade = trade },
                },
            };
        }

        [Fact]
        public void AddedBrokerIsReadBackAfterTheShippedOnesAndReplacesItsNamesake()
        {
            WithBrokerFiles(() =>
            {
                int shipped = ConfigFile.GetBrokers().Count;
                Assert.Contains(ConfigFile.GetBrokers(), b => b.brokerID == "9999");

                ConfigFile.AddBroker(Broker("7001", "自建柜台", "tcp://127.0.0.1:41001"));
                ConfigFile.AddBroker(Broker("7001", "另一柜台", "tcp://127.0.0.1:41002"));
                ConfigFile.AddBroker(Broker("7001", "自建柜台", "tcp://127.0.0.1:41003"));

                var brokers = ConfigFile.GetBrokers();
                Assert.Equal(shipped + 2, brokers.Count);
                Assert.Equal("9999", brokers[0].brokerID);
                var own = brokers.Single(b => b.brokerName == "自建柜台");
                Assert.Equal("tcp://127.0.0.1:41003", own.address.Single().trade.Single());
                Assert.Equal("另一柜台", brokers[shipped].brokerName);
            });
        }

        [Fact]
        public void EncodedBrokerFileIsAppendedToTheCustomBrokers()
        {
            WithBrokerFiles(() =>
            {
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(new[] { Broker("8001", "券商甲", "tcp://127.0.0.1:42001") });
                File.WriteAllText(ConfigFile.GetBrokerFilePath(), Convert.ToBase64String(Encoding.UTF8.GetBytes(json)));

                var brokers = ConfigFile.GetBrokers();
                Assert.Equal("8001", brokers.Last().brokerID);
                Assert.Contains(brokers, b => b.brokerID == "9999");

                // Without a custom list the encoded one is all there is.
                File.Delete(ConfigFile.GetCustomBrokerFilePath());
                Assert.Equal(new[] { "8001" }, ConfigFile.GetBrokers().Select(b => b.brokerID));
            });
        }

        // ---------------------------------------------------------------- account groups

        [Fact]
        public void SavedAccountGroupsAreReadBackAndADeletedOneStaysGone()
        {
            string path = ConfigFile.GetAccountGroupFilePath();
            string before = File.Exists(path) ? File.ReadAllText(path) : null;
            try
            {
                var manager = new AccountGroupManager();
                var a = new AccountGroup { GroupName = "日内", AccountIds = new List<string> { "9000.a", "9000.b" } };
                var b = new AccountGroup { GroupName = "套利", AccountIds = new List<string> { "9000.c" } };
                manager.Add(a);
                manager.Add(b);
                manager.Save();

                var read = new AccountGroupManager().GroupList;
                Assert.Equal(new[] { "日内", "套利" }, read.Skip(read.Count - 2).Select(g => g.GroupName));
                Assert.Equal(new[] { "9000.a", "9000.b" }, read.Single(g => g.GroupName == "日内").AccountIds);

                manager.Remove(a);
                manager.Save();
                Assert.DoesNotContain(new AccountGroupManager().GroupList, g => g.GroupName == "日内");
            }
            finally
            {
                if (before != null) File.WriteAllText(path, before); else File.Delete(path);
            }
        }
    }
}
