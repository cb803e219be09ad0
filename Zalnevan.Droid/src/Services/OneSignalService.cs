/*
 * Exposes the OneSignal SDK's user id and tags, and shows an in-app notice for a push that arrives
 * while the app is running. ShowNotification does nothing unless the app is running. It first
 * tells the settings view model that a push arrived. It then prepares a pending intent for the
 * gateway activity and shows a dark grey snackbar with the title and text, which the user can
 * swipe away.
 */
using System;
using Zalnevan.Core.Interfaces;

namespace Zalnevan.Droid.Services
{
    public class OneSignalService : IOneSignalService
    {
        /// <summary>
        /// Reads the id straight from the SDK's current user on each call; nothing is cached here.
        /// </summary>
        public string GetOneSignalId()
        {
            return OneSignalSDK.DotNet.OneSignal.User.OneSignalId;
        }

        public System.Collections.Generic.IDictionary<string, string> GetTags()
        {
            return OneSignalSDK.DotNet.OneSignal.User.GetTags();
        }

        public void ShowNotification(string title, string text, string channel)
        {
            if(Zalnevan.AppInstance.IsRunning())
            {
                try
                {
                    // Any exception from resolving or notifying the view model is swallowed, so
                    // the snackbar below is still shown.
                    var settingsViewModel = MvvmCross.Mvx.IoCProvider.Resolve<Zalnevan.Core.ViewModels.SettingsViewModel>();
                    settingsViewModel?.DidReceiveNotificationPush();
                }
                catch(System.Exception)
                {
                }


                 // ClearTop brings the gateway activity to the front if it is already in the back
                 // stack, closing the activities above it; the channel extra is only added when it
                 // is non-empty.
                 var intent = new Android.Content.Intent(Zalnevan.AppInstance.CurrentActivity, typeof(Zalnevan.Droid.Helpers.PushNotificationGatewayActivity));
                intent.AddFlags(Android.Content.ActivityFlags.ClearTop);
                if (!string.IsNullOrEmpty(channel))
                {
                   intent.PutExtra("channel", channel);
                }
                Android.App.PendingIntent pIntent = null;
                // Where IsAboveM holds, the Immutable flag is added; CancelCurrent in both
                // branches replaces any earlier pending intent with request code 0 that matches
                // this intent.
                if (Zalnevan.Droid.Helpers.ZalnevanUtils.IsAboveM())
                {
                    pIntent = Android.App.PendingIntent.GetActivity(Zalnevan.AppInstance.CurrentActivity, 0, intent, Android.App.PendingIntentFlags.CancelCurrent | Android.App.PendingIntentFlags.Immutable);
                }
                else
                {
                    pIntent = Android.App.PendingIntent.GetActivity(Zalnevan.AppInstance.CurrentActivity, 0, intent, Android.App.PendingIntentFlags.CancelCurrent);
                }

                var builder = new AndroidX.Core.App.NotificationCompat.Builder(Zalnevan.AppInstance.CurrentActivity)
                                        .SetContentIntent(pIntent)
                                        .SetSmallIcon(Resource.Drawable.notification_icon)
                                        .SetContentTitle(title)
                                        .SetContentText(text)
                                        .SetAutoCancel(true);
        
                try
            {
                // The message is shown on the activity's root content view as "title: text" for
                // 3000 ms.
                var snackbar = Google.Android.Material.Snackbar.Snackbar.Make(Zalnevan.AppInstance.CurrentActivity.FindViewById(Android.Resource.Id.Content), title + ": " + text, 3000);

                var snackBarView = snackbar.View;
                // yBegin is captured by the touch handler, so the Down position survives until the
                // matching Up event.
                Single yBegin = 0;

                //background color of snackbar
                snackBarView.SetBackgroundColor(Helpers.CustomColors.GreyDarkColor);
                
                //dismiss snackbar by sliding
                snackBarView.Touch += (v, e) =>
                {
                    switch (e.Event.Action)
                    {
                        case Android.Views.MotionEventActions.Down:
                            yBegin = e.Event.GetY();
                            break;
                        case Android.Views.MotionEventActions.Up:
                            var yEnd = e.Event.GetY();
                            // A vertical move of more than 20 pixels between press and release
                            // dismisses the snackbar; e.g. down at 10 and up at 35 gives 25 and
                            // dismisses, while up at 28 gives 18 and keeps it.
                            if (System.Math.Abs(yEnd - yBegin) > 20)
                            {
                                snackbar.Dismiss();
                            }
                            break;
                    }
                };

                snackbar.Show();
                }
                catch(System.Exception ex)
                {
                    // Failures while building or showing the snackbar are only logged to the
                    // console.
                    System.Console.WriteLine("ShowNotification FAIL" + ex.ToString());
                }
             }
        }
    }
}
