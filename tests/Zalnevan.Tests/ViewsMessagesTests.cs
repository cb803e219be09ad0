/*
 * Drives the messages screen, the message details and the image sender through the app's views,
 * signed in as a teacher or a family member, while OtherDevice writes and reads the same channel
 * data on the server. Each test signs in, seeds messages with OtherDevice.Commit, opens a channel
 * through Open, which goes through the channel list as a tap on its row does, and then acts with
 * Tap, Type and the Device calls. Results are checked on screen, through Row and Texts walking the
 * view tree, and in storage, through Stored and Attachments polling the channel's message list.
 * Waits poll until a condition holds, except for the one sleep that gives the recorded clip a
 * length.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Host;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Microsoft.Maui.Storage;
using Newtonsoft.Json.Linq;
using Xunit;
using Zalnevan.Core;
using Zalnevan.Core.Caches;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Models;
using Zalnevan.Droid.Views;
using static Zalnevan.Core.Enums;
using Resource = Zalnevan.Droid.Resource;

namespace Zalnevan.Tests
{
    /// <summary>A channel's messages, the message details and the image sender, driven through their views on the
    /// device stand-in: opened from the channel list, read, written, attached to and answered as a person does.</summary>
    public class ViewsMessagesTests
    {
        /// <summary>
        /// Screens are matched by their translated text, so assertions look the text up by its key
        /// instead of writing it out.
        /// </summary>
        private static string T(string key) => TranslationManager.Translate(key);
        /// <summary>
        /// Views are found by their id name, then tapped or typed into.
        /// </summary>
        private static void Tap(string id) => Device.Tap(Device.Find<View>(id));
        private static void Type(string id, string text) => Device.Type(Device.Find<TextView>(id), text);

        [Fact]
        public async Task A8_A16_FamilyOnTheStory_ReadsAndAnswersAnEvent_WithoutABoxToWrite()
        {
            await DroidApp.StartSignedIn(Enrolled.Rosa, Enrolled.RosaPassword, UserProfileType.Parent);
            var guid = Guid.NewGuid().ToString();
            var date = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // An event message with one event attachment; it starts a day after now (86,400,000
            // ms) and ends 25 hours after now (90,000,000 ms), and answered 0 with confirmation 1
            // leaves it open to an answer.
            await OtherDevice.Commit(OtherDevice.Set($"channels/story-1a-2/messages/{guid}", new JObject
            {
                ["guid"] = guid, ["type"] = (int)ChatMessageTypeEnum.Event, ["title"] = "Festa de tardor", ["text"] = "Dijous a la tarda.",
                ["owner"] = "teacher-ana", ["owner_name"] = "Ana Garcia", ["date"] = date, ["updated_at"] = date,
                ["attachmentsList"] = new JArray(new JObject
                {
                    ["guid"] = guid + "-att", ["type"] = (int)AttachmentType.Event, ["position"] = 0, ["date"] = date, ["name"] = "Festa de tardor",
                    ["start_date"] = date + 86_400_000, ["end_date"] = date + 90_000_000, ["answered"] = 0, ["confirmation"] = 1
                })
            }));

            Open("story-1a-2");
            DroidApp.WaitForText("Festa de tardor");
            Assert.Contains("Dijous a la tarda.", Device.Texts());
            // The family member gets no box to write in on the story, only the event's buttons.
            Assert.False(Device.Find<View>("editMessage").IsShown);

            // Row finds the laid-out row by its title, and its positive button answers the event.
            Device.Tap(Row("Festa de tardor").FindViewById<Button>(Resource.Id.messages_reply_survey_positive_button));
            DroidApp.WaitFor(() => Texts(Row("Festa de tardor")).Contains(T("event.confirmation")), "the answer on the event");
            // The row is looked up again after the answer, because the list may have bound the
            // message to another view.
            var answered = Row("Festa de tardor");
            Assert.False(Device.Run(() => answered.FindViewById<Button>(Resource.Id.messages_reply_survey_positive_button).IsShown));
            // The answer reaches the server: the first attachment's answered flag goes from 0 to
            // 1.
            Assert.Equal(1, (int)(await OtherDevice.Get($"channels/story-1a-2/messages/{guid}"))["attachmentsList"][0]["answered"]);
        }

        /// <summary>A chat of a teacher: the older pages on request, the channel details from the title, a text sent and
        /// shown, its details, then copied and deleted.</summary>
        [Fact]
        public async Task A8_A9_A14_A15_Chat_OlderPage_SendText_DetailsCopyThenDelete()
        {
            var ana = await DroidApp.StartSignedIn(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            // The group chat's guid is used below to build the storage paths of its messages.
            var chat = await NewGroupChat(ana, "teacher-joan");
            // The seeded messages start an hour before now.
            var start = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 3600_000;
            // 82 messages, m00 to m81, one second apart; the two-digit format keeps key order
            // equal to date order (m09 comes before m10), and "text 81" is the newest.
            await OtherDevice.Commit(Enumerable.Range(0, 82).Select(i => OtherDevice.Set($"channels/{chat}/messages/m{i:00}", new JObject
            {
                ["type"] = (int)ChatMessageTypeEnum.Text, ["title"] = "", ["text"] = "text " + i, ["owner"] = "teacher-joan", ["owner_name"] = "Joan Puig",
                ["date"] = start + i * 1000, ["updated_at"] = start + i * 1000
            })).ToArray());

            var messages = Open(chat).ViewModel.Messages;
            var changedOffTheMainThread = 0;
            // The handler is attached before any older page is asked for, so it sees every change
            // the pages make.
            messages.CollectionChanged += (sender, e) =>
            {
                // MyLooper returns null on a thread without a Looper, and the main thread always
                // has one, so only changes raised off it are counted.
                if (Android.OS.Looper.MyLooper() == null)
                    Interlocked.Increment(ref changedOffTheMainThread);
            };
            DroidApp.WaitForText("text 81");
            // The first page shows the newest message but not yet "text 31".
            Assert.DoesNotContain("text 31", Device.Texts());
            DroidApp.WaitForText(T("messages.load.more"));
            // Each tap loads one older page; two are needed before "text 0", the oldest, shows.
            Tap("textLoadMore");
            DroidApp.WaitForText("text 2");
            DroidApp.WaitForText(T("messages.load.more"));
            Tap("textLoadMore");
            DroidApp.WaitForText("text 0");
            // The pages change the list on the main thread, as the live observer does, so never at the same time as it.
            Assert.Equal(0, changedOffTheMainThread);
            // A tap on the title opens the channel details; Back returns to the messages.
            Tap("pageTitle");
            DroidApp.WaitForScreen<ChannelDetailsView>();
            Device.Back();
            DroidApp.WaitForScreen<MessagesView>();

            // The text is typed with spaces around it; the box must be empty once it is sent.
            Type("editMessage", "  Reunió a les cinc  ");
            Tap("buttonSend");
            DroidApp.WaitForText("Reunió a les cinc");
            Assert.Equal("", Device.Find<EditText>("editMessage").Text);
            // Stored matches the exact text, so finding it without the spaces shows they were
            // dropped before storing; the owner is the signed-in teacher.
            var stored = Stored(chat, "Reunió a les cinc");
            Assert.Equal(ana.Guid, (string)stored["owner"]);

            // A tap on the message opens its menu, and the info entry opens its details.
            Device.Tap("Reunió a les cinc");
            Device.Tap(T("info.text"));
            var details = DroidApp.WaitForScreen<MessageDetailsView>().ViewModel;
            DroidApp.WaitForText("Joan Puig");
            // The first two texts are the details' heading and the message itself.
            Assert.Equal(new[] { T("message.detail"), "Reunió a les cinc" }, Device.Texts().Take(2));
            Assert.Contains(T("message.delivered"), Device.Texts());
            // Shown again after the home screen, the details list each member once.
            var members = details.MemberList;
            var count = members.Count;
            Device.HomeAndBack();
            DroidApp.WaitFor(() => details.MemberList != members || members.Count != count, "the details loaded again");
            DroidApp.WaitFor(() => !details.IsLoading, "the details shown again");
            // After the reload the member and the delivered state each show once, not doubled.
            Assert.Single(Device.Texts(), t => t == "Joan Puig");
            Assert.Single(Device.Texts(), t => t == T("message.delivered"));
            Device.Back();

            DroidApp.WaitForScreen<MessagesView>();
            Device.Tap("Reunió a les cinc");
            Device.Tap(T("copy.text"));
            Assert.Equal("Reunió a les cinc", Device.ClipboardText);
            // Deleted on the class's wall, its copies for the students and the families go too.
            var copies = new[] { "story-1a", "story-1a-1", "story-1a-2" }.Select(c => $"channels/{c}/messages/{stored["guid"]}").ToList();
            await OtherDevice.Commit(copies.Select(c => OtherDevice.Set(c, stored)).ToArray());
            Device.Back();
            // The stories tab is chosen first, because Open taps the chats tab only for channels
            // that aren't walls.
            Device.Tap(T("channels.title.stories"));
            Open("story-1a");
            Device.Tap("Reunió a les cinc");
            Device.Tap(T("delete.message"));
            DroidApp.WaitForText(T("delete.message.question"));
            Device.Tap(T("yes"));
            DroidApp.WaitFor(() => !Device.Texts().Contains("Reunió a les cinc"), "the message gone");
            // Result blocks on each Get; all three paths must come back empty.
            Assert.All(copies, c => Assert.Null(OtherDevice.Get(c).Result));
        }

        /// <summary>On the class story the teacher picks the students, takes a photo, adds one from the library,
        /// removes it again and sends the first with a caption: only the students' channel gets it.</summary>
        [Fact]
        public async Task A10_A11_TeacherStory_ImagesForTheStudents()
        {
            await DroidApp.StartSignedIn(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            Open("story-1a");
            // The target button starts at everyone, and one tap turns it to the students.
            Assert.Equal(T("message.sendTo.All"), Device.Find<Button>("buttonTarget").Text);
            Tap("buttonTarget");
            Assert.Equal(T("message.sendTo.Students"), Device.Find<Button>("buttonTarget").Text);

            // Asked for the first time, the camera permission goes to the system's prompt (refused here), not to the settings.
            Device.Deny(Android.Manifest.Permission.Camera);
            Tap("buttonCamera");
            DroidApp.WaitForText(T("dialog_message_permission_camera_denied"));
            Device.Tap(T("dialog.action.ok"));
            Device.Grant(Android.Manifest.Permission.Camera);
            // A capture the camera can't deliver as a picture is reported.
            var broken = Path.Combine(Path.GetTempPath(), "photo-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllText(broken, "no picture");
            DevicePicks.Hand(broken);
            Tap("buttonCamera");
            DroidApp.WaitForText(T("settings.file.failed"));
            Device.Tap(T("dialog.action.ok"));

            // The returned bytes are compared with the download at the end.
            var photo = Picture(40);
            Tap("buttonCamera");
            DroidApp.WaitForScreen<SendImageView>();
            // The sender opens with one picture and keeps the target chosen on the messages
            // screen.
            Assert.Equal("1/1", Device.Find<TextView>("textImageCount").Text);
            Assert.Equal(T("message.sendTo.Students"), Device.Find<Button>("buttonTarget").Text);
            // A second picture of another width is handed to the library pick.
            Picture(80);
            // A device without a camera still picks from its library.
            DevicePicks.CaptureSupported = false;
            try
            {
                Tap("buttonLibrary");
                DroidApp.WaitFor(() => Device.Find<TextView>("textImageCount").Text == "2/2", "the second picture");
            }
            finally
            {
                DevicePicks.CaptureSupported = true;
            }
            // Removing leaves one picture, and the download check below shows that the first one
            // is the picture sent.
            Tap("buttonRemove");
            Assert.Equal("1/1", Device.Find<TextView>("textImageCount").Text);
            Type("editMessage", "Mural de tardor");
            Tap("buttonSend");

            DroidApp.WaitForScreen<MessagesView>();
            Assert.Equal("", Device.Find<EditText>("editMessage").Text);
            // The students' channel holds the message, with exactly one image attachment.
            var sent = Stored("story-1a-1", "Mural de tardor");
            var attachment = (JObject)sent["attachmentsList"].Single();
            Assert.Equal((int)AttachmentType.Image, (int)attachment["type"]);
            // The stored file_url is turned into a download URL and fetched; its bytes must equal
            // the 40-wide picture.
            var download = await Core.Managers.FirebaseManager.Instance.GetFirebaseStorageURLDownloadAsync((string)attachment["file_url"]);
            using (var http = new System.Net.Http.HttpClient())
                Assert.Equal(photo, await http.GetByteArrayAsync(download.Value));
            // The family channel got no copy of it.
            Assert.Null(await OtherDevice.Get($"channels/story-1a-2/messages/{sent["guid"]}"));
        }

        [Fact]
        public async Task A12_A13_Chat_DocumentAfterConfirming_ThenARecordedAudio()
        {
            var ana = await DroidApp.StartSignedIn(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var chat = await NewGroupChat(ana, "teacher-joan");
            var view = Open(chat);

            // A .pdf file whose content starts with a PDF header line is handed to the document
            // picker.
            var file = Path.Combine(Path.GetTempPath(), "acta-" + Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllText(file, "%PDF-1.4 acta");
            DevicePicks.Hand(file);
            Tap("buttonDocument");
            // The wait gives up to 20,000 ms for the dialog whose message names the file.
            DroidApp.WaitFor(() => (Device.ShownDialog as AlertDialog)?.Message?.Contains(Path.GetFileName(file)) == true, "the upload question", 20000);
            Device.Tap(T("yes"));
            // The upload is confirmed by a stored attachment of the document type with extension
            // "pdf".
            DroidApp.WaitFor(() => Attachments(chat).Any(a => (int)a["type"] == (int)AttachmentType.Document && (string)a["extension"] == "pdf"), "the stored document");

            // Stopping before anything was recorded does nothing; recording after the clips were erased works.
            Device.Run(() => view.ViewModel.StopRecordCommand.Execute());
            Device.Run(() => App.AudioRecorderService.EraseAudios());
            Tap("buttonRecord");
            // While recording, the record button is hidden.
            Assert.False(Device.Find<View>("buttonRecord").IsShown);
            // The sleep gives the clip 1.5 seconds of sound, so it has a length.
            Thread.Sleep(1500);
            Tap("buttonStopRecord");
            DroidApp.WaitForText(T("audio.question"));
            Device.Tap(T("yes"));
            DroidApp.WaitFor(() => Attachments(chat).Any(a => (int)a["type"] == (int)AttachmentType.Audio), "the stored audio");
            Assert.True(Device.Find<View>("buttonRecord").IsShown);

            // Once the stored copy replaces the local one, it plays from its download URL.
            DroidApp.WaitFor(() => Device.Run(() => view.ViewModel.Messages.Any(m => m.IsAudio() && !m.HasLocalAttachments())), "the audio as stored");
            Assert.False(Device.Find<View>("audio_message_download_progress").IsShown);
            Tap("audio_play_button");
            // Playing shows the clip's length, such as "00:01", in the file name field.
            DroidApp.WaitFor(() => Device.Find<TextView>("audio_file_name_field").Text?.StartsWith("00:0") == true, "the audio's length");

            // Paused, its row bound again as the document's message changes, played again: dragging the bar back to
            // the start pauses it and then plays it on from there.
            Tap("audio_play_button");
            // The document's message is found by the type of its first attachment; changing its
            // text makes the list show the change and bind the audio row again.
            var document = (await OtherDevice.List($"channels/{chat}/messages")).First(m => m["attachmentsList"] is JArray list && (int)list[0]["type"] == (int)AttachmentType.Document);
            await OtherDevice.Commit(OtherDevice.Update($"channels/{chat}/messages/{document["guid"]}", new JObject { ["text"] = "Acta revisada" }));
            DroidApp.WaitForText("Acta revisada");
            Tap("audio_play_button");
            // Dragging back to 0 leaves the pause icon, so playback goes on from the start.
            Device.Run(() => Device.Find<SeekBar>("audio_seek_bar").Drag(0));
            Assert.Equal(Resource.Drawable.pause_18, Device.Run(() => Device.Find<ImageView>("audio_play_button").Drawable.ResourceId));

            // Paused again, its file then gone from the storage: a tap starts nothing and the app goes on.
            Tap("audio_play_button");
            var audio = Attachments(chat).First(a => (int)a["type"] == (int)AttachmentType.Audio);
            ((Zalnevan.Server.FileStorage)TestServer.Services.GetService(typeof(Zalnevan.Server.FileStorage))).Remove((string)audio["file_url"]);
            Tap("audio_play_button");
            // The icon stays at play, so the tap started nothing.
            Assert.Equal(Resource.Drawable.play_18, Device.Run(() => Device.Find<ImageView>("audio_play_button").Drawable.ResourceId));
        }

        /// <summary>The family taps the authorization's answer button, the rubric, the payment's pay button and the
        /// mark's document on the story: each opens its school page.</summary>
        [Fact]
        public async Task A18_A19_A20_StoryRows_OpenTheirPages()
        {
            await DroidApp.StartSignedIn(Enrolled.Rosa, Enrolled.RosaPassword, UserProfileType.Parent);
            var date = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // The authorization's deadline is a week after now (604,800,000 ms); its guid is part
            // of the expected link.
            var authorization = await Post(ChatMessageTypeEnum.Authorization, "Autorització de la sortida", date, m => m["authorization_deadline"] = date + 604_800_000);
            await Post(ChatMessageTypeEnum.Rubric, "Exposició oral", date, m => { m["rubricLink"] = "https://rubrics.example/oral"; m["rubricName"] = "Rúbrica de l'exposició"; });
            await Post(ChatMessageTypeEnum.Payment, "Colònies de primavera", date, m => m["attachmentsList"] = new JArray(new JObject
            {
                ["guid"] = Guid.NewGuid().ToString(), ["type"] = (int)AttachmentType.Payment, ["position"] = 0, ["date"] = date, ["paymentStatus"] = 0,
                ["paymentId"] = "payment-0001", ["paymentTotal"] = "120.00", ["paymentCurrency"] = "EUR", ["concepte"] = "Colònies", ["studentName"] = "Marc Vidal", ["paymentDate"] = date
            }));
            await Post(ChatMessageTypeEnum.Mark, "Notes del trimestre", date, m => m["attachmentsList"] = new JArray(new JObject
            {
                ["guid"] = Guid.NewGuid().ToString(), ["type"] = (int)AttachmentType.Document, ["position"] = 0, ["date"] = date, ["name"] = "Butlletí", ["file_url"] = "https://marks.example/1a"
            }));
            // A media message whose document links to a file on the test server.
            await Post(ChatMessageTypeEnum.Media, "", date, m => m["attachmentsList"] = new JArray(new JObject
            {
                ["guid"] = Guid.NewGuid().ToString(), ["type"] = (int)AttachmentType.Document, ["position"] = 0, ["date"] = date, ["name"] = "Horari del curs",
                ["file_type"] = (int)DocumentType.U, ["file_url"] = TestServer.Url + "files/horari-del-curs"
            }));
            var view = Open("story-1a-2");
            DroidApp.WaitForText("Colònies de primavera");

            // A linked document opens straight from its address, and the messages stop loading.
            var toasts = Device.Toasts.Count;
            Device.Tap("Horari del curs");
            DroidApp.WaitFor(() => Device.Toasts.Count > toasts, "the document's answer");
            // After the document opens, the messages are no longer loading and the progress bar is
            // hidden.
            Assert.False(Device.Run(() => view.ViewModel.IsLoading));
            Assert.False(Device.Find<View>("progressBar").IsShown);

            // Each button or link opens the page screen; Page reads the link it shows and goes
            // back.
            Device.Tap(Row("Autorització de la sortida").FindViewById<Button>(Resource.Id.submit_button));
            // The link ends with the route, the authorization's guid and the channel.
            Assert.EndsWith($"&r=authorizations&guid={authorization}&channel=story-1a-2", Page());
            Device.Tap("Rúbrica de l'exposició");
            Assert.Equal("https://rubrics.example/oral", Page());
            Device.Tap(Row("Colònies de primavera").FindViewById<Button>(Resource.Id.payment_button_pay));
            Assert.EndsWith("&r=paypayment&id=payment-0001", Page());
            Device.Tap("Butlletí");
            Assert.Equal("https://marks.example/1a", Page());
        }

        /// <summary>The link the page screen shows; back to the messages afterwards.</summary>
        private static string Page()
        {
            DroidApp.WaitForScreen<RubricDetailView>();
            var link = Device.Find<TextView>("textLink").Text;
            // Back must return to the messages before the next tap, which looks for rows on that
            // list.
            Device.Back();
            DroidApp.WaitForScreen<MessagesView>();
            return link;
        }

        /// <summary>
        /// Seeds a message from the teacher on the family story and returns its guid.
        /// </summary>
        private static async Task<string> Post(ChatMessageTypeEnum type, string title, long date, Action<JObject> fill)
        {
            var guid = Guid.NewGuid().ToString();
            var message = new JObject
            {
                ["guid"] = guid, ["type"] = (int)type, ["title"] = title, ["text"] = "", ["owner"] = "teacher-ana", ["owner_name"] = "Ana Garcia", ["date"] = date, ["updated_at"] = date
            };
            // fill runs after the common fields, so it may add to them or overwrite any of them.
            fill(message);
            await OtherDevice.Commit(OtherDevice.Set($"channels/story-1a-2/messages/{guid}", message));
            return guid;
        }

        /// <summary>Opens the channel from the channel list, as a tap on its row does, and waits for its messages.</summary>
        private static MessagesView Open(string channelGuid)
        {
            // Open starts from the channel list and fails if another screen is showing.
            DroidApp.WaitForScreen<ChannelsView>();
            MemberChannel channel = null;
            // The channel list fills in as the channels load, so the lookup is retried until the
            // guid appears.
            DroidApp.WaitFor(() => (channel = Channels().FirstOrDefault(c => c.Guid == channelGuid)) != null, "the channel in the list");
            if (!channel.IsWall())
                Device.Tap(T("channels.title.chats"));
            DroidApp.WaitForText(channel.Title);
            Device.Tap(channel.Title);
            var view = DroidApp.WaitForScreen<MessagesView>();
            // The view is returned only once its first load is over, so callers see the messages.
            DroidApp.WaitFor(() => !view.ViewModel.IsLoading, "the messages");
            Assert.Equal(channel.Title, Device.Find<TextView>("pageTitle").Text);
            return view;
        }

        private static List<MemberChannel> Channels()
        {
            // A read that throws either of these counts as no channels yet, and the caller's wait
            // tries again.
            try
            {
                return App.ChannelsViewModel.AllStories.Concat(App.ChannelsViewModel.AllChats).ToList();
            }
            catch (Exception e) when (e is InvalidOperationException || e is ArgumentException)
            {
                return new List<MemberChannel>();
            }
        }

        /// <summary>A group chat with a title of its own, made through the web service as the new-group screen makes it.</summary>
        private static async Task<string> NewGroupChat(ZalnevanAccount account, params string[] members)
        {
            var guid = Guid.NewGuid().ToString();
            // The members are looked up from the members cache by their guid.
            var chosen = new ObservableCollection<Member>(members.Select(MembersCache.GetMember));
            // The title is made unique from the guid, so a guid starting "3f2a9c10" gives "Xat
            // 3f2a9c10".
            var title = "Xat " + guid.Substring(0, 8);
            // The chat must be created on the server before the test goes on.
            Assert.True((await new WSConnector(account).CreateChatChannel(MemberChannel.CreateGroupChatChannel(chosen, guid, title))).IsSuccess());
            return guid;
        }

        /// <summary>A PNG of the given width handed to the device's camera and pickers; its bytes.</summary>
        private static byte[] Picture(int width)
        {
            // The width goes into one byte of the array, so 40 and 80 give different files, and a
            // width above 255 wraps.
            var bytes = new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, (byte)width, 0, 0, 0, 30, 8, 2, 0, 0, 0, 1, 2, 3, 4 };
            var file = Path.Combine(Path.GetTempPath(), "photo-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(file, bytes);
            // The file is handed to the next camera capture or library pick.
            DevicePicks.Hand(file);
            return bytes;
        }

        private static JObject Stored(string channel, string text)
        {
            JObject found = null;
            // The channel's messages are listed again until one has exactly this text, waiting up
            // to 20,000 ms.
            DroidApp.WaitFor(() => (found = OtherDevice.List($"channels/{channel}/messages").Result.FirstOrDefault(m => (string)m["text"] == text)) != null, "the stored message", 20000);
            return found;
        }

        /// <summary>
        /// Every attachment of the channel's messages in one list; messages without an attachments
        /// list add nothing.
        /// </summary>
        private static List<JObject> Attachments(string chat)
            => OtherDevice.List($"channels/{chat}/messages").Result.SelectMany(m => m["attachmentsList"] is JArray list ? list.Cast<JObject>() : Enumerable.Empty<JObject>()).ToList();

        /// <summary>The row of the message list that shows the text.</summary>
        private static View Row(string text) => Device.Run(() =>
        {
            // Only the rows the list has laid out are searched, so a message scrolled off gives
            // null.
            var list = Device.Find<RecyclerView>("recyclerMessages");
            for (int i = 0; i < list.ChildCount; i++)
                if (Texts(list.GetChildAt(i)).Contains(text))
                    return list.GetChildAt(i);
            return null;
        });

        private static List<string> Texts(View view)
        {
            var texts = new List<string>();
            // Texts walks the tree depth first, the view before its children, and skips empty
            // texts.
            if (view is TextView textView && !string.IsNullOrEmpty(textView.Text))
                texts.Add(textView.Text);
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    texts.AddRange(Texts(group.GetChildAt(i)));
            return texts;
        }
    }
}
