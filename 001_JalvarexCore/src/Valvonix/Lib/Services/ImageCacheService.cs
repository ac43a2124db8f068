/*
 * Maps image URLs to local files through a one-table SQLite context keyed by URL. GetImageAsync
 * first returns its argument when that already names an existing file. It then returns the cached
 * file when both its row and its file exist. Otherwise it downloads the bytes, writes them under a
 * new random name in the cache folder and records the row. A miss with downloading turned off
 * yields null, and so does any failure during the download or write, which is logged as a warning.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Logging;
using SQLite;
using Valvonix.Toolbox.Data;
using Valvonix.Toolbox.Tools;

namespace Valvonix.Lib.Services
{
    public class ImageCacheDbContext : DbContextBase<ImageCacheDbContext>
    {
        public class CachedImage
        {
            [PrimaryKey]
            public string Url { get; set; }
            public string FileName { get; set; }
        }

        public ImageCacheDbContext(IDataStore dataStore) : base(dataStore)
        {
        }

        protected override int CurrentSchemaVersion => 1;
        protected override void CreateUserTables(SQLiteConnection db)
        {
            db.CreateTableIfNotExist<CachedImage>();
        }
    }

    /// <summary>
    /// Downloads each image once into the cache folder and gives its local file; a local file is given as is.
    /// </summary>
    public class ImageCacheService : IImageCacheService
    {
        private readonly IHttpClient httpClient;
        private readonly ImageCacheDbContext db;
        private readonly string cacheFolder;
        private readonly IMvxLog log;

        public ImageCacheService(IHttpClient httpClient, ImageCacheDbContext db, string cacheFolder, IMvxLog log)
        {
            this.httpClient = httpClient;
            this.db = db;
            // CreateDirectory is a no-op when the folder exists. Storing its full path makes each
            // Path.Combine below absolute.
            this.cacheFolder = Directory.CreateDirectory(cacheFolder).FullName;
            this.log = log;
        }

        public async Task<string> GetImageAsync(string url, bool downloadIfNotInCache = true, CancellationToken? cancel = null)
        {
            if (File.Exists(url))
                return url;

            var cached = db.Find<ImageCacheDbContext.CachedImage>(url);
            // A row whose file was deleted counts as a miss, so the image is fetched again.
            if (cached != null && File.Exists(Path.Combine(cacheFolder, cached.FileName)))
                return Path.Combine(cacheFolder, cached.FileName);
            if (!downloadIfNotInCache)
                return null;

            try
            {
                // "N" gives 32 hex digits without hyphens, so two downloads of the same URL never
                // write to the same file. The name has no extension.
                var image = new ImageCacheDbContext.CachedImage { Url = url, FileName = Guid.NewGuid().ToString("N") };
                var bytes = await httpClient.GetByteArrayAsync(url, cancel ?? CancellationToken.None).ConfigureAwait(false);
                File.WriteAllBytes(Path.Combine(cacheFolder, image.FileName), bytes);
                // Written after the file, so a failed write leaves no row. InsertOrReplace
                // overwrites a row whose file had gone missing.
                db.InsertOrReplace(image);
                return Path.Combine(cacheFolder, image.FileName);
            }
            catch (Exception e)
            {
                log.Warn($"ImageCacheService can't get {url}: {e.Message}");
                return null;
            }
        }
    }
}
