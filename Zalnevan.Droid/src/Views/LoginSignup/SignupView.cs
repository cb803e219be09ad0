/*
 * Collects a new account's name, surname, e-mail, password twice and privacy consent, and hands
 * them to the view model only when Sign up is tapped. Unlike the login screen, the fields are not
 * tied to the view model as the user types, so the view model sees only their values at that tap.
 * Only the e-mail starts filled, from the view model. The privacy link text opens the policy
 * through a static view model method, and IsLoading drives the progress indicator.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Zalnevan.Core;
using Zalnevan.Core.ViewModels;

namespace Zalnevan.Droid.Views.LoginSignup
{
    /// <summary>
    /// Sign-up form for the chosen profile; the fields go to the view model when the user signs up.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", WindowSoftInputMode = SoftInput.AdjustResize, Name = "Zalnevan.Droid.Views.LoginSignup.SignupView")]
    public class SignupView : BaseView<SignupViewModel>
    {
        private EditText _editName;
        private EditText _editSurname;
        private EditText _editEmail;
        private EditText _editPassword;
        private EditText _editRepeatPassword;
        private SwitchCompat _switchPrivacy;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.SignupView);

            PrepareActivity();
        }

        protected override void PrepareActivity()
        {
            FindViewById<TextView>(Resource.Id.pageTitle).Text = TranslationManager.Translate("login.signup");
            _editName = FindViewById<EditText>(Resource.Id.editName);
            _editName.Hint = TranslationManager.Translate("login.name");
            _editSurname = FindViewById<EditText>(Resource.Id.editSurname);
            _editSurname.Hint = TranslationManager.Translate("login.surname");
            _editEmail = FindViewById<EditText>(Resource.Id.editEmail);
            _editEmail.Hint = TranslationManager.Translate("login.email");
            _editEmail.Text = ViewModel.Email;
            _editPassword = FindViewById<EditText>(Resource.Id.editPassword);
            _editPassword.Hint = TranslationManager.Translate("login.password");
            _editRepeatPassword = FindViewById<EditText>(Resource.Id.editRepeatPassword);
            _editRepeatPassword.Hint = TranslationManager.Translate("login.repeatPassword");
            _switchPrivacy = FindViewById<SwitchCompat>(Resource.Id.switchPrivacy);
            // The consent text is split in two: the switch carries the first part and the tappable
            // link the second.
            _switchPrivacy.Text = TranslationManager.Translate("signup.AGREE.part1");
            FindViewById<TextView>(Resource.Id.textPrivacyLink).Text = TranslationManager.Translate("signup.AGREE.part2");
            FindViewById<Button>(Resource.Id.buttonSignup).Text = TranslationManager.Translate("login.signup");

            base.PrepareActivity();
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            // ShowPrivacyLink is called on the class, not on this screen's view model instance.
            FindViewById<TextView>(Resource.Id.textPrivacyLink).Click += (sender, e) => SignupViewModel.ShowPrivacyLink();
            FindViewById<Button>(Resource.Id.buttonSignup).Click += Signup_OnClick;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.IsLoading))
                SetProgressVisibility(ViewModel.IsLoading);
        }

        private void Signup_OnClick(object sender, EventArgs e)
        {
            // Every field is copied before the command runs, so the command sees all values
            // together, both passwords included as typed.
            ViewModel.Name = _editName.Text;
            ViewModel.Surname = _editSurname.Text;
            ViewModel.Email = _editEmail.Text;
            ViewModel.Password = _editPassword.Text;
            ViewModel.RepeatPassword = _editRepeatPassword.Text;
            // The switch state goes in as a flag; what an unchecked switch means is left to the
            // view model.
            ViewModel.AcceptPrivacyPolicy = _switchPrivacy.Checked;

            ViewModel.SignupCommand.Execute();
        }
    }
}
