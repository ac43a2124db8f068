using System.IO;
using Android.App;
using Valvonix.Lib.Data;

namespace Jalvarex.Droid.Lib.Services
{
    /// <summary>
    /// The databases live in a folder of the app's private files.
    /// </summary>
    public class PlatformService : IPlatformService
    {
        /// <summary>
        /// dbPathName may contain subfolders, so its parent folder is created. Only the path is
        /// returned and the file is not created.
        /// </summary>
        public string GetOrCreateDatabase(string dbPathName)
        {
            var path = Path.Combine(GetDatabaseFolder(), dbPathName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        public string GetDatabaseFolder()
        {
            // CreateDirectory does nothing when the folder exists and still returns its full path.
            return Directory.CreateDirectory(Path.Combine(Application.Context.FilesDir.AbsolutePath, "databases")).FullName;
        }
    }
}
