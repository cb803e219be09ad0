using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using Zalnevan.Core;
using Zalnevan.Core.Caches;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Core.Models.FirebaseModels.SendModels;
using Zalnevan.Core.ViewModels;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Tests
{
    /// <summary>The app's Firestore and Storage parts (FirebaseConnector, FirebaseManager, OpenChannelManager) on the
    /// server stand-in, and the jobs that rest on them, through the view models as the app joins them.</summary>
    public class FirebaseTests
    {
        private static readonly HttpClient Http = new HttpClient();

        [Fact]
        public async Task Listener_ReportsAnotherDevicesAddChangeAndDelete()
        {
            await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var messages = $"channels/{Guid.NewGuid()}/messages";
            var seen = new List<string>();
            using var listener = FirebaseConnector.ObserveMessageCollection(messages, (added, modified, removed) =>
            {
                lock (seen)
                {
                    added?.ForEach(m => seen.Add($"added {m.Guid} {m.TextNoProcessed}"));
                    modified?.ForEach(m => seen.Add($"modified {m.Guid} {m.TextNoProcessed}"));
                    removed?.ForEach(m => seen.Add($"removed {m.Guid} {m.TextNoProcessed}"));
                }
            });

            await OtherDevice.Commit(OtherDevice.Set(messages + "/m1", Message("teacher-joan", Now(), "Hola")));
            await TestApp.Until(() => Count(seen) == 1, "the added message");
            await OtherDevice.Commit(OtherDevice.Update(messages + "/m1", new JObject { ["text"] = "Adéu" }));
            await TestApp.Until(() => Count(seen) == 2, "the changed message");
            await OtherDevice.Commit(OtherDevice.Delete(messages + "/m1"));
            await TestApp.Until(() => Count(seen) == 3, "the deleted message");

            // The document has no guid field: the id reaches the object through its reference.
            Assert.Equal(new[] { "added m1 Hola", "modified m1 Adéu", "removed m1 Adéu" }, seen);
        }

        [Fact]
        public async Task Batch_OfMoreThanEightWrites_CommitsInOrder()
        {
            await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var messages = $"channels/{Guid.NewGuid()}/messages/";
            var connector = new FirebaseConnector();
            connector.AddWrite(messages + "a", ChatMessage.CreateChatMessage("v0", "teacher-ana", "Ana"));
            for (var i = 1; i <= 9; i++)
                connector.AddUpdate(messages + "a", new Dictionary<object, object> { { "text", "v" + i } });
            connector.AddWrite(messages + "b", ChatMessage.CreateChatMessage("b", "teacher-ana", "Ana"));
            connector.AddDelete(messages + "b");

            Assert.True(await connector.CommitAllWrites());
            Assert.Equal("v9", (string)(await OtherDevice.Get(messages + "a"))["text"]);
            Assert.Null(await OtherDevice.Get(messages + "b"));
        }

        /// <summary>A batch that fails (an update of a missing document) writes nothing; the batches before it
        /// stay committed and the ones after it don't run.</summary>
        [Fact]
        public async Task Batch_Failure_KeepsEarlierBatchesAndStops()
        {
            await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var messages = $"channels/{Guid.NewGuid()}/messages/";
            var connector = new FirebaseConnector();
            for (var i = 0; i < 8; i++)
                connector.AddWrite(messages + "first" + i, ChatMessage.CreateChatMessage("1", "teacher-ana", "Ana"));
            connector.AddWrite(messages + "second", ChatMessage.CreateChatMessage("2", "teacher-ana", "Ana"));
            connector.AddUpdate(messages + "missing", new Dictionary<object, object> { { "text", "x" } });
            for (var i = 0; i < 6; i++)
                connector.AddWrite(messages + "second" + i, ChatMessage.CreateChatMessage("2", "teacher-ana", "Ana"));
            connector.AddWrite(messages + "third", ChatMessage.CreateChatMessage("3", "teacher-ana", "Ana"));

            Assert.False(await connector.CommitAllWrites());
            Assert.NotNull(await OtherDevice.Get(messages + "first7"));
            Assert.Null(await OtherDevice.Get(messages + "second"));
            Assert.Null(await OtherDevice.Get(messages + "third"));
        }

        [Fact]
        public async Task Upload_GivesAUrlThatDownloadsTheSameBytes()
        {
            await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var bytes = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();

            var uploaded = (DocumentAttachment)await FirebaseConnector.UploadOneAttachment(Document.CreateDocument("acta", "pdf", bytes), Guid.NewGuid().ToString());
            Assert.StartsWith("gs://", uploaded.FileUrl);
            var url = await FirebaseManager.Instance.GetFirebaseStorageURLDownloadAsync(uploaded.FileUrl);

            Assert.True(url.Response.IsSuccess());
            Assert.Equal(bytes, await Http.GetByteArrayAsync(url.Value));
        }

        /// <summary>What the server does for a new message: every member-channel document of that channel gets
        /// the message's date and owner; other channels keep theirs.</summary>
        [Fact]
        public async Task NewMessage_SetsLastUpdateAndOwner_OnItsChannelsMemberChannels()
        {
            TestServer.Start();
            var (channel, other) = (Guid.NewGuid().ToString(), Guid.NewGuid().ToString());
            await OtherDevice.Commit(
                OtherDevice.Set($"members_channels/student-marc/channels/{channel}", new JObject { ["guid"] = channel, ["disabled"] = false, ["lastUpdate"] = 1 }),
                OtherDevice.Set($"members_channels/student-laia/channels/{channel}", new JObject { ["guid"] = channel, ["disabled"] = false, ["lastUpdate"] = 1 }),
                OtherDevice.Set($"members_channels/student-marc/channels/{other}", new JObject { ["guid"] = other, ["disabled"] = false, ["lastUpdate"] = 1 }));
            var date = Now();

            await OtherDevice.Commit(OtherDevice.Set($"channels/{channel}/messages/{Guid.NewGuid()}", Message("teacher-ana", date, "Excursió")));

            foreach (var student in new[] { "student-marc", "student-laia" })
            {
                var memberChannel = await OtherDevice.Get($"members_channels/{student}/channels/{channel}");
                Assert.Equal(date, (long)memberChannel["lastUpdate"]);
                Assert.Equal("teacher-ana", (string)memberChannel["lastMessageOwner"]);
            }
            var untouched = await OtherDevice.Get($"members_channels/student-marc/channels/{other}");
            Assert.Equal(1, (long)untouched["lastUpdate"]);
            Assert.Null(untouched["lastMessageOwner"]);
        }

        /// <summary>An individual chat shows once its first message is written, with the other person's name and
        /// unread; it goes when it is disabled.</summary>
        [Fact]
        public async Task A7_ChannelList_FollowsTheServerLive()
        {
            await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var channels = await TestApp.Show<ChannelsViewModel>();
            await TestApp.Until(() => Has(channels.AllStories, c => c.Guid == "story-1a") && Has(channels.AllStories, c => c.Guid == "story-2b"), "the class stories");
            Assert.True(channels.FinishLoading);

            var chat = Guid.NewGuid().ToString();
            await OtherDevice.Commit(OtherDevice.Set($"members_channels/teacher-ana/channels/{chat}", new JObject
            {
                ["guid"] = chat, ["type"] = ChannelType.FTYPE_INDIVIDUAL, ["title"] = "", ["disabled"] = false, ["adminList"] = new JArray("teacher-joan", "teacher-ana")
            }));
            await TestApp.Until(() => Safe(() => channels.GetIndividualChatChannelWithUserFromAllChannels("teacher-joan")?.Guid == chat), "the new chat");
            Assert.False(Has(channels.AllChats, c => c.Guid == chat));

            await OtherDevice.Commit(OtherDevice.Set($"channels/{chat}/messages/{Guid.NewGuid()}", Message("teacher-joan", Now(), "Hola Ana")));
            await TestApp.Until(() => Has(channels.AllChats, c => c.Guid == chat), "the chat listed after its first message");
            var listed = channels.AllChats.First(c => c.Guid == chat);
            Assert.Equal("Joan Puig", listed.Title);
            Assert.True(listed.IsPendingRead());

            await OtherDevice.Commit(OtherDevice.Update($"members_channels/teacher-ana/channels/{chat}", new JObject { ["disabled"] = true }));
            await TestApp.Until(() => !Has(channels.AllChats, c => c.Guid == chat), "the disabled chat gone");
        }

        [Fact]
        public async Task A8_OpenChannel_ShowsTheNewestFiftyThenPagesOlder()
        {
            var ana = await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var chat = await NewGroupChat(ana, "Sortida", "teacher-joan");
            var start = Now() - 3600_000;
            await OtherDevice.Commit(Enumerable.Range(0, 60).Select(i => OtherDevice.Set($"channels/{chat}/messages/m{i:00}", Message("teacher-joan", start + i * 1000, "text " + i))).ToArray());

            var messages = await Open(chat);
            await TestApp.Until(() => Texts(messages).Count == 50, "the first page");
            Assert.Equal("text 59", Texts(messages).First());
            Assert.Equal("text 10", Texts(messages).Last());
            await TestApp.Until(() => messages.MessageManagerInstance.CanLoadMore, "paging");

            messages.LoadMoreMessages();
            await TestApp.Until(() => Texts(messages).Count == 60, "the older page");
            Assert.Equal(Enumerable.Range(0, 60).Reverse().Select(i => "text " + i), Texts(messages));
        }

        [Fact]
        public async Task A9_SendText_IsStoredAndListedOnce()
        {
            var ana = await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var chat = await NewGroupChat(ana, "Claustre", "teacher-joan");
            var messages = await Open(chat);

            messages.MessageManagerInstance.Message = "  Reunió a les cinc  ";
            messages.NewMessageCommand.Execute();
            Assert.Equal(new[] { "Reunió a les cinc" }, Texts(messages));
            Assert.Equal("", messages.MessageManagerInstance.Message);

            var sent = messages.Messages.First(m => !m.IsDateSection());
            await TestApp.Until(() => OtherDevice.Get($"channels/{chat}/messages/{sent.Guid}").Result != null, "the stored message");
            var stored = await OtherDevice.Get($"channels/{chat}/messages/{sent.Guid}");
            Assert.Equal("Reunió a les cinc", (string)stored["text"]);
            Assert.Equal(ana.Guid, (string)stored["owner"]);
            Assert.Equal("Ana Garcia", (string)stored["owner_name"]);
            await TestApp.Until(() => Has(messages.Messages, m => m.Guid == sent.Guid && m.OriginalReference != null), "the stored copy from the listener");
            Assert.Single(Texts(messages));
        }

        /// <summary>A teacher's story message for students reaches the class's students channel only; the
        /// teacher's own copy names the audience.</summary>
        [Fact]
        public async Task A10_StoryForStudents_ReachesTheStudentsChannelOnly()
        {
            await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var messages = await Open("story-1a");
            messages.IncreaseTarget();
            Assert.Equal(1, messages.CurrentTarget);

            messages.MessageManagerInstance.Message = "Deures per dilluns";
            messages.NewMessageCommand.Execute();
            var sent = messages.Messages.First(m => !m.IsDateSection());
            await TestApp.Until(() => OtherDevice.Get($"channels/story-1a/messages/{sent.Guid}").Result != null, "the teacher's copy");

            var own = await OtherDevice.Get($"channels/story-1a/messages/{sent.Guid}");
            Assert.Equal(1, (int)own["recipients"]["target"]);
            Assert.False((bool)own["recipients"]["singleTarget"]);
            Assert.StartsWith("Deures per dilluns\n\n", (string)own["text"]);
            Assert.Equal("Deures per dilluns", (string)(await OtherDevice.Get($"channels/story-1a-1/messages/{sent.Guid}"))["text"]);
            Assert.Null(await OtherDevice.Get($"channels/story-1a-2/messages/{sent.Guid}"));
        }

        [Fact]
        public async Task A11_SendImage_StoresImageAndThumbnail()
        {
            var ana = await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var chat = await NewGroupChat(ana, "Fotos", "teacher-joan");
            var messages = await Open(chat);
            var photo = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();

            messages.ShowSendImagesView(Document.CreateImage(photo));
            var sendImage = await Shown<SendImageViewModel>();
            sendImage.NewImageMessageCommand.Execute(null);
            Assert.Contains(sendImage, TestApp.Presenter.Closed);

            var attachment = (JObject)(await StoredMessage(chat, messages))["attachmentsList"].Single();
            Assert.Equal((int)AttachmentType.Image, (int)attachment["type"]);
            Assert.NotNull(await OtherDevice.Get($"channels/{chat}/attachments/{attachment["guid"]}"));
            foreach (var url in new[] { (string)attachment["file_url"], (string)attachment["file_url_thumbnail"] })
            {
                var download = await FirebaseManager.Instance.GetFirebaseStorageURLDownloadAsync(url);
                Assert.Equal(photo, await Http.GetByteArrayAsync(download.Value));
            }
        }

        [Fact]
        public async Task A12_SendDocument_AfterConfirming()
        {
            var ana = await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var chat = await NewGroupChat(ana, "Actes", "teacher-joan");
            var messages = await Open(chat);

            messages.SendDocumentView(Document.CreateDocument("acta", "pdf", Encoding.UTF8.GetBytes("%PDF-1.4 acta")));
            Assert.Equal(DialogKind.Question, TestApp.Dialog.Entries.Last().Kind);

            var attachment = (JObject)(await StoredMessage(chat, messages))["attachmentsList"].Single();
            Assert.Equal((int)AttachmentType.Document, (int)attachment["type"]);
            Assert.Equal("pdf", (string)attachment["extension"]);
            await TestApp.Until(() => !messages.IsUploadingDocument, "the upload to end");
        }

        [Fact]
        public async Task A13_RecordAndSendAudio()
        {
            var ana = await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var chat = await NewGroupChat(ana, "Veus", "teacher-joan");
            var messages = await Open(chat);

            messages.RecordAudioCommand.Execute();
            Assert.True(messages.IsRecording);
            messages.StopRecordCommand.Execute();
            messages.SendAudioCommand.Execute();

            var attachment = (JObject)(await StoredMessage(chat, messages))["attachmentsList"].Single();
            Assert.Equal((int)AttachmentType.Audio, (int)attachment["type"]);
            var download = await FirebaseManager.Instance.GetFirebaseStorageURLDownloadAsync((string)attachment["file_url"]);
            Assert.Equal(TestApp.AudioRecorder.Recorded, await Http.GetByteArrayAsync(download.Value));
        }

        [Fact]
        public async Task A14_DeleteOwnMessage_LeavesListAndServer()
        {
            var ana = await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var chat = await NewGroupChat(ana, "Esborranys", "teacher-joan");
            var messages = await Open(chat);
            messages.MessageManagerInstance.Message = "Per esborrar";
            messages.NewMessageCommand.Execute();
            var guid = (string)(await StoredMessage(chat, messages))["guid"];
            await TestApp.Until(() => Has(messages.Messages, m => m.Guid == guid && m.OriginalReference != null), "the listed copy");
            var listed = messages.Messages.First(m => m.Guid == guid);

            messages.GeneratePopoverItems(listed);
            Assert.Contains(messages.PopoverItems, p => p.Type == 1);
            messages.DeleteMessage(listed);

            await TestApp.Until(() => !Has(messages.Messages, m => m.Guid == guid), "the message gone from the list");
            Assert.Null(await OtherDevice.Get($"channels/{chat}/messages/{guid}"));
        }

        /// <summary>Read are the members last seen after the message, delivered the others.</summary>
        [Fact]
        public async Task A15_MessageDetails_SplitReadAndDelivered()
        {
            var ana = await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var chat = await NewGroupChat(ana, "Lectures", "teacher-joan", "student-marc");
            var date = Now() - 60_000;
            await OtherDevice.Commit(
                OtherDevice.Set($"channels/{chat}/messages/read-me", Message(ana.Guid, date, "Llegiu-ho")),
                OtherDevice.Update($"channels/{chat}/members/teacher-joan", new JObject { ["last_seen"] = date + 1000 }));
            var messages = await Open(chat);
            await TestApp.Until(() => Has(messages.Messages, m => m.Guid == "read-me"), "the message");

            messages.OpenMessageDetails(messages.Messages.First(m => m.Guid == "read-me"));
            var details = await Shown<MessageDetailsViewModel>();
            await TestApp.Until(() => details.FinishLoading, "the read and delivered members");

            Assert.Contains(details.MatrixMembers[0], m => m.Guid == "teacher-joan");
            Assert.Contains(details.MatrixMembers[1], m => m.Guid == "student-marc");
            Assert.DoesNotContain(details.MatrixMembers[0], m => m.Guid == "student-marc");
        }

        [Fact]
        public async Task A21_OpenDocument_ShowsAUrlOfItsBytes()
        {
            var ana = await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var chat = await NewGroupChat(ana, "Documents", "teacher-joan");
            var messages = await Open(chat);
            var bytes = Encoding.UTF8.GetBytes("%PDF-1.4 horari");
            messages.SendDocumentView(Document.CreateDocument("horari", "pdf", bytes));
            var guid = (string)(await StoredMessage(chat, messages))["guid"];
            await TestApp.Until(() => Has(messages.Messages, m => m.Guid == guid && m.OriginalReference != null), "the listed copy");

            messages.ShowAttachmentsForChatMessage(messages.Messages.First(m => m.Guid == guid));
            var viewer = await Shown<DocumentViewerViewModel>();
            await TestApp.Until(() => viewer.DisplayUrl != null, "the document's URL");

            Assert.Equal(bytes, await Http.GetByteArrayAsync(viewer.DisplayUrl));
        }

        [Fact]
        public async Task A25_ChannelDetails_ListMembersLive()
        {
            var ana = await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var chat = await NewGroupChat(ana, "Equip", "teacher-joan", "student-marc");
            var messages = await Open(chat);

            messages.ShowChannelDetailsCommand.Execute();
            var details = await Shown<ChannelDetailsViewModel>();
            var members = details.OpenChannelManagerInstance.Members;
            await TestApp.Until(() => Guids(members).SetEquals(new[] { "teacher-ana", "teacher-joan", "student-marc" }), "the chat's members");
            Assert.True(details.FinishLoading);

            await OtherDevice.Commit(OtherDevice.Set($"channels/{chat}/members/student-laia", new JObject { ["guid"] = "student-laia", ["type"] = 2, ["name"] = "Laia", ["surname"] = "Soler" }));
            await TestApp.Until(() => Guids(members).Contains("student-laia"), "the added member");
            await OtherDevice.Commit(OtherDevice.Delete($"channels/{chat}/members/student-marc"));
            await TestApp.Until(() => !Guids(members).Contains("student-marc"), "the removed member");
        }

        [Fact]
        public async Task A30_ChannelMultimedia_SplitsImagesAndDocuments()
        {
            var ana = await Enrolled.As(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var chat = await NewGroupChat(ana, "Galeria", "teacher-joan");
            var messages = await Open(chat);
            messages.ShowSendImagesView(Document.CreateImage(new byte[] { 1, 2, 3 }));
            (await Shown<SendImageViewModel>()).NewImageMessageCommand.Execute(null);
            messages.SendDocumentView(Document.CreateDocument("menu", "pdf", new byte[] { 4, 5, 6 }));
            await TestApp.Until(() => OtherDevice.List($"channels/{chat}/attachments").Result.Count == 2, "both attachments stored");

            messages.ShowChannelDetailsCommand.Execute();
            (await Shown<ChannelDetailsViewModel>()).ShowChannelMultimediaView();
            var multimedia = await Shown<MultimediaViewModel>();
            await TestApp.Until(() => multimedia.FinishLoading, "the channel's attachments");

            Assert.Equal(1, multimedia.ImagesCount());
            Assert.Equal(1, multimedia.DocumentCount());
            Assert.Equal("menu", multimedia.Documents.Single().Name);
        }

        /// <summary>A student who opens the class story marks last seen on their own channel and, as the members
        /// are kept on the class channel the web service names, on their member document there.</summary>
        [Fact]
        public async Task N3_LastSeen_StudentOnStory_MarksBothDocuments()
        {
            await Enrolled.As(Enrolled.Marc, Enrolled.MarcPassword, UserProfileType.Student);
            var before = Now();

            await Open("story-1a-1");

            await TestApp.Until(() => (long?)OtherDevice.Get("channels/story-1a/members/student-marc").Result["last_seen"] >= before, "the member's last seen");
            Assert.True((long)(await OtherDevice.Get("members_channels/student-marc/channels/story-1a-1"))["last_seen"] >= before);
        }

        private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        private static JObject Message(string owner, long date, string text) => new JObject
        {
            ["type"] = (int)ChatMessageTypeEnum.Text, ["title"] = "", ["text"] = text, ["owner"] = owner, ["owner_name"] = "", ["date"] = date, ["updated_at"] = date
        };

        private static int Count(List<string> seen)
        {
            lock (seen)
                return seen.Count;
        }

        /// <summary>Lists change on the listener's thread; a look that meets a change in progress counts as no.</summary>
        private static bool Safe(Func<bool> condition)
        {
            try
            {
                return condition();
            }
            catch (Exception e) when (e is InvalidOperationException || e is ArgumentException)
            {
                return false;
            }
        }

        private static bool Has<T>(IEnumerable<T> items, Func<T, bool> match) => Safe(() => items.ToList().Any(match));

        private static async Task<T> Shown<T>()
        {
            await TestApp.Until(() => TestApp.Presenter.Shown.LastOrDefault() is T, typeof(T).Name + " shown");
            return (T)TestApp.Presenter.Shown.Last();
        }

        private static HashSet<string> Guids(IEnumerable<Member> members)
        {
            while (true)
            {
                try
                {
                    return members.Where(m => !m.IsChannelDetailsWildcard()).Select(m => m.Guid).ToHashSet();
                }
                catch (Exception e) when (e is InvalidOperationException || e is ArgumentException)
                {
                }
            }
        }

        private static List<string> Texts(MessagesViewModel messages)
        {
            while (true)
            {
                try
                {
                    return messages.Messages.Where(m => !m.IsDateSection() && !m.IsWelcomeMessage()).Select(m => m.TextNoProcessed).ToList();
                }
                catch (Exception e) when (e is InvalidOperationException || e is ArgumentException)
                {
                }
            }
        }

        /// <summary>A group chat made through the web service, as the new-group screen makes it.</summary>
        private static async Task<string> NewGroupChat(ZalnevanAccount account, string title, params string[] members)
        {
            var guid = Guid.NewGuid().ToString();
            var chosen = new ObservableCollection<Member>(members.Select(MembersCache.GetMember));
            Assert.True((await new WSConnector(account).CreateChatChannel(MemberChannel.CreateGroupChatChannel(chosen, guid, title))).IsSuccess());
            return guid;
        }

        /// <summary>Opens the channel from the channel list, as a tap on its row does, and waits for its messages
        /// observer.</summary>
        private static async Task<MessagesViewModel> Open(string channelGuid)
        {
            var channels = await TestApp.Show<ChannelsViewModel>();
            await TestApp.Until(() => Has(channels.AllStories.Concat(channels.AllChats), c => c.Guid == channelGuid), "the channel in the list");
            channels.ShowChannelMessages(channels.AllStories.Concat(channels.AllChats).First(c => c.Guid == channelGuid));
            var messages = await Shown<MessagesViewModel>();
            await TestApp.Until(() => !messages.IsLoading, "the messages observer");
            return messages;
        }

        /// <summary>The stored copy of the one message the user sent in the chat.</summary>
        private static async Task<JObject> StoredMessage(string chat, MessagesViewModel messages)
        {
            var sent = messages.Messages.First(m => !m.IsDateSection());
            await TestApp.Until(() => OtherDevice.Get($"channels/{chat}/messages/{sent.Guid}").Result != null, "the stored message");
            return await OtherDevice.Get($"channels/{chat}/messages/{sent.Guid}");
        }
    }

    /// <summary>Another device's Firestore client: reads and writes straight on the server.</summary>
    internal static class OtherDevice
    {
        private static readonly HttpClient Http = new HttpClient();

        public static JObject Set(string path, JObject data) => new JObject { ["op"] = "set", ["path"] = path, ["data"] = data };

        public static JObject Update(string path, JObject fields) => new JObject { ["op"] = "update", ["path"] = path, ["data"] = fields };

        public static JObject Delete(string path) => new JObject { ["op"] = "delete", ["path"] = path };

        public static async Task Commit(params JObject[] writes)
        {
            await Post("fs/commit", new JObject { ["writes"] = new JArray(writes) });
        }

        /// <summary>The document's fields, or null.</summary>
        public static async Task<JObject> Get(string path) => (await Post("fs/get", new JObject { ["path"] = path }).ConfigureAwait(false))["data"] as JObject;

        public static async Task<List<JObject>> List(string collection) =>
            ((JArray)(await Post("fs/query", new JObject { ["collection"] = collection }).ConfigureAwait(false))["docs"]).Select(d => (JObject)d["data"]).ToList();

        private static async Task<JObject> Post(string path, JObject body)
        {
            using var response = await Http.PostAsync(TestServer.Start() + path, new StringContent(body.ToString(), Encoding.UTF8, "application/json")).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
        }
    }
}
