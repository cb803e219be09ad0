using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Host;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels;
using Zalnevan.Core.ViewModels.ParametersModels;
using Zalnevan.Droid;
using Zalnevan.Droid.Services;
using Zalnevan.Droid.Views;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Tests
{
    /// <summary>
    /// The app on the device stand-in, started as examples/AndroidHost starts it: the Application class (its Setup fills
    /// App and a fresh IoC with the Droid services), then the launcher. Each start uses a fresh data folder and a cleared
    /// device; a later TestApp.Start() switches back to the Core-level test services.
    /// </summary>
    public static class DroidApp
    {
        /// <summary>No account stored: the app opens the profile chooser.</summary>
        public static async Task Start()
        {
            Prepare();
            TestApp.Start();
            await AccountManager.SharedInstance().ClearAccounts();
            Launch();
        }

        /// <summary>The account set up behind the licence (Enrolled.As), then the app started: it opens the channels.</summary>
        public static async Task<ZalnevanAccount> StartSignedIn(string email, string password, UserProfileType type)
        {
            Prepare();
            var account = await Enrolled.As(email, password, type);
            Launch();
            return account;
        }

        /// <summary>The app started again after its process ended: what is stored stays, the accounts and the Google client in memory are gone.
        /// Its screens end first and their pending main-thread work is done, as none of it may meet the manager gone.</summary>
        public static async Task Restart()
        {
            Device.Reset();
            await AccountManager.SharedInstance().StopCurrentAccount();
            Device.WaitIdle();
            typeof(AccountManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(SocialAccountService).GetField("_mGoogleApiClient", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Launch();
        }

        /// <summary>A cleared device and a fresh data folder, as every start here begins.</summary>
        public static void Prepare()
        {
            TestServer.Start();
            Device.Reset();
            Environment.SetEnvironmentVariable("ZALNEVAN_DATA", Path.Combine(Path.GetTempPath(), "zalnevan-tests-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>Starts the app through its Application class and launcher, as a tap on its icon does.</summary>
        public static void Launch() => Device.Start(typeof(MainApplication), typeof(SplashView));

        /// <summary>The activity on top.</summary>
        public static Activity Screen => Device.CurrentActivity;

        /// <summary>Opens the view model's screen through the app's navigation service, on the main thread, and returns its view model.</summary>
        public static TViewModel Navigate<TViewModel, TParameter>(TParameter parameter) where TViewModel : class, IMvxViewModel<TParameter>
        {
            Task<bool> shown = null;
            Device.Run(() => shown = Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<TViewModel, TParameter>(parameter));
            shown.GetAwaiter().GetResult();
            return Screen is MvxActivity { ViewModel: TViewModel viewModel } ? viewModel
                : throw new InvalidOperationException(typeof(TViewModel).Name + " is not shown:\n" + Device.Describe());
        }

        public static TViewModel Navigate<TViewModel>(EmptyParameters parameter = null) where TViewModel : BaseViewModel
            => Navigate<TViewModel, EmptyParameters>(parameter ?? new EmptyParameters());

        /// <summary>Waits until the condition (checked on the test thread, so it may use Device's readers) holds, then for the
        /// main thread to be idle; fails with the screen described after the timeout.</summary>
        public static void WaitFor(Func<bool> condition, string what, int timeoutMs = 15000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("Waited in vain for " + what + "\n" + Device.Describe());
                Thread.Sleep(50);
            }
            Device.WaitIdle();
        }

        public static TActivity WaitForScreen<TActivity>(int timeoutMs = 15000) where TActivity : Activity
        {
            WaitFor(() => Screen is TActivity, typeof(TActivity).Name, timeoutMs);
            return (TActivity)Screen;
        }

        public static void WaitForText(string text, int timeoutMs = 15000)
            => WaitFor(() => Device.Texts().Contains(text), "the text '" + text + "'", timeoutMs);
    }
}
