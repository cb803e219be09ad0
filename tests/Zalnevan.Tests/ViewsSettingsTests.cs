/*
 * Checks the settings screen and the review prompt on the app started through DroidApp and signed
 * in through Enrolled. OpenSettings goes from the channel list to the settings by navigating to
 * their view model, and StartAgain resets the device, signs in again and launches, so values the
 * app stored carry over into a new start. The helpers read views on the main thread through
 * Device.Run. The language test sets the stored code to en-us before and after it, whether it
 * passes or fails.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Host;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Microsoft.Maui.Storage;
using OneSignalSDK.DotNet;
using Xunit;
using Zalnevan.Core;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Managers;
using Zalnevan.Core.ViewModels;
using Zalnevan.Droid.Views;
using Zalnevan.Droid.Views.LoginSignup;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Tests
{
    /// <summary>The settings (language, notifications and the test push, deleting the account) and the review prompt,
    /// on the app started as examples/AndroidHost starts it, with the Droid services, behind the licence.</summary>
    public class ViewsSettingsTests
    {
        private static string T(string key) => TranslationManager.Translate(key);
        private static void Tap(string id) => Device.Tap(Device.Find<View>(id));
        private static bool Shown(string id) => Device.Run(() => Device.Find<View>(id).IsShown);
        /// <summary>
        /// Reads the notifications switch's checked state.
        /// </summary>
        private static bool SwitchOn => Device.Run(() => Device.Find<SwitchCompat>("switchEnableNotifications").Checked);

        private static SettingsView OpenSettings()
        {
            DroidApp.WaitForScreen<ChannelsView>();
            DroidApp.Navigate<SettingsViewModel>();
            return DroidApp.WaitForScreen<SettingsView>();
        }

        /// <summary>The app started again behind the licence, what it stored kept.</summary>
        private static async Task StartAgain(string email, string password, UserProfileType type)
        {
            Device.Reset();
            await Enrolled.As(email, password, type);
            DroidApp.Launch();
        }

        [Fact]
        public async Task A35_ChooseLanguage_ServerAccepts_TheScreenTurnsSpanishAndStays()
        {
            await DroidApp.StartSignedIn(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            // The test starts from the English headings, whatever an earlier test left stored.
            StoredValuesHelper.SaveLanguageCode("en-us");
            try
            {
                OpenSettings();
                Assert.Contains("LANGUAGE", Device.Texts());

                // Position 1 of the spinner is the Spanish entry, which turns the headings to
                // "IDIOMA" and stores "es-es".
                Device.Run(() => Device.Find<Spinner>("spinnerLanguage").SetSelection(1));
                DroidApp.WaitForText("IDIOMA");
                Assert.Equal("es-es", StoredValuesHelper.GetLanguageCode());
                // No dialog shows, since the server accepted the change.
                Assert.Null(Device.ShownDialog);

                Tap("textClose");
                OpenSettings();
                Assert.Contains("IDIOMA", Device.Texts());
                Assert.Equal(1, Device.Run(() => Device.Find<Spinner>("spinnerLanguage").SelectedItemPosition));
            }
            finally
            {
                // The stored code goes back to en-us whether the test passes or fails.
                StoredValuesHelper.SaveLanguageCode("en-us");
            }
        }

        [Fact]
        public async Task A36_NotificationsOff_StaysOffAfterReopeningAndARestart_TagsFollow_TestPushComesBackWhenOn()
        {
            await DroidApp.StartSignedIn(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            OpenSettings();
            Assert.True(SwitchOn);
            // Turning notifications off hides the test row and clears every tag.
            Tap("switchEnableNotifications");
            Assert.False(SwitchOn);
            Assert.False(Shown("linearLayoutNotificationsTest"));
            Assert.Empty(OneSignal.User.GetTags());

            Tap("textClose");
            OpenSettings();
            Assert.False(SwitchOn);
            Assert.DoesNotContain(true, new[] { "linearLayoutOtherNotificationsTitle", "linearLayoutNotificationsTest", "linearLayoutNotificationsTestReceived", "linearLayoutOneSignalPlayerId" }.Select(Shown));
            // The switch stays off after reopening the screen and after a new start of the app.
            await StartAgain(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            OpenSettings();
            Assert.False(SwitchOn);

            Tap("switchEnableNotifications");
            // Turning it on sets one tag, keyed by the signed-in teacher's chat guid.
            Assert.Equal(new[] { "user_chat_guid_teacher-ana" }, OneSignal.User.GetTags().Keys);
            Assert.True(Shown("linearLayoutOtherNotificationsTitle") && Shown("linearLayoutOneSignalPlayerId"));
            Assert.False(Shown("linearLayoutNotificationsTestReceived"));
            Assert.Contains(T("notifications.test.title"), Device.Texts());
            Tap("linearLayoutNotificationsTest");
            DroidApp.WaitForText(T("notifications.test.question"));
            Device.Tap(T("yes"));
            // Confirming the test push shows the row for the push received.
            DroidApp.WaitFor(() => Shown("linearLayoutNotificationsTestReceived"), "the test push received");
            Assert.Equal(new[] { "user_chat_guid_teacher-ana" }, OneSignal.User.GetTags().Keys);

            // Toggling off and on again re-subscribes: the earlier test's result is no longer shown.
            Tap("switchEnableNotifications");
            Tap("switchEnableNotifications");
            Assert.True(SwitchOn && Shown("linearLayoutNotificationsTest"));
            Assert.False(Shown("linearLayoutNotificationsTestReceived") || Shown("viewTestSeparator"));
        }

        /// <summary>Android shows no row for it: the settings' view model asks twice, then the account is gone.</summary>
        [Fact]
        public async Task A37_DeleteAccount_AfterTwoYes_GoneOnTheServer()
        {
            TestServer.Start();
            // A new address from a guid keeps every run's account distinct.
            var email = $"baixa.{Guid.NewGuid():N}@casa.example";
            await new WSConnector().SignupUser("Pol", "Roca", email, "Baixa-2025", UserProfileType.Parent);
            await DroidApp.StartSignedIn(email, "Baixa-2025", UserProfileType.Parent);
            var settings = OpenSettings().ViewModel;

            // Deleting starts from the view model on the main thread; each yes leads on, up to the
            // final notice.
            Device.Run(settings.DeleteUser);
            Device.Tap(T("yes"));
            DroidApp.WaitForText(T("delete.user.second.question"));
            Device.Tap(T("yes"));
            DroidApp.WaitForText(T("delete.user.final"));
            Device.Tap(T("dialog.action.ok"));

            DroidApp.WaitForScreen<ChooseUserProfileView>();
            Assert.Null(AccountManager.SharedInstance().CurrentAccount());
            // Signing in with the old details is now refused as unauthorized.
            Assert.Equal(WSConnectorResult.CEREDENTIALS_UNATHORIZED, (await new WSConnector(email, "Baixa-2025", UserProfileType.Parent, null).LoginUser()).result);
        }

        /// <summary>One launch counts a day; the day the counter runs out the channel list asks for a rating in a dialog
        /// that names the app, twice at most.</summary>
        [Fact]
        public async Task N9_ReviewPrompt_WhenTheDailyCounterRunsOut_NamesTheApp_TwiceAtMost()
        {
            DroidApp.Prepare();
            // A counter of 1 runs out on this launch, so the channel list asks for a rating.
            StoredValuesHelper.SaveLaunchCounter(1);
            await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            DroidApp.Launch();

            var title = T("ratting.title").Replace("{{appname}}", "Zalnevan");
            DroidApp.WaitForText(title);
            // The app's name replaced every placeholder in the dialog's texts.
            Assert.DoesNotContain(Device.Texts(), t => t.Contains("{{"));
            Device.Tap(T("cancel"));
            CrossStoreReview.ReviewIfItsTime();
            // After the cancel, the same day's check sets the counter back to 20.
            Assert.Equal(20, StoredValuesHelper.GetLaunchCounter());

            // Removing the stored last day makes the next check count as a new day.
            Preferences.Remove("LastDay");
            StoredValuesHelper.SaveLaunchCounter(1);
            CrossStoreReview.ReviewIfItsTime();
            DroidApp.WaitForText(title);
            // After the second prompt the app no longer asks.
            Assert.False(StoredValuesHelper.CheckIfAskReview());
        }
    }
}
