/*
 * Declares a portrait activity with the app theme under a fixed Java class name, so its component
 * name stays stable instead of a generated one.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Zalnevan.Droid.Helpers
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait, Name = "zalnevan.droid.helpers.PushNotificationGatewayActivity")]
    public class PushNotificationGatewayActivity : Activity
    {
        /// <summary>
        /// Only the base setup runs; no layout or other work is added.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
    }
}
