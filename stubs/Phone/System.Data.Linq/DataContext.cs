// Stand-in for LINQ to SQL on the phone (System.Data.Linq): the database is a JSON file in the isolated
// store named after the connection string's data source ("isostore:/X.sdf" or
// "Data Source=isostore:/X.sdf" -> "X.sdf"), holding one array per [Table] class (by class name) of
// rows, each row an object of its [Column] properties. A Table<T> is an IQueryable<T> over the rows
// read from that file (the same objects every time, so edits to them are saved by the next
// SubmitChanges); inserts and deletes wait for SubmitChanges, which writes the file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace System.Data.Linq
{
    public class DataContext : IDisposable
    {
        private readonly string fileName;

        private readonly Dictionary<Type, ITable> tables = new Dictionary<Type, ITable>();

        public DataContext(string fileOrConnection)
        {
            fileName = FileNameOf(fileOrConnection);

            // The context's Table<T> fields are its tables.
            for (Type type = GetType(); type != typeof(DataContext); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(Table<>))
                    {
                        field.SetValue(this, Table(field.FieldType.GetGenericArguments()[0]));
                    }
                }
            }
        }

        public bool DatabaseExists()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.FileExists(fileName);
            }
        }

        public void CreateDatabase()
        {
            lock (tables)
            {
                if (DatabaseExists())
                {
                    throw new InvalidOperationException("The database " + fileName + " already exists.");
                }

                foreach (ITable table in tables.Values)
                {
                    table.Load(new JsonArray());
                }

                Write(new JsonObject());
            }
        }

        public Table<TEntity> GetTable<TEntity>() where TEntity : class
        {
            return (Table<TEntity>)Table(typeof(TEntity));
        }

        /// <summary>Deletes the rows waiting for deletion, adds the rows waiting for insertion and writes
        /// every table read so far. Nothing changes when a rule fails.</summary>
        public void SubmitChanges()
        {
            lock (tables)
            {
                foreach (ITable table in tables.Values)
                {
                    EnsureLoaded(table);
                }

                foreach (ITable table in tables.Values)
                {
                    table.Check();
                }

                JsonObject database = Read();
                foreach (ITable table in tables.Values)
                {
                    table.Apply();
                    database[table.Name] = table.Save();
                }

                Write(database);
            }
        }

        /// <summary>
        /// Does nothing here. LINQ to SQL's Dispose releases the context's connection, and later
        /// calls on that context throw ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
        }

        internal void EnsureLoaded(ITable table)
        {
            lock (tables)
            {
                if (!DatabaseExists())
                {
                    // A database deleted from the store takes its rows along.
                    foreach (ITable each in tables.Values)
                    {
                        each.Unload();
                    }

                    throw new InvalidOperationException("The database " + fileName + " does not exist.");
                }

                if (!table.IsLoaded)
                {
                    table.Load(Read()[table.Name] as JsonArray ?? new JsonArray());
                }
            }
        }

        private ITable Table(Type entityType)
        {
            lock (tables)
            {
                ITable table;
                if (!tables.TryGetValue(entityType, out table))
                {
                    table = (ITable)Activator.CreateInstance(typeof(Table<>).MakeGenericType(entityType), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this }, null);
                    tables.Add(entityType, table);
                }

                return table;
            }
        }

        private JsonObject Read()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var reader = new StreamReader(store.OpenFile(fileName, FileMode.Open, FileAccess.Read)))
            {
                return (JsonObject)JsonNode.Parse(reader.ReadToEnd());
            }
        }

        private void Write(JsonObject database)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.CreateFile(fileName)))
            {
                writer.Write(database.ToJsonString());
            }
        }

        private static string FileNameOf(string fileOrConnection)
        {
            string source = fileOrConnection;
            foreach (string part in fileOrConnection.Split(';'))
            {
                int equals = part.IndexOf('=');
                if (equals > 0 && part.Substring(0, equals).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                {
                    source = part.Substring(equals + 1);
                }
            }

            source = source.Trim();
            if (source.StartsWith("isostore:", StringComparison.OrdinalIgnoreCase))
            {
                source = source.Substring("isostore:".Length);
            }

            return source.TrimStart('/', '\\');
        }
    }

    internal interface ITable
    {
        string Name { get; }

        bool IsLoaded { get; }

        void Load(JsonArray rows);

        void Unload();

        void Check();

        void Apply();

        JsonArray Save();
    }

    public sealed class Table<TEntity> : IQueryable<TEntity>, ITable where TEntity : class
    {
        /// <summary>
        /// Only public properties marked [Column] are mapped here. LINQ to SQL also maps fields
        /// that carry [Column].
        /// </summary>
        private static readonly List<KeyValuePair<PropertyInfo, ColumnAttribute>> Columns = typeof(TEntity).GetProperties()
            .Select(property => new KeyValuePair<PropertyInfo, ColumnAttribute>(property, property.GetCustomAttribute<ColumnAttribute>()))
            .Where(column => column.Value != null)
            .ToList();

        private readonly DataContext context;

        private readonly List<TEntity> rows = new List<TEntity>();

        private readonly List<TEntity> inserts = new List<TEntity>();

        private readonly List<TEntity> deletes = new List<TEntity>();

        /// <summary>LINQ over the rows as they are when a query runs.</summary>
        private readonly EnumerableQuery<TEntity> query;

        private bool loaded;

        internal Table(DataContext context)
        {
            this.context = context;
            // Queries run as LINQ to objects over the in-memory rows, so any .NET method works
            // inside them. LINQ to SQL translates queries to SQL and throws NotSupportedException
            // for a method it cannot translate.
            query = new EnumerableQuery<TEntity>(Rows());
        }

        public Type ElementType
        {
            get { return typeof(TEntity); }
        }

        public Expression Expression
        {
            get { return ((IQueryable)query).Expression; }
        }

        public IQueryProvider Provider
        {
            get { return ((IQueryable)query).Provider; }
        }

        string ITable.Name
        {
            get { return typeof(TEntity).Name; }
        }

        bool ITable.IsLoaded
        {
            get { return loaded; }
        }

        public void InsertOnSubmit(TEntity entity)
        {
            lock (rows)
            {
                inserts.Add(entity);
            }
        }

        public void InsertAllOnSubmit(IEnumerable<TEntity> entities)
        {
            foreach (TEntity entity in entities)
            {
                InsertOnSubmit(entity);
            }
        }

        public void DeleteOnSubmit(TEntity entity)
        {
            // Any object is queued, including one never read from this table. Because Remaining
            // matches by primary key, such an object still deletes the stored row with its key.
            // LINQ to SQL throws for an entity that is not attached.
            lock (rows)
            {
                deletes.Add(entity);
            }
        }

        public void DeleteAllOnSubmit(IEnumerable<TEntity> entities)
        {
            foreach (TEntity entity in entities)
            {
                DeleteOnSubmit(entity);
            }
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            context.EnsureLoaded(this);
            lock (rows)
            {
                return rows.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private IEnumerable<TEntity> Rows()
        {
            using (IEnumerator<TEntity> each = GetEnumerator())
            {
                while (each.MoveNext())
                {
                    yield return each.Current;
                }
            }
        }

        void ITable.Load(JsonArray stored)
        {
            lock (rows)
            {
                rows.Clear();
                foreach (JsonObject row in stored.OfType<JsonObject>())
                {
                    var entity = Activator.CreateInstance<TEntity>();
                    foreach (KeyValuePair<PropertyInfo, ColumnAttribute> column in Columns)
                    {
                        JsonNode value;
                        if (row.TryGetPropertyValue(column.Key.Name, out value))
                        {
                            column.Key.SetValue(entity, value == null ? null : value.Deserialize(column.Key.PropertyType));
                        }
                    }

                    rows.Add(entity);
                }

                loaded = true;
            }
        }

        void ITable.Unload()
        {
            lock (rows)
            {
                rows.Clear();
                loaded = false;
            }
        }

        /// <summary>Throws when the rows after this submit would break a column's rule: two rows with
        /// one primary key, or a null in a column that cannot be null.</summary>
        void ITable.Check()
        {
            lock (rows)
            {
                var keys = new HashSet<object>(Remaining().Select(Key));
                foreach (TEntity entity in inserts)
                {
                    foreach (KeyValuePair<PropertyInfo, ColumnAttribute> column in Columns)
                    {
                        if (!column.Value.CanBeNull && column.Key.GetValue(entity) == null)
                        {
                            throw new InvalidOperationException("The column " + column.Key.Name + " of " + typeof(TEntity).Name + " cannot be null.");
                        }
                    }

                    // IsDbGenerated is not honoured, so the store never fills in an identity key.
                    // Each inserted row keeps the key it was given, and two new rows both left at
                    // a default 0 key fail here as duplicates. LINQ to SQL lets the database
                    // generate that key and writes it back to the entity.
                    object key = Key(entity);
                    if (key != null && !keys.Add(key))
                    {
                        throw new InvalidOperationException("A " + typeof(TEntity).Name + " with the key " + key + " is already in the table.");
                    }
                }
            }
        }

        void ITable.Apply()
        {
            lock (rows)
            {
                List<TEntity> remaining = Remaining();
                rows.Clear();
                rows.AddRange(remaining);
                rows.AddRange(inserts);
                inserts.Clear();
                deletes.Clear();
            }
        }

        JsonArray ITable.Save()
        {
            lock (rows)
            {
                var stored = new JsonArray();
                foreach (TEntity entity in rows)
                {
                    var row = new JsonObject();
                    foreach (KeyValuePair<PropertyInfo, ColumnAttribute> column in Columns)
                    {
                        row[column.Key.Name] = JsonSerializer.SerializeToNode(column.Key.GetValue(entity), column.Key.PropertyType);
                    }

                    stored.Add(row);
                }

                return stored;
            }
        }

        /// <summary>The rows left once the deletions are made: a deleted row is the one with its
        /// primary key (or the same object, for a table without one).</summary>
        private List<TEntity> Remaining()
        {
            var deletedKeys = new HashSet<object>(deletes.Select(Key).Where(key => key != null));
            return rows.Where(row => !deletes.Contains(row) && !deletedKeys.Contains(Key(row) ?? new object())).ToList();
        }

        /// <summary>The row's primary key values (one string for all of them), null without a key.</summary>
        private static object Key(TEntity entity)
        {
            List<KeyValuePair<PropertyInfo, ColumnAttribute>> keys = Columns.Where(column => column.Value.IsPrimaryKey).ToList();
            if (keys.Count == 0)
            {
                return null;
            }

            return string.Join("\u0001", keys.Select(column => Convert.ToString(column.Key.GetValue(entity), System.Globalization.CultureInfo.InvariantCulture)));
        }
    }
}
