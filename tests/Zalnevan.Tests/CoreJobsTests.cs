using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using MvvmCross;
using Xunit;
using Zalnevan.Core;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels;
using Zalnevan.Core.ViewModels.ParametersModels;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Tests
{
    /// <summary>Jobs that rest on the Core's own parts: screens, menu, language, review prompt.</summary>
    public class CoreJobsTests
    {
        [Fact]
        public async Task A1_ChooseProfile_OpensLoginForThatProfile()
        {
            TestServer.Start();
            TestApp.Start();
            StoredValuesHelper.SaveLanguageCode("en-us");

            var chooser = await TestApp.Show<ChooseUserProfileViewModel>(new BoolParameters(true));
            Assert.True(chooser.AlreadyLogged);
            Assert.Equal(new[] { "Teacher", "Family", "Student" }, chooser.UserProfiles.Select(p => p.Name));
            Assert.Same(chooser, App.CurrentViewModel);

            chooser.ShowLogin(chooser.GetUserProfile((int)UserProfileType.Student));
            var login = (LoginViewModel)TestApp.Presenter.Shown.Last();
            Assert.Equal(UserProfileType.Student, login.UserProfile.Type);
            Assert.Same(chooser, login.ParentViewModel);
            Assert.Same(login, App.CurrentViewModel);
        }

        /// <summary>A family's menu offers the school's web pages; each opens in the web view, signed in as the user.</summary>
        [Fact]
        public async Task A31_MenuWebPages_OpenForTheSignedInFamily()
        {
            var account = await Enrolled.As(Enrolled.Rosa, Enrolled.RosaPassword, UserProfileType.Parent);
            StoredValuesHelper.SaveLanguageCode("en-us");
            Mvx.IoCProvider.IoCConstruct<ChannelsViewModel>();
            var menu = await TestApp.Show<MenuViewModel>();
            await TestApp.Until(() => menu.MenuItems.Any(x => x.Name == "Marks"), "the menu items");

            using var http = new HttpClient();
            foreach (var (type, page) in new[] { (MenuEnum.Schedule, "schedule"), (MenuEnum.Marks, "marks"), (MenuEnum.Attendance, "attendance"), (MenuEnum.Payments, "payhistory") })
            {
                var item = menu.MenuItems.Single(x => x.Type == type);
                Assert.True(item.Visible);
                await menu.DoActionForMenuItem(item);
                var web = (WebViewViewModel)TestApp.Presenter.Shown.Last();
                Assert.StartsWith(ConstantsEnvironment.URL_HOST_SYNC_COMMUNICATIONS + "access/device?appid=", web.Link);
                Assert.EndsWith("&r=" + page, web.Link);
                var html = await http.GetStringAsync(web.Link);
                Assert.Contains(account.Name + " " + account.Surname + ": " + page, html);
            }
            Assert.Equal("", UrlHelper.GetWSUrlForOption(MenuEnum.MyMedios));
        }

        [Fact]
        public async Task A35_ChooseLanguage_ServerAccepts_TitlesTurnSpanishAndStay()
        {
            await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            StoredValuesHelper.SaveLanguageCode("en-us");
            try
            {
                var settings = await TestApp.Show<SettingsViewModel>();
                Assert.Equal(0, settings.GetPositionOfCurrentLanguage());
                Assert.Equal("Language", settings.SettingsItems[1][0].Title);

                settings.SetCurrentLanguage(settings.LanguageItems[1]);
                await TestApp.Until(() => !settings.IsLoading, "the language change");

                Assert.Equal("Idioma", settings.SettingsItems[1][0].Title);
                Assert.Equal("es-es", StoredValuesHelper.GetLanguageCode());
                Assert.Equal(1, TranslationManager.GetPositionDefaultLanguage());
                Assert.Empty(TestApp.Dialog.Entries);
            }
            finally
            {
                StoredValuesHelper.SaveLanguageCode("en-us");
            }
        }

        /// <summary>A payment's receipt is fetched as PDF data for the viewer; an unknown payment reports the failure.</summary>
        [Fact]
        public async Task A19_PaymentReceipt_ComesAsPdfData()
        {
            TestServer.Start();
            TestApp.Start();
            string data = null, name = null;
            var failed = false;

            DocumentHelper.GetDocument(Source.Payment, "Colonies", "payment-0001", (url, fresh) => { }, (d, n) => { data = d; name = n; }, () => failed = true);
            await TestApp.Until(() => data != null || failed, "the receipt");
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(Convert.FromBase64String(data)));
            Assert.Equal("Colonies", name);

            DocumentHelper.GetDocument(Source.Payment, "Missing", "payment-none", (url, fresh) => { }, (d, n) => data = null, () => failed = true);
            await TestApp.Until(() => failed, "the failure");
            Assert.NotNull(data);
        }

        /// <summary>One launch counts per day; when the counter runs out the rating is asked, twice at most.</summary>
        [Fact]
        public void N9_ReviewPrompt_WhenTheDailyCounterRunsOut_AtMostTwice()
        {
            TestServer.Start();
            TestApp.Start();
            foreach (var key in new[] { "NoAskReview", "TimesToStopAsking", "LastDay" })
            {
                Preferences.Remove(key);
            }
            StoredValuesHelper.SaveLaunchCounter(2);

            CrossStoreReview.ReviewIfItsTime();
            CrossStoreReview.ReviewIfItsTime();
            Assert.Equal(1, StoredValuesHelper.GetLaunchCounter());
            Assert.Empty(TestApp.StoreReview.Calls);

            for (var day = 0; day < 3; day++)
            {
                Preferences.Remove("LastDay");
                StoredValuesHelper.SaveLaunchCounter(1);
                CrossStoreReview.ReviewIfItsTime();
            }
            Assert.Equal(new[] { "RequestReview", "RequestReview" }, TestApp.StoreReview.Calls);
            Assert.False(StoredValuesHelper.CheckIfAskReview());
            // The third day left the counter at 1, which would make the next channel list ask at once.
            foreach (var key in new[] { "NoAskReview", "LaunchCounter" })
            {
                Preferences.Remove(key);
            }
        }
    }
}
