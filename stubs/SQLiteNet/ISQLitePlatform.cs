// Stand-in for SQLite.Net-PCL's platform interface (SQLite.Net.Interop.ISQLitePlatform), written from this repository's callers.
namespace SQLite.Net.Interop
{
    // The SQLite engine is sqlite-net-pcl's (namespace SQLite); callers only name and register this type.
    public interface ISQLitePlatform
    {
    }
}
