// Stand-in for the SQL client library (not the real one): SqlClient, one SQLite database opened
// through Microsoft.Data.Sqlite. Init(dataPath, dbName) opens the file "<dataPath>/<dbName>.db".
// Every command, sync or async, runs in the order it was issued on one queue, so a read sees the
// writes issued before it; DoCommandSync waits for its turn, DoCommandAsync returns a Task.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace ObnoBex
{
    public sealed class SqlClient
    {
        /// <summary>
        /// Database name used when Init is given an empty one.
        /// </summary>
        private const string DefaultDbName = "SqlClient";

        private static readonly SqlClient _instance = new SqlClient();
        public static SqlClient Instance
        {
            get { return _instance; }
        }

        private readonly object _gate = new object();
        private Task _last = Task.CompletedTask;
        private SqliteConnection _connection;

        private SqlClient()
        {
        }

        #region 连接
        /// <summary>
        /// Opens the database under dataPath; if one is already open it stays in use.
        /// </summary>
        public void Init(string dataPath, string dbName)
        {
            Run(() =>
            {
                if (_connection == null)
                {
                    Open(dataPath, dbName);
                }
                return null;
            });
        }

        /// <summary>
        /// Closes the open database, after the commands issued before, and opens the one under dataPath.
        /// </summary>
        public void ReInit(string dataPath, string dbName)
        {
            Run(() =>
            {
                CloseNow();
                Open(dataPath, dbName);
                return null;
            });
        }

        internal void Close()
        {
            Run(() =>
            {
                CloseNow();
                return null;
            });
        }

        public void CloseConnection()
        {
            Close();
        }

        private void Open(string dataPath, string dbName)
        {
            string file = Path.Combine(dataPath, (string.IsNullOrEmpty(dbName) ? DefaultDbName : dbName) + ".db");
            // No pooling, so Close really lets go of the file.
            var builder = new SqliteConnectionStringBuilder { DataSource = file, Pooling = false };
            var connection = new SqliteConnection(builder.ToString());
            connection.Open();
            _connection = connection;
        }

        private void CloseNow()
        {
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }
        #endregion

        #region 命令
        public SqlCommand CreateTable<T>()
        {
            return new SqlCommand(this, SqlCommand.Kind.CreateTable, typeof(T));
        }

        public SqlCommand Insert(object row)
        {
            return new SqlCommand(this, SqlCommand.Kind.Insert, row.GetType(), row);
        }

        public SqlCommand Update<T>()
        {
            return new SqlCommand(this, SqlCommand.Kind.Update, typeof(T));
        }

        public SqlCommand Delete<T>()
        {
            return new SqlCommand(this, SqlCommand.Kind.Delete, typeof(T));
        }

        /// <summary>
        /// A select whose table is given later, by DoRead&lt;T&gt;.
        /// </summary>
        public SqlCommand Select()
        {
            return new SqlCommand(this, SqlCommand.Kind.Select, null);
        }

        public SqlCommand Select<T>()
        {
            return new SqlCommand(this, SqlCommand.Kind.Select, typeof(T));
        }
        #endregion

        #region 执行
        /// <summary>
        /// Queues the work after every command issued before it.
        /// </summary>
        internal Task<SqlResult> Enqueue(Func<SqlResult> work)
        {
            lock (_gate)
            {
                var task = _last.ContinueWith(previous => work(), CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
                _last = task;
                return task;
            }
        }

        internal SqlResult Run(Func<SqlResult> work)
        {
            return Enqueue(work).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Runs one command on the open database; values are bound as $p0, $p1, ...
        /// </summary>
        internal SqlResult Execute(string sql, List<object> values)
        {
            if (_connection == null)
            {
                throw new InvalidOperationException("SqlClient: no database is open, call Init first");
            }
            using (var command = _connection.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; i < values.Count; i++)
                {
                    command.Parameters.AddWithValue("$p" + i, values[i] ?? DBNull.Value);
                }
                using (var reader = command.ExecuteReader())
                {
                    return new SqlResult(reader);
                }
            }
        }
        #endregion
    }
}
