using Android.App;
using Android.OS;
using MvvmCross;
using MvvmCross.ViewModels;

namespace Zalnevan.Droid.Views
{
    /// <summary>
    /// The launcher: runs the app start unless the application already did and one of its screens
    /// is still there (Back may have closed the last), and leaves the first screen on its own.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", MainLauncher = true, Name = "Zalnevan.Droid.Views.SplashView")]
    public class SplashView : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            var screenLeft = AppInstance.ActivityIsAlive();
            base.OnCreate(savedInstanceState);
            var appStart = Mvx.IoCProvider.Resolve<IMvxAppStart>();
            if (!appStart.IsStarted || !screenLeft)
            {
                appStart.Start();
            }
            Finish();
        }
    }
}
