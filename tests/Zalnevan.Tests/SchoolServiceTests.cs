/*
 * Exercises sign-in and sign-up refusals, the licence timer, last-seen marking and log delivery
 * against the running test server, going through the app's view models and managers as its screens
 * do. The app finishes its work on other threads, so each test polls with TestApp.Until for dialog
 * texts, navigation calls or server state. Server state is read from the SchoolData instance the
 * server holds, under a lock, or from Firestore documents through OtherDevice. The private helpers
 * open the login, sign-up and channel screens and wait for a view model to be shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;
using Zalnevan.Core;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Managers;
using Zalnevan.Core.ViewModels;
using Zalnevan.Core.ViewModels.Modals;
using Zalnevan.Core.ViewModels.ParametersModels;
using Zalnevan.Server;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Tests
{
    /// <summary>Jobs and error paths on the running server (the school's web service and Firestore), through the app's
    /// view models and managers.</summary>
    public class SchoolServiceTests
    {
        private static string T(string key) => TranslationManager.Translate(key);

        // Sign-in and sign-up refusals: each says why.

        [Fact]
        public async Task A2_SignInRefused_WrongProfileType_SaysWhy()
        {
            var login = await ShowLogin(UserProfileType.Parent);
            login.Email = Enrolled.Ana;
            login.Password = Enrolled.AnaPassword;
            login.LoginCommand.Execute();
            // Ana is enrolled as a teacher, so signing in through the parent profile must show the
            // wrong-profile message and navigate nowhere.
            await TestApp.Until(() => TestApp.Dialog.Texts.Contains(T("alert.login.invalidUserType")), "the wrong-profile message");
            Assert.Empty(TestApp.Navigation.Calls);
            Assert.Null(AccountManager.SharedInstance().CurrentAccount());
        }

        [Fact]
        public async Task A4_SignUpRefused_EmailRegisteredOrPasswordTooCommon_SaysWhy()
        {
            // Rosa's address already belongs to an enrolled account, so the refusal names the
            // registration.
            var signup = await ShowSignup(UserProfileType.Parent, "Rosa", "Vidal", Enrolled.Rosa, "Berenar-2025");
            signup.SignupCommand.Execute();
            await TestApp.Until(() => TestApp.Dialog.Texts.Contains(T("sync.alredyRegisteredEmail")), "the already-registered message");

            // A fresh random address leaves the too-common password as the only reason for the
            // second refusal.
            signup = await ShowSignup(UserProfileType.Parent, "Nou", "Pare", $"nou.{Guid.NewGuid():N}@casa.example", "password1");
            signup.SignupCommand.Execute();
            await TestApp.Until(() => TestApp.Dialog.Texts.Contains(T("validation.ERROR_PASSWORD_TOO_COMMON")), "the weak-password message");
            Assert.Empty(TestApp.Navigation.Calls);
        }

        /// <summary>The half-hourly check signs in again and asks for the licence: a refusal changes nothing but the
        /// stored valid licences; an account the server no longer knows is cleared.</summary>
        [Fact]
        public async Task N4_TimerLicenceCheck_RefusalKeepsTheSession_UnknownAccountIsCleared()
        {
            var ana = await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            StoredValuesHelper.SaveUserValidLicensesSchools(ana, new List<string> { "school-0001" });
            // The timer field and the check method are private, so they are reached by reflection
            // and the check is invoked with a null sender, as an event handler.
            var timer = typeof(AccountManager).GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance);
            var check = typeof(AccountManager).GetMethod("TimerCheckLicense", BindingFlags.NonPublic | BindingFlags.Instance);
            // With the field nulled, seeing it set again shows that the check has run to its end.
            timer.SetValue(AccountManager.SharedInstance(), null);

            check.Invoke(AccountManager.SharedInstance(), new object[] { null, EventArgs.Empty });
            await TestApp.Until(() => timer.GetValue(AccountManager.SharedInstance()) != null, "the timer set again");
            // Interval is in milliseconds: 1.8e+6 ms is 1800 s, the half-hourly period.
            Assert.Equal(1.8e+6, ((System.Timers.Timer)timer.GetValue(AccountManager.SharedInstance())).Interval);
            // The licence saved above is gone, while the account stays enrolled and no dialog
            // appears.
            Assert.Empty(StoredValuesHelper.GetUserValidLicenseSchools(ana));
            Assert.True(AccountManager.SharedInstance().UserIsEnrolled());
            Assert.Empty(TestApp.Dialog.Texts);

            var email = $"temporal.{Guid.NewGuid():N}@casa.example";
            // A throwaway parent is created, signed in and then deleted on the server, so the next
            // check meets credentials the server no longer knows.
            var (gone, _) = await new WSConnector().SignupUser("Ada", "Font", email, "Temps-2025", UserProfileType.Parent);
            await Enrolled.As(email, "Temps-2025", UserProfileType.Parent);
            await TestApp.Show<AddClassViewModel>();
            await new WSConnector(gone).DeleteUserAccount();
            check.Invoke(AccountManager.SharedInstance(), new object[] { null, EventArgs.Empty });
            // For an unknown account the check clears everything: the profile chooser replaces the
            // stack, the invalid-credentials message shows, and no user remains stored.
            await TestApp.Until(() => TestApp.Navigation.Calls.Contains("ShowChooseUserViewModelAndClear"), "the profile chooser");
            Assert.Contains(T("login.invalidCredentials"), TestApp.Dialog.Texts);
            Assert.False(AccountManager.SharedInstance().HasUserStored());
        }

        /// <summary>A student who opens the class story marks last seen on their own channel and, as the members
        /// are kept on the class channel the web service names, on their member document there.</summary>
        [Fact]
        public async Task N3_LastSeen_StudentOnStory_MarksBothDocuments()
        {
            await Enrolled.As(Enrolled.Marc, Enrolled.MarcPassword, UserProfileType.Student);
            var before = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

            // story-1a-1 is the students' channel of the class whose story is story-1a, so last
            // seen must reach the member document under the story too.
            await Open("story-1a-1");

            // That write lands asynchronously, so it is polled. The blocking Result keeps the read
            // inside the synchronous condition.
            await TestApp.Until(() => (long?)OtherDevice.Get("channels/story-1a/members/student-marc").Result["last_seen"] >= before, "the member's last seen");
            Assert.True((long)(await OtherDevice.Get("members_channels/student-marc/channels/story-1a-1"))["last_seen"] >= before);

            // One set of writes committed twice: the second commit holds only what was queued after the first.
            var writes = new FirebaseConnector();
            writes.AddUpdate("members_channels/student-marc/channels/story-1a-1", new Dictionary<object, object> { { "note", "first" } });
            Assert.True(await writes.CommitAllWrites());
            // Another device changes the note between the two commits.
            await OtherDevice.Commit(OtherDevice.Update("members_channels/student-marc/channels/story-1a-1", new JObject { ["note"] = "other" }));
            writes.AddUpdate("channels/story-1a/members/student-marc", new Dictionary<object, object> { { "note", "second" } });
            // Had the first update stayed queued, this commit would write "first" over "other".
            // The note staying "other" shows that the first commit emptied the queue.
            Assert.True(await writes.CommitAllWrites());
            Assert.Equal("other", (string)(await OtherDevice.Get("members_channels/student-marc/channels/story-1a-1"))["note"]);
            Assert.Equal("second", (string)(await OtherDevice.Get("channels/story-1a/members/student-marc"))["note"]);
        }

        [Fact]
        public async Task N5_KibanaLogs_ReachTheServer()
        {
            await Enrolled.As(Enrolled.Marc, Enrolled.MarcPassword, UserProfileType.Student);
            await Open("story-1a-1");
            // Opening the story logs STORY_OPEN as info, and this call logs an error. Both must
            // carry the signed-in student.
            KibanaManager.LogError("listener lost");

            await TestApp.Until(() => Logged("info", "STORY_OPEN") && Logged("error", "ZALNEVAN_NET_ERROR"), "both logs");
            // Logs is filled by server requests, so every read locks the same instance the server
            // holds.
            lock (School)
                Assert.Equal("APP", (string)School.Logs.Last(l => (string)l.Data["code"] == "STORY_OPEN").Data["action_source"]);
        }

        /// <summary>
        /// Resolved from the test server's services on each use, giving the very data the server
        /// reads and writes.
        /// </summary>
        private static SchoolData School => TestServer.Services.GetRequiredService<SchoolData>();

        /// <summary>
        /// The code field is cast from the logged JSON, so a log without one reads as null and does
        /// not match.
        /// </summary>
        private static bool Logged(string kind, string code)
        {
            lock (School)
                return School.Logs.Any(l => l.Kind == kind && l.User == "student-marc" && (string)l.Data["code"] == code);
        }

        private static async Task<LoginViewModel> ShowLogin(UserProfileType type)
        {
            TestServer.Start();
            TestApp.Start();
            // Clearing the accounts first makes every sign-in test start signed out, whatever an
            // earlier test left.
            await AccountManager.SharedInstance().ClearAccounts();
            var chooser = await TestApp.Show<ChooseUserProfileViewModel>(new BoolParameters(false));
            chooser.ShowLogin(chooser.GetUserProfile((int)type));
            return await Shown<LoginViewModel>();
        }

        /// <summary>The sign-up screen, filled as the view would.</summary>
        private static async Task<SignupViewModel> ShowSignup(UserProfileType type, string name, string surname, string email, string password)
        {
            (await ShowLogin(type)).SignupCommand.Execute();
            var signup = await Shown<SignupViewModel>();
            signup.Name = name;
            signup.Surname = surname;
            signup.Email = email;
            signup.Password = password;
            signup.RepeatPassword = password;
            signup.AcceptPrivacyPolicy = true;
            return signup;
        }

        /// <summary>Opens the channel from the channel list (the one shown, or a new one), as a tap on its row does.</summary>
        private static async Task<MessagesViewModel> Open(string channelGuid)
        {
            // Reuses the last channel list shown, or shows one, so the helper works after any
            // earlier navigation.
            var channels = TestApp.Presenter.Shown.OfType<ChannelsViewModel>().LastOrDefault() ?? await TestApp.Show<ChannelsViewModel>();
            // The channel may arrive later from the listener, so stories and chats are polled
            // together through Has.
            await TestApp.Until(() => Has(channels.AllStories.Concat(channels.AllChats), c => c.Guid == channelGuid), "the channel in the list");
            channels.ShowChannelMessages(channels.AllStories.Concat(channels.AllChats).First(c => c.Guid == channelGuid));
            var messages = await Shown<MessagesViewModel>();
            // Returns only once loading has ended, so callers act on a loaded channel.
            await TestApp.Until(() => !messages.IsLoading, "the messages");
            return messages;
        }

        private static async Task<T> Shown<T>()
        {
            // Only the newest shown view model counts; one of type T further down the stack does
            // not.
            await TestApp.Until(() => TestApp.Presenter.Shown.LastOrDefault() is T, typeof(T).Name + " shown");
            return (T)TestApp.Presenter.Shown.Last();
        }

        /// <summary>Lists change on the listener's thread; a look that meets a change counts as no.</summary>
        private static bool Has<T>(IEnumerable<T> items, Func<T, bool> match)
        {
            // ToList can throw if the listener changes the list mid-copy. Such a read counts as no
            // match, and the caller's poll tries again.
            try
            {
                return items.ToList().Any(match);
            }
            catch (Exception e) when (e is InvalidOperationException || e is ArgumentException)
            {
                return false;
            }
        }
    }
}
