/*
 * Aggregates one account's daily settlement results into running equity, drawdown, win/loss and
 * per-instrument trade statistics, and serializes that state to and from JSON. AddSettleOrder is
 * called once per settled day, in date order: it updates balances and running extremes, appends a
 * daily equity point, replaces the open-position snapshot and sends each trade through
 * AddTradeToDict. AddTradeToDict updates both the account-level close counters and a
 * per-instrument dictionary. Most read-only properties are derived on each read from these
 * accumulated fields. ToString and FromString share positional array layouts that must be kept in
 * the same order.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using VellaTro.utility;

namespace VellaTro.tdcore.report
{
    /// <summary>
    /// 帐户统计
    /// </summary>
    public class AccountReportData
    {
        /// <summary>
        /// 累积天数
        /// </summary>
        private int m_settleDays = 0;
        #region ---------- 日统计 ---------
        /// <summary>
        /// 交易记录
        /// </summary>
        public List<SettleOrder.TradeRecord> TradeDetailList = new List<SettleOrder.TradeRecord>();
        /// <summary>
        /// 多单盈利次数
        /// </summary>
        public int LongProfitTimes { get; set; }
        /// <summary>
        /// 多单盈利金额
        /// </summary>
        public double LongProfitAmount { get; set; }
        /// <summary>
        /// 多单亏损次数
        /// </summary>
        public int LongLoseTimes { get; set; }
        /// <summary>
        /// 多单亏损金额
        /// </summary>
        public double LongLoseAmount { get; set; }

        /// <summary>
        /// 空单盈利次数
        /// </summary>
        public int ShortProfitTimes { get; set; }
        /// <summary>
        /// 空单盈利金额
        /// </summary>
        public double ShortProfitAmount { get; set; }
        /// <summary>
        /// 空单亏损次数
        /// </summary>
        public int ShortLoseTimes { get; set; }
        /// <summary>
        /// 空单亏损金额
        /// </summary>
        public double ShortLoseAmount { get; set; }

        /// <summary>
        /// 平仓次数
        /// </summary>
        public int SumCloseTimes { get; set; }
        /// <summary>
        /// 平仓亏损次数
        /// </summary>
        public int SumCloseLoseTimes
        {
            // Counts only closing trades with negative RealizedPL, which AddTradeToDict adds to
            // the long or short counter.
            get { return LongLoseTimes + ShortLoseTimes; }
        }
        /// <summary>
        /// 平仓盈利次数
        /// </summary>
        public int SumCloseProfitTimes
        {
            // Derived by subtraction, so a closing trade with zero RealizedPL counts as a win, the
            // same way AddTradeToDict treats it.
            get { return SumCloseTimes - SumCloseLoseTimes; }
        }
        /// <summary>
        /// 平均盈利
        /// </summary>
        public double AvgProfit
        {
            get
            {
                // With no winning closes, returns 0 instead of dividing by zero.
                if (SumCloseProfitTimes <= 0)
                {
                    return 0;
                }
                // Example: long profits 600 plus short profits 300 over 3 winning closes gives
                // 300; break-even closes count as wins but add nothing, which pulls this average
                // down.
                return (LongProfitAmount + ShortProfitAmount) / SumCloseProfitTimes;
            }
        }
        /// <summary>
        /// 平均亏损
        /// </summary>
        public double AvgLose
        {
            get
            {
                if (SumCloseLoseTimes <= 0)
                {
                    return 0;
                }
                // The loss amounts accumulate negative RealizedPL values, so this average is
                // negative or zero; for example, -600 over 4 losing closes gives -150.
                return (LongLoseAmount + ShortLoseAmount) / SumCloseLoseTimes;
            }
        }
        /// <summary>
        /// 平均净利润
        /// </summary>
        public double AvgNetProfit
        {
            get
            {
                if (SumCloseTimes <= 0)
                {
                    return 0;
                }
                // Divides the equity-based net profit, not the sum of RealizedPL, by the number of
                // closing trades.
                return ProfitSum / SumCloseTimes;
            }
        }
        /// <summary>
        /// 平均盈利/亏损
        /// </summary>
        public double AvgProfitDivLose
        {
            get
            {
                // Returns 0 when there are no losing closes, because AvgLose is then exactly 0.
                if (AvgLose == 0)
                {
                    return 0;
                }
                // Abs removes the sign that AvgLose carries; for example, 300 / -150 gives 2.
                return Math.Abs(AvgProfit / AvgLose);
            }
        }
        /// <summary>
        /// 盈利/亏损
        /// </summary>
        public double ProfitVLose
        {
            get
            {
                if (SumCloseLoseTimes <= 0)
                {
                    return 0;
                }
                // The cast forces floating-point division: 6 wins and 4 losses give 1.5 rather
                // than 1.
                return (double)SumCloseProfitTimes / SumCloseLoseTimes;
            }
        }
        /// <summary>
        /// 期初权益
        /// </summary>
        public double BeginCapital { get; set; }
        /// <summary>
        /// 期末权益
        /// </summary>
        public double EndCapital { get; set; }
        /// <summary>
        /// 最高权益
        /// </summary>
        public double HighestCapital { get; set; }
        /// <summary>
        /// 最低权益
        /// </summary>
        public double LowestCapital { get; set; }
        /// <summary>
        /// 可用资金
        /// </summary>
        public double Avail { get; set; }
        /// <summary>
        /// 占用资金 
        /// </summary>
        public double Margin { get; set; }
        /// <summary>
        /// 手续费
        /// </summary>
        public double Commission { get; set; }
        /// <summary>
        /// 存取款
        /// </summary>
        public double DepositWithdrawal { get; set; }
        /// <summary>
        /// 净利润
        /// </summary>
        public double ProfitSum
        {
            get
            {
                // Deposits and withdrawals are removed so cash movements do not count as profit;
                // for example, begin 100000, net deposit 20000 and end 130000 give 10000.
                return EndCapital - BeginCapital - DepositWithdrawal;
            }
        }
        /// <summary>
        /// 胜率
        /// </summary>
        public double WinRate
        {
            get
            {
                if (SumCloseTimes <= 0)
                {
                    return 0;
                }
                // Gives the same value as SumCloseProfitTimes / SumCloseTimes; for example, 10
                // closes with 4 losing ones give 0.6.
                return (double)(SumCloseTimes - LongLoseTimes - ShortLoseTimes) / SumCloseTimes;
            }
        }
        /// <summary>
        /// 收益率
        /// </summary>
        public double ProfitRate
        {
            get
            {
                if (BeginCapital == 0)
                {
                    return 0;
                }
                // The denominator is opening equity only. With the numbers above, the result is
                // 10000 / 100000 = 0.1, whereas SumIncomeRate divides by opening equity plus
                // deposits.
                return ProfitSum / BeginCapital;
            }
        }
        /// <summary>
        /// 最大回撤率
        /// </summary>
        public double MaxWithdrawalRate { get; set; }
        /// <summary>
        /// 单笔最大盈利
        /// </summary>
        public double MaxProfit { get; set; }
        /// <summary>
        /// 单笔最大亏损
        /// </summary>
        public double MaxLose { get; set; }
        /// <summary>
        /// 净利润/总资金量
        /// </summary>
        public double MaxIncomeRate { get; set; }
        /// <summary>
        /// 总净利润/总资金量
        /// </summary>
        public double SumIncomeRate
        {
            get
            {
                if (Capital == 0)
                {
                    return 0;
                }
                // With begin 100000, net deposit 20000 and profit 10000, the result is 10000 /
                // 120000 ≈ 0.083.
                return ProfitSum / Capital;
            }
        }
        /// <summary>
        /// 最大风险度
        /// </summary>
        public double MaxRiskRate { get; set; }
        /// <summary>
        /// 当前资金量
        /// </summary>
        public double Capital
        {
            get
            {
                // Opening equity plus net cash moved in or out over all settled days.
                return BeginCapital + DepositWithdrawal;
            }
        }
        /// <summary>
        /// 最大资金量
        /// </summary>
        public double MaxCapital { get; set; }
        /// <summary>
        /// 平仓盈亏
        /// </summary>
        public double SumCloseProfit { get; set; }
        /// <summary>
        /// 浮动盈亏
        /// </summary>
        public double OpenProfit
        {
            get
            {
                // Returns exactly ProfitSum.
                return ProfitSum;
            }
        }
        /// <summary>
        /// 交易盈亏
        /// </summary>
        public double TradeProfit
        {
            get
            {
                // Adds the accumulated Commission back onto the equity-based profit.
                return ProfitSum + Commission;
            }
        }
        /// <summary>
        /// 赢利能力
        /// </summary>
        public double Profitability
        {
            get
            {
                // Scales profit by 250 / m_settleDays. Example: profit 5000 over 50 settled days
                // gives 25000, and before any day is settled the value is 0.
                double yearProfit = (m_settleDays > 0 ? ProfitSum * 250.0 / m_settleDays : 0);
                // The negated comparison also routes NaN, not only zero and negative values, to
                // the 0 result.
                if (!(yearProfit > 0))
                {
                    return 0;
                }
                // Example: 25000 / (25000 + 100000) = 0.2. For positive Capital the result stays
                // between 0 and 1.
                return yearProfit / (yearProfit + Capital);
            }
        }
        /// <summary>
        /// 稳定能力
        /// </summary>
        public double Stabilization
        {
            get
            {
                // The weights add up to 1. Example: drawdown 0.1, MaxIncomeRate 0.05 and
                // ProfitRate 0.1 give 0.54 + 0.01 + 0.02 = 0.57.
                return (1 - MaxWithdrawalRate) * 0.6 + MaxIncomeRate * 0.2 + ProfitRate * 0.2;
            }
        }
        /// <summary>
        /// 盈利稳定能力
        /// </summary>
        public double Winability
        {
            get
            {
                return WinRate;
            }
        }
        /// <summary>
        /// 资金运作能力
        /// </summary>
        public double RCAbility
        {
            get
            {
                // The weights 0.7, 0.2 and 0.1 add up to 1. MaxRiskRate dominates, so a higher
                // peak UsedRatio raises this score.
                return MaxRiskRate * 0.7 + (1 - MaxWithdrawalRate) * 0.2 + ProfitRate * 0.1;
            }
        }
        /// <summary>
        /// 市场感觉能力
        /// </summary>
        public double MarketPerception
        {
            get
            {
                // Mixes peak UsedRatio and return on opening equity with weights 0.6 and 0.4.
                return MaxRiskRate * 0.6 + ProfitRate * 0.4;
            }
        }
        /// <summary>
        /// 敞口部位
        /// </summary>
        public List<SettleOrder.PositionRecord> Positions { get; set; }
        /// <summary>
        /// 敞口部位 总计
        /// </summary>
        public List<SettleOrder.PositionRecord> TotalPositions
        {
            get
            {
                // With no position snapshot there is nothing to total, so null is passed through
                // instead of a list holding only a summary row.
                if (Positions == null)
                {
                    return null;
                }
                // The summary row sums only MTMPL and Margin. Its other fields keep their
                // defaults.
                SettleOrder.PositionRecord sum = new SettleOrder.PositionRecord();
                sum.Instrument = "合计";

                // A fresh list is built on every read, so appending the summary row never changes
                // Positions itself.
                List<SettleOrder.PositionRecord> list = new List<SettleOrder.PositionRecord>();
                foreach (SettleOrder.PositionRecord item in Positions)
                {
                    sum.MTMPL += item.MTMPL;
                    sum.Margin += item.Margin;
                    list.Add(item);
                }
                list.Add(sum);

                return list;
            }
        }
        #endregion

        #region  ---------- 平仓统计 ---------
        /// <summary>
        /// 合约统计
        /// </summary>
        private Dictionary<string, TradeStat> m_tradeDict = new Dictionary<string, TradeStat>();
        /// <summary>
        /// Returns one row per traded instrument followed by a summary row, or null if no trade has
        /// been recorded yet.
        /// </summary>
        public List<TradeStat> TradeList
        {
            get
            {
                if (m_tradeDict.Count == 0)
                {
                    return null;
                }
                // The summary row sums turnover, closing PL and fees per side. It leaves lots and
                // VirCash at zero, so its average prices read 0.
                TradeStat sum = new TradeStat();
                sum.Instrument = "合计";

                List<TradeStat> list = new List<TradeStat>();
                foreach (TradeStat item in m_tradeDict.Values)
                {
                    list.Add(item);

                    sum.BuyTurnover += item.BuyTurnover;
                    sum.BuyClosePL += item.BuyClosePL;
                    sum.BuyFee += item.BuyFee;

                    sum.SellTurnover += item.SellTurnover;
                    sum.SellClosePL += item.SellClosePL;
                    sum.SellFee += item.SellFee;
                }
                list.Add(sum);

                return list;
            }
        }
        #endregion

        /// <summary>
        /// 每日权益
        /// </summary>
        public List<DayCapital> DayCapitalList = new List<DayCapital>();
        
        /// <summary>
        /// 按日计算账户
        /// </summary>
        /// <param name="settleOrder"></param>
        public void AddSettleOrder(SettleOrder settleOrder)
        {
            // On the first settled day, the opening balance seeds the starting, highest and lowest
            // equity. Later days only move the extremes.
            if (m_settleDays == 0)
            {
                BeginCapital = settleOrder.BalanceBF;
                HighestCapital = settleOrder.BalanceBF;
                LowestCapital = settleOrder.BalanceBF;
            }
            ++m_settleDays;
            // EndCapital, Avail, Margin and Positions always hold the latest day's values.
            // Commission and DepositWithdrawal accumulate across days.
            EndCapital = settleOrder.BalanceCF;
            if (EndCapital > HighestCapital)
            {
                HighestCapital = EndCapital;
            }
            if (EndCapital < LowestCapital)
            {
                LowestCapital = EndCapital;
            }
            Avail = settleOrder.Avail;
            Margin = settleOrder.Margin;
            Commission += settleOrder.Commission;
            DepositWithdrawal += settleOrder.DepositWithdrawal;

            // Drawdown is measured from the running peak, which has just been updated. Example:
            // peak 120000 and current 90000 give 0.25. Only the largest drawdown seen is kept.
            double withdrawalRate = (HighestCapital - EndCapital) / HighestCapital;
            if (withdrawalRate > MaxWithdrawalRate)
            {
                MaxWithdrawalRate = withdrawalRate;
            }
            if (settleOrder.BJ > MaxCapital)
            {
                MaxCapital = settleOrder.BJ;
            }
            // A day with Profit exactly 0 changes neither extreme. MaxLose starts at 0 and ends up
            // holding the most negative daily Profit.
            if (settleOrder.Profit > 0)
            {
                if (settleOrder.Profit > MaxProfit)
                {
                    MaxProfit = settleOrder.Profit;
                }
            }
            else if (settleOrder.Profit < 0)
            {
                if (settleOrder.Profit < MaxLose)
                {
                    MaxLose = settleOrder.Profit;
                }
            }
            // SYL, UsedRatio and BJ are tracked only as running maxima; their daily values are not
            // stored.
            if (settleOrder.SYL > MaxIncomeRate)
            {
                MaxIncomeRate = settleOrder.SYL;
            }
            if (settleOrder.UsedRatio > MaxRiskRate)
            {
                MaxRiskRate = settleOrder.UsedRatio;
            }

            DayCapital dayCapital = new DayCapital();
            dayCapital.Day = settleOrder.Date;
            dayCapital.Balance = EndCapital;
            dayCapital.RiskRate = settleOrder.UsedRatio;
            // The first point uses that day's own closing minus opening balance. Later points use
            // the change from the previous point's Balance; for example, 100000 then 103000 gives
            // 3000.
            dayCapital.Profit = (DayCapitalList.Count == 0 ? 
                            settleOrder.BalanceCF - settleOrder.BalanceBF : 
                            dayCapital.Balance - DayCapitalList[DayCapitalList.Count - 1].Balance);
            DayCapitalList.Add(dayCapital);

            // The position list is replaced, not merged, so only the last settled day's positions
            // remain.
            Positions = settleOrder.PositionList;

            // Each trade goes both into the flat detail list and into the per-instrument and
            // account counters.
            if (settleOrder.TradeList != null)
            {
                foreach (SettleOrder.TradeRecord item in settleOrder.TradeList)
                {
                    TradeDetailList.Add(item);

                    AddTradeToDict(item);
                }
            }
        }

        /// <summary>
        /// Shared by AddSettleOrder and FromString. Every trade adds to its instrument's side
        /// totals, and only closing trades change the win/loss counts and SumCloseTimes.
        /// </summary>
        private void AddTradeToDict(SettleOrder.TradeRecord item)
        {
            TradeStat stat;
            // The first trade of an instrument creates and registers its entry, keyed by
            // Instrument, so later trades accumulate into the same entry.
            if (!m_tradeDict.TryGetValue(item.Instrument, out stat))
            {
                stat = new TradeStat();
                stat.Instrument = item.Instrument;
                m_tradeDict.Add(item.Instrument, stat);
            }
            // A buy that closes a position closes a short, so buy-side closes update the short
            // counters. Sell-side closes update the long counters.
            if (item.IsBuy)
            {
                stat.BuyLots += item.Lots;
                stat.BuyTurnover += item.Turnover;
                stat.BuyClosePL += item.RealizedPL;
                // VirCash accumulates lots times price for the average price. Example: 2 lots at
                // 3500 and 1 lot at 3600 give 10600 / 3 ≈ 3533.33.
                stat.BuyVirCash += item.Lots * item.Price;
                stat.BuyFee += item.Fee;
                if (!item.IsOpen)
                {
                    // Zero RealizedPL is counted as a profitable close.
                    if (item.RealizedPL >= 0)
                    {
                        ++ShortProfitTimes;
                        ShortProfitAmount += item.RealizedPL;

                        ++stat.ShortProfitTimes;
                    }
                    else
                    {
                        ++ShortLoseTimes;
                        ShortLoseAmount += item.RealizedPL;

                        ++stat.ShortLoseTimes;
                    }
                    ++SumCloseTimes;
                    SumCloseProfit += item.RealizedPL;
                }
            }
            else
            {
                stat.SellLots += item.Lots;
                stat.SellTurnover += item.Turnover;
                stat.SellClosePL += item.RealizedPL;
                stat.SellVirCash += item.Lots * item.Price;
                stat.SellFee += item.Fee;
                if (!item.IsOpen)
                {
                    if (item.RealizedPL >= 0)
                    {
                        ++LongProfitTimes;
                        LongProfitAmount += item.RealizedPL;

                        ++stat.LongProfitTimes;
                    }
                    else
                    {
                        ++LongLoseTimes;
                        LongLoseAmount += item.RealizedPL;

                        ++stat.LongLoseTimes;
                    }
                    ++SumCloseTimes;
                    SumCloseProfit += item.RealizedPL;
                }
            }
        }

        /// <summary>
        /// Restores state from the JSON that ToString produces. It appends to the existing lists
        /// and dictionary instead of clearing them, so it is meant for a fresh instance.
        /// </summary>
        public void FromString(String s)
        {
            JObject obj = JsonTools.String2Json(s);

            JArray arr;

            // Each entry is a 4-element array in the same order that ToString writes: day,
            // balance, risk rate, profit.
            JArray array = (JArray)obj["day_series"];
            foreach (JArray item in array)
            {
                DayCapital dc = new DayCapital();

                dc.Day = int.Parse(item[0].ToString());
                dc.Balance = double.Parse(item[1].ToString());
                dc.RiskRate = double.Parse(item[2].ToString());
                dc.Profit = double.Parse(item[3].ToString());

                DayCapitalList.Add(dc);
            }

            array = (JArray)obj["position_list"];
            foreach (JArray item in array)
            {
                // Positions is created only when at least one entry exists, so an empty array
                // leaves it null, just as before serialization.
                if (Positions == null)
                {
                    Positions = new List<SettleOrder.PositionRecord>();
                }
                int i = 0;

                SettleOrder.PositionRecord pr = new SettleOrder.PositionRecord();
                // The field order must match the position array that ToString writes. Adding a
                // field means changing both methods.
                pr.Instrument = item[i++].ToString();
                pr.BuyPos = int.Parse(item[i++].ToString());
                pr.BuyPrice = double.Parse(item[i++].ToString());
                pr.SellPos = int.Parse(item[i++].ToString());
                pr.SellPrice = double.Parse(item[i++].ToString());
                pr.MTMPL = double.Parse(item[i++].ToString());
                pr.Margin = double.Parse(item[i++].ToString());
                pr.OptMarketLong = double.Parse(item[i++].ToString());
                pr.OptMarketShort = double.Parse(item[i++].ToString());
                pr.PosType = item[i++].ToString();

                Positions.Add(pr);
            }

            // Each restored trade is replayed through AddTradeToDict to rebuild the per-instrument
            // dictionary, which is not serialized.
            array = (JArray)obj["trade_list"];
            foreach (JArray item in array)
            {
                if (TradeDetailList == null)
                {
                    TradeDetailList = new List<SettleOrder.TradeRecord>();
                }
                int i = 0;

                SettleOrder.TradeRecord tr = new SettleOrder.TradeRecord();
                tr.TradeDay = item[i++].ToString();
                tr.Instrument = item[i++].ToString();
                tr.IsBuy = bool.Parse(item[i++].ToString());
                tr.OrderType = item[i++].ToString();
                tr.Price = double.Parse(item[i++].ToString());
                tr.Lots = int.Parse(item[i++].ToString());
                tr.Turnover = double.Parse(item[i++].ToString());
                tr.IsOpen = bool.Parse(item[i++].ToString());
                tr.Fee = double.Parse(item[i++].ToString());
                tr.RealizedPL = double.Parse(item[i++].ToString());
                tr.OptPremium = double.Parse(item[i++].ToString());

                TradeDetailList.Add(tr);

                // This call also increments the account-level close counters. The properties block
                // below overwrites those counters with the stored totals.
                AddTradeToDict(tr);
            }

            // Properties are read after the trade replay on purpose. Reading them first would let
            // AddTradeToDict add the replayed trades on top of the stored counts and double them.
            arr = JArray.Parse(obj["properties"].ToString());
            {
                int i = 0;
                // The index order must match the props list in ToString exactly, starting with the
                // settled-day count.
                m_settleDays = int.Parse(arr[i++].ToString());
                LongProfitTimes = int.Parse(arr[i++].ToString());
                LongProfitAmount = double.Parse(arr[i++].ToString());

                LongLoseTimes = int.Parse(arr[i++].ToString());
                LongLoseAmount = double.Parse(arr[i++].ToString());

                ShortProfitTimes = int.Parse(arr[i++].ToString());
                ShortProfitAmount = double.Parse(arr[i++].ToString());

                ShortLoseTimes = int.Parse(arr[i++].ToString());
                ShortLoseAmount = double.Parse(arr[i++].ToString());

                SumCloseTimes = int.Parse(arr[i++].ToString());
                BeginCapital = double.Parse(arr[i++].ToString());
                EndCapital = double.Parse(arr[i++].ToString());

                HighestCapital = double.Parse(arr[i++].ToString());
                LowestCapital = double.Parse(arr[i++].ToString());

                Avail = double.Parse(arr[i++].ToString());
                Margin = double.Parse(arr[i++].ToString());
                Commission = double.Parse(arr[i++].ToString());
                DepositWithdrawal = double.Parse(arr[i++].ToString());
                MaxWithdrawalRate = double.Parse(arr[i++].ToString());
                MaxProfit = double.Parse(arr[i++].ToString());
                MaxLose = double.Parse(arr[i++].ToString());
                MaxIncomeRate = double.Parse(arr[i++].ToString());
                MaxRiskRate = double.Parse(arr[i++].ToString());
                MaxCapital = double.Parse(arr[i++].ToString());
                SumCloseProfit = double.Parse(arr[i++].ToString());
            }
        }

        /// <summary>
        /// Writes a JSON object with four keys, each a positional array, in the layout that
        /// FromString reads back.
        /// </summary>
        public override string ToString()
        {
            Dictionary<String, Object> paramDict = new Dictionary<String, Object>();

            // Every scalar is stored in one List<double>, so the integer counters are widened to
            // double.
            List<double> props = new
                       List<double>
                       {
                            m_settleDays,
                            LongProfitTimes, LongProfitAmount,  LongLoseTimes, LongLoseAmount,
                            ShortProfitTimes, ShortProfitAmount,  ShortLoseTimes, ShortLoseAmount,
                            SumCloseTimes,
                            BeginCapital, EndCapital, HighestCapital, LowestCapital, Avail, Margin, Commission, DepositWithdrawal,
                            MaxWithdrawalRate, MaxProfit, MaxLose, MaxIncomeRate, MaxRiskRate, MaxCapital, SumCloseProfit
                        };
            paramDict["properties"] = props;

            List<object>array2 = new List<object>();
            foreach (DayCapital item in DayCapitalList)
            {
                array2.Add(new List<double> { 
                    item.Day, 
                    item.Balance, 
                    item.RiskRate, 
                    item.Profit });
            }
            paramDict["day_series"] = array2;

            List<object> array = new List<object>();
            // A null Positions is written as an empty array.
            if (Positions != null)
            {
                foreach (SettleOrder.PositionRecord item in Positions)
                {
                    array.Add(new List<object> { 
                            item.Instrument, 
                            item.BuyPos, 
                            item.BuyPrice, 
                            item.SellPos, 
                            item.SellPrice, 
                            item.MTMPL, 
                            item.Margin, 
                            item.OptMarketLong, 
                            item.OptMarketShort, 
                            item.PosType 
                        });
                }
            }
            paramDict["position_list"] = array;
            array = new List<object>();
            // Only raw trade records are written. The per-instrument statistics are rebuilt from
            // them when the JSON is loaded.
            foreach (SettleOrder.TradeRecord item in TradeDetailList)
            {
                array.Add(new List<object> { 
                        item.TradeDay, 
                        item.Instrument, 
                        item.IsBuy, 
                        item.OrderType, 
                        item.Price, 
                        item.Lots, 
                        item.Turnover,
                        item.IsOpen,
                        item.Fee,
                        item.RealizedPL, 
                        item.OptPremium
                    });
            }
            paramDict["trade_list"] = array;
            return JsonTools.Obj2Json(paramDict, false);
        }

        /// <summary>
        /// 合约统计
        /// </summary>
        public class TradeStat
        {
            /// <summary>
            /// 合约代码
            /// </summary>
            public string Instrument { get; set; }
            /// <summary>
            /// 买入手数
            /// </summary>
            public int BuyLots { get; set; }
            public double BuyTurnover { get; set; }
            /// <summary>
            /// 买入平仓盈亏
            /// </summary>
            public double BuyClosePL { get; set; }
            public double BuyFee { get; set; }
            /// <summary>
            /// The sum of Lots * Price over all buy trades, kept only as the numerator for
            /// BuyAvgPrice.
            /// </summary>
            public double BuyVirCash;
            /// <summary>
            /// Lot-weighted average buy price, or 0 before any buy lots are recorded.
            /// </summary>
            public double BuyAvgPrice
            {
                get
                {
                    if (BuyLots <= 0)
                    {
                        return 0;
                    }
                    return BuyVirCash / BuyLots;
                }
            }
            /// <summary>
            /// 卖出手数
            /// </summary>
            public int SellLots { get; set; }
            public double SellTurnover { get; set; }
            public double SellClosePL { get; set; }
            public double SellFee { get; set; }
            /// <summary>
            /// The sum of Lots * Price over all sell trades, the numerator for SellAvgPrice.
            /// </summary>
            public double SellVirCash;
            /// <summary>
            /// Lot-weighted average sell price, or 0 when no sell lots are recorded, which includes
            /// the summary row.
            /// </summary>
            public double SellAvgPrice
            {
                get
                {
                    if (SellLots <= 0)
                    {
                        return 0;
                    }
                    return SellVirCash / SellLots;
                }
            }
            /// <summary>
            /// 手续费
            /// </summary>
            public double Commission
            {
                // Total fees for the instrument across both sides.
                get
                {
                    return BuyFee + SellFee;
                }
            }
            /// <summary>
            /// 多头盈利次数
            /// </summary>
            public int LongProfitTimes { get; set; }
            /// <summary>
            /// 多头亏损次数
            /// </summary>
            public int LongLoseTimes { get; set; }
            /// <summary>
            /// 空头盈利次数
            /// </summary>
            public int ShortProfitTimes { get; set; }
            /// <summary>
            /// 空头亏损次数
            /// </summary>
            public int ShortLoseTimes { get; set; }
        }

        /// <summary>
        /// 每日权益
        /// </summary>
        public class DayCapital
        {
            /// <summary>
            /// 日期
            /// </summary>
            public int Day { get; set; }
            /// <summary>
            /// 权益
            /// </summary>
            public double Balance { get; set; }
            /// <summary>
            /// 风险度
            /// </summary>
            public double RiskRate { get; set; }
            /// <summary>
            /// 盈利
            /// </summary>
            public double Profit { get; set; }
        }
    }
}
