/*
 * Builds an AccountReportData for one account over a date range from per-day settlement files,
 * fetching a missing day through the native qrySettlementInfo call. Create starts at beginDate and
 * then skips Saturdays and Sundays. For a day with no file, QrySettleOrder sends the query and
 * blocks on m_event until the static OnQueryCompleted writes the file and sets the event, or until
 * 30 seconds pass. Files are parsed as KNSettleOrder or CTPSettleOrder by counter type. Release
 * ends the loop, wakes a waiting query and frees the builder's handle.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

using VellaTro.dll;
using VellaTro.utility;
using zaldenex.core;

namespace VellaTro.tdcore.report
{
	public class ReportBuilder
	{
		public ReportBuilder()
		{
			// Each query passes its own handle as the native user parameter, which the static
			// callback frees; Release must free this one.
			m_gch = GCHandle.Alloc(this);
		}

		public void Release()
		{
			m_isEnd = true;
			m_event.Set();
			if (m_gch.IsAllocated)
				m_gch.Free();
		}

		public bool IsExit
		{
			get { return m_isEnd; }
		}

		/// <summary>
		/// The account and current date are kept in fields because QrySettleOrder reads them.
		/// </summary>
		public AccountReportData Create(string accId, int counterType, DateTime beginDate, DateTime endDate)
		{
			m_accId = accId;
			m_endDate = endDate;
			m_currentDate = beginDate;
			AccountReportData reportData = new AccountReportData();
			string dir = ConfigFile.GetAccountSettleDir(m_accId);
			m_isEnd = false;
			while (m_currentDate <= m_endDate) {
				string file = dir + m_currentDate.ToString("yyyyMMdd");
				// This reads as (!exists && !QrySettleOrder()) || m_isEnd, so a query is sent only
				// when the file is missing. A failed query or a Release call stops the whole
				// range, and the days already read are kept.
				if (!System.IO.File.Exists(file) && !QrySettleOrder() || m_isEnd)
					break;
				string fileContent = ConfigFile.ReadFileContentByBin(file);
				// Files of 100 characters or fewer are skipped, and the loop moves on to the next
				// day.
				if (fileContent.Length > 100) {
					if (counterType == (int)CounterType.COUNTER_KN) {
						reportData.AddSettleOrder(new KNSettleOrder(fileContent));
					} else {
						reportData.AddSettleOrder(new CTPSettleOrder(fileContent));
					}
				}
				m_currentDate = m_currentDate.AddDays(1);
				// For example, from a Friday, AddDays gives Saturday, which is skipped, then
				// Sunday (DayOfWeek 0), which is skipped, and the loop stops at Monday.
				while (m_currentDate <= m_endDate) {
					if((int)m_currentDate.DayOfWeek > 0 && m_currentDate.DayOfWeek != DayOfWeek.Saturday)
						break;
					m_currentDate = m_currentDate.AddDays(1);
				}
			}
			return reportData;
		}

		private bool QrySettleOrder()
		{
			try {
				// Clears any earlier Set so that it cannot end this wait early.
				m_event.Reset();
				string date = m_currentDate.ToString("yyyyMMdd");
				// The account and date travel with the query, so the callback writes the file for
				// the day that was asked for.
				GCHandle qryGch = GCHandle.Alloc(new object[] { this, m_accId, date });
				var ret = Helper.ConvertError(AlvofenDll.qrySettlementInfo(m_accId, date,
																		   m_cb, (IntPtr)qryGch));
				if (ret.errId != 0) {
					// On this path the handle is freed here; on success the callback frees it.
					qryGch.Free();
					Helper.showErrorMsg(ret.errMsg, null);
					return false;
				}
				m_event.WaitOne(30000);
				return true;
			} catch (Exception e) {
				Helper.showErrorMsg(e.Message, null);
			}
			return false;
		}

		private void OnQryCompleted()
		{
		}

		/// <summary>
		/// Static so that m_cb can be a static delegate kept alive for as long as native code may
		/// call it; it writes to the account and date passed with the query.
		/// </summary>
		static void OnQueryCompleted(string content, IntPtr param)
		{
			GCHandle gch = (GCHandle)param;
			object[] state = gch.Target as object[];
			// The target has already been read, so freeing the handle here does not affect the
			// state array.
			gch.Free();
			if (state == null)
				return;
			ReportBuilder reportBuilder = (ReportBuilder)state[0];
			if (reportBuilder == null)
				return;

			ConfigFile.WriteFileByBin(
				ConfigFile.GetAccountSettleDir((string)state[1]) + (string)state[2],
				content);
			// Wakes QrySettleOrder, which then returns and lets Create read the new file.
			reportBuilder.m_event.Set();
		}

		private GCHandle m_gch;

		private static AlvofenDll.SettlementInfoCallBack m_cb = OnQueryCompleted;

		private string m_accId;
		private DateTime m_endDate;
		private DateTime m_currentDate;
		private bool m_isEnd;

		/// <summary>
		/// A manual-reset event stays set until QrySettleOrder calls Reset for the next query.
		/// </summary>
		private ManualResetEvent m_event = new ManualResetEvent(false);
	}
}
