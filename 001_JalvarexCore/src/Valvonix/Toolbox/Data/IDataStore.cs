/*
 * Declares a data store as a database file path plus the SQLite.Net platform used to open it.
 */
using SQLite.Net.Interop;

namespace Valvonix.Toolbox.Data
{
    public interface IDataStore
    {
        string DatabaseFilePathName { get; }
        ISQLitePlatform Platform { get; }
    }
}
