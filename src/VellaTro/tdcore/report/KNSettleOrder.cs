/*
 * Parses a second settlement text layout with its own header labels and tables, using the base's
 * LINE_FLAG, m_fieldsList and lists. Because the base constructor calls the virtual ParseOrder,
 * this override does all the parsing, together with this class's own ParseLine, m_readFieldType
 * and FieldType. Tables are read at fixed column positions in this order: positions, with buy and
 * sell rows merged per instrument, then trades, each stored in m_closeProfitMap under its trade
 * number, then closed-position rows, whose profit is added to the matching trade's RealizedPL.
 * Each table search begins where the previous scan stopped, so the tables must appear in that
 * order in the text.
 */
using System;
using System.Collections.Generic;

using VellaTro.utility;

namespace VellaTro.tdcore.report
{
	public class KNSettleOrder:CTPSettleOrder
	{
		/// <summary>
		/// A separate field from the base's private one; it starts at FIELD_DATE and advances
		/// across lines.
		/// </summary>
		private FieldType m_readFieldType;
		const string TradeFlagString = "成交明细  Transaction Record";
		const string PositionFlagString = "持仓汇总 Positions";
		const string CloseFlagString = "平仓明细 Position Closed";
		/// <summary>
		/// Twelve labels in this class's FieldType order, matched exactly, including the double
		/// space in the MTM label and the ASCII colon and trailing space in the last one.
		/// </summary>
		private string[] fieldName = {
			"日期：",
			"上次结算资金 Balance b/f：",
			"交割手续费 Delivery Fee：",
			"出入金 Deposit/Withdraw：",
			"期末结存 Balance c/f：",
			"平仓盈亏 Realized P/L：",
			"保证金占用 Margin Occupied：",
			"持仓盈亏  MTM P/L：",
			"可用资金 Fund Avail.：",
			"手续费 Commission：",
			"风险度 Risk Degree：",
			"权利金 Royalty: "};
		/// <summary>
		/// Maps a trade number to the same TradeRecord object that is added to TradeList, so profit
		/// added through the map shows in the list. Field initializers run before the base
		/// constructor, so the map exists when ParseOrder runs.
		/// </summary>
		private Dictionary<string, SettleOrder.TradeRecord> m_closeProfitMap = new Dictionary<string, TradeRecord>();

		/// <summary>
		/// The body is empty because all parsing happens inside base(s) through the overridden
		/// ParseOrder.
		/// </summary>
		public KNSettleOrder(string s):base(s)
		{
		}

		/// <summary>
		/// The header loop matches the base's but calls this class's ParseLine and stops at this
		/// class's FIELD_END.
		/// </summary>
		protected override void ParseOrder(string s)
		{
			int last = 0;
			int next = s.IndexOf(LINE_FLAG, last);
			int currentLine = 0;
			while (next > last) {
				currentLine++;
				string line = s.Substring(last, (next - last));
				ParseLine(line, currentLine);
				last = next + 2;
				next = s.IndexOf(LINE_FLAG, last);
				while (next == last) {
					last = next + 2;
					next = s.IndexOf(LINE_FLAG, last);
				}
				if (m_readFieldType == FieldType.FIELD_END) {
					next = last;
					break;
				}
			}

			// m_fieldsList has the base's 23 slots; only the first 12 are filled here.
			this.Date = Int32.Parse(m_fieldsList[(int)FieldType.FIELD_DATE]);
			this.DepositWithdrawal = Double.Parse(m_fieldsList[(int)FieldType.FIELD_DEPOSIT_WITHDRAWAL]);
			this.BalanceBF = Double.Parse(m_fieldsList[(int)FieldType.FIELD_BALANCE_BF]);
			this.BalanceCF = Double.Parse(m_fieldsList[(int)FieldType.FIELD_BALANCE_CF]);
			this.ClosePL = Double.Parse(m_fieldsList[(int)FieldType.FIELD_REALIZED_PL]);
			this.OpenPL = Double.Parse(m_fieldsList[(int)FieldType.FIELD_MTM_PL]);
			this.Commission = Double.Parse(m_fieldsList[(int)FieldType.FIELD_COMMISSION]);
			this.Margin = Double.Parse(m_fieldsList[(int)FieldType.FIELD_MARGIN_OCCUPIED]);
			this.Avail = Double.Parse(m_fieldsList[(int)FieldType.FIELD_FUND_AVAIL]);

			// This overload skips the heading line without mapping it, because the columns below
			// are read at fixed positions.
			int currentIndex = SkipTableHead(s, PositionFlagString, next);
			if (currentIndex != -1) {
				next = currentIndex + 1;
				while (true) {
					next = s.IndexOf(LINE_FLAG, currentIndex);
					if (next == -1)
						break;
					string ss = s.Substring(currentIndex, (next - currentIndex));
					var fieldList = ss.Trim().Split(new char[] { '|' });
					if (fieldList.Length < 10)
						break;
					// Buy and sell sides of the same instrument arrive as separate rows and are
					// merged into one record; MTM P/L and Margin are both summed over
					// the rows.
					PositionRecord posRecord = null;
					// Column 0 is the empty text before the leading '|'. The instrument is in
					// column 1 and the side in column 2, followed by lots, average price, one
					// skipped column, MTM P/L and margin.
					int fieldListIndex = 1;
					string instrID = fieldList[fieldListIndex++].Trim();
					string posStr = fieldList[fieldListIndex++].Trim();
					for (int i = 0; i < PositionList.Count; i++) {
						if (PositionList[i].Instrument.Equals(instrID)) {
							posRecord = PositionList[i];
							break;
						}
					}
					if (posRecord == null) {
						posRecord = new PositionRecord();
						posRecord.Instrument = instrID;
						PositionList.Add(posRecord);
					}

					// For example, a buy row with MTM 150 and margin 8000 and a sell row with MTM
					// -40 and margin 6000 give MTMPL 110 and Margin 14000. Any side other than 卖
					// fills the buy fields.
					if (posStr.Equals("卖")) {
						posRecord.SellPos = Int32.Parse(fieldList[fieldListIndex++].Trim());
						posRecord.SellPrice = Double.Parse(fieldList[fieldListIndex++].Trim());
						fieldListIndex++;
						posRecord.MTMPL += Double.Parse(fieldList[fieldListIndex++].Trim());
						posRecord.Margin += Double.Parse(fieldList[fieldListIndex++].Trim());
					} else {
						posRecord.BuyPos = Int32.Parse(fieldList[fieldListIndex++].Trim());
						posRecord.BuyPrice = Double.Parse(fieldList[fieldListIndex++].Trim());
						fieldListIndex++;
						posRecord.MTMPL += Double.Parse(fieldList[fieldListIndex++].Trim());
						posRecord.Margin += Double.Parse(fieldList[fieldListIndex++].Trim());
					}

					currentIndex = next + 2;
				}
			}

			// The trade search starts where the position scan stopped.
			currentIndex = SkipTableHead(s, TradeFlagString, next);
			if (currentIndex != -1) {
				next = currentIndex + 1;
				while (true) {
					next = s.IndexOf(LINE_FLAG, currentIndex);
					if (next == -1)
						break;
					string ss = s.Substring(currentIndex, (next - currentIndex));
					var fieldList = ss.Trim().Split(new char[] { '|' });
					if (fieldList.Length < 10)
						break;
					var tradeRecord = new TradeRecord();
					// Columns: day at 1, instrument at 3, side at 4, price at 6, lots at 7,
					// open/close at 8, fee at 9 and trade number at 10; columns 2 and 5 are
					// skipped. RealizedPL stays 0 until the closed-position table adds to it.
					int fieldIndex = 1;
					tradeRecord.TradeDay = fieldList[fieldIndex++].Trim();
					fieldIndex++;
					tradeRecord.Instrument = fieldList[fieldIndex++].Trim();
					tradeRecord.IsBuy = "买".Equals(fieldList[fieldIndex++].Trim());
					fieldIndex++;
					tradeRecord.Price = Double.Parse(fieldList[fieldIndex++].Trim());
					tradeRecord.Lots = Int32.Parse(fieldList[fieldIndex++].Trim());
					tradeRecord.IsOpen = "开".Equals(fieldList[fieldIndex++].Trim());
					tradeRecord.Fee = Double.Parse(fieldList[fieldIndex++].Trim());
					string tradeNo = fieldList[fieldIndex++].Trim();
					// Dictionary.Add throws ArgumentException for a trade number already present,
					// and that exception leaves the constructor.
					m_closeProfitMap.Add(tradeNo, tradeRecord);
					TradeList.Add(tradeRecord);
					currentIndex = next + 2;
				}
			}

			currentIndex = SkipTableHead(s, CloseFlagString, next);
			if (currentIndex != -1) {
				next = currentIndex + 1;
				while (true) {
					next = s.IndexOf(LINE_FLAG, currentIndex);
					if (next == -1)
						break;
					string ss = s.Substring(currentIndex, (next - currentIndex));
					var fieldList = ss.Trim().Split(new char[] { '|' });
					// Closed rows need 11 parts, with the profit in column 9 and the trade number
					// in column 10.
					if (fieldList.Length < 11)
						break;

					double closeProfit = Double.Parse(fieldList[9].Trim());
					string tradeNo = fieldList[10].Trim();
					TradeRecord valueRef;
					// A closed row whose trade number has no matching trade is ignored; a later
					// row with the same number adds to the earlier one.
					if (m_closeProfitMap.TryGetValue(tradeNo, out valueRef))
						valueRef.RealizedPL += closeProfit;
					currentIndex = next + 2;
				}
			}
		}

		/// <summary>
		/// Returns the position just past the second dashed line after the title, or -1 when the
		/// start position is -1 or any of these is missing.
		/// </summary>
		int SkipTableHead(string s, string tableName, int beginPos)
		{
			if (beginPos == -1)
				return -1;
			int currentIndex = s.IndexOf(tableName, beginPos);
			if (currentIndex == -1)
				return -1;
			beginPos = currentIndex + tableName.Length;
			currentIndex = s.IndexOf("--------------------\r\n", beginPos);
			if (currentIndex == -1)
				return -1;
			beginPos = currentIndex + "--------------------\r\n".Length;
			currentIndex = s.IndexOf("--------------------\r\n", beginPos);
			if (currentIndex == -1)
				return -1;
			return currentIndex + "--------------------\r\n".Length;
		}

		/// <summary>
		/// Works like the base's ParseLine but reads this class's labels into this class's
		/// FieldType slots.
		/// </summary>
		private void ParseLine(string s, int lineNo)
		{
			int currentIndex = 0;
			int blankIndex = 0;
			while (blankIndex >= 0 && m_readFieldType != FieldType.FIELD_END) {
				currentIndex = s.IndexOf(fieldName[(int)m_readFieldType], currentIndex);
				if (currentIndex < 0)
					break;
				currentIndex += fieldName[(int)m_readFieldType].Length;
				while (s[currentIndex] == ' ') {
					currentIndex++;
				}
				blankIndex = s.IndexOf(" ", currentIndex);
				string fieldStr;
				if (blankIndex == -1)
					fieldStr = s.Substring(currentIndex).Trim();
				else
					fieldStr = s.Substring(currentIndex, (blankIndex - currentIndex)).Trim();
				if (blankIndex != -1)
					currentIndex = blankIndex + 1;
				m_fieldsList[(int)m_readFieldType] = fieldStr;

				m_readFieldType = (FieldType)((int)m_readFieldType + 1);
			}
		}

		private enum FieldType
		{
			FIELD_DATE = 0,
			FIELD_BALANCE_BF,
			FIELD_DELIVERY_FEE,
			FIELD_DEPOSIT_WITHDRAWAL,
			FIELD_BALANCE_CF,
			FIELD_REALIZED_PL,
			FIELD_MARGIN_OCCUPIED,
			FIELD_MTM_PL,
			FIELD_FUND_AVAIL,
			FIELD_COMMISSION,
			FIELD_RISK_DEGREE,
			FIELD_ROYALTY,
			FIELD_END,
		}
	}
}
