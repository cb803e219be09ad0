/*
 * These tests drive the sign-in screens and several screens reached after sign-in. ShowLogin
 * starts the app and picks a profile on the chooser. UntilLicenceRefusal ends each successful
 * sign-in: it waits for the channel list and the server error alert, then expects the chooser as
 * the only activity. Several tests also call the server directly through WSConnector or read
 * SchoolData to check the result. The Google test picks its account through an environment
 * variable, which is cleared in a finally block.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Host;
using Android.Views;
using Android.Widget;
using Microsoft.Extensions.DependencyInjection;
using MvvmCross.DroidX.RecyclerView;
using Sentry;
using Xunit;
using Zalnevan.Core;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Managers;
using Zalnevan.Core.ViewModels;
using Zalnevan.Core.ViewModels.ParametersModels;
using Zalnevan.Droid.Views;
using Zalnevan.Droid.Views.LoginSignup;
using Zalnevan.Droid.Views.Menu;
using Zalnevan.Server;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Tests
{
    /// <summary>The profile chooser, sign-in, sign-up, password reset, account switcher, profile and web pages,
    /// driven through their views on the device stand-in. Every real sign-in ends at the licence refusal.</summary>
    public class ViewsLoginTests
    {
        private static string T(string key) => TranslationManager.Translate(key);
        /// <summary>
        /// Alert buttons are matched by their text in upper case, so the OK text is upper-cased
        /// once here.
        /// </summary>
        private static string Ok => T("dialog.action.ok").ToUpper();
        private static void Tap(string id) => Device.Tap(Device.Find<View>(id));
        private static void Type(string id, string text) => Device.Type(Device.Find<TextView>(id), text);
        /// <summary>
        /// Resolves the server's SchoolData from the test server's services; GetRequiredService
        /// throws if it is not registered.
        /// </summary>
        private static SchoolData School => TestServer.Services.GetRequiredService<SchoolData>();

        private static async Task ShowLogin(string profileButton)
        {
            await DroidApp.Start();
            DroidApp.WaitForScreen<ChooseUserProfileView>();
            Tap(profileButton);
            DroidApp.WaitForScreen<LoginView>();
        }

        /// <summary>The refusal's alert, then its OK leads back to the profile chooser as the only screen.</summary>
        private static void UntilLicenceRefusal()
        {
            DroidApp.WaitForScreen<ChannelsView>();
            // The alert can take up to 60 seconds, well beyond the default wait, because it comes
            // only after sign-in and the server call that follows.
            DroidApp.WaitForText(T("server.error"), 60000);
            Device.Tap(Ok);
            DroidApp.WaitForScreen<ChooseUserProfileView>();
            // A single remaining activity shows that the back stack was cleared, not just that the
            // chooser was pushed on top.
            Assert.Single(Device.Activities);
        }

        [Fact]
        public async Task A1_A2_ChooserThenLogin_WrongPasswordSaysSo_RightPasswordEndsAtTheLicenceRefusal()
        {
            await ShowLogin("buttonTeacher");
            var login = (LoginView)DroidApp.Screen;
            // The profile button chosen on the chooser decides the profile type the login screen
            // signs in with.
            Assert.Equal(UserProfileType.Teacher, login.ViewModel.UserProfile.Type);

            Type("editEmail", " Ana.Garcia@Escola.example ");
            Type("editPassword", "Pissarra-2025");
            Tap("buttonLogin");
            DroidApp.WaitForText(T("login.invalidCredentials"));
            Device.Tap(Ok);
            // After the refusal the email field holds Enrolled.Ana rather than the padded,
            // mixed-case text typed, so the typed address was rewritten.
            Assert.Equal(Enrolled.Ana, Device.Find<EditText>("editEmail").Text);

            // Only the password is retyped; the rewritten email is kept.
            Type("editPassword", Enrolled.AnaPassword);
            Tap("buttonLogin");
            UntilLicenceRefusal();
        }

        [Fact]
        public async Task A3_SocialButtons_MicrosoftUnreachableSaysSo_GoogleSignInAfterARefusedAccountEndsAtTheLicenceRefusal()
        {
            await ShowLogin("buttonStudent");

            Tap("buttonMicrosoft");
            DroidApp.WaitFor(() => Device.ShownDialog != null, "the Microsoft sign-in error");
            // The Microsoft sign-in fails here, and its alert message is checked only by its
            // opening words.
            Assert.StartsWith("Login failed", ((AlertDialog)Device.ShownDialog).Message);
            Device.Tap(Ok);

            // An account the school does not know is refused and signed out; Google's sign-in screen then signs in another.
            Environment.SetEnvironmentVariable("ZALNEVAN_GOOGLE_ACCOUNT", "google-id-nadie");
            // try/finally clears the variable even when an assertion fails, so later tests do not
            // inherit the chosen Google account.
            try
            {
                Tap("buttonGoogle");
                DroidApp.WaitForText(T("login.invalidCredentials"));
                Device.Tap(Ok);
                // A second Google account is picked right after the refused one, on the same login
                // screen.
                Environment.SetEnvironmentVariable("ZALNEVAN_GOOGLE_ACCOUNT", "google-id-laia");
                Tap("buttonGoogle");
                DroidApp.WaitForScreen<ChannelsView>();
                UntilLicenceRefusal();
            }
            finally
            {
                // Setting the variable to null removes it from the process environment.
                Environment.SetEnvironmentVariable("ZALNEVAN_GOOGLE_ACCOUNT", null);
            }
        }

        [Fact]
        public async Task A4_SignupFromTheLogin_AsksForThePrivacyConsent_NewFamilyEndsAtTheLicenceRefusal()
        {
            // A new address on each run makes sure sign-up creates an account rather than meeting
            // an existing one.
            var email = $"nova.{Guid.NewGuid():N}@casa.example";
            await ShowLogin("buttonParent");
            Type("editEmail", email);
            Tap("textSignup");
            DroidApp.WaitForScreen<SignupView>();
            // The address typed on the login screen is carried over to the sign-up form.
            Assert.Equal(email, Device.Find<EditText>("editEmail").Text);

            Type("editName", "Núria");
            Type("editSurname", "Mas");
            Type("editPassword", "Berenar-2025");
            Type("editRepeatPassword", "Berenar-2025");
            Tap("buttonSignup");
            // Until the privacy switch is on, sign-up is refused with an alert.
            DroidApp.WaitForText(T("signup.ERROR_AGREE"));
            Device.Tap(Ok);
            Tap("textPrivacyLink");
            Assert.Equal(SignupViewModel.PrivacyPolicyURLString(), Device.ExternalIntents.Last().Data.ToString());

            Tap("switchPrivacy");
            Tap("buttonSignup");
            UntilLicenceRefusal();
            // Signing in directly with the same credentials proves that the account was created on
            // the server with the typed name.
            var (account, result) = await new WSConnector(email, "Berenar-2025", UserProfileType.Parent, null).LoginUser();
            Assert.Equal(WSConnectorResult.SUCCESS, result);
            Assert.Equal(("Núria", "Mas"), (account.Name, account.Surname));
        }

        [Fact]
        public async Task A5_ForgotPasswordFromTheLogin_ServerSendsTheReset_BackToTheLogin()
        {
            await ShowLogin("buttonParent");
            Type("editEmail", "Pere.Soler@casa.example ");
            Tap("textForgotPassword");
            DroidApp.WaitForScreen<ChangePasswordView>();
            // The address reaches the reset screen exactly as typed, trailing space included.
            Assert.Equal("Pere.Soler@casa.example ", Device.Find<EditText>("editEmail").Text);

            // An unknown e-mail: the server's error is shown and the screen stays usable.
            Type("editEmail", "nadie@casa.example");
            Tap("buttonResetPassword");
            // An unknown address gets the server's error, and the screen stays open for another
            // try.
            DroidApp.WaitForText(T("server.error"));
            Device.Tap(Ok);
            Type("editEmail", "Pere.Soler@casa.example ");
            Tap("buttonResetPassword");
            DroidApp.WaitForText(T("forgotPassword.success"));
            Device.Tap(Ok);
            DroidApp.WaitForScreen<LoginView>();
            // The lock guards reading the reset list, which the server may be writing to. The
            // recorded address is lower-case with no trailing space.
            lock (School)
                Assert.Contains("pere.soler@casa.example", School.PasswordResets);
        }

        [Fact]
        public async Task A33_ChangeUser_MarksTheCurrent_RefusesAThird_SaveSwitchesToTheTappedOne()
        {
            await DroidApp.StartSignedIn(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            DroidApp.WaitForScreen<ChannelsView>();
            var (joan, result) = await new WSConnector(Enrolled.Joan, Enrolled.JoanPassword, UserProfileType.Teacher, null).LoginUser();
            Assert.Equal(WSConnectorResult.SUCCESS, result);
            // The second account is signed in through the connector and placed into the private
            // field by reflection, so two accounts exist without going through the screens.
            typeof(AccountManager).GetField("_secondaryAccount", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(AccountManager.SharedInstance(), joan);

            DroidApp.Navigate<ChangeUserViewModel>();
            DroidApp.WaitForText("Joan Puig");
            // Returns the check mark's visibility for each account row, read on the UI thread.
            ViewStates[] Checks() => Device.Run(() =>
            {
                var list = Device.Find<MvxRecyclerView>("recyclerAccounts");
                return Enumerable.Range(0, list.ChildCount).Select(i => list.GetChildAt(i).FindViewById(Zalnevan.Droid.Resource.Id.check).Visibility).ToArray();
            });
            // Only the current account, the first row, is marked when the screen opens.
            Assert.Equal(new[] { ViewStates.Visible, ViewStates.Invisible }, Checks());

            Device.Tap("Joan Puig");
            DroidApp.WaitFor(() => Checks()[1] == ViewStates.Visible, "the mark on the tapped account");
            // Tapping another row moves the mark rather than adding a second one.
            Assert.Equal(ViewStates.Invisible, Checks()[0]);

            Tap("buttonAddAccount");
            // With two accounts already held, adding a third is refused.
            DroidApp.WaitForText(T("accounts.maximum"));
            Device.Tap(Ok);

            // Joan is current only while his enrollment runs (the refusal then clears him); the error reports keep his name.
            SentrySdk.ConfigureScope(scope => scope.User = new SentryUser());
            // Because the report user was cleared just before, the check below shows that saving
            // sets it to the switched account's GUID.
            Tap("buttonSave");
            UntilLicenceRefusal();
            SentryUser reported = null;
            SentrySdk.ConfigureScope(scope => reported = scope.User);
            Assert.Equal("teacher-joan", reported.Username);
        }

        [Fact]
        public async Task A38_UserProfileFromTheSettings_ShowsTheUserAndTheAppVersion()
        {
            await DroidApp.StartSignedIn(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            DroidApp.WaitForScreen<ChannelsView>();
            DroidApp.Navigate<SettingsViewModel>();
            Tap("linearLayoutUserProfile");
            DroidApp.WaitForScreen<UserProfileView>();

            var texts = Device.Texts();
            // The user's initials are shown along with the full name and the email.
            Assert.Contains("AG", texts);
            Assert.Contains("Ana Garcia", texts);
            Assert.Contains(Enrolled.Ana, texts);
            // The version line is matched only by its start and its closing parenthesis, so the
            // exact version is not fixed.
            Assert.Contains(texts, t => t.StartsWith("Zalnevan ") && t.EndsWith(")"));
            Tap("textClose");
            DroidApp.WaitForScreen<SettingsView>();
        }

        /// <summary>No web view on the device stand-in: the page's link is shown and opens in the browser.</summary>
        [Fact]
        public async Task A32_WebPageAndRubric_ShowTheLink_TapOpensItInTheBrowser()
        {
            await DroidApp.Start();
            DroidApp.WaitForScreen<ChooseUserProfileView>();
            // Both pages are served by the test server, so the URLs the browser is asked to open
            // can be compared exactly.
            var page = TestServer.Url + "web/access/device?r=marks";
            var rubric = TestServer.Url + "web/rubric";

            DroidApp.Navigate<WebViewViewModel>(new StringParameters(page));
            // The link text itself is tapped, and the last external intent must carry the same
            // URL.
            Device.Tap(page);
            Assert.Equal(page, Device.ExternalIntents.Last().Data.ToString());
            Tap("textClose");

            DroidApp.WaitForScreen<ChooseUserProfileView>();
            DroidApp.Navigate<RubricDetailViewModel>(new RubricParameter(rubric));
            // The rubric screen behaves the same way: its link opens in the browser, and closing
            // it returns to the chooser.
            Device.Tap(rubric);
            Assert.Equal(rubric, Device.ExternalIntents.Last().Data.ToString());
            Tap("textClose");
            DroidApp.WaitForScreen<ChooseUserProfileView>();
        }
    }
}
