/*
 * Opens a URL in whatever app handles ACTION_VIEW for it, started as a new task from the current
 * activity; the store page goes through the same path with a fixed Google Play link.
 */
using Android.Content;
using Android.Net;
using Zalnevan.Core.Interfaces;
using Zalnevan.Core;

namespace Zalnevan.Droid.Services
{
    public class OpenBrowser : IOpenBrowser
    {
        const string GOOGLE_PLAYSTORE_PAGE = "https://play.google.com/store/apps/details?id=com.garlanoapp.zalnevan";

        public void OpenURL(string URL)
        {
            try
            {
              // Any exception from parsing or starting the activity, such as no app for the link,
              // shows a translated message dialog instead; with no current activity nothing
              // happens and no message is shown.
              var uri = Android.Net.Uri.Parse(URL);
              var intent = new Intent(Intent.ActionView, uri);
              intent.SetFlags(ActivityFlags.NewTask);
              if(Zalnevan.AppInstance.CurrentActivity != null)
              {
                Zalnevan.AppInstance.CurrentActivity.StartActivity(intent);
              }
            }
            catch
            {
                Core.App.MessageDialog.SendMessage(TranslationManager.Translate("help.canNotOpenURL"));
            }
        }

        public void OpenStorePage()
        {
            OpenURL(GOOGLE_PLAYSTORE_PAGE);
        }
    }
}
