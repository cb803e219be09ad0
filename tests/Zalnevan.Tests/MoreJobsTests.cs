using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sentry;
using Xunit;
using Zalnevan.Core;
using Zalnevan.Core.Caches;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels;
using static Zalnevan.Core.Enums;
using AttachmentType = Zalnevan.Core.Enums.AttachmentType;

namespace Zalnevan.Tests
{
    /// <summary>The remaining jobs: the web pages opened from a message, the profile screen, error reports, account
    /// persistence and the member and student caches.</summary>
    public class MoreJobsTests
    {
        // Web pages opened from a message (family on the class story).

        [Fact]
        public async Task A18_SignAuthorization_OpensTheSchoolsPageSignedIn()
        {
            await Enrolled.As(Enrolled.Rosa, Enrolled.RosaPassword, UserProfileType.Parent);
            var guid = await Post(ChatMessageTypeEnum.Authorization);
            var messages = await Open("story-1a-2", guid);

            messages.ShowAuthorization(messages.Messages.First(m => m.Guid == guid));

            var page = (RubricDetailViewModel)TestApp.Presenter.Shown.Last();
            Assert.StartsWith(ConstantsEnvironment.URL_HOST_SYNC_COMMUNICATIONS + "access/device?appid=", page.Link);
            Assert.EndsWith($"&r=authorizations&guid={guid}&channel=story-1a-2", page.Link);
            Assert.True(page.OverloadWebView);
            using var http = new HttpClient();
            Assert.Contains("Rosa Vidal: authorizations", await http.GetStringAsync(page.Link));
        }

        /// <summary>A rubric opens its rubric link; a quiz and a mark open their attachment's page, the quiz without
        /// the overloaded web view.</summary>
        [Fact]
        public async Task A20_OpenRubricQuizAndMark_ShowTheirLinks()
        {
            await Enrolled.As(Enrolled.Rosa, Enrolled.RosaPassword, UserProfileType.Parent);
            var rubric = await Post(ChatMessageTypeEnum.Rubric, m => m["rubricLink"] = "https://rubrics.example/r1");
            var quiz = await Post(ChatMessageTypeEnum.Quizz, m => m["attachmentsList"] = Attachments((int)AttachmentType.Quizz, "https://quiz.example/q1"));
            var mark = await Post(ChatMessageTypeEnum.Mark, m => m["attachmentsList"] = Attachments((int)AttachmentType.Document, "https://marks.example/m1"));
            var messages = await Open("story-1a-2", mark);

            foreach (var (guid, link, overload) in new[] { (rubric, "https://rubrics.example/r1", true), (quiz, "https://quiz.example/q1", false), (mark, "https://marks.example/m1", true) })
            {
                messages.ShowAttachmentsForChatMessage(messages.Messages.First(m => m.Guid == guid));
                var page = (RubricDetailViewModel)TestApp.Presenter.Shown.Last();
                Assert.Equal((link, overload), (page.Link, page.OverloadWebView));
            }
        }

        [Fact]
        public async Task A38_UserProfile_ShowsTheSignedInUser()
        {
            await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var settings = await TestApp.Show<SettingsViewModel>();

            await settings.ShowUserProfile();

            var profile = (UserProfileViewModel)TestApp.Presenter.Shown.Last();
            Assert.Equal(("Ana Garcia", "AG", Enrolled.Ana, "Zalnevan 1.0 (1)"), (profile.FullName, profile.CapitalLetters, profile.Email, profile.AppVersion));
        }

        // Error reports, stored accounts, caches.

        /// <summary>Errors reach Sentry only with an account signed in, carrying that user; cancellations and network
        /// failures never; the user set on enrollment stays when no account is given.</summary>
        [Fact]
        public async Task N6_Sentry_ReportsOnlyRealErrors_OfASignedInUser()
        {
            TestServer.Start();
            TestApp.Start();
            SentryManager.Init();
            var sent = new List<SentryEvent>();
            // Recorded on the scope and dropped, so nothing leaves the machine.
            SentrySdk.ConfigureScope(scope => scope.AddEventProcessor(e => { lock (sent) sent.Add(e); return null; }));
            Func<Exception, SentryEvent[]> sentFor = ex => { lock (sent) return sent.Where(e => e.Exception == ex).ToArray(); };

            await AccountManager.SharedInstance().ClearAccounts();
            var signedOut = new InvalidOperationException("signed out");
            SentryManager.CaptureException(signedOut);
            var account = await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var ignored = new Exception[] { new TaskCanceledException(), new WebException("offline"), new HttpRequestException("offline") };
            var real = new InvalidOperationException("real");
            foreach (var ex in ignored.Append(real))
                SentryManager.CaptureException(ex);

            Assert.Empty(sentFor(signedOut));
            Assert.All(ignored, ex => Assert.Empty(sentFor(ex)));
            var user = Assert.Single(sentFor(real)).User;
            Assert.Equal((Enrolled.Ana, account.Guid), (user.Email, user.Username));

            SentrySdk.ConfigureScope(scope => scope.User = new SentryUser());
            SentryManager.SetCurrentUser(account);
            SentryManager.SetCurrentUser(null);
            SentryUser current = null;
            SentrySdk.ConfigureScope(scope => current = scope.User);
            Assert.Equal((Enrolled.Ana, account.Guid), (current.Email, current.Username));
        }

        /// <summary>Accounts an older version kept in Preferences move to the secure storage once; with no last account
        /// noted, the first becomes current and is noted.</summary>
        [Fact]
        public async Task N7_LegacyStoredAccounts_MoveToSecureStorage_FirstBecomesCurrent()
        {
            TestServer.Start();
            TestApp.Start();
            await AccountManager.SharedInstance().ClearAccounts();
            var old = new ZalnevanAccount("old@x.example", "po", null, UserProfileType.Student, "guid-old", "Old", "One", "token-old");
            Preferences.Set("AccountStorage", JsonConvert.SerializeObject(new List<ZalnevanAccount> { old }));

            var restarted = new AccountManager();
            await (Task)typeof(AccountManager).GetMethod("RetriveSavedAccounts", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(restarted, new object[] { null });

            Assert.Null(StoredValuesHelper.GetAccountStorage());
            Assert.Equal(("guid-old", "old@x.example", "po", UserProfileType.Student), (restarted.CurrentAccount().Guid, restarted.CurrentAccount().Email, restarted.CurrentAccount().Password, restarted.CurrentAccount().Type));
            Assert.Null(restarted.SecondaryAccount());
            Assert.Equal("guid-old", StoredValuesHelper.GetLastAccountUsed());
            await AccountManager.SharedInstance().ClearAccounts();
        }

        /// <summary>Members come from enrollment, a family's students from its channel list, kept for the account. An
        /// unknown member reads as "unknown", an unknown student as null.</summary>
        [Fact]
        public async Task N8_Caches_FilledByTheWebService_UnknownsAsDocumented()
        {
            await Enrolled.As(Enrolled.Rosa, Enrolled.RosaPassword, UserProfileType.Parent);
            Assert.Equal("Ana Garcia", MembersCache.GetMember("teacher-ana").GetFullName());
            var unknown = MembersCache.GetMember("nobody");
            Assert.Equal(("nobody", TranslationManager.Translate("member.unknown.name") + " " + TranslationManager.Translate("member.unknown.surname")), (unknown.Guid, unknown.Name));
            Assert.Null(StudentCache.GetStudent("student-marc"));

            var channels = await TestApp.Show<ChannelsViewModel>();
            await TestApp.Until(() => Has(channels.AllStories, c => c is MemberChannelWildcardStudentSection && c.Title == "Marc Vidal"), "the student's section");
            StudentCache.ResetCurrentCache();

            Assert.Equal("Marc Vidal", StudentCache.GetStudent("student-marc").GetFullName());
            Assert.Null(StudentCache.GetStudent("student-nobody"));
        }

        /// <summary>Teacher Ana's message of the given type on the class story for families, as the school writes it.</summary>
        private static async Task<string> Post(ChatMessageTypeEnum type, Action<JObject> fill = null)
        {
            var guid = Guid.NewGuid().ToString();
            var date = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var message = new JObject
            {
                ["guid"] = guid, ["type"] = (int)type, ["title"] = type.ToString(), ["text"] = "", ["owner"] = "teacher-ana", ["owner_name"] = "Ana Garcia", ["date"] = date, ["updated_at"] = date
            };
            fill?.Invoke(message);
            await OtherDevice.Commit(OtherDevice.Set($"channels/story-1a-2/messages/{guid}", message));
            return guid;
        }

        private static JArray Attachments(int type, string url) => new JArray(new JObject
        {
            ["guid"] = Guid.NewGuid().ToString(), ["type"] = type, ["position"] = 0, ["date"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), ["name"] = "Avaluació", ["file_url"] = url
        });

        /// <summary>Opens the channel from the channel list, as a tap on its row does, and waits for the message.</summary>
        private static async Task<MessagesViewModel> Open(string channelGuid, string messageGuid)
        {
            var channels = await TestApp.Show<ChannelsViewModel>();
            await TestApp.Until(() => Has(channels.AllStories.Concat(channels.AllChats), c => c.Guid == channelGuid), "the channel in the list");
            channels.ShowChannelMessages(channels.AllStories.Concat(channels.AllChats).First(c => c.Guid == channelGuid));
            await TestApp.Until(() => TestApp.Presenter.Shown.Last() is MessagesViewModel, "the messages screen");
            var messages = (MessagesViewModel)TestApp.Presenter.Shown.Last();
            await TestApp.Until(() => Has(messages.Messages, m => m.Guid == messageGuid), "the message");
            return messages;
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
