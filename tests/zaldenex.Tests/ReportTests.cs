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
            return string.Join("\r\n", lines);
        }

        [Fact]
        public void CtpStatementIsReadIntoSummaryTradesAndPositions()
        {
            var order = new CTPSettleOrder(CtpStatement("20230301", 10000, 10393, 200, 200, 7.02));

            Assert.Equal(20230301, order.Date);
            Assert.Equal(10000, order.BalanceBF);
            Assert.Equal(10393, order.BalanceCF);
            Assert.Equal(400, order.Profit);
            Assert.Equal(0.04, order.SYL, 6);

            Assert.Equal(2, order.TradeList.Count);
            var close = order.TradeList[1];
            Assert.Equal("rb2305", close.Instrument);
            Assert.False(close.IsBuy);
            Assert.False(close.IsOpen);
            Assert.Equal(3520, close.Price);
            Assert.Equal(200, close.RealizedPL);

            var pos = order.PositionList.Single();
            Assert.Equal("rb2310", pos.Instrument);
            Assert.Equal(2, pos.BuyPos);
            Assert.Equal(2500, pos.Margin);
        }
    }
}
