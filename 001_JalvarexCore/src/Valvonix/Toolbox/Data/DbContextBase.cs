using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace Valvonix.Toolbox.Data
{
    /// <summary>
    /// A SQLite database of a data store, whose schema is created or upgraded by <see cref="InitDb"/>.
    /// </summary>
    public abstract class DbContextBase<T> : SQLiteConnection where T : DbContextBase<T>
    {
        protected DbContextBase(IDataStore dataStore) : base(dataStore.DatabaseFilePathName)
        {
        }

        protected abstract int CurrentSchemaVersion { get; }

        protected abstract void CreateUserTables(SQLiteConnection db);

        /// <summary>
        /// Brings the schema to <see cref="CurrentSchemaVersion"/>; an older schema's tables are dropped first when
        /// <paramref name="resetOnNewSchema"/>, else kept and upgraded in place.
        /// </summary>
        public static void InitDb(T context, bool resetOnNewSchema = true)
        {
            // A new file reads 0, so version 0 never drops tables. Example: stored 1, current 2,
            // reset true drops all tables and then creates them.
            var version = context.ExecuteScalar<int>("PRAGMA user_version");
            if (version == context.CurrentSchemaVersion)
                return;

            context.RunInTransaction(() =>
            {
                if (version != 0 && resetOnNewSchema)
                {
                    foreach (var table in context.QueryScalars<string>("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'"))
                        context.Execute($"DROP TABLE \"{table}\"");
                }

                context.CreateUserTables(context);
                // Written last inside the transaction, so if table creation throws, the rollback
                // keeps the old version and the next InitDb tries again.
                context.Execute($"PRAGMA user_version = {context.CurrentSchemaVersion}");
            });
        }

        public int Delete<TRow>(IEnumerable<int> ids)
        {
            return DeleteIn<TRow>(ids);
        }

        public int DeleteIn<TRow>(IEnumerable<int> ids)
        {
            var keys = ids.Cast<object>().ToArray();
            if (keys.Length == 0)
                return 0;

            var map = GetMapping<TRow>();
            // One placeholder per key, so 3 ids give "?,?,?" and the values are bound rather than
            // written into the SQL.
            var parameters = string.Join(",", keys.Select(_ => "?"));
            return Execute($"DELETE FROM \"{map.TableName}\" WHERE \"{map.PK.Name}\" IN ({parameters})", keys);
        }
    }

    public static class SQLiteConnectionExtensions
    {
        public static void CreateTableIfNotExist<T>(this SQLiteConnection db)
        {
            // sqlite-net's CreateTable creates the table only when it is missing and adds new
            // columns to an existing table.
            db.CreateTable<T>();
        }
    }
}
