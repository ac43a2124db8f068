using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Logging;
using Newtonsoft.Json;
using SQLite;
using Valvonix.Toolbox.Data;
using Valvonix.Toolbox.Tools;

namespace Valvonix.Services
{
	/// <summary>
	/// Simple database for mobile app, in order to cache data between sessions and ease the work when
	/// offline, with Json serialize.
	/// </summary>
	public class SafeStorageService
	{
		/// <summary>
		/// Schema version 1. InitDb is called with false, so a version change keeps the tables.
		/// </summary>
		class SafeStorageDbContext: DbContextBase<SafeStorageDbContext>
		{
			public SafeStorageDbContext(IDataStore dataStore) : base(dataStore)
			{
			}

			protected override int CurrentSchemaVersion => 1;
			protected override void CreateUserTables(SQLite.SQLiteConnection db)
			{
				db.CreateTableIfNotExist<StoredObject>();
				db.CreateTableIfNotExist<StoredId>();
			}
		}

		private readonly IMvxLog log;
		private readonly SafeStorageDbContext db;

		/// <summary>
		/// These settings apply only when writing. DefaultValueHandling.Ignore drops zero, false
		/// and null, so those members come back as their defaults.
		/// </summary>
		private readonly JsonSerializerSettings serializerSettings = new JsonSerializerSettings
		{
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			PreserveReferencesHandling = PreserveReferencesHandling.Objects,
			Formatting = Formatting.None,
			NullValueHandling = NullValueHandling.Ignore,
			DefaultValueHandling = DefaultValueHandling.Ignore,
			DateFormatHandling = DateFormatHandling.IsoDateFormat,
		};
		/// <summary>
		/// One gate for all database work of this instance, since the connection and its
		/// transactions are shared.
		/// </summary>
		readonly SemaphoreSlim syncDb = new SemaphoreSlim(1);

		public SafeStorageService(IDataStore datastore, IMvxLog logger)
		{
			log = logger;
			db = new SafeStorageDbContext(datastore);
			DbContextBase<SafeStorageDbContext>.InitDb(db, false);
		}

		/// <summary>
		/// Keeps one row per pair of type name and id; a new Add replaces the old row in the same
		/// transaction. The row expires 15 days after creation. Returns false after rolling back on
		/// any error. Only typeof(T).Name is used, so two types sharing a Name share rows.
		/// </summary>
		public async Task<bool> Add<T>(T o, int id) where T : class
		{
			var storedObject = new StoredObject()
			{
				ObjectType = typeof(T).Name,
				ObjectId = id,
				DateCreated = DateTimeOffset.Now,
				DateExpired = DateTimeOffset.Now.AddDays(15),
				Json = JsonConvert.SerializeObject(o, serializerSettings)
			};

			// Serialization happens before taking the gate.
			await syncDb.WaitAsync();
			
			try
			{
				db.BeginTransaction();

				try
				{
                    // remove old record that may exist
					DeleteIn(db.Table<StoredObject>()
						.Where(so => so.ObjectType == storedObject.ObjectType
						             && so.ObjectId == storedObject.ObjectId)
						.Select(so => so.ObjectCacheId).ToList());

					// insert new one
					db.Insert(storedObject);
					db.Commit();
					return true;
				}
				catch (SQLite.SQLiteException e)
				{
					db.Rollback();
					log.Error(e.ToLongString(true));
					return false;
				}
				catch (Exception e)
				{
					db.Rollback();
					log.Error(e.ToLongString(true));
					return false;
				}
			}
			finally
			{
				syncDb.Release();
			}
		}

		/// <summary>
		/// Deletes in chunks of 9500. For example, 20000 ids give 9500, 9500, then 1000. An empty
		/// list does nothing.
		/// </summary>
		private void DeleteIn(List<int> ids)
		{
			while (ids.Count > 0)
			{
				db.DeleteIn<StoredObject>(ids.Take(9500)); // sqlite can only have 10000 params in an IN statement
				ids = ids.Skip(9500).ToList();
			}
		}

		/// <summary>
		/// Delete stored jsons that have expired
		/// </summary>
		/// <returns></returns>
		public async Task ClearOld()
		{
			// Removes rows whose DateExpired is before now.
			var now = DateTimeOffset.Now;

			await syncDb.WaitAsync();

			try
			{
				db.BeginTransaction();
				try
				{
					DeleteIn(db.Table<StoredObject>().Where(oc => oc.DateExpired < now)
						.Select(oc => oc.ObjectCacheId).ToList());
				}
				finally
				{
					// Commits even when a delete throws, so chunks already deleted stay deleted;
					// the exception still propagates.
					db.Commit();
				}
			}
			finally
			{
				syncDb.Release();
			}
		}

		/// <summary>
		/// Remove stored object in cache, identified by its StoredObjectId, as given by GetLastCreated<typeparamref name=""/>
		/// </summary>
		/// <param name="storedObjectId"></param>
		/// <returns></returns>
		public async Task RemoveStoredObject(int storedObjectId)
		{
			await syncDb.WaitAsync();
			
			try
			{
				db.BeginTransaction();
				try
				{
					db.Delete<StoredObject>(new[] { storedObjectId });
				}
				finally
				{
					db.Commit();
				}
			}
			finally
			{
				syncDb.Release();
			}
		}
		
		/// <summary>
		/// Remove stored object in cache, identified by its StoredObjectIds, as given by GetLastCreated<typeparamref name=""/>
		/// </summary>
		/// <param name="storedObjectIds"></param>
		/// <returns></returns>
		public async Task RemoveStoredObjects(List<int> storedObjectIds)
		{
            // Null or empty returns without waiting. With no transaction here, each chunk commits
            // on its own.
            if (storedObjectIds == null || storedObjectIds.Count == 0)
				return;
			
			await syncDb.WaitAsync();
			
			try
			{
				DeleteIn(storedObjectIds);
			}
			finally
			{
				syncDb.Release();
			}
		}

		/// <summary>
		/// Get the latest stored object in DB for this type (not having the id - although possible)
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public async Task<(int StoredObjectId, T obj)> GetLastCreated<T>() where T : class
		{
			// Only rows created strictly before now count, so a row moved into the future by
			// SetDateCreated stays hidden until then. The id returned is ObjectCacheId, not the id
			// given to Add.
			var type = typeof(T).Name;
			var now = DateTimeOffset.Now;

			await syncDb.WaitAsync();
			StoredObject so;
			try
			{
				db.BeginTransaction();
				try
				{
					// find most recenlty cached item
					so = db.Table<StoredObject>()
						.Where(item => item.ObjectType == type && item.DateCreated < now)
						.OrderByDescending(item => item.DateCreated)
						.FirstOrDefault();
				}
				finally
				{
					db.Commit();
				}
			}
			finally
			{
				syncDb.Release();
			}
			// (0, null) means none found; SQLite's AutoIncrement keys start at 1.
			if (so == null)
				return (0, default(T));

			// deserialize
			return (so.ObjectCacheId, ConvertCachedString(so.Json, default(T)));
		}
		
		/// <summary>
		/// Get the latest stored objects in DB for this type (not having the id - although possible)
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public async Task<List<(int StoredObjectId, DateTimeOffset dateCreated, T obj)>> GetLastCreated<T>(int count) where T : class
		{
			var type = typeof(T).Name;
			var now = DateTimeOffset.Now;

			await syncDb.WaitAsync();
			List<StoredObject> stored;
			try
			{
				db.BeginTransaction();
				try
				{
					// find most recenlty cached items
					stored = db.Table<StoredObject>()
						.Where(item => item.ObjectType == type && item.DateCreated < now)
						.OrderByDescending(item => item.DateCreated)
						.Take(count).ToList();
				}
				finally
				{
					db.Commit();
				}
			}
			finally
			{
				syncDb.Release();
			}

			// deserialize
			return stored.Select(oc => (oc.ObjectCacheId, oc.DateCreated, ConvertCachedString(oc.Json, default(T)))).ToList();
		}

		/// <summary>
		/// Get all stored object in DB for this type (not having the id)
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public async Task<List<(int StoredObjectId, DateTimeOffset dateCreated, T obj)>> GetAll<T>() where T : class
		{
			var type = typeof(T).Name;
			await syncDb.WaitAsync();

			List<StoredObject> stored;
			try
			{
				db.BeginTransaction();
				try
				{
					// find all cached items, most recent first
					stored = db.Table<StoredObject>()
						.Where(item => item.ObjectType == type)
						.OrderByDescending(item => item.DateCreated).ToList();
				}
				finally
				{
					db.Commit();
				}
			}
			finally
			{
				syncDb.Release();
			}

			return stored.Select(oc => (oc.ObjectCacheId, oc.DateCreated, ConvertCachedString(oc.Json, default(T)))).ToList();
		}
		
		/// <summary>
		/// Set back the date of creation of a stored object in cache
		/// </summary>
		/// <param name="storedObjectId">Stored object id</param>
		/// <param name="dateCreated">Date to replace</param>
		/// <returns></returns>
		public async Task SetDateCreated(int storedObjectId, DateTimeOffset dateCreated)
		{
			await syncDb.WaitAsync();
			
			try
			{
				db.BeginTransaction();
				try
				{
					var obj = db.Find<StoredObject>(storedObjectId);
					if (obj != null)
					{
						obj.DateCreated = dateCreated;
						db.Update(obj);
					}
				}
				finally
				{
					db.Commit();
				}
			}
			finally
			{
				syncDb.Release();
			}
		}
		
		/// <summary>
		/// All updates run in one transaction; unknown ids are skipped.
		/// </summary>
		public async Task SetMultipleDateCreated(IEnumerable<int> storedObjectIds, DateTimeOffset dateCreated)
		{
			await syncDb.WaitAsync();
			
			try
			{
				db.BeginTransaction();
				try
				{
					foreach (var objectId in storedObjectIds)
					{
						var obj = db.Find<StoredObject>(objectId);
						if (obj != null)
						{
							obj.DateCreated = dateCreated;
							db.Update(obj);
						}
					}
				}
				finally
				{
					db.Commit();
				}
			}
			finally
			{
				syncDb.Release();
			}
		}
		

		/// <summary>
		/// The next id per type name.
		/// </summary>
		class StoredId
		{
			[PrimaryKey]
			public string Name { get; set; }
			public int NextId { get; set; }
		}

		// async safe id generator. Only useful when safestorage is used to assign an Id to an object
		public async Task<int> GetNextId<T>()
		{
			var name = typeof(T).Name;
			var id = 1;
			
			await syncDb.WaitAsync();
			try
			{
				try
				{
					var record = db.Find<StoredId>(name);
					if (record == null)
					{
						record = new StoredId {Name = name, NextId = 2};
						db.Insert(record);
					}
					else
					{
						// Post-increment returns the stored value and saves that value plus one.
						id = record.NextId++;
						db.Update(record);
					}
				}
				finally
				{
					db.Commit();
				}
			}
			finally
			{
				syncDb.Release();
			}

			return id;
		}

		/// <summary>
		/// With an existing object, members found in the json overwrite it; otherwise a new object
		/// is built.
		/// </summary>
		private T ConvertCachedString<T>(string json, T existingObjectToPopulate = default(T)) where T : class
		{
			if (existingObjectToPopulate != null)
			{
				JsonConvert.PopulateObject(json, existingObjectToPopulate);
				return existingObjectToPopulate;
			}

			return JsonConvert.DeserializeObject<T>(json);
		}


		/// <summary>
		/// The type_id index serves Add's lookup, created serves the newest-first order, and
		/// expired serves ClearOld.
		/// </summary>
		class StoredObject
		{
			[PrimaryKey, AutoIncrement]
			public int ObjectCacheId { get; set; }
			[Indexed("type_id", 0)]
			public string ObjectType { get; set; }
			[Indexed("type_id", 1)]
			public int ObjectId { get; set; }
			[Indexed("created", 0)]
			public DateTimeOffset DateCreated { get; set; }
			[Indexed("expired", 0)]
			public DateTimeOffset DateExpired { get; set; }
			public string Json { get; set; }
		}
	}
}
