using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using OneSignalSDK.DotNet;
using OneSignalSDK.DotNet.Core.Notifications;
using Xunit;
using Zalnevan.Core;
using Zalnevan.Core.Caches;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Interfaces;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Tests
{
    /// <summary>Push notifications: this device's tags on the push server, pushes received, tapped and sent.</summary>
    public class PushTests
    {
        private const string Ana = "teacher-ana", Joan = "teacher-joan";

        /// <summary>Every notification that reaches the device's WillDisplay handlers.</summary>
        private static readonly List<DisplayableNotification> Received = new List<DisplayableNotification>();

        static PushTests()
        {
            TestServer.Start();
            OneSignalManager.EnsureInitialized();
            OneSignal.Notifications.WillDisplay += (s, e) => { lock (Received) Received.Add(e.Notification); };
        }

        private static IDictionary<string, string> Tags() => OneSignal.User.GetTags();

        private static string Channel(Notification notification) => notification.AdditionalData?["channel"]?.ToString();

        private static async Task<DisplayableNotification> ReceivedFor(string channel)
        {
            DisplayableNotification found = null;
            await TestApp.Until(() => { lock (Received) return (found = Received.LastOrDefault(n => Channel(n) == channel)) != null; }, "a push for " + channel);
            return found;
        }

        /// <summary>The current account makes a group chat with the member, as the new-group screen does (an
        /// individual chat stays out of the list until its first message).</summary>
        private static async Task<string> NewChatWith(string memberGuid)
        {
            var guid = Guid.NewGuid().ToString();
            var members = new ObservableCollection<Member> { MembersCache.GetMember(memberGuid) };
            var result = await new WSConnector(AccountManager.SharedInstance().CurrentAccount()).CreateChatChannel(MemberChannel.CreateGroupChatChannel(members, guid, "Tutoria"));
            Assert.True(result.IsSuccess());
            return guid;
        }

        private static async Task<MessagesViewModel> Open(ChannelsViewModel channels, string chatGuid)
        {
            channels.ShowChannelMessages(channels.AllChats.First(c => c.Guid == chatGuid));
            await TestApp.Until(() => App.CurrentViewModel is MessagesViewModel, "the chat opening");
            return (MessagesViewModel)App.CurrentViewModel;
        }

        private static async Task<ChannelsViewModel> ChannelsWith(string chatGuid)
        {
            var channels = await TestApp.Show<ChannelsViewModel>();
            await TestApp.Until(() => channels.AllChats.Any(c => c.Guid == chatGuid), "the chat in the channel list");
            return channels;
        }

        private static Task PushFromJoan(string chatGuid, string text)
            => OneSignalManager.SendChatMessagePushNotificationAsync(chatGuid, text, 0, "Tutoria", ChannelType.FTYPE_GROUP, "Joan Puig", new List<string> { Ana });

        [Fact]
        public async Task N1_Push_ShownUnlessItsChannelIsOpen_TappedOneOpensTheChat()
        {
            await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var chat = await NewChatWith(Joan);
            var channels = await ChannelsWith(chat);

            // While the chat is open, its push is not shown again by the app.
            var messages = await Open(channels, chat);
            await PushFromJoan(chat, "first");
            await ReceivedFor(chat);
            await TestApp.NavigationService.Close(messages);
            Assert.Same(channels, App.CurrentViewModel);

            await PushFromJoan(chat, "second");
            await TestApp.Until(() => TestApp.OneSignalService.Shown.Count > 0, "the app showing the push");
            var shown = Assert.Single(TestApp.OneSignalService.Shown);
            Assert.Equal(chat, shown.Channel);
            Assert.Contains("second", shown.Text);
            // The app runs, so the device's own display was prevented.
            Assert.DoesNotContain(OneSignal.Notifications.Displayed, n => Channel(n) == chat);

            OneSignal.Notifications.Tap(await ReceivedFor(chat));
            await TestApp.Until(() => App.CurrentViewModel is MessagesViewModel opened && opened != messages, "the tapped chat opening");
            Assert.Equal(chat, ((MessagesViewModel)App.CurrentViewModel).MessageManagerInstance.MemberChannel.Guid);
            Assert.Null(OneSignalManager.NotificationChannelGuid);
        }

        private class StoppedDevice : IDeviceInfo
        {
            public string AppVersion() => "1.0 (1)";
            public string OSVersion() => "Test";
            public string DeviceName() => "Test device";
            public string Locale() => "en-US";
            public int PlatformVersion() => (int)Enums.DeviceInfo.DEVICE_PLATFORM.Android;
            public string PlatformText() => "ANDROID";
            public bool AppRunning() => false;
        }

        [Fact]
        public async Task N1_PushWhileAppNotRunning_LeftToTheDevicesDisplay()
        {
            await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            App.DeviceInfo = new StoppedDevice();
            var chat = Guid.NewGuid().ToString();
            await PushFromJoan(chat, "later");
            var notification = await ReceivedFor(chat);
            Assert.Contains(notification, OneSignal.Notifications.Displayed);
        }

        [Fact]
        public async Task N1_Tags_OnePerStoredAccount_StaleOnesRemoved()
        {
            await Enrolled.As(Enrolled.Joan, Enrolled.JoanPassword, UserProfileType.Teacher);
            await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher, keepCurrent: true);
            OneSignal.User.AddTags(new Dictionary<string, string> { ["user_chat_guid_gone"] = "true" });

            OneSignalManager.CreateTags();
            Assert.Equal(new[] { "user_chat_guid_" + Ana, "user_chat_guid_" + Joan }, Tags().Keys.OrderBy(k => k));
            Assert.All(Tags().Values, v => Assert.Equal("true", v));

            OneSignalManager.DeleteUserChatTag(Joan);
            Assert.Equal(new[] { "user_chat_guid_" + Ana }, Tags().Keys);
        }

        [Fact]
        public async Task N2_MessageSentByOneAccount_PushesToTheOtherAccountOnTheDevice()
        {
            await Enrolled.As(Enrolled.Joan, Enrolled.JoanPassword, UserProfileType.Teacher);
            await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher, keepCurrent: true);
            var chat = await NewChatWith(Joan);
            var channels = await ChannelsWith(chat);
            var messages = await Open(channels, chat);

            messages.MessageManagerInstance.Message = "Bon dia, Joan";
            messages.NewMessageCommand.Execute(null);

            var push = await ReceivedFor(chat);
            Assert.Contains("Bon dia, Joan", push.Body);
            Assert.Contains("Ana Garcia", push.Body);
        }

        /// <summary>What Droid's OneSignalService does with a push: tells the settings screen, then shows it.</summary>
        private class SettingsAwareService : IOneSignalService
        {
            public SettingsViewModel Settings;
            public string GetOneSignalId() => OneSignal.User.OneSignalId;
            public IDictionary<string, string> GetTags() => OneSignal.User.GetTags();
            public void ShowNotification(string title, string text, string channel) => Settings.DidReceiveNotificationPush();
        }

        [Fact]
        public async Task A36_NotificationsOffAndOn_TagsFollow_TestPushComesBack()
        {
            await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var settings = await TestApp.Show<SettingsViewModel>();
            App.OneSignalService = new SettingsAwareService { Settings = settings };

            settings.SetNotificationsOn(false);
            Assert.Empty(Tags());
            Assert.False(settings.GetNotificationsOn());
            settings.SetNotificationsOn(true);
            Assert.Equal(new[] { "user_chat_guid_" + Ana }, Tags().Keys);

            await settings.ResetPush();
            await TestApp.Until(() => settings.NotificationReceived, "the test push");
            await ReceivedFor("PUSH_TEST");
            Assert.Equal(new[] { "user_chat_guid_" + Ana }, Tags().Keys);
        }

        private static MemberChannel ChannelOf(string guid, string title)
        {
            var channel = new MemberChannel();
            typeof(MemberChannel).GetProperty("Guid").SetValue(channel, guid);
            typeof(MemberChannel).GetProperty("Title").SetValue(channel, title);
            return channel;
        }

        private static void Tapped(string guid, string name)
        {
            typeof(OneSignalManager).GetProperty("NotificationChannelGuid").SetValue(null, guid);
            typeof(OneSignalManager).GetProperty("NotificationChannelName").SetValue(null, name);
        }

        [Fact]
        public void N1_OpenChannel_ClosesOnlyForAnotherTappedChannel()
        {
            Tapped(null, null);
            Assert.True(OneSignalManager.ShouldCloseChannel(null));
            Assert.False(OneSignalManager.ShouldCloseChannel(ChannelOf("a", "A")));

            Tapped("b", "B");
            Assert.True(OneSignalManager.ShouldCloseChannel(ChannelOf("a", "B")));
            Assert.Equal("b", OneSignalManager.NotificationChannelGuid);
            Assert.False(OneSignalManager.ShouldCloseChannel(ChannelOf("b", "X")));
            Assert.Null(OneSignalManager.NotificationChannelGuid);

            Tapped(null, "Story");
            Assert.True(OneSignalManager.ShouldCloseChannel(ChannelOf("a", "Other")));
            Assert.False(OneSignalManager.ShouldCloseChannel(ChannelOf("a", "")));
            Assert.Null(OneSignalManager.NotificationChannelName);

            Tapped("b", null);
            OneSignalManager.ResetNotificationChannel(ChannelOf("a", "A"));
            Assert.Equal("b", OneSignalManager.NotificationChannelGuid);
            OneSignalManager.ResetNotificationChannel(ChannelOf("b", "B"));
            Assert.Null(OneSignalManager.NotificationChannelGuid);
        }
    }
}
