/*
 * Collects the e-mail for a password reset and runs the view model's reset command. The field and
 * ViewModel.Email are kept in step both ways. Each keystroke writes to the view model, and a
 * change raised by the view model writes back to the field only when the two texts differ.
 */
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Zalnevan.Core;
using Zalnevan.Core.ViewModels;

namespace Zalnevan.Droid.Views.LoginSignup
{
    /// <summary>
    /// Asks for the e-mail of the account whose password is to be reset.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", WindowSoftInputMode = SoftInput.AdjustResize, Name = "Zalnevan.Droid.Views.LoginSignup.ChangePasswordView")]
    public class ChangePasswordView : BaseView<ChangePasswordViewModel>
    {
        private EditText _editEmail;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.ChangePasswordView);

            PrepareActivity();
        }

        protected override void PrepareActivity()
        {
            FindViewById<TextView>(Resource.Id.pageTitle).Text = TranslationManager.Translate("login.forgot.password");
            _editEmail = FindViewById<EditText>(Resource.Id.editEmail);
            _editEmail.Hint = TranslationManager.Translate("login.email");
            _editEmail.Text = ViewModel.Email;
            FindViewById<Button>(Resource.Id.buttonResetPassword).Text = TranslationManager.Translate("forgotPassword.action");

            base.PrepareActivity();
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            // Every keystroke updates Email, so the view model already holds the current text when
            // the reset command runs.
            _editEmail.TextChanged += (sender, e) => ViewModel.Email = _editEmail.Text;
            FindViewById<Button>(Resource.Id.buttonResetPassword).Click += (sender, e) => ViewModel.ChangePasswordCommand.Execute();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        /// <summary>
        /// Validation writes the normalised e-mail back; the field shows it.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.IsLoading):
                    SetProgressVisibility(ViewModel.IsLoading);
                    break;
                case nameof(ViewModel.Email):
                    // The comparison stops a loop: writing the same text back would raise
                    // TextChanged, which would set Email again and could notify once more.
                    if (_editEmail.Text != ViewModel.Email)
                        _editEmail.Text = ViewModel.Email;
                    break;
            }
        }
    }
}
