/*
 * Base of the local SQLite store (System.Data.SQLite): opens one database file in a given folder
 * and runs the SQL that the table classes in GdTable.cs build. Inserts come from worker threads and
 * timers as well as the main thread, so every use of the connection is serialised by one lock.
 */
using System;
using System.Data.SQLite;
using System.IO;

namespace VellaTro.gdsyn.model
{
    public class DBase
    {
        private readonly object m_lock = new object();
        private SQLiteConnection m_conn = null;

        /// <summary>
        /// Creates the folder when missing and opens (or creates) the file dbName inside it.
        /// </summary>
        public void CreateDatabaseConnection(string dir, string dbName)
        {
            lock (m_lock)
            {
                if (m_conn != null)
                {
                    m_conn.Close();
                    m_conn = null;
                }
                Directory.CreateDirectory(dir);
                var builder = new SQLiteConnectionStringBuilder();
                builder.DataSource = Path.Combine(dir, dbName);
                m_conn = new SQLiteConnection(builder.ConnectionString);
                m_conn.Open();
            }
        }

        public int Execute(string sql)
        {
            lock (m_lock)
            {
                using (SQLiteCommand cmd = new SQLiteCommand(sql, m_conn))
                {
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        public SQLiteDataReader Query(string sql)
        {
            lock (m_lock)
            {
                SQLiteCommand cmd = new SQLiteCommand(sql, m_conn);
                return cmd.ExecuteReader();
            }
        }
    }
}
