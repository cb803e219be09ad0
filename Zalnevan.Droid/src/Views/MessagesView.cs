/*
 * Runs the chat screen of one channel: the message list, the draft box, the send and audience
 * buttons, and the picture, document and audio attachments. PrepareActivity builds the recycler
 * over MessageRecyclerAdapter, decides whether the composer shows and restores the draft.
 * Subscribe routes each tap to a view model command, with camera, library, document and microphone
 * actions guarded by a permission request; on a grant, OnRequestPermissionsResult runs the same
 * action. One handler listens to both the view model and its message manager. The messages
 * collection and the recycler's layout passes are also watched, and OnDestroy detaches these
 * again. The draft lives in MessageManagerInstance.Message: typing writes it, while "Message"
 * notifications and OnResume read it back.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Zalnevan.Core;
using Zalnevan.Core.Models;
using Zalnevan.Core.Models.NonFirebaseModels;
using Zalnevan.Core.ViewModels;
using Zalnevan.Droid.Adapters;
using Zalnevan.Droid.Helpers;
using Zalnevan.Droid.Services;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Droid.Views
{
    /// <summary>
    /// The messages of one channel, the box to write a new one and the buttons that attach a
    /// picture, a document or a recorded audio.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", WindowSoftInputMode = SoftInput.AdjustResize, Name = "Zalnevan.Droid.Views.MessagesView")]
    public class MessagesView : BaseView<MessagesViewModel>, ViewTreeObserver.IOnGlobalLayoutListener
    {
        /// <summary>
        /// Set while a document tapped in the list is being opened.
        /// </summary>
        public static bool OpenDocument { get; set; }

        /// <summary>
        /// Helper of the last document opened, kept so the open can go on after a permission
        /// result.
        /// </summary>
        public static DocumentHelperAndroid DocumentHelper { get; set; }

        /// <summary>
        /// Kept so collection changes can ask it to rebind the rows.
        /// </summary>
        private MessageRecyclerAdapter _adapter;
        private RecyclerView _recyclerMessages;
        private TextView _textTitle;
        private TextView _textLoadMore;
        private EditText _editMessage;
        private Button _buttonTarget;
        private Button _buttonRecord;
        private Button _buttonStopRecord;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.MessagesView);

            PrepareActivity();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The draft may have been sent as the caption of an image meanwhile.
            _editMessage.Text = ViewModel.MessageManagerInstance.Message ?? "";
        }

        protected override void OnDestroy()
        {
            // The messages outlive the screen in the open channels cache.
            ViewModel.Messages.CollectionChanged -= Messages_CollectionChanged;
            ViewModel.MessageManagerInstance.PropertyChanged -= ViewModel_PropertyChanged;
            // Removing the listener stops layout passes from calling OnGlobalLayout on a destroyed
            // activity.
            _recyclerMessages.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
            base.OnDestroy();
        }

        protected override void PrepareActivity()
        {
            _textTitle = FindViewById<TextView>(Resource.Id.pageTitle);
            _textLoadMore = FindViewById<TextView>(Resource.Id.textLoadMore);
            _textLoadMore.Text = TranslationManager.Translate("messages.load.more");

            // The adapter is given the view model itself, so rows read the messages straight from
            // it.
            _adapter = new MessageRecyclerAdapter(this, ViewModel);
            _recyclerMessages = FindViewById<RecyclerView>(Resource.Id.recyclerMessages);
            _recyclerMessages.SetLayoutManager(new LinearLayoutManager(this));
            _recyclerMessages.SetAdapter(_adapter);

            // On a wall only the teachers write; the audience is chosen on stories.
            bool canWrite = !ViewModel.IsWallChannel() || ViewModel.CurrentUser().IsTeacher();
            // For example, on a wall channel a user who is not a teacher gets canWrite false and
            // no composer, while any other channel gets true.
            FindViewById<LinearLayout>(Resource.Id.linearLayoutComposer).Visibility = canWrite ? ViewStates.Visible : ViewStates.Gone;
            _buttonTarget = FindViewById<Button>(Resource.Id.buttonTarget);
            _buttonTarget.Visibility = ViewModel.IsStory() ? ViewStates.Visible : ViewStates.Gone;
            // This sets the first label; later changes come through the CurrentTarget
            // notification.
            UpdateTarget();

            FindViewById<Button>(Resource.Id.buttonCamera).Text = TranslationManager.Translate("picture.chooser.camera");
            FindViewById<Button>(Resource.Id.buttonLibrary).Text = TranslationManager.Translate("picture.chooser.library");
            FindViewById<Button>(Resource.Id.buttonDocument).Text = TranslationManager.Translate("picture.chooser.document");
            _buttonRecord = FindViewById<Button>(Resource.Id.buttonRecord);
            _buttonRecord.Text = TranslationManager.Translate("message.audio.record");
            _buttonStopRecord = FindViewById<Button>(Resource.Id.buttonStopRecord);
            _buttonStopRecord.Text = TranslationManager.Translate("message.audio.stop");
            _editMessage = FindViewById<EditText>(Resource.Id.editMessage);
            // A null draft is shown as an empty box.
            _editMessage.Text = ViewModel.MessageManagerInstance.Message ?? "";
            FindViewById<Button>(Resource.Id.buttonSend).Text = TranslationManager.Translate("message.send");
            // Read once the channel's manager is there; the name comes from it.
            _textTitle.Text = ViewModel.ChannelName;

            base.PrepareActivity();
        }

        protected override void Subscribe()
        {
            _textTitle.Click += (sender, e) => ViewModel.ShowChannelDetailsCommand.Execute();
            _textLoadMore.Click += (sender, e) => ViewModel.LoadMoreMessages();
            // Every keystroke writes the draft back, storing an empty string in place of null;
            // when the code itself sets the box's text, this fires too and writes back the same
            // value.
            _editMessage.TextChanged += (sender, e) => ViewModel.MessageManagerInstance.Message = _editMessage.Text ?? "";
            FindViewById<Button>(Resource.Id.buttonSend).Click += (sender, e) => ViewModel.NewMessageCommand.Execute();
            _buttonTarget.Click += (sender, e) => ViewModel.IncreaseTarget();
            // The picker runs through the permission helper; a request answered later resumes in
            // OnRequestPermissionsResult.
            FindViewById<Button>(Resource.Id.buttonCamera).Click += (sender, e) =>
                PermissionsHelper.RequestPermissionIfNecessary(this, (int)PermissionsList.Camera, () => GetPicture(PictureSelectorValues.Camera));
            FindViewById<Button>(Resource.Id.buttonLibrary).Click += (sender, e) =>
                PermissionsHelper.RequestPermissionIfNecessary(this, (int)PermissionsList.Library, () => GetPicture(PictureSelectorValues.Library));
            FindViewById<Button>(Resource.Id.buttonDocument).Click += (sender, e) => PermissionsHelper.RequestPermissionIfNecessary(this, (int)PermissionsList.Document, PickDocument);
            // Recording starts by running the command directly once the microphone is allowed.
            _buttonRecord.Click += (sender, e) => PermissionsHelper.RequestPermissionIfNecessary(this, (int)PermissionsList.RecordAudio, ViewModel.RecordAudioCommand.Execute);
            _buttonStopRecord.Click += StopRecord_OnClick;

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            // A page re-enables paging after its messages arrive, when IsLoading has long changed.
            ViewModel.MessageManagerInstance.PropertyChanged += ViewModel_PropertyChanged;
            ViewModel.Messages.CollectionChanged += Messages_CollectionChanged;
            // Layout passes are watched so that rows bound after scrolling or loading also get the
            // tap handler.
            _recyclerMessages.ViewTreeObserver.AddOnGlobalLayoutListener(this);
        }

        protected void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.IsLoading):
                case nameof(ViewModel.IsUploadingDocument):
                case nameof(ViewModel.MessageManagerInstance.CanLoadMore):

                    // The spinner shows while either loading or uploading a document.
                    SetProgressVisibility(ViewModel.IsLoading || ViewModel.IsUploadingDocument);
                    // For example, IsLoading false with CanLoadMore true shows "load more", and
                    // any running load hides it.
                    _textLoadMore.Visibility = !ViewModel.IsLoading && ViewModel.MessageManagerInstance.CanLoadMore ? ViewStates.Visible : ViewStates.Gone;

                    break;
                case nameof(ViewModel.ChannelName):

                    _textTitle.Text = ViewModel.ChannelName;

                    break;
                // Raised when a sent message emptied the draft.
                case "Message":

                    _editMessage.Text = ViewModel.MessageManagerInstance.Message ?? "";

                    break;
                case nameof(ViewModel.IsRecording):

                    // The two buttons swap, so exactly one of record and stop is visible.
                    _buttonRecord.Visibility = ViewModel.IsRecording ? ViewStates.Gone : ViewStates.Visible;
                    _buttonStopRecord.Visibility = ViewModel.IsRecording ? ViewStates.Visible : ViewStates.Gone;

                    break;
                case nameof(ViewModel.CurrentTarget):

                    UpdateTarget();

                    break;
            }
        }

        /// <summary>
        /// The list is laid out again on the main thread, whichever thread changed the messages.
        /// </summary>
        private void Messages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The event's details are ignored, and every row is rebound on each change.
            RunOnUiThread(_adapter.NotifyDataSetChanged);
        }

        /// <summary>
        /// Rows of messages that can be clicked get a tap that opens the message actions.
        /// </summary>
        public void OnGlobalLayout()
        {
            // This runs after each layout pass, so the children present at that moment are the
            // rows currently on screen.
            for (int i = 0; i < _recyclerMessages.ChildCount; i++)
            {
                View row = _recyclerMessages.GetChildAt(i);
                // Rows recycled with the handler already attached are skipped, so a tap does not
                // open the dialog twice.
                if (!row.HasOnClickListeners)
                {
                    row.Click += MessageRow_OnClick;
                }
            }
        }

        protected void MessageRow_OnClick(object sender, EventArgs e)
        {
            // The row's adapter position maps it to its message; a missing holder or message ends
            // the tap.
            var holder = _recyclerMessages.GetChildViewHolder((View)sender);
            ChatMessage message = holder == null ? null : ViewModel.GetMessage(holder.AbsoluteAdapterPosition);
            // Messages the view model does not allow to be clicked open nothing, and its out value
            // is not used here.
            if (message == null || !ViewModel.CanBeClicked(message, out _))
            {
                return;
            }

            // One button per action of the message: info, copy or delete.
            ViewModel.GeneratePopoverItems(message);
            // The dialog is created before the buttons so each button's handler can dismiss it.
            var items = new LinearLayout(this) { Orientation = Orientation.Vertical };
            AlertDialog dialog = new AlertDialog.Builder(this).SetView(items).SetNegativeButton(TranslationManager.Translate("cancel"), null).Create();
            foreach (var item in ViewModel.PopoverItems)
            {
                var button = new Button(this) { Text = item.Text };
                button.Click += (s, args) =>
                {
                    // The dialog closes first, whatever action is chosen.
                    dialog.Dismiss();
                    if (item.Type == (int)PopoverItemEnum.Info)
                    {
                        ViewModel.OpenMessageDetails(message);
                    }
                    else if (item.Type == (int)PopoverItemEnum.Copy)
                    {
                        var clipboard = (ClipboardManager)GetSystemService(ClipboardService);
                        // The clipboard label is the button's text, and the copied text is
                        // formatted for the manager's member channel.
                        clipboard.PrimaryClip = ClipData.NewPlainText(item.Text, message.GetClippboardText(ViewModel.MessageManagerInstance.MemberChannel));
                        ViewModel.MessageCopied = true;
                    }
                    else
                    {
                        // Any item type other than Info or Copy deletes the message.
                        ViewModel.DeleteMessage(message);
                    }
                };
                items.AddView(button);
            }
            dialog.Show();
        }

        protected void StopRecord_OnClick(object sender, EventArgs e)
        {
            // Recording stops before the question; only the "yes" answer is given an action here,
            // which sends the audio.
            ViewModel.StopRecordCommand.Execute();
            Core.App.MessageDialog.AskQuestion(TranslationManager.Translate("audio.question"), TranslationManager.Translate("yes"), TranslationManager.Translate("no"), ViewModel.SendAudioCommand.Execute);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // The base class sees the result first; then the request code picks which action to
            // resume.
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            switch (requestCode)
            {
                case PermissionsHelper.RequestStorageCameraId:
                    PermissionsHelper.ProcessPermissionResult(grantResults, () => GetPicture(PictureSelectorValues.Camera), () => ShowMessage("dialog_message_permission_camera_denied"));
                    break;
                case PermissionsHelper.RequestStorageLibraryId:
                    PermissionsHelper.ProcessPermissionResult(grantResults, () => GetPicture(PictureSelectorValues.Library), () => ShowMessage("dialog_message_permission_document_denied"));
                    break;
                case PermissionsHelper.RequestStorageDocumentId:
                    PermissionsHelper.ProcessPermissionResult(grantResults, PickDocument, () => ShowMessage("dialog_message_permission_document_denied"));
                    break;
                case PermissionsHelper.RequestRecordAudioId:
                    PermissionsHelper.ProcessPermissionResult(grantResults, ViewModel.RecordAudioCommand.Execute, () => ShowMessage("dialog_message_permission_mic_denied"));
                    break;
                // A document tapped in the list goes on opening once it may be stored.
                case PermissionsHelper.RequestStorageDocumentExternalId:
                    // DocumentHelper is static and set elsewhere; while it is null, this result is
                    // ignored.
                    if (DocumentHelper != null)
                    {
                        PermissionsHelper.ProcessPermissionResult(grantResults, DocumentHelper.OpenAfterPermission, () => ShowMessage("dialog_message_permission_document_denied"));
                    }
                    break;
            }
        }

        private void ShowMessage(string key)
        {
            Core.App.MessageDialog.SendMessage(TranslationManager.Translate(key));
        }

        private void GetPicture(PictureSelectorValues selector)
        {
            // A picked picture goes to the view model's send-images screen, and of the cancel
            // reasons only Error shows a message.
            PictureService.GetPicture(selector, ViewModel.ShowSendImagesView, cancelled =>
            {
                if (cancelled == PictureCancelledValues.Error)
                {
                    ShowMessage("settings.file.failed");
                }
            });
        }

        private void PickDocument()
        {
            // The picker reports its progress through the spinner, and its error text is shown as
            // given, without translation.
            MediaService.ShowDocumentPicker(ViewModel.SendDocumentView, SetProgressVisibility, error => Core.App.MessageDialog.SendMessage(error));
        }

        private void UpdateTarget()
        {
            _buttonTarget.Text = TargetText(ViewModel.CurrentTarget);
        }

        /// <summary>
        /// The audience of a story message: 1 students, 2 families, 3 everyone.
        /// </summary>
        internal static string TargetText(int target)
        {
            // For example, target 2 picks the parents key, while 0, 3 or any value other than 1 or
            // 2 falls through to everyone.
            return TranslationManager.Translate(target == 1 ? "message.sendTo.Students" : target == 2 ? "message.sendTo.Parents" : "message.sendTo.All");
        }
    }
}
