// Stand-in for SQLite.Net-PCL (not served by any registry here): the connection members the
// project calls, handing on to the served sqlite-net-pcl (namespace SQLite) for the real work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using SQLite.Net.Attributes;
using SQLite.Net.Interop;

namespace SQLite.Net
{
    public enum CreateFlags
    {
        /// <summary>
        /// This stub has only None, while SQLite.Net-PCL also has flags for implicit keys, implicit
        /// indexes, auto-increment keys and full-text tables.
        /// </summary>
        None = 0
    }

    /// <summary>
    /// This stub exposes no public members, unlike SQLite.Net-PCL's TableMapping, which exposes the
    /// table name and columns; here it only carries the sqlite-net mapping back into Query.
    /// </summary>
    public class TableMapping
    {
        internal TableMapping(SQLite.TableMapping inner)
        {
            Inner = inner;
        }

        internal SQLite.TableMapping Inner { get; }
    }

    public class SQLiteConnection : IDisposable
    {
        private readonly SQLite.SQLiteConnection _db;
        private readonly HashSet<Type> _mapped = new HashSet<Type>();

        /// <summary>
        /// This stub takes only a path, while SQLite.Net-PCL's connection is also given its
        /// ISQLitePlatform; here the platform is built by the connection itself in Platform.
        /// </summary>
        public SQLiteConnection(string databasePath)
        {
            _db = new SQLite.SQLiteConnection(databasePath, true);
        }

        public ISQLitePlatform Platform { get; } = new SQLitePlatform();

        /// <summary>
        /// sqlite-net reads only its own key attributes, so the SQLite.Net ones are applied to the
        /// mapping it caches before any statement uses it.
        /// </summary>
        private SQLite.TableMapping Map(Type type)
        {
            var map = _db.GetMapping(type);
            lock (_mapped)
            {
                if (_mapped.Add(type))
                {
                    foreach (var col in map.Columns)
                    {
                        var prop = col.PropertyInfo;
                        if (prop.IsDefined(typeof(PrimaryKeyAttribute), true))
                        {
                            Set(col, "IsPK", true);
                            Set(col, "IsNullable", false);
                            Set(map, "PK", col);
                            Set(map, "GetByPrimaryKeySql", $"select * from \"{map.TableName}\" where \"{col.Name}\" = ?");
                            if (prop.IsDefined(typeof(AutoIncrementAttribute), true))
                            {
                                Set(col, "IsAutoInc", true);
                                Set(map, "HasAutoIncPK", true);
                                Field(map, "_autoPk").SetValue(map, col);
                                Field(map, "_insertColumns").SetValue(map, map.Columns.Where(c => c != col).ToArray());
                            }
                        }
                    }
                }
            }
            return map;
        }

        private static FieldInfo Field(SQLite.TableMapping map, string name)
        {
            return typeof(SQLite.TableMapping).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
        }

        private static void Set(object target, string property, object value)
        {
            target.GetType().GetProperty(property).SetValue(target, value);
        }

        public TableQuery<T> Table<T>() where T : class
        {
            Map(typeof(T));
            return new TableQuery<T>(_db);
        }

        public List<T> Query<T>(string query, params object[] args) where T : class
        {
            return _db.Query(Map(typeof(T)), query, args).Cast<T>().ToList();
        }

        public IEnumerable<object> Query(TableMapping map, string query, params object[] args)
        {
            return _db.Query(map.Inner, query, args);
        }

        public T Find<T>(object pk) where T : class
        {
            return (T)_db.Find(pk, Map(typeof(T)));
        }

        public T Find<T>(Expression<Func<T, bool>> predicate) where T : class
        {
            return Table<T>().Where(predicate).FirstOrDefault();
        }

        public T ExecuteScalar<T>(string query, params object[] args)
        {
            return _db.ExecuteScalar<T>(query, args);
        }

        public int Execute(string query, params object[] args)
        {
            return _db.Execute(query, args);
        }

        public int Insert(object obj)
        {
            Map(obj.GetType());
            return _db.Insert(obj);
        }

        public int InsertOrReplace(object obj)
        {
            Map(obj.GetType());
            return _db.InsertOrReplace(obj);
        }

        public int InsertAll(IEnumerable objects, Type objType, bool runInTransaction = true)
        {
            Map(objType);
            return _db.InsertAll(objects, objType, runInTransaction);
        }

        public int Delete<T>(object primaryKey)
        {
            return _db.Delete(primaryKey, Map(typeof(T)));
        }

        public int Delete(object objectToDelete)
        {
            Map(objectToDelete.GetType());
            return _db.Delete(objectToDelete);
        }

        public int DeleteAll<T>()
        {
            return _db.DeleteAll(Map(typeof(T)));
        }

        /// <summary>
        /// This stub ignores createFlags, here and in GetMapping, while SQLite.Net-PCL uses them
        /// when it maps and creates the table.
        /// </summary>
        public int CreateTable(Type type, CreateFlags createFlags = CreateFlags.None)
        {
            Map(type);
            return (int)_db.CreateTable(type);
        }

        public TableMapping GetMapping(Type type, CreateFlags createFlags = CreateFlags.None)
        {
            return new TableMapping(Map(type));
        }

        public void Dispose()
        {
            _db.Dispose();
        }
    }
}

namespace SQLite.Net.Interop
{
    public interface IReflectionService
    {
        IEnumerable<PropertyInfo> GetPublicInstanceProperties(Type mappedType);
    }

    public interface ISQLitePlatform
    {
        IReflectionService ReflectionService { get; }
    }

    internal class SQLitePlatform : ISQLitePlatform, IReflectionService
    {
        public IReflectionService ReflectionService => this;

        public IEnumerable<PropertyInfo> GetPublicInstanceProperties(Type mappedType)
        {
            return mappedType.GetRuntimeProperties().Where(p => p.GetMethod != null && p.GetMethod.IsPublic && !p.GetMethod.IsStatic);
        }
    }
}
