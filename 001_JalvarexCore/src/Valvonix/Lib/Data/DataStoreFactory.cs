using System.IO;
using Jalvarex.Lib.Models;
using MvvmCross;
using SQLite.Net.Interop;
using Valvonix.Toolbox.Data;

namespace Valvonix.Lib.Data
{
	/// <summary>
	/// Data stores of the signed-in user: one database file per store name, in the user's folder of the platform's database folder.
	/// </summary>
	public class DataStoreFactory : IDataStoreFactory
	{
		class DataStore : IDataStore
		{
			public string DatabaseFilePathName { get; set; }
			public ISQLitePlatform Platform => Mvx.Resolve<ISQLitePlatform>();
		}

		private readonly IUserSession userSession;
		private readonly IPlatformService platformService;

		public DataStoreFactory(IUserSession userSession, IPlatformService platformService)
		{
			this.userSession = userSession;
			this.platformService = platformService;
		}

		/// <summary>
		/// CreateDirectory does nothing when the folder exists, so calling per store is harmless.
		/// Each user's stores stay apart; for example, "cache" gives "cache.db3".
		/// </summary>
		public IDataStore CreateDataStore(string dataStoreName)
		{
			var folder = Directory.CreateDirectory(Path.Combine(platformService.GetDatabaseFolder(), userSession.UserFolderName)).FullName;
			return new DataStore { DatabaseFilePathName = Path.Combine(folder, dataStoreName + ".db3") };
		}
	}
}
