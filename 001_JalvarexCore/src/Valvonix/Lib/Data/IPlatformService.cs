/*
 * Declares platform database helpers that return a database location as a string.
 */
namespace Valvonix.Lib.Data
{
    public interface IPlatformService
    {
        string GetOrCreateDatabase(string dbPathName);

        string GetDatabaseFolder();
    }
}
