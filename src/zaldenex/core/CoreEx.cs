/*
 * Holds the client's file and settings plumbing: a WPF buy/sell text converter, forgiving
 * string-to-number helpers, and ConfigFile, which builds paths under the application base
 * directory and reads and writes the JSON settings files. Most path getters create their directory
 * as they go, so callers can write straight to the returned path. The broker list joins a plain
 * custom JSON file and a Base64-encoded file, custom entries first. The app settings live in the
 * static AppCfg, filled by LoadAppConfig and written back by SaveAppConfig, while MDSConfig edits
 * the first broker in mds.json.
 */
using VellaTro.configure;
using VellaTro.dll;
using VellaTro.gateway;
using VellaTro.tdcore;
using VellaTro.utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Data;

namespace zaldenex.core
{
    /// <summary>
    /// One-way WPF converter that turns a direction flag into Chinese buy or sell text.
    /// </summary>
    public class BuySellTextConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed bool: null or any other type makes the cast throw. False
            // gives 卖 (sell), true gives 买 (buy).
            if ((bool)o == false)
            {
                return "卖";
            }
            else
            {
                return "买";
            }
        }

        public object ConvertBack(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            // Turning the text back into a flag is not supported, so bindings that use this
            // converter must be one-way.
            throw new NotSupportedException();
        }
    }


    /// <summary>
    /// Turns raw text fields into numbers; a null, empty or single NUL-character string counts as
    /// zero instead of failing.
    /// </summary>
    static class VarConvert
    {
        public static byte ToByte(string value)
        {
            return (string.IsNullOrEmpty(value) || value == "\0") ? (byte)0 : Convert.ToByte(value);
        }

        public static double ToDouble(this string value)
        {
            // Non-empty text is parsed with the current culture, so "1.5" and "abc" can throw
            // FormatException depending on locale and content.
            return (string.IsNullOrEmpty(value) || value == "\0") ? 0 : Convert.ToDouble(value);
        }

        public static int ToInt32(this string value)
        {
            return (string.IsNullOrEmpty(value) || value == "\0") ? 0 : Convert.ToInt32(value);
        }

        /// <summary>
        /// Returns the input unchanged, null included, so callers can use the same VarConvert style
        /// for string fields.
        /// </summary>
        public static string ToString(string value)
        {
            return value;
        }
    }


    public class ConfigFile
    {
        /// <summary>
        /// Shared app settings: set by LoadAppConfig and serialized by SaveAppConfig, so it stays
        /// null until a load succeeds or a caller assigns it.
        /// </summary>
        internal static AppConfig AppCfg;

        /// <summary>
        /// Returns its argument so a caller can create a folder and use its path in one expression.
        /// </summary>
        static string CreateDir(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }
        static string GetAppDir()
        {
            return AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        }

        static string GetConfigDir()
        {
            // The plain concatenation assumes ApplicationBase ends with a separator. Each call
            // checks for zcfg and creates it if needed, so every getter built on this touches the
            // disk.
            return CreateDir(GetAppDir() + "zcfg") + "\\";
        }
        /// <summary>
        /// 交易核心平台配置文件路径
        /// </summary>
        /// <returns></returns>
        public static string GetCoreCfgFileDir()
        {
            return GetAppDir();
        }
        /// <summary>
        /// 应用程序基地址下某个文件的路径
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetAppDirPath(string name)
        {
            return GetAppDir() + name;
        }
        /// <summary>
        /// 券商的配置文件路径
        /// </summary>
        /// <returns></returns>
        public static string GetBrokerFilePath()
        {
            return GetAppDir() + "brokers.dat";
        }
        /// <summary>
        /// 自定义券商的配置文件路径
        /// </summary>
        /// <returns></returns>
        public static string GetCustomBrokerFilePath()
        {
            return GetAppDir() + "brokers1.json";
        }
        /// <summary>
        /// 行情连接配置文件路径
        /// </summary>
        /// <returns></returns>
        public static string GetMDSFilePath()
        {
            return GetAppDir() + "mds.json";
        }
        /// <summary>
        /// 授权文件路径
        /// </summary>
        /// <returns></returns>
        public static string GetLicenseFilePath()
        {
            return GetAppDir() + "license.ct";
        }
        /// <summary>
        /// 自定义商品配置文件路径
        /// </summary>
        /// <returns></returns>
        public static string GetCustomProductFilePath()
        {
            return GetConfigDir() + "custom.json";
        }
        /// <summary>
        /// 自定义组合商品配置文件路径
        /// </summary>
        /// <returns></returns>
        public static string GetCustomDLegFilePath()
        {
            return GetConfigDir() + "tlcodes.json";
        }
        /// <summary>
        /// 账户分组配置文件路径
        /// </summary>
        /// <returns></returns>
        public static string GetAccountGroupFilePath()
        {
            return GetConfigDir() + "tg.json";
        }
        /// <summary>
        /// 确认窗口配置文件路径
        /// </summary>
        /// <returns></returns>
        public static string GetConfirmFilePath()
        {
            return GetConfigDir() + "confirm.json";
        }
        /// <summary>
        /// 应用配置文件路径
        /// </summary>
        /// <returns></returns>
        public static string GetAppConfigPath()
        {
            return GetConfigDir() + "app.json";
        }

        /// <summary>
        /// 获取黑名单配置文件路径
        /// </summary>
        /// <returns></returns>
        public static string GetBlackListPath()
        {
            return GetConfigDir() + "bl.json";
        }
        /// <summary>
        /// 策略自动执行配置文件路径
        /// </summary>
        /// <returns></returns>
        public static string GetAutoStartConfigPath()
        {
            return GetAppDir() + "auto.json";
        }

        /// <summary>
        /// 推送服务的配置文件路径
        /// </summary>
        /// <returns></returns>
        public static string GetNotifyServiceConfigPath()
        {
            return GetConfigDir() + "notify.json";
        }

        /// <summary>
        /// 外盘行情连接配置文件路径
        /// </summary>
        /// <returns></returns>
        public static string GetForeginMarketConfigPath()
        {
            return GetAppDir() + "es_md_account.json";
        }
        /// <summary>
        /// 账户自定义商品配置文件目录
        /// </summary>
        /// <returns></returns>
        public static string GetAccountProductFilePath(string accountID)
        {
            // Each account gets its own folder under zcfg; for accountID "A1" the result is
            // zcfg\A1\custom.json, with the folder created first.
            string userDir = GetConfigDir() + accountID;
            CreateDir(userDir);
            return string.Format("{0}\\custom.json", userDir);
        }
        /// <summary>
        /// 账户结算单保存目录
        /// </summary>
        /// <param name="accountID"></param>
        /// <returns></returns>
        public static string GetAccountSettleDir(string accountID)
        {
            // For accountID "A1" this creates zcfg\A1\settle and returns it with a trailing
            // backslash, so callers only append a file name.
            string userDir = GetConfigDir() + accountID + "\\settle";
            CreateDir(userDir);
            return userDir + "\\";
        }

        public static string GetChatEmoRelDir()
        {
            // Relative, forward-slash path that the two GetChatEmo absolute getters below build
            // on.
            return "images/emg/";
        }

        public static string GetChatEmoRelPath(string name)
        {
            return GetChatEmoRelDir() + name;
        }

        public static string GetChatEmoDir()
        {
            return AppDomain.CurrentDomain.BaseDirectory + GetChatEmoRelDir();
        }

        public static string GetDefaultChatEmoDir()
        {
            return AppDomain.CurrentDomain.BaseDirectory + GetChatEmoRelDir() + "default/";
        }

        public static string GetRoomChatDefaultImage()
        {
            return AppDomain.CurrentDomain.BaseDirectory + "images/loading.png";
        }

        public static string GetFailChatImageFile()
        {
            return AppDomain.CurrentDomain.BaseDirectory + "images/pic_fail.png";
        }

        public static string GetRoomImageFileName(long roomId, string fileName)
        {
            // Relative server-style path with a year-month folder from the local clock: roomId 42
            // and "a.png" give room/yyyyMM/42/image/a.png, so files made in different months land
            // in different folders.
            return "room/" + DateTime.Now.ToString("yyyyMM") + "/" + roomId.ToString() + "/image/" + fileName;
        }

        public static string GetRoomReportFileName(long roomId, string fileName)
        {
            return "room/" + DateTime.Now.ToString("yyyyMM") + "/" + roomId.ToString() + "/report/" + fileName;
        }

        public static string GetRoomImageLocalPath(string imageFileName)
        {
            // Combines the base directory, "file" and the relative name, then creates the parent
            // folder so the caller can save to it at once.
            string savePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "file", imageFileName);
            CreateDir(Path.GetDirectoryName(savePath));
            return savePath;
        }
        public static string GetGDReportPath(long uId, long roomId, long reportId)
        {
            string savePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", uId.ToString(), roomId.ToString());
            CreateDir(savePath);
            return savePath + "\\" + reportId.ToString();
        }

        public static string GetGDReportPath(long uId, long roomId, long reportId, int reportType)
        {
            string savePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", uId.ToString(), roomId.ToString());
            CreateDir(savePath);
            // Only reportType 3 adds an extension: uId 7, roomId 42, reportId 5 and type 3 give
            // data\7\42\5.pdf; type 1 and all other types give data\7\42\5.
            if (reportType == 1)
            {
                return savePath + "\\" + reportId.ToString();
            }
            else if (reportType == 3)
            {
                return savePath + "\\" + reportId.ToString() + ".pdf";
            }
            else
            {
                return savePath + "\\" + reportId.ToString();
            }
        }
        public static string GetGDDBPath(long uId)
        {
            // Unlike the report paths, this does not create the folder.
            string savePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", uId.ToString());
            return savePath;
        }

        /// <summary>
        /// 获取共业绩列表配置文册
        /// </summary>
        /// <returns></returns>
        public static string GetGdCfgFilePath()
        {
            return GetConfigDir() + "gdcfg.dat";
        }
        /// <summary>
        /// 获取本地业绩文件位置
        /// </summary>
        /// <returns></returns>
        public static string GetLocalGDFilePath()
        {
            return GetConfigDir() + "localgd.dat";
        }
        /// <summary>
        /// 风控配置文件根路径
        /// </summary>
        /// <returns></returns>
        public static string GetRiskConfigPath(string name)
        {
            // Creates the risk folder under the app directory on demand and appends the given file
            // name.
            return CreateDir(GetAppDir() + "risk") + "\\" + name;
        }

        public static string ReadFileContent(string path)
        {
            try
            {
                // A missing file and any read error both give an empty string, so callers cannot
                // tell an empty file from a failure.
                return File.Exists(path) ? File.ReadAllText(path) : "";
            }
            catch(Exception)
            {
                return "";
            }
        }

        public static void WriteFile(string path,string content)
        {
            try
            {
                // Write errors are swallowed, so a failed save leaves no trace for the caller.
                File.WriteAllText(path, content);
            }
            catch(Exception)
            {
            }
        }

        public static string ReadFileContentByBin(string path)
        {
            try
            {
                // No existence check here: a missing file raises inside the try and also comes
                // back as an empty string. The bytes are decoded as UTF-8 whatever encoding the
                // file really uses.
                var blobs=File.ReadAllBytes(path);
                return Encoding.UTF8.GetString(blobs);
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static void WriteFileByBin(string path, string content)
        {
            try
            {
                var blobs = Encoding.UTF8.GetBytes(content);
                File.WriteAllBytes(path, blobs);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Pulls a file manifest for this organisation and downloads only the files whose local
        /// hash differs from the manifest's id. An empty or null response leaves every file as it
        /// is.
        /// </summary>
        public static void UpdateConfigFile()
        {
            var orgId = Helper.GetResource<string>("ORG_ID");
            var content = Helper.HttpGet(Helper.GetUrl("/get_data.php?name=" + orgId));
            if (string.IsNullOrEmpty(content))
                return;

            // Each manifest entry needs file (a path relative to the base directory), id (the
            // expected hash) and url (where to fetch it from).
            foreach (var mt in Newtonsoft.Json.Linq.JArray.Parse(content))
            {
                var fp = mt["file"].ToString();
                var mid = mt["id"].ToString();
                var fpath = AppDomain.CurrentDomain.BaseDirectory + fp;
                // Entries whose resolved path falls outside the base directory, such as one using
                // "..", are skipped rather than written.
                if (!IsInsideDir(AppDomain.CurrentDomain.BaseDirectory, fpath))
                    continue;
                var oid = Helper.GetMD5HashFromFile(fpath);
                // The local file's hash from Helper.GetMD5HashFromFile is compared with the
                // manifest id as plain text, so only an exact string match skips the download.
                if (oid == mid)
                    continue;
                Helper.HttpDownload(mt["url"].ToString(), fpath);
            }
        }

        /// <summary>
        /// True only when path resolves to something strictly below baseDir, after GetFullPath has
        /// collapsed "." and ".." segments.
        /// </summary>
        private static bool IsInsideDir(string baseDir, string path)
        {
            try
            {
                string root = Path.GetFullPath(baseDir);
                // The trailing separator keeps a sibling such as C:\appX from passing as inside
                // C:\app.
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    root += Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(path);
                // The comparison ignores case, as Windows paths do. The length test rejects the
                // base directory itself. For example, base C:\app and "C:\app\..\x.dll" resolve to
                // C:\x.dll, which fails.
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) && full.Length > root.Length;
            }
            catch (Exception)
            {
                // Paths that GetFullPath cannot resolve, such as ones with invalid characters,
                // count as outside.
                return false;
            }
        }
        /// <summary>
        /// 获取券商列表
        /// </summary>
        /// <returns></returns>
        public static List<BrokerObject> GetBrokers()
        {
            // The plain custom file is read first. When it does not exist, only the encoded broker
            // file is used, and that result can itself be null.
            List<BrokerObject> brokers = GetCustomBrokers(GetCustomBrokerFilePath(), false);
            if (brokers == null)
            {
                return GetCustomBrokers(GetBrokerFilePath(), true);
            }
            List<BrokerObject> encoded = GetCustomBrokers(GetBrokerFilePath(), true);
            if (encoded != null)
            {
                // Encoded brokers go after the custom ones, so custom entries come first in the
                // merged list.
                brokers.AddRange(encoded);
            }
            return brokers;
        }
        /// <summary>
        /// 添加自定券商
        /// </summary>
        public static void AddBroker(BrokerObject brokerObject)
        {
            // Only the plain custom file is rewritten here; the encoded broker file is never
            // touched.
            List<BrokerObject> brokers = GetCustomBrokers(GetCustomBrokerFilePath(), false);
            if (brokers == null)
            {
                brokers = new List<BrokerObject>();
            }
            //删除重复brokerid的自定义券商配置
            foreach (BrokerObject broker in brokers)
            {
                // An entry is replaced only when both brokerID and brokerName match. The same ID
                // under another name is kept as a separate entry.
                if (broker.brokerID == brokerObject.brokerID && broker.brokerName == brokerObject.brokerName)
                {
                    brokers.Remove(broker);
                    // Leaving the loop right after Remove is required, because a List enumerator
                    // throws if the list changes and iteration goes on.
                    break;
                }
            }
            // The new or replacing entry always goes at the end, so a replaced broker moves to the
            // end of the list.
            brokers.Add(brokerObject);
            using (StreamWriter sWriter = new StreamWriter(GetCustomBrokerFilePath()))
            {
                sWriter.Write(JsonConvert.SerializeObject(brokers, Formatting.Indented));
            }
        }
        /// <summary>
        /// 读取自定义券商配置 isEnCode表示是否需要先解码
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        static List<BrokerObject> GetCustomBrokers(string path, bool isEnCode)
        {
            // Stays null when the file is missing, which GetBrokers and AddBroker treat as no
            // list.
            List<BrokerObject> list = null;
            if (File.Exists(path))
            {
                using (StreamReader sReader = new StreamReader(path))
                {
                    string txt = sReader.ReadToEnd();
                    if (isEnCode)
                    {
                        // Encoded files hold Base64 text that is decoded as UTF-8 before the JSON
                        // is parsed.
                        list = JsonConvert.DeserializeObject<List<BrokerObject>>(Helper.DecodeBase64(txt, "utf-8"));
                    }
                    else
                    {
                        list = JsonConvert.DeserializeObject<List<BrokerObject>>(txt);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// 获取行情地址列表
        /// </summary>
        /// <returns></returns>
        internal static List<MarketAddress> GetMarketAddress()
        {
            // Null when mds.json is missing; parse errors are not caught here.
            List<MarketAddress> list = null;
            if (File.Exists(GetMDSFilePath()))
            {
                using (StreamReader sReader = new StreamReader(GetMDSFilePath()))
                {
                    list = JsonConvert.DeserializeObject<List<MarketAddress>>(sReader.ReadToEnd());
                }
            }
            return list;
        }
        /// <summary>
        /// 读取应用配置
        /// </summary>
        /// <returns></returns>
        internal static AppConfig LoadAppConfig()
        {
            string path = ConfigFile.GetAppConfigPath();
            if (File.Exists(path))
            {
                using (StreamReader sReader = new StreamReader(path))
                {
                    // Sets the shared AppCfg as a side effect, so a later SaveAppConfig writes
                    // back this same object.
                    AppCfg = JsonConvert.DeserializeObject<AppConfig>(sReader.ReadToEnd());
                    return AppCfg;
                }
            }
            // A missing file returns null and leaves any existing AppCfg as it was.
            return null;
        }
        /// <summary>
        /// 保存应用配置文件
        /// </summary>
        internal static void SaveAppConfig()
        {
            // Writes whatever AppCfg holds, so it must be loaded or assigned first. Unlike
            // WriteFile, IO errors propagate to the caller.
            string content = JsonConvert.SerializeObject(AppCfg);
            File.WriteAllText(ConfigFile.GetAppConfigPath(), content);
        }

    }

    /// <summary>
    /// OptIn serialization: only members marked JsonProperty are read from or written to mds.json.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    internal class MarketAddress
    {
        /// <summary>
        /// One named connection line and its list of addresses.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        internal class AddressList
        {
            [JsonProperty]
            public string name;
            [JsonProperty]
            public List<string> address { get; set; }
        }

        [JsonProperty]
        public string brokerName
        {
            get;
            set;
        }

        [JsonProperty]
        public List<AddressList> lines { get; set; }

        // 期货行情配置(MDSConfig)写入的登录信息，只出现在第一个期货公司上
        [JsonProperty]
        public string brokerID { get; set; }
        [JsonProperty]
        public string userID { get; set; }
        [JsonProperty]
        public string password { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    internal class MarketConfig
    {
        [JsonProperty]
        public string brokerName { get; set; }

        [JsonProperty]
        public string lineName { get; set; }

        [JsonProperty]
        public string address { get; set; }

        /// <summary>
        /// Plain flag kept with the selected market line; nothing in this code reads it.
        /// </summary>
        [JsonProperty]
        public bool saved { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    internal class AppConfig
    {
        /// <summary>
        /// Newtonsoft runs this constructor when deserializing, so market is not null even when
        /// app.json has no market key.
        /// </summary>
        public AppConfig()
        {
            market = new MarketConfig();
        }
        [JsonProperty]
        public MarketConfig market;

        [JsonProperty]
        public int subscribeMode;

        [JsonProperty]
        public bool enabledAutoStartRule;
    }

    /// <summary>
    /// 行情连接的配置
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class MDSConfig
    {
        [JsonProperty]
        public string brokerID { get; set; }
        [JsonProperty]
        public string userID { get; set; }
        [JsonProperty]
        public string password { get; set; }
        [JsonProperty]
        public List<string> address { get; set; }

        /// <summary>
        /// mds.json is the broker list that ConfigFile.GetMarketAddress reads; this config is its
        /// first broker and that broker's first line, so the other entries are written back as read.
        /// </summary>
        public void Save()
        {
            // mds.json must exist and hold at least one broker with at least one line, otherwise
            // the read or the [0] indexing throws.
            var path = ConfigFile.GetMDSFilePath();
            var list = JsonTools.JsonToObject<List<MarketAddress>>(File.ReadAllText(path));
            list[0].brokerID = brokerID;
            list[0].userID = userID;
            list[0].password = password;
            // Assigns this config's address list itself to the first line rather than a copy.
            list[0].lines[0].address = address;
            var txt = JsonTools.Obj2Json(list, true);
            File.WriteAllText(path, txt);
        }
        
        /// <summary>
        /// Reads the login fields from the first broker and the addresses from its first line, with
        /// the same preconditions on mds.json as Save.
        /// </summary>
        public static MDSConfig Create()
        {
            var path = ConfigFile.GetMDSFilePath();
            var c =File.ReadAllText(path);
            var broker = JsonTools.JsonToObject<List<MarketAddress>>(c)[0];
            // The addresses are copied into a new list, so the config holds its own list.
            return new MDSConfig() { brokerID = broker.brokerID, userID = broker.userID, password = broker.password, address = new List<string>(broker.lines[0].address) };
        }

    }
}
