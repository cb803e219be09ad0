/*
 * Drives the attachment screens end to end. Each test signs a user in through DroidApp and puts
 * messages into a channel, either through OtherDevice or the app's FirebaseManager. It then opens
 * the channel from the channels screen and taps views found by id name or text, waiting for
 * screens, texts or intents. Results are checked against the intents the device hands out, the
 * bytes an image view shows, and the submissions recorded in the server's SchoolData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using Newtonsoft.Json.Linq;
using Xunit;
using Zalnevan.Core;
using Zalnevan.Core.Caches;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Droid.Views;
using Zalnevan.Droid.Views.Modals;
using Zalnevan.Server;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Tests
{
    /// <summary>The task submission, the image detail, the document viewer and the multimedia screens, opened from the
    /// messages of a seeded channel and driven through their views on the device stand-in, behind the licence.</summary>
    public class ViewsAttachmentsTests
    {
        /// <summary>
        /// Shared by the class. ShownImage uses it when an image view's source is a URL rather than
        /// a local file.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Expected texts are built from the app's own translations, so the checks hold whatever
        /// text each key translates to.
        /// </summary>
        private static string T(string key) => TranslationManager.Translate(key);
        private static void Tap(string id) => Device.Tap(Device.Find<View>(id));
        private static bool Shown(string id)
        {
            // The view is found by its id name, and IsShown is read inside Device.Run like every
            // other view property here. IsShown is true only when the view and all its ancestors
            // are visible.
            var view = Device.Find<View>(id);
            return Device.Run(() => view.IsShown);
        }
        /// <summary>
        /// Resolved from the running server's services on each use. Services is null until
        /// TestServer.Start has run, and StartSignedIn runs it first.
        /// </summary>
        private static SchoolData School => TestServer.Services.GetRequiredService<SchoolData>();

        /// <summary>A student opens a task from the class story, picks two files, removes one, is asked before
        /// closing with files pending, and submits: a refusal is reported, then only the kept file reaches the school.</summary>
        [Fact]
        public async Task A17_SubmitTask_PickRemoveAndSend_FromTheStoryRow()
        {
            await DroidApp.StartSignedIn(Enrolled.Marc, Enrolled.MarcPassword, UserProfileType.Student);
            // A fresh guid keeps this task apart from other submissions, and the final check
            // filters on it.
            var task = "task-" + Guid.NewGuid().ToString("N");
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // The task is written at this path only after the first submit has been refused. Until
            // then only the -draft copy exists.
            var path = $"channels/story-1a-1/messages/{task}";
            // The fields describe a task asking for a submission. The due date is seven days after
            // now in Unix milliseconds (now + 7 × 86,400,000), and textDueDate is expected to be
            // shown.
            var message = new JObject
            {
                ["guid"] = task, ["type"] = 5, ["title"] = "Poema", ["text"] = "Escriviu un poema.", ["owner"] = "teacher-ana", ["owner_name"] = "Ana Garcia",
                ["date"] = now, ["updated_at"] = now, ["submission_requested"] = true, ["submission_column_config_guid"] = "column-1a-poem",
                ["submission_column_config_title"] = "Poema de tardor", ["submission_due_date"] = now + 7 * 86_400_000L
            };
            // Stored under another id first, the task is unknown to the school under its guid: a file is refused.
            await OtherDevice.Commit(OtherDevice.Set(path + "-draft", message));
            // The row waited for is the -draft document's row, the only copy of the task in the
            // channel at this point.
            OpenChannel("story-1a-1");
            DroidApp.WaitFor(() => Row("recyclerMessages", "Escriviu un poema.") != null, "the task in the story");

            // The submit button is taken from inside the row found by its text, so no other row's
            // button can be tapped.
            Device.Tap(Inside(Row("recyclerMessages", "Escriviu un poema."), Zalnevan.Droid.Resource.Id.submit_button));
            DroidApp.WaitForScreen<SubmitTaskView>();
            // Title, text and due-date visibility are compared as one tuple, so a failure shows
            // all three values.
            Assert.Equal(("Poema de tardor", "Escriviu un poema.", true), (Device.Find<TextView>("pageTitle").Text, Device.Find<TextView>("textMessage").Text, Shown("textDueDate")));

            // Kept so the last check can match the stored submission's bytes against it.
            var poem = Encoding.UTF8.GetBytes("%PDF-1.4 poema");
            // The file is handed over before the add row is tapped, and the test then waits for
            // its name in the document list.
            DevicePicks.Hand(TempFile("poema.pdf", poem));
            Device.Tap(AddDocumentRow());
            DroidApp.WaitForText("poema.pdf");
            DevicePicks.Hand(TempFile("esborrany.txt", Encoding.UTF8.GetBytes("esborrany")));
            Device.Tap(AddDocumentRow());
            DroidApp.WaitForText("esborrany.txt");

            // The remove icon is taken from the esborrany.txt row. The expected question is two
            // translated halves around the file name.
            Device.Tap(Inside(Row("recyclerDocuments", "esborrany.txt"), Zalnevan.Droid.Resource.Id.image_remove));
            DroidApp.WaitForText(T("message.submission.eraseQuestion") + "esborrany.txt" + T("message.submission.eraseQuestion2"));
            Device.Tap(T("message.submission.erase"));
            // After confirming, the file name must be gone from every shown text.
            DroidApp.WaitFor(() => !Device.Texts().Contains("esborrany.txt"), "the removed file gone");

            // With a file still listed, closing asks first. Cancelling must leave SubmitTaskView
            // on top.
            Tap("textClose");
            DroidApp.WaitForText(T("message.submission.closeView"));
            Device.Tap(T("cancel"));
            Assert.IsType<SubmitTaskView>(DroidApp.Screen);

            // First submit: only the -draft document exists, so the school does not know the
            // task's guid and the error dialog is expected.
            Tap("textSubmit");
            DroidApp.WaitForText(T("message.submission.submitQuestion"));
            Device.Tap(T("message.submission.endSubmission"));
            DroidApp.WaitForText(T("message.submission.errorOnSubmit"));
            Device.Tap(T("dialog.action.ok"));
            // Written under its own guid now, so the second submit is expected to succeed with the
            // kept file.
            await OtherDevice.Commit(OtherDevice.Set(path, message));
            Tap("textSubmit");
            DroidApp.WaitForText(T("message.submission.submitQuestion"));
            Device.Tap(T("message.submission.endSubmission"));
            DroidApp.WaitForText(T("message.submission.submitCorrect"));
            Device.Tap(T("dialog.action.ok"));

            // After the success dialog is dismissed, the messages screen is expected on top again.
            DroidApp.WaitForScreen<MessagesView>();
            // The lock is taken on the SchoolData instance while its Submissions are enumerated.
            // The filter keeps entries for this task, this student and the poem's exact bytes. The
            // only name left must be poema.pdf, so esborrany.txt must not have been sent.
            lock (School)
                Assert.Equal(new[] { "poema.pdf" }, School.Submissions.Where(s => s.Message == task && s.User == "student-marc" && s.Data.SequenceEqual(poem)).Select(s => s.Name));
        }

        /// <summary>A tap on the second picture of a message opens it in full with the message's pictures below;
        /// another is chosen there and offered to other apps.</summary>
        [Fact]
        public async Task A21_ImageDetail_FromTheMessage_ChooseAnotherAndShareIt()
        {
            var ana = await DroidApp.StartSignedIn(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            // A new group chat with teacher-joan as member, so the channel holds only what this
            // test sends.
            var chat = await NewGroupChat(ana, "Museu", "teacher-joan");
            OpenChannel(chat);
            // Two pictures that differ only in their last byte, so the bytes shown tell which one
            // the detail screen displays.
            byte[] first = Png(1), second = Png(2);
            // Sent through the app's FirebaseManager into the open channel's manager, which lets
            // the messages screen show the message.
            Assert.True(await FirebaseManager.Instance.SendChatMessage(ChatMessage.CreateImageChatMessage("Fotos del museu", ana.Guid, ana.GetFullName(),
                new List<Document> { Document.CreateImage(first), Document.CreateImage(second) }), 3, OpenChannelsCaches.GetOpenChannelManager(chat)));
            RecyclerView pictures = null;
            // pictures is assigned inside the condition, so after the wait it refers to the row's
            // media list holding both pictures.
            DroidApp.WaitFor(() => (pictures = Inside(Row("recyclerMessages", "Fotos del museu"), Zalnevan.Droid.Resource.Id.media_right_list) as RecyclerView) != null
                && Device.Run(() => pictures.ChildCount) == 2, "the message's pictures");

            // Child 1 is the second picture, so the detail must open on the bytes of second.
            Device.Tap(Device.Run(() => pictures.GetChildAt(1)));
            DroidApp.WaitForScreen<ImageDetailView>();
            var gallery = Device.Find<RecyclerView>("recyclerImages");
            // The gallery under the full picture lists both of the message's pictures.
            DroidApp.WaitFor(() => Device.Run(() => gallery.ChildCount) == 2, "the gallery");
            Assert.Equal(second, await ShownImage("imageViewDetail"));

            // The current drawable is kept so that the next ShownImage waits until it has been
            // replaced. Otherwise the old picture could be read before the chosen one loads.
            var shown = Device.Run(() => Device.Find<ImageView>("imageViewDetail").Drawable);
            Device.Tap(Device.Run(() => gallery.GetChildAt(0)));
            Assert.Equal(first, await ShownImage("imageViewDetail", shown));

            // The download icon shares the shown picture. The chooser intent wraps an ACTION_SEND
            // whose stream path must hold the first picture's bytes.
            Tap("imageDownload");
            DroidApp.WaitFor(() => Device.ExternalIntents.Any(i => i.Action == Intent.ActionChooser), "the share chooser");
            var shared = (Intent)Device.ExternalIntents.Last(i => i.Action == Intent.ActionChooser).GetParcelableExtra(Intent.ExtraIntent);
            Assert.Equal(Intent.ActionSend, shared.Action);
            Assert.Equal(first, File.ReadAllBytes(((Android.Net.Uri)shared.GetParcelableExtra(Intent.ExtraStream)).Path));
        }

        /// <summary>A message with two documents opens their list; a tap opens one in the viewer, whose download
        /// hands the file to the device's viewer.</summary>
        [Fact]
        public async Task A21_DocumentViewer_FromTheMessagesDocumentList_OpensTheFile()
        {
            var ana = await DroidApp.StartSignedIn(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var chat = await NewGroupChat(ana, "Menjador", "teacher-joan");
            OpenChannel(chat);
            var timetable = Encoding.UTF8.GetBytes("%PDF-1.4 horari");
            // Two documents in one message. The messages screen is expected to show a count label
            // for them, and the test taps that label.
            Assert.True(await FirebaseManager.Instance.SendChatMessage(ChatMessage.CreateDocumentChatMessage(ana.Guid, ana.GetFullName(), new List<Document>
                { Document.CreateDocument("menu", "pdf", Encoding.UTF8.GetBytes("%PDF-1.4 menu")), Document.CreateDocument("horari", "pdf", timetable) }), 3, OpenChannelsCaches.GetOpenChannelManager(chat)));

            // The label is the count, a space, then the translated word, for example "2 " followed
            // by the channel_multimedia_documents translation.
            var label = "2 " + T("channel_multimedia_documents");
            DroidApp.WaitForText(label);
            Device.Tap(label);
            DroidApp.WaitForScreen<MultimediaView>();
            DroidApp.WaitForText("horari.pdf");
            Assert.Contains("menu.pdf", Device.Texts());
            // Opened from a single message, the multimedia screen is expected to hide its tabs.
            // Opened from the channel details, they are shown.
            Assert.False(Shown("linearLayoutTabs"));

            Device.Tap("horari.pdf");
            var viewer = DroidApp.WaitForScreen<DocumentViewerView>();
            Assert.Equal("horari.pdf", Device.Find<TextView>("pageTitle").Text);
            // DisplayUrl is read on the main thread and must be set before the download is tapped.
            DroidApp.WaitFor(() => Device.Run(() => viewer.ViewModel.DisplayUrl) != null, "the document's address");

            Tap("imageDownload");
            DroidApp.WaitFor(() => Device.ExternalIntents.Any(i => i.Action == Intent.ActionView), "the document handed to a viewer");
            // The ACTION_VIEW intent's data path must hold the timetable's bytes, and the progress
            // bar must be hidden by then.
            Assert.Equal(timetable, File.ReadAllBytes(Device.ExternalIntents.Last(i => i.Action == Intent.ActionView).Data.Path));
            Assert.False(Shown("progressBar"));
        }

        /// <summary>The channel's gallery from its details: pictures and documents under their own tabs, and a
        /// picture opens alone in the image detail.</summary>
        [Fact]
        public async Task A30_ChannelMultimedia_TabsSplitTheKinds_APictureOpensInDetail()
        {
            var ana = await DroidApp.StartSignedIn(Enrolled.Ana, Enrolled.AnaPassword, UserProfileType.Teacher);
            var chat = await NewGroupChat(ana, "Galeria", "teacher-joan");
            OpenChannel(chat);
            var picture = Png(3);
            var channel = OpenChannelsCaches.GetOpenChannelManager(chat);
            Assert.True(await FirebaseManager.Instance.SendChatMessage(ChatMessage.CreateImageChatMessage("", ana.Guid, ana.GetFullName(), new List<Document> { Document.CreateImage(picture) }), 3, channel));
            // One picture and one document in the channel: the images tab must list exactly one
            // row and never menu.pdf.
            Assert.True(await FirebaseManager.Instance.SendChatMessage(ChatMessage.CreateDocumentChatMessage(ana.Guid, ana.GetFullName(), Document.CreateDocument("menu", "pdf", new byte[] { 4, 5, 6 })), 3, channel));

            Tap("pageTitle");
            DroidApp.WaitForScreen<ChannelDetailsView>();
            Tap("buttonMultimedia");
            DroidApp.WaitForScreen<MultimediaView>();
            var list = Device.Find<RecyclerView>("recyclerMultimedia");
            // One row and a hidden progress bar mean the pictures tab has finished loading.
            DroidApp.WaitFor(() => Device.Run(() => list.ChildCount) == 1 && !Shown("progressBar"), "the channel's pictures");
            Assert.True(Shown("linearLayoutTabs"));
            Assert.DoesNotContain("menu.pdf", Device.Texts());

            Device.Tap(T("channel_multimedia_documents"));
            DroidApp.WaitForText("menu.pdf");
            Device.Tap(T("channel_multimedia_images"));
            DroidApp.WaitFor(() => !Device.Texts().Contains("menu.pdf"), "the pictures again");

            // The documents tab and then the picture tapped before the list is laid out again: the picture's tap is
            // let go.
            Device.Run(() =>
            {
                // Both clicks run in one main-thread block, so the picture's click lands before
                // the list is redrawn for the documents tab. The screen must then still be
                // MultimediaView.
                Device.Find<View>("textDocuments").PerformClick();
                list.GetChildAt(0).PerformClick();
            });
            DroidApp.WaitForText("menu.pdf");
            Assert.IsType<MultimediaView>(Device.CurrentActivity);
            Device.Tap(T("channel_multimedia_images"));
            DroidApp.WaitFor(() => !Device.Texts().Contains("menu.pdf"), "the pictures again");

            // Back on the images tab, a tap on its only row opens the detail. Opened from here,
            // the detail has no gallery below.
            Device.Tap(Device.Run(() => list.GetChildAt(0)));
            DroidApp.WaitForScreen<ImageDetailView>();
            Assert.False(Shown("recyclerImages"));
            Assert.Equal(picture, await ShownImage("imageViewDetail"));
        }

        /// <summary>The bytes of the picture an image view shows (once it no longer shows the one replaced, which loads
        /// in the background): its local file or what its URL serves.</summary>
        private static async Task<byte[]> ShownImage(string id, Drawable replaced = null)
        {
            string source = null;
            var image = Device.Find<ImageView>(id);
            // source is set inside the condition, so it holds the value that ended the wait. With
            // replaced null, any drawable that has a source ends the wait.
            DroidApp.WaitFor(() => Device.Run(() => image.Drawable != replaced && (source = image.Drawable?.Source) != null), "the picture in " + id);
            // A source naming an existing file is read from disk. Any other source is fetched as a
            // URL.
            return File.Exists(source) ? File.ReadAllBytes(source) : await Http.GetByteArrayAsync(source);
        }

        /// <summary>The row of the list that shows the text, or null.</summary>
        private static View Row(string listId, string text)
        {
            var list = Device.Find<RecyclerView>(listId);
            // Only the list's current child views are searched, and the first row whose subtree
            // shows the exact text is returned.
            return Device.Run(() => Enumerable.Range(0, list.ChildCount).Select(list.GetChildAt).FirstOrDefault(row => HasText(row, text)));
        }

        /// <summary>The image of the add-document row, the last of the list.</summary>
        private static View AddDocumentRow()
        {
            var list = Device.Find<RecyclerView>("recyclerDocuments");
            // The add row is expected last, after every picked file's row, and its
            // image_add_document view is the tap target.
            return Device.Run(() => list.GetChildAt(list.ChildCount - 1).FindViewById(Zalnevan.Droid.Resource.Id.image_add_document));
        }

        /// <summary>
        /// A null row gives null, so callers can use this inside a wait condition before the row
        /// exists.
        /// </summary>
        private static View Inside(View row, int id) => row == null ? null : Device.Run(() => row.FindViewById(id));

        /// <summary>
        /// Depth-first search. A TextView matches only on exactly equal text while it is shown. A
        /// hidden match does not stop the search, which goes on into later children.
        /// </summary>
        private static bool HasText(View view, string text)
        {
            if (view is TextView textView && textView.Text == text && view.IsShown)
                return true;
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    if (HasText(group.GetChildAt(i), text))
                        return true;
            return false;
        }

        /// <summary>A PNG header of a 2×2 picture, told apart by its last byte.</summary>
        private static byte[] Png(byte tag) => new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 2, 0, 0, 0, 2, 8, 2, 0, 0, 0, tag };

        private static string TempFile(string name, byte[] bytes)
        {
            // Each file gets its own new folder, so the file keeps exactly the name the test then
            // waits for.
            var path = Path.Combine(Path.GetTempPath(), "zalnevan-picks-" + Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>A group chat made on the server through the app's connector, as the new-group screen makes it.</summary>
        private static async Task<string> NewGroupChat(ZalnevanAccount account, string title, params string[] members)
        {
            // The guid is made here and returned, because the tests open the channel by it.
            var guid = Guid.NewGuid().ToString();
            // Members are taken from the app's members cache, which enrollment filled by loading
            // the school members.
            var chosen = new ObservableCollection<Member>(members.Select(MembersCache.GetMember));
            Assert.True((await new WSConnector(account).CreateChatChannel(MemberChannel.CreateGroupChatChannel(chosen, guid, title))).IsSuccess());
            return guid;
        }

        /// <summary>Opens the channel from the channel list, as a tap on its row does.</summary>
        private static void OpenChannel(string channelGuid)
        {
            // Waits for the channels screen, then polls its stories and chats on the main thread
            // until the new channel is listed.
            var channels = DroidApp.WaitForScreen<ChannelsView>().ViewModel;
            MemberChannel channel = null;
            DroidApp.WaitFor(() => (channel = Device.Run(() => channels.AllStories.Concat(channels.AllChats).FirstOrDefault(c => c.Guid == channelGuid))) != null, "the channel listed");
            // Called on the main thread as a tap on the row would be, then the messages screen is
            // awaited.
            Device.Run(() => channels.ShowChannelMessages(channel));
            DroidApp.WaitForScreen<MessagesView>();
        }
    }
}
