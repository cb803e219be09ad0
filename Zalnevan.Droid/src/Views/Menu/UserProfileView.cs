/*
 * Shows the current account's initials, full name, email and the app version as static text, read
 * once from the view model in PrepareActivity. The view does not listen for property changes, so
 * the values shown stay as they were when the screen opened.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Zalnevan.Core;
using Zalnevan.Core.ViewModels;

namespace Zalnevan.Droid.Views.Menu
{
    /// <summary>
    /// Read-only profile of the current account and the app version.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.Menu.UserProfileView")]
    public class UserProfileView : BaseView<UserProfileViewModel>
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.UserProfileView);

            PrepareActivity();
        }

        protected override void PrepareActivity()
        {
            FindViewById<TextView>(Resource.Id.textClose).Text = TranslationManager.Translate("close");
            FindViewById<TextView>(Resource.Id.pageTitle).Text = TranslationManager.Translate("menuItem.profile");
            FindViewById<TextView>(Resource.Id.textInitials).Text = ViewModel.CapitalLetters;
            FindViewById<TextView>(Resource.Id.textFullName).Text = ViewModel.FullName;
            FindViewById<TextView>(Resource.Id.textEmail).Text = ViewModel.Email;
            FindViewById<TextView>(Resource.Id.textAppVersion).Text = ViewModel.AppVersion;

            base.PrepareActivity();
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            // The close text is looked up again here because no field keeps it, and a tap asks the
            // view model to close.
            FindViewById<TextView>(Resource.Id.textClose).Click += (sender, e) => ViewModel.CloseViewModel();
        }
    }
}
