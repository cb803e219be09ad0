/*
 * Offers teacher, parent and student buttons. Each is labelled with the name of the profile the
 * view model returns for that type, and each opens the login for that profile. The screen also
 * watches InvalidAppVersion and, when it turns true, asks the user whether to go to the store
 * page.
 */
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Widget;
using Zalnevan.Core;
using Zalnevan.Core.ViewModels;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Droid.Views.LoginSignup
{
    /// <summary>
    /// One button per profile type; each opens the login for that profile.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.LoginSignup.ChooseUserProfileView")]
    public class ChooseUserProfileView : BaseView<ChooseUserProfileViewModel>
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.ChooseUserProfileView);

            PrepareActivity();
        }

        protected override void PrepareActivity()
        {
            FindViewById<TextView>(Resource.Id.pageTitle).Text = TranslationManager.Translate("choose.user.type.title");

            PrepareProfileButton(Resource.Id.buttonTeacher, UserProfileType.Teacher);
            PrepareProfileButton(Resource.Id.buttonParent, UserProfileType.Parent);
            PrepareProfileButton(Resource.Id.buttonStudent, UserProfileType.Student);

            base.PrepareActivity();
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        /// <summary>
        /// The login screen flags a version the server refused; the user is asked to update.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.InvalidAppVersion) && ViewModel.InvalidAppVersion)
            {
                // The {{appname}} placeholder in the translated text is filled in here; of the two
                // callbacks, the empty one does nothing and the other opens the store page.
                Core.App.MessageDialog.AskQuestion(TranslationManager.Translate("login.logout.oldVersion").Replace("{{appname}}", "Zalnevan"), "OK", TranslationManager.Translate("login.logout.oldVersionAction"), () => { }, Core.App.OpenBrowser.OpenStorePage);
            }
        }

        private void PrepareProfileButton(int id, UserProfileType type)
        {
            // The enum value is cast to int for the lookup, and the fetched profile object is
            // captured by the click handler, so the login receives that same object.
            var profile = ViewModel.GetUserProfile((int)type);
            Button button = FindViewById<Button>(id);
            button.Text = profile.Name;
            button.Click += (sender, e) => ViewModel.ShowLogin(profile);
        }
    }
}
