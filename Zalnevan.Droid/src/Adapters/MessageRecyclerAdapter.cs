/*
 * Binds a channel's messages into a RecyclerView, choosing one layout per message kind and filling
 * it with text, media, documents, audio, events, submissions, authorizations and payments.
 * GetItemViewType asks each message for an integer kind, OnCreateViewHolder inflates the matching
 * layout into a MessageViewHolder, and OnBindViewHolder routes the message to either the wall
 * (story) preparers or the left/right chat-bubble preparers. Every bind reads from
 * MessagesViewModel, which also receives every click: the nested listener classes forward
 * document, submit, authorization, payment and event-reply taps to it. Audio playback state is
 * stored on the message itself through its AudioPlayer property, so a recycled row picks up the
 * same player.
 */
using System;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Text;
using Android.Text.Style;
using Android.Text.Util;
using Android.Util;
using Android.Views;
using Android.Widget;
using Zalnevan.Core;
using static Zalnevan.Core.Enums;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels;
using Zalnevan.Core.Interfaces;
using Zalnevan.Droid.AndroidConverters;
using Zalnevan.Droid.Extensions;
using Zalnevan.Droid.Helpers;
using Zalnevan.Droid.Services;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics;
using AndroidX.RecyclerView.Widget;
using MvvmCross.Platforms.Android;

namespace Zalnevan.Droid.Adapters
{
    /// <summary>
    /// The view model is the only data source. Count, items and the wall-channel flag are read from
    /// it on demand, so the adapter keeps no message list of its own, and changes to the view
    /// model's list only reach the screen through the RecyclerView notify calls.
    /// </summary>
    public class MessageRecyclerAdapter: RecyclerView.Adapter
    {
        /// <summary>
        /// Serves as the Android activity and context: document opening receives it, drawable icons
        /// are resolved through it, and image heights read its display density.
        /// </summary>
        private readonly Views.MessagesView _messagesView;
        /// <summary>
        /// Supplies messages by position and receives every user action raised from a row.
        /// </summary>
        private readonly MessagesViewModel _messagesViewModel;

        public MessageRecyclerAdapter(Views.MessagesView view, MessagesViewModel viewModel)
        {
            _messagesView = view;
            _messagesViewModel = viewModel;
        }

        /// <summary>
        /// viewType is the value GetItemViewType returned for the same position, so it already
        /// encodes the message kind and side. The bubble type passed here only reflects the
        /// channel: Group for wall channels, LeftChat otherwise. OnBindViewHolder corrects it per
        /// message with SetBubbleFromType before filling the row.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            MessageTypeValues messageType = _messagesViewModel.IsWallChannel() ? MessageTypeValues.Group : MessageTypeValues.LeftChat;
            return new MessageViewHolder(GetLayoutFromSpecificMessageType(viewType, parent, _messagesViewModel.IsWallChannel()), viewType, messageType, this);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // This adapter creates only MessageViewHolder, so the type test fails just for a
            // foreign holder, and nothing is bound then. A null message likewise leaves the row as
            // it was last bound.
            if (holder is MessageViewHolder messageHolder) {
                // The message is read at the position argument, the one GetItemViewType chose the
                // layout for. It is also stored on the holder below and used to tag seek bars and
                // media adapters.
                var chatMessage = _messagesViewModel.GetMessage(position);
                if (chatMessage != null)
                {
                    var isWelcomeMessage = chatMessage.IsWelcomeMessage();
                    var isDateMessage = chatMessage.IsDateSection();
                    // Welcome and date rows keep their own layouts even inside a wall channel, so
                    // isWall is false for them. Example: a date separator in a wall channel gives
                    // isWall = false and is bound by PrepareDateMessage.
                    var isWall = _messagesViewModel.IsWallChannel() && !isWelcomeMessage && !isDateMessage;
                    // Server attachments take precedence over local ones. With neither, the count
                    // stays 0 and mediaType stays Picture; the audio and document preparers then
                    // wire nothing because existsMedia is false.
                    var attachmentsCount = 0;
                    MediaType mediaType = MediaType.Picture;
                    if (chatMessage.HasAttachments()) {
                        attachmentsCount = chatMessage.GetAttachmentCount();
                        mediaType = chatMessage.GetFirstAttachment().GetMediaType();
                    } else if (chatMessage.HasLocalAttachments()) {
                        // For local-only messages, the count is the size of the LocalAttachments
                        // list and the type comes straight from the first local entry's MediaType.
                        attachmentsCount = chatMessage.LocalAttachments.Count;
                        mediaType = chatMessage.GetFirstLocalAttachment().MediaType;
                    }

                    // Side of the bubble: Group for wall posts, RightChat when
                    // chatMessage.ItsAMeMario() is true, LeftChat otherwise.
                    var messageType = MessageTypeValues.LeftChat;
                    if (isWall){
                        messageType = MessageTypeValues.Group;
                    } else if (chatMessage.ItsAMeMario()){
                        messageType = MessageTypeValues.RightChat;
                    }
                    
                    // Rebinds _bubble for this message's side, because the holder may have been
                    // created or last bound for the other side.
                    messageHolder.SetBubbleFromType(messageType);
                    // MediaType must be set before ChatMessage, because the ChatMessage setter
                    // reads it to decide whether to wire the event accept and decline buttons. If
                    // these two lines were swapped, the buttons would be wired according to the
                    // previously bound message's media type.
                    messageHolder.MediaType = mediaType;
                    messageHolder.ChatMessage = chatMessage;
                    // Position is kept so that the audio seek bars and media adapters created
                    // during this bind carry the row index.
                    messageHolder.Position = position;

                    // The holder's layout kind and the message must agree before the welcome or
                    // date layout is filled. If they disagree, the row falls through to the wall
                    // or chat branches instead.
                    if (messageHolder.SpecificMessageType == ChatMessage.WELCOME_MESAGES && isWelcomeMessage) {
                        PrepareWelcomeMessage(messageHolder.ItemView);
                    } else if (messageHolder.SpecificMessageType == ChatMessage.DATE_MESSAGES && isDateMessage) {
                        PrepareDateMessage(messageHolder.ItemView, chatMessage);
                    } else if (isWall) {
                        // existsMedia is true for either server or local attachments, so a message
                        // with only local attachments is still treated as having media.
                        PrepareStoryMessage(messageHolder, chatMessage, attachmentsCount, chatMessage.HasAttachments() || chatMessage.HasLocalAttachments());
                    } else {
                        PrepareChatMessage(messageHolder, chatMessage, attachmentsCount, chatMessage.HasAttachments() || chatMessage.HasLocalAttachments(), mediaType);
                    }
                }
            }
        }
        
        /// <summary>
        /// The integer returned here becomes viewType in OnCreateViewHolder, and RecyclerView only
        /// reuses a holder for rows with the same value. The message is dereferenced without a null
        /// check, so GetMessage must return a message for every position below ItemCount.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var item = _messagesViewModel.GetMessage(position);
            return item.GetSpecificMessageType(_messagesViewModel.IsWallChannel());
        }

        /// <summary>
        /// Read live from the view model on every call, never cached.
        /// </summary>
        public override int ItemCount
        {
            get { return _messagesViewModel.GetMessageCount(); }
        }

        /// <summary>
        /// Opens whatever a document-style message points to. Deriving from Java.Lang.Object is
        /// what lets a C# class implement the Java listener interface in Xamarin.Android. The
        /// message, view model and activity are captured at bind time, and each bind creates a new
        /// listener for the recycled view.
        /// </summary>
        public class DocumentClickListener : Java.Lang.Object, View.IOnClickListener
        {
            readonly ChatMessage message;
            readonly MessagesViewModel _viewModel;
            readonly Android.App.Activity _activity;

            public DocumentClickListener(ChatMessage m, MessagesViewModel viewModel, Android.App.Activity activity)
            {
                this.message = m;
                _viewModel = viewModel;
                _activity = activity;
            }

            public void OnClick(View v)
            {
                ShowDocuments();
            }

            public void ShowDocuments()
            {
                // The order matters: rubric, quiz and mark are checked before the attachment-count
                // branches. A quiz or a mark has an attachment but must open as a rubric detail,
                // not as a document.
                if (message.IsRubric())
                {
                    // Rubric messages open from their RubricLink. This is the only call that
                    // passes true; quizzes pass false.
                    _viewModel.ShowRubricDetail(message.RubricLink, true);
                }
                else if (message.IsQuizz())
                {
                    // A quiz opens its first attachment's FileUrl through the same rubric detail
                    // screen, so a quiz message must carry at least one attachment.
                    Attachment attachment = message.GetFirstAttachment();
                    _viewModel.ShowRubricDetail(attachment.FileUrl, false);
                }
                else if (message.IsMark())
                {
                    // Marks open the attachment list for the whole message rather than a single
                    // file.
                    _viewModel.ShowAttachmentsForChatMessage(message);
                }
                else if (message.HasOneAttachment())
                {
                    Attachment attachment = message.GetFirstAttachment();
                    // A single attachment opens only when it is a document and the view model is
                    // not loading. Otherwise the tap does nothing, so a tap made during loading
                    // does not start an open.
                    if (message.IsDocument() && !_viewModel.IsLoading)
                    {
                        // OpenDocument and DocumentHelper are static on MessagesView and shared by
                        // every listener. Each open replaces the helper with a fresh
                        // DocumentHelperAndroid and then calls TryOpenDocument with the
                        // attachment's URL, file name, source, GUID and file type.
                        Views.MessagesView.OpenDocument = true;
                        Views.MessagesView.DocumentHelper = new DocumentHelperAndroid();
                        Views.MessagesView.DocumentHelper.TryOpenDocument(_viewModel, _activity, attachment.FileUrl, attachment.FileName(), attachment.Source, attachment.FileGuid, attachment.FileType);
                    }
                }
                else if (message.HasAttachments())
                {
                    // Two or more attachments open the document list. A message with no
                    // attachments matches no branch, and the tap is ignored.
                    _viewModel.ShowDocuments(message);
                }
            }
        }

        /// <summary>
        /// Opens the submission popup for the message captured at bind time. OnClick and ShowSubmit
        /// make the same call; ShowSubmit simply needs no View argument.
        /// </summary>
        public class SubmitClickListener : Java.Lang.Object, View.IOnClickListener
        {
            readonly ChatMessage message;
            readonly MessagesViewModel _viewModel;
            
            public SubmitClickListener (ChatMessage m, MessagesViewModel viewModel)
            {
                this.message = m;
                _viewModel = viewModel;
            }
			
            public void OnClick(View v)
            {
                _viewModel.ShowSubmitPopup(message);
            }

            public void ShowSubmit()
            {
				_viewModel.ShowSubmitPopup(message);
            }
        }

        /// <summary>
        /// Opens the authorization screen for the captured message. OnClick and ShowSubmit make the
        /// identical ShowAuthorization call.
        /// </summary>
        public class AuthorizationClickListener : Java.Lang.Object, View.IOnClickListener
        {
            readonly ChatMessage message;
            readonly MessagesViewModel _viewModel;

            public AuthorizationClickListener (ChatMessage m, MessagesViewModel viewModel)
            {
                this.message = m;
                _viewModel = viewModel;
            }
			
            public void OnClick(View v)
            {
                _viewModel.ShowAuthorization(message);
            }

            public void ShowSubmit()
            {
                _viewModel.ShowAuthorization(message);
            }
        }

        /// <summary>
        /// The pay and cancel buttons both use this class. _paying tells OpenPayment which button
        /// was tapped: PrepareStoryPaymentMessage passes true for pay and false for cancel.
        /// </summary>
        public class PaymentClickListener :  Java.Lang.Object, View.IOnClickListener
        {
            readonly bool _paying;
            readonly ChatMessage _message;
            readonly MessagesViewModel _viewModel;

            public PaymentClickListener (ChatMessage m, MessagesViewModel viewModel, bool paying)
            {
                _paying = paying;
                _message = m;
                _viewModel = viewModel;
            }

            public void OnClick(View v)
            {
                _viewModel.OpenPayment(_message, _paying);
            }
        }

        /// <summary>
        /// Opens a payment receipt through the static DocumentHelper shared with
        /// DocumentClickListener. It passes the attachment's Concept, no file name, the Payment
        /// source type, PaymentId as the identifier and 0 as the file type.
        /// </summary>
        public class PaymentPdfClickListener :  Java.Lang.Object, View.IOnClickListener
        {
            readonly Attachment _attachment;
            readonly MessagesViewModel _viewModel;
            readonly Views.MessagesView _view;

            public PaymentPdfClickListener (Attachment m, MessagesViewModel viewModel, Views.MessagesView view)
            {
                _attachment = m;
                _viewModel = viewModel;
                _view = view;
            }

            public void OnClick(View v)
            {
                Views.MessagesView.DocumentHelper = new DocumentHelperAndroid();
                Views.MessagesView.DocumentHelper.TryOpenDocument(_viewModel, _view, _attachment.Concept, null,  (int)Zalnevan.Core.Enums.AttachmentSourceType.Payment, _attachment.PaymentId, 0);
            }
        }
        
        /// <summary>
        /// Plays a message's audio, either through a player already stored on the message or by
        /// resolving the file and creating a new player. The listener holds the row's play button,
        /// seek bar, spinner and duration label so that a player can be built around them.
        /// </summary>
        public class AudioClickListener : Java.Lang.Object, View.IOnClickListener
        {
            readonly ChatMessage message;
            readonly ImageView playButton;
            readonly ProgressBar downloadProgress;
            readonly SeekBar progressBar;
            readonly TextView durationText;
            /// <summary>
            /// Only the local-attachment path assigns fileLink. For a newly built listener it
            /// starts null, which lets the remote path run.
            /// </summary>
            string fileLink;
            /// <summary>
            /// Null until a player exists. Once it is set, every later tap calls PlayAudio on it
            /// instead of loading the file again.
            /// </summary>
            AudioPlayerService player;

            public AudioClickListener (ChatMessage m, ImageView play, SeekBar prog, ProgressBar audioDownload, TextView duration)
            {
                this.message = m;
                playButton = play;
                progressBar = prog;
                downloadProgress = audioDownload;
                durationText = duration;

                // A player created during an earlier bind is stored on the message, so a recycled
                // row reuses it. The seek bar is tinted with the main color, the play button is
                // shown, and ResetAnimatons receives this row's play button, seek bar and label.
                if (message.AudioPlayer != null)
                {
                    player = (AudioPlayerService) message.AudioPlayer;
                    progressBar.ProgressDrawable.SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(CustomColors.MainColor, BlendModeCompat.SrcIn));
                    progressBar.Thumb.SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(CustomColors.MainColor, BlendModeCompat.SrcIn));
                    playButton.Visibility = ViewStates.Visible;
                    player.ResetAnimatons(playButton, progressBar, durationText);
                }
            }

            /// <summary>
            /// The first tap on a row without a player loads the audio. Later taps go to PlayAudio
            /// on the existing player.
            /// </summary>
            public void OnClick(View v)
            {
                if (player == null)
                {
                    Audio();
                }
                else
                {
                    player.PlayAudio();
                }
            }

            /// <summary>
            /// Hides the play button and shows the download spinner until SetupAndPlayAudio or the
            /// failure callback swaps them back.
            /// </summary>
            void Audio()
            {
                downloadProgress.Visibility = ViewStates.Visible;
                playButton.Visibility = ViewStates.Gone;

                if (message.IsAudio())
                {
                    if (message.HasLocalAttachments())
                    {
                        // Local attachments are read from the recorder's ZalnevanAudios folder in the temp
                        // directory, named by their GUID.
                        fileLink = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ZalnevanAudios", message.GetFirstLocalAttachment().GUID);
                        SetupAndPlayAudio(fileLink);
                    }
                    else if(message.HasAttachments()) {
                        Attachment attachment = message.GetFirstAttachment();

                        if (fileLink == null)
                        {
                            // The audio plays from its download URL. Without one the play button
                            // comes back and the spinner hides, so the user can tap again.
                            LocalFilesHelper.ObtainLocalFileFromAttachment(attachment, SetupAndPlayAudio, delegate(string fileUrl) {
                                if (fileUrl != null)
                                {
                                    SetupAndPlayAudio(fileUrl);
                                    return;
                                }
                                playButton.Visibility = ViewStates.Visible;
                                downloadProgress.Visibility = ViewStates.Gone;
                            }); 
                        }
                    }
                }
            }

            /// <summary>
            /// Builds a new player around this row's views and tints the seek bar with the main
            /// color, replacing the grey set at bind time. It then restores the play button, hides
            /// the spinner and stores the player on the message, so later binds and taps reuse it
            /// instead of reloading. Playback starts immediately, so the first tap both loads and
            /// plays.
            /// </summary>
            void SetupAndPlayAudio(string fileUrl) {
                player = new AudioPlayerService(playButton, progressBar, durationText, fileUrl);

                progressBar.ProgressDrawable.SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(CustomColors.MainColor, BlendModeCompat.SrcIn));
                progressBar.Thumb.SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(CustomColors.MainColor, BlendModeCompat.SrcIn));

                playButton.Visibility = ViewStates.Visible;
                downloadProgress.Visibility = ViewStates.Gone;
                message.AudioPlayer = player;
                player.PlayAudio();
            }
        }
        /// <summary>
        /// Holds one inflated row plus the per-message state that the bind code reads back: the
        /// layout kind fixed at creation, the media type, the message and the adapter position.
        /// _bubble, _textAccept and _textDecline are looked up once and kept across rebinds.
        /// </summary>
        private sealed class MessageViewHolder : RecyclerView.ViewHolder
        {
            public global::Zalnevan.Core.Enums.MediaType MediaType { get; set; }
            public View ItemView { get; set; }
            /// <summary>
            /// Fixed at creation from viewType, so every later bind of this holder uses the same
            /// layout kind.
            /// </summary>
            public int SpecificMessageType { get; set; }
            public int Position { get; set; }
            /// <summary>
            /// The side-specific bubble container. It is set only for LeftChat or RightChat, so it
            /// stays null on a holder that has only ever been bound as a wall post.
            /// </summary>
            private LinearLayout _bubble;
            private Button _textAccept;
            private Button _textDecline;
            private readonly MessageRecyclerAdapter _messagesAdapter;
            private global::Zalnevan.Core.Models.ChatMessage _chatMessage;
            
            public global::Zalnevan.Core.Models.ChatMessage ChatMessage {
                get {
                    return _chatMessage;
                }
                set {
                    // Assigning a message to a holder also rewires the event reply buttons. This
                    // only happens for event media; other media types leave any previous
                    // listeners in place.
                    _chatMessage = value;
                    try
                    {
                        // Event media only. The buttons are found lazily when the constructor did
                        // not find them, which is the case for holders not created as wall event
                        // rows.
                        if (_chatMessage != null && MediaType == MediaType.Event)
                        {
                            if (_textAccept == null)
                            {
                                DefineTextAccept();
                            }

                            // Any previous listener is cleared before the new one is set, so a tap
                            // on a recycled row answers for the message now bound. Accept sends 1
                            // and decline sends 2 through OnResponse.
                            if (_textAccept.HasOnClickListeners)
                            {
                                _textAccept.SetOnClickListener(null);
                            }

                            _textAccept.SetOnClickListener(new AcceptAction(ChatMessage, _messagesAdapter, true));

                            if (_textDecline == null)
                            {
                                DefineTextDecline();
                            }

                            if (_textDecline.HasOnClickListeners)
                            {
                                _textDecline.SetOnClickListener(null);
                            }

                            _textDecline.SetOnClickListener(new AcceptAction(ChatMessage, _messagesAdapter, false));
                        }
                    }
                    catch (Java.Lang.Exception e)
                    {
                        // Java exceptions raised while finding or wiring the buttons are reported
                        // to Sentry and swallowed. The message has already been assigned, so the
                        // bind carries on.
                        SentryManager.CaptureException(e);
                    }
                }
            }

            /// <summary>
            /// messageType is the channel-level choice made in OnCreateViewHolder. Wall event rows
            /// find and translate their accept and decline buttons immediately; other rows wait
            /// until a message with Event media is assigned.
            /// </summary>
            public MessageViewHolder(View itemView, int specificMessageType, MessageTypeValues messageType, MessageRecyclerAdapter messagesAdapter) : base(itemView)
            {
                this.ItemView = itemView;
                SpecificMessageType = specificMessageType;
                _messagesAdapter = messagesAdapter;
                SetBubbleFromType(messageType);

                if (messageType == MessageTypeValues.Group && SpecificMessageType == ChatMessage.WALL_EVENT_MESSAGES)
                {
                    DefineTextAccept();
                    DefineTextDecline();
                }
            }
			
            /// <summary>
            /// Group leaves _bubble unchanged, so the holder keeps whatever bubble it already had.
            /// Example: LeftChat finds messages_story_container and RightChat finds
            /// messages_story_mario_container.
            /// </summary>
            public void SetBubbleFromType(MessageTypeValues messageType) {
                if (messageType == MessageTypeValues.LeftChat || messageType == MessageTypeValues.RightChat) {
                    _bubble = ItemView.FindViewById<LinearLayout>(messageType == MessageTypeValues.LeftChat ? Resource.Id.messages_story_container: Resource.Id.messages_story_mario_container);
                }
            }

            /// <summary>
            /// Keeps a reference to the positive reply button and sets its translated label.
            /// DefineTextDecline below does the same for the negative button.
            /// </summary>
            private void DefineTextAccept(){
                _textAccept = ItemView.FindViewById<Button>(Resource.Id.messages_reply_survey_positive_button);
				_textAccept.Text = TranslationManager.Translate("accept");
            }
			
            private void DefineTextDecline(){
				_textDecline = ItemView.FindViewById<Button>(Resource.Id.messages_reply_survey_negative_button);
				_textDecline.Text = TranslationManager.Translate("decline");
            }

            /// <summary>
            /// The accept and decline buttons both use this listener. The flag maps to the
            /// confirmation value sent through the adapter: true gives 1 and false gives 2.
            /// </summary>
            public class AcceptAction : Java.Lang.Object, View.IOnClickListener
            {
                readonly ChatMessage _message;
                readonly MessageRecyclerAdapter _mAdapter;
                readonly bool _accept;
                
                public AcceptAction(ChatMessage message, MessageRecyclerAdapter mAdapter, bool accept)
                {
					_message = message;
                    _mAdapter = mAdapter;
                    _accept = accept;
                }

                public void OnClick(View v)
                {
                    if (_accept)
                    {
                        _mAdapter.OnResponse(1, _message);
                    }
                    else
                    {
                        _mAdapter.OnResponse(2, _message);
                    }
                }
            }
            
            /// <summary>
            /// One attachment uses the one_column_media dimension, and any other count, including
            /// 0, uses two_column_media. Nothing happens when no bubble was found, as with wall
            /// holders.
            /// </summary>
            public void SetMediaBubbleMinWidth(int mediaCount) {
                if (_bubble != null) {
                    _bubble.SetMinimumWidth((int)Zalnevan.AppInstance.CurrentActivity.Resources.GetDimension(mediaCount == 1 ? Resource.Dimension.one_column_media : Resource.Dimension.two_column_media));
                }
            }
        }

        /// <summary>
        /// Passes the value from AcceptAction (1 for accept, 2 for decline) unchanged to
        /// SendEventConfirmation, together with the message.
        /// </summary>
        void OnResponse(int EVENT_CONFIRMATION_NO, ChatMessage chatMessage)
        {
            _messagesViewModel.SendEventConfirmation(chatMessage, EVENT_CONFIRMATION_NO);
        }
        
        /// <summary>
        /// Shows the view when value is true. Otherwise it hides the view as Gone, which frees its
        /// space, or, with gone = false, as Invisible, which keeps its space. It returns value so
        /// callers fill a view only when it is shown, but returns false for a null view so those
        /// callers skip it. Example: SetVisibility(title, false) hides title and returns false.
        /// </summary>
        static bool SetVisibility(View view, bool value, bool gone = true)
        {
            if (view == null) return false;
            if (value) view.Visibility = ViewStates.Visible;
            else if (gone) view.Visibility = ViewStates.Gone;
            else view.Visibility = ViewStates.Invisible;
            return value;
        }

        /// <summary>
        /// Inserts an icon drawable into the text as an ImageSpan over one character, sized to the
        /// icon_md dimension. The character after the last ':' is replaced; without a colon, two
        /// spaces are appended and the second is replaced. Example: "Done" becomes "Done  " (length
        /// 6), so startReplaceIndex is 4 and the span covers index 5. For "Grade: A" the colon is
        /// at 5 and the span covers the space at 6.
        /// </summary>
        static void SetIconMark(TextView textView, string name) {
            try {
                var px = (int) Zalnevan.AppInstance.CurrentActivity.Resources.GetDimension(Resource.Dimension.icon_md);
                // An empty name asks for resource id 0. Any exception from loading or sizing the
                // drawable reaches the catch below and is reported to Sentry before the text is
                // touched.
                Drawable drawable = AndroidX.Core.Content.ContextCompat.GetDrawable(Zalnevan.AppInstance.CurrentActivity, string.IsNullOrEmpty(name) ? 0 : ImageHelper.GetDrawableIcon(Zalnevan.AppInstance.CurrentActivity, name));
                drawable.SetBounds(0, 0, px, px);
                int startReplaceIndex = textView.Text.LastIndexOf(':');

                if (startReplaceIndex == -1)
                {
                    string text = textView.Text.ToString();
                    text = text + "  ";
                    textView.SetText(text, TextView.BufferType.Normal);
                    startReplaceIndex = textView.Text.Length - 2;
                }

                var builder = new SpannableStringBuilder(textView.Text);
                builder.SetSpan(new ImageSpan(drawable), startReplaceIndex + 1, startReplaceIndex + 2, SpanTypes.InclusiveExclusive);
                textView.SetText(builder, TextView.BufferType.Normal);
            }catch (Exception e) {
                SentryManager.CaptureException(e);
            }
        }
        
        /// <summary>
        /// Maps the integer kind from GetItemViewType to a layout resource. A kind that matches no
        /// case keeps the default chosen first: the wall welcome layout in a wall channel, the left
        /// text bubble otherwise. Every layout is inflated with attachToRoot false, because
        /// RecyclerView attaches item views itself.
        /// </summary>
        static View GetLayoutFromSpecificMessageType(int specificMessageType, ViewGroup parent, bool isWall)
        {
            View itemView = isWall ? LayoutInflater.From(parent.Context).Inflate(Resource.Layout.message_wall_welcome, parent, false) : LayoutInflater.From(parent.Context).Inflate(Resource.Layout.message_text_item_left, parent, false);
            //Default view
            switch (specificMessageType){
                case ChatMessage.WELCOME_MESAGES:
                    itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.message_wall_welcome, parent, false);
                    break;
                case ChatMessage.DATE_MESSAGES:
                    itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.message_item_date, parent, false);
                    break;
                case ChatMessage.WALL_IMAGE_MESSAGES:
                    itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.message_wall_image, parent, false);
                    break;
                case ChatMessage.WALL_DOCUMENT_MESSAGES:
                    itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.message_wall_document, parent, false);
                    break;
                case ChatMessage.WALL_AUDIO_MESSAGES:
                    itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.message_wall_audio, parent, false);
                    break;
                case ChatMessage.WALL_EVENT_MESSAGES:
                    itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.message_wall_event, parent, false);
                    break;
                case ChatMessage.WALL_MESSAGES:
                    itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.message_wall_text, parent, false);
                    break;
                case ChatMessage.WALL_SUBMIT_MESSAGES:
                    itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.message_wall_submit, parent, false);
                    break;
                case ChatMessage.WALL_PAYMENT_MESSAGES:
                    itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.message_wall_payment, parent, false);
                    break;
                case ChatMessage.BUBBLE_MESSAGES:
                    itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.message_text_item_left, parent, false);
                    break;
                case ChatMessage.DIRECT_MESSAGES:
                    itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.message_text_item_right, parent, false);
                    break;
                case ChatMessage.BUBBLE_IMAGE_MESSAGES:
                    itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.message_media_item_left, parent, false);
                    break;
                case ChatMessage.DIRECT_IMAGE_MESSAGES:
                    itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.message_media_item_right, parent, false);
                    break;
                case ChatMessage.BUBBLE_DOCUMENT_MESSAGES:
                    itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.message_item_left_document, parent, false);
                    break;
                case ChatMessage.DIRECT_DOCUMENT_MESSAGES:
                    itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.message_item_right_document, parent, false);
                    break;
                case ChatMessage.BUBBLE_AUDIO_MESSAGES:
                    itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.message_item_left_audio, parent, false);
                    break;
                case ChatMessage.DIRECT_AUDIO_MESSAGES:
                    itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.message_item_right_audio, parent, false);
                    break;
            }
            return itemView;
        }
        
        /// <summary>
        /// Fills the wall welcome card with the translated title and a line built as
        /// "&lt;welcome.message1&gt; &lt;channel title&gt;. &lt;welcome.message2&gt;". The title
        /// comes from the view model's current MemberChannel.
        /// </summary>
        private void PrepareWelcomeMessage(View view) {
            View tmpView = view.FindViewById<LinearLayout>(Resource.Id.messages_story_container);
            tmpView.FindViewById<TextView>(Resource.Id.story_text).SetText(TranslationManager.Translate("welcome.title"), TextView.BufferType.Normal);
            tmpView.FindViewById<TextView>(Resource.Id.story_label).SetText($"{TranslationManager.Translate("welcome.message1")} {_messagesViewModel.MessageManagerInstance.MemberChannel.Title}. {TranslationManager.Translate("welcome.message2")}", TextView.BufferType.Normal);
        }
        
        /// <summary>
        /// Date separators show the message date, formatted by ToZalnevanString, in the dark grey
        /// color.
        /// </summary>
        private static void PrepareDateMessage(View view, ChatMessage chatMessage) {
            View tmpView = view.FindViewById<RelativeLayout>(Resource.Id.date_container);
            TextView tmpTextView = tmpView.FindViewById<TextView>(Resource.Id.date_label);
            tmpTextView.SetTextColor(CustomColors.GreyDarkColor);
            tmpTextView.SetText(chatMessage.Date.ToZalnevanString(), TextView.BufferType.Normal);
        }

        /// <summary>
        /// Fills the parts every wall post shares (type icon, title, body and hour) and then hands
        /// the holder to the kind-specific preparer. The icon shows beside the title when there is
        /// one and on its own when there is not; both icons are tinted with the main color.
        /// </summary>
        private void PrepareStoryMessage(MessageViewHolder holder, ChatMessage chatMessage, int attachmentsCount, bool existsMedia) {
            LinearLayout title = holder.ItemView.FindViewById<LinearLayout>(Resource.Id.message_container);
            ImageView markIcon = holder.ItemView.FindViewById<ImageView>(Resource.Id.message_icon);
            ImageView noTitleIcon = holder.ItemView.FindViewById<ImageView>(Resource.Id.message_icon_no_title);
            // MessageTypeImageConverter maps the message Type to a drawable id. Both icon views
            // get the same image, so toggling between them changes only the placement.
            markIcon.SetImageResource(MessageTypeImageConverter.Convert(chatMessage.Type));
            markIcon.SetColorFilter(CustomColors.MainColor);
            noTitleIcon.SetImageResource(MessageTypeImageConverter.Convert(chatMessage.Type));
            noTitleIcon.SetColorFilter(CustomColors.MainColor);
            holder.ItemView.FindViewById<TextView>(Resource.Id.story_text).SetText(chatMessage.Title, TextView.BufferType.Normal);
            SetVisibility(markIcon, chatMessage.HasTitle());
            SetVisibility(title, chatMessage.HasTitle());
            SetVisibility(noTitleIcon, !chatMessage.HasTitle());
            TextView tmpTextView = holder.ItemView.FindViewById<TextView>(Resource.Id.story_label);
            tmpTextView.SetText(chatMessage.GetText(), TextView.BufferType.Normal);
            // Web URLs in the body become links before the mark icon is inserted.
            Linkify.AddLinks(tmpTextView, MatchOptions.WebUrls);

            // The mark icon is added only when the body is non-empty and therefore shown. An empty
            // body is hidden and gets no icon.
            if (SetVisibility(tmpTextView, !string.IsNullOrEmpty(tmpTextView.Text)) && chatMessage.HasMarkIcon())
            {
                SetIconMark(tmpTextView, chatMessage.GetIconName());
            }

            // Text-only wall posts (WALL_MESSAGES) need nothing more. Any kind without a case is
            // left as filled above.
            switch (holder.SpecificMessageType) {
                case ChatMessage.WALL_DOCUMENT_MESSAGES:
                    PrepareStoryDocumentMessage(holder, chatMessage);
                    break;
                case ChatMessage.WALL_AUDIO_MESSAGES:
                    PrepareStoryAudioMessage(holder, chatMessage, existsMedia);
                    break;
                case ChatMessage.WALL_EVENT_MESSAGES:
                    PrepareStoryEventMessage(holder, chatMessage);
                    break;
                case ChatMessage.WALL_SUBMIT_MESSAGES:
                    PrepareStorySubmitMessage(holder, chatMessage);
                    break;
                case ChatMessage.WALL_PAYMENT_MESSAGES:
                    PrepareStoryPaymentMessage(holder, chatMessage);
                    break;
                case ChatMessage.WALL_IMAGE_MESSAGES:
                    PrepareStoryImageMessage(holder, chatMessage, attachmentsCount);
                    break;
                case ChatMessage.WALL_MESSAGES:
                    break;
            }

            // Wall posts show the long local time, while chat bubbles use the short form.
            holder.ItemView.FindViewById<TextView>(Resource.Id.story_label_hour).SetText(chatMessage.Date.ToLongTimeLocalString(), TextView.BufferType.Normal);

        }

        /// <summary>
        /// A click on the document row runs DocumentClickListener, which checks rubric, quiz, mark,
        /// single document and list in that order. The label and icon chosen here follow the same
        /// rubric, quiz and other split.
        /// </summary>
        void PrepareStoryDocumentMessage(MessageViewHolder holder, ChatMessage chatMessage){
            View tmpView = holder.ItemView.FindViewById<LinearLayout>(Resource.Id.document_container);

            //Disable & enable onclick. Otherwise onClick is showed twice.
            tmpView.SetOnClickListener(null);
            tmpView.SetOnClickListener(new DocumentClickListener(chatMessage, _messagesViewModel, _messagesView));

            ImageView icon = holder.ItemView.FindViewById<ImageView>(Resource.Id.document_icon);
            TextView label = holder.ItemView.FindViewById<TextView>(Resource.Id.document_name_field);

            if (chatMessage.IsRubric())
            {
                // Rubrics show RubricName when it has non-whitespace text and fall back to the
                // message title otherwise.
                label.Text = !string.IsNullOrWhiteSpace(chatMessage.RubricName) ? chatMessage.RubricName : chatMessage.Title;
                icon.SetImageResource(Resource.Drawable.ic_forms_md);
                icon.SetColorFilter(CustomColors.MainColor);
            } else if (chatMessage.IsQuizz()) {
                // A quiz label comes from the first attachment's Name.
                label.Text = chatMessage.GetFirstAttachment().Name;
                icon.SetImageResource(Resource.Drawable.ic_quiz_md);
                icon.SetColorFilter(CustomColors.MainColor);
            }
            else
            {
                icon.SetImageResource(Resource.Drawable.ic_message_files_md);
                icon.SetColorFilter(CustomColors.MainColor);
                // Other documents show the first server attachment's name. With only local
                // attachments, they show a count from GetAttachmentAndLocalCount such as "2
                // <channel_multimedia_documents>".
                label.Text = chatMessage.HasAttachments() ? chatMessage.GetFirstAttachmentName() : (chatMessage.GetAttachmentAndLocalCount() + " " + TranslationManager.Translate("channel_multimedia_documents"));
            }
        }

        /// <summary>
        /// The audio block is shown only for audio messages. Each bind resets the controls to a
        /// grey, disabled seek bar at 0 tagged with the row position. When a player is stored on
        /// the message, the new AudioClickListener re-tints them. Without media, the old listener
        /// is cleared and none is set, so the play button does nothing.
        /// </summary>
        void PrepareStoryAudioMessage(MessageViewHolder holder, ChatMessage chatMessage, bool existsMedia){
            LinearLayout audioContainer = holder.ItemView.FindViewById<LinearLayout>(Resource.Id.audio_container);
			
            if (SetVisibility(audioContainer, chatMessage.IsAudio())) {
                ImageView playButton = audioContainer.FindViewById<ImageView>(Resource.Id.audio_play_button);
                playButton.Visibility = ViewStates.Visible;
                playButton.SetColorFilter(CustomColors.GreyDarkColor);
                playButton.SetImageResource(ImageHelper.GetDrawableIcon(_messagesView, "play_18"));

                SeekBar seek = audioContainer.FindViewById<SeekBar>(Resource.Id.audio_seek_bar);
                seek.Visibility = ViewStates.Visible;
                // Stays disabled here; the seek bar receives the main color only when an
                // AudioClickListener reuses or creates a player.
                seek.Enabled = false;
                seek.Tag = holder.Position;
                seek.Progress = 0;
                seek.ProgressDrawable.SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(CustomColors.GreyDarkColor, BlendModeCompat.SrcIn));
                seek.Thumb.SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(CustomColors.GreyDarkColor, BlendModeCompat.SrcIn));

                TextView label = audioContainer.FindViewById<TextView>(Resource.Id.audio_file_name_field);
                label.SetTextColor(CustomColors.GreyLabelColor);

                ProgressBar downloadProgress = audioContainer.FindViewById<ProgressBar>(Resource.Id.audio_download_progress);

                playButton.SetOnClickListener(null);
                if (existsMedia)
                {
                    playButton.SetOnClickListener(new AudioClickListener(chatMessage, playButton, seek, downloadProgress, label));
                }
            }
        }

        /// <summary>
        /// Shows the event date from the first attachment. The question and reply buttons appear
        /// only for non-teachers on confirmation events. The buttons' click listeners are wired in
        /// the holder's ChatMessage setter, not here.
        /// </summary>
        void PrepareStoryEventMessage(MessageViewHolder holder, ChatMessage chatMessage)
        {
            Attachment attachment = chatMessage.GetFirstAttachment();
            holder.ItemView.FindViewById<TextView>(Resource.Id.event_start_date_field).Text = attachment.GetEventDate();

            // Teachers never see the reply options, whatever the event's confirmation setting.
            var showConfirmOptions = attachment.IsConfirmed() && !_messagesViewModel.CurrentUser().IsTeacher();

            var eventQuestion = holder.ItemView.FindViewById<TextView>(Resource.Id.event_question);
            if (SetVisibility(eventQuestion, showConfirmOptions))
            {
                eventQuestion.Text = attachment.GetEventQuestionText();
            }

            if (SetVisibility(holder.ItemView.FindViewById<LinearLayout>(Resource.Id.event_question_options_container), showConfirmOptions))
            {
                // The accept and decline buttons are shown only while attachment.IsAnswered() is
                // false.
                SetVisibility(holder.ItemView.FindViewById<Button>(Resource.Id.messages_reply_survey_positive_button), !attachment.IsAnswered());
                SetVisibility(holder.ItemView.FindViewById<Button>(Resource.Id.messages_reply_survey_negative_button), !attachment.IsAnswered());
            }
        }

        /// <summary>
        /// One container serves two kinds of request. The submission block runs first and the
        /// authorization block after it, and both write the same button, date and info views. For a
        /// message that is both, the authorization content and listener are what remain.
        /// </summary>
        void PrepareStorySubmitMessage(MessageViewHolder holder, ChatMessage chatMessage)
        {
            LinearLayout tmpView = holder.ItemView.FindViewById<LinearLayout>(Resource.Id.submit_container);
            
            // Shown only for requested submissions and non-teachers. SetVisibility with false
            // hides the container, which is also how a message that is neither a submission nor an
            // authorization ends up with it hidden.
            if (SetVisibility(tmpView, chatMessage.SubmissionRequested && !_messagesViewModel.CurrentUser().IsTeacher()))
            {
                var stayBeforeDue = chatMessage.SubmissionStillOnTime();

                Button submitView = tmpView.FindViewById<Button>(Resource.Id.submit_button);
                // The recycled button's listener is cleared first, so only the branch below that
                // shows the button can give it a new one.
                submitView.SetOnClickListener(null);
                TextView submitDateText = tmpView.FindViewById<TextView>(Resource.Id.submit_date_field);
                TextView submitInfoText = tmpView.FindViewById<TextView>(Resource.Id.submit_info_field);
                submitDateText.Text = TranslationManager.Translate("message.submission.due_date_short") + " " + chatMessage.SubmissionDueDate.ToLongTimeLocalString();
                // The due date turns red when SubmissionHasMoreThanOneDay() is false and stays
                // black otherwise.
                submitDateText.SetTextColor(chatMessage.SubmissionHasMoreThanOneDay() ? CustomColors.BlackColor : CustomColors.RedColor);
                submitInfoText.SetTextColor(CustomColors.BlackColor);

                // Without a due date, the date line is hidden even though its text was set above.
                submitDateText.Visibility = !chatMessage.SubmissionHasDueDate() ? ViewStates.Gone : ViewStates.Visible;
                
                if (_messagesViewModel.CurrentUser().IsTeacher())
                {
                    submitInfoText.Visibility = ViewStates.Gone;
                    submitView.Visibility = ViewStates.Gone;
                }
                else
                {
                    // There are three outcomes. A submitted message shows the last submission
                    // time, left-aligned. An unsubmitted message past its due date shows the
                    // expired notice, centered. Otherwise the submit button opens the submission
                    // popup. Submitted wins when both conditions hold.
                    if (chatMessage.SubmissionSubmitted || !stayBeforeDue)
                    {
                        if (chatMessage.SubmissionSubmitted)
                        {
                            submitInfoText.Text = TranslationManager.Translate("message.submission.submitted") + " " + chatMessage.SubmissionLastSubmission.ToLongTimeLocalString();
                            submitInfoText.Gravity = GravityFlags.Left;
                        }
                        else
                        {
                            submitInfoText.Text = TranslationManager.Translate("message.submission.due_date_expired");
                            submitInfoText.Gravity = GravityFlags.Center;
                        }

                        submitInfoText.Visibility = ViewStates.Visible;
                        submitView.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        submitInfoText.Visibility = ViewStates.Gone;
                        submitView.Visibility = ViewStates.Visible;
                        submitView.Text = TranslationManager.Translate("message.submission.doSubmission");
                        submitView.SetOnClickListener(new SubmitClickListener(chatMessage, _messagesViewModel));
                    }
                }
            }

            // Forces the container visible, even for teachers, because the submission condition
            // above may have hidden it.
            if (chatMessage.IsAuthorization())
            {
                SetVisibility(tmpView, true);

                Button authorizationView = tmpView.FindViewById<Button>(Resource.Id.submit_button);
                authorizationView.SetOnClickListener(null);
                TextView authorizationDateText = tmpView.FindViewById<TextView>(Resource.Id.submit_date_field);
                TextView authorizationInfoText = tmpView.FindViewById<TextView>(Resource.Id.submit_info_field);
                authorizationDateText.SetTextColor(chatMessage.AuthorizationHasMoreThanOneDay() ? CustomColors.BlackColor : CustomColors.RedColor);
                authorizationInfoText.SetTextColor(CustomColors.BlackColor);

                authorizationDateText.Visibility = ViewStates.Visible;

                var text = "";

                // A signed authorization shows the signer and the long date through the
                // message.authorization.response format string ({0} is the signer, {1} the date).
                // An unsigned one shows its deadline as a short date.
                if (chatMessage.AuthorizationSubbmited())
                {
                    text = string.Format(TranslationManager.Translate("message.authorization.response"), chatMessage.AuthorizationSignedBy, chatMessage.AuthorizationDateSigned.ToLongDateString());
                }
                else
                {
                    text = TranslationManager.Translate("message.authorization.due_date_short") + " " + chatMessage.AuthorizationDeadline.ToShortDateString();
                }

                authorizationDateText.Text = text;

                authorizationInfoText.Visibility = ViewStates.Gone;

                // Non-teachers get the button, labelled either to see an existing answer or to
                // answer; both labels open the authorization screen. Teachers get no button.
                if (_messagesViewModel.CurrentUser().IsTeacher())
                {
                    authorizationView.Visibility = ViewStates.Gone;
                }
                else
                {
                    authorizationView.Visibility = ViewStates.Visible;
                    authorizationView.Text = TranslationManager.Translate(chatMessage.AuthorizationSubbmited() ? "message.authorization.see" : "message.authorization.anwser");
                    authorizationView.SetOnClickListener(new AuthorizationClickListener(chatMessage, _messagesViewModel));
                }
            }
        }

        /// <summary>
        /// Fills the payment card from the first attachment. Pending payments show pay and cancel,
        /// both wired through PaymentClickListener with true and false. Settled payments show the
        /// paid or canceled status with PaymentPaidDate and a receipt download.
        /// </summary>
        void PrepareStoryPaymentMessage(MessageViewHolder holder, ChatMessage chatMessage)
        {
            View tmpView = holder.ItemView.FindViewById<LinearLayout>(Resource.Id.payment_container);

            Attachment attachment = chatMessage.GetFirstAttachment();
            tmpView.FindViewById<TextView>(Resource.Id.payment_project).Text = TranslationManager.Translate("payment.data.title");
            tmpView.FindViewById<TextView>(Resource.Id.payment_concept).Text = TranslationManager.Translate("payment.data.concepte") + " " + attachment.Concept;
            tmpView.FindViewById<TextView>(Resource.Id.payment_student).Text = TranslationManager.Translate("userProfile.student") + ":  " + attachment.StudentName;
            tmpView.FindViewById<TextView>(Resource.Id.payment_last_payment).Text = TranslationManager.Translate("message.submission.due_date_short") + " " + attachment.PaymentDate.ToLongTimeLocalString();
            Button paymentView = tmpView.FindViewById<Button>(Resource.Id.payment_button_pay);
            // PaymentTotal is parsed with the invariant culture, so a dot is the decimal
            // separator, and then formatted as currency with two decimals in the payment's
            // culture. Example: "12.5" with an en-US culture gives "$12.50". A total that is not a
            // number in that format makes double.Parse throw, and the bind fails.
            paymentView.Text = TranslationManager.Translate("payment.data.pay") +" " + double.Parse(attachment.PaymentTotal, System.Globalization.CultureInfo.InvariantCulture).ToString("C2", attachment.PaymentCultureInfo);
            paymentView.SetOnClickListener(null);
            Button paymentCancelView = tmpView.FindViewById<Button>(Resource.Id.payment_button_cancel);
            paymentCancelView.Text = TranslationManager.Translate("payment.data.cancel");
            paymentCancelView.SetOnClickListener(null);
            Button paymentDownloadView = tmpView.FindViewById<Button>(Resource.Id.payment_download);
            paymentDownloadView.Text = TranslationManager.Translate("payment.download.pdf");
            paymentDownloadView.SetOnClickListener(null);
            TextView paymentStatus = tmpView.FindViewById<TextView>(Resource.Id.payment_status);

            paymentView.SetOnClickListener(null);
            paymentCancelView.SetOnClickListener(null);
            if (attachment.IsPaymentPending())
            {
                paymentStatus.Visibility = ViewStates.Gone;
                paymentView.Visibility = ViewStates.Visible;
                paymentCancelView.Visibility = ViewStates.Visible;
                paymentDownloadView.Visibility = ViewStates.Gone;
                paymentView.SetOnClickListener(new PaymentClickListener(chatMessage, _messagesViewModel, true));
                paymentCancelView.SetOnClickListener(new PaymentClickListener(chatMessage, _messagesViewModel, false));
            }
            else
            {
                paymentStatus.Visibility = ViewStates.Visible;
                paymentView.Visibility = ViewStates.Gone;
                paymentCancelView.Visibility = ViewStates.Gone;
                paymentDownloadView.Visibility = ViewStates.Visible;
                // Any non-pending payment that is not paid is labelled canceled.
                paymentStatus.Text = (attachment.IsPaymentPaid() ? TranslationManager.Translate("payment.data.payed") : TranslationManager.Translate("payment.data.canceled")) + " " + attachment.PaymentPaidDate.ToShortDateString();
                paymentDownloadView.SetOnClickListener(new PaymentPdfClickListener(attachment, _messagesViewModel, _messagesView));
            }
        }
        
        /// <summary>
        /// Binds the wall image grid with a new MediaRecyclerAdapter on each bind: one column for a
        /// single attachment, two otherwise. The minimum height is 180dp for one image, 90dp for
        /// two and 180dp for any other count, converted to pixels with rounding. Example: at
        /// density 3.0, two images give (int)(90 * 3 + 0.5) = 270 px.
        /// </summary>
        private void PrepareStoryImageMessage(MessageViewHolder holder, ChatMessage chatMessage, int attachmentsCount){
            AutofitRecyclerView imageLayout = holder.ItemView.FindViewById<AutofitRecyclerView>(Resource.Id.messages_photo_list);
            imageLayout.SetAdapter(new MediaRecyclerAdapter(_messagesViewModel, MessageMediaValues.Group, chatMessage, holder.Position));
            imageLayout.HasFixedSize = true;
            imageLayout.SetAutoMeasure(true);
            imageLayout.NestedScrollingEnabled = false;
            imageLayout.SetSpanCount(attachmentsCount == 1 ? 1 : 2);
            int newHeightPX;
            float scale = _messagesView.Resources.DisplayMetrics.Density;
            if (attachmentsCount == 1){
                newHeightPX = (int)(180 * scale + 0.5f);
            } else if (attachmentsCount == 2){
                newHeightPX = (int)(90 * scale + 0.5f);
            } else {
                newHeightPX = (int)(180 * scale + 0.5f);
            }

            imageLayout.SetMinimumHeight(newHeightPX);
        }

        /// <summary>
        /// Dispatches on the holder's layout kind. A kind with no case here leaves the row as it
        /// was inflated.
        /// </summary>
        private void PrepareChatMessage(MessageViewHolder holder, ChatMessage chatMessage, int attachmentsCount, bool existsMedia, MediaType mediaType){
            switch (holder.SpecificMessageType) {
                case ChatMessage.BUBBLE_MESSAGES:
                    PrepareChatLeftTextMessage(holder, chatMessage);
                    break;
                case ChatMessage.DIRECT_MESSAGES:
                    PrepareChatRightTextMessage(holder, chatMessage);
                    break;
                case ChatMessage.BUBBLE_IMAGE_MESSAGES:
                    PrepareChatLeftMediaMessage(holder, chatMessage, attachmentsCount);
                    break;
                case ChatMessage.DIRECT_IMAGE_MESSAGES:
                    PrepareChatRightMediaMessage(holder, chatMessage, attachmentsCount);
                    break;
                case ChatMessage.BUBBLE_AUDIO_MESSAGES:
                    PrepareChatLeftAudioMessage(holder, chatMessage, existsMedia, mediaType);
                    break;
                case ChatMessage.DIRECT_AUDIO_MESSAGES:
                    PrepareChatRightAudioMessage(holder, chatMessage, existsMedia, mediaType);
                    break;
                case ChatMessage.BUBBLE_DOCUMENT_MESSAGES:
                    PrepareChatLeftDocumentMessage(holder, chatMessage, attachmentsCount, existsMedia, mediaType);
                    break;
                case ChatMessage.DIRECT_DOCUMENT_MESSAGES:
                    PrepareChatRightDocumentMessage(holder, chatMessage, attachmentsCount, existsMedia, mediaType);
                    break;
            }
        }
        
        /// <summary>
        /// Left text bubble: the title in its computed color when present, the tail triangle per
        /// ShowTriangle, a 10dp top margin with a title and 1dp without, linked body text and the
        /// short local time.
        /// </summary>
        private void PrepareChatLeftTextMessage(MessageViewHolder holder, ChatMessage chatMessage){
            RelativeLayout container = holder.ItemView.FindViewById<RelativeLayout>(Resource.Id.message);

            TextView title = container.FindViewById<TextView>(Resource.Id.title);
            title.SetText(chatMessage.Title, TextView.BufferType.Normal);
            if (SetVisibility(title, chatMessage.HasTitle())) {
                title.SetTextColor(MessageTitleHelper.TitleColor(chatMessage));
            }

            ImageView triangle = container.FindViewById<ImageView>(Resource.Id.triangle);
            AddTriangleIfNecessary(chatMessage.ShowTriangle, triangle);
			
            AddOrRemoveTopMargin(!string.IsNullOrWhiteSpace(chatMessage.Title), container);

            TextView message = container.FindViewById<TextView>(Resource.Id.text_message_body);
            message.SetText(chatMessage.GetText(), TextView.BufferType.Normal);
            message.SetTextColor(CustomColors.GreyDarkColor);
            Linkify.AddLinks(message, MatchOptions.WebUrls);

            TextView time = container.FindViewById<TextView>(Resource.Id.text_message_time);
            time.SetText(chatMessage.Date.ToShortTimeLocalString(), TextView.BufferType.Normal);
            time.SetTextColor(CustomColors.GreyLabelColor);
        }
        
        /// <summary>
        /// The right bubble has no title view, but its top margin still follows whether Title has
        /// text, matching the spacing of the left side.
        /// </summary>
        private void PrepareChatRightTextMessage(MessageViewHolder holder, ChatMessage chatMessage){
            RelativeLayout container = holder.ItemView.FindViewById<RelativeLayout>(Resource.Id.message_right_container);
			
            TextView message = container.FindViewById<TextView>(Resource.Id.text_message_body);
            message.SetText(chatMessage.GetText(), TextView.BufferType.Normal);
            message.SetTextColor(CustomColors.GreyDarkColor);

            ImageView triangle = container.FindViewById<ImageView>(Resource.Id.triangle);
            AddTriangleIfNecessary(chatMessage.ShowTriangle, triangle);
			
            AddOrRemoveTopMargin(!string.IsNullOrWhiteSpace(chatMessage.Title), container);
			
            Linkify.AddLinks(message, MatchOptions.WebUrls);

            TextView time = container.FindViewById<TextView>(Resource.Id.text_message_time);
            time.SetText(chatMessage.Date.ToShortTimeLocalString(), TextView.BufferType.Normal);
            time.SetTextColor(CustomColors.GreyLabelColor);
        }
        
        /// <summary>
        /// Left media bubble: minimum width from the attachment count, then the same title,
        /// triangle and margin handling as the text bubbles. The body is hidden when GetText() is
        /// empty. The grid gets a new MediaRecyclerAdapter tagged with the row position, with one
        /// column for a single attachment and two otherwise.
        /// </summary>
        private void PrepareChatLeftMediaMessage(MessageViewHolder holder, ChatMessage chatMessage, int attachmentsCount){
            RelativeLayout container = holder.ItemView.FindViewById<RelativeLayout>(Resource.Id.message);

            holder.SetMediaBubbleMinWidth(attachmentsCount);
			
            TextView title = container.FindViewById<TextView>(Resource.Id.title);
            title.SetText(chatMessage.Title, TextView.BufferType.Normal);
            if (SetVisibility(title, chatMessage.HasTitle())) {
                title.SetTextColor(MessageTitleHelper.TitleColor(chatMessage));
            }

            ImageView triangle = container.FindViewById<ImageView>(Resource.Id.triangle);
            AddTriangleIfNecessary(chatMessage.ShowTriangle, triangle);
			
            AddOrRemoveTopMargin(!string.IsNullOrWhiteSpace(chatMessage.Title), container);

            TextView message = container.FindViewById<TextView>(Resource.Id.text_message_body);
            message.SetText(chatMessage.GetText(), TextView.BufferType.Normal);
            Linkify.AddLinks(message, MatchOptions.WebUrls);

            if (SetVisibility(message, !string.IsNullOrEmpty(chatMessage.GetText()))) {
                message.SetTextColor(CustomColors.GetSolidColor(0x555555));
            }

            AutofitRecyclerView imageLayout = container.FindViewById<AutofitRecyclerView>(Resource.Id.media_left_list);
            imageLayout.SetAdapter(new MediaRecyclerAdapter(_messagesViewModel, MessageMediaValues.LeftChat, chatMessage, holder.Position));
            imageLayout.HasFixedSize = true;
            imageLayout.VerticalScrollBarEnabled = false;
            imageLayout.SetAutoMeasure(true);
            imageLayout.NestedScrollingEnabled = false;
            imageLayout.SetSpanCount(attachmentsCount == 1 ? 1 : 2);

            TextView time = container.FindViewById<TextView>(Resource.Id.message_image_time);
            time.SetText(chatMessage.Date.ToShortTimeLocalString(), TextView.BufferType.Normal);
            time.SetTextColor(CustomColors.GreyLabelColor);
        }

        /// <summary>
        /// Mirror of the left media bubble without a title, using the right-side list and time
        /// views.
        /// </summary>
        private void PrepareChatRightMediaMessage(MessageViewHolder holder, ChatMessage chatMessage, int attachmentsCount){
            RelativeLayout container = holder.ItemView.FindViewById<RelativeLayout>(Resource.Id.message_right_container);
			
            holder.SetMediaBubbleMinWidth(attachmentsCount);
			
            TextView message = container.FindViewById<TextView>(Resource.Id.text_message_body);
            message.SetText(chatMessage.GetText(), TextView.BufferType.Normal);
            Linkify.AddLinks(message, MatchOptions.WebUrls);
            if (SetVisibility(message, !string.IsNullOrEmpty(chatMessage.GetText()))) {
                message.SetTextColor(CustomColors.GreyDarkColor);
            }

            ImageView triangle = container.FindViewById<ImageView>(Resource.Id.triangle);
            AddTriangleIfNecessary(chatMessage.ShowTriangle, triangle);
			
            AddOrRemoveTopMargin(!string.IsNullOrWhiteSpace(chatMessage.Title), container);
			
            AutofitRecyclerView imageLayout = container.FindViewById<AutofitRecyclerView>(Resource.Id.media_right_list);
            imageLayout.SetAdapter(new MediaRecyclerAdapter(_messagesViewModel, MessageMediaValues.RightChat, chatMessage, holder.Position));
            imageLayout.HasFixedSize = true;
            imageLayout.VerticalScrollBarEnabled = false;
            imageLayout.SetAutoMeasure(true);
            imageLayout.NestedScrollingEnabled = false;
            imageLayout.SetSpanCount(attachmentsCount == 1 ? 1 : 2);
			
            TextView time = container.FindViewById<TextView>(Resource.Id.message_image_time_right);
            time.SetText(chatMessage.Date.ToShortTimeLocalString(), TextView.BufferType.Normal);
            time.SetTextColor(CustomColors.GreyLabelColor);
        }
        
        /// <summary>
        /// Audio bubbles reset the player controls on each bind, as wall audio does, and share the
        /// title, triangle and margin handling of the text bubbles.
        /// </summary>
        private void PrepareChatLeftAudioMessage(MessageViewHolder holder, ChatMessage chatMessage, bool existsMedia, MediaType mediaType) {
            RelativeLayout container = holder.ItemView.FindViewById<RelativeLayout>(Resource.Id.message_audio);

            TextView title = container.FindViewById<TextView>(Resource.Id.title);
            title.SetText(chatMessage.Title, TextView.BufferType.Normal);
            if (SetVisibility(title, chatMessage.HasTitle())) {
                title.SetTextColor(MessageTitleHelper.TitleColor(chatMessage));
            }

            ImageView triangle = container.FindViewById<ImageView>(Resource.Id.triangle);
            AddTriangleIfNecessary(chatMessage.ShowTriangle, triangle);
            
            AddOrRemoveTopMargin(!string.IsNullOrWhiteSpace(chatMessage.Title), container);

            ImageView playButton = container.FindViewById<ImageView>(Resource.Id.audio_play_button);
            playButton.Visibility = ViewStates.Visible;
            playButton.SetColorFilter(CustomColors.GreyDarkColor);
            playButton.SetImageResource(ImageHelper.GetDrawableIcon(_messagesView, "play_18"));

            SeekBar seek = container.FindViewById<SeekBar>(Resource.Id.audio_seek_bar);
            seek.Visibility = ViewStates.Visible;
            seek.Enabled = false;
            seek.Progress = 0;
            seek.Tag = holder.Position;
            seek.ProgressDrawable.SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(CustomColors.GreyDarkColor, BlendModeCompat.SrcIn));
            seek.Thumb.SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(CustomColors.GreyDarkColor, BlendModeCompat.SrcIn));

            TextView label = container.FindViewById<TextView>(Resource.Id.audio_file_name_field);
            label.SetTextColor(CustomColors.GreyLabelColor);

            ProgressBar downloadProgress = container.FindViewById<ProgressBar>(Resource.Id.audio_message_download_progress);

            // Play is only wired for audio media. The recycled view's listener is cleared first, so
            // for other media the button does nothing.
            playButton.SetOnClickListener(null);
            if (existsMedia && mediaType == MediaType.Audio)
            {
                playButton.SetOnClickListener(new AudioClickListener(chatMessage, playButton, seek, downloadProgress, label));
            }

            TextView time = container.FindViewById<TextView>(Resource.Id.text_message_time);
            time.SetText(chatMessage.Date.ToShortTimeLocalString(), TextView.BufferType.Normal);
            time.SetTextColor(CustomColors.GreyLabelColor);
        }
        
        /// <summary>
        /// Right audio bubble: the same reset and listener rule as the left one, using the
        /// right-side container and time label.
        /// </summary>
        private void PrepareChatRightAudioMessage(MessageViewHolder holder, ChatMessage chatMessage, bool existsMedia, MediaType mediaType) {
            RelativeLayout container = holder.ItemView.FindViewById<RelativeLayout>(Resource.Id.message_audio_right);
            
            ImageView triangle = container.FindViewById<ImageView>(Resource.Id.triangle);
            AddTriangleIfNecessary(chatMessage.ShowTriangle, triangle);
			
            AddOrRemoveTopMargin(!string.IsNullOrWhiteSpace(chatMessage.Title), container);
			
            ImageView playButton = container.FindViewById<ImageView>(Resource.Id.audio_play_button);
            playButton.Visibility = ViewStates.Visible;
            playButton.SetColorFilter(CustomColors.GreyDarkColor);
            playButton.SetImageResource(ImageHelper.GetDrawableIcon(_messagesView, "play_18"));

            SeekBar seek = container.FindViewById<SeekBar>(Resource.Id.audio_seek_bar);
            seek.Visibility = ViewStates.Visible;
            seek.Enabled = false;
            seek.Tag = holder.Position;
            seek.Progress = 0;
            seek.ProgressDrawable.SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(CustomColors.GreyDarkColor, BlendModeCompat.SrcIn));
            seek.Thumb.SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(CustomColors.GreyDarkColor, BlendModeCompat.SrcIn));

            TextView label = container.FindViewById<TextView>(Resource.Id.audio_file_name_field);
            label.SetTextColor(CustomColors.GreyLabelColor);

            ProgressBar downloadProgress = container.FindViewById<ProgressBar>(Resource.Id.audio_message_download_progress);

            playButton.SetOnClickListener(null);
            if (existsMedia && mediaType == MediaType.Audio)
            {
                playButton.SetOnClickListener(new AudioClickListener(chatMessage, playButton, seek, downloadProgress, label));
            }

            TextView time = container.FindViewById<TextView>(Resource.Id.text_message_time_right);
            time.SetText(chatMessage.Date.ToShortTimeLocalString(), TextView.BufferType.Normal);
            time.SetTextColor(CustomColors.GreyLabelColor);
        }
        
        /// <summary>
        /// The document box is shown only when media exists and the first attachment is a Document.
        /// It then gets a fresh DocumentClickListener and a label holding either the single file
        /// name or a count from GetAttachmentCount such as "3
        /// &lt;channel_multimedia_documents&gt;".
        /// </summary>
        private void PrepareChatLeftDocumentMessage(MessageViewHolder holder, ChatMessage chatMessage, int attachmentsCount, bool existsMedia, MediaType mediaType) {
            RelativeLayout container = holder.ItemView.FindViewById<RelativeLayout>(Resource.Id.message_document);

            holder.SetMediaBubbleMinWidth(attachmentsCount);

            TextView title = container.FindViewById<TextView>(Resource.Id.title);
            title.SetText(chatMessage.Title, TextView.BufferType.Normal);
            if (SetVisibility(title, chatMessage.HasTitle())) {
                title.SetTextColor(MessageTitleHelper.TitleColor(chatMessage));
            }

            ImageView triangle = container.FindViewById<ImageView>(Resource.Id.triangle);
            AddTriangleIfNecessary(chatMessage.ShowTriangle, triangle);
            
            AddOrRemoveTopMargin(!string.IsNullOrWhiteSpace(chatMessage.Title), container);

            TextView message = container.FindViewById<TextView>(Resource.Id.text_message_body);
            message.SetText(chatMessage.GetText(), TextView.BufferType.Normal);
            Linkify.AddLinks(message, MatchOptions.WebUrls);
            if (SetVisibility(message, !string.IsNullOrEmpty(chatMessage.GetText()))) {
                message.SetTextColor(CustomColors.GreyDarkColor);
            }

            LinearLayout document = container.FindViewById<LinearLayout>(Resource.Id.document_left_container);
            if (SetVisibility(document, existsMedia && mediaType == MediaType.Document)) {
                document.SetOnClickListener(null);
                document.SetOnClickListener(new DocumentClickListener(chatMessage, _messagesViewModel, _messagesView));
                
                ImageView icon = container.FindViewById<ImageView>(Resource.Id.document_icon_left);
                TextView label = container.FindViewById<TextView>(Resource.Id.document_name_field_left);

                icon.SetImageResource(Resource.Drawable.ic_message_files_md);
                icon.SetColorFilter(CustomColors.MainColor);
                label.Text = chatMessage.HasOneAttachment() ? chatMessage.GetFirstAttachment().FileName() : (chatMessage.GetAttachmentCount() + " " + TranslationManager.Translate("channel_multimedia_documents"));
                // The bubble's triangle is tinted grey only on this path.
                container.FindViewById<ImageView>(Resource.Id.triangle).SetColorFilter(CustomColors.GreyLabelColor);
            }

            TextView time = container.FindViewById<TextView>(Resource.Id.text_message_time);
            time.SetText(chatMessage.Date.ToShortTimeLocalString(), TextView.BufferType.Normal);
            time.SetTextColor(CustomColors.GreyLabelColor);
        }
        
        
        /// <summary>
        /// Right document bubble: the same visibility rule, but one attachment is labelled by
        /// GetFirstAttachmentName, and otherwise the label counts server and local attachments
        /// together through GetAttachmentAndLocalCount.
        /// </summary>
        private void PrepareChatRightDocumentMessage(MessageViewHolder holder, ChatMessage chatMessage, int attachmentsCount, bool existsMedia, MediaType mediaType) {
            RelativeLayout container = holder.ItemView.FindViewById<RelativeLayout>(Resource.Id.message_document_right);

            holder.SetMediaBubbleMinWidth(attachmentsCount);
            
            TextView message = container.FindViewById<TextView>(Resource.Id.text_message_body);
            message.SetText(chatMessage.GetText(), TextView.BufferType.Normal);
            Linkify.AddLinks(message, MatchOptions.WebUrls);
            if (SetVisibility(message, !string.IsNullOrEmpty(chatMessage.GetText()))) {
                message.SetTextColor(CustomColors.GreyDarkColor);
            }

            ImageView triangle = container.FindViewById<ImageView>(Resource.Id.triangle);
            AddTriangleIfNecessary(chatMessage.ShowTriangle, triangle);
            
            AddOrRemoveTopMargin(!string.IsNullOrWhiteSpace(chatMessage.Title), container);

            LinearLayout document = container.FindViewById<LinearLayout>(Resource.Id.document_right_container);
            if (SetVisibility(document, existsMedia && mediaType == MediaType.Document)) {
                document.SetOnClickListener(null);
                document.SetOnClickListener(new DocumentClickListener(chatMessage, _messagesViewModel, _messagesView));
                
                ImageView icon = container.FindViewById<ImageView>(Resource.Id.document_icon_right);
                TextView label = container.FindViewById<TextView>(Resource.Id.document_name_field_right);

                icon.SetImageResource(Resource.Drawable.ic_message_files_md);
                icon.SetColorFilter(CustomColors.MainColor);
                label.Text = chatMessage.HasOneAttachment() ? chatMessage.GetFirstAttachmentName() : (chatMessage.GetAttachmentAndLocalCount() + " " + TranslationManager.Translate("channel_multimedia_documents"));
                // On this side the view that is tinted is triangle_right.
                container.FindViewById<ImageView>(Resource.Id.triangle_right).SetColorFilter(CustomColors.GreyLabelColor);
            }

            TextView time = container.FindViewById<TextView>(Resource.Id.text_message_time_right);
            time.SetText(chatMessage.Date.ToShortTimeLocalString(), TextView.BufferType.Normal);
            time.SetTextColor(CustomColors.GreyLabelColor);
        }
        
        /// <summary>
        /// Uses Invisible rather than Gone, so the bubble keeps the triangle's space and lines up
        /// the same way whether or not the tail is drawn.
        /// </summary>
        static void AddTriangleIfNecessary(bool showTriangle, ImageView triangle) {
            triangle.Visibility = showTriangle ? ViewStates.Visible : ViewStates.Invisible;
        }

        /// <summary>
        /// Spacing rule shared by every chat bubble: 10dp above when the message has a title, 1dp
        /// otherwise.
        /// </summary>
        static void AddOrRemoveTopMargin(bool showTitle, RelativeLayout layout) {
            if (showTitle) {
                AddTopMargin(layout);
            } else{
                RemoveTopMargin(layout);
            }
        }

        /// <summary>
        /// The cast assumes the container's parent is a LinearLayout; any other parent makes it
        /// throw InvalidCastException. Assigning LayoutParameters back makes the view apply the
        /// changed margin.
        /// </summary>
        static void RemoveTopMargin(RelativeLayout layout) {
            LinearLayout.LayoutParams layoutParams = (LinearLayout.LayoutParams) layout.LayoutParameters;
            layoutParams.TopMargin = ConvertDpToPx(layout.Context, 1);
            layout.LayoutParameters = layoutParams;
        }

        /// <summary>
        /// Same precondition as RemoveTopMargin, but sets 10dp instead of 1dp.
        /// </summary>
        static void AddTopMargin(RelativeLayout layout) {
            LinearLayout.LayoutParams layoutParams = (LinearLayout.LayoutParams)layout.LayoutParameters;
            layoutParams.TopMargin = ConvertDpToPx(layout.Context, 10);
            layout.LayoutParameters = layoutParams;
        }

        /// <summary>
        /// Rounds to the nearest pixel by adding 0.5 before truncating. Example: 10dp at density
        /// 2.75 gives (int)(27.5 + 0.5) = 28, and 1dp at density 1.5 gives (int)2.0 = 2.
        /// </summary>
        static int ConvertDpToPx(Android.Content.Context context, int dp) {
            var scale = context.Resources.DisplayMetrics.Density;
            return (int)(dp * scale + 0.5f);
        }
    }
}
