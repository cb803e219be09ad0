/*
 * Drives push notifications through OneSignal on the app running with its Droid services. The
 * static constructor starts the server, initialises OneSignal and records every notification about
 * to be displayed into Received, a list shared by all tests in the class. ReceivedWith polls that
 * list for the newest matching body. The tests then check where each push ends up: as a snackbar
 * banner, in the device's own displayed list, as the chat opened by a tap, or under which
 * account's tag it was received.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Android.Host;
using Android.Views;
using Android.Widget;
using OneSignalSDK.DotNet;
using OneSignalSDK.DotNet.Core.Notifications;
using Xunit;
using Zalnevan.Core;
using Zalnevan.Core.Caches;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Droid.Views;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Tests
{
    /// <summary>Push notifications on the app started with the Droid services: received, tapped and sent.</summary>
    public class PushTests
    {
        private static string T(string key) => TranslationManager.Translate(key);

        /// <summary>Every notification that reaches the device, after the app's own handler saw it.</summary>
        private static readonly List<DisplayableNotification> Received = new List<DisplayableNotification>();

        /// <summary>
        /// Runs once for the class, so the WillDisplay handler is attached a single time and
        /// Received keeps collecting across both tests.
        /// </summary>
        static PushTests()
        {
            TestServer.Start();
            OneSignalManager.EnsureInitialized();
            OneSignal.Notifications.WillDisplay += (s, e) => { lock (Received) Received.Add(e.Notification); };
        }

        private static DisplayableNotification ReceivedWith(string text)
        {
            DisplayableNotification found = null;
            // The body is prefixed with the sender, as in "Ana Garcia: Bon dia, Joan", so the
            // match is on the ending. Taking the last match picks the newest push when texts
            // repeat.
            DroidApp.WaitFor(() => { lock (Received) return (found = Received.LastOrDefault(n => n.Body.EndsWith(": " + text))) != null; }, "a push with " + text);
            return found;
        }

        /// <summary>
        /// Every push here comes from Joan, names the group chat "Tutoria" and is addressed to
        /// teacher-ana, so the banner text is fully predictable.
        /// </summary>
        private static Task PushFromJoan(string chatGuid, string text)
            => OneSignalManager.SendChatMessagePushNotificationAsync(chatGuid, text, 0, "Tutoria", ChannelType.GROUPAL, "Joan Puig", new List<string> { "teacher-ana" });

        private static ChannelsView ChatsTab()
        {
            var channels = DroidApp.WaitForScreen<ChannelsView>();
            DroidApp.WaitFor(() => channels.ViewModel.FinishLoading, "the channel list loaded");
            Device.Tap(T("channels.title.chats"));
            return channels;
        }

        /// <summary>The banner shows while the app runs, except for the open chat; with the app's screens gone the device
        /// shows the push itself. A tapped push opens its chat.</summary>
        [Fact]
        public async Task N1_Push_BannerUnlessItsChatIsOpen_DevicesOwnWhenNotRunning_TappedOneOpensTheChat()
        {
            var ana = await DroidApp.StartSignedIn(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var chat = Guid.NewGuid().ToString();
            var members = new ObservableCollection<Member> { MembersCache.GetMember("teacher-joan") };
            Assert.True((await new WSConnector(ana).CreateChatChannel(MemberChannel.CreateGroupChatChannel(members, chat, "Tutoria"))).IsSuccess());
            ChatsTab();
            DroidApp.WaitForText("Tutoria");
            Device.Tap("Tutoria");
            DroidApp.WaitForScreen<MessagesView>();

            // The chat is open while this push arrives. The later check that the only snackbar is
            // the "second" one shows that this push raised no banner.
            await PushFromJoan(chat, "first");
            ReceivedWith("first");
            Device.Back();
            DroidApp.WaitForScreen<ChannelsView>();
            await PushFromJoan(chat, "second");
            var push = ReceivedWith("second");
            DroidApp.WaitFor(() => Device.Snackbars.Count > 0, "the banner");
            Assert.Equal(new[] { "Tutoria: Joan Puig: second" }, Device.Snackbars.Select(s => s.Text));
            // A push that raised a banner is not also in the device's own displayed list.
            Assert.DoesNotContain(push, OneSignal.Notifications.Displayed);

            OneSignal.Notifications.Tap(push);
            Assert.Equal(chat, DroidApp.WaitForScreen<MessagesView>().ViewModel.MessageManagerInstance.MemberChannel.Guid);

            // Device.Reset removes the app's screens, so the third push is displayed by the device
            // itself and no banner appears.
            Device.Reset();
            await PushFromJoan(chat, "third");
            Assert.Contains(ReceivedWith("third"), OneSignal.Notifications.Displayed);
            Assert.Empty(Device.Snackbars);
        }

        /// <summary>Two accounts on the device keep one tag each (a stale one goes). Ana writes to Joan in an individual
        /// chat: the push for Joan's account reaches the device, titled with Ana's name.</summary>
        [Fact]
        public async Task N2_IndividualChatMessage_PushesToTheOtherAccountOnTheDevice_TitledWithTheSender()
        {
            DroidApp.Prepare();
            await Enrolled.As(Enrolled.Joan, Enrolled.JoanPassword, UserProfileType.Teacher);
            // A tag for a guid with no account on the device. The next enrollment must drop it,
            // leaving exactly one tag per stored account.
            OneSignal.User.AddTags(new Dictionary<string, string> { ["user_chat_guid_gone"] = "true" });
            await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher, keepCurrent: true);
            Assert.Equal(new[] { "user_chat_guid_teacher-ana", "user_chat_guid_teacher-joan" }, OneSignal.User.GetTags().Keys.OrderBy(k => k));
            DroidApp.Launch();

            ChatsTab();
            Device.Tap(Device.Find<View>("buttonNewChat"));
            DroidApp.WaitForText("Puig, Joan");
            Device.Tap("Puig, Joan");
            DroidApp.WaitForScreen<MessagesView>();
            Device.Type(Device.Find<TextView>("editMessage"), "Bon dia, Joan");
            Device.Tap(Device.Find<View>("buttonSend"));

            var push = ReceivedWith("Bon dia, Joan");
            // In an individual chat the sender's name is the title. In the group push, the chat
            // name leads the text instead.
            Assert.Equal(("Ana Garcia", "Ana Garcia: Bon dia, Joan"), (push.Title, push.Body));
        }
    }
}
