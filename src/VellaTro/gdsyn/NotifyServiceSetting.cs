/*
 * Holds five on/off switches for notification categories in one shared instance that is loaded
 * from a JSON config file when the class is first used and written back by Save. Load falls back
 * to a new instance with every switch on when the file is absent. Save replaces the whole file
 * with the current values.
 */
using VellaTro.utility;
using System.IO;
using zaldenex.core;

namespace VellaTro.gdsyn
{
    public class NotifyServiceSetting
    {
        public bool AppStatusNotify { get; set; }
        public bool AccountStatusNotify { get; set; }
        public bool SignalStatusNotify { get; set; }
        public bool OrderStatusNotify { get; set; }
        public bool TradeStatusNotify { get; set; }
        /// <summary>
        /// Filled through Load during static initialization, so a missing file gives the all-true
        /// defaults; changes made to it are kept only after Save.
        /// </summary>
        public static NotifyServiceSetting Current = Load();

        public NotifyServiceSetting()
        {
            AppStatusNotify = true;
            AccountStatusNotify = true;
            SignalStatusNotify = true;
            OrderStatusNotify = true;
            TradeStatusNotify = true;
        }

        public static NotifyServiceSetting Load()
        {
            NotifyServiceSetting filter;
            if (File.Exists(ConfigFile.GetNotifyServiceConfigPath()))
            {
                using (StreamReader sr = new StreamReader(ConfigFile.GetNotifyServiceConfigPath()))
                {
                    filter = JsonTools.JsonDeserialize<NotifyServiceSetting>(sr.ReadToEnd());
                }
            }
            else
            {
                filter = new NotifyServiceSetting();
            }
            return filter;
        }

        public void Save()
        {
            // File.CreateText creates or truncates the file, so the JSON written here fully
            // replaces any earlier content.
            using (StreamWriter sw = File.CreateText(ConfigFile.GetNotifyServiceConfigPath()))
            {
                sw.Write(JsonTools.JsonSerializer(this));
                sw.Flush();
                sw.Close();
            }
        }
    }
}
