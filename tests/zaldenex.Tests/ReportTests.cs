/*
 * Builds settlement statements as text in two broker layouts and feeds them to CTPSettleOrder and
 * KNSettleOrder. It checks the summary, trade and position values those parsers pull out.
 * CtpStatement is internal and static so the report-cache tests in RiskTests can write its output
 * as cached files. The last test adds two parsed days to an AccountReportData, checks the running
 * capital figures, and then checks that ToString and FromString round-trip.
 */
using System.Linq;
using VellaTro.tdcore.report;
using Xunit;

namespace zaldenex.Tests
{
    /// <summary>
    /// The trading report reads settlement statements; these are made-up statements in the
    /// broker's text layout.
    /// </summary>
    public class ReportTests
    {
        /// <summary>
        /// Only the date and five money values vary. The two trades, the one open position and the
        /// other summary figures are fixed. Every statement made here therefore opens and closes
        /// one rb2305 lot, with a realized 200 on the closing sell, and holds 2 long lots of rb2310
        /// with margin 2500.
        /// </summary>
        internal static string CtpStatement(string date, double balanceBF, double balanceCF, double closePL, double mtmPL, double fee)
        {
            string[] lines =
            {
                "                 交易结算单(盯市) Settlement Statement(MTM)",
                "客户号 Client ID：  00001          客户名称 Client Name：测试",
                "日期 Date：" + date,
                "",
                "                   资金状况  币种：人民币  Account Summary  Currency：CNY",
                "期初结存 Balance b/f：" + balanceBF + "  基础保证金 Initial Margin：0.00",
                "出 入 金 Deposit/Withdrawal：0.00  期末结存 Balance c/f：" + balanceCF,
                "平仓盈亏 Realized P/L：" + closePL + "  质 押 金 Pledge Amount：0.00",
                "持仓盯市盈亏 MTM P/L：" + mtmPL + "  客户权益 Client Equity：" + balanceCF,
                "期权执行盈亏 Exercise P/L：0.00  货币质押保证金占用 FX Pledge Occ.：0.00",
                "手 续 费 Commission：" + fee + "  保证金占用 Margin Occupied：2500.00",
                "行权手续费 Exercise Fee：0.00  多头期权市值 Market value(long)：0.00",
                "货币质入 New FX Pledge：0.00  空头期权市值 Market value(short)：0.00",
                "货币质出 FX Redemption：0.00  市值权益 Market value(equity)：" + balanceCF,
                "可用资金 Fund Avail.：7500.00  权利金收入 Premium received：0.00",
                "风 险 度 Risk Degree：25.00%  权利金支出 Premium paid：0.00",
                "",
                "                             成交记录 Transaction Record",
                "------------------------------------------------------------------------------------------------------------------------",
                "|成交日期|交易所|品种|合约|买/卖|投/保|成交价|手数|成交额|开平|手续费|平仓盈亏|权利金收支|成交序号|",
                "------------------------------------------------------------------------------------------------------------------------",
                "|" + date + "|上期所|螺纹钢|rb2305|买|投|3500.000|1|35000.00|开|3.50|0.00|0.00|1001|",
                "|" + date + "|上期所|螺纹钢|rb2305|卖|投|3520.000|1|35200.00|平|3.52|200.00|0.00|1002|",
                "------------------------------------------------------------------------------------------------------------------------",
                "",
                "                             持仓汇总 Positions",
                "------------------------------------------------------------------------------------------------------------------------",
                "|品种|合约|买持|买均价|卖持|卖均价|昨结算|今结算|持仓盯市盈亏|保证金占用|投/保|多头期权市值|空头期权市值|",
                "------------------------------------------------------------------------------------------------------------------------",
                "|螺纹钢|rb2310|2|3600.000|0|0.000|3600.000|3610.000|200.00|2500.00|投|0.00|0.00|",
                "------------------------------------------------------------------------------------------------------------------------",
                ""
            };
            // Lines are joined with CRLF, and the last empty entry leaves the text ending in CRLF;
            // the parsers get the whole statement as one string.
            return string.Join("\r\n", lines);
        }

        [Fact]
        public void CtpStatementIsReadIntoSummaryTradesAndPositions()
        {
            // Balance b/f 10000, balance c/f 10393, realized P/L 200, MTM P/L 200, commission
            // 7.02.
            var order = new CTPSettleOrder(CtpStatement("20230301", 10000, 10393, 200, 200, 7.02));

            Assert.Equal(20230301, order.Date);
            Assert.Equal(10000, order.BalanceBF);
            Assert.Equal(10393, order.BalanceCF);
            // The expected Profit of 400 equals realized 200 plus MTM 200; the SYL of 0.04 is that
            // 400 over the 10000 brought forward.
            Assert.Equal(400, order.Profit);
            Assert.Equal(0.04, order.SYL, 6);

            Assert.Equal(2, order.TradeList.Count);
            // Index 1 is the second row of the trade table, the closing sell at 3520.
            var close = order.TradeList[1];
            Assert.Equal("rb2305", close.Instrument);
            Assert.False(close.IsBuy);
            Assert.False(close.IsOpen);
            Assert.Equal(3520, close.Price);
            Assert.Equal(200, close.RealizedPL);

            // The position table has one row, rb2310 with 2 bought lots and a margin of 2500.
            var pos = order.PositionList.Single();
            Assert.Equal("rb2310", pos.Instrument);
            Assert.Equal(2, pos.BuyPos);
            Assert.Equal(2500, pos.Margin);

            // a label that starts the line after a blank line is read whole
            var noCaption = new CTPSettleOrder(CtpStatement("20230301", 10000, 10393, 200, 200, 7.02)
                .Replace("                   资金状况  币种：人民币  Account Summary  Currency：CNY\r\n", ""));
            // With the caption gone, the balance b/f label directly follows the blank line after
            // the date line.
            Assert.Equal(10000, noCaption.BalanceBF);
        }

        [Fact]
        public void KnStatementTakesRealizedProfitFromTheClosedTableByTradeNumber()
        {
            // One dash line frames every table here. The tables come in the order positions,
            // transactions, closed positions, and each has its own columns, unlike the CTP layout.
            string dash = "------------------------------------------------------------------------------";
            string[] lines =
            {
                "日期：20230302",
                "上次结算资金 Balance b/f：10393.00  交割手续费 Delivery Fee：0.00",
                "出入金 Deposit/Withdraw：1000.00  期末结存 Balance c/f：11000.00",
                "平仓盈亏 Realized P/L：-300.00  保证金占用 Margin Occupied：3000.00",
                "持仓盈亏  MTM P/L：-93.00  可用资金 Fund Avail.：8000.00",
                "手续费 Commission：4.00  风险度 Risk Degree：27.27%",
                "权利金 Royalty: 0.00",
                "",
                "持仓汇总 Positions",
                dash,
                "|合约|买卖|持仓|均价|昨结算|盯市盈亏|保证金|投保|x|x|",
                dash,
                "|rb2310|买|2|3600.000|3600.000|-50.00|1500.00|投|0|0|",
                "|rb2310|卖|1|3650.000|3600.000|-43.00|1500.00|投|0|0|",
                dash,
                "",
                "成交明细  Transaction Record",
                dash,
                "|日期|交易所|合约|买卖|投保|成交价|手数|开平|手续费|成交序号|",
                dash,
                "|20230302|SHFE|rb2310|卖|投|3570.000|1|平|4.00|T77|",
                dash,
                "",
                "平仓明细 Position Closed",
                dash,
                "|日期|交易所|合约|买卖|手数|成交价|昨结算|x|平仓盈亏|成交序号|",
                dash,
                "|20230302|SHFE|rb2310|卖|1|3570|3600|x|-300.00|T77|",
                dash,
                ""
            };
            // The text has a deposit of 1000, two position rows for the same contract, and a trade
            // whose realized P/L is only in the closed-position table.
            var order = new KNSettleOrder(string.Join("\r\n", lines));

            Assert.Equal(20230302, order.Date);
            Assert.Equal(1000, order.DepositWithdrawal);
            // BJ 11393 is the 10393 brought forward plus the 1000 deposit.
            Assert.Equal(11393, order.BJ);
            // The buy row and the sell row of rb2310 become one position: 2 long and 1 short, MTM
            // −50 + −43 = −93, margin 1500 + 1500 = 3000.
            var pos = order.PositionList.Single();
            Assert.Equal(2, pos.BuyPos);
            Assert.Equal(1, pos.SellPos);
            Assert.Equal(-93, pos.MTMPL, 6);
            Assert.Equal(3000, pos.Margin, 6);
            var trade = order.TradeList.Single();
            Assert.False(trade.IsBuy);
            Assert.False(trade.IsOpen);
            // The trade row has no P/L column, so −300 can only come from the closed row numbered
            // T77, like the trade.
            Assert.Equal(-300, trade.RealizedPL);
        }

        [Fact]
        public void ReportAccumulatesDaysAndSurvivesItsJsonRoundTrip()
        {
            var report = new AccountReportData();
            // Day one goes from 10000 to 12000, and day two from 12000 to 9000, with a realized
            // −3000 in its summary; both days carry the same two rb2305 trades.
            report.AddSettleOrder(new CTPSettleOrder(CtpStatement("20230301", 10000, 12000, 200, 0, 7.02)));
            report.AddSettleOrder(new CTPSettleOrder(CtpStatement("20230302", 12000, 9000, -3000, 0, 7.02)));

            // Begin is the first day's b/f, End is the last day's c/f, and Highest is the 12000
            // reached at the end of day one.
            Assert.Equal(10000, report.BeginCapital);
            Assert.Equal(9000, report.EndCapital);
            Assert.Equal(12000, report.HighestCapital);
            // 0.25 is the fall from the 12000 high to 9000: 3000 / 12000.
            Assert.Equal(0.25, report.MaxWithdrawalRate, 6);
            // Each day's profit is its c/f minus its b/f: 12000 − 10000 and 9000 − 12000, not the
            // summary's realized figure.
            Assert.Equal(new[] { 2000.0, -3000.0 }, report.DayCapitalList.Select(d => d.Profit));
            // each day closes one long position with a profit of 200 (a closing sell)
            Assert.Equal(2, report.LongProfitTimes);
            Assert.Equal(2, report.SumCloseTimes);
            // TradeList has one row per instrument, then a total row labelled 合计. rb2305 was
            // bought once on each of the two days, hence 2 buy lots.
            var stat = report.TradeList[0];
            Assert.Equal("rb2305", stat.Instrument);
            Assert.Equal("合计", report.TradeList[1].Instrument);
            Assert.Equal(2, stat.BuyLots);

            var copy = new AccountReportData();
            // The copy is rebuilt only from the serialized text. Equal text, equal Profitability
            // and SellLots of 2 on the rb2305 row show that the day list and the per-instrument
            // counts survive.
            copy.FromString(report.ToString());

            Assert.Equal(report.ToString(), copy.ToString());
            Assert.Equal(report.Profitability, copy.Profitability);
            Assert.Equal(2, copy.TradeList[0].SellLots);
        }
    }
}
