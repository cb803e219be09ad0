using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Sentry;
using Xunit;
using Zalnevan.Core;
using Zalnevan.Core.Caches;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Tests
{
    /// <summary>The remaining jobs: error reports, account persistence and the member and student caches.</summary>
    public class MoreJobsTests
    {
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

        /// <summary>Members come from enrollment, a family's students from its channel list, each fetch added to those
        /// kept for the account. An unknown member reads as "unknown", an unknown student as null.</summary>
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
            // A later fetch, as for a second child's story, adds to what the cache holds.
            await new WSConnector(AccountManager.SharedInstance().CurrentAccount()).RefreshStudentsCache(new List<GuidWrapper> { new GuidWrapper("student-laia") });
            StudentCache.ResetCurrentCache();

            Assert.Equal("Marc Vidal", StudentCache.GetStudent("student-marc").GetFullName());
            Assert.Equal("Laia Soler", StudentCache.GetStudent("student-laia").GetFullName());
            Assert.Null(StudentCache.GetStudent("student-nobody"));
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
