using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using Zalnevan.Core.Interfaces;

namespace Zalnevan.Droid.Helpers
{
    public class NotificationManager : INotificationManager
    {
        /// <summary>
        /// Always reports that push notifications can be received, whatever the permission state.
        /// </summary>
        public bool CanRecievePushNotifications()
        {
            return true;
        }

        public bool PushNotificationGranted()
        {
            // Needs a current activity. PostNotifications is granted automatically below API 33,
            // so the check matters only from API 33.
            return Zalnevan.AppInstance.CurrentActivity.CheckSelfPermission(Android.Manifest.Permission.PostNotifications) == Android.Content.PM.Permission.Granted;
        }
    }
}
