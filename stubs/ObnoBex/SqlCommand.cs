// Stand-in for the SQL client library (not the real one): a command built on SqlClient and then run.
// Where and SetParamValue take SQL text from the caller and use it as given; the values of an
// inserted row are bound as parameters.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObnoBex
{
    public sealed class SqlCommand
    {
        internal enum Kind
        {
            CreateTable,
            Insert,
            Update,
            Delete,
            Select,
        }

        private readonly SqlClient _client;
        private readonly Kind _kind;
        private Type _type;
        private readonly object _row;
        private string _set;
        private string _where;

        internal SqlCommand(SqlClient client, Kind kind, Type type, object row = null)
        {
            _client = client;
            _kind = kind;
            _type = type;
            _row = row;
        }

        /// <summary>
        /// The SET list of an Update, e.g. "version='2', file_path='a'".
        /// </summary>
        public SqlCommand SetParamValue(string setList)
        {
            _set = setList;
            return this;
        }

        /// <summary>
        /// The condition, without the word WHERE.
        /// </summary>
        public SqlCommand Where(string condition)
        {
            _where = condition;
            return this;
        }

        public SqlResult DoCommandSync()
        {
            List<object> values = new List<object>();
            string sql = Build(values);
            return _client.Run(() => _client.Execute(sql, values));
        }

        /// <summary>
        /// Queues the command and returns at once; the Task ends with its result or its error.
        /// </summary>
        public Task<SqlResult> DoCommandAsync()
        {
            List<object> values = new List<object>();
            string sql = Build(values);
            return _client.Enqueue(() => _client.Execute(sql, values));
        }

        /// <summary>
        /// Runs a select on T's table and returns its rows.
        /// </summary>
        public List<T> DoRead<T>() where T : new()
        {
            if (_type == null)
            {
                _type = typeof(T);
            }
            List<T> rows = new List<T>();
            DoCommandSync().Fetch(rows);
            return rows;
        }

        /// <summary>
        /// The SQL text, built when the command is issued: an inserted row's values are read then.
        /// </summary>
        private string Build(List<object> values)
        {
            if (_type == null)
            {
                throw new InvalidOperationException("SqlClient: the command has no table");
            }
            TableMap map = TableMap.Of(_type);
            string table = TableMap.Quote(map.Table);
            List<string> names = new List<string>();
            string sql;
            switch (_kind)
            {
                case Kind.CreateTable:
                    foreach (var column in map.Columns)
                    {
                        names.Add(TableMap.Quote(column.Key) + " " + TableMap.SqlType(column.Value.PropertyType));
                    }
                    sql = "CREATE TABLE IF NOT EXISTS " + table + " (" + string.Join(", ", names) + ")";
                    break;
                case Kind.Insert:
                    List<string> marks = new List<string>();
                    foreach (var column in map.Columns)
                    {
                        names.Add(TableMap.Quote(column.Key));
                        marks.Add("$p" + values.Count);
                        values.Add(column.Value.GetValue(_row));
                    }
                    sql = "INSERT INTO " + table + " (" + string.Join(", ", names) + ") VALUES (" + string.Join(", ", marks) + ")";
                    break;
                case Kind.Update:
                    sql = "UPDATE " + table + " SET " + _set;
                    break;
                case Kind.Delete:
                    sql = "DELETE FROM " + table;
                    break;
                default:
                    sql = "SELECT * FROM " + table;
                    break;
            }
            if (!string.IsNullOrEmpty(_where))
            {
                sql += " WHERE " + _where;
            }
            return sql;
        }
    }
}
