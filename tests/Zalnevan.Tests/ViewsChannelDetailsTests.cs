/*
 * These tests drive the channel details screen and the three screens it opens: the title editor,
 * the icon chooser and the add-members list. Each test signs in a teacher first, because
 * OpenDetails waits for the channel list that sign-in leads to. OpenDetails then goes from the
 * channel list through the messages screen to the details screen. Group chats come from
 * NewGroupChat, which gives each test its own fresh channel; the icon test uses the existing story
 * "story-1a" instead. Each test checks what the screens show, and reads the server through
 * OtherDevice to check that the action was saved.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Android.Host;
using Android.Views;
using Android.Widget;
using MvvmCross.DroidX.RecyclerView;
using Xunit;
using Zalnevan.Core;
using Zalnevan.Core.Caches;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Models;
using Zalnevan.Droid.Views;
using Zalnevan.Droid.Views.LoginSignup;
using Zalnevan.Droid.Views.Modals;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Tests
{
    /// <summary>The channel details, the title editor, the icon chooser and the add-members screen, driven
    /// through their views on the device stand-in by the teacher Ana, signed in behind the licence.</summary>
    public class ViewsChannelDetailsTests
    {
        private static string T(string key) => TranslationManager.Translate(key);
        private static void Tap(string id) => Device.Tap(Device.Find<View>(id));
        private static bool Shown(string id)
        {
            // The view is found outside Device.Run, but IsShown is read inside it. IsShown is
            // false when the view or any of its ancestors is not visible.
            var view = Device.Find<View>(id);
            return Device.Run(() => view.IsShown);
        }

        [Fact]
        public async Task A25_A26_Details_MembersLive_TeacherKept_StudentRemoved_ThenLeave()
        {
            var ana = await DroidApp.StartSignedIn(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var chat = await NewGroupChat(ana, "Biblioteca", "teacher-joan", "student-marc");
            OpenDetails(chat);
            DroidApp.WaitForText("Marc Vidal");
            Assert.Contains("Joan Puig", Device.Texts());
            Assert.Equal("Biblioteca", Device.Find<TextView>("pageTitle").Text);
            // All four visibility flags are compared in one tuple. A group chat shows edit, add
            // and leave but hides the icon chooser, the reverse of the story case in A29.
            Assert.Equal((true, true, true, false), (Shown("buttonEditTitle"), Shown("buttonAddMembers"), Shown("buttonLeave"), Shown("buttonChooseIcon")));

            // The other client writes a member record straight to the server, so the new name
            // appearing proves the open details list follows live changes without being reopened.
            await OtherDevice.Commit(OtherDevice.Set($"channels/{chat}/members/student-laia", new Newtonsoft.Json.Linq.JObject { ["guid"] = "student-laia", ["type"] = 2, ["name"] = "Laia", ["surname"] = "Soler" }));
            DroidApp.WaitForText("Laia Soler");

            // A teacher's row gives only an alert closed with OK, not a confirmation; the last
            // assertion of the test shows that this teacher is still a member.
            Device.Tap("Joan Puig");
            DroidApp.WaitForText(T("delete.teacher"));
            Device.Tap(T("dialog.action.ok"));

            Device.Tap("Marc Vidal");
            DroidApp.WaitForText(T("confirm.delete"));
            Device.Tap(T("yes"));
            DroidApp.WaitFor(() => !Device.Texts().Contains("Marc Vidal"), "the member gone from the list");
            // Removing the student also deletes that student's own channel entry on the server,
            // not just the row.
            Assert.Null(await OtherDevice.Get($"members_channels/student-marc/channels/{chat}"));

            Tap("buttonLeave");
            DroidApp.WaitForText(T("channel.leaveChat.deletingAll.question"));
            Device.Tap(T("channel.leaveChat.deleting.title"));
            DroidApp.WaitForScreen<ChannelsView>();
            // Leaving removes only the leaver from the channel; the next line shows that the other
            // member's entry survives.
            Assert.Null(await OtherDevice.Get($"channels/{chat}/members/teacher-ana"));
            Assert.NotNull(await OtherDevice.Get($"members_channels/teacher-joan/channels/{chat}"));
        }

        [Fact]
        public async Task A27_AddMembers_NoneTicked_SaysSo_TickedOneJoinsAndIsListed()
        {
            var ana = await DroidApp.StartSignedIn(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var chat = await NewGroupChat(ana, "Teatre", "teacher-joan");
            OpenDetails(chat);
            DroidApp.WaitForText("Joan Puig");

            Tap("buttonAddMembers");
            DroidApp.WaitForScreen<AddMemberView>();
            // Existing members are left out of the add list, so the teacher already in the chat is
            // not offered again.
            DroidApp.WaitForText("Soler, Laia");
            Assert.DoesNotContain("Puig, Joan", Device.Texts());
            Tap("buttonAdd");
            // With nothing ticked, Add is refused with an alert rather than returning to the
            // details.
            DroidApp.WaitForText(T("group.canNotAdd.noMembers"));
            Device.Tap(T("dialog.action.ok"));

            Device.Type(Device.Find<EditText>("editFilter"), "laia");
            // The test waits for a non-matching name to vanish so that the tap lands on the
            // filtered list, where the only match is child 0.
            DroidApp.WaitFor(() => !Device.Texts().Contains("Vidal, Marc"), "the filtered list");
            Device.Tap("Soler, Laia");
            var members = Device.Find<MvxRecyclerView>("recyclerMembers");
            Assert.True(Device.Run(() => members.GetChildAt(0).FindViewById<CheckBox>(Zalnevan.Droid.Resource.Id.checkBox_Member).Checked));
            Tap("buttonAdd");

            DroidApp.WaitForScreen<ChannelDetailsView>();
            DroidApp.WaitForText("Laia Soler");
            // The new member's entry on the server carries the channel's current title.
            Assert.Equal("Teatre", (string)(await OtherDevice.Get($"members_channels/student-laia/channels/{chat}"))["title"]);
        }

        [Fact]
        public async Task A28_EditTitle_SavedTitleComesBackToTheDetails()
        {
            var ana = await DroidApp.StartSignedIn(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var chat = await NewGroupChat(ana, "Coral", "teacher-joan");
            OpenDetails(chat);

            Tap("buttonEditTitle");
            DroidApp.WaitForScreen<EditChannelTitleView>();
            Assert.Equal("Coral", Device.Find<EditText>("editTitle").Text);
            Device.Type(Device.Find<EditText>("editTitle"), "Coral de Nadal");
            Tap("buttonSave");

            DroidApp.WaitForScreen<ChannelDetailsView>();
            // The title is polled because the updated value may arrive after the details screen is
            // back.
            DroidApp.WaitFor(() => Device.Find<TextView>("pageTitle").Text == "Coral de Nadal", "the new title");
            // The new title reaches the other members' own channel entries, not only the channel
            // itself.
            Assert.Equal("Coral de Nadal", (string)(await OtherDevice.Get($"members_channels/teacher-joan/channels/{chat}"))["title"]);
        }

        [Fact]
        public async Task A29_ChooseIcon_OnTheClassStory_EveryMemberChannelGetsIt()
        {
            await DroidApp.StartSignedIn(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            OpenDetails("story-1a");
            // On a class story the two buttons swap compared with a group chat: the icon chooser
            // is shown and leave is hidden.
            Assert.Equal((true, false), (Shown("buttonChooseIcon"), Shown("buttonLeave")));

            Tap("buttonChooseIcon");
            DroidApp.WaitForScreen<ChooseChannelIconView>();
            var icons = Device.Find<MvxRecyclerView>("recyclerIcons");
            // The tap waits until all 25 icon rows are attached to the list.
            DroidApp.WaitFor(() => Device.Run(() => icons.ChildCount) == 25, "the icons");
            Device.Tap(Device.Run(() => icons.GetChildAt(10)));

            DroidApp.WaitForScreen<ChannelDetailsView>();
            // Tapping child index 10 stores defaultPicture 11, so the stored value is the row
            // index plus one. Both per-member story channels below get it.
            Assert.Equal(11, (int)(await OtherDevice.Get("members_channels/student-marc/channels/story-1a-1"))["defaultPicture"]);
            Assert.Equal(11, (int)(await OtherDevice.Get("members_channels/family-rosa/channels/story-1a-2"))["defaultPicture"]);
        }

        /// <summary>A group chat made on the server through the app's connector, as the new-group screen makes it.</summary>
        private static async Task<string> NewGroupChat(ZalnevanAccount account, string title, params string[] members)
        {
            // A fresh GUID keeps each test's chat apart from channels made by earlier runs or
            // other tests.
            var guid = Guid.NewGuid().ToString();
            var chosen = new ObservableCollection<Member>(members.Select(MembersCache.GetMember));
            // The creation result is asserted here so that a failed create is not mistaken later
            // for a screen fault.
            Assert.True((await new WSConnector(account).CreateChatChannel(MemberChannel.CreateGroupChatChannel(chosen, guid, title))).IsSuccess());
            return guid;
        }

        /// <summary>Opens the channel from the channel list, as a tap on its row does, then its details by a tap on
        /// the channel's title.</summary>
        private static void OpenDetails(string channelGuid)
        {
            var channels = DroidApp.WaitForScreen<ChannelsView>().ViewModel;
            MemberChannel channel = null;
            // The assignment inside the lambda keeps the match for use below. Both stories and
            // chats are searched, and the list may still be loading when the screen appears.
            DroidApp.WaitFor(() => (channel = Device.Run(() => channels.AllStories.Concat(channels.AllChats).FirstOrDefault(c => c.Guid == channelGuid))) != null, "the channel listed");
            // The view model's own command is called on the UI thread, which has the same effect
            // as tapping the channel's row.
            Device.Run(() => channels.ShowChannelMessages(channel));
            DroidApp.WaitForScreen<MessagesView>();
            Tap("pageTitle");
            DroidApp.WaitForScreen<ChannelDetailsView>();
        }
    }
}
