/*
 * Shared helpers of the whole client: message boxes that may be called from any thread (they are
 * marshalled to the UI dispatcher), running work on the thread pool or on the UI thread, tolerant
 * number parsing and price/money formatting, row colours, exporting a DataGrid to CSV, reading
 * application resources with a default, algo titles and status texts, the IE emulation setting,
 * small HTTP/file helpers and the machine code.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using VellaTro.dll;
using VellaTro.tdcore;

namespace VellaTro.utility
{
    public static class Helper
    {
        /// <summary>
        /// Base address of the update server that GetUrl prefixes; this machine.
        /// </summary>
        private const string SERVER_BASE_URL = "http://127.0.0.1";

        #region 消息框

        /// <summary>
        /// Error box (错误). Safe from worker threads: it is shown on the UI thread, without
        /// blocking the caller.
        /// </summary>
        public static void showErrorMsg(this string msg, Window owner = null)
        {
            ShowBox(msg, "错误", MessageBoxImage.Hand, owner);
        }

        public static void showMsg(string msg, Window owner = null)
        {
            ShowBox(msg, "提示", MessageBoxImage.Information, owner);
        }

        private static void ShowBox(string msg, string caption, MessageBoxImage image, Window owner)
        {
            ExecInMain(() =>
            {
                if (owner != null && owner.IsLoaded)
                {
                    MessageBox.Show(owner, msg ?? "", caption, MessageBoxButton.OK, image);
                }
                else
                {
                    MessageBox.Show(msg ?? "", caption, MessageBoxButton.OK, image);
                }
            });
        }

        /// <summary>
        /// Yes/No question; true means Yes. A caller on a worker thread waits for the answer.
        /// </summary>
        public static bool ConfirmDialog(string msg, string caption, Window owner)
        {
            Func<bool> ask = () =>
            {
                MessageBoxResult ret = (owner != null && owner.IsLoaded)
                    ? MessageBox.Show(owner, msg, caption, MessageBoxButton.YesNo, MessageBoxImage.Question)
                    : MessageBox.Show(msg, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
                return ret == MessageBoxResult.Yes;
            };
            Dispatcher dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                return ask();
            }
            return dispatcher.Invoke(ask);
        }

        /// <summary>
        /// A non-zero engine return code is an error; it is shown and true is returned.
        /// </summary>
        public static bool showApiError(int ret, Window owner)
        {
            if (ret != 0)
            {
                showErrorMsg(string.Format("调用失败，错误码: {0}", ret), owner);
                return true;
            }
            return false;
        }

        /// <summary>
        /// pErr is what an engine call returned: null when all went well, else an ErrorInfo.
        /// </summary>
        public static bool showApiError(IntPtr pErr, Window owner)
        {
            AlvofenDll.ErrorInfo err = ConvertError(pErr);
            if (err.errId != 0)
            {
                showErrorMsg(string.IsNullOrEmpty(err.errMsg) ? string.Format("调用失败，错误码: {0}", err.errId) : err.errMsg, owner);
                return true;
            }
            return false;
        }

        public static AlvofenDll.ErrorInfo ConvertError(IntPtr pErr)
        {
            if (pErr == IntPtr.Zero)
            {
                return new AlvofenDll.ErrorInfo { errId = 0, errMsg = "" };
            }
            return Marshal.PtrToStructure<AlvofenDll.ErrorInfo>(pErr);
        }

        /// <summary>
        /// True when value is longer than maxLen; errMsg has then been shown.
        /// </summary>
        public static bool TestLength(string value, int maxLen, string errMsg, Window owner)
        {
            if (value != null && value.Length > maxLen)
            {
                showErrorMsg(errMsg, owner);
                return true;
            }
            return false;
        }

        #endregion

        #region 线程

        public static void ExecTask(Action action)
        {
            Task.Run(action);
        }

        /// <summary>
        /// Runs on the thread pool; an exception is logged and shown instead of being lost.
        /// </summary>
        public static void ExecTaskWithCatch(Action action)
        {
            Task.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("[ERROR] {0}", ex.Message);
                    showErrorMsg(ex.Message);
                }
            });
        }

        /// <summary>
        /// Runs at once on the UI thread, or queues onto it from any other thread.
        /// </summary>
        public static void ExecInMain(Action action)
        {
            ExecOn(Application.Current.Dispatcher, action);
        }

        public static void ExecInMain(DispatcherObject owner, Action action)
        {
            ExecOn(owner != null ? owner.Dispatcher : Application.Current.Dispatcher, action);
        }

        private static void ExecOn(Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// Runs now; an exception is shown instead of thrown.
        /// </summary>
        public static void SafeExec(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                showErrorMsg(ex.Message);
            }
        }

        #endregion

        #region 数值与格式

        /// <summary>
        /// 0 for empty or unreadable text.
        /// </summary>
        public static int toInt(string value)
        {
            return StringTools.ToInt2(value);
        }

        /// <summary>
        /// 0 for empty or unreadable text.
        /// </summary>
        public static double toDouble(this string value)
        {
            return StringTools.ToDouble(value);
        }

        public static bool isZero(double value)
        {
            return Math.Abs(value) < 0.000001;
        }

        /// <summary>
        /// The counters fill absent prices with DBL_MAX; those (and NaN/infinity) become 0.
        /// </summary>
        public static double NOR_VALUE(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value) || value == double.MaxValue || value == double.MinValue)
            {
                return 0;
            }
            return value;
        }

        /// <summary>
        /// Fixed dotLen decimals; an absent price shows as "--".
        /// </summary>
        public static string ToPriceString(double price, int dotLen)
        {
            if (double.IsNaN(price) || double.IsInfinity(price) || price == double.MaxValue || price == double.MinValue)
            {
                return "--";
            }
            return price.ToString("F" + Math.Max(0, dotLen), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Money text with two decimals.
        /// </summary>
        public static string toPriceStr(this double value)
        {
            return NOR_VALUE(value).ToString("F2", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A ratio as a percentage, e.g. 0.1234 gives "12.34%".
        /// </summary>
        public static string toPercentStr(double value)
        {
            return (NOR_VALUE(value) * 100).ToString("F2", CultureInfo.InvariantCulture) + "%";
        }

        /// <summary>
        /// Seconds as produced by getCurrentSec; 0 (not set) gives an empty text.
        /// </summary>
        public static string timestampToString(long sec)
        {
            if (sec <= 0)
            {
                return "";
            }
            return TimeTools.Timestamp2DateTime(sec).ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static int getCurrentSec()
        {
            return (int)TimeTools.GetCurrentTimestamp();
        }

        #endregion

        #region 颜色

        public static Brush getExpandRowColor()
        {
            return new SolidColorBrush(Color.FromRgb(0xE6, 0xEE, 0xF7));
        }

        public static Brush getUpperColor()
        {
            return Brushes.Red;
        }

        public static Brush getDownColor()
        {
            return Brushes.Green;
        }

        #endregion

        #region 导出

        /// <summary>
        /// Asks for a file name and writes the grid's columns and rows to it as CSV (UTF-8 with
        /// BOM so that spreadsheet programs read the Chinese text).
        /// </summary>
        public static void exportFile(this DataGrid grid)
        {
            if (grid == null)
            {
                return;
            }
            var dlg = new SaveFileDialog
            {
                Filter = "CSV文件|*.csv|所有文件|*.*",
                FileName = DateTime.Now.ToString("yyyyMMddHHmmss") + ".csv",
            };
            if (dlg.ShowDialog() != true)
            {
                return;
            }
            try
            {
                var columns = grid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).ToList();
                var builder = new StringBuilder();
                builder.AppendLine(string.Join(",", columns.Select(c => CsvField(c.Header == null ? "" : c.Header.ToString()))));
                foreach (var item in grid.Items)
                {
                    if (item == null || item == CollectionView.NewItemPlaceholder)
                    {
                        continue;
                    }
                    builder.AppendLine(string.Join(",", columns.Select(c => CsvField(GetColumnValue(c, item)))));
                }
                File.WriteAllText(dlg.FileName, builder.ToString(), new UTF8Encoding(true));
                showMsg("导出成功!", Window.GetWindow(grid));
            }
            catch (Exception ex)
            {
                showErrorMsg("导出失败: " + ex.Message, Window.GetWindow(grid));
            }
        }

        private static string GetColumnValue(DataGridColumn column, object item)
        {
            string path = null;
            var bound = column as DataGridBoundColumn;
            if (bound != null && bound.Binding is Binding)
            {
                path = ((Binding)bound.Binding).Path?.Path;
            }
            if (string.IsNullOrEmpty(path) && column.ClipboardContentBinding is Binding)
            {
                path = ((Binding)column.ClipboardContentBinding).Path?.Path;
            }
            if (string.IsNullOrEmpty(path))
            {
                path = column.SortMemberPath;
            }
            if (string.IsNullOrEmpty(path))
            {
                return "";
            }
            object value = item;
            foreach (var name in path.Split('.'))
            {
                if (value == null)
                {
                    break;
                }
                PropertyInfo prop = value.GetType().GetProperty(name);
                if (prop != null)
                {
                    value = prop.GetValue(value);
                    continue;
                }
                FieldInfo field = value.GetType().GetField(name);
                value = field != null ? field.GetValue(value) : null;
            }
            return value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string CsvField(string text)
        {
            if (text == null)
            {
                return "";
            }
            if (text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
            {
                return "\"" + text.Replace("\"", "\"\"") + "\"";
            }
            return text;
        }

        #endregion

        #region 资源

        /// <summary>
        /// An application resource by key; defVal when there is no application, no such key, or
        /// a value that does not convert to T.
        /// </summary>
        // Apart from GetResource, so that a process without the WPF runtime (where loading
        // Application throws) gets the default from GetResource's catch.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static object FindAppResource(string key)
        {
            return Application.Current?.TryFindResource(key);
        }

        public static T GetResource<T>(string key, T defVal = default(T))
        {
            try
            {
                object value = FindAppResource(key);
                if (value == null)
                {
                    return defVal;
                }
                if (value is T)
                {
                    return (T)value;
                }
                if (typeof(T).IsEnum)
                {
                    return (T)Enum.Parse(typeof(T), value.ToString());
                }
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defVal;
            }
        }

        #endregion

        #region 算法

        /// <summary>
        /// Title of an algo window opened on an existing algo: a copy (isCreated, the form is
        /// filled from algo and submitted as a new one) or an edit of it.
        /// </summary>
        public static string GetTitle(bool isCreated, AlgoBase algo, string baseTitle)
        {
            if (algo == null)
            {
                return baseTitle;
            }
            return string.Format(isCreated ? "{0} - 复制 [{1}]" : "{0} - 修改 [{1}]", baseTitle, algo.GetID());
        }

        /// <summary>
        /// Title of an algo window opened to look at an algo.
        /// </summary>
        public static string GetTitle(AlgoBase algo, string baseTitle)
        {
            if (algo == null)
            {
                return baseTitle;
            }
            return string.Format("{0} - 查看 [{1}]", baseTitle, algo.GetID());
        }

        /// <summary>
        /// Text of AlgoBase.Status, the display code the algo models set: 0 ready, 1 running,
        /// 2-5 closing (as AlgoExecStatus), 6 stopped, 7 completed (ALGO_STATUS.COMPLETED),
        /// 8 paused, 9 failed.
        /// </summary>
        public static string getAlgoStatusString(int status)
        {
            switch (status)
            {
                case 0: return "就绪";
                case 1: return "运行中";
                case 2: return "盈利平仓中";
                case 3: return "亏损平仓中";
                case 4: return "止盈平仓中";
                case 5: return "止损平仓中";
                case 6: return "已停止";
                case 7: return "已完成";
                case 8: return "已暂停";
                case 9: return "平仓失败";
                default: return status.ToString();
            }
        }

        /// <summary>
        /// An algo may be removed while nothing of it runs: ready, stopped, completed or failed.
        /// </summary>
        public static bool IsEnableRemoveAlgoStatus(int status)
        {
            return status == 0 || status == 6 || status == 7 || status == 9;
        }

        public static string GetOffsetName(OrderOffset offset)
        {
            switch (offset)
            {
                case OrderOffset.OPEN: return "开仓";
                case OrderOffset.CLOSE: return "平仓";
                case OrderOffset.CLOSE_TODAY: return "平今";
                default: return offset.ToString();
            }
        }

        public static string GetDirect(bool isBuy)
        {
            return isBuy ? "买" : "卖";
        }

        #endregion

        #region 委托来源编号

        private static long s_maxOrderSrcId = 0;
        private static readonly object s_srcIdLock = new object();

        /// <summary>
        /// The strategy that placed an order: the engine gives srcId as the strategy (algo) number,
        /// 0 for a manual order, so any positive srcId is the strategy id and anything else is 0.
        /// </summary>
        public static long getStrategyId(long srcId)
        {
            return srcId > 0 ? srcId : 0;
        }

        /// <summary>
        /// Keeps the highest srcId met among the loaded orders.
        /// </summary>
        public static void setMaxOrderSrcId(long srcId)
        {
            lock (s_srcIdLock)
            {
                if (srcId > s_maxOrderSrcId)
                {
                    s_maxOrderSrcId = srcId;
                }
            }
        }

        #endregion

        #region 系统

        /// <summary>
        /// Switches the keyboard input to English so that numbers typed into the order fields do
        /// not go through the Chinese IME.
        /// </summary>
        public static void setInputLanguage()
        {
            try
            {
                InputLanguageManager.Current.CurrentInputLanguage = new CultureInfo("en-US");
            }
            catch (Exception)
            {
            }
        }

        public enum IeVersion
        {
            标准ie9 = 9000,
        }

        /// <summary>
        /// Makes the WebBrowser control of this program render as the given IE version
        /// (FEATURE_BROWSER_EMULATION, per user).
        /// </summary>
        public static void SetIE(IeVersion ver)
        {
            try
            {
                string exeName = Path.GetFileName(Environment.ProcessPath ?? "zaldenex.exe");
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION"))
                {
                    key?.SetValue(exeName, (int)ver, RegistryValueKind.DWord);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("SetIE failed: {0}", ex.Message);
            }
        }

        private static readonly HttpClient s_http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static string GetUrl(string relPath)
        {
            return SERVER_BASE_URL + relPath;
        }

        /// <summary>
        /// The response text; empty when the request fails.
        /// </summary>
        public static string HttpGet(string url)
        {
            try
            {
                return s_http.GetStringAsync(url).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Logger.WriteLog("http get {0} failed: {1}", url, ex.Message);
                return "";
            }
        }

        public static void HttpDownload(string url, string path)
        {
            try
            {
                byte[] data = s_http.GetByteArrayAsync(url).GetAwaiter().GetResult();
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                File.WriteAllBytes(path, data);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("http download {0} failed: {1}", url, ex.Message);
            }
        }

        /// <summary>
        /// Lower-case hex MD5 of the file; empty when the file is missing or unreadable.
        /// </summary>
        public static string GetMD5HashFromFile(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return "";
                }
                using (var stream = File.OpenRead(path))
                using (var md5 = MD5.Create())
                {
                    return ToHex(md5.ComputeHash(stream));
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// A fingerprint of this machine: MD5 of the machine name, processor count and the MAC
        /// addresses of the physical network cards, as 32 upper-case hex digits.
        /// </summary>
        public static string GetMachineCode()
        {
            var parts = new List<string> { Environment.MachineName, Environment.ProcessorCount.ToString() };
            try
            {
                parts.AddRange(NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                             && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    .Select(n => n.GetPhysicalAddress().ToString())
                    .Where(s => !string.IsNullOrEmpty(s))
                    .OrderBy(s => s, StringComparer.Ordinal));
            }
            catch (Exception)
            {
            }
            using (var md5 = MD5.Create())
            {
                return ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(string.Join("|", parts)))).ToUpperInvariant();
            }
        }

        public static string DecodeBase64(string text, string encodingName)
        {
            return Encoding.GetEncoding(encodingName).GetString(Convert.FromBase64String(text));
        }

        private static string ToHex(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        #endregion
    }
}
