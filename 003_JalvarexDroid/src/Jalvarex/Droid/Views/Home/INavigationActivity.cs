/*
 * Exposes an activity's DrawerLayout without naming the activity's concrete type.
 */
using Android.Support.V4.Widget;
namespace Jalvarex.Droid.Views.Home
{
    public interface INavigationActivity
    {
        DrawerLayout DrawerLayout { get; }
    }
}
