// Stand-in for the SQL client library (not the real one): the rows that a command returned, read
// into mapped objects by Fetch and Element.
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace ObnoBex
{
    public sealed class SqlResult
    {
        private readonly string[] _names;
        private readonly List<object[]> _rows = new List<object[]>();

        internal SqlResult(SqliteDataReader reader)
        {
            _names = new string[reader.FieldCount];
            for (int i = 0; i < _names.Length; i++)
            {
                _names[i] = reader.GetName(i);
            }
            while (reader.Read())
            {
                object[] row = new object[_names.Length];
                reader.GetValues(row);
                _rows.Add(row);
            }
        }

        /// <summary>
        /// Adds every row to the list.
        /// </summary>
        public void Fetch<T>(List<T> list) where T : new()
        {
            TableMap map = TableMap.Of(typeof(T));
            for (int i = 0; i < _rows.Count; i++)
            {
                list.Add(ToObject<T>(map, _rows[i]));
            }
        }

        /// <summary>
        /// The row at index; throws ArgumentOutOfRangeException if there is none.
        /// </summary>
        public T Element<T>(int index) where T : new()
        {
            return ToObject<T>(TableMap.Of(typeof(T)), _rows[index]);
        }

        private T ToObject<T>(TableMap map, object[] row) where T : new()
        {
            T item = new T();
            for (int i = 0; i < _names.Length; i++)
            {
                var property = map.Find(_names[i]);
                if (property != null && row[i] != DBNull.Value)
                {
                    property.SetValue(item, TableMap.FromSql(row[i], property.PropertyType));
                }
            }
            return item;
        }
    }
}
