/*
 * Wraps SQLite.Net with list, find, insert, save and delete helpers, each run inside one static
 * lock, so calls from any thread reach the database one at a time. The connection is static as
 * well: the first instance stores the connection it is given, and every later instance reuses it
 * and ignores its own argument. Query results are copied into lists before the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite.Net;
using SQLite.Net.Attributes;
using SQLite.Net.Interop;

namespace Weldelia.Mobile.MobileServices.Base
{
    public class WeldeliaSQLiteConnection
    {
        private static readonly object _lock = new object();
        /// <summary>
        /// Shared by every instance; null until the first constructor call.
        /// </summary>
        private static SQLiteConnection _conn;

        public ISQLitePlatform Platform { get { return _conn.Platform; } }

        /// <summary>
        /// The lock every call takes; a caller holding it keeps several calls together.
        /// </summary>
        public object Lock { get { return _lock; } }

        public WeldeliaSQLiteConnection(SQLiteConnection conn)
        {
            if (_conn == null)
                _conn = conn;
        }

        public List<T> Listar<T>() where T : class
        {
            var returnList = new List<T>();

            lock (_lock)
            {
                returnList = _conn.Table<T>().ToList();
            }

            return returnList;
        }

        /// <summary>
        /// SQLite.Net translates the predicate into SQL rather than running it in memory.
        /// </summary>
        public List<T> Listar<T>(System.Linq.Expressions.Expression<Func<T, bool>> predicate) where T : class
        {
            var returnList = new List<T>();

            lock (_lock)
            {
                var table = _conn.Table<T>();
                returnList = table.Where(predicate).ToList();
            }

            return returnList;
        }

        public List<T> Listar<T>(string sql, params object[] args) where T : class
        {
            var returnList = new List<T>();

            lock (_lock)
            {
                var query = _conn.Query<T>(sql, args);
                returnList = query.ToList();
            }

            return returnList;
        }

        /// <summary>
        /// An untyped query mapped through a TableMapping; ChangedTable uses it to test whether a
        /// column list can be selected.
        /// </summary>
        public List<object> Listar(TableMapping tm, string sql, params object[] args)
        {
            var returnList = new List<object>();

            lock (_lock)
            {
                var query = _conn.Query(tm, sql, args);
                returnList = query.ToList();
            }

            return returnList;
        }

        /// <summary>
        /// Returns null when no row matches.
        /// </summary>
        public T Obter<T>(System.Linq.Expressions.Expression<Func<T, bool>> predicate) where T : class
        {
            T returnValue = null;

            lock (_lock)
            {
                returnValue = _conn.Find(predicate);
            }

            return returnValue;
        }

        /// <summary>
        /// Returns null when no row has that primary key.
        /// </summary>
        public T Obter<T>(object id) where T : class
        {
            T returnValue = null;

            lock (_lock)
            {
                returnValue = _conn.Find<T>(id);
            }

            return returnValue;
        }

        /// <summary>
        /// Runs the SQL and keeps only the first row, or null when there are no rows.
        /// </summary>
        public T Obter<T>(string sql, params object[] args) where T : class
        {
            T returnValue = null;

            lock (_lock)
            {
                var query = _conn.Query<T>(sql, args);
                returnValue = query.FirstOrDefault();
            }

            return returnValue;
        }

        /// <summary>
        /// No ORDER BY is given, so the result is whichever row SQLite returns first; callers use
        /// this for single-row tables such as the session.
        /// </summary>
        public T ObterPrimeiro<T>() where T : class
        {
            T returnValue = null;
            lock (_lock)
            {
                returnValue = _conn.Table<T>().FirstOrDefault();
            }

            return returnValue;
        }

        /// <summary>
        /// TableExists reads a null string from here as no matching table.
        /// </summary>
        public T ExecuteScalar<T>(string sql, params object[] args)
        {
            T returnValue = default(T);
            lock (_lock)
            {
                returnValue = _conn.ExecuteScalar<T>(sql, args);
            }

            return returnValue;
        }

        public int Execute(string sql, params object[] args)
        {
            lock (_lock)
            {
                return _conn.Execute(sql, args);
            }
        }

        /// <summary>
        /// A plain insert, so a row whose primary key already exists makes SQLite.Net throw.
        /// </summary>
        public int Inserir<T>(T obj) where T : class
        {
            int returnValue = 0;

            lock (_lock)
            {
                returnValue = _conn.Insert(obj);
            }

            return returnValue;
        }

        /// <summary>
        /// Inserts the row, or replaces the row that has the same primary key.
        /// </summary>
        public int Salvar<T>(T obj) where T : class
        {
            var returnValue = 0;

            lock (_lock)
            {
                returnValue = _conn.InsertOrReplace(obj);
            }

            return returnValue;
        }

        /// <summary>
        /// Inserts all items in one transaction; unlike Salvar, it does not replace, so an existing
        /// key fails the whole batch.
        /// </summary>
        public int SalvarLista<T>(IList<T> lista) where T : class
        {
            int returnValue;
            lock (_lock)
            {
                returnValue = _conn.InsertAll(lista, typeof(T), true);
            }
            return returnValue;
        }

        /// <summary>
        /// Deletes by primary key one id at a time and holds the lock for the whole list; an id
        /// with no row deletes nothing. No transaction wraps the loop.
        /// </summary>
        public void RemoverLista<T>(IList<long> ids) where T : class
        {
            lock (_lock)
            {
                foreach (var item in ids)
                {
                    _conn.Delete<T>(item);
                }
            }
        }

        public int Remover<T>(object id) where T : class
        {
            var returnValue = 0;

            lock (_lock)
            {
                returnValue = _conn.Delete<T>(id);
            }

            return returnValue;

        }

        /// <summary>
        /// Deletes by the object's primary key.
        /// </summary>
        public int Remover<T>(T obj) where T : class
        {
            var returnValue = 0;

            lock (_lock)
            {
                returnValue = _conn.Delete(obj);
            }

            return returnValue;
        }

        /// <summary>
        /// Runs the same loop as the id overload, using each object's primary key.
        /// </summary>
        public void RemoverLista<T>(IList<T> objs) where T : class
        {
            lock (_lock)
            {
                foreach (var item in objs)
                {
                    _conn.Delete(item);
                }
            }
        }

        /// <summary>
        /// Empties the table for T.
        /// </summary>
        public void RemoverTodos<T>() where T : class
        {
            lock (_lock)
            {
                _conn.DeleteAll<T>();
            }
        }

        /// <summary>
        /// TableCreate calls this after it confirms the table is missing or has dropped it.
        /// </summary>
        public int CreateTable(Type ty, CreateFlags createFlags = CreateFlags.None)
        {
            lock (_lock)
            {
                return _conn.CreateTable(ty, createFlags);
            }
        }

        /// <summary>
        /// The mapping lists T's columns as SQLite.Net sees them.
        /// </summary>
        public TableMapping GetMapping(Type type, CreateFlags createFlags = CreateFlags.None)
        {
            lock (_lock)
            {
                return _conn.GetMapping(type, createFlags);
            }
        }
    }
}
