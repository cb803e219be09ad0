/*
 * Prepares one or more images to send as a single chat message on a channel. An image passed
 * through the static SetFirstImage before navigation becomes the first entry when Prepare runs,
 * and the static slot is then cleared so it is used once. The channel manager is looked up lazily
 * from the channel GUID given in Prepare. Sending adds the message to the channel locally at once,
 * closes the view and makes up to three upload tries on a background task. If every try fails, the
 * local message is removed on the main thread and an error is shown.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Zalnevan.Core.Caches;
using Zalnevan.Core.Models;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Exceptions;
using Zalnevan.Core.ViewModels.ParametersModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Zalnevan.Core.ViewModels
{
    public class SendImageViewModel : BaseViewModel
    {
        #region Static Members

        /// <summary>
        /// Shared by all instances; it carries one image from the caller into the next Prepare,
        /// since navigation passes only strings.
        /// </summary>
        private static Document _firstImage;

        #endregion
        
        #region Private Members

        private string _channelGuid;
        private OpenChannelManager _openChannelManagerInstance;

        #endregion


        #region Properties

        public ObservableCollection<Document> MyImages { get; private set; }

        /// <summary>
        /// Index into MyImages; RemoveImage steps it back when it would point past the end.
        /// </summary>
        public int SelectedImage { get; set; }

        #endregion

        #region Initialization

        public SendImageViewModel(ILoggerFactory logFactory , IMvxNavigationService navigationService) : base(logFactory , navigationService) { }


        public override void Prepare(EmptyParameters par)
        {
            var parameter = (StringParameters) par;
            MyImages = new ObservableCollection<Document>();

            if (_firstImage != null)
            {
                MyImages.Add(_firstImage);
                ResetFirstImage();
            }
            // Without a channel GUID, OpenChannelManagerInstance stays null and IsWall and IsStory
            // return false.
            if (!String.IsNullOrEmpty(parameter.firstString))
                _channelGuid = parameter.firstString;
        }
        public OpenChannelManager OpenChannelManagerInstance
        {
            get
            {
                // Looked up once and then cached; while _channelGuid is empty it returns null and
                // tries again on the next read.
                if ((_openChannelManagerInstance == null) && !String.IsNullOrEmpty(_channelGuid))
                {
                    _openChannelManagerInstance = OpenChannelsCaches.GetOpenChannelManager(_channelGuid);
                }
                return _openChannelManagerInstance;
            }
        }

        public bool IsWall()
        {
            return OpenChannelManagerInstance != null && OpenChannelManagerInstance.MemberChannel.IsWall();
        }
        public bool IsStory()
        {
            return OpenChannelManagerInstance != null && OpenChannelManagerInstance.MemberChannel.IsStory();
        }
        public static void SetFirstImage(Document firstImage)
        {
            _firstImage = firstImage;
        }

        private static void ResetFirstImage()
        {
            _firstImage = null;
        }

        #endregion


        public void AddImage(Document image)
        {
            // AddImage can run before Prepare, so the collection is created on demand.
            if (MyImages == null)
                MyImages = new ObservableCollection<Document>();
            MyImages.Add(image);
        }

        public void RemoveImage(int position)
        {
            // Positions outside 0 to Count − 1 are ignored.
            if (MyImages != null && position >= 0 && position < MyImages.Count)
            {
                // Steps the selection back when it would point past the end after the removal; e.g.
                // 3 images with SelectedImage 2 leave 2 images with SelectedImage 1.
                if (SelectedImage > 0 && SelectedImage >= MyImages.Count - 1)
                    SelectedImage--;
                MyImages.RemoveAt(position);
                if (MyImages.Count == 0)
                {
                    // Removing the last image closes the screen, since nothing is left to send.
                    CloseViewModel();
                }
            }
        }

        public static int GetCurrentTarget()
        {
            // Falls back to 3 when App.MessagesViewModel is null; otherwise that view model's
            // current target is used.
            int t = 3;
            if (App.MessagesViewModel != null)
                t = App.MessagesViewModel.CurrentTarget;
            return t;
        }

        public static void IncreaseTarget()
        {
            // Does nothing when there is no messages view model.
            App.MessagesViewModel?.IncreaseTarget();
        }

        #region Commands

        /// <summary>
        /// A new command object is created on each read of this property.
        /// </summary>
        public ICommand NewImageMessageCommand => new MvxCommand(NewImageMessage);

        private void NewImageMessage()
        {
            // Without a connection nothing happens: no message is built and the view stays open.
            if (InternetConnectionAvailable)
            {
                var message = "";
                // Typed text goes with the images, trimmed, and the draft is cleared so it is not
                // sent again; whitespace-only text stays in the draft and the message text is
                // empty.
                if (!String.IsNullOrWhiteSpace(OpenChannelManagerInstance.Message))
                {
                    message = OpenChannelManagerInstance.Message.Trim();
                    OpenChannelManagerInstance.Message = "";
                }

                ZalnevanAccount user = CurrentUser();
                var newChatMessage = ChatMessage.CreateImageChatMessage(
                    message ,
                    user.Guid ,
                    user.GetFullName() ,
                    MyImages.ToList()
                );
                // Added locally before sending so it shows at once; DoSendMessageAction removes it
                // again if every try fails.
                OpenChannelManagerInstance.AddUserChatMessage(newChatMessage);
                // The target is read here on the calling thread, before the background task
                // starts.
                var target = GetCurrentTarget();
                // Not awaited, so CloseViewModel runs at once while sending goes on in the
                // background.
                Task.Run(async () =>
                {
                    await DoSendMessageAction(newChatMessage, target);
                });
                CloseViewModel();
            }
        }

        private async Task DoSendMessageAction(ChatMessage newChatMessage, int target)
        {
            bool success = false;
            int tryies = 0;
            // At most 3 tries, and a try fails when SendChatMessage returns false or anything
            // throws; e.g. throw, false, true ends in success on the third try.
            while (!success && tryies < 3)
            {
                success = true;
                tryies++;
                try
                {
                    await App.AwaitInternet();
                    success = await FirebaseManager.Instance.SendChatMessage(newChatMessage, target, OpenChannelManagerInstance);
                }
                catch (Exception exception)
                {
                    success = false;
                    // Each failed try's exception is reported to SentryManager, then the loop
                    // tries again.
                    SentryManager.CaptureException(exception);
                }
            }
            if (!success)
            {
                // The local message is removed and the error shown on the main thread, after all
                // three tries have failed.
                App.NavigationService.RunOnMainThread(() =>
                {
                    OpenChannelManagerInstance.RemoveUserChatMessage(newChatMessage);
                    App.MessageDialog.SendMessage(TranslationManager.Translate("server.error") , null);
                });
            }
        } 
        #endregion
    }
}
