/*
 * Opens the user's main SQLite database over a data store and brings its schema to version 1,
 * which creates the BlePeripheral table. Because InitDb gets false, tables of an older schema are
 * kept rather than dropped.
 */
using Jalvarex.Lib.Services;
using SQLite;
using Valvonix.Toolbox.Data;

namespace Jalvarex.Lib.Models
{
	/// <summary>
	/// The user's main database: the known helmets.
	/// </summary>
	public class MainDbService
	{
		public MainDbContext Db { get; }

		public MainDbService(IDataStore dataStore)
		{
			Db = new MainDbContext(dataStore);
			DbContextBase<MainDbContext>.InitDb(Db, false);
		}
	}

	public class MainDbContext : DbContextBase<MainDbContext>
	{
		public MainDbContext(IDataStore dataStore) : base(dataStore)
		{
		}

		protected override int CurrentSchemaVersion => 1;
		protected override void CreateUserTables(SQLiteConnection db)
		{
			db.CreateTableIfNotExist<BlePeripheral>();
		}
	}
}
