/*
 * Models one grid trading instance. It binds a trade account and an instrument looked up in
 * SystemData, builds a ladder of price levels from a FixedStepLevelParam, and keeps position,
 * average price and profit figures that the UI can bind to. CalcLevel needs LevelParam and
 * VolTimes to be set first. Init resolves the product name and subscribes to market data. Each
 * market update runs on the main thread, sets the last price, recomputes profit from the
 * aggregates that UpdateTradeData stores, and then updates each level's profit. Dispose drops the
 * market observer.
 */
using VellaTro.dll;

using System;
using System.Collections.ObjectModel;
using VellaTro.utility;
using VellaTro.tdcore;

using zaldenex.ui_algo.grid_object;

namespace zaldenex.ui_algo.grid_a
{
	public class GridInstA : InstObjectBase
	{
		public string GroupId { get { return Symbol; } }

		// 本地数据
		FutTradeAccount _tradeAccount;
		public string TradeAccountId
		{
			get { return _tradeAccount.AccountId; }
			// The setter stores whatever the lookup returns; the manager discards instances whose
			// TradeAccount ends up null.
			set { _tradeAccount = SystemData.Current.findAccountData(value); }
		}
		public FutTradeAccount TradeAccount { get { return _tradeAccount; } }

		UIInstrumentData _instrumentObj;
		public string Symbol
		{
			get { return _instrumentObj.code; }
			// Symbol, DotLen and VolumeMulti all read the resolved instrument, so Symbol must be
			// assigned before any of them or Init is used.
			set { _instrumentObj = SystemData.Current.findInst(value); }
		}
		public UIInstrumentData Instrument { get { return _instrumentObj; } }
		public string ProductName { get; set; }
		public int DotLen { get { return _instrumentObj.dotLen; } }
		public int VolumeMulti { get { return _instrumentObj.volumeMultiple; } }
		public int VolTimes { get; set; }

		// 参数部分
		public int OrderTimeout { get; set; } // 下单超时
		public int CancelTimeout { get; set; } // 撤单超时


		private int _maxPosition = -1;

		// 方向: 1=LONG-涨 2=SHORT-跌
		public int Direction { get; set; }

		public int MaxPosition
		{
			get { return _maxPosition; }
			set { this.Set(ref _maxPosition, value); }
		}

		private int _minPosition = 0;
		public int MinPosition
		{
			get { return _minPosition; }
			set { this.Set(ref _minPosition, value); }
		}

		public double PriceMidValue
		{
			get { return _levelParam.PriceMidValue; }
		}

		// 网格参数
		FixedStepLevelParam _levelParam = new FixedStepLevelParam();
		public FixedStepLevelParam LevelParam
		{
			get { return _levelParam; }
		}
		

		// 价格级次数据集
		protected MeshLevels<GridLevelA> _levels = new MeshLevels<GridLevelA>();
		public GridLevelA MidValueLevel
		{
			get { return _levels._midValueLevel; }
		}

		public NGAssistantSetting Assistant { get; set; }
		/// <summary>
		/// A null setting clears Assistant but leaves MaxPosition and MinPosition at their current
		/// values.
		/// </summary>
		public void SetAssistant(NGAssistantSetting ass)
		{
			Assistant = ass;
			if (ass != null)
			{
				MaxPosition = ass.MaxPosition;
				MinPosition = ass.MinPosition;
			}
		}

		private double _profit;
		public double Profit
		{
			get { return _profit; }
			set { this.Set(ref _profit, value); }
		}

		public ObservableCollection<GridLevelA> UILevels { get { return _levels._uiLevels; } }
		/// <summary>
		/// Runs once: after the data list holds any level, later calls return early, so changing
		/// LevelParam afterwards does not rebuild the ladder. If neither level count is positive,
		/// Direction is left unchanged.
		/// </summary>
		public void CalcLevel()
		{
			// 避免重复计算
			if (_levels._priceLevel.Count > 0)
				return;

			if (_levelParam.UpLevelCount > 0 && _levelParam.DownLevelCount > 0)
			{
				Direction = (int)EM_DIRECTION.DOUBLE;
			}
			else if (_levelParam.UpLevelCount > 0)
			{
				Direction = (int)EM_DIRECTION.LONG;
			}
			else if (_levelParam.DownLevelCount > 0)
			{
				Direction = (int)EM_DIRECTION.SHORT;
			}

			int lvId = 1;
			int lvlNo = 0;

			int down = _levelParam.DownLevelCount;
			int up = _levelParam.UpLevelCount;

			// 下跌计算
			double priceStart = PriceMidValue - down * _levelParam.PriceUnitDOWN;
			// Buy levels start below the mid price, lowest first. Example: mid 100, down 3, unit 2
			// gives prices 94, 96, 98 with PositionTimes 3, 2, 1, Level ids 1 to 3, and
			// RuleBuyPosition = PositionTimes * VolTimesDOWN * VolTimes.
			for (int i = 0; i < down; ++i)
			{
				GridLevelA level = new GridLevelA();
				level.No = ++lvlNo;
				level.Level = lvId++;
				level.IsBuy = true;
				level.PriceLevel = (priceStart + i * _levelParam.PriceUnitDOWN);
				level.ClosePrice = level.PriceLevel + _levelParam.CloseProfitDOWN;
				level.Groups = _levelParam.VolTimesDOWN;

				// 真正的级次数阈值, 降序排序
				level.PositionTimes = down - i;
				level.RuleBuyPosition = level.PositionTimes * _levelParam.VolTimesDOWN * VolTimes;
				
				_levels._priceLevel.Add(level);
				// Inserting at index 0 reverses the order, so the UI list runs from the highest
				// price down to the lowest.
				UILevels.Insert(0, level);
			}

			// 起始价格UI画
			_levels._midValueLevel = new GridLevelA();
			// The mid row sits between the buy and sell rows in the UI only; it is never added to
			// the data list and gets No but no Level id.
			var midValueLevel = MidValueLevel;
			midValueLevel.No = ++lvlNo;
			midValueLevel.PriceLevel = PriceMidValue;
			UILevels.Insert(0, midValueLevel);

			// Sell levels continue the ids and run upward from mid + unit. With mid 100 and unit 2
			// they are 102, 104, and PositionTimes grows with distance from mid.
			for (int i = 1; i <= up; ++i)
			{
				GridLevelA level = new GridLevelA();
				level.No = ++lvlNo;
				level.Level = lvId++;
				level.IsBuy = false;
				level.PriceLevel = (PriceMidValue + i * _levelParam.PriceUnitUP);
				level.ClosePrice = level.PriceLevel - _levelParam.CloseProfitUP;
				level.Groups = _levelParam.VolTimesUP;

				level.PositionTimes = i;
				level.RuleSellPosition = level.PositionTimes * _levelParam.VolTimesUP * VolTimes;
				
				_levels._priceLevel.Add(level);
				UILevels.Insert(0, level);
			}
		}

		private int _buyPosition;
		public int BuyPosition
		{
			get { return _buyPosition; }
			set { this.Set(ref _buyPosition, value); }
		}

		private int _sellPosition;
		public int SellPosition
		{
			get { return _sellPosition; }
			set { this.Set(ref _sellPosition, value); }
		}

		private int _buyVol;
		public int BuyVol
		{
			get { return _buyVol; }
			set { this.Set(ref _buyVol, value); }
		}

		private double _buyAvg;
		public double BuyAvg
		{
			get { return _buyAvg; }
			set { this.Set(ref _buyAvg, value); }
		}

		private int _sellVol;
		public int SellVol
		{
			get { return _sellVol; }
			set { this.Set(ref _sellVol, value); }
		}

		private double _sellAvg;
		public double SellAvg
		{
			get { return _sellAvg; }
			set { this.Set(ref _sellAvg, value); }
		}

		public void UpdateTradeData(AlvofenDll.LegTradeData tradeData)
		{
			// === 母单数据：买卖仓位 ===
			BuyPosition = tradeData.buyPosition;
			SellPosition = tradeData.sellPosition;
			BuyVol = tradeData.sumBuyVol;
			SellVol = tradeData.sumSellVol;
			// A zero volume gives an average of 0 instead of dividing by zero.
			BuyAvg = (BuyVol > 0 ? (tradeData.sumBuyAmount / BuyVol) : 0);
			SellAvg = (SellVol > 0 ? (tradeData.sumSellAmount / SellVol) : 0);
		}

		public int GetPriceLevelIdx(double price)
		{
			return _levels.GetPriceLevelIdx(price);
		}
		/// <summary>
		/// Maps a data index to a UI row. The UI list is reversed and has one extra mid row, which
		/// shifts only the rows below mid. Example: down 3, up 2 gives 6 UI rows. Data index 0 maps
		/// to row 6-1-0=5, and data index 3 maps to row 5-1-3=1. A data index equal to the level
		/// count returns -1.
		/// </summary>
		public int GetUILevel(double price)
		{
			int dataLevel = GetPriceLevelIdx(price);
			if (dataLevel == _levels._priceLevel.Count)
				return -1;
			if (MidValueLevel != null && _levels._priceLevel[dataLevel].No < MidValueLevel.No)
			{
				return UILevels.Count - 1 - dataLevel;
			}
			return _levels._priceLevel.Count - 1 - dataLevel;
		}

		// 数据级次
		public int DataLevelCount { get { return _levels._priceLevel.Count; } }
		public GridLevelA GetDataLevelObj(int lvl)
		{
			if (lvl < 0 || lvl >= _levels._priceLevel.Count)
				return null;
			return _levels._priceLevel[lvl];
		}

		public GridLevelA GetLevelById(int lvlID)
		{
			return _levels.GetLevelById(lvlID);
		}

		// UI
		public GridLevelA GetUILevelObj(int lvl)
		{
			if (lvl < 0 || lvl >= UILevels.Count)
				return null;
			return UILevels[lvl];
		}

		public override void Init()
		{
			UIProductData productData;
			// Falls back to the raw product id when the product map has no entry.
			if (SystemData.Current.ProductMap().TryGetValue(_instrumentObj.productID, out productData))
			{
				ProductName = productData._data.productName;
			}
			else
			{
				ProductName = _instrumentObj.productID;
			}
			SubscribeMarket();
		}

		public override void Dispose()
		{
			UnSubscribeMarket();
		}

		///////////////////////////////////////////////

		UIMarketData _marketData;
		public UIMarketData Market { get { return _marketData; } }
		ObjectSubscriber<UIMarketData>.Observer _marketObserver;
		public void SubscribeMarket()
		{
			// Subscribes only while no market object is held. If Find returns null, nothing is
			// registered and a later call tries again.
			if (_marketData == null)
			{
				_marketData = SystemData.Current.FutureMarketPool.Find(Symbol);
				if (_marketData != null)
				{
					_marketObserver = _marketData.Observer.registry((m) => { UpdateMarket(m); });
				}
			}
		}
		public void UnSubscribeMarket()
		{
			if (_marketObserver != null)
			{
				_marketObserver.dispose();
				_marketObserver = null;
			}
		}

		public System.Action<double> OnUpdateLastPrice;
		public virtual void UpdateMarket(UIMarketData market)
		{
			// NaN prices are dropped before the switch to the main thread.
			double newPrice = market.LastPrice;
			if (double.IsNaN(newPrice))
				return;
			Helper.ExecInMain(delegate
			{
				// Compared on the main thread against the previous LastPrice, before it is
				// overwritten.
				bool priceChanged = !(LastPrice == newPrice);

				// 更新行情时间
				LastTime = market.LastUpdateTime;
				LastPrice = newPrice;

				// 估值
				if (!Helper.isZero(newPrice) && priceChanged)
				{
					// 盈亏 = SUM(持仓数量(买/卖双边) * (最新价 - 均价)) * 乘数
					double profit = 0;
					// Example for a long position: buy 5 at 100, sell 2 at 105, price 110 gives
					// 3*110 + 2*105 - 5*100 = 40, and with a multiplier of 10, Profit is 400.
					// Equal volumes take the short branch and leave only the realised difference.
					if (_buyVol > _sellVol)
					{
						// 做多
						profit = (_buyVol - _sellVol) * newPrice + _sellVol * _sellAvg - _buyVol * _buyAvg;
					}
					else
					{
						// 做空
						profit = _sellVol * _sellAvg - (_sellVol - _buyVol) * newPrice - _buyVol * _buyAvg;
					}
					Profit = profit * VolumeMulti;
					UpdateLevelsProfit();
					
					if (OnUpdateLastPrice != null)
					{
						// _lastPrice equals newPrice at this point.
						OnUpdateLastPrice(_lastPrice);
					}
				}
			});
		}

		void UpdateLevelsProfit()
		{
			foreach (var lvl in _levels._priceLevel)
			{
				// Reads the subscribed market's current LastPrice, not the value captured by the
				// caller.
				lvl.UpdateProfit(Market.LastPrice, VolumeMulti);
			}
		}

		///////////////////////////////////////////////
		private string _lastTime;
		public string LastTime
		{
			get { return _lastTime; }
			set { this.Set(ref _lastTime, value); }
		}

		private double _lastPrice;
		public double LastPrice
		{
			get { return _lastPrice; }
			set { this.Set(ref _lastPrice, value); }
		}
	}
}
