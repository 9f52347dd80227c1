/*
 * GridLevelA adds trading statistics for one level to GridLevel. UpdateTradeData copies the
 * cumulative buy and sell volumes, amounts and positions from a LegTradeData and derives average
 * prices from them. UpdateProfit then values the level at a given last price. The amount fields
 * have no setters and change only through UpdateTradeData, so Profit reflects the most recent
 * trade data passed in.
 */
namespace zaldenex.ui_algo.grid_object
{
    /// <summary>
    /// 网格层级A
    /// </summary>
    public class GridLevelA : GridLevel
    {
        /// <summary>
        /// 这一层的买次数
        /// </summary>
        public int PositionTimes { get; set; }
        /// <summary>
        /// 规则平仓数
        /// </summary>
        public int RuleSellPosition { get; set; }
        /// <summary>
        /// 规则开仓数
        /// </summary>
        public int RuleBuyPosition { get; set; }
        /// <summary>
        /// 买入手数
        /// </summary>
        private int _buyVol = 0;
        public int BuyVol
        {
            get { return _buyVol; }
            set { Set(ref this._buyVol, value, "BuyVol"); }
        }
        /// <summary>
        /// 买入均价
        /// </summary>
        private double _buyAvg = 0;
        public double BuyAvg
        {
            get { return _buyAvg; }
            set { Set(ref this._buyAvg, value, "BuyAvg"); }
        }
        /// <summary>
        /// 卖出手数
        /// </summary>
        private int _sellVol = 0;
        public int SellVol
        {
            get { return _sellVol; }
            set { Set(ref this._sellVol, value, "SellVol"); }
        }
        /// <summary>
        /// 卖出均价
        /// </summary>
        private double _sellAvg = 0;
        public double SellAvg
        {
            get { return _sellAvg; }
            set { Set(ref this._sellAvg, value, "SellAvg"); }
        }
        /// <summary>
        /// 买入持仓
        /// </summary>
        private int _buyPosition = 0;
        /// <summary>
        /// 买入持仓
        /// </summary>
        public int BuyPosition
        {
            get { return _buyPosition; }
            set { Set(ref this._buyPosition, value, "BuyPosition"); }
        }
        /// <summary>
        /// 卖出持仓
        /// </summary>
        private int _sellPosition = 0;
        /// <summary>
        /// 卖出持仓
        /// </summary>
        public int SellPosition
        {
            get { return _sellPosition; }
            set { Set(ref this._sellPosition, value, "SellPosition"); }
        }
        /// <summary>
        /// 买入金额
        /// </summary>
        private double _buyAmount = 0;
        public double BuyAmount { get { return _buyAmount; } }

        private double _sellAmount = 0;
        /// <summary>
        /// 卖出金额
        /// </summary>
        public double SellAmount { get { return _sellAmount; } }
        /// <summary>
        /// 层面的盈亏
        /// </summary>
        private double _profit = 0;
        public double Profit
        {
            get { return _profit; }
            set { Set(ref this._profit, value, "Profit"); }
        }
        /// <summary>
        /// 更新盈亏信息
        /// </summary>
        /// <param name="lastPrice"></param>
        /// <param name="volMulti"></param>
        public void UpdateProfit(double lastPrice, double volMulti)
        {
            // The profit per unit of price from GetLeg1Profit is scaled by volMulti. For example,
            // 25 × 10 gives a Profit of 250.
            Profit = GetLeg1Profit(lastPrice) * volMulti;
        }
        /// <summary>
        /// 计算方向盈亏
        /// </summary>
        /// <param name="lastPrice"></param>
        /// <returns></returns>
        public double GetLeg1Profit(double lastPrice)
        {
            //多余的
            if (_sellVol > _buyVol)
                return (_sellAmount - (_sellVol - _buyVol)*lastPrice -_buyAmount);
            // This is the cash from sales, minus the cash spent on buys, plus the net open
            // quantity valued at lastPrice. Example: bought 3 for 300 and sold 1 for 105; at 110
            // this gives 105 + 2×110 − 300 = 25. If more was sold than bought, as in the branch
            // above, the short excess is counted at lastPrice: sold 2 for 210 and bought 1 for
            // 100; at 110 this gives 210 − 110 − 100 = 0.
            return (_sellAmount + (_buyVol - _sellVol)*lastPrice - _buyAmount);
        }
        /// <summary>
        /// 更新交易逻辑
        /// </summary>
        /// <param name="tradeData"></param>
        public void UpdateTradeData(VellaTro.dll.AlvofenDll.LegTradeData tradeData)
        {
            // The counters are copied as cumulative totals, replacing the old values rather than
            // adding to them. The two amounts are written to their fields directly, not through
            // Set.
            BuyPosition = tradeData.buyPosition;
            SellPosition = tradeData.sellPosition;
            BuyVol = tradeData.sumBuyVol;
            SellVol = tradeData.sumSellVol;
            _buyAmount = tradeData.sumBuyAmount;
            _sellAmount = tradeData.sumSellAmount;
            // BuyVol and _buyAmount are already updated when this line runs, so the average uses
            // the new totals, for example 300 / 3 = 100. A zero volume gives an average of 0
            // instead of dividing by zero.
            BuyAvg = BuyVol > 0 ? _buyAmount / BuyVol : 0;
            SellAvg = SellVol > 0 ? _sellAmount / SellVol : 0;
        }
    }
}
