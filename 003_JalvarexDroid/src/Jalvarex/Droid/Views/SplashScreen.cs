using Android.App;

namespace Jalvarex.Droid.Views
{
    /// <summary>The launcher activity: while it is shown, MainApp starts the app (IMvxAppStart) and finishes it.</summary>
    [Activity(MainLauncher = true)]
    public class SplashScreen : Activity
    {
    }
}
