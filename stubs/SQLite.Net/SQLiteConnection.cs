// Stand-in for SQLite.Net-PCL's SQLiteConnection: not served by NuGet here. It keeps the tables in a
// real SQLite file through Microsoft.Data.Sqlite. A class is a table of the same name, its public
// read/write properties of simple types are the columns, DateTime is stored as ticks (an integer),
// as SQLite.Net-PCL did by default, and "?" in raw SQL takes the arguments in order.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Data.Sqlite;
using SQLite.Net.Attributes;
using SQLite.Net.Interop;

namespace SQLite.Net
{
    public class SQLiteConnection
    {
        readonly SqliteConnection connection;

        /// <summary>
        /// The platform argument is ignored here, while SQLite.Net-PCL uses it for its native
        /// SQLite calls.
        /// </summary>
        public SQLiteConnection(ISQLitePlatform platform, string databasePath)
        {
            var builder = new SqliteConnectionStringBuilder { DataSource = databasePath };
            connection = new SqliteConnection(builder.ToString());
            connection.Open();
        }

        public int CreateTable<T>()
        {
            var map = TableMapping.Get(typeof(T));
            var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var command = CreateCommand("pragma table_info(" + Quote(map.TableName) + ")"))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    existing.Add(reader.GetString(1));
                }
            }

            if (existing.Count == 0)
            {
                var columns = map.Columns.Select(c => ColumnDeclaration(map, c));
                return Execute("create table if not exists " + Quote(map.TableName) + " (" + string.Join(", ", columns) + ")");
            }

            foreach (var column in map.Columns.Where(c => !existing.Contains(c.Name)))
            {
                Execute("alter table " + Quote(map.TableName) + " add column " + ColumnDeclaration(map, column));
            }
            return 0;
        }

        public int DropTable<T>()
        {
            return Execute("drop table if exists " + Quote(TableMapping.Get(typeof(T)).TableName));
        }

        /// <summary>
        /// This stub's query can only be enumerated, and it reads the whole table; SQLite.Net-PCL's
        /// TableQuery also offers Where, OrderBy, Take and the like, and turns them into SQL.
        /// </summary>
        public TableQuery<T> Table<T>() where T : new()
        {
            return new TableQuery<T>(this);
        }

        public List<T> Query<T>(string query, params object[] args) where T : new()
        {
            var map = TableMapping.Get(typeof(T));
            var result = new List<T>();
            using (var command = CreateCommand(query, args))
            using (var reader = command.ExecuteReader())
            {
                var properties = new PropertyInfo[reader.FieldCount];
                for (var i = 0; i < properties.Length; i++)
                {
                    properties[i] = map.FindColumn(reader.GetName(i));
                }
                while (reader.Read())
                {
                    var item = new T();
                    for (var i = 0; i < properties.Length; i++)
                    {
                        if (properties[i] != null && !reader.IsDBNull(i))
                        {
                            properties[i].SetValue(item, ReadValue(reader, i, properties[i].PropertyType));
                        }
                    }
                    result.Add(item);
                }
            }
            return result;
        }

        public int Insert(object obj)
        {
            if (obj == null)
            {
                return 0;
            }
            var map = TableMapping.Get(obj.GetType());
            var columns = map.Columns.Where(c => !(c == map.PK && map.AutoIncrement)).ToList();
            var sql = columns.Count == 0
                ? "insert into " + Quote(map.TableName) + " default values"
                : "insert into " + Quote(map.TableName) + " (" + string.Join(", ", columns.Select(c => Quote(c.Name))) + ") values (" + string.Join(", ", columns.Select(c => "?")) + ")";
            var count = Execute(sql, columns.Select(c => c.GetValue(obj)).ToArray());

            if (map.PK != null && map.AutoIncrement)
            {
                using (var command = CreateCommand("select last_insert_rowid()"))
                {
                    var id = (long)command.ExecuteScalar();
                    var keyType = Nullable.GetUnderlyingType(map.PK.PropertyType) ?? map.PK.PropertyType;
                    map.PK.SetValue(obj, Convert.ChangeType(id, keyType));
                }
            }
            return count;
        }

        public int Update(object obj)
        {
            if (obj == null)
            {
                return 0;
            }
            var map = TableMapping.Get(obj.GetType());
            var columns = map.Columns.Where(c => c != map.PrimaryKey()).ToList();
            if (columns.Count == 0)
            {
                return 0;
            }
            var sql = "update " + Quote(map.TableName) + " set " + string.Join(", ", columns.Select(c => Quote(c.Name) + " = ?")) + " where " + Quote(map.PK.Name) + " = ?";
            var args = columns.Select(c => c.GetValue(obj)).Concat(new[] { map.PK.GetValue(obj) }).ToArray();
            return Execute(sql, args);
        }

        public int Delete(object objectToDelete)
        {
            var map = TableMapping.Get(objectToDelete.GetType());
            return Execute("delete from " + Quote(map.TableName) + " where " + Quote(map.PrimaryKey().Name) + " = ?", map.PK.GetValue(objectToDelete));
        }

        /// <summary>
        /// This stub uses a plain "begin immediate", so a call made inside another transaction
        /// fails; SQLite.Net-PCL uses savepoints and allows nesting.
        /// </summary>
        public void RunInTransaction(Action action)
        {
            Execute("begin immediate");
            try
            {
                action();
                Execute("commit");
            }
            catch
            {
                Execute("rollback");
                throw;
            }
        }

        internal int Execute(string sql, params object[] args)
        {
            using (var command = CreateCommand(sql, args))
            {
                return command.ExecuteNonQuery();
            }
        }

        SqliteCommand CreateCommand(string sql, params object[] args)
        {
            // Each "?" outside a quoted literal becomes a named parameter, given the next argument.
            var text = new StringBuilder();
            var count = 0;
            char quote = '\0';
            foreach (var c in sql)
            {
                if (quote != '\0')
                {
                    if (c == quote) { quote = '\0'; }
                    text.Append(c);
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                    text.Append(c);
                }
                else if (c == '?')
                {
                    text.Append("@p" + count++);
                }
                else
                {
                    text.Append(c);
                }
            }

            var command = connection.CreateCommand();
            command.CommandText = text.ToString();
            for (var i = 0; i < (args == null ? 0 : args.Length); i++)
            {
                command.Parameters.AddWithValue("@p" + i, ToDatabase(args[i]));
            }
            return command;
        }

        static object ToDatabase(object value)
        {
            if (value == null) { return DBNull.Value; }
            if (value is DateTime) { return ((DateTime)value).Ticks; }
            if (value is bool) { return (bool)value ? 1L : 0L; }
            if (value is Enum) { return Convert.ToInt64(value); }
            if (value is decimal) { return (double)(decimal)value; }
            return value;
        }

        static object ReadValue(SqliteDataReader reader, int i, Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t == typeof(string)) { return reader.GetString(i); }
            if (t == typeof(int)) { return unchecked((int)reader.GetInt64(i)); }
            if (t == typeof(long)) { return reader.GetInt64(i); }
            if (t == typeof(bool)) { return reader.GetInt64(i) != 0; }
            if (t == typeof(double)) { return reader.GetDouble(i); }
            if (t == typeof(float)) { return (float)reader.GetDouble(i); }
            if (t == typeof(decimal)) { return (decimal)reader.GetDouble(i); }
            if (t == typeof(DateTime)) { return new DateTime(reader.GetInt64(i)); }
            return Enum.ToObject(t, reader.GetInt64(i));
        }

        static string ColumnDeclaration(TableMapping map, PropertyInfo column)
        {
            var declaration = Quote(column.Name) + " " + TableMapping.SqlType(column.PropertyType);
            if (column == map.PK)
            {
                declaration += map.AutoIncrement ? " primary key autoincrement" : " primary key";
            }
            return declaration;
        }

        static string Quote(string name)
        {
            return "\"" + name + "\"";
        }
    }

    public class TableQuery<T> : IEnumerable<T> where T : new()
    {
        readonly SQLiteConnection connection;

        internal TableQuery(SQLiteConnection connection)
        {
            this.connection = connection;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return connection.Query<T>("select * from \"" + TableMapping.Get(typeof(T)).TableName + "\"").GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    // Which properties of a class are columns, and which one is the primary key.
    internal class TableMapping
    {
        static readonly ConcurrentDictionary<Type, TableMapping> mappings = new ConcurrentDictionary<Type, TableMapping>();

        public string TableName;
        public List<PropertyInfo> Columns;
        public PropertyInfo PK;
        public bool AutoIncrement;
        Dictionary<string, PropertyInfo> byName;

        public static TableMapping Get(Type type)
        {
            return mappings.GetOrAdd(type, t =>
            {
                var map = new TableMapping { TableName = t.Name };
                // Here every public read/write property of a type that SqlType knows becomes a
                // column, and the Ignore, Column and Table attributes that SQLite.Net-PCL honours
                // are not read.
                map.Columns = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.GetGetMethod() != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                    .Where(p => SqlType(p.PropertyType) != null)
                    .ToList();
                map.PK = map.Columns.FirstOrDefault(p => p.IsDefined(typeof(PrimaryKeyAttribute), true));
                map.AutoIncrement = map.PK != null && map.PK.IsDefined(typeof(AutoIncrementAttribute), true);
                map.byName = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);
                foreach (var column in map.Columns)
                {
                    map.byName[column.Name] = column;
                }
                return map;
            });
        }

        public PropertyInfo FindColumn(string name)
        {
            PropertyInfo column;
            byName.TryGetValue(name, out column);
            return column;
        }

        public PropertyInfo PrimaryKey()
        {
            if (PK == null)
            {
                throw new NotSupportedException("Cannot update or delete " + TableName + ": it has no PrimaryKey");
            }
            return PK;
        }

        /// <summary>
        /// In this stub, types not listed give null and are left out of the table; SQLite.Net-PCL
        /// also stores other types, such as byte[] as blob and Guid as text.
        /// </summary>
        public static string SqlType(Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t == typeof(int) || t == typeof(bool) || t.IsEnum) { return "integer"; }
            if (t == typeof(long) || t == typeof(DateTime)) { return "bigint"; }
            if (t == typeof(double) || t == typeof(float) || t == typeof(decimal)) { return "float"; }
            if (t == typeof(string)) { return "varchar"; }
            return null;
        }
    }
}
