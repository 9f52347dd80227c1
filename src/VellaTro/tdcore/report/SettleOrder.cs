/*
 * Holds one day's parsed settlement: header amounts as public fields, trade and position rows in
 * lists, and ratios derived from them. The parsers assign the fields and add rows to TradeList and
 * PositionList, whose getters return the live lists.
 */
using System.Collections.Generic;

namespace VellaTro.tdcore.report
{
	public class SettleOrder
	{
		/// <summary>
		/// One row of the trade table; the parsers leave any field missing from their layout at its
		/// default.
		/// </summary>
		public class TradeRecord
		{
			public string TradeDay { get; set; }

			public string Instrument { get; set; }

			public bool IsBuy { get; set; }

			public string OrderType { get; set; }

			public double Price { get; set; }

			public int Lots { get; set; }

			public double Turnover { get; set; }

			public bool IsOpen { get; set; }

			public double Fee { get; set; }

			public double RealizedPL { get; set; }

			public double OptPremium { get; set; }
		}

		/// <summary>
		/// One instrument's holding, with buy and sell sides in the same record.
		/// </summary>
		public class PositionRecord
		{
			public string Instrument { get; set; }

			public int BuyPos { get; set; }

			public double BuyPrice { get; set; }

			public int SellPos { get; set; }

			public double SellPrice { get; set; }

			public double MTMPL { get; set; }

			public double Margin { get; set; }

			public double OptMarketLong { get; set; }

			public double OptMarketShort { get; set; }

			public string PosType { get; set; }
		}

		public int Date;//业务日期
		public double DepositWithdrawal;//出入金
		public double BalanceBF;//期初结存
		public double BalanceCF;//期末结存
		public double ClosePL;//平仓盈亏
		public double OpenPL;//持仓盯市盈亏
		public double Commission;//手续费
		public double Margin;//保证金占用
		public double Avail;//可用资金
		public double OptionRight;//权利金总和（权利金支出+权利金收入）

		/// <summary>
		/// Both lists are created with the object, so they stay empty when the text has no matching
		/// table.
		/// </summary>
		private List<TradeRecord> m_tradeList = new List<TradeRecord>();
		private List<PositionRecord> m_positionList = new List<PositionRecord>();

		public List<TradeRecord> TradeList
		{
			get { return m_tradeList; }
		}

		public List<PositionRecord> PositionList
		{
			get { return m_positionList; }
		}

		/// <summary>
		/// 收益率
		/// </summary>
		public double SYL
		{
			get
			{
				// For example, BalanceBF 100000 and DepositWithdrawal 20000 give BJ 120000;
				// ClosePL 3000 and OpenPL -600 then give (3000 - 600) / 120000 = 0.02. A BJ of 0
				// returns 0 instead of dividing.
				if (BJ == 0)
					return 0;
				else
					return (ClosePL + OpenPL) / BJ;
			}
		}

		/// <summary>
		/// 本金
		/// </summary>
		public double BJ
		{
			// The starting balance plus the day's net deposit or withdrawal, used as the
			// denominator of SYL.
			get { return this.BalanceBF + this.DepositWithdrawal; }
		}

		/// <summary>
		/// 资金占用比例
		/// </summary>
		public double UsedRatio
		{
			get
			{
				// For example, Margin 30000 over BalanceCF 120000 gives 0.25; a closing balance of
				// 0 returns 0.
				if (BalanceCF == 0)
					return 0;
				return Margin / BalanceCF;
			}
		}

		/// <summary>
		/// 盈亏
		/// </summary>
		public double Profit
		{
			// The same sum that SYL divides by BJ.
			get { return ClosePL + OpenPL; }
		}
	}
}
