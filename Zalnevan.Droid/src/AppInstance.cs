using System.Globalization;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views.InputMethods;

namespace Zalnevan
{
    /// <summary>
    /// Follows the app's activities through the application's lifecycle callbacks, so services
    /// can reach the activity on screen and the application context.
    /// </summary>
    public static class AppInstance
    {
        /// <summary>
        /// Activities started and not yet stopped; above 0 the app is on screen.
        /// </summary>
        static int _startedActivities;

        /// <summary>
        /// The last activity created, started or resumed; null once it is destroyed.
        /// </summary>
        public static Activity CurrentActivity { get; private set; }

        public static Context ApplicationContext => Application.Context;

        /// <summary>
        /// Two-letter code of the device language, as in "es".
        /// </summary>
        public static string DefaultLanguage => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

        /// <summary>
        /// Called once by the application when it is created.
        /// </summary>
        public static void Initialize(Application application)
        {
            application.RegisterActivityLifecycleCallbacks(new ActivityLifecycleCallbacks());
        }

        public static bool IsRunning()
        {
            return _startedActivities > 0;
        }

        public static bool ActivityIsAlive()
        {
            return CurrentActivity != null && !CurrentActivity.IsFinishing;
        }

        /// <summary>
        /// Android creates a killed activity again when the user comes back to it, and its view
        /// is rebuilt in OnCreate; this only tells whether an activity is there to show it.
        /// </summary>
        public static Task<bool> EnsureCurrentActivity()
        {
            return Task.FromResult(ActivityIsAlive());
        }

        public static void HideSoftKeyboard()
        {
            var activity = CurrentActivity;
            if (activity?.CurrentFocus == null) return;

            var inputManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            inputManager.HideSoftInputFromWindow(activity.CurrentFocus.WindowToken, HideSoftInputFlags.None);
        }

        class ActivityLifecycleCallbacks : Java.Lang.Object, Application.IActivityLifecycleCallbacks
        {
            public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
            {
                CurrentActivity = activity;
            }

            public void OnActivityStarted(Activity activity)
            {
                _startedActivities++;
                CurrentActivity = activity;
            }

            public void OnActivityResumed(Activity activity)
            {
                CurrentActivity = activity;
            }

            public void OnActivityPaused(Activity activity)
            {
            }

            public void OnActivityStopped(Activity activity)
            {
                _startedActivities--;
            }

            public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
            {
            }

            public void OnActivityDestroyed(Activity activity)
            {
                if (CurrentActivity == activity)
                    CurrentActivity = null;
            }
        }
    }
}
