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
            // Below API 33 notifications need no permission (PostNotifications is unknown there and
            // reads as denied), so only from API 33 is it checked, on the current activity.
            return !ZalnevanUtils.IsTriamisu() || Zalnevan.AppInstance.CurrentActivity.CheckSelfPermission(Android.Manifest.Permission.PostNotifications) == Android.Content.PM.Permission.Granted;
        }
    }
}
