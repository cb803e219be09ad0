/*
 * Requests a password reset for an e-mail address and reports the outcome in message dialogs.
 * Prepare takes the profile, parent view model and starting e-mail from the navigation parameters.
 * The command then runs DoChangePassword, which checks the loading flag and connectivity,
 * normalises and checks the e-mail in Validate, and hands it with the profile to
 * AccountManager.ForgotPassword. IsLoading is set just before the request and cleared by its
 * success callback, its failure callback or the catch block.
 */
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Models;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Exceptions;
using Zalnevan.Core.ViewModels.ParametersModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Zalnevan.Core.ViewModels
{
    public class ChangePasswordViewModel : BaseViewModel
    {
        #region Initialization

        public ChangePasswordViewModel(ILoggerFactory logFactory , IMvxNavigationService navigationService) : base(logFactory , navigationService)
        {
            // The command takes no parameter; the address comes from the bound Email property.
            ChangePasswordCommand = new MvxCommand(DoChangePassword);
        }

        public override void Prepare(EmptyParameters loginParams)
        {
            // Throws if the parameters are not UserLoginParameters.
            var parameter = (UserLoginParameters) loginParams;

            // Kept so it can be sent with the e-mail in the reset request.
            UserProfile = parameter.UserProfile;
            ParentViewModel = parameter.ParentViewModel;
            // A null e-mail becomes an empty string so Validate and bindings never see null.
            Email = parameter.Email != null ? parameter.Email : "";
        }

        #endregion

        #region Properties

        private string _email;

        public string Email
        {
            get => _email;
            // Raises a change on every assignment, even when the value is unchanged, so Validate's
            // two writes notify twice.
            set
            {
                _email = value;
                RaisePropertyChanged(nameof(Email));
            }
        }

        public UserProfile UserProfile { get; private set; }

        public ChooseUserProfileViewModel ParentViewModel { get; private set; }

        #endregion

        #region Commands

        public IMvxCommand ChangePasswordCommand { get; private set; }

        private void DoChangePassword()
        {
            // Ignores taps while a reset request is pending.
            if (IsLoading) return;
            // Offline taps show a message and send nothing; IsLoading is not touched on this path.
            if (!InternetConnectionAvailable)
            {
                App.MessageDialog.SendMessage(TranslationManager.Translate("noInternetConnection"));
                return;
            }

            try
            {
                // A failed check has already shown its own message, and the request is skipped
                // with IsLoading still false.
                if (Validate())
                {
                    // Set before the call so later taps return early until one of the two
                    // callbacks clears it.
                    IsLoading = true;
                    AccountManager.SharedInstance().ForgotPassword(
                        Email , UserProfile ,

                        () =>
                        {
                            IsLoading = false;
                            // The screen closes only after the user dismisses the success message.
                            ShowMessageRecoverSuccessfulPassword(() =>
                            {
                                CloseViewModel();
                            });
                        } ,

                        (message) =>
                        {
                            IsLoading = false;
                            // The failure text from the account manager is shown as given.
                            App.MessageDialog.SendMessage(message);
                        });
                }
            }
            catch (System.Exception exception)
            {
                // Without this reset, an exception thrown after IsLoading was set would leave
                // every later tap ignored.
                IsLoading = false;
                // Exceptions thrown synchronously show the error description followed by the stack
                // trace.
                App.MessageDialog.SendMessage(System.String.Format("{0}{1}{2}" ,
                    ErrorManager.GetErrorDescriptionFromException(new AccountException("Change password failed" , exception)) ,
                    System.Environment.NewLine , exception.StackTrace.ToString()));
            }
        }

        private bool Validate()
        {
            if (Email != null)
            {
                // Normalised and written back, so the field shows the trimmed lowercase address
                // that is sent.
                Email = Email.Trim();
                Email = Email.ToLower();
            }

            // An all-space entry is already empty after Trim and fails here.
            if (System.String.IsNullOrWhiteSpace(Email))
            {
                App.MessageDialog.SendMessage(TranslationManager.Translate("login.requiredFields"));
                return false;
            }
            return true;
        }

        public void ShowMessageRecoverSuccessfulPassword(System.Action action)
        {
            // The first argument is null, and the completion action is passed through to the
            // dialog.
            App.MessageDialog.SendMessage(null  , TranslationManager.Translate("forgotPassword.success") , action);
        }
        #endregion
    }
}
