/*
 * Writes timestamped lines to the program's daily log file, <app folder>log/yyyyMMdd.log. Any
 * thread may call it; the writes are serialised by one lock, and a failing write is dropped.
 */
using System;
using System.IO;

namespace VellaTro.utility
{
    public static class Logger
    {
        private static readonly object s_lock = new object();

        /// <summary>
        /// format is used as a string.Format pattern only when args are given, so a plain message
        /// may contain braces.
        /// </summary>
        public static void WriteLog(string format, params object[] args)
        {
            try
            {
                string text = (args == null || args.Length == 0) ? format : string.Format(format, args);
                DateTime now = DateTime.Now;
                string line = now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text + Environment.NewLine;
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log");
                lock (s_lock)
                {
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, now.ToString("yyyyMMdd") + ".log"), line);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
