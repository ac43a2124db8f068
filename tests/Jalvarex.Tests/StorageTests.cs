/*
 * Exercises the outbox service against real SQLite files, each test in a fresh temporary folder
 * that Dispose removes. Every test builds a SafeStorageService over a FileStore path, stores
 * objects with Add, then checks ready order through GetLastCreated, listing through GetAll and
 * per-type ids through GetNextId.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Jalvarex.ApiSharedPcl.Entities;
using SQLite.Net.Interop;
using Valvonix.Services;
using Valvonix.Toolbox.Data;
using Xunit;

namespace Jalvarex.Tests
{
    // The offline outbox (SafeStorageService) that trip and crash uploads go through, on real SQLite files in a temporary folder.
    public class StorageTests : IDisposable
    {
        /// <summary>
        /// Supplies only the database file path; Platform is null.
        /// </summary>
        private class FileStore : IDataStore
        {
            public string DatabaseFilePathName { get; set; }
            public ISQLitePlatform Platform => null;
        }

        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own folder and database file.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public StorageTests()
        {
            SQLitePCL.Batteries_V2.Init(); // as the app's Setup does before any database
        }

        /// <summary>
        /// The recursive delete also removes the .db3 files the tests created.
        /// </summary>
        public void Dispose() => Directory.Delete(folder, true);

        private IDataStore Store(string name) => new FileStore { DatabaseFilePathName = Path.Combine(folder, name + ".db3") };

        [Fact]
        public async Task OutboxGivesTheNewestReadyObjectOfEachTypeAndCountsIdsPerType()
        {
            var storage = new SafeStorageService(Store("safe"), null);
            // Counters are per type: Trip yields 1 then 2, while GeoPosition starts its own count
            // at 1.
            Assert.Equal(new[] { 1, 2 }, new[] { await storage.GetNextId<Trip>(), await storage.GetNextId<Trip>() });
            Assert.Equal(1, await storage.GetNextId<GeoPosition>());

            var first = new Trip { Id = 1, UniqueId = Guid.NewGuid() };
            await storage.Add(first, 1);
            await storage.Add(new Trip { Id = 2, UniqueId = Guid.NewGuid() }, 2);
            await storage.Add(new Trip { Id = 2, UniqueId = Guid.NewGuid(), DateEnd = DateTimeOffset.Now }, 2); // replaces trip 2
            // With no GeoPosition stored, the result carries StoredObjectId 0.
            Assert.Equal(0, (await storage.GetLastCreated<GeoPosition>()).StoredObjectId);

            var (storedId, last) = await storage.GetLastCreated<Trip>();
            Assert.NotNull(last.DateEnd);
            // Adding Id 2 twice kept one row, so two trips remain and the newest one holds
            // DateEnd.
            Assert.Equal(2, (await storage.GetAll<Trip>()).Count);

            // a failed send puts it back until later: the other trip comes first, then none is ready
            await storage.SetDateCreated(storedId, DateTimeOffset.Now.AddSeconds(30));
            // Pushing the creation date 30 seconds ahead makes trip 2 not ready, so trip 1 is
            // returned.
            Assert.Equal(first.UniqueId, (await storage.GetLastCreated<Trip>()).obj.UniqueId);
            await storage.RemoveStoredObject((await storage.GetLastCreated<Trip>()).StoredObjectId);
            // Trip 2 is still stored but not ready, so no object comes back while GetAll still
            // lists it.
            Assert.Null((await storage.GetLastCreated<Trip>()).obj);
            Assert.Single(await storage.GetAll<Trip>());
        }

        [Fact]
        public async Task OutboxKeepsItsDataAcrossAReopenUntilItExpires()
        {
            var storage = new SafeStorageService(Store("safe"), null);
            await storage.Add(new GeoPosition { Id = await storage.GetNextId<GeoPosition>() }, 1);
            await storage.Add(new GeoPosition { Id = await storage.GetNextId<GeoPosition>() }, 2);
            // Writes the file directly, bypassing the service, to set object 1's expiry a day back
            // in UTC ticks.
            using (var file = new SQLite.SQLiteConnection(Path.Combine(folder, "safe.db3")))
                file.Execute("UPDATE StoredObject SET DateExpired = ? WHERE ObjectId = 1", DateTimeOffset.Now.AddDays(-1).UtcTicks); // 15 days later

            var reopened = new SafeStorageService(Store("safe"), null);
            await reopened.ClearOld();
            // ClearOld dropped only the expired object 1.
            Assert.Equal(2, (await reopened.GetAll<GeoPosition>()).Single().obj.Id);
            Assert.Equal(3, await reopened.GetNextId<GeoPosition>());
        }
    }
}
