// Stand-in for the SQL client library (not the real one): the [Table] and [Column] mapping. A class
// names its table with [Table]; each property marked [Column] is one column of that name. Members
// without [Column] are not stored.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace ObnoBex
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute : Attribute
    {
        internal string Name { get; private set; }

        public TableAttribute(string name)
        {
            Name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ColumnAttribute : Attribute
    {
        internal string Name { get; private set; }

        public ColumnAttribute(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// The table and columns of a mapped class, read from its attributes.
    /// </summary>
    internal sealed class TableMap
    {
        public string Table;
        public List<KeyValuePair<string, PropertyInfo>> Columns = new List<KeyValuePair<string, PropertyInfo>>();

        public static TableMap Of(Type type)
        {
            var table = type.GetCustomAttribute<TableAttribute>();
            var map = new TableMap { Table = table != null ? table.Name : type.Name };
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var column = property.GetCustomAttribute<ColumnAttribute>();
                if (column != null)
                {
                    map.Columns.Add(new KeyValuePair<string, PropertyInfo>(column.Name, property));
                }
            }
            return map;
        }

        public PropertyInfo Find(string column)
        {
            foreach (var pair in Columns)
            {
                // SQLite names are not case sensitive.
                if (string.Equals(pair.Key, column, StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Bools and whole numbers are stored as INTEGER, so "isLocal='1'" compares as a number;
        /// text and times are TEXT.
        /// </summary>
        public static string SqlType(Type type)
        {
            if (type == typeof(bool) || type == typeof(int) || type == typeof(long))
            {
                return "INTEGER";
            }
            if (type == typeof(float) || type == typeof(double))
            {
                return "REAL";
            }
            return "TEXT";
        }

        public static object FromSql(object value, Type type)
        {
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
