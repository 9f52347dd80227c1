/*
 * Keeps follow-trading data in a local SQLite database under the application's data folder: link
 * configurations, triggers, trade signals, signal orders and position-sync settings. Each table
 * class holds its CREATE statement and SQL templates that String.Format fills. Each stores the
 * whole object as JSON in a content column next to a few key columns, and reads rows back by
 * deserializing that JSON into a callback. GdLocalData.Init opens the connection and creates the
 * tables, so it has to run before the table classes are used through the shared
 * GdLocalData.Current.
 */
using VellaTro.module.gdsyn.model;
using VellaTro.utility;
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;

namespace VellaTro.gdsyn.model
{
    /// <summary>
    /// Shared database access point; the table classes call its Execute and Query through Current.
    /// </summary>
    class GdLocalData : DBase
    {
        public static GdLocalData Current = new GdLocalData();
        public void Init()
        {
            try
            {
                string dbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
                // Opens the named database inside the data folder next to the executable.
                CreateDatabaseConnection(dbPath, "welnevex");

                // Every statement is CREATE TABLE IF NOT EXISTS, so this list can run on every
                // start without touching existing tables or rows.
                string [] tables = new string[]{
                    LocalGdConfigTable.CREATE_SQL,
                    TradeSignalTable.CREATE_SQL,
                    SignalOrderTable.CREATE_SQL,
                    SyncPositionConfigTable.CREATE_SQL,
                    LocalGdTriggerTable.CREATE_SQL
                };

                foreach(string t in tables)
                {
                    Execute(t);
                }
            }catch(Exception e)
            {

                // A failure stops the remaining CREATE statements and is shown as a message
                // instead of being rethrown.
                Helper.showErrorMsg(e.Message);
            }
        }

        /// <summary>
        /// Doubles each single quote so the text fits inside a '...' literal, e.g. it's becomes
        /// it''s; null stays null, which String.Format renders as empty text.
        /// </summary>
        internal static string Escape(object value)
        {
            return value == null ? null : value.ToString().Replace("'", "''");
        }

    }

    public class LocalGdConfigTable
    {
        /// <summary>
        /// The primary key on the account pair allows one row per master/trade link; INSERT_SQL
        /// uses REPLACE, so saving the same pair again overwrites that row.
        /// </summary>
        public static string CREATE_SQL = @"CREATE TABLE IF NOT EXISTS LocalGdConfigTable(master_account VARCHAR(32), trade_account VARCHAR(32), content NTEXT, timestamp INT, PRIMARY KEY(master_account, trade_account))";

        private static string QUERY_SQL = @"select master_account, trade_account, content from LocalGdConfigTable";
        private static string INSERT_SQL = @"REPLACE into LocalGdConfigTable(master_account, trade_account, content, timestamp) values('{0}', '{1}', '{2}', {3})";
        private static string DEL_SQL = @"delete from LocalGdConfigTable where master_account='{0}' and trade_account='{1}'";

        /// <summary>
        /// The whole config goes into content, and the two account IDs are repeated in the key
        /// columns so that Delete can find the row.
        /// </summary>
        public static void Insert(LocalGdConfig config)
        {
            GdLocalData.Current.Execute(String.Format(INSERT_SQL, 
                GdLocalData.Escape(config.MasterAccountID),
                GdLocalData.Escape(config.TradeAccountID),
                GdLocalData.Escape(JsonTools.JsonSerializer(config)), 
                TimeTools.GetCurrentTimestamp()));
        }
        /// <summary>
        /// Only the content column is used; each row is deserialized and handed to action while the
        /// reader is still open.
        /// </summary>
        public static void Query(Action<LocalGdConfig> action)
        {
            using (SQLiteDataReader reader = GdLocalData.Current.Query(QUERY_SQL))
            while (reader.Read())
            {
                action(JsonTools.JsonDeserialize<LocalGdConfig>(reader.GetString(2)));
            }

        }

        public static void Delete(LocalGdConfig config)
        {
            GdLocalData.Current.Execute(String.Format(DEL_SQL, GdLocalData.Escape(config.MasterAccountID), GdLocalData.Escape(config.TradeAccountID)));
        }


    }

    public class LocalGdTriggerTable
    {
        /// <summary>
        /// Keyed by id alone, so a trigger stored with an existing id replaces the earlier one.
        /// </summary>
        public static string CREATE_SQL = @"CREATE TABLE IF NOT EXISTS LocalGdTriggerTable(id VARCHAR(64), content NTEXT, timestamp INT, PRIMARY KEY(id))";

        private static string QUERY_SQL = @"select id, content from LocalGdTriggerTable";
        private static string INSERT_SQL = @"REPLACE into LocalGdTriggerTable(id, content, timestamp) values('{0}', '{1}', {2})";
        private static string DEL_SQL = @"delete from LocalGdTriggerTable where id='{0}'";

        public static void Insert(VellaTro.module.gdsyn.model.GdTrigger config)
        {
            GdLocalData.Current.Execute(String.Format(INSERT_SQL,
                GdLocalData.Escape(config.Id),
                GdLocalData.Escape(JsonTools.JsonSerializer(config)),
                TimeTools.GetCurrentTimestamp()));
        }
        public static void Query(Action<VellaTro.module.gdsyn.model.GdTrigger> action)
        {
            using (SQLiteDataReader reader = GdLocalData.Current.Query(QUERY_SQL))
            while (reader.Read())
            {
                action(JsonTools.JsonDeserialize<VellaTro.module.gdsyn.model.GdTrigger>(reader.GetString(1)));
            }

        }

        /// <summary>
        /// Takes the raw id rather than a trigger object.
        /// </summary>
        public static void Delete(string helperId)
        {
            GdLocalData.Current.Execute(String.Format(DEL_SQL, GdLocalData.Escape(helperId)));
        }
    }

    public class TradeSignalTable
    {
        /// <summary>
        /// The key is trading day, signal id and unit id, so the same signal can be stored once per
        /// unit on each trading day.
        /// </summary>
        public static string CREATE_SQL = @"CREATE TABLE IF NOT EXISTS TradeSignalTable2(unit_id VARCHAR(32), trading_day INT, trade_account VARCHAR(32), signal_id VARCHAR(32), content NTEXT, timestamp INT, PRIMARY KEY(trading_day, signal_id, unit_id))";
        /// <summary>
        /// Used by Query(int): rows from the given trading day onward, newest first by insert
        /// timestamp, at most 100.
        /// </summary>
        private static string QUERY_SQL = @"select signal_id, content, unit_id from TradeSignalTable2 where trading_day >= {0} order by timestamp desc limit 100";
        private static string INSERT_SQL = @"REPLACE into TradeSignalTable2(trading_day, trade_account, signal_id, content, timestamp, unit_id) values({0}, '{1}', '{2}', '{3}', {4}, '{5}')";

        /// <summary>
        /// trading_day is formatted as a bare number, and uId fills the last placeholder, unit_id.
        /// </summary>
        public static void Insert(string uId, TradeSignal tdSignal)
        {
            try
            {
                string sql = String.Format(INSERT_SQL,
                  tdSignal.TradingDay,
                  GdLocalData.Escape(tdSignal.SourceAccount),
                  GdLocalData.Escape(tdSignal.Id),
                  GdLocalData.Escape(JsonTools.JsonSerializer(tdSignal)),
                  TimeTools.GetCurrentTimestamp(),
                  GdLocalData.Escape(uId));

                GdLocalData.Current.Execute(sql);
            }catch(Exception e)
            {

                // Failures end here, and the caller receives no exception.
                var s = e.Message;
            }
        }

        public static void Query(Action<string, TradeSignal, string> action)
        {

          
            // Limits rows to the latest trading day stored in the table, not the current date:
            // with rows for days 5 and 6, only the day 6 rows are returned, at most 100 and newest
            // first.
            string sql = @"select signal_id, content, unit_id from TradeSignalTable2 where trading_day in (select MAX(trading_day) from TradeSignalTable2) order by timestamp desc limit 100";
            using (SQLiteDataReader reader = GdLocalData.Current.Query(sql))
            while (reader.Read())
            {
                // Columns come as signal_id, content, unit_id, which matches the callback's order
                // of signal id, signal, unit id.
                action(reader.GetString(0), JsonTools.JsonDeserialize<TradeSignal>(reader.GetString(1)), reader.GetString(2));
            }

        }

        /// <summary>
        /// The &gt;= also keeps later days: with tradingDay 5 and rows for days 4, 5 and 6, rows
        /// from 5 and 6 are mixed, and the 100 newest by timestamp are returned.
        /// </summary>
        public static void Query(int tradingDay, Action<string, TradeSignal, string> action)
        {
            string sql = String.Format(QUERY_SQL, tradingDay);
            using (SQLiteDataReader reader = GdLocalData.Current.Query(sql))
            while (reader.Read())
            {
                action(reader.GetString(0), JsonTools.JsonDeserialize<TradeSignal>(reader.GetString(1)), reader.GetString(2));
            }
        }
    }

    public class SignalOrderTable
    {
        /// <summary>
        /// The key is trading day, order id and trade account; unit_id and signal_id are plain
        /// columns, so the same order saved under another unit overwrites the row.
        /// </summary>
        public static string CREATE_SQL = @"CREATE TABLE IF NOT EXISTS SignalOrderTable2(unit_id VARCHAR(32), trading_day INT, trade_account VARCHAR(32), order_id VARCHAR(32), signal_id VARCHAR(32), content NTEXT, timestamp INT, PRIMARY KEY(trading_day, order_id, trade_account))";
        private static string QUERY_SQL = @"select order_id, signal_id, content, unit_id from SignalOrderTable2 where trading_day >= {0} order by timestamp desc limit 100";
        private static string INSERT_SQL = @"REPLACE into SignalOrderTable2(trading_day, trade_account, order_id, signal_id, content, timestamp, unit_id) values({0}, '{1}', '{2}', '{3}', '{4}', {5}, '{6}')";

        public static void Insert(string uId, SignalOrder order)
        {
            try
            {
                string sql = String.Format(INSERT_SQL,
                    order.TradingDay,
                    GdLocalData.Escape(order.TradeAccount),
                    GdLocalData.Escape(order.OrderId),
                    GdLocalData.Escape(order.SignalId),
                    GdLocalData.Escape(JsonTools.JsonSerializer(order)),
                    TimeTools.GetCurrentTimestamp(),
                    GdLocalData.Escape(uId));
                GdLocalData.Current.Execute(sql);
            }
            catch (Exception e)
            {

                var s = e.Message;
            }
        }

        public static void Query(Action<string, SignalOrder, string> action)
        {
            string sql = @"select order_id, signal_id, content, unit_id from SignalOrderTable2 where trading_day in (select MAX(trading_day) from SignalOrderTable2) order by timestamp desc limit 100";
            using (SQLiteDataReader reader = GdLocalData.Current.Query(sql))
            while (reader.Read())
            {
                // content is column 2 because signal_id takes column 1; the callback gets order
                // id, order and unit id, and signal_id is not passed on.
                action(reader.GetString(0), JsonTools.JsonDeserialize<SignalOrder>(reader.GetString(2)), reader.GetString(3));
            }

        }

        public static void Query(int tradingDay, Action<string, SignalOrder, string> action)
        {
            string sql = String.Format(QUERY_SQL, tradingDay);
            using (SQLiteDataReader reader = GdLocalData.Current.Query(sql))
            while (reader.Read())
            {
                action(reader.GetString(0), JsonTools.JsonDeserialize<SignalOrder>(reader.GetString(2)), reader.GetString(3));
            }
        }


    }

    public class SyncPositionConfigTable
    {
        /// <summary>
        /// Same layout as LocalGdConfigTable, but keyed on the master and sync accounts.
        /// </summary>
        public static string CREATE_SQL = @"CREATE TABLE IF NOT EXISTS SyncPositionConfigTable(master_account VARCHAR(32), sync_account VARCHAR(32), content NTEXT, timestamp INT, PRIMARY KEY(master_account, sync_account))";

        private static string QUERY_SQL = @"select master_account, sync_account, content from SyncPositionConfigTable";
        private static string INSERT_SQL = @"REPLACE into SyncPositionConfigTable(master_account, sync_account, content, timestamp) values('{0}', '{1}', '{2}', {3})";
        private static string DEL_SQL = @"delete from SyncPositionConfigTable where master_account='{0}' and sync_account='{1}'";

        public static void Insert(VellaTro.module.gdsyn.model.SyncPositionConfig config)
        {
            // Serializes with Newtonsoft.Json's JsonConvert, and Query reads with the same
            // library, so the write and read sides stay matched.
            GdLocalData.Current.Execute(String.Format(INSERT_SQL,
                GdLocalData.Escape(config.MasterAccountID),
                GdLocalData.Escape(config.SyncAccountID),
                GdLocalData.Escape(Newtonsoft.Json.JsonConvert.SerializeObject(config)),
                TimeTools.GetCurrentTimestamp()));
        }
        public static void Query(Action<VellaTro.module.gdsyn.model.SyncPositionConfig> action)
        {
            using (SQLiteDataReader reader = GdLocalData.Current.Query(QUERY_SQL))
            while (reader.Read())
            {
                action(Newtonsoft.Json.JsonConvert.DeserializeObject<VellaTro.module.gdsyn.model.SyncPositionConfig>(reader.GetString(2)));
            }

        }

        public static void Delete(VellaTro.module.gdsyn.model.SyncPositionConfig config)
        {
            GdLocalData.Current.Execute(String.Format(DEL_SQL, GdLocalData.Escape(config.MasterAccountID), GdLocalData.Escape(config.SyncAccountID)));
        }

        
    }
}
