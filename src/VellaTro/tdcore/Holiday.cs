/*
 * Loads holiday dates from holiday.csv and answers trading-calendar questions: whether a day is a
 * rest day, which trading day a moment belongs to, and which trading day lies a given count
 * earlier. Dates are compared as yyyymmdd integers. Load should run before any query, otherwise
 * only weekends count as rest days. Any time at or after dayBeginHour counts toward the next
 * trading day.
 */
using VellaTro.utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using zaldenex.core;

namespace VellaTro.tdcore
{
    public class Holiday
    {
        /// <summary>
        /// Hour from which a moment belongs to the next trading day; it is read from resources,
        /// with 16 as the fallback.
        /// </summary>
        public static int dayBeginHour =  Helper.GetResource<int>("CHAT_SHOW_START_HOUR", 16);

        private List<int> m_holidayPool = new List<int>();

        /// <summary>
        /// Each non-empty line goes through DateTime.Parse, so an unparsable line throws and stops
        /// loading. Lines are kept in file order.
        /// </summary>
        public void Load()
        {
            using (StreamReader sr = new StreamReader(ConfigFile.GetCoreCfgFileDir() + "holiday.csv", Encoding.UTF8))
            {
                while (true)
                {
                    string line = sr.ReadLine();
                    if (line == null)
                    {
                        break;
                    }
                    if (line.Length > 0)
                    {
                        m_holidayPool.Add(GetDateValue(DateTime.Parse(line)));
                    }
                }
            }
        }

        /// <summary>
        /// Year*10000 + month*100 + day, so comparing the integers gives calendar order.
        /// </summary>
        private int GetDateValue(DateTime dt)
        {
            return dt.Year * 10000 + dt.Month * 100 + dt.Day;
        }

        public bool IsRestDay(DateTime dt)
        {

            if (dt.DayOfWeek == DayOfWeek.Sunday || dt.DayOfWeek == DayOfWeek.Saturday)
            {
                return true;
            }
            int dateValue = GetDateValue(dt);
            // The early false assumes the pool is in ascending order: once a holiday later than
            // the date appears, no later entry is checked.
            for (int i = 0; i < m_holidayPool.Count; i++)
            {
                int holidayVal = m_holidayPool.ElementAt(i);
                if (dateValue == holidayVal)
                {
                    return true;
                }
                if (dateValue < holidayVal)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// With the hour at 16 and no holidays, a Friday at 17:00 moves to Saturday, skips the
        /// weekend and yields Monday at midnight. A Friday at 10:00 stays Friday. A Saturday
        /// morning rolls forward to Monday. The result is always at midnight.
        /// </summary>
        public DateTime GetTradingDay(DateTime dt)
        {
            DateTime dt1 = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
            if (dt.Hour >= dayBeginHour)
            {
                do
                {
                    dt1 = dt1.AddDays(1);
                }
                while (this.IsRestDay(dt1));
                
                return dt1;
            }
            while(this.IsRestDay(dt1))
            {
                dt1 = dt1.AddDays(1);
            }
            return dt1;
        }

        public DateTime GetPrevTradingDay(DateTime d1)
        {
            DateTime dateTime = d1.AddDays(-1);
            while (IsRestDay(dateTime))
            {
                dateTime = dateTime.AddDays(-1);
            }
            return dateTime;
        }
        /// <summary>
        /// Steps back one trading day at a time, so with no holidays and days = 2 a Monday gives
        /// the previous Thursday. Zero or negative returns d1 unchanged, time of day included.
        /// </summary>
        public DateTime GetPrevTradingDay(DateTime d1, int days)
        {
            if (days <= 0)
            {
                return d1;
            }
            DateTime dateTime = d1;
            while (days > 0)
            {
                dateTime = GetPrevTradingDay(dateTime);
                days--;
            }
            return dateTime;
        }


        /// <summary>
        /// Measured from the current clock. With days = 0, dt must fall on the same trading day as
        /// now. Otherwise dt's trading day must be no earlier than the trading day lying `days`
        /// trading days before today's.
        /// </summary>
        public bool IsValidDate(DateTime dt, int days)
        {
            DateTime tradingDay = GetTradingDay(DateTime.Now);
            DateTime tradingDay2 = GetTradingDay(dt);
            if (days == 0)
            {
                return tradingDay == tradingDay2;
            }
            else
            {
                DateTime t = GetPrevTradingDay(tradingDay, days);
                return tradingDay2 >= t;
            }
        }
    }
}
