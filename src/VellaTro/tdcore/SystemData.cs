/*
 * Single shared store of exchanges, products, instruments, accounts, market data and the holiday
 * calendar. init loads holidays and custom products, subscribes to custom-product events, and then
 * queries exchanges and products. Each product callback queries that product's instruments. Each
 * instrument goes into the instrument map, the market data pool and its product's code map, and
 * options also go into OptionPool. Filtered instrument lists are built from the instrument map on
 * first use and then cached. Accounts come from LoadAccountData and are keyed by id.
 */
using VellaTro.configure;
using VellaTro.dll;
using System.Collections.Generic;
using System.Linq;
using zaldenex.core;

namespace VellaTro.tdcore {
    class SystemData {

        public static SystemData

        Current = new SystemData();
        private Dictionary<int, string> m_exchMap = new Dictionary<int, string>();
        private Dictionary<string, UIProductData> m_productMap = new Dictionary<string, UIProductData>();
        private Dictionary<string, UIInstrumentData> m_instMap = new Dictionary<string, UIInstrumentData>();

        private MarketDataPool m_marketDataPool = new MarketDataPool();

        private Dictionary<string, FutTradeAccount> m_accMap = new Dictionary<string, FutTradeAccount>();

        /// <summary>
        /// The file path is read when the object is constructed, that is, when Current is
        /// initialised.
        /// </summary>
        CustomProduct m_customProduct = new CustomProduct(ConfigFile.GetCustomProductFilePath());

        Holiday m_holiday = new Holiday();

        List<UIInstrumentData> m_tradeInstList = new List<UIInstrumentData>();
        List<UIInstrumentData> m_combList = new List<UIInstrumentData>();
        List<UIInstrumentData> m_baseList = new List<UIInstrumentData>();
        List<UIInstrumentData> m_optionList = new List<UIInstrumentData>();
        List<UIInstrumentData> m_singleProductList = new List<UIInstrumentData>();

        public void init() {
            m_holiday.Load();
            m_customProduct.load();
            SystemEvent.Current.addCustomlistener += delegate(string code, string exch)
            {
                this.m_customProduct.add(code, exch, true);
            }; 
            SystemEvent.Current.delCustomlistener += delegate(string code)
            {
                this.m_customProduct.remove(code, true);
            };
            //加载交易所数据,加工具
            AlvofenDll.qryExchange(OnExchange);
            // Instruments are queried per product from OnProduct, so only products reported here
            // get their instruments loaded.
            AlvofenDll.qryProduct(OnProduct);
        }

        /// <summary>
        /// n limits how many reported records are added. The default -1 adds all of them. A
        /// positive n adds the first n. Zero or any other negative adds none. With n = 2 and three
        /// records, the first two are added and n reaches 0, so the third is skipped. n also counts
        /// records whose id is already present.
        /// </summary>
        public void LoadAccountData(int n = -1) {
            AlvofenDll.qryAccount((ref AlvofenDll.AccountData accData) =>
            {
                if (n > 0)
                {
                    AddAccountData(ref accData);
                    n--;
                }
                else if(n == -1){
                    AddAccountData(ref accData);
                }
            });

            
            // Init runs on every account in the map when this loop is reached, including accounts
            // added by earlier calls.
            foreach (FutTradeAccount acc in Current.getAccountList())
            {
                acc.Init();
            }
        }
        public Holiday HolidayPool { get { return m_holiday; } }
        public MarketDataPool FutureMarketPool { get { return m_marketDataPool; } }
        public Dictionary<int, string> ExchangeMap() { return m_exchMap; }
        public Dictionary<string, UIProductData> ProductMap() { return m_productMap; }
        public UIProductData FindProductData(string prodID) {
            UIProductData result;
            if (!m_productMap.TryGetValue(prodID, out result))
            {
                return null;
            }
            return result;
        }
        public CustomProduct getCustomProduct() {
            return m_customProduct;
        }

        public void ClearAccountGDListener() {
            foreach (KeyValuePair<string, FutTradeAccount> item in m_accMap) {
                item.Value.ClearGDListener();
            }
        }

        public List<FutTradeAccount> getAccountList() {
            return m_accMap.Values.ToList();
        }

        /// <summary>
        /// An id already present returns the existing account untouched; the new record's data is
        /// not applied.
        /// </summary>
        public FutTradeAccount AddAccountData(ref AlvofenDll.AccountData accData)
        {
            FutTradeAccount result = this.findAccountData(accData.id);
            if (result != null) {
                return result;
            }
            FutTradeAccount account = new FutTradeAccount(ref accData);
            m_accMap.Add(accData.id, account);
            return account;
        }

        public FutTradeAccount findAccountData(string accId) {
            FutTradeAccount result;
            if (m_accMap.TryGetValue(accId, out result))
            {
                return result;
            }
            return null;
        }

        public int GetAccountCount()
        {
            return m_accMap.Count;
        }

        /// <summary>
        /// Release runs after the account leaves the map, and the released account is still
        /// returned to the caller.
        /// </summary>
        public FutTradeAccount delAccountData(string accId) {
            FutTradeAccount result;
            if (m_accMap.TryGetValue(accId, out result))
            {
                m_accMap.Remove(accId);
                result.Release();
                return result;
            }
            return null;
        }

        /// <summary>
        /// The first non-empty result is cached, so instruments added later never appear. If
        /// nothing matches, the scan repeats on every call. The same caching applies to the lists
        /// below.
        /// </summary>
        public List<UIInstrumentData> getTradeInstList() {
            if (m_tradeInstList.Count > 0)
            {
                return m_tradeInstList;
            }
            foreach (KeyValuePair<string, UIInstrumentData> item in m_instMap) {
                if (item.Value.instLifePhase == 49 
                    && item.Value.isTrading == 1
                    &&isValidInst(item.Value.productType)) { 
                    this.m_tradeInstList.Add(item.Value);
                }
            }
            return m_tradeInstList;
        }
        /// <summary>
        /// Same lifecycle and trading checks, limited to product type 3.
        /// </summary>
        public List<UIInstrumentData> getCombInstList() {
            if (m_combList.Count > 0) {
                return m_combList;
            }
            foreach (KeyValuePair<string, UIInstrumentData> item in m_instMap) {
                if (item.Value.instLifePhase == 49 
                    && item.Value.isTrading == 1
                    && item.Value.productType == 3) {
                    this.m_combList.Add(item.Value);
                }
            }
            return m_combList;
        }
        public List<UIInstrumentData> getSingleProductList() {
            if (m_singleProductList.Count > 0) {
                return m_singleProductList;
            }
            foreach (KeyValuePair<string, UIInstrumentData> item in m_instMap) {
                if (item.Value.instLifePhase == 49 && item.Value.isTrading == 1 && item.Value.productType == 1) {
                    this.m_singleProductList.Add(item.Value);
                }
            }
            return m_singleProductList;
        }

        /// <summary>
        /// Types 2 and 6 are the same types OnInstrument hands to OptionPool.
        /// </summary>
        public List<UIInstrumentData> getOptionList()
        {
            if (m_optionList.Count > 0) {
                return m_optionList;
            }
            foreach (KeyValuePair<string, UIInstrumentData> item in m_instMap)
            {
                if (item.Value.instLifePhase == 49 
                    && item.Value.isTrading == 1){
                    if (item.Value.productType == 2 || item.Value.productType == 6){
                        this.m_optionList.Add(item.Value);
                    }
                    
                }
            }
            return m_optionList;
        }

        /// <summary>
        /// Types 1, 2 and 6; unlike getTradeInstList, this excludes type 3.
        /// </summary>
        public List<UIInstrumentData> getFutureAndOptionList()
        {
            if (m_baseList.Count > 0)
            {
                return m_baseList;
            }
            foreach (KeyValuePair<string, UIInstrumentData> item in m_instMap)
            {
                if (item.Value.instLifePhase == 49
                    && item.Value.isTrading == 1)
                {
                    if (item.Value.productType == 1 || item.Value.productType == 2 || item.Value.productType == 6)
                    {
                        this.m_baseList.Add(item.Value);
                    }

                }
            }
            return m_baseList;
        }

        /// <summary>
        /// The four product types that getTradeInstList accepts.
        /// </summary>
        public static bool isValidInst(byte productType)
        {
            return productType == 1 
                || productType == 2 
                || productType == 6 
                || productType == 3;
        }

        public Dictionary<string, UIInstrumentData> getInstMap() { return m_instMap; }
        public UIInstrumentData findInst(string code) { 
            UIInstrumentData ii; 
            if(m_instMap.TryGetValue(code, out ii)) {
                return ii;
            }
            return null;
        }


        /// <summary>
        /// Dictionary.Add throws if an exchange id is reported twice.
        /// </summary>
        private void OnExchange(ref AlvofenDll.ExchangeData exch)
        {
            m_exchMap.Add(exch.exchId, exch.name);
        }

        /// <summary>
        /// A repeated product id is ignored, so its instruments are queried only once.
        /// </summary>
        private void OnProduct(ref AlvofenDll.ProductData prd)
        {
            if (m_productMap.ContainsKey(prd.productId))
            {
                return;
            }
            m_productMap.Add(prd.productId, new UIProductData(ref prd));
            AlvofenDll.qryInstrument(prd.exchId, prd.productId, OnInstrument);
        }

        /// <summary>
        /// The indexer throws for an unknown product; OnProduct stores the product before querying
        /// its instruments. A duplicate code throws in AddInstrument before m_instMap is touched.
        /// </summary>
        private void OnInstrument(ref AlvofenDll.InstrumentData inst)
        {
            UIProductData upd = m_productMap[inst.productID];

            UIInstrumentData ii = new UIInstrumentData(ref inst);
            m_marketDataPool.AddInstrument(ii);
            m_instMap.Add(inst.code, ii);
            upd.CodeMap.Add(inst.code, ii);
            if (inst.productType == 2 || inst.productType == 6) {
                OptionPool.Current.Add(upd, ii);
            }
             
        }





    }
}
