using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Xunit;
using Zalnevan.Core;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Tests
{
    /// <summary>The Core's own rules: error mapping, list orderings, translation, stored values.</summary>
    public class CoreRulesTests
    {
        private static T With<T>(T item, string property, object value)
        {
            typeof(T).GetProperty(property).SetValue(item, value);
            return item;
        }

        private static MemberChannel Channel(string title, DateTime? lastUpdate, string student = null)
        {
            var channel = With(With(new MemberChannel(), "Title", title), "LastUpdateLong", lastUpdate?.GetTimestampFirebase() ?? 0L);
            channel.SetCustomStudentGuid(student);
            return channel;
        }

        private static ChatMessage Message(DateTime date) => With(ChatMessage.CreateChatMessage("x", "owner", ""), "DateLong", date.GetTimestampFirebase());

        [Theory]
        [InlineData(400, 1, WSConnectorResult.CREDENTIALS_ALREADY_REGISTERED)]
        [InlineData(400, 15, WSConnectorResult.CREDENTIALS_BAD_PASSWORD)]
        [InlineData(400, 7, WSConnectorResult.CEREDENTIALS_UNATHORIZED)]
        [InlineData(401, 2, WSConnectorResult.CEREDENTIALS_BIND)]
        [InlineData(401, 0, WSConnectorResult.CEREDENTIALS_UNATHORIZED)]
        [InlineData(403, 500, WSConnectorResult.CREDENTIALS_NO_CENTER)]
        [InlineData(403, 501, WSConnectorResult.CREDENTIALS_NO_PLAN)]
        [InlineData(403, 504, WSConnectorResult.CREDENTIALS_NO_ZALNEVAN_ACTIVE)]
        [InlineData(403, 520, WSConnectorResult.INVALID_VERSION)]
        [InlineData(403, 0, WSConnectorResult.CEREDENTIALS_UNATHORIZED)]
        [InlineData(408, 0, WSConnectorResult.NOINTERNET)]
        [InlineData(500, 1333, WSConnectorResult.CREDENTIALS_BAD_EMAIL)]
        [InlineData(500, 0, WSConnectorResult.CEREDENTIALS_UNATHORIZED)]
        [InlineData(404, 998, WSConnectorResult.ERROR_CODE_INVALID_USER_TYPE)]
        [InlineData(404, 0, WSConnectorResult.EXCEPTION)]
        public void ServerError_MapsStatusAndCodeToResult(int status, int code, WSConnectorResult expected)
        {
            Assert.Equal(expected, ErrorManager.GetWSCodeFromStatusCode((HttpStatusCode)status, code));
        }

        /// <summary>The message a result shows is the one ErrorManager gives for the same status and code.</summary>
        [Theory]
        [InlineData(400, 1)]
        [InlineData(400, 15)]
        [InlineData(401, 2)]
        [InlineData(401, 0)]
        [InlineData(403, 500)]
        [InlineData(403, 501)]
        [InlineData(403, 504)]
        [InlineData(500, 0)]
        public void ServerError_ResultMessageIsErrorManagersText(int status, int code)
        {
            TestServer.Start();
            StoredValuesHelper.SaveLanguageCode("en-us");
            var result = ErrorManager.GetWSCodeFromStatusCode((HttpStatusCode)status, code);
            Assert.False(result.IsSuccess());
            Assert.Equal(ErrorManager.GetErrorDescriptionFromError((HttpStatusCode)status, code, "server text"), result.GetString());
        }

        [Fact]
        public void A7_StoryList_SectionsByStudentThenNewestFirst_AddRowLast()
        {
            var now = DateTime.Now;
            var newest = Channel("Newest", now);
            var tieA = Channel("A", now.AddHours(-1));
            var tieB = Channel("B", now.AddHours(-1));
            var never = Channel("Never", null);
            var zoeSection = new MemberChannelWildcardStudentSection("ZOE-ROS", "z", "Zoe Ros");
            var zoeStory = Channel("Zoe's class", now.AddDays(-3), "ZOE-ROS");
            var alexSection = new MemberChannelWildcardStudentSection("ALEX-ROS", "a", "Alex Ros");
            var alexStory = Channel("Alex's class", now, "ALEX-ROS");
            var add = new MemberChannelWildcardAddChannel();

            var list = new ObservableCollection<MemberChannel>();
            foreach (var channel in new[] { alexStory, add, never, zoeStory, tieB, alexSection, newest, zoeSection, tieA })
            {
                list.AddSorted(channel, new MemberChannelComparer());
            }

            Assert.Equal(new[] { newest, tieA, tieB, never, zoeSection, zoeStory, alexSection, alexStory, add }, list);
        }

        [Fact]
        public void A8_MessageList_NewestFirst_DayHeaderAfterItsDay_WelcomeLast()
        {
            var day1 = DateTime.Today.AddDays(-1);
            var day2 = DateTime.Today;
            var early = Message(day1.AddHours(9));
            var late = Message(day1.AddHours(18));
            var today = Message(day2.AddHours(8));
            var header1 = new ChatMessageWildcardDateSection(day1.GetTimestampFirebase());
            var header2 = new ChatMessageWildcardDateSection(day2.GetTimestampFirebase());
            var welcome = new ChatMessageWildcardWelcome();

            var list = new ObservableCollection<ChatMessage>();
            foreach (var message in new ChatMessage[] { header1, welcome, early, today, header2, late })
            {
                list.AddSorted(message, new ChatMessageComparer());
            }

            Assert.Equal(new ChatMessage[] { today, header2, late, early, header1, welcome }, list);
        }

        [Fact]
        public void A25_MemberList_ResortAddsExtrasByName_BlankNamesThenAddRowLast()
        {
            var ana = With(new Member(), "Name", "Ana");
            var marc = With(new Member(), "Name", "Marc");
            var nameless = With(new Member(), "Name", " ");
            var addRow = new MemberWildcardChannelDetails();
            var list = new ObservableCollection<Member> { addRow, marc };

            list.ResortWithExtra(new[] { nameless, ana }, new Member.MemberNameComparer());
            Assert.Equal(new[] { ana, marc, nameless, addRow }, list);

            Assert.Equal(2, list.RemoveAll(x => !x.IsChannelDetailsWildcard() && x.Name != "Ana"));
            Assert.Equal(new[] { ana, addRow }, list);
        }

        [Fact]
        public void Translation_StoredLanguage_SpanishFile_OthersFallBackToEnglish()
        {
            TestServer.Start();
            TestApp.Start();
            try
            {
                StoredValuesHelper.SaveLanguageCode("es-es");
                Assert.Equal("Aviso", TranslationManager.Translate("alert"));
                Assert.Equal("es-es", TranslationManager.Translate("language.code"));
                Assert.Equal(1, TranslationManager.GetPositionDefaultLanguage());
                Assert.Contains("/es/", SignupViewModel.PrivacyPolicyURLString());

                StoredValuesHelper.SaveLanguageCode("it-it");
                Assert.Equal("Alert", TranslationManager.Translate("alert"));
                Assert.True(TranslationManager.CurrentLanguageItalian());
                Assert.Equal(5, TranslationManager.GetPositionDefaultLanguage());

                StoredValuesHelper.SaveLanguageCode("en-us");
                Assert.Equal("Your school has no active Zalnevan plan.", WSConnectorResult.CREDENTIALS_NO_PLAN.GetString());
                Assert.Contains("/en/", SignupViewModel.PrivacyPolicyURLString());
            }
            finally
            {
                StoredValuesHelper.SaveLanguageCode("en-us");
            }
        }

        /// <summary>Every string the resources declare is there in English and in the Spanish satellite.</summary>
        [Fact]
        public void Translation_ResourcesHoldEveryDeclaredKey_InBothLanguages()
        {
            var resources = typeof(App).Assembly.GetType("Zalnevan.Core.Localizations.AppResources");
            var manager = (ResourceManager)resources.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var english = manager.GetResourceSet(CultureInfo.InvariantCulture, true, false);
            var spanish = manager.GetResourceSet(CultureInfo.GetCultureInfo("es"), true, false);
            Assert.NotNull(spanish);

            var declared = resources.GetProperties(BindingFlags.Static | BindingFlags.NonPublic).Where(p => p.PropertyType == typeof(string)).ToList();
            Assert.Equal(226, declared.Count);
            foreach (var property in declared)
            {
                Assert.NotNull(property.GetValue(null));
            }
            Assert.Equal(english.Cast<System.Collections.DictionaryEntry>().Select(e => e.Key).OrderBy(k => k),
                spanish.Cast<System.Collections.DictionaryEntry>().Select(e => e.Key).OrderBy(k => k));
        }

        /// <summary>After a restart a fresh AccountManager reads the stored accounts back, with the last one
        /// used as current.</summary>
        [Fact]
        public async Task A6_Restart_ReadsStoredAccountsBack()
        {
            TestServer.Start();
            TestApp.Start();
            await AccountManager.SharedInstance().ClearAccounts();
            var first = new ZalnevanAccount("a@x.example", "pa", null, UserProfileType.Teacher, "guid-a", "A", "One", "token-a");
            var second = new ZalnevanAccount("b@x.example", "pb", "id-b1", UserProfileType.Parent, "guid-b", "B", "Two", "token-b");
            var store = typeof(AccountManager).GetNestedType("SecureStorageManager", BindingFlags.NonPublic).GetMethod("StoreAccount");
            await (Task<bool>)store.Invoke(null, new object[] { first });
            await (Task<bool>)store.Invoke(null, new object[] { second });
            StoredValuesHelper.SaveCurrentAccount(second.Guid);

            var restarted = new AccountManager();
            await (Task)typeof(AccountManager).GetMethod("RetriveSavedAccounts", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(restarted, new object[] { null });

            Assert.True(restarted.HasUserStored());
            var current = restarted.CurrentAccount();
            Assert.Equal(("guid-b", "b@x.example", "pb", "id-b1", UserProfileType.Parent, "token-b", "B"),
                (current.Guid, current.Email, current.Password, current.IdToken, current.Type, current.FirebaseToken, current.Name));
            Assert.Equal("guid-a", restarted.SecondaryAccount().Guid);
            Assert.True(restarted.UserIsLogged());
            Assert.False(restarted.UserIsEnrolled());
            await AccountManager.SharedInstance().ClearAccounts();
        }
    }
}
