/*
 * Mirrors one futures trading account from the native AlvofenDll library as observable collections
 * of asset, per-currency cash, positions, per-lot position details, running and completed orders,
 * trades and algorithm state. Init runs the Load methods, each of which reads a native snapshot
 * and then registers a per-account push handler on SystemEvent. Those handlers fold later updates
 * into the same collections and pass them on to listeners, signal subscribers, strategy callbacks
 * and the AlgoCollection. Positions are held twice, in a list sorted by ID and in a map by the
 * same ID, and the two must change together. Release undoes the registrations and drops all
 * subscribers.
 */
using VellaTro.dll;
using VellaTro.gdsyn;
using VellaTro.tdcore.algo;
using VellaTro.utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace VellaTro.tdcore{
	public class FutTradeAccount{
		private string m_accId;
		private string m_accNick;
        /// <summary>
        /// Main asset record; every position built here is given this object, and its Status also
        /// serves as the login status.
        /// </summary>
        private UIAssetData m_asset;
        /// <summary>
        /// Extra asset records, one per currency that differs from the main asset's currency;
        /// UpdateAsset fills it.
        /// </summary>
        private List<UIAssetData> m_cashList = new List<UIAssetData>();
        private ObservableCollection<UIPositionData> m_posList = new ObservableCollection<UIPositionData>();
        /// <summary>
        /// Keyed by position ID "code.isLong", e.g. "X.1" for a long and "X.0" for a short.
        /// </summary>
        private Dictionary<string, UIPositionData> m_posMap = new Dictionary<string, UIPositionData>();
        private ObservableCollection<UIOrderData> m_runOrderList = new ObservableCollection<UIOrderData>();
        private ObservableCollection<UIOrderData> m_completedOrderList = new ObservableCollection<UIOrderData>();
        private ObservableCollection<UITradeData> m_tradeList = new ObservableCollection<UITradeData>();
        /// <summary>
        /// IDs of every trade already recorded, so a trade seen in the snapshot and then pushed
        /// again is stored only once.
        /// </summary>
        private SortedSet<string> m_tradeIdSet = new SortedSet<string>();
        private AlgoCollection m_algoCollection = new AlgoCollection();

        public Action<UIInstrumentData> AddInstrumentEvent;

		public FutTradeAccount(ref AlvofenDll.AccountData accData) {
			m_accId = accData.id;
			// The nick falls back to "brokerName.investorId", e.g. broker "B" and investor "7"
			// give "B.7".
			if(!string.IsNullOrEmpty(accData.nick))
				m_accNick = accData.nick;
			else
				m_accNick = string.Format("{0}.{1}", accData.brokerName, accData.investorId);
			InvestorId = accData.investorId;
			Password = accData.password;
			BrokerNo = accData.brokerNo;
			BrokerName = accData.brokerName;
			AccountType = accData.accountType;
			AccountTypeName = accData.accountTypeName;
			TradeAddress = accData.tradeAddress;
			Status = accData.status;
			AuthCode = accData.authCode;
			AppID = accData.appID;
			Character = accData.character;
			CounterType = accData.counterType;
			m_asset = new UIAssetData(accData.id);
			m_asset.AccNick = m_accNick;
		}

		/// <summary>
		/// All listeners are cleared so that callers stop receiving events, and the SystemEvent
		/// registrations made in the Load methods are removed.
		/// </summary>
		public void Release() {
			// Each remove is keyed by account ID and handler, matching the registry calls in
			// LoadPosition, LoadOrder, LoadTrade and LoadAlgo.
			SystemEvent.Current.accountPositionListener.remove(m_accId, OnPositionPush);
			SystemEvent.Current.accountPositionDetailListener.remove(m_accId, OnPositionDetailPush);
			SystemEvent.Current.accountOrderListener.remove(m_accId, OnOrderPush);
			SystemEvent.Current.accountTradeListener.remove(m_accId, OnTradePush);
			SystemEvent.Current.algoStatuslistener.remove(m_accId, OnAlgoStatusPush);
			SystemEvent.Current.algoUnitStatuslistener.remove(m_accId, OnAlgoUnitStatusPush);
			m_tradeListenerList.Clear();
			m_orderListenerList.Clear();
			m_codeOrderListeners.Clear();
			m_statusListenerList.Clear();
            CancelTimesSubscriber.Clear();
            AssetUpdateNotify = null;
            PositionUpdateNotify = null;
            _positionDetailListener.Clear();
        }

		/// <summary>
		/// LoadAsset runs first because positions built in LoadPosition hold m_asset; each later
		/// step registers its push handler only after its snapshot is in place.
		/// </summary>
		public void Init() {
			LoadAsset();
			LoadPosition();
			LoadOrder();
			LoadTrade();
			LoadAlgo();
		}

		/// <summary>
		/// Unlike Release, this leaves code order listeners, cancel count subscribers, notify
		/// callbacks and SystemEvent registrations in place.
		/// </summary>
		public void ClearGDListener() {
			m_tradeListenerList.Clear();
			m_orderListenerList.Clear();
			m_statusListenerList.Clear();
		}

		public string AccountId{
			get{ return m_accId; }
		}

		public string AccountNick {
			get{ return m_accNick; }
			set{ m_accNick = value; }
		}

		public string InvestorId {
			get;
			set;
		}

		public string Password {
			get;
			set;
		}

		public string BrokerNo {
			get;
			set;
		}

		public string BrokerName {
			get;
			set;
		}

		public string AccountType {
			get;
			set;
        }

		public string AccountTypeName {
			get;
			set;
		}

		public string TradeAddress {
			get;
			set;
		}

		public string AuthCode {
			get;
			set;
		}

		public string AppID {
			get;
			set;
		}

		public byte Character {
			get;
			set;
		}

		public int Status {
			get;
			set;
		}

		public int CounterType {
			get;
			set;
		}

		/// <summary>
		/// Stored on the asset object, so the asset shown in the UI carries the login state too.
		/// </summary>
		public int LoginStatus {
			get { return m_asset.Status; }
			set { m_asset.Status = value; }
		}

		public bool IsReady {
			// True only in INIT_COMPLETED; ONLINE alone does not count as ready.
			get { return m_asset.Status == (int)AccountStatus.INIT_COMPLETED; }
		}

		public int LoginErrID {
			get;
			set;
		}

		public string LoginErrMsg {
			get;
			set;
		}

        public Action<FutTradeAccount> AssetUpdateNotify { get; set; }

        public enum AccountStatus { OFFLINE, ONLINE, INIT_COMPLETED, LOGIN_ERROR };

        /// <summary>
        /// HashSet-based, so adding the same delegate twice still gets it called only once per
        /// event.
        /// </summary>
        private HashSet<Action<FutTradeAccount, UITradeData>> m_tradeListenerList = new HashSet<Action<FutTradeAccount, UITradeData>>();
		public HashSet<Action<FutTradeAccount, UITradeData>> TradeListeners{
			get{ return m_tradeListenerList; }
		}
        private HashSet<Action<FutTradeAccount, OrgOrderData>> m_orderListenerList = new HashSet<Action<FutTradeAccount, OrgOrderData>>();
		public HashSet<Action<FutTradeAccount, OrgOrderData>> OrderListeners{
			get{ return m_orderListenerList; }
		}
        /// <summary>
        /// Keyed by instrument code and holds one action per code, so assigning a code again
        /// replaces the earlier listener.
        /// </summary>
        private Dictionary<string, Action<OrgOrderData>> m_codeOrderListeners = new Dictionary<string, Action<OrgOrderData>>();
        public Dictionary<string, Action<OrgOrderData>> CodeOrderListeners {
			get{ return m_codeOrderListeners; }
		}
        private HashSet<Action<FutTradeAccount>> m_statusListenerList = new HashSet<Action<FutTradeAccount>>();
        public HashSet<Action<FutTradeAccount>> StatusListeners {
			get{ return m_statusListenerList; }
		}
        /// <summary>
        /// 接收账户登陆状态更新
        /// </summary>
        public void OnStatusUpdate(){
            // The extension service is told before the local status listeners are called.
            ExtensionService.Current.SendTradeAccountStatus(this);
            foreach(var item in m_statusListenerList)
                item(this);
		}

		public Action<FutTradeAccount, OrgOrderData> RemoteGdSignalListener { get; set; }

        public Action<UIPositionData,FutTradeAccount> PositionUpdateNotify { get; set; }

		public TradeEventSubscriber<OrgOrderData> LocalGdSignalSubscriber = new TradeEventSubscriber<OrgOrderData>();

		/// <summary>
		/// 接收委托回报
		/// </summary>
		private void OnOrderEvent(OrgOrderData item){
            // All account-level order listeners run first, then the single listener for the
            // order's instrument code, if one exists.
            foreach(var listener in m_orderListenerList)
                listener.Invoke(this, item);

			Action<OrgOrderData> codeListener;
			if(m_codeOrderListeners.TryGetValue(item._data.code, out codeListener))
				codeListener(item);
		}

		/// <summary>
		/// 接收成交回报
		/// </summary>
		private void OnTradeEvent(UITradeData item){
            foreach(var listener in m_tradeListenerList)
                listener.Invoke(this, item);
		}

		//撤单次数
        private Dictionary<string, int> _cancelTimesDict = new Dictionary<string, int>();
        internal ObjectSubscriberPool<string, int> CancelTimesSubscriber = new ObjectSubscriberPool<string, int>();
        /// <summary>
        /// 撤单次数
        /// </summary>
        /// <param name="code">合同代码</param>
        /// <param name="val">撤单次数</param>
        public void OnCancelTimesEvent(string code, int val)
        {
            // Only the latest count per code is kept; it is then sent to subscribers of that code.
            _cancelTimesDict[code] = val;
            CancelTimesSubscriber.emit(code, val);
		}

		public int GetCancelTimes(string code) {
			int result = 0;

			// A code with no cancel event yet leaves result at 0.
			_cancelTimesDict.TryGetValue(code, out result);

			return result;
		}

		//持仓明细
		private Dictionary<string, List<OrgPositionDetailData>[]> _positionDetailDict = new Dictionary<string, List<OrgPositionDetailData>[]>();
        private Dictionary<string, Action<double, bool, int>> _positionDetailListener = new Dictionary<string, Action<double, bool, int>>();
        public Dictionary<string, Action<double, bool, int>> PositionDetailListener
        {
            get
            {
                return _positionDetailListener;
            }
        }

		//账户和现金信息
        public UIAssetData AssetData {
            get {
				return m_asset;
			} 
		}

        public List<UIAssetData> CashList {
            get{
				return m_cashList;
			}
		}

		private void LoadAsset() {
			var asset = new AlvofenDll.AssetData();
			if(AlvofenDll.qryAccountAsset(m_accId, ref asset) == 1)
				m_asset.Update(ref asset);
		}

        public void UpdateAsset(ref AlvofenDll.AssetData asset) {
			// With a main currency already set, an update in another currency goes to the cash
			// list: it refreshes the matching entry or appends a new one. The first update, or one
			// in the main currency, updates m_asset itself.
			if(m_asset.Currency != null && m_asset.Currency.Length > 0 && !m_asset.Currency.Equals(asset.currency)){
				foreach(var oldAsset in m_cashList){
					if(oldAsset.Currency.Equals(asset.currency)){
						oldAsset.Update(ref asset);
						// Returns early here so the matched entry is not also appended below.
						if(AssetUpdateNotify != null) AssetUpdateNotify(this);
						return;
					}
				}

				UIAssetData newAsset = new UIAssetData(m_accId);
				newAsset.Update(ref asset);
				m_cashList.Add(newAsset);
			}
			else{
				m_asset.Update(ref asset);
			}

			if(AssetUpdateNotify != null) AssetUpdateNotify(this);
		}

        public List<OrgPositionDetailData>[] FindPositionDetail(string code) {
			List<OrgPositionDetailData>[] result;

			if(_positionDetailDict.TryGetValue(code, out result)) {
				return result;
			}

			// Null means no detail has been seen for this code.
			return null;
		}

		//持仓
        public double GetOptionMV() {
            double sumVal = 0;
            foreach (var pos in this.PositionList)
            {
                // Only long options with a positive optionRight count, so short options add
                // nothing to this sum.
                if (pos.isOption && pos.isLong == 1 && pos.optionRight > 0)
                    sumVal += pos.optionRight;
            }
            return sumVal;
        }

        public ObservableCollection<UIPositionData> PositionList {
			get{
				return m_posList;
			}
		}

		public UIPositionData GetLongPosition(string code) {
			UIPositionData result;
			// Null when the account holds no long position in the code.
			m_posMap.TryGetValue(string.Format("{0}.1", code), out result);
			return result;
		}

		public UIPositionData GetShortPosition(string code) {
			UIPositionData result;
			m_posMap.TryGetValue(string.Format("{0}.0", code), out result);
			return result;

		}

		public int GetAvailClosePosition(string code, bool isCloseToday, bool isLong) {
			// The native call is given the opposite of isLong and a fixed 0 as its second
			// argument.
			return AlvofenDll.getAvailPosition(m_accId, 0, code, !isLong, isCloseToday);
        }

        #region 汇总市值

        public double LongMarketValue { get; set; }
        public double ShortMarketValue { get; set; }
        public double SumMarketValue {
            get {
                return LongMarketValue + ShortMarketValue;
            }
        }
        public void CalcMarketValue() {
            double sumLongMV = 0, sumShortMV = 0;
            // Options are skipped here; GetOptionMV covers them. Totals are rebuilt from scratch,
            // not adjusted.
            foreach (var item in m_posList) {
                if (!item.isOption) {
                    if (item.isLong == 1)
                        sumLongMV += item.MarketValue;
                    else
                        sumShortMV += item.MarketValue;
                }
            }
            LongMarketValue = sumLongMV;
            ShortMarketValue = sumShortMV;
        }
        #endregion

        private void LoadPosition() {
            var pResult = System.IntPtr.Zero;
			int num = AlvofenDll.qryAccountPosition(m_accId, ref pResult);

			for(int i = 0; i < num; ++i){
				// The native result is a packed array of structs; record i starts at pResult plus
				// i times the struct size.
				var org = (AlvofenDll.PositionData)Marshal.PtrToStructure(new IntPtr((long)pResult + i * Marshal.SizeOf(typeof(AlvofenDll.PositionData))), typeof(AlvofenDll.PositionData));

                var instData = SystemData.Current.findInst(org.code);
                // Records whose instrument is unknown to SystemData are logged and skipped, so
                // they never appear in the list or map.
                if (instData == null) {
                    Logger.WriteLog("drop load position, not found {0}", org.code);
                    continue;
                }

				var uiData = new UIPositionData(ref org, m_asset, instData);
				bool inserted = false;
				string posID = string.Format("{0}.{1}", org.code, org.isLong);
				// Inserts before the first existing ID that compares greater, keeping the list
				// ascending; e.g. with "a.0" and "c.1" present, "b.1" goes to index 1.
				for(int j = 0; j < m_posList.Count(); ++j){
					if(posID.CompareTo(m_posList[j].ID) == -1){
						AddPosition(uiData, j);
						inserted = true;
						break;
					}
				}
				if(!inserted)
					AddPosition(uiData);
			}
			// The native array is freed only after every record has been copied out.
			AlvofenDll.releaseArrayPtr(pResult);
            CalcMarketValue();

            SystemEvent.Current.accountPositionListener.registry(m_accId, OnPositionPush);
			SystemEvent.Current.accountPositionDetailListener.registry(m_accId, OnPositionDetailPush);
		}

		private void OnPositionPush(string id, OrgPositionData data) {
			UpdatePosition(data);
		}

		private void OnPositionDetailPush(string id, OrgPositionDetailData data) {
			UpdatePositionDetail(data);
		}

        public void UpdatePositionDetail(OrgPositionDetailData item) {
			List<OrgPositionDetailData>[] orgPositionDetails;
			// A new code gets an empty long/short pair; the detail is then placed by time on its
			// side.
			if(_positionDetailDict.TryGetValue(item._data.code, out orgPositionDetails)){
				InsertPositionDetail(orgPositionDetails[item.IsLong ? 1 : 0], item);
			}
			else{
				orgPositionDetails = new List<OrgPositionDetailData>[2] { new List<OrgPositionDetailData>(), new List<OrgPositionDetailData>() };
				InsertPositionDetail(orgPositionDetails[item.IsLong ? 1 : 0], item);
				_positionDetailDict.Add(item._data.code, orgPositionDetails);
			}
		}

		private void UpdatePositionDetail(UITradeData item) {
			Action<double, bool, int> listener;
			bool listenerExist = PositionDetailListener.TryGetValue(item.code, out listener);

			// An opening trade adds a lot on its own side: a buy opens long (index 1) and a sell
			// opens short (index 0).
			if(item.IsOpen) {
				List<OrgPositionDetailData>[] orgPositionDetails;
				if(_positionDetailDict.TryGetValue(item.code, out orgPositionDetails)){
					orgPositionDetails[item.isBuy == 1 ? 1 : 0].Add(new OrgPositionDetailData(item));
				}
				else{
					orgPositionDetails = new List<OrgPositionDetailData>[2] { new List<OrgPositionDetailData>(), new List<OrgPositionDetailData>() };
					_positionDetailDict.Add(item.code, orgPositionDetails);

					orgPositionDetails[item.isBuy == 1 ? 1 : 0].Add(new OrgPositionDetailData(item));
				}

				if(listenerExist){
					listener(item.price, item.isBuy == 1, item.vol);
				}
			}
			else{
				List<OrgPositionDetailData>[] orgPositionDetails;
				if(_positionDetailDict.TryGetValue(item.code, out orgPositionDetails)){
					int volume = item.vol;
					// A closing buy consumes short lots and a closing sell consumes long lots,
					// oldest first.
					List<OrgPositionDetailData> details = item.isBuy == 1 ? orgPositionDetails[0] : orgPositionDetails[1];
					while(details.Count > 0 && volume > 0){
						// volume is what remains to close and newVol is what Close leaves; e.g. if
						// Close returns 2 for a request of 5, the listener gets -3 and 2 carries
						// to the next lot.
						int newVol = details[0].Close(volume);
						
						if(listenerExist){
							listener(details[0]._data.price, !(item.isBuy == 1), newVol - volume);
						}
						
						// Lots with no position left are removed, so index 0 is always the next
						// oldest open lot.
						if(details[0].Position == 0){
							details.RemoveAt(0);
						}

						// A close with no details stored for the code changes nothing and calls no
						// listener.
						if(newVol == 0) break;
						volume = newVol;
					}
				}
			}
		}

		private void InsertPositionDetail(List<OrgPositionDetailData> l, OrgPositionDetailData item) {
			for(int i = 0; i < l.Count; ++i){
				// Inserts before the first later lot, so lots with equal times stay in arrival
				// order.
				if(l[i]._data.time > item._data.time){
					l.Insert(i, item);
					return;
				}
			}
			l.Add(item);
		}

        public void UpdatePosition(OrgPositionData item) {
			for(int i = 0; i < m_posList.Count(); ++i){
				// Same sorted scan as LoadPosition: a smaller ID means the position is new and
				// belongs at index i.
				if(item.ID.CompareTo(m_posList[i].ID) == -1){
					InsertPosition(item, i);
                    CalcMarketValue();
                    return;
				}
				else if(item.ID.CompareTo(m_posList[i].ID) == 0){
					UIPositionData existed = m_posList[i];
					existed.Update(item);
					// A zero volume closes the position: it is unsubscribed and removed from both
					// list and map, but the notify still gets the final state.
					if(item.Vol == 0){
                        existed.UnSubscribe();
						m_posList.Remove(existed);
						m_posMap.Remove(item.ID);
					}

                    if (PositionUpdateNotify != null)
                        PositionUpdateNotify(existed, this);

                    CalcMarketValue();
                    return;
				}
			}

            InsertPosition(item);

            CalcMarketValue();
        }

        private void InsertPosition(OrgPositionData orgPosition, int pos = -1) {
			// A position not held before that arrives with zero volume is not added at all.
			if(orgPosition.Vol > 0){
				UIPositionData uiPos = new UIPositionData(orgPosition, m_asset);
				AddPosition(uiPos, pos);
                if (PositionUpdateNotify != null)
                    PositionUpdateNotify(uiPos, this);
            }
        }

        private void AddPosition(UIPositionData item, int pos = -1) {
			// The map entry is set before the list insert, and pos -1 means append.
			item.Subscribe();
			m_posMap[item.ID] = item;
			if (pos == -1)
				m_posList.Add(item);
			else
				m_posList.Insert(pos, item);

            //持仓合约行情订阅
            AlvofenDll.subscribe(item.code, 1);
            AlvofenDll.CThostFtdcDepthMarketDataField md = new AlvofenDll.CThostFtdcDepthMarketDataField();
            // Seeds the last price from a native market data query, used only when the query
            // returns a positive result.
            if(AlvofenDll.qryMarketData(item.code, ref md) > 0){
                item.UpdateMarketPrice(md.LastPrice);
            }
            if (AddInstrumentEvent != null)
                AddInstrumentEvent(item.Instrument);

            SystemEvent.Current.addCustomlistener(item.code, item.Instrument.exchName);
        }

        //委托
        public ObservableCollection<UIOrderData> RunningOrderList {
			get{ return m_runOrderList; }
		}

        public ObservableCollection<UIOrderData> CompletedOrderList {
			get{ return m_completedOrderList; }
		}

		private void LoadOrder() {
			var pResult = System.IntPtr.Zero;
			int num = AlvofenDll.qryAccountOrder(m_accId, ref pResult);

			for(int i = 0; i < num; ++i){
				var org = (AlvofenDll.OrderData)Marshal.PtrToStructure(new IntPtr((long)pResult + i * Marshal.SizeOf(typeof(AlvofenDll.OrderData))), typeof(AlvofenDll.OrderData));
                var instData = SystemData.Current.findInst(org.code);
                if (instData == null) {
                    Logger.WriteLog("drop load order, not found {0}", org.code);
                    continue;
                }
                var uiData = new UIOrderData(m_accId, ref org, instData);
				// Raises the shared maximum source ID so new local order source IDs are not reused
				// from loaded orders.
				Helper.setMaxOrderSrcId(uiData.srcId);
                if(uiData.isCompleted()){
					InsertCompletedOrder(uiData);
				}
				else{
					// Running orders keep snapshot order, while completed ones are sorted by
					// submit time.
					m_runOrderList.Add(uiData);
				}
			}
			AlvofenDll.releaseArrayPtr(pResult);

			SystemEvent.Current.accountOrderListener.registry(m_accId, OnOrderPush);
		}

		private void OnOrderPush(string id, OrgOrderData data) {
			UpdateOrder(data);
		}

        /// <summary>
        /// 接受报单回报对象OrgOrderData
        /// </summary>
		public void UpdateOrder(OrgOrderData item) {
			// Orders from a query skip every notification and are only merged into the lists.
			if(!item.isFromQry){
				// Blacklisted instruments send no signals, though the account and global order
				// events still fire.
				if(!item.Instrument.InBlackList){
					if(LGDClient.Current.IsValid && LGDClient.Current.IsAuthAccount(AccountId)){
						LocalGdSignalSubscriber.Accept(m_accId, item);
					}

					if(RemoteGdSignalListener != null)
						RemoteGdSignalListener(this, item);
				}

				OnOrderEvent(item);
				TradeEventHandler.OnOrderEvent(item);
			}

			UIOrderData target = null;
			if(item.isCompleted()){
				for(int i = 0; i < m_completedOrderList.Count(); ++i){
					// An order already completed is just refreshed; returning here also skips the
					// strategy callback and algo update below.
					if(m_completedOrderList[i].id == item._data.ordId){
						m_completedOrderList[i].update(item);

						return;
					}
				}

				for(int i = 0; i < m_runOrderList.Count(); ++i){
					if(m_runOrderList[i].id == item._data.ordId){
						target = m_runOrderList[i];
						target.update(item);

						// A running order that completes moves to the completed list; if it was
						// never seen, a new row is built from the push.
						m_runOrderList.RemoveAt(i);
						break;
					}
				}

				if(target == null){
					target = new UIOrderData(AccountId, item);
				}

				InsertCompletedOrder(target);
			}
			else{
				for(int i = 0; i < m_runOrderList.Count(); ++i){
					if(m_runOrderList[i].id == item._data.ordId){
						target = m_runOrderList[i];
						target.update(item);

						break;
					}
				}

				if(target == null){
					target = new UIOrderData(AccountId, item);
					// New running orders go to the front, so the newest appears first.
					m_runOrderList.Insert(0, target);
				}
			}

			//update algo
			if(target != null) {
				// A positive srcId marks an order sent by a strategy, which is told of it before
				// the algo collection is updated.
				if(target.srcId > 0) {
					this.OnStrategyOrder(target);
				}
				m_algoCollection.UpdateOrder(target);
			}
		}

        public Action<UIOrderData> OnStrategyOrder;

		private void InsertCompletedOrder(UIOrderData item) {
			for(int i = 0; i < m_completedOrderList.Count; ++i){
				UIOrderData order = m_completedOrderList[i];
				// The new order goes before the first one for which CompareCounterTime returns
				// zero or more, so among equal times the latest insert comes first.
				if(AlvofenDll.CompareCounterTime(item.submitTimeValue, order.submitTimeValue) >= 0){
					m_completedOrderList.Insert(i, item);
					return;
				}
			}
			m_completedOrderList.Add(item);
		}

        //交易
        public ObservableCollection<UITradeData> TradeList {
			get{ return m_tradeList; }
        }

        public Action<UITradeData>   OnStrategyTrade;

        private void LoadTrade() {
			var pResult = System.IntPtr.Zero;
			int num = AlvofenDll.qryAccountTrade(m_accId, ref pResult);

			for(int i = 0; i < num; ++i){
				var org = (AlvofenDll.TradeData)Marshal.PtrToStructure(new IntPtr((long)pResult + i * Marshal.SizeOf(typeof(AlvofenDll.TradeData))), typeof(AlvofenDll.TradeData));
                var instData = SystemData.Current.findInst(org.code);
                if (instData == null) {
                    Logger.WriteLog("drop load trade, not found {0}", org.code);
                    continue;
                }
                var tradeData = new UITradeData(ref org, true, instData);
                // Snapshot IDs are recorded so that a push of the same trade is ignored by
                // UpdateTrade.
                m_tradeIdSet.Add(tradeData.id);
                InsertTradeData(tradeData);
			}
			AlvofenDll.releaseArrayPtr(pResult);

			SystemEvent.Current.accountTradeListener.registry(m_accId, OnTradePush);
		}

		private void OnTradePush(string id, UITradeData data) {
			UpdateTrade(data);
		}

        private void InsertTradeData(UITradeData item) {
			for(int i = 0; i < m_tradeList.Count; ++i){
				UITradeData trade = m_tradeList[i];
				// Same ordering rule as InsertCompletedOrder, using the trade's update time.
				if(AlvofenDll.CompareCounterTime(item.DataUpdateTime, trade.DataUpdateTime) >= 0){
					m_tradeList.Insert(i, item);
					return;
				}
			}
			m_tradeList.Add(item);
		}

		public void UpdateTrade(UITradeData item) {
			// Duplicate trade IDs are dropped before any side effect, including position detail
			// changes.
			if(m_tradeIdSet.Contains(item.id))
				return;
			if(!item.isFromQry){
				UpdatePositionDetail(item);

				if(!item.Instrument.InBlackList){
					// The trade is converted to an order record only if a remote or local signal
					// consumer exists.
					if(RemoteGdSignalListener != null || LocalGdSignalSubscriber.HasSubscriber()){
						try{
							var org = new OrgOrderData(item);
							if(LGDClient.Current.IsValid && LGDClient.Current.IsAuthAccount(AccountId)){
								LocalGdSignalSubscriber.Accept(m_accId, org);
							}

							if(RemoteGdSignalListener != null)
								RemoteGdSignalListener(this, org);
						}
						catch(Exception ){
							// A failure while converting or dispatching the signal is logged with
							// the trade's fields and swallowed, so the trade is still recorded
							// below.
							Logger.WriteLog("[ERROR] [{0}] [{1}] trade: {2}, {3}, {4}, {5}, {6}",
							   this.AccountId, item.id, item.orderId, item.code,
							   AlvofenDll.getOffsetDirection(item.isBuy, item.offset), item.vol, item.price
							   );
						}
					}
				}

				OnTradeEvent(item);
				// A positive srcId marks a strategy trade, sent to OnStrategyTrade after the
				// account trade listeners.
				if(item.srcId > 0){
					this.OnStrategyTrade(item);
				}
			}

			// The ID is stored before insertion, so later pushes of this trade stop at the check
			// above.
			m_tradeIdSet.Add(item.id);

            InsertTradeData(item);

	        m_algoCollection.UpdateTrade(item);
		}

		//智能算法
		public AlgoCollection AlgoCollectionObject{
			get{ 
				return m_algoCollection; 
			}
		}

		private void LoadAlgo() {
			// Unlike the other Load methods, this registers the push handlers before the
			// collection is initialized.
			SystemEvent.Current.algoStatuslistener.registry(m_accId, OnAlgoStatusPush);
			SystemEvent.Current.algoUnitStatuslistener.registry(m_accId, OnAlgoUnitStatusPush);

			m_algoCollection.Init(m_accId);
		}

		private void OnAlgoStatusPush(string id, UIAlgoStatus data) {
			// The id parameter is not used, since the registration is already keyed to this
			// account.
			m_algoCollection.UpdateStatus(data);
		}

		private void OnAlgoUnitStatusPush(string id, UIAlgoUnitStatus data) {
			m_algoCollection.UpdateUnit(data);
		}
	}
}
