/*
 * Collects sign-up details, checks them locally and sends them to the account manager. Prepare
 * expects a UserLoginParameters carrying the parent picker, the chosen profile and an optional
 * e-mail. SignupCommand runs DoSignup, which stops early on a running request or on no connection,
 * then calls ValidateData. If the data passes, it calls SignupUser with three callbacks: success,
 * error and rejected app version. Each callback and the exception handler clear IsLoading, so the
 * command can be run again.
 */
namespace Zalnevan.Core.ViewModels
{
    using Zalnevan.Core.Helpers;
    using Microsoft.Extensions.Logging;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using System;

    /// <summary>
    /// Sign-up screen; the e-mail is prefilled from the login screen when one was typed there.
    /// </summary>
    public class SignupViewModel : BaseViewModel
    {
        public String Name { get; set; }

        public String Surname { get; set; }

        public String Email { get; set; }

        public String Password { get; set; }

        public String RepeatPassword { get; set; }

        public Boolean AcceptPrivacyPolicy { get; set; }

        public Boolean AlreadyLogged { get; private set; }

        public Models.UserProfile UserProfile { get; private set; }

        public ChooseUserProfileViewModel ParentViewModel { get; private set; }

        /// <summary>
        /// Picks the privacy page by translation language code; any unlisted code gets the Spanish
        /// page.
        /// </summary>
        public static string PrivacyPolicyURLString()
        {
            // The comparison is exact and case-sensitive, so any variation of a listed code gets
            // the default page.
            var code = TranslationManager.Translate("language.code");
            if (code == "en-us")
            {
                return "https://www.appmaker.example/en/security-and-privacy/";
            }
            else if (code == "de-de")
            {
               return  "https://appmaker.example/en/security-and-privacy-german-version/";
            }
            else if (code == "ca-es")
            {
                return "https://www.appmaker.example/ca/seguretat-i-privacitat/";
            }
            else
            {
                return "https://www.appmaker.example/es/seguridad-y-privacidad/";
            }
        }



        public SignupViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService) : base(logFactory, navigationService)
        {
            // The command runs DoSignup synchronously; the network work continues in the account
            // manager's callbacks.
            SignupCommand = new MvxCommand(DoSignup);
        }

        public override void Prepare(ViewModels.ParametersModels.EmptyParameters par)
        {

            // This is a direct cast, so a parameter that is not a UserLoginParameters throws
            // InvalidCastException here, and a null parameter fails on the next line.
            ParametersModels.UserLoginParameters parametro = (ParametersModels.UserLoginParameters)par;

            this.ParentViewModel = parametro.ParentViewModel;

            // DoSignup reads UserProfile.Type inside its try block, so a null profile is reported
            // through the catch.
            this.UserProfile = parametro.UserProfile;

            // Null or empty e-mail both become "".
            Email = String.IsNullOrEmpty(parametro.Email) ? "" : parametro.Email;

        }

        public IMvxCommand SignupCommand { get; private set; }

        private void DoSignup()
        {
            // Repeated taps are ignored while a sign-up request is still running.
            if (this.IsLoading)
            {
                return;
            }

            if (!InternetConnectionAvailable)
            {
                // The no-internet message is sent on the main thread, and IsLoading is left
                // unchanged.
                App.NavigationService.RunOnMainThread(ErrorManager.SendNoInternet);
                return;
            }

            try
            {
                // Validation failures show their own message, so only IsLoading needs resetting
                // here.
                if (this.ValidateData())
                {
                    IsLoading = true;
                    // The callbacks are positional: the first runs on success, the second receives
                    // an error message, and the third runs when the app version is rejected.
                    Managers.AccountManager.SharedInstance().SignupUser(this.Name, this.Surname, this.Email, this.Password, UserProfile.Type, () =>
                    {
                        IsLoading = false;

                        ShowChannelsViewModel();
                    }, (error) =>
                    {
                        IsLoading = false;

                        App.MessageDialog.SendMessage(error);
                    }, () =>
                    {
                        IsLoading = false;

                        ShowInvalidVersionMessage();
                    });
                }
                else
                {
                    IsLoading = false;
                }
            }
            catch (Exception ex)
            {
                IsLoading = false;

                // The shown message joins the error description with the exception's stack trace.
                App.MessageDialog.SendMessage(ErrorManager.GetErrorDescriptionFromException(new Exceptions.AccountException("Signup failed", ex)) + Environment.NewLine + ex.StackTrace.ToString());
            }
        }

        public static void ShowPrivacyLink()
        {
            App.OpenBrowser.OpenURL(PrivacyPolicyURLString());
        }

        /// <summary>
        /// Trims text fields and lower-cases the e-mail first, then checks in this order: privacy
        /// consent, required fields, matching passwords, password rule, e-mail format. Only the
        /// first failing check is reported.
        /// </summary>
        private Boolean ValidateData()
        {
            if (this.Name != null)
            {
                this.Name = this.Name.Trim();
            }
            if (this.Surname != null)
            {
                this.Surname = this.Surname.Trim();
            }
            if (this.Email != null)
            {
                this.Email = this.Email.Trim();
                this.Email = this.Email.ToLower();
            }

            // Consent is checked first, so while it is unchecked no other error is shown.
            if (!AcceptPrivacyPolicy)
            {
                App.MessageDialog.SendMessage(TranslationManager.Translate("signup.ERROR_AGREE"));
                return false;
            }

            // A field containing only spaces counts as missing.
            if (String.IsNullOrWhiteSpace(this.Name) || String.IsNullOrWhiteSpace(this.Surname) || String.IsNullOrWhiteSpace(this.Email) || String.IsNullOrWhiteSpace(this.Password) || String.IsNullOrWhiteSpace(this.RepeatPassword))
            {
                App.MessageDialog.SendMessage(TranslationManager.Translate("signup.requiredFields"));

                return false;
            }

            // Passwords are compared exactly and are not trimmed, so a trailing space makes them
            // differ.
            if (this.Password != this.RepeatPassword)
            {
                App.MessageDialog.SendMessage(TranslationManager.Translate("signup.passwordsMustBeEquals"));

                return false;
            }

            if (!RegexUtilities.IsValidPassword(this.Password))
            {
                App.MessageDialog.SendMessage(TranslationManager.Translate("signup.invalidPassword"));

                return false;
            }

            if (!RegexUtilities.IsValidEmail(this.Email))
            {
                App.MessageDialog.SendMessage(TranslationManager.Translate("signup.invalidEmail"));

                return false;
            }

            return true;
        }

        /// <summary>
        /// The first button does nothing; the second opens the store page to update.
        /// </summary>
        private static void ShowInvalidVersionMessage()
        {
            // The {{appname}} placeholder in the translated text is replaced before the dialog is
            // shown.
            App.MessageDialog.AskQuestion(TranslationManager.Translate("login.logout.oldVersion").Replace("{{appname}}", "Zalnevan"), "OK", TranslationManager.Translate("login.logout.oldVersionAction"),() =>
            {
            },
            () =>
            {
                App.OpenBrowser.OpenStorePage();
            });
        }

        private static void ShowChannelsViewModel()
        {
            // Called from the success callback; closes the current screen and shows the channels
            // view.
            App.CurrentViewModel.CloseViewModelAndShowChannelsView();
        }



    }
}
