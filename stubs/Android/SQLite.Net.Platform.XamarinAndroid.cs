// Stand-in for SQLite.Net-PCL's Android platform (SQLite.Net.Platform.XamarinAndroid): the engine is sqlite-net-pcl's, nothing to add.
namespace SQLite.Net.Platform.XamarinAndroid
{
    public class SQLitePlatformAndroid : SQLite.Net.Interop.ISQLitePlatform
    {
    }
}
