using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Host;
using Android.Views;
using Android.Widget;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;
using Zalnevan.Core;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Managers;
using Zalnevan.Droid;
using Zalnevan.Droid.Views;
using Zalnevan.Droid.Views.LoginSignup;
using Zalnevan.Droid.Views.Menu;
using Zalnevan.Droid.Views.Modals;
using Zalnevan.Server;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Tests
{
    /// <summary>The channel list, the menu, adding a class and creating chats, driven through their views on the
    /// device stand-in, from accounts set up behind the licence.</summary>
    public class ViewsChannelsTests
    {
        private static string T(string key) => TranslationManager.Translate(key);
        private static string Ok => T("dialog.action.ok").ToUpper();
        private static void Tap(string id) => Device.Tap(Device.Find<View>(id));
        private static void Type(string id, string text) => Device.Type(Device.Find<TextView>(id), text);
        private static bool Shown(string id) => Device.Run(() => Device.Find<View>(id).IsShown);
        private static SchoolData School => TestServer.Services.GetRequiredService<SchoolData>();

        private static async Task<ChannelsView> Channels(string email, string password, UserProfileType type)
        {
            await DroidApp.StartSignedIn(email, password, type);
            var channels = DroidApp.WaitForScreen<ChannelsView>();
            // While the list loads, its buttons do nothing.
            DroidApp.WaitFor(() => channels.ViewModel.FinishLoading, "the channel list loaded");
            return channels;
        }

        /// <summary>The account is current but its enrollment not finished when the list opens: nothing loads until
        /// enrollment ends, then the stories show; the chats tab offers a new chat and shows a chat once its first
        /// message is written. A family's child section goes with the child's last story.</summary>
        [Fact]
        public async Task A6_A7_ChannelList_LoadsWhenEnrolled_TabsShowStoriesThenChats()
        {
            DroidApp.Prepare();
            var account = await Enrolled.As(Enrolled.Berta, Enrolled.BertaPassword, UserProfileType.Teacher);
            account.ResetEnrollment();
            DroidApp.Launch();
            var channels = DroidApp.WaitForScreen<ChannelsView>();
            await Task.Delay(500);
            Assert.DoesNotContain("1r A", Device.Texts());

            account.FinishEnrollment();
            Device.Run(() => App.ChannelsViewModel.RaiseUserIsEnrolled());
            DroidApp.WaitForText("1r A");
            DroidApp.WaitForText("2n B");
            Assert.False(Shown("buttonNewChat"));

            Device.Tap(T("channels.title.chats"));
            DroidApp.WaitForText(T("chats.empty.title"));
            Assert.DoesNotContain("1r A", Device.Texts());
            Assert.True(Shown("buttonNewChat"));

            var chat = Guid.NewGuid().ToString();
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            await OtherDevice.Commit(OtherDevice.Set($"members_channels/teacher-berta/channels/{chat}", new JObject
            {
                ["guid"] = chat, ["type"] = ChannelType.INDIVIDUAL, ["title"] = "", ["disabled"] = false, ["adminList"] = new JArray("teacher-joan", "teacher-berta")
            }));
            await OtherDevice.Commit(OtherDevice.Set($"channels/{chat}/messages/{Guid.NewGuid()}", new JObject
            {
                ["type"] = (int)ChatMessageTypeEnum.Text, ["title"] = "", ["text"] = "Hola Berta", ["owner"] = "teacher-joan", ["owner_name"] = "", ["date"] = now, ["updated_at"] = now
            }));
            DroidApp.WaitForText("Joan Puig");
            Assert.False(Shown("textEmpty"));

            Device.Tap("Joan Puig");
            Assert.Equal(chat, DroidApp.WaitForScreen<MessagesView>().ViewModel.MessageManagerInstance.MemberChannel.Guid);

            // A family's child loses its section once the child's only story, updated before, is disabled.
            await Channels("pere.soler@casa.example", "Esmorzar-2024", UserProfileType.Parent);
            DroidApp.WaitForText("Laia Soler");
            var story = "members_channels/family-pere/channels/story-1a-2";
            await OtherDevice.Commit(OtherDevice.Update(story, new JObject { ["title"] = "Classe 1r A" }));
            DroidApp.WaitForText("Classe 1r A");
            await OtherDevice.Commit(OtherDevice.Update(story, new JObject { ["disabled"] = true }));
            DroidApp.WaitFor(() => !Device.Texts().Contains("Classe 1r A"), "the story gone");
            Assert.DoesNotContain("Laia Soler", Device.Texts());
            await OtherDevice.Commit(OtherDevice.Update(story, new JObject { ["disabled"] = false }));
            DroidApp.WaitForText("Classe 1r A");
            Assert.Contains("Laia Soler", Device.Texts());
        }

        /// <summary>The menu opens from the list with the school logo and the teacher's items; help goes to the
        /// browser, settings to their screen, and signing out (after a yes) to the profile chooser.</summary>
        [Fact]
        public async Task A31_A34_Menu_ShowsTheTeachersItems_HelpSettings_SignOutToTheChooser()
        {
            await Channels(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            Tap("imageMenu");
            DroidApp.WaitForScreen<MenuView>();
            DroidApp.WaitForText(T("menuItem.close"));
            Assert.True(Shown("imageSchoolLogo"));
            string logo = null;
            DroidApp.WaitFor(() => (logo = Device.Run(() => Device.Find<ImageView>("imageSchoolLogo").Drawable?.Source)) != null, "the school logo");
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, (await new System.Net.Http.HttpClient().GetByteArrayAsync(logo)).Take(4));
            var texts = Device.Texts();
            Assert.Contains("Ana Garcia", texts);
            Assert.Contains(T("menuItem.rate"), texts);
            Assert.DoesNotContain(T("menuItem.marks"), texts);

            Device.Tap(T("menuItem.help"));
            Assert.Equal(UrlHelper.GetTeacherHelpUrl(), Device.ExternalIntents.Last().Data.ToString());
            Device.Tap(T("menuItem.config"));
            DroidApp.WaitForScreen<SettingsView>();
            Device.Back();
            DroidApp.WaitForScreen<MenuView>();

            Device.Tap(T("menuItem.close"));
            DroidApp.WaitForText(T("session.close"));
            Device.Tap(T("yes").ToUpper());
            DroidApp.WaitForScreen<ChooseUserProfileView>();
            Assert.Single(Device.Activities);
            Assert.Null(AccountManager.SharedInstance().CurrentAccount());
        }

        /// <summary>A family opens the add-class screen from the list's add row; an unknown code is refused; a valid
        /// code names the child, the confirmation (after a yes) enrolls the family and the class's story shows.</summary>
        [Fact]
        public async Task A22_AddClass_FromTheAddRow_UnknownCodeRefused_ConfirmedCodeAddsTheStory()
        {
            var code = "V" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
            await Channels("pere.soler@casa.example", "Esmorzar-2024", UserProfileType.Parent);
            School.Invitations.Add(new SchoolData.Invitation { Code = code, Target = "class-2b", Invitee = "student-laia", UserType = 1 });
            DroidApp.WaitForText("+");
            Device.Tap("+");
            DroidApp.WaitForScreen<AddClassView>();

            Type("editToken", "ZZZ999");
            Tap("buttonAdd");
            DroidApp.WaitForText(T("addClass.invitationNotFound"));
            Device.Tap(Ok);
            Assert.False(Shown("linearLayoutConfirm"));

            Type("editToken", code.ToLower() + " ");
            Tap("buttonAdd");
            DroidApp.WaitForText("Laia Soler");
            Tap("buttonConfirm");
            Device.Tap(T("dialog.action.yes").ToUpper());
            DroidApp.WaitForText(T("channel.enrollment.done").Replace("{{appname}}", "Zalnevan"), 30000);
            Device.Tap(Ok);
            DroidApp.WaitForScreen<ChannelsView>();
            DroidApp.WaitForText("2n B");
        }

        /// <summary>The new-chat screen lists the contacts with the new-group row first; the filter narrows them;
        /// a contact's row creates the chat on the server and opens it.</summary>
        [Fact]
        public async Task A23_NewChat_FilterThenTapAContact_TheChatIsCreatedAndOpens()
        {
            await Channels(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            Device.Tap(T("channels.title.chats"));
            Tap("buttonNewChat");
            DroidApp.WaitForScreen<NewIndividualChatView>();
            DroidApp.WaitForText("Soler, Pere");
            Assert.Equal(T("chat.new.group"), Device.Texts().SkipWhile(t => t != T("chat.new.title")).Skip(1).First());

            Type("editFilter", "pere");
            DroidApp.WaitFor(() => !Device.Texts().Contains("Puig, Joan"), "the filtered list");
            Device.Tap("Soler, Pere");

            var messages = DroidApp.WaitForScreen<MessagesView>();
            var chat = messages.ViewModel.MessageManagerInstance.MemberChannel;
            Assert.True(chat.IsIndividualChat() && chat.ContainsAdmin("family-pere"));
            Assert.NotNull(await OtherDevice.Get($"members_channels/family-pere/channels/{chat.Guid}"));
            Assert.Equal(new[] { typeof(ChannelsView), typeof(MessagesView) }, Device.Activities.Select(a => a.GetType()));
        }

        /// <summary>The new-group row leads to the member choice; taps select members (their boxes checked); the
        /// details list them and ask for a name; the group is created and opens over the channel list.</summary>
        [Fact]
        public async Task A24_NewGroup_ChooseMembers_NameRequired_TheGroupIsCreatedAndOpens()
        {
            await Channels(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            Device.Tap(T("channels.title.chats"));
            Tap("buttonNewChat");
            DroidApp.WaitForText(T("chat.new.group"));
            Device.Tap(T("chat.new.group"));
            DroidApp.WaitForScreen<NewGroupChatView>();

            Tap("buttonNext");
            DroidApp.WaitForText(T("chat.canNotCreate.noMembers"));
            Device.Tap(Ok);
            Device.Tap("Puig, Joan");
            Device.Tap("Vidal, Marc");
            Assert.Equal(2, Device.Run(() =>
            {
                var list = Device.Find<ViewGroup>("recyclerMembers");
                return Enumerable.Range(0, list.ChildCount).Count(i => list.GetChildAt(i).FindViewById<CheckBox>(Resource.Id.checkBox_Member).Checked);
            }));
            Tap("buttonNext");
            DroidApp.WaitForScreen<NewGroupChatDetailsView>();
            DroidApp.WaitForText("Joan Puig");
            Assert.Contains("Marc Vidal", Device.Texts());

            Tap("buttonCreate");
            DroidApp.WaitForText(T("chat.canNotCreate.title"));
            Device.Tap(Ok);
            Type("editTitle", "Hort escolar de la tardor i més");
            Assert.Equal("", Device.Find<EditText>("editTitle").Text);
            Type("editTitle", "Hort escolar");
            Tap("buttonCreate");

            var messages = DroidApp.WaitForScreen<MessagesView>();
            var chat = messages.ViewModel.MessageManagerInstance.MemberChannel;
            Assert.Equal(("Hort escolar", true), (chat.Title, chat.IsGroupChat()));
            Assert.Equal(new[] { typeof(ChannelsView), typeof(MessagesView) }, Device.Activities.Select(a => a.GetType()));
            Assert.Equal(new[] { "student-marc", "teacher-ana", "teacher-joan" }, (await OtherDevice.List($"channels/{chat.Guid}/members")).Select(m => (string)m["guid"]).OrderBy(g => g));
        }
    }
}
