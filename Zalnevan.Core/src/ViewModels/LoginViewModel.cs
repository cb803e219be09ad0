/*
 * Signs a user in for a chosen profile, either by email and password or by a token from Google,
 * Microsoft or Apple, all through AccountManager.LoginUser. Each call passes three callbacks:
 * success, which shows the channels view; error, which shows the message; and rejected app
 * version, which flags the parent ChooseUserProfileViewModel. IsLoading blocks repeat submissions
 * and is cleared in every callback and on exception. Prepare must receive UserLoginParameters,
 * whose profile, parent and email are passed on to the signup and change-password screens.
 */
namespace Zalnevan.Core.ViewModels
{
    using System;
    using Zalnevan.Core.Helpers;
    using Microsoft.Extensions.Logging;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;

    public class LoginViewModel : BaseViewModel
    {
        private string _email;
        private string _password;

        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                RaisePropertyChanged(() => Email);
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        public Models.UserProfile UserProfile { get; private set; }

        public ChooseUserProfileViewModel ParentViewModel { get; private set; }

        public LoginViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService) : base(logFactory, navigationService)
        {

            LoginCommand = new MvxCommand(Login);
            ForgotPasswordCommand = new MvxCommand(ChangePassword);
            SignupCommand = new MvxCommand(Signup);

        }

        public override void Prepare(ViewModels.ParametersModels.EmptyParameters loginParams)
        {

            // A direct cast, so any other parameter type throws InvalidCastException; a null Email
            // becomes an empty string.
            var parameters = (ParametersModels.UserLoginParameters)loginParams;
            this.UserProfile = parameters.UserProfile;
            this.ParentViewModel = parameters.ParentViewModel;
            this.Email = parameters.Email ?? "";

        }

        public IMvxCommand LoginCommand { get; private set; }

        public IMvxCommand ForgotPasswordCommand { get; private set; }

        public IMvxCommand SignupCommand { get; private set; }

        public bool CanAddGoogleAccount()
        {
            return Managers.AccountManager.SharedInstance().CanAddGoogleAccount();
        }

        public bool CanAddMicrosoftAccount()
        {
            return Managers.AccountManager.SharedInstance().CanAddMicrosoftAccount();
        }

        public bool CanAddASppleAccount()
        {
            return Managers.AccountManager.SharedInstance().CanAddAppleAccount();
        }

        public void GoogleLogin(string idToken)
        {
            // The provider character is both appended to the token and passed separately: Google
            // '0', Microsoft '1', Apple '3', so token "abc" becomes "abc0" for Google.
            DoSocialLogin(idToken + '0', '0');
        }

        public void MicrosoftLogin(string idToken)
        {
            DoSocialLogin(idToken + '1', '1');
        }

        public void AppleLogin(string idToken)
        {
            DoSocialLogin(idToken + '3', '3');
        }

        private void Login()
        {

            // While a request is pending a second tap does nothing.
            if (this.IsLoading)
            {
                return;
            }

            if (!InternetConnectionAvailable)
            {
                // The no-internet message is dispatched to the main thread before it is shown.
                App.NavigationService.RunOnMainThread(ErrorManager.SendNoInternet);
                return;
            }

            try
            {
                if (this.Validate())
                {
                    IsLoading = true;

                    // A null token selects the email-and-password path; the success and error
                    // callbacks move to the main thread before touching IsLoading or the UI, while
                    // the version callback runs on whatever thread invokes it.
                    Managers.AccountManager.SharedInstance().LoginUser(this.Email, this.Password, null, this.UserProfile.Type, () =>
                    {
                        App.NavigationService.RunOnMainThread(() =>
                        {
                            IsLoading = false;
                            ShowChannelsViewModel();
                        });
                    }, (obj) =>
                    {
                        App.NavigationService.RunOnMainThread(() =>
                        {
                            IsLoading = false;
                            App.MessageDialog.SendMessage(obj);
                        });
                    }, () =>
                    {
                        IsLoading = false;
                        // Flags the ChooseUserProfileViewModel that opened this screen, so its
                        // view can ask for an update.
                        ParentViewModel.InvalidAppVersion = true;
                    });
                }
            }
            catch (Exception ex)
            {
                IsLoading = false;

                // The exception is wrapped in AccountException to get a description, and its stack
                // trace is appended to the shown message.
                App.MessageDialog.SendMessage(ErrorManager.GetErrorDescriptionFromException(new Exceptions.AccountException("Login failed", ex)) + Environment.NewLine + ex.StackTrace.ToString());
            }
        }

        private void DoSocialLogin(string token, char socialAccountType)
        {
            if (!IsLoading)
            {
                try
                {
                    IsLoading = true;

                    // Email and password are null and the token is given; unlike Login, these
                    // callbacks are not dispatched to the main thread.
                    Managers.AccountManager.SharedInstance().LoginUser(null, null, token, this.UserProfile.Type, () =>
                    {
                        IsLoading = false;

                        ShowChannelsViewModel();
                    }, (obj) =>
                    {
                        IsLoading = false;
                        // Every failure path here, including the catch, calls ResetSocialType with
                        // the same provider character used for the token.
                        App.SocialAccountService.ResetSocialType(socialAccountType);
                        App.MessageDialog.SendMessage(obj);
                    }, () =>
                    {
                        App.SocialAccountService.ResetSocialType(socialAccountType);
                        IsLoading = false;
                        ParentViewModel.InvalidAppVersion = true;
                    });
                }
                catch (Exception ex)
                {
                    App.SocialAccountService.ResetSocialType(socialAccountType);
                    IsLoading = false;

                    App.MessageDialog.SendMessage(ErrorManager.GetErrorDescriptionFromException(new Exceptions.AccountException("Login failed", ex)) + Environment.NewLine + ex.StackTrace.ToString());
                }
            }
        }

        private void Signup()
        {
            // Forwarding Email lets the signup screen start with the address already typed.
            this.NavigationService.Navigate<SignupViewModel, ParametersModels.UserLoginParameters>(new ViewModels.ParametersModels.UserLoginParameters(this.UserProfile, this.ParentViewModel, this.Email));
        }

        private void ChangePassword()
        {
            this.NavigationService.Navigate<ChangePasswordViewModel, ParametersModels.UserLoginParameters>(new ViewModels.ParametersModels.UserLoginParameters(this.UserProfile, this.ParentViewModel, this.Email));
        }

        private Boolean Validate()
        {
            if (this.Email != null)
            {
                this.Email = this.Email.Trim();
                this.Email = this.Email.ToLower();
            }

            // Empty or whitespace-only fields show the required-fields message and stop the login.
            if (String.IsNullOrWhiteSpace(this.Email) || String.IsNullOrWhiteSpace(this.Password))
            {
                App.MessageDialog.SendMessage(TranslationManager.Translate("login.requiredFields"));

                return false;
            }

            return true;
        }

        void ShowChannelsViewModel()
        {
            App.CurrentViewModel.CloseViewModelAndShowChannelsView();
        }

    }
}
