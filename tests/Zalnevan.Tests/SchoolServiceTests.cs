using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using MvvmCross;
using Plugin.Firebase.Auth;
using Xunit;
using Zalnevan.Core;
using Zalnevan.Core.Caches;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Interfaces;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels;
using Zalnevan.Core.ViewModels.Modals;
using Zalnevan.Core.ViewModels.ParametersModels;
using Zalnevan.Server;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Tests
{
    /// <summary>The jobs that go through the school's web service (WSConnector and the server's /ws part), through
    /// the app's view models and managers on the running server.</summary>
    public class SchoolServiceTests
    {
        private static string T(string key) => TranslationManager.Translate(key);

        // Sign-in, sign-up, session: every real enrollment ends at the licence refusal.

        [Fact]
        public async Task A2_EmailSignIn_EndsAtTheLicenceRefusal()
        {
            var login = await ShowLogin(UserProfileType.Teacher);
            login.Email = " Ana.Garcia@Escola.example ";
            login.Password = Enrolled.AnaPassword;
            login.LoginCommand.Execute();

            await UntilLicenceRefusal("teacher-ana");
        }

        [Fact]
        public async Task A2_SignInRefused_WrongPasswordOrProfileType_SaysWhy()
        {
            var login = await ShowLogin(UserProfileType.Teacher);
            login.Email = Enrolled.Ana;
            login.Password = "Pissarra-2025";
            login.LoginCommand.Execute();
            await TestApp.Until(() => TestApp.Dialog.Texts.Contains(T("login.invalidCredentials")), "the invalid-credentials message");

            login = await ShowLogin(UserProfileType.Parent);
            login.Email = Enrolled.Ana;
            login.Password = Enrolled.AnaPassword;
            login.LoginCommand.Execute();
            await TestApp.Until(() => TestApp.Dialog.Texts.Contains(T("alert.login.invalidUserType")), "the wrong-profile message");
            Assert.Empty(TestApp.Navigation.Calls);
            Assert.Null(AccountManager.SharedInstance().CurrentAccount());
        }

        [Fact]
        public async Task A3_SocialSignIn_TokenNamesTheProvider_EndsAtTheLicenceRefusal()
        {
            var login = await ShowLogin(UserProfileType.Student);
            login.GoogleLogin("google-id-laia");

            await UntilLicenceRefusal("student-laia");
        }

        [Fact]
        public async Task A4_SignUp_NewFamily_EndsAtTheLicenceRefusal_AccountKept()
        {
            var email = $"nova.{Guid.NewGuid():N}@casa.example";
            var signup = await ShowSignup(UserProfileType.Parent, "Núria", "Mas", email, "Berenar-2025");
            signup.SignupCommand.Execute();

            var guid = await UntilLicenceRefusal(null);
            var (account, result) = await new WSConnector(email, "Berenar-2025", UserProfileType.Parent, null).LoginUser();
            Assert.Equal(WSConnectorResult.SUCCESS, result);
            Assert.Equal((guid, "Núria", "Mas", UserProfileType.Parent), (account.Guid, account.Name, account.Surname, account.Type));
        }

        [Fact]
        public async Task A4_SignUpRefused_EmailRegisteredOrPasswordTooCommon_SaysWhy()
        {
            var signup = await ShowSignup(UserProfileType.Parent, "Rosa", "Vidal", Enrolled.Rosa, "Berenar-2025");
            signup.SignupCommand.Execute();
            await TestApp.Until(() => TestApp.Dialog.Texts.Contains(T("sync.alredyRegisteredEmail")), "the already-registered message");

            signup = await ShowSignup(UserProfileType.Parent, "Nou", "Pare", $"nou.{Guid.NewGuid():N}@casa.example", "password1");
            signup.SignupCommand.Execute();
            await TestApp.Until(() => TestApp.Dialog.Texts.Contains(T("validation.ERROR_PASSWORD_TOO_COMMON")), "the weak-password message");
            Assert.Empty(TestApp.Navigation.Calls);
        }

        [Fact]
        public async Task A5_ForgotPassword_ServerSendsTheReset_ScreenCloses()
        {
            var login = await ShowLogin(UserProfileType.Parent);
            login.Email = "Pere.Soler@casa.example ";
            login.ForgotPasswordCommand.Execute();
            var reset = (ChangePasswordViewModel)TestApp.Presenter.Shown.Last();
            reset.ChangePasswordCommand.Execute();

            await TestApp.Until(() => TestApp.Presenter.Closed.Contains(reset), "the screen closed");
            Assert.Contains(T("forgotPassword.success"), TestApp.Dialog.Texts);
            lock (School)
                Assert.Contains("pere.soler@casa.example", School.PasswordResets);
        }

        /// <summary>At start the stored account is signed in again and enrolled, which the licence refuses.</summary>
        [Fact]
        public async Task A6_RestoreSession_EndsAtTheLicenceRefusal()
        {
            await Enrolled.As(Enrolled.Joan, Enrolled.JoanPassword, UserProfileType.Teacher);
            typeof(AccountManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new AccountManager());
            TestApp.Start();

            await TestApp.Show<ChannelsViewModel>();

            await TestApp.Until(() => TestApp.Navigation.Calls.Contains("ShowChooseUserViewModelAndClear"), "the profile chooser", 60000);
            Assert.Contains(T("server.error"), TestApp.Dialog.Texts);
            Assert.False(AccountManager.SharedInstance().HasUserStored());
        }

        [Fact]
        public async Task A33_SwitchAccount_ToTheSecondary_EndsAtTheLicenceRefusal()
        {
            await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            await Enrolled.As(Enrolled.Joan, Enrolled.JoanPassword, UserProfileType.Teacher, keepCurrent: true);
            var recorder = Record();
            var change = await TestApp.Show<ChangeUserViewModel>();
            Assert.Equal(new[] { "teacher-joan", "teacher-ana" }, change.Accounts.Select(a => a.Guid));

            change.SetSelectedAccount(change.Accounts[1]);
            change.SaveCommand.Execute();

            await TestApp.Until(() => TestApp.Navigation.Calls.Contains("ShowChooseUserViewModelAndClear"), "the profile chooser", 60000);
            Assert.Equal(new[] { "teacher-ana/teacher-joan" }, recorder.AccountsAtChannels);
            Assert.Contains(T("server.error"), TestApp.Dialog.Texts);
        }

        [Fact]
        public async Task A34_LogOut_OnlyAccount_BackToTheProfileChooser()
        {
            await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            Mvx.IoCProvider.IoCConstruct<ChannelsViewModel>();
            var menu = await TestApp.Show<MenuViewModel>();
            await TestApp.Until(() => menu.MenuItems.Any(x => x.Type == MenuEnum.Close), "the menu items");

            await menu.DoActionForMenuItem(menu.MenuItems.Single(x => x.Type == MenuEnum.Close));

            await TestApp.Until(() => TestApp.Navigation.Calls.Contains("ShowChooseUserViewModelAndClear"), "the profile chooser");
            Assert.Null(AccountManager.SharedInstance().CurrentAccount());
            Assert.False(AccountManager.SharedInstance().HasUserStored());
            Assert.Null(CrossFirebaseAuth.Current.CurrentUser);
        }

        [Fact]
        public async Task A37_DeleteAccount_AfterTwoYes_GoneOnTheServer()
        {
            var email = $"baixa.{Guid.NewGuid():N}@casa.example";
            await new WSConnector().SignupUser("Pol", "Roca", email, "Baixa-2025", UserProfileType.Parent);
            await Enrolled.As(email, "Baixa-2025", UserProfileType.Parent);
            var settings = await TestApp.Show<SettingsViewModel>();
            TestApp.Dialog.Answer(1, 1);

            settings.DeleteUser();

            await TestApp.Until(() => TestApp.Navigation.Calls.Contains("ShowChooseUserViewModelAndClear"), "the profile chooser");
            Assert.Contains(T("delete.user.final"), TestApp.Dialog.Texts);
            Assert.Null(AccountManager.SharedInstance().CurrentAccount());
            Assert.Equal(WSConnectorResult.CEREDENTIALS_UNATHORIZED, (await new WSConnector(email, "Baixa-2025", UserProfileType.Parent, null).LoginUser()).result);
        }

        /// <summary>The half-hourly check signs in again and asks for the licence: a refusal changes nothing but the
        /// stored valid licences; an account the server no longer knows is cleared.</summary>
        [Fact]
        public async Task N4_TimerLicenceCheck_RefusalKeepsTheSession_UnknownAccountIsCleared()
        {
            var ana = await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            StoredValuesHelper.SaveUserValidLicensesSchools(ana, new List<string> { "school-0001" });
            var timer = typeof(AccountManager).GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance);
            var check = typeof(AccountManager).GetMethod("TimerCheckLicense", BindingFlags.NonPublic | BindingFlags.Instance);
            timer.SetValue(AccountManager.SharedInstance(), null);

            check.Invoke(AccountManager.SharedInstance(), new object[] { null, EventArgs.Empty });
            await TestApp.Until(() => timer.GetValue(AccountManager.SharedInstance()) != null, "the timer set again");
            Assert.Equal(1.8e+6, ((System.Timers.Timer)timer.GetValue(AccountManager.SharedInstance())).Interval);
            Assert.Empty(StoredValuesHelper.GetUserValidLicenseSchools(ana));
            Assert.True(AccountManager.SharedInstance().UserIsEnrolled());
            Assert.Empty(TestApp.Dialog.Entries);

            var email = $"temporal.{Guid.NewGuid():N}@casa.example";
            var (gone, _) = await new WSConnector().SignupUser("Ada", "Font", email, "Temps-2025", UserProfileType.Parent);
            await Enrolled.As(email, "Temps-2025", UserProfileType.Parent);
            await new WSConnector(gone).DeleteUserAccount();
            check.Invoke(AccountManager.SharedInstance(), new object[] { null, EventArgs.Empty });
            await TestApp.Until(() => TestApp.Navigation.Calls.Contains("ShowChooseUserViewModelAndClear"), "the profile chooser");
            Assert.Contains(T("login.invalidCredentials"), TestApp.Dialog.Texts);
            Assert.False(AccountManager.SharedInstance().HasUserStored());
        }

        // Messages: the web service writes what the app then observes.

        [Fact]
        public async Task A16_AnswerEvent_AnswerComesBackOnTheMessage()
        {
            await Enrolled.As(Enrolled.Rosa, Enrolled.RosaPassword, UserProfileType.Parent);
            var messages = await Open("story-1a-2");
            await TestApp.Until(() => Has(messages.Messages, m => m.Guid == "event-1a-museum"), "the event");
            Assert.True(messages.Messages.First(m => m.Guid == "event-1a-museum").GetFirstAttachment().IsAnswered());

            messages.SendEventConfirmation(messages.Messages.First(m => m.Guid == "event-1a-museum"), 1);

            await TestApp.Until(() => Has(messages.Messages, m => m.Guid == "event-1a-museum" && !m.GetFirstAttachment().IsAnswered()), "the answered event");
            Assert.Equal(T("event.confirmation"), messages.Messages.First(m => m.Guid == "event-1a-museum").GetFirstAttachment().GetEventQuestionText());
            Assert.Empty(TestApp.Dialog.Entries);
        }

        [Fact]
        public async Task A17_SubmitTask_FileReachesTheSchool_MessageMarkedSubmitted()
        {
            await Enrolled.As(Enrolled.Marc, Enrolled.MarcPassword, UserProfileType.Student);
            var messages = await Open("story-1a-1");
            await TestApp.Until(() => Has(messages.Messages, m => m.Guid == "task-1a-essay"), "the task");
            messages.ShowSubmitPopup(messages.Messages.First(m => m.Guid == "task-1a-essay"));
            var submit = await Shown<SubmitTaskViewModel>();
            submit.AddDocument(Document.CreateDocument("tardor", "pdf", new byte[] { 37, 80, 68, 70 }));

            submit.SubmitDocumentsCommand.Execute();

            await TestApp.Until(() => TestApp.Presenter.Closed.Contains(submit), "the submit screen closed");
            Assert.Contains(T("message.submission.submitCorrect"), TestApp.Dialog.Texts);
            lock (School)
                Assert.Contains(School.Submissions, s => s.Message == "task-1a-essay" && s.User == "student-marc" && s.Name == "tardor.pdf" && s.Data.SequenceEqual(new byte[] { 37, 80, 68, 70 }));
            await TestApp.Until(() => Has(messages.Messages, m => m.Guid == "task-1a-essay" && m.SubmissionSubmitted), "the message marked submitted");
        }

        /// <summary>A family adds a child's class by code: the server names the child, then enrolls the family, whose
        /// new story appears; the used code is refused afterwards, an unknown one too.</summary>
        [Fact]
        public async Task A22_AddClassByCode_TwoSteps_StoryAppears_CodeThenUsed()
        {
            await Enrolled.As(Enrolled.Rosa, Enrolled.RosaPassword, UserProfileType.Parent);
            var channels = await TestApp.Show<ChannelsViewModel>();
            var add = await TestApp.Show<AddClassViewModel>();
            add.Token = "rosa2b ";
            add.AddUserToClassCommand.Execute();
            await TestApp.Until(() => add.Guid == "student-nil", "the invitee");
            Assert.Equal(("Nil Vidal", 1), (add.UserName, add.UserType));

            add.ConfirmAddUserToClassCommand.Execute();

            await TestApp.Until(() => TestApp.Presenter.Closed.Contains(add), "the screen closed");
            Assert.Contains(T("channel.enrollment.done").Replace("{{appname}}", "Zalnevan"), TestApp.Dialog.Texts);
            await TestApp.Until(() => Has(channels.AllStories, c => c.Guid == "story-2b-2"), "the class's story");

            foreach (var (code, message) in new[] { ("ROSA2B", "addClass.invitationUsed"), ("ZZZ999", "addClass.invitationNotFound") })
            {
                add = await TestApp.Show<AddClassViewModel>();
                add.Token = code;
                add.AddUserToClassCommand.Execute();
                await TestApp.Until(() => TestApp.Dialog.Texts.Contains(T(message)), message);
                Assert.Null(add.Guid);
            }
        }

        // Chats: the server writes the member-channel and member documents before it answers.

        [Fact]
        public async Task A23_NewIndividualChat_CreatedChatOpens()
        {
            await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var channels = await Loaded();
            var chooser = await TestApp.Show<NewIndividualChatViewModel>();
            chooser.LoadMembers(() => { });
            await TestApp.Until(() => chooser.Members.Any(m => m.Guid == "family-pere"), "the contacts");
            Assert.True(chooser.Members[0].IsNewGroupWildcard());

            chooser.SelectMemberCommand.Execute(chooser.Members.First(m => m.Guid == "family-pere"));

            var messages = await Shown<MessagesViewModel>();
            var chat = messages.MessageManagerInstance.MemberChannel;
            Assert.True(chat.IsIndividualChat() && chat.ContainsAdmin("family-pere") && chat.ContainsAdmin("teacher-ana"));
            Assert.Equal("Pere Soler", chat.Title);
            Assert.NotNull(await OtherDevice.Get($"members_channels/family-pere/channels/{chat.Guid}"));
            Assert.NotNull(await OtherDevice.Get($"channels/{chat.Guid}/members/family-pere"));
        }

        [Fact]
        public async Task A24_NewGroupChat_CreatedGroupOpens()
        {
            await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var channels = await Loaded();
            var chooser = await TestApp.Show<NewIndividualChatViewModel>();
            chooser.LoadMembers(() => { });
            await TestApp.Until(() => chooser.Members.Any(m => m.Guid == "teacher-joan"), "the contacts");
            chooser.ShowCreateGroupChatViewCommand.Execute();
            var group = await Shown<NewGroupChatViewModel>();
            foreach (var member in group.Members.Where(m => m.Guid == "teacher-joan" || m.Guid == "student-marc"))
                member.Selected = true;
            group.ShowCreateGroupChatViewCommand.Execute();
            var details = await Shown<NewGroupChatDetailsViewModel>();
            details.Title = "Hort escolar";

            details.CreateGroupChat();

            var messages = await Shown<MessagesViewModel>();
            Assert.Contains("PopToChannelsViewController", TestApp.Navigation.Calls);
            var chat = messages.MessageManagerInstance.MemberChannel;
            Assert.Equal(("Hort escolar", true), (chat.Title, chat.IsGroupChat()));
            Assert.Equal(new[] { "student-marc", "teacher-ana", "teacher-joan" }, (await OtherDevice.List($"channels/{chat.Guid}/members")).Select(m => (string)m["guid"]).OrderBy(g => g));
            Assert.Equal("Hort escolar", (string)(await OtherDevice.Get($"members_channels/teacher-joan/channels/{chat.Guid}"))["title"]);
        }

        [Fact]
        public async Task A26_RemoveMember_ThenLeave_TheOthersKeepTheChat()
        {
            var ana = await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var chat = await NewGroupChat(ana, "Biblioteca", "teacher-joan", "student-marc");
            var channels = await Loaded();
            var details = await Details(chat);
            await TestApp.Until(() => Has(details.OpenChannelManagerInstance.Members, m => m.Guid == "student-marc"), "the members");

            details.RemoveUserFromChannel(details.OpenChannelManagerInstance.Members.First(m => m.Guid == "student-marc"));
            await TestApp.Until(() => !Has(details.OpenChannelManagerInstance.Members, m => m.Guid == "student-marc"), "the member removed");
            Assert.Null(await OtherDevice.Get($"members_channels/student-marc/channels/{chat}"));

            TestApp.Dialog.Answer(1);
            details.LeaveChannel();
            await TestApp.Until(() => TestApp.Navigation.Calls.Contains("PopToChannelsViewController"), "back to the channels");
            await TestApp.Until(() => !Has(channels.AllChats, c => c.Guid == chat), "the chat gone from the list");
            Assert.Null(await OtherDevice.Get($"channels/{chat}/members/teacher-ana"));
            Assert.NotNull(await OtherDevice.Get($"members_channels/teacher-joan/channels/{chat}"));
        }

        [Fact]
        public async Task A27_AddMembers_TheyJoinTheChat()
        {
            var ana = await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var chat = await NewGroupChat(ana, "Teatre", "teacher-joan");
            await Loaded();
            var details = await Details(chat);
            await TestApp.Until(() => Has(details.OpenChannelManagerInstance.Members, m => m.Guid == "teacher-joan"), "the members");
            details.ShowAddMembersView();
            var add = await Shown<AddMemberViewModel>();
            await TestApp.Until(() => add.FinishLoading, "the contacts");
            Assert.DoesNotContain(add.Members, m => m.Guid == "teacher-joan");

            add.SelectMember(add.Members.First(m => m.Guid == "student-laia"));
            add.SaveNewChannelMembers.Execute();

            await TestApp.Until(() => TestApp.Presenter.Closed.Contains(add), "the screen closed");
            await TestApp.Until(() => Has(details.OpenChannelManagerInstance.Members, m => m.Guid == "student-laia"), "the new member listed");
            Assert.Equal("Teatre", (string)(await OtherDevice.Get($"members_channels/student-laia/channels/{chat}"))["title"]);
        }

        [Fact]
        public async Task A28_EditTitle_EveryMemberSeesIt()
        {
            var ana = await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var chat = await NewGroupChat(ana, "Coral", "teacher-joan");
            var channels = await Loaded();
            var details = await Details(chat);
            details.ShowEditTitleView();
            var edit = await Shown<EditChannelTitleViewModel>();

            edit.Save("Coral de Nadal");

            await TestApp.Until(() => TestApp.Presenter.Closed.Contains(edit), "the screen closed");
            await TestApp.Until(() => Has(channels.AllChats, c => c.Guid == chat && c.Title == "Coral de Nadal"), "the new title listed");
            Assert.Equal("Coral de Nadal", (string)(await OtherDevice.Get($"members_channels/teacher-joan/channels/{chat}"))["title"]);
        }

        [Fact]
        public async Task A29_ChooseStoryIcon_EveryMemberChannelOfTheClassGetsIt()
        {
            await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var channels = await Loaded();
            var details = await Details("story-1a");
            Assert.True(details.ShowEditIcon);
            details.ShowChooseIconCommand.Execute();
            var icons = await Shown<ChooseChannelIconViewModel>();

            icons.SelectIconAtPosition(10);

            await TestApp.Until(() => TestApp.Presenter.Closed.Contains(icons), "the screen closed");
            await TestApp.Until(() => Has(channels.AllStories, c => c.Guid == "story-1a" && c.DefaultPicture == 11), "the new icon listed");
            Assert.Equal(11, (int)(await OtherDevice.Get("members_channels/student-marc/channels/story-1a-1"))["defaultPicture"]);
            Assert.Equal(11, (int)(await OtherDevice.Get("members_channels/family-rosa/channels/story-1a-2"))["defaultPicture"]);
        }

        [Fact]
        public async Task N5_KibanaLogs_ReachTheServer()
        {
            await Enrolled.As(Enrolled.Marc, Enrolled.MarcPassword, UserProfileType.Student);
            await Open("story-1a-1");
            KibanaManager.LogError("listener lost");

            await TestApp.Until(() => Logged("info", "STORY_OPEN") && Logged("error", "ZALNEVAN_NET_ERROR"), "both logs");
            lock (School)
                Assert.Equal("APP", (string)School.Logs.Last(l => (string)l.Data["code"] == "STORY_OPEN").Data["action_source"]);
        }

        private static SchoolData School => TestServer.Services.GetRequiredService<SchoolData>();

        private static bool Logged(string kind, string code)
        {
            lock (School)
                return School.Logs.Any(l => l.Kind == kind && l.User == "student-marc" && (string)l.Data["code"] == code);
        }

        private static async Task<LoginViewModel> ShowLogin(UserProfileType type)
        {
            TestServer.Start();
            TestApp.Start();
            await AccountManager.SharedInstance().ClearAccounts();
            Record();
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

        /// <summary>Waits for the end of the enrollment: the channels were shown for the signed-in user (named, or any
        /// one when null), then the licence refused, the "server.error" alert came and the profile chooser with no
        /// account left. Returns the user that was signed in.</summary>
        private static async Task<string> UntilLicenceRefusal(string user)
        {
            var recorder = Record();
            await TestApp.Until(() => TestApp.Navigation.Calls.Contains("ShowChooseUserViewModelAndClear"), "the profile chooser", 60000);
            Assert.Equal(new[] { "ShowChannelsViewModelAndClear", "ShowChooseUserViewModelAndClear" }, TestApp.Navigation.Calls);
            var signedIn = recorder.AccountsAtChannels.Single().Split('/')[0];
            Assert.Equal(user ?? signedIn, signedIn);
            Assert.Contains(T("server.error"), TestApp.Dialog.Texts);
            Assert.Null(AccountManager.SharedInstance().CurrentAccount());
            Assert.False(AccountManager.SharedInstance().HasUserStored());
            return signedIn;
        }

        private static AccountsRecorder Record() => (AccountsRecorder)(App.NavigationService = App.NavigationService as AccountsRecorder ?? new AccountsRecorder(TestApp.Navigation));

        /// <summary>Notes "current/secondary" account guids each time the channels are shown.</summary>
        private class AccountsRecorder : INavigationService
        {
            private readonly INavigationService _inner;
            public List<string> AccountsAtChannels { get; } = new List<string>();

            public AccountsRecorder(INavigationService inner) => _inner = inner;

            public void ShowChannelsViewModelAndClear(BaseViewModel vm)
            {
                var manager = AccountManager.SharedInstance();
                AccountsAtChannels.Add(manager.CurrentAccount()?.Guid + "/" + manager.SecondaryAccount()?.Guid);
                _inner.ShowChannelsViewModelAndClear(vm);
            }

            public void ShowChooseUserViewModelAndClear(BaseViewModel vm) => _inner.ShowChooseUserViewModelAndClear(vm);
            public void PopToChannelsViewController(BaseViewModel vm) => _inner.PopToChannelsViewController(vm);
            public void RunOnMainThread(Action action) => _inner.RunOnMainThread(action);
            public void RunOnMainThreadControlled(Action action) => _inner.RunOnMainThreadControlled(action);
            public Task<bool> EnsureCurrentController() => _inner.EnsureCurrentController();
        }

        private static async Task<string> NewGroupChat(ZalnevanAccount account, string title, params string[] members)
        {
            var guid = Guid.NewGuid().ToString();
            var chosen = new ObservableCollection<Member>(members.Select(MembersCache.GetMember));
            Assert.True((await new WSConnector(account).CreateChatChannel(MemberChannel.CreateGroupChatChannel(chosen, guid, title))).IsSuccess());
            return guid;
        }

        private static async Task<ChannelsViewModel> Loaded()
        {
            var channels = await TestApp.Show<ChannelsViewModel>();
            await TestApp.Until(() => channels.FinishLoading, "the channel list");
            return channels;
        }

        /// <summary>Opens the channel from the channel list (the one shown, or a new one), as a tap on its row does.</summary>
        private static async Task<MessagesViewModel> Open(string channelGuid)
        {
            var channels = TestApp.Presenter.Shown.OfType<ChannelsViewModel>().LastOrDefault() ?? await TestApp.Show<ChannelsViewModel>();
            await TestApp.Until(() => Has(channels.AllStories.Concat(channels.AllChats), c => c.Guid == channelGuid), "the channel in the list");
            channels.ShowChannelMessages(channels.AllStories.Concat(channels.AllChats).First(c => c.Guid == channelGuid));
            var messages = await Shown<MessagesViewModel>();
            await TestApp.Until(() => !messages.IsLoading, "the messages");
            return messages;
        }

        private static async Task<ChannelDetailsViewModel> Details(string channelGuid)
        {
            (await Open(channelGuid)).ShowChannelDetailsCommand.Execute();
            return await Shown<ChannelDetailsViewModel>();
        }

        private static async Task<T> Shown<T>()
        {
            await TestApp.Until(() => TestApp.Presenter.Shown.LastOrDefault() is T, typeof(T).Name + " shown");
            return (T)TestApp.Presenter.Shown.Last();
        }

        /// <summary>Lists change on the listener's thread; a look that meets a change counts as no.</summary>
        private static bool Has<T>(IEnumerable<T> items, Func<T, bool> match)
        {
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
