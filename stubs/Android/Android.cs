// Stand-in for Mono.Android's root Android namespace: Manifest permissions and the framework's own resource ids.
namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string ReadContacts = "android.permission.READ_CONTACTS";
        }
    }

    public static class Resource
    {
        public static class Id
        {
            public const int Content = 16908290;
            public const int Edit = 16908291;
            public const int Home = 16908332;
        }

        public static class Integer
        {
            public const int ConfigShortAnimTime = 17694720;
        }
    }
}
