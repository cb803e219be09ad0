using Android.App;
using Android.OS;
using MvvmCross;
using MvvmCross.ViewModels;

namespace Zalnevan.Droid.Views
{
    /// <summary>
    /// The launcher: runs the app start unless the application already did, and leaves the first
    /// screen on its own.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", MainLauncher = true, Name = "Zalnevan.Droid.Views.SplashView")]
    public class SplashView : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var appStart = Mvx.IoCProvider.Resolve<IMvxAppStart>();
            if (!appStart.IsStarted)
            {
                appStart.Start();
            }
            Finish();
        }
    }
}
