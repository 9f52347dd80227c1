/*
 * Converts between local DateTime values, date strings, Unix second counts and packed yyyymmdd
 * integers.
 */
using System;

namespace VellaTro.utility {
    public class TimeTools {
        /// <summary>
        /// 时间字符串转换为Unix时间戳
        /// </summary>
        /// <param name="timeStr">时间</param>
        /// <returns>Unix时间戳格式</returns>
        public static long String2Timestamp(string timeStr) {
            DateTime convertTime = System.Convert.ToDateTime(timeStr);
            // The epoch is shifted to local time so local values can be subtracted directly. In
            // UTC+8 it becomes 08:00, so local 08:00:10 that day gives 10.
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            // The cast truncates fractional seconds.
            return (long)(convertTime - startTime).TotalSeconds;
        }

        public static long DateTime2Timestamp(System.DateTime dateTime) {
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            return (long)(dateTime - startTime).TotalSeconds;
        }

        public static System.DateTime Timestamp2DateTime(long timestamp) {
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            return startTime.AddSeconds(timestamp);
        }


        public static long GetCurrentTimestamp() {
            return DateTime2Timestamp(System.DateTime.Now);
        }

        public static long GetDayBeginTimestamp() {
            DateTime today = System.DateTime.Now;
            // Builds today's local midnight as text, which String2Timestamp parses back into
            // seconds.
            string todayStr = $"{today.Year}-{today.Month}-{today.Day} 00:00:00";
            return String2Timestamp(todayStr);
        }

        public static int GetToday() {
            DateTime today = System.DateTime.Now;
            // Packs the date as year*10000+month*100+day, so month 3 and day 7 add 307.
            return today.Year * 10000 + today.Month * 100 + today.Day;
        }

        public static int GetDay(DateTime startTime) {
            return startTime.Year * 10000 + startTime.Month * 100 + startTime.Day;
        }
    }
}
