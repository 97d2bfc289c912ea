// Replacement of iBoxDB (iBoxDB.LocalServer), which NuGet does not serve: only the members the SDK calls.
// A database number keeps its tables in one file under the root folder: a journal of the rows put (an
// entity's public fields), the keys deleted and the ids given, read back when that number is opened again.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace iBoxDB.LocalServer
{
    public class DB
    {
        private static readonly HashSet<string> opened = new HashSet<string>();
        private static string rootPath = "";
        private readonly string path;
        private readonly DatabaseConfig config = new DatabaseConfig();
        private AutoBox box;

        public DB(long dbNumber)
        {
            path = Path.GetFullPath(Path.Combine(rootPath, "db" + dbNumber + ".box"));
        }

        public static void Root(string path)
        {
            Directory.CreateDirectory(path);
            rootPath = path;
        }

        public DatabaseConfig GetConfig()
        {
            return config;
        }

        public AutoBox Open()
        {
            lock (opened)
            {
                if (!opened.Add(path))
                {
                    throw new InvalidOperationException("Database is open already: " + path);
                }
            }
            box = new AutoBox(path, config.tables);
            return box;
        }

        public void Close()
        {
            if (box == null) return;
            box.closed = true;
            box = null;
            lock (opened)
            {
                opened.Remove(path);
            }
        }
    }

    public class DatabaseConfig
    {
        internal readonly Dictionary<string, Table> tables = new Dictionary<string, Table>();

        public DatabaseConfig EnsureTable<T>(string tableName, params string[] keys)
        {
            // Only the first key name is used, so each table has a one-field key; iBoxDB takes
            // further names as parts of a composite key.
            tables[tableName] = new Table(typeof(T), typeof(T).GetField(keys[0]));
            return this;
        }
    }

    internal class Table
    {
        internal readonly Type type;
        internal readonly FieldInfo key;
        internal readonly SortedDictionary<object, string> rows = new SortedDictionary<object, string>();

        internal Table(Type type, FieldInfo key)
        {
            this.type = type;
            this.key = key;
        }

        internal object KeyOf(string row)
        {
            return key.GetValue(JsonSerializer.Deserialize(row, type, AutoBox.options));
        }
    }

    public class AutoBox
    {
        internal static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        private readonly string path;
        private readonly Dictionary<string, Table> tables;
        private long lastId;
        internal bool closed;

        internal AutoBox(string path, Dictionary<string, Table> tables)
        {
            this.path = path;
            this.tables = tables;
            foreach (Table table in tables.Values)
            {
                table.rows.Clear();
            }
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split('\t', 3);
                if (parts[0] == "id")
                {
                    lastId = long.Parse(parts[1]);
                }
                else if (tables.TryGetValue(parts[1], out Table table))
                {
                    if (parts[0] == "put")
                    {
                        table.rows[table.KeyOf(parts[2])] = parts[2];
                    }
                    else
                    {
                        table.rows.Remove(JsonSerializer.Deserialize(parts[2], table.key.FieldType));
                    }
                }
            }
        }

        private void CheckOpen()
        {
            if (closed)
            {
                throw new InvalidOperationException("Database is closed: " + path);
            }
        }

        private Table TableOf(string tableName)
        {
            CheckOpen();
            return tables[tableName];
        }

        private void Write(params string[] parts)
        {
            File.AppendAllText(path, string.Join("\t", parts) + "\n");
        }

        private bool Put(string tableName, object obj, bool exists)
        {
            Table table = TableOf(tableName);
            object key = table.key.GetValue(obj);
            if (table.rows.ContainsKey(key) != exists) return false;
            string row = JsonSerializer.Serialize(obj, table.type, options);
            table.rows[key] = row;
            Write("put", tableName, row);
            return true;
        }

        public bool Insert(string tableName, object obj)
        {
            return Put(tableName, obj, false);
        }

        public bool Update(string tableName, object obj)
        {
            return Put(tableName, obj, true);
        }

        public bool Delete(string tableName, params object[] key)
        {
            Table table = TableOf(tableName);
            // Only key[0] is read, to match the one-field key. It is converted to the key field's
            // type, so an int finds a long key.
            object value = Convert.ChangeType(key[0], table.key.FieldType);
            if (!table.rows.Remove(value)) return false;
            Write("delete", tableName, JsonSerializer.Serialize(value));
            return true;
        }

        // Takes "from Table": every row of that table, in key order.
        public List<T> Select<T>(string sql)
        {
            Table table = TableOf(sql.Trim().Substring("from ".Length).Trim());
            List<T> result = new List<T>();
            foreach (string row in table.rows.Values)
            {
                result.Add(JsonSerializer.Deserialize<T>(row, options));
            }
            return result;
        }

        public long NewId()
        {
            CheckOpen();
            lastId++;
            Write("id", lastId.ToString());
            return lastId;
        }
    }
}
