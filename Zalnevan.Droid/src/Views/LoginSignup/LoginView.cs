/*
 * Signs a user in for the profile chosen before, by e-mail and password or through Google or
 * Microsoft. The e-mail and password fields write each keystroke into the view model, and the
 * e-mail returns to its field when the view model changes it. Google sign-in leaves the activity
 * and comes back through OnActivityResult with an id token. Microsoft sign-in runs on a worker
 * task and returns to the UI thread with its token or its error.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;
using Android.OS;
using Android.Views;
using Android.Widget;
using Zalnevan.Core;
using Zalnevan.Core.Exceptions;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.ViewModels;
using Zalnevan.Droid.Services;

namespace Zalnevan.Droid.Views.LoginSignup
{
    /// <summary>
    /// E-mail and password sign-in for the chosen profile, plus Google and Microsoft.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", WindowSoftInputMode = SoftInput.AdjustResize, Name = "Zalnevan.Droid.Views.LoginSignup.LoginView")]
    public class LoginView : BaseView<LoginViewModel>
    {
        private EditText _editEmail;
        private EditText _editPassword;
        private Button _buttonGoogle;
        private Button _buttonMicrosoft;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.LoginView);

            PrepareActivity();
        }

        protected override void PrepareActivity()
        {
            // The page title is the chosen profile's name rather than a translated string.
            FindViewById<TextView>(Resource.Id.pageTitle).Text = ViewModel.UserProfile.Name;
            _editEmail = FindViewById<EditText>(Resource.Id.editEmail);
            _editEmail.Hint = TranslationManager.Translate("login.email");
            _editEmail.Text = ViewModel.Email;
            _editPassword = FindViewById<EditText>(Resource.Id.editPassword);
            _editPassword.Hint = TranslationManager.Translate("login.password");
            FindViewById<Button>(Resource.Id.buttonLogin).Text = TranslationManager.Translate("login.action");
            FindViewById<TextView>(Resource.Id.textForgotPassword).Text = TranslationManager.Translate("login.forgot.password");
            FindViewById<TextView>(Resource.Id.textSignup).Text = TranslationManager.Translate("login.signup");

            // A second account may not come from a provider the first one already uses.
            _buttonGoogle = FindViewById<Button>(Resource.Id.buttonGoogle);
            // A hidden button still gets its click handler in Subscribe but cannot be tapped.
            _buttonGoogle.Visibility = ViewModel.CanAddGoogleAccount() ? ViewStates.Visible : ViewStates.Gone;
            _buttonMicrosoft = FindViewById<Button>(Resource.Id.buttonMicrosoft);
            _buttonMicrosoft.Visibility = ViewModel.CanAddMicrosoftAccount() ? ViewStates.Visible : ViewStates.Gone;

            base.PrepareActivity();
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            _editEmail.TextChanged += (sender, e) => ViewModel.Email = _editEmail.Text;
            // The password is never written back into its field, unlike the e-mail.
            _editPassword.TextChanged += (sender, e) => ViewModel.Password = _editPassword.Text;
            FindViewById<Button>(Resource.Id.buttonLogin).Click += (sender, e) => ViewModel.LoginCommand.Execute();
            FindViewById<TextView>(Resource.Id.textForgotPassword).Click += (sender, e) => ViewModel.ForgotPasswordCommand.Execute();
            FindViewById<TextView>(Resource.Id.textSignup).Click += (sender, e) => ViewModel.SignupCommand.Execute();
            _buttonGoogle.Click += Google_OnClick;
            _buttonMicrosoft.Click += Microsoft_OnClick;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        /// <summary>
        /// Validation trims and lower-cases the e-mail; the field shows what is sent.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.IsLoading):
                    SetProgressVisibility(ViewModel.IsLoading);
                    break;
                case nameof(ViewModel.Email):
                    // Only a differing value is written back, so the field's own TextChanged does
                    // not set Email again in a loop.
                    if (_editEmail.Text != ViewModel.Email)
                        _editEmail.Text = ViewModel.Email;
                    break;
            }
        }

        /// <summary>
        /// Google's sign-in screen asks for the account; its result comes back to OnActivityResult.
        /// </summary>
        private void Google_OnClick(object sender, EventArgs e)
        {
            // The request code lets OnActivityResult recognise this result; the API client comes
            // from SocialAccountService.
            StartActivityForResult(Auth.GoogleSignInApi.GetSignInIntent(SocialAccountService.GetGoogleApiClient()), SocialAccountService.GOOGLE_SIGNIN_ACTIVITY_RESULT);
        }

        /// <summary>
        /// The chosen account's id token logs in; a cancelled or failed sign-in says so.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Results for other request codes are handled only by the base class.
            if (requestCode != SocialAccountService.GOOGLE_SIGNIN_ACTIVITY_RESULT)
                return;
            GoogleSignInResult result = Auth.GoogleSignInApi.GetSignInResultFromIntent(data);
            // A null result and an unsuccessful one are treated alike and both show the generic
            // server error text.
            if (result != null && result.IsSuccess)
                ViewModel.GoogleLogin(result.SignInAccount.IdToken);
            else
                Core.App.MessageDialog.SendMessage(TranslationManager.Translate("server.error"));
        }

        /// <summary>
        /// MSAL asks for the Microsoft account over this activity; a failure is shown as the
        /// view model shows a failed login.
        /// </summary>
        private void Microsoft_OnClick(object sender, EventArgs e)
        {
            // The interactive token request runs on a pool thread, so the click handler returns at
            // once; every view model and dialog call is posted back with RunOnUiThread.
            Task.Run(async () =>
            {
                try
                {
                    // Only the User.Read scope is requested, and the id token, not the access
                    // token, is passed on.
                    var result = await SocialAccountService.GetMicrosoftClient().AcquireTokenInteractive(new[] { "User.Read" }).ExecuteAsync();
                    RunOnUiThread(() => ViewModel.MicrosoftLogin(result.IdToken));
                }
                catch (Exception ex)
                {
                    // Any failure, a cancelled prompt included, is wrapped in an AccountException,
                    // and ErrorManager builds the shown message from that wrapped exception.
                    RunOnUiThread(() => Core.App.MessageDialog.SendMessage(ErrorManager.GetErrorDescriptionFromException(new AccountException("Login failed", ex))));
                }
            });
        }
    }
}
