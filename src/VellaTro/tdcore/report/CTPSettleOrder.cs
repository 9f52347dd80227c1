/*
 * Parses a settlement statement text into the SettleOrder fields and lists. The constructor runs
 * ParseOrder, which passes CRLF-separated lines to ParseLine until every label in fieldName has
 * yielded its value into m_fieldsList, in FieldType order. The numeric header values are then
 * parsed, and the rest of the text is scanned for the trade table and then the position table.
 * SkipTableHead finds each table, maps its column headings to positions through ParseColHeader,
 * and returns the start of the first data row. Rows are split on '|' and read at the mapped
 * positions into TradeList and PositionList.
 */
using System;
using System.Collections.Generic;

namespace VellaTro.tdcore.report
{
	public class CTPSettleOrder:SettleOrder
	{
		/// <summary>
		/// Index of the next header field to look for. It starts at FIELD_DATE (0) and keeps its
		/// value across ParseLine calls, so a field not found on one line is sought on the
		/// following lines.
		/// </summary>
		private FieldType m_readFieldType;
		/// <summary>
		/// Every line ends in CRLF, which is why the scans step two characters past each match.
		/// </summary>
		protected const string LINE_FLAG = "\r\n";
		const string TradeFlagString = "成交记录 Transaction Record";
		const string PositionFlagString = "持仓汇总 Positions";
		/// <summary>
		/// Labels in the same order as FieldType, so entry k is the label that precedes field k's
		/// value. Each must match the text exactly, including its inner spaces and full-width
		/// colon. The labels must appear in this order, because an absent label stops every later
		/// field from being read.
		/// </summary>
		private string[] fieldName = {
			"日期 Date：",
			"期初结存 Balance b/f：",
			"基础保证金 Initial Margin：",
			"出 入 金 Deposit/Withdrawal：",
			"期末结存 Balance c/f：",
			"平仓盈亏 Realized P/L：",
			"质 押 金 Pledge Amount：",
			"持仓盯市盈亏 MTM P/L：",
			"客户权益 Client Equity：",
			"期权执行盈亏 Exercise P/L：",
			"货币质押保证金占用 FX Pledge Occ.：",
			"手 续 费 Commission：",
			"保证金占用 Margin Occupied：",
			"行权手续费 Exercise Fee：",
			"多头期权市值 Market value(long)：",
			"货币质入 New FX Pledge：",
			"空头期权市值 Market value(short)：",
			"货币质出 FX Redemption：",
			"市值权益 Market value(equity)：",
			"可用资金 Fund Avail.：",
			"权利金收入 Premium received：",
			"风 险 度 Risk Degree：",
			"权利金支出 Premium paid："};
		/// <summary>
		/// Raw value strings, indexed by this class's FieldType and filled by ParseLine;
		/// KNSettleOrder uses the same array with its own, smaller set of indices.
		/// </summary>
		protected string[] m_fieldsList = new string[(int)FieldType.FIELD_END];
		/// <summary>
		/// ParseOrder is virtual, so a derived override runs here, before the derived constructor
		/// body.
		/// </summary>
		public CTPSettleOrder(string s)
		{
			ParseOrder(s);
		}

		/// <summary>
		/// Each value starts at 0 and is replaced by ParseColHeader with the heading's column
		/// position. A heading missing from the text leaves 0, so that field is read from column 0.
		/// These are instance fields, so every order maps its own headings.
		/// </summary>
		Dictionary<string, int> TradeColumnHeads = new Dictionary<string, int>
		{
			{ "成交日期", 0 },
			{ "合约", 0 },
			{ "买/卖", 0 },
			{ "投/保", 0 },
			{ "成交价", 0 },
			{ "手数", 0 },
			{ "成交额", 0 },
			{ "开平", 0 },
			{ "手续费", 0 },
			{ "平仓盈亏", 0 },
			{ "权利金收支", 0 }
		};

		Dictionary<string, int> PositionColumnHeads = new Dictionary<string, int>
		{
			{ "合约", 0 },
			{ "买持", 0 },
			{ "买均价", 0 },
			{ "卖持", 0 },
			{ "卖均价", 0 },
			{ "持仓盯市盈亏", 0 },
			{ "保证金占用", 0 },
			{ "多头期权市值", 0},
			{ "空头期权市值", 0 },
			{ "投/保", 0 }
		};

		/// <summary>
		/// The header lines are read first; the tables are then searched from the position where
		/// the header ended.
		/// </summary>
		protected virtual void ParseOrder(string s)
		{
			int last = 0;
			int next = s.IndexOf(LINE_FLAG, last);
			int currentLine = 0;
			// Stops at the end of text, since next must lie past last; blank lines are stepped
			// over, so last always starts a line with content.
			while (next > last) {
				currentLine++;
				string line = s.Substring(last, (next - last));
				ParseLine(line, currentLine);
				// Steps over the CRLF to the start of the next line.
				last = next + 2;
				next = s.IndexOf(LINE_FLAG, last);
				while (next == last) {
					last = next + 2;
					next = s.IndexOf(LINE_FLAG, last);
				}
				// Once every header field has been read the rest of the text is left to the table
				// scans, which begin from next, set to the start of the line after the header.
				if (m_readFieldType == FieldType.FIELD_END) {
					next = last;
					break;
				}
			}

			// Only these nine of the header fields are converted; the other strings stay in
			// m_fieldsList.
			this.Date = Int32.Parse(m_fieldsList[(int)FieldType.FIELD_DATE]);
			this.DepositWithdrawal = Double.Parse(m_fieldsList[(int)FieldType.FIELD_DEPOSIT_WITHDRAWAL]);
			this.BalanceBF = Double.Parse(m_fieldsList[(int)FieldType.FIELD_BALANCE_BF]);
			this.BalanceCF = Double.Parse(m_fieldsList[(int)FieldType.FIELD_BALANCE_CF]);
			this.ClosePL = Double.Parse(m_fieldsList[(int)FieldType.FIELD_REALIZED_PL]);;
			this.OpenPL = Double.Parse(m_fieldsList[(int)FieldType.FIELD_MTM_PL]);;
			this.Commission = Double.Parse(m_fieldsList[(int)FieldType.FIELD_COMMISSION]);;
			this.Margin = Double.Parse(m_fieldsList[(int)FieldType.FIELD_MARGIN_OCCUPIED]);;
			this.Avail = Double.Parse(m_fieldsList[(int)FieldType.FIELD_FUND_AVAIL]);;

			// Returns the start of the first trade row, or -1 when the title, a dashed line or the
			// heading line is missing.
			int currentIndex = SkipTableHead(s, TradeFlagString, next, TradeColumnHeads);
			if (currentIndex != -1) {
				next = currentIndex + 1;
				while (true) {
					next = s.IndexOf(LINE_FLAG, currentIndex);
					if (next == -1)
						break;
					string ss = s.Substring(currentIndex, (next - currentIndex));
					// For example, "|X|Y|" splits into "", "X", "Y" and "", the same way
					// ParseColHeader splits the heading line, so the mapped positions line up. A
					// dashed or short closing line gives fewer than 10 parts and ends the table.
					var fieldList = ss.Trim().Split(new char[] { '|' });
					if (fieldList.Length < 10)
						break;
					var tradeRecord = new TradeRecord();
                    tradeRecord.TradeDay = fieldList[TradeColumnHeads["成交日期"]].Trim();
                    tradeRecord.Instrument = fieldList[TradeColumnHeads["合约"]].Trim();
                    // IsBuy is true only when the cell is exactly 买; any other text counts as a
                    // sell. IsOpen below follows the same rule with 开.
                    tradeRecord.IsBuy = "买".Equals(fieldList[TradeColumnHeads["买/卖"]].Trim());
                    tradeRecord.OrderType = fieldList[TradeColumnHeads["投/保"]].Trim();
                    tradeRecord.Price = Double.Parse(fieldList[TradeColumnHeads["成交价"]].Trim());
                    tradeRecord.Lots = Int32.Parse(fieldList[TradeColumnHeads["手数"]].Trim());
                    tradeRecord.Turnover = Double.Parse(fieldList[TradeColumnHeads["成交额"]].Trim());
                    tradeRecord.IsOpen = "开".Equals(fieldList[TradeColumnHeads["开平"]].Trim());
                    tradeRecord.Fee = Double.Parse(fieldList[TradeColumnHeads["手续费"]].Trim());
                    tradeRecord.RealizedPL = Double.Parse(fieldList[TradeColumnHeads["平仓盈亏"]].Trim());
                    tradeRecord.OptPremium = Double.Parse(fieldList[TradeColumnHeads["权利金收支"]].Trim());
					TradeList.Add(tradeRecord);
					currentIndex = next + 2;
				}
            }

            // The position search starts where the trade scan stopped. When that scan reached the
            // end of the text, next is -1 and SkipTableHead returns -1 at once.
            currentIndex = SkipTableHead(s, PositionFlagString, next, PositionColumnHeads);
            if (currentIndex != -1)
            {
                next = currentIndex + 1;
                while ((next = s.IndexOf(LINE_FLAG, currentIndex)) != -1)
                {
			        string ss = s.Substring(currentIndex, (next - currentIndex));
			        var fieldList = ss.Trim().Split(new char[] { '|' });
			        if (fieldList.Length < 10)
			            break;
			        var posRecord = new PositionRecord();
                    posRecord.Instrument = fieldList[PositionColumnHeads["合约"]].Trim();
                    posRecord.BuyPos = Int32.Parse(fieldList[PositionColumnHeads["买持"]].Trim());
                    posRecord.BuyPrice = Double.Parse(fieldList[PositionColumnHeads["买均价"]].Trim());
                    posRecord.SellPos = Int32.Parse(fieldList[PositionColumnHeads["卖持"]].Trim());
                    posRecord.SellPrice = Double.Parse(fieldList[PositionColumnHeads["卖均价"]].Trim());
                    posRecord.MTMPL = Double.Parse(fieldList[PositionColumnHeads["持仓盯市盈亏"]].Trim());
                    posRecord.Margin = Double.Parse(fieldList[PositionColumnHeads["保证金占用"]].Trim());
                    posRecord.PosType = fieldList[PositionColumnHeads["投/保"]].Trim();
                    posRecord.OptMarketLong = Double.Parse(fieldList[PositionColumnHeads["多头期权市值"]].Trim());
                    posRecord.OptMarketShort = Double.Parse(fieldList[PositionColumnHeads["空头期权市值"]].Trim());
			        PositionList.Add(posRecord);
			        currentIndex = next + 2;
		        }
	        }
        }

		/// <summary>
		/// Finds the table title, then the dashed line below it, then reads the heading line that
		/// follows and maps its columns. It then returns the position just past the next dashed
		/// line, which is the first data row.
		/// </summary>
		int SkipTableHead(string s, string tableName, int beginPos, Dictionary<string, int> columnHeadDict)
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

            currentIndex = s.IndexOf(LINE_FLAG, beginPos);
            string tableColHead = s.Substring(beginPos, currentIndex - beginPos);
            ParseColHeader(tableColHead, columnHeadDict);

            // This search starts after the first dashed line, so it finds the dashed line below
            // the headings.
            currentIndex = s.IndexOf("--------------------\r\n", beginPos);
			if (currentIndex == -1)
				return -1;
			return currentIndex + "--------------------\r\n".Length;
		}

        /// <summary>
        /// The position of each piece after splitting is the column position. Headings not in the
        /// dictionary are ignored, and for a repeated heading the last position wins.
        /// </summary>
        void ParseColHeader(string line, Dictionary<string, int> columnHeadDict)
        {
            var ss = line.Split(new char[] { '|' });
            for (int i = 0; i < ss.Length; ++i)
            {
                var colName = ss[i].Trim();
                if (columnHeadDict.ContainsKey(colName))
                    columnHeadDict[colName] = i;
            }
        }
		/// <summary>
		/// For example, on the line "日期 Date：X   期初结存 Balance b/f：Y", the date label is found, the
		/// spaces after it are skipped, and X is taken up to the next blank. The search then
		/// continues after that blank and finds Y, which runs to the end of the line. blankIndex is
		/// then -1, so the next field is sought on the next line.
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
				// Skips the spaces between a label and its value; a value therefore cannot contain
				// a space.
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

				// Advances to the next label in order, and reaches FIELD_END after the last one.
				m_readFieldType = (FieldType)((int)m_readFieldType + 1);
			}
		}

		/// <summary>
		/// Orders the header fields as they appear in the text; FIELD_END gives the array size and
		/// marks completion.
		/// </summary>
		private enum FieldType
		{
			FIELD_DATE = 0,
			FIELD_BALANCE_BF = 1,
			FIELD_INITIAL_MARGIN = 2,
			FIELD_DEPOSIT_WITHDRAWAL = 3,
			FIELD_BALANCE_CF = 4,
			FIELD_REALIZED_PL = 5,
			FIELD_PLEDGE_AMOUNT = 6,
			FIELD_MTM_PL = 7,
			FIELD_CLIENT_EQUITY = 8,
			FIELD_EXERCISE_PL = 9,
			FIELD_FX_PLEDGE_OCC = 10,
			FIELD_COMMISSION = 11,
			FIELD_MARGIN_OCCUPIED = 12,
			FIELD_EXERCISE_FEE = 13,
			FIELD_MARKET_VALUE_LONG = 14,
			FIELD_NEW_FX_PLEDGE = 15,
			FIELD_MARKET_VALUE_SHORT = 16,
			FIELD_FX_REDEMPTION = 17,
			FIELD_MARKET_VALUE_EQUITY = 18,
			FIELD_FUND_AVAIL = 19,
			FIELD_PREMIUM_RECEIVED = 20,
			FIELD_RISK_DEGREE = 21,
			FIELD_PREMIUM_PAID = 22,
			FIELD_END = 23,
		}
	}
}
