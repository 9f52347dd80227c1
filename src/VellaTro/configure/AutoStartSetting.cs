/*
 * The auto-start schedule: daily time windows ("HH:mm" begin and end, the end may fall after
 * midnight) in which the guard launcher starts this program with its path and guard argument.
 * Kept in auto.json in the app folder. A program started that way closes itself when its window
 * ends (GetEndTime).
 */
using System;
using System.Collections.Generic;
using VellaTro.utility;
using zaldenex.core;

namespace VellaTro.configure
{
    public class AutoStartSetting
    {
        /// <summary>
        /// Loaded once on first use; with no file, enabled is false and segments is null.
        /// </summary>
        public static AutoStartSetting Current = Load();

        public bool enabled;
        public List<Segment> segments;

        public class Segment
        {
            public string begin;
            public string end;
            public string path;
            public string param;
        }

        static AutoStartSetting Load()
        {
            string txt = ConfigFile.ReadFileContent(ConfigFile.GetAutoStartConfigPath());
            if (string.IsNullOrEmpty(txt))
            {
                return new AutoStartSetting();
            }
            return JsonTools.JsonToObject<AutoStartSetting>(txt);
        }

        public void Save()
        {
            System.IO.File.WriteAllText(ConfigFile.GetAutoStartConfigPath(), JsonTools.Obj2Json(this, true));
        }

        /// <summary>
        /// The end of the window that holds now, or null when the schedule is off or now lies
        /// outside every window. For 20:45-03:45 at 23:00 this is 03:45 of the next day.
        /// </summary>
        public DateTime? GetEndTime(DateTime now)
        {
            if (!enabled || segments == null)
            {
                return null;
            }
            foreach (var seg in segments)
            {
                DateTime begin = now.Date + TimeSpan.Parse(seg.begin);
                DateTime end = now.Date + TimeSpan.Parse(seg.end);
                if (end <= begin)
                {
                    // After midnight the window began yesterday; before it, it ends tomorrow.
                    if (now < end) begin = begin.AddDays(-1);
                    else end = end.AddDays(1);
                }
                if (now >= begin && now < end)
                {
                    return end;
                }
            }
            return null;
        }
    }
}
