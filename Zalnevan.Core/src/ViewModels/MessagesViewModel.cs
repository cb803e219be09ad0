/*
 * Drives the chat screen of one channel. Prepare stores the channel key, and
 * MessageManagerInstance lazily takes the shared OpenChannelManager for it from
 * OpenChannelsCaches; that manager owns the message list, the draft text and the loading, paging
 * and deleting calls. New text, document and audio messages are added to the list at once, then
 * sent in the background with retries and removed again if every try fails. Other members pick per
 * message which actions, popover items and detail screens apply, mostly by channel kind and the
 * current user's role. The constructor registers the instance in App.MessagesViewModel and
 * ViewDestroy clears it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Zalnevan.Core.Caches;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Core.Models.NonFirebaseModels;
using Zalnevan.Core.ViewModels.Modals;
using Zalnevan.Core.ViewModels.ParametersModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Zalnevan.Core.ViewModels
{
    public class MessagesViewModel : BaseViewModel
    {
        private bool _firstLoad;
        private string _channelGuid;

        private OpenChannelManager _messagesManager;
        private bool _isRecording;
        private bool _hideOptions;
        private ObservableCollection<PopoverItem> _popoverItems;
        /// <summary>
        /// The getter always returns true; assigning any value only raises a change notification,
        /// which the view can use as a trigger.
        /// </summary>
        public bool MessageCopied
        {
            get => true;
            set => RaisePropertyChanged("MessageCopied");
        }

        private bool _scrollToBottom;
        private bool _messageSent;

        /// <summary>
        /// Checks the backing field rather than MessageManagerInstance, so this stays empty until
        /// something has read MessageManagerInstance. That first read raises the ChannelName
        /// notification.
        /// </summary>
        public string ChannelName
        {
            get
            {
                if (_messagesManager != null)
                {
                    return MessageManagerInstance.MemberChannel.Title;
                }
                return string.Empty;
            }
        }

        public bool IsRecording
        {
            get => _isRecording;
            set
            {
                _isRecording = value;
                RaisePropertyChanged("IsRecording");
            }
        }

        public bool HideOptions
        {
            get => _hideOptions;
            set
            {
                _hideOptions = value;
                RaisePropertyChanged("HideOptions");
            }
        }

        public ObservableCollection<PopoverItem> PopoverItems => _popoverItems;

        public bool ScrollToBottom
        {
            get => _scrollToBottom;
            set
            {
                _scrollToBottom = value;
                RaisePropertyChanged("ScrollToBottom");
            }
        }

        public bool MessageSent
        {
            get => _messageSent;
            set
            {
                _messageSent = value;
                RaisePropertyChanged("MessageSent");
            }
        }

        /// <summary>
        /// Audience value passed with each new message. It starts at TARGET_ALL and is changed only
        /// by IncreaseTarget.
        /// </summary>
        public int CurrentTarget { get; private set; } = ModelConstants.TARGET_ALL;
        
        // Commands
        public IMvxCommand ShowChannelDetailsCommand { get; private set; }
        public IMvxCommand RecordAudioCommand { get; private set; }
        public IMvxCommand SendAudioCommand { get; private set; }
        public IMvxCommand StopRecordCommand { get; private set; }
        /// <summary>
        /// A new command object is built on each read of this property.
        /// </summary>
        public IMvxCommand NewMessageCommand { get => new MvxCommand(NewTextMessage); }
        
        public MessagesViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService) : base(logFactory, navigationService)
        {
            ShowChannelDetailsCommand = new MvxCommand(ShowChannelDetails);
            RecordAudioCommand = new MvxCommand(RecordAudio);
            SendAudioCommand = new MvxCommand(SendRecord);
            StopRecordCommand = new MvxCommand(StopAudioRecord);
            // Publishes this instance globally so other code can reach the open chat; ViewDestroy
            // sets it back to null.
            App.MessagesViewModel = this;
        }

        public override void Prepare(EmptyParameters par)
        {
            base.Prepare(par);
            // The parameter must be a StringParameters whose firstString is the channel key.
            // MessageManagerInstance cannot resolve a manager until this has run.
            _channelGuid = ((StringParameters)par).firstString;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            ManageViewAppeared();
        }

        /// <summary>
        /// If OneSignalManager reports that the channel should close, the screen closes instead of
        /// loading. Otherwise the _firstLoad flag makes LoadMessages run once per instance, so
        /// coming back to this screen does not reload the list.
        /// </summary>
        public void ManageViewAppeared()
        {
            if (OneSignalManager.ShouldCloseChannel(MessageManagerInstance.MemberChannel))
            {
                CloseViewModel();
            }
            else if (!_firstLoad)
            {
                _firstLoad = true;
                LoadMessages();
            }
        }

        /// <summary>
        /// All cleanup steps share one try block, so an exception goes to Sentry instead of
        /// breaking teardown. A failure in an early step skips the steps after it.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);
            try
            {
                OpenChannelsCaches.ResetOpenChannelData();
                if (MessageManagerInstance != null)
                {
                    OneSignalManager.ResetNotificationChannel(MessageManagerInstance.MemberChannel);
                    MessageManagerInstance.StopLastSeenTimer();
                }
                App.MessagesViewModel = null;
            }
            catch (Exception e)
            {
                SentryManager.CaptureException(e);
            }
        }

        /// <summary>
        /// Fetches the shared manager for _channelGuid the first time it is read after Prepare and
        /// keeps it. Before Prepare, or with an empty key, it returns null and tries again on later
        /// reads.
        /// </summary>
        public OpenChannelManager MessageManagerInstance
        {
            get
            {
                if (_messagesManager == null && !string.IsNullOrEmpty(_channelGuid))
                {
                    _messagesManager = OpenChannelsCaches.GetOpenChannelManager(_channelGuid);
                    RaiseTitleSet();
                }
                return _messagesManager;
            }
        }

        /// <summary>
        /// Unlike the helpers below, this does not check for a null manager.
        /// </summary>
        public ObservableCollection<ChatMessage> Messages => MessageManagerInstance.ChatMessages;

        public bool IsWallChannel()
        {
            return MessageManagerInstance != null && MessageManagerInstance.MemberChannel != null && MessageManagerInstance.MemberChannel.IsWall();
        }

        public bool IsStory()
        {
            return MessageManagerInstance != null && MessageManagerInstance.MemberChannel != null && MessageManagerInstance.MemberChannel.IsStory();
        }

        public bool IsGroupChat()
        {
            return MessageManagerInstance != null && MessageManagerInstance.MemberChannel != null && MessageManagerInstance.MemberChannel.IsGroupChat();
        }

        public bool UserIsSandbox()
        {
            ZalnevanAccount user = CurrentUser();
            return user != null && user.IsSandbox();
        }

        public int GetMessageCount()
        {
            if (MessageManagerInstance == null || MessageManagerInstance.ChatMessages == null)
            {
                return 0;
            }
            return MessageManagerInstance.ChatMessages.Count;
        }

        /// <summary>
        /// Returns null when there is no manager, the list is null or empty, or pos is at or past
        /// the end.
        /// </summary>
        public ChatMessage GetMessage(int pos)
        {
            if (MessageManagerInstance != null)
            {
                ObservableCollection<ChatMessage> messages = MessageManagerInstance.ChatMessages;
                if (messages != null && messages.Any() && messages.Count > pos)
                {
                    return messages[pos];
                }
            }
            return null;
        }

        /// <summary>
        /// Every branch returns the same clickable result; only leftSide differs. It is 0 when a
        /// teacher views a wall channel, which is checked first and so wins even for their own
        /// messages. It is 1 for the current user's own messages elsewhere and 2 for anyone else's.
        /// Date sections and welcome messages are never clickable.
        /// </summary>
        public bool CanBeClicked(ChatMessage message, out int leftSide)
        {
            bool baseOption = !message.IsDateSection() && !message.IsWelcomeMessage();
            bool teacherInWall = IsWallChannel() && CurrentUser().IsTeacher();
            bool itsAMeMario = message.Owner == CurrentUser().Guid;
            if (teacherInWall)
            {
                leftSide = 0;
                return baseOption;
            }
            if (itsAMeMario)
            {
                leftSide = 1;
                return baseOption;
            }
            leftSide = 2;
            return baseOption;
        }

        /// <summary>
        /// Sends nothing when the draft is null, empty or whitespace. Otherwise the draft is
        /// trimmed, cleared and announced as changed. The message is added to the list before
        /// sending, so it shows before the server answers. Group chats carry the sender's full
        /// name; other channels carry an empty name.
        /// </summary>
        private void NewTextMessage()
        {
            if (!string.IsNullOrWhiteSpace(MessageManagerInstance.Message))
            {
                string message = MessageManagerInstance.Message.Trim();
                MessageManagerInstance.Message = "";
                RaisePropertyChanged("Message");
                RaisePropertyChanged("MessageSent");
                string userName = IsGroupChat() ? CurrentUser().GetFullName() : "";
                ChatMessage newChatMessage = ChatMessage.CreateChatMessage(message, CurrentUser().Guid, userName);
                MessageManagerInstance.AddUserChatMessage(newChatMessage);
                // The target is copied now, so a later IncreaseTarget cannot change where this
                // message goes while the background send waits.
                int target = CurrentTarget;
                Task.Run(async () =>
                {
                    await DoSendMessageAction(newChatMessage, target);
                });
            }
        }

        /// <summary>
        /// Same flow as a text message, except that the send is flagged as a document so
        /// IsUploadingDocument is set while it runs.
        /// </summary>
        private void NewDocumentMessage(Document document)
        {
            string userName = IsGroupChat() ? CurrentUser().GetFullName() : "";
            ChatMessage newChatMessage = ChatMessage.CreateDocumentChatMessage(CurrentUser().Guid, userName, document);
            MessageManagerInstance.AddUserChatMessage(newChatMessage);
            int target = CurrentTarget;
            Task.Run(async () =>
            {
                await DoSendMessageAction(newChatMessage, target, true);
            });
        }

        private void NewAudioMessage(Document document)
        {
            string userName = IsGroupChat() ? CurrentUser().GetFullName() : "";
            ChatMessage newChatMessage = ChatMessage.CreateAudioChatMessage(CurrentUser().Guid, userName, document);
            MessageManagerInstance.AddUserChatMessage(newChatMessage);
            int target = CurrentTarget;
            Task.Run(async () =>
            {
                await DoSendMessageAction(newChatMessage, target);
            });
        }

        /// <summary>
        /// Makes up to five tries, each first waiting for a connection through App.AwaitInternet. A
        /// try fails if SendChatMessage returns false or throws. Exceptions are reported only on
        /// the first and fifth try, so one failing send gives at most two reports. For example, a
        /// throw, then false, then true ends after three tries with the message kept.
        /// </summary>
        private async Task DoSendMessageAction(ChatMessage newChatMessage, int target, bool isDoc = false)
        {
            bool isSuccess = false;
            int tryies = 0;
            while (!isSuccess && tryies < 5)
            {
                // Reset on each pass; the awaited result or the catch below sets the real outcome.
                isSuccess = true;
                tryies += 1;
                try
                {
                    if (isDoc)
                    {
                        IsUploadingDocument = true;
                    }
                    await App.AwaitInternet();
                    isSuccess = await FirebaseManager.Instance.SendChatMessage(newChatMessage, target, MessageManagerInstance);
                }
                catch (System.Exception e)
                {
                    isSuccess = false;
                    if (tryies == 1 || tryies == 5)
                    {
                        SentryManager.CaptureException(e);
                    }
                }
            }
            if (isDoc)
            {
                IsUploadingDocument = false;
            }
            // After five failed tries the message added earlier is taken back out of the list and
            // a server error is shown. Both happen on the main thread because the list is bound to
            // the view.
            if (!isSuccess)
            {
                App.NavigationService.RunOnMainThread(() =>
                {
                    MessageManagerInstance.RemoveUserChatMessage(newChatMessage);
                    App.MessageDialog.SendMessage(TranslationManager.Translate("server.error"));
                });
            }
        }

        /// <summary>
        /// GetCurrentMessages gets three callbacks. The first sets FinishLoading, and the second
        /// only clears IsLoading. The third shows the given text as an alert; once it is dismissed,
        /// it drops the channel manager from the cache and closes the screen.
        /// </summary>
        private void LoadMessages()
        {
            IsLoading = true;
            Task.Run(async () =>
            {
                await Task.Delay(200);
                MessageManagerInstance.GetCurrentMessages(() =>
                {
                    IsLoading = true;
                    FinishLoading = true;
                    IsLoading = false;
                }, () =>
                {
                    IsLoading = false;
                }, (string message) => {
                    App.NavigationService.RunOnMainThread(() =>
                    {
                        IsLoading = false;
                        App.MessageDialog.SendMessage(TranslationManager.Translate("alert"), message, () =>
                        {
                            OpenChannelsCaches.FinishChannelManager(_channelGuid);
                            CloseViewModel();
                        });
                    });
                });
            });
        }

        /// <summary>
        /// Does nothing while CanLoadMore is false. The callbacks have the same shape as in
        /// LoadMessages. Here the second callback sets FinishLoading, and the third shows its alert
        /// without switching to the main thread.
        /// </summary>
        public void LoadMoreMessages()
        {
            if (MessageManagerInstance.CanLoadMore)
            {
                IsLoading = true;
                Task.Run(async () =>
                {
                    await Task.Delay(100);
                    MessageManagerInstance.LoadMoreMessages(() =>
                    {
                        IsLoading = false;
                    }, () =>
                    {
                        IsLoading = false;
                        FinishLoading = true;
                    }, (string message) => {
                        IsLoading = false;
                        App.MessageDialog.SendMessage(TranslationManager.Translate("alert"), message, () =>
                        {
                            OpenChannelsCaches.FinishChannelManager(_channelGuid);
                            CloseViewModel();
                        });
                    });
                });
            }
        }

        /// <summary>
        /// Answers an event message with the given response through WSConnector. It does nothing
        /// when no channel is open, the user is sandboxed or the message is not an event. A result
        /// that is not a success is shown as its text.
        /// </summary>
        public void SendEventConfirmation(ChatMessage chatMessage, int response)
        {
            if (MessageManagerInstance != null && MessageManagerInstance.MemberChannel != null && !UserIsSandbox() && chatMessage.IsEvent())
            {
                IsLoading = true;
                Task.Run(async () =>
                {
                    WSConnector connector = new WSConnector(CurrentUser());
                    Enums.WSConnectorResult wsResponse = await connector.AnwerMessageEvent(MessageManagerInstance.MemberChannel.Guid, chatMessage, response);
                    App.NavigationService.RunOnMainThread(() =>
                    {
                        IsLoading = false;
                        if (!wsResponse.IsSuccess())
                        {
                            App.MessageDialog.SendMessage(wsResponse.GetString());
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Moves the audience one step. From TARGET_ALL it jumps to TARGET_STUDENT; from any other
        /// value it adds one. The notification lets the view redraw the selector.
        /// </summary>
        public void IncreaseTarget()
        {
            if (CurrentTarget == ModelConstants.TARGET_ALL)
            {
                CurrentTarget = ModelConstants.TARGET_STUDENT;
            }
            else
            {
                CurrentTarget += 1;
            }
            RaisePropertyChanged("CurrentTarget");
        }

        /// <summary>
        /// Recording starts only while a connection is available.
        /// </summary>
        private void RecordAudio()
        {
            if (InternetConnectionAvailable)
            {
                App.AudioRecorderService.StartRecord();
            }
        }

        /// <summary>
        /// Sends the recording only when the recorder returns a document and a connection is
        /// available.
        /// </summary>
        private void SendRecord()
        {
            Document document = App.AudioRecorderService.ObtainRecord();
            if (document != null && InternetConnectionAvailable)
            {
                NewAudioMessage(document);
            }
        }

        /// <summary>
        /// Ends recording when online, and also when offline if IsRecording is set, so a recording
        /// already running can still be stopped.
        /// </summary>
        private void StopAudioRecord()
        {
            if (InternetConnectionAvailable || IsRecording)
            {
                App.AudioRecorderService.EndRecord();
            }
        }

        /// <summary>
        /// The image is handed over through a static setter, so SetFirstImage must run before
        /// navigating; the channel key travels as the navigation parameter.
        /// </summary>
        public void ShowSendImagesView(Document imageBytes)
        {
            SendImageViewModel.SetFirstImage(imageBytes);
            NavigationService.Navigate<SendImageViewModel, EmptyParameters>(new StringParameters(MessageManagerInstance.MemberChannel.Guid));
        }

        /// <summary>
        /// Fills the {{fileName}} and {{CurrentChannelName}} placeholders in the question. Only the
        /// "yes" answer sends the document; "no" does nothing.
        /// </summary>
        public void SendDocumentView(Document document)
        {
            App.MessageDialog.AskQuestion(TranslationManager.Translate("upload.document.question")
                .Replace("{{fileName}}", document.GetDocumentName()).Replace("{{CurrentChannelName}}", ChannelName), TranslationManager.Translate("yes"), TranslationManager.Translate("no"), () =>
            {
                NewDocumentMessage(document);
            }, () =>
            {
            });
        }

        public static void ShowFileLargeMessage()
        {
            // Fills the {{p1}} placeholder with 25.
            App.MessageDialog.SendMessage(TranslationManager.Translate("settings.file.invalid.size").Replace("{{p1}}", 25L.ToString()));
        }

        /// <summary>
        /// Rebuilds the popover list for one message; callers read PopoverItems after this call.
        /// Info is offered to teachers on a wall and to the author on other channels, and Copy to
        /// everyone. For example, a non-sandbox teacher on a wall who opens a plain text message
        /// without a submission request gets Info, Copy and Delete.
        /// </summary>
        public void GeneratePopoverItems(ChatMessage message)
        {
            List<PopoverItem> popOverItems = new List<PopoverItem>();
            ZalnevanAccount user = CurrentUser();
            bool isWall = IsWallChannel();
            if ((user.IsTeacher() && isWall) || (!isWall && message.ItsAMeMario()))
            {
                popOverItems.Add(new PopoverItem(TranslationManager.Translate("info.text"), "ic-info-24", (int)PopoverItemEnum.Info));
            }
            popOverItems.Add(new PopoverItem(TranslationManager.Translate("copy.text"), "ic-copy-24", (int)PopoverItemEnum.Copy));
            bool canBeDeleted;

            // Sandbox users can never delete. On a wall only teachers can delete, and not payments
            // or messages that ask for a submission. Elsewhere only the owner can delete.
            if (UserIsSandbox())
            {
                canBeDeleted = false;
            }
            else
            {
                if (isWall)
                {
                    canBeDeleted = (user.IsTeacher() && message.Type != (int)Enums.ChatMessageTypeEnum.Payment && !message.SubmissionRequested);
                }
                else
                {
                    canBeDeleted = message.Owner == user.Guid;
                }
            }

            if (canBeDeleted)
            {
                popOverItems.Add(new PopoverItem(TranslationManager.Translate("delete.message"), "erase-24", (int)PopoverItemEnum.Delete));
            }

            ObservableCollection<PopoverItem> oItems = new ObservableCollection<PopoverItem>();
            foreach (PopoverItem item in popOverItems)
            {
                oItems.Add(item);
            }
            _popoverItems = oItems;
        }

        /// <summary>
        /// Deletes only after the user confirms. A null or empty result string from
        /// DeleteChatMessage is taken as success and logged through KibanaManager. Any other string
        /// is shown to the user.
        /// </summary>
        public void DeleteMessage(ChatMessage message)
        {
            App.MessageDialog.AskQuestion(TranslationManager.Translate("delete.message.question"), TranslationManager.Translate("yes"), TranslationManager.Translate("no"), () =>
            {
                Task.Run(async () =>
                {
                    string resultMessage = await FirebaseManager.Instance.DeleteChatMessage(message, MessageManagerInstance);
                    if (string.IsNullOrEmpty(resultMessage))
                    {
                        KibanaManager.LogMessageDeleted(_channelGuid, MessageManagerInstance.GetChannelType(), message.Guid);
                    }
                    else
                    {
                        App.NavigationService.RunOnMainThread(() =>
                        {
                            App.MessageDialog.SendMessage(resultMessage);
                        });
                    }
                });
            }, () =>
            {
            });
        }

        /// <summary>
        /// Opens channel details only with a connection; without one, a no-connection message is
        /// shown.
        /// </summary>
        private void ShowChannelDetails()
        {
            if (InternetConnectionAvailable)
            {
                NavigationService.Navigate<ChannelDetailsViewModel, EmptyParameters>(new StringParameters(MessageManagerInstance.MemberChannel.Guid));
            }
            else
            {
                App.MessageDialog.SendMessage(TranslationManager.Translate("noInternetConnection"));
            }
        }

        public void ShowRubricDetail(string link, bool isRubric)
        {
            NavigationService.Navigate<RubricDetailViewModel, EmptyParameters>(new RubricParameter(link, isRubric));
        }

        /// <summary>
        /// Checks run in this order and the first match wins. Rubric and payment messages open
        /// their own views only for non-teachers; a teacher's rubric or payment message falls
        /// through to the later checks. A mark opens the rubric view unless its attachment is a
        /// quiz. A document with one link attachment opens in the browser instead of the viewer.
        /// Messages of any other kind open nothing.
        /// </summary>
        public void ShowAttachmentsForChatMessage(ChatMessage message)
        {
            if (message.IsRubric() && !CurrentUser().IsTeacher())
            {
                ShowRubricDetail(message.RubricLink, true);
            }
            else if (message.IsPayment() && !CurrentUser().IsTeacher())
            {
                ShowDocuments(message);
            }
            else if (message.IsQuizz())
            {
                Attachment attachment = message.GetFirstAttachment();
                ShowRubricDetail(attachment.FileUrl, false);
            }
            else if (message.IsMark())
            {
                Attachment attachment = message.GetFirstAttachment();
                if (attachment != null)
                {
                    ShowRubricDetail(attachment.FileUrl, !attachment.IsQuizz());
                }
            }
            else if (message.IsDocument())
            {
                if (message.GetAttachmentCount() == 1)
                {
                    Attachment attachment = message.GetFirstAttachment();
                    if (attachment.IsLink())
                    {
                        App.OpenBrowser.OpenURL(attachment.FileUrl);
                    }
                    else
                    {
                        ShowDocuments(message);
                    }
                }
                else
                {
                    ShowDocuments(message);
                }
            }
        }

        /// <summary>
        /// More than one attachment opens the multimedia list keyed by channel and message.
        /// Otherwise, when HasOneAttachment is true, the attachment is handed to the document
        /// viewer through a static setter before navigating. If neither holds, nothing opens.
        /// </summary>
        public void ShowDocuments(ChatMessage message)
        {
            if (message.GetAttachmentCount() > 1)
            {
                NavigationService.Navigate<MultimediaViewModel, EmptyParameters>(new StringParameters(MessageManagerInstance.MemberChannel.Guid, message.Guid));
            }
            else if (message.HasOneAttachment())
            {
                DocumentViewerViewModel.SetAttachmentDocument(message.GetFirstAttachment());
                NavigationService.Navigate<DocumentViewerViewModel, EmptyParameters>(new EmptyParameters());
            }
        }

        public void ShowAttachment(Attachment attachment)
        {
            DocumentViewerViewModel.SetAttachmentDocument(attachment);
            NavigationService.Navigate<DocumentViewerViewModel, EmptyParameters>(new EmptyParameters());
        }

        public void ShowImages(ChatMessage message, int pos)
        {
            // The message and image position are set statically before navigating, since the
            // navigation itself passes empty parameters.
            ImageDetailViewModel.SetSelectedImage(message, pos);
            NavigationService.Navigate<ImageDetailViewModel, EmptyParameters>(new EmptyParameters());
        }

        public void ShowSubmitPopup(ChatMessage message)
        {
            // Sandbox users cannot open the submission screen.
            if (!UserIsSandbox())
            {
                NavigationService.Navigate<SubmitTaskViewModel, EmptyParameters>(new StringParameters(MessageManagerInstance.MemberChannel.Guid, message.Guid));
            }
        }

        public void ShowAuthorization(ChatMessage message)
        {
            // The address is built from the channel and message keys and opened in
            // RubricDetailViewModel.
            string itemUrl = UrlHelper.GetAuthorizationWSUrl(MessageManagerInstance.MemberChannel.Guid, message.Guid);
            NavigationService.Navigate<RubricDetailViewModel, EmptyParameters>(new RubricParameter(itemUrl, true));
        }

        public void OpenPayment(ChatMessage message, bool isPaying)
        {
            Attachment attachment = message.GetFirstAttachment();
            // Chooses the pay or the refuse address from the first attachment's PaymentId; both
            // open in RubricDetailViewModel.
            string url = isPaying ? UrlHelper.GetPaymentPayWSUrl(attachment.PaymentId) : UrlHelper.GetPaymentRefuseWSUrl(attachment.PaymentId);
            NavigationService.Navigate<RubricDetailViewModel, EmptyParameters>(new RubricParameter(url, true));
        }

        public void OpenMessageDetails(ChatMessage message)
        {
            // Passes the channel and message keys that MessageDetailsViewModel.Prepare reads as
            // firstString and secondString.
            NavigationService.Navigate<MessageDetailsViewModel, StringParameters>(new StringParameters(MessageManagerInstance.MemberChannel.Guid, message.Guid));
        }

        private void RaiseTitleSet()
        {
            RaisePropertyChanged("ChannelName");
        }
    }
}
