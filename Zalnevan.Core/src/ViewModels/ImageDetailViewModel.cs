/*
 * Drives an image viewer that shows either a single attachment or the images of a chat message,
 * chosen through static fields that are set before navigation. Prepare copies those fields into
 * instance properties and clears them. The methods choose among the single attachment, the
 * message's local attachments (delivered as raw bytes) and its online attachments (resolved by
 * LocalFilesHelper to a file path or URL). A source is used only when it covers the requested
 * position, and when no source does, no callback is called.
 */
using System;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Models;
using MvvmCross.Navigation;
using Microsoft.Extensions.Logging;
using Zalnevan.Core.ViewModels.ParametersModels;

namespace Zalnevan.Core.ViewModels
{
    public class ImageDetailViewModel : BaseViewModel
    {
        //Public Attributes
        public Attachment Image { get; private set; }
        public ChatMessage ChatMessage { get; private set; }
        public int SelectedPosition { get; set; }

        //Private Attributes
        private static Attachment _attachment;
        private static ChatMessage _chatMessage;
        private static int _position;

        public ImageDetailViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService) : base(logFactory, navigationService)
        {
        }

        public override void Prepare(EmptyParameters par)
        {
            Image = _attachment;
            ChatMessage = _chatMessage;
            SelectedPosition = _position;
            ResetVars();
        }

        //Aux
        private bool IsAttachment()
        {
            return Image != null && Image.IsImage();
        }

        private bool IsChatMessageLocal()
        {
            return ChatMessage != null && ChatMessage.IsImage() && ChatMessage.HasLocalAttachments();
        }

        private bool IsChatMessageOnline()
        {
            return ChatMessage != null && ChatMessage.IsImage() && ChatMessage.HasAttachments();
        }

        //Methods
        public int AttachmentCount()
        {
            // A single attachment counts as one image and takes precedence over any chat message;
            // a message with three local attachments gives 3 even if it also has online ones.
            if (IsAttachment())
            {
                return 1;
            }

            if (IsChatMessageLocal())
            {
                return ChatMessage.GetLocalAttachmentCount();
            }

            if (IsChatMessageOnline())
            {
                return ChatMessage.GetAttachmentCount();
            }

            return 0;
        }

        /// <summary>
        /// Thumbnails come only from the chat message, and the single Image is not used here. Local
        /// attachments go as bytes straight to localFile; online ones go through the thumbnail
        /// helper with fileData and fileUrl.
        /// </summary>
        public void LoadThumbnailImageAttachmentForPosition(int position, Action<string, string> fileData, Action<string, string> fileUrl, Action<byte[]> localFile)
        {
            if (IsChatMessageLocal() && ChatMessage.GetLocalAttachmentCount() > position)
            {
                localFile(ChatMessage.LocalAttachments[position].ByteArray);
                return;
            }

            if (IsChatMessageOnline() && ChatMessage.GetAttachmentCount() > position)
            {
                LocalFilesHelper.ObtainLocalThumbnailFileFromAttachment(ChatMessage.OrderedAttachments[position], fileData, fileUrl);
            }
        }

        /// <summary>
        /// Position 0 of a single attachment comes first; otherwise the local list is tried before
        /// the online one, each only when it has more entries than position.
        /// </summary>
        public void LoadImageAttachmentForPosition(int position, Action<string> fileData, Action<string> fileUrl, Action<byte[]> localFile)
        {
            if (IsAttachment() && position == 0)
            {
                LocalFilesHelper.ObtainLocalFileFromAttachment(Image, fileData, fileUrl);
                return;
            }

            if (IsChatMessageLocal() && ChatMessage.GetLocalAttachmentCount() > position)
            {
                localFile(ChatMessage.LocalAttachments[position].ByteArray);
                return;
            }

            if (IsChatMessageOnline() && ChatMessage.GetAttachmentCount() > position)
            {
                LocalFilesHelper.ObtainLocalFileFromAttachment(ChatMessage.OrderedAttachments[position], fileData, fileUrl);
            }
        }

        public void DownloadSelectedImage(Action<string> done, Action<string> doneUrl)
        {
            // Local images already hold their bytes, so they are saved with FileHelper and done is
            // called at once with the resulting path.
            if (IsChatMessageLocal() && ChatMessage.GetLocalAttachmentCount() > SelectedPosition)
            {
                string filePath = FileHelper.SaveDocument(ChatMessage.LocalAttachments[SelectedPosition]);
                done(filePath);
                return;
            }

            // Here the single attachment is checked only after the local message images. If
            // neither branch below finds an attachment, no callback runs.
            Attachment attachment = null;
            if (IsAttachment() && SelectedPosition == 0)
            {
                attachment = Image;
            }
            else if (IsChatMessageOnline() && ChatMessage.GetAttachmentCount() > SelectedPosition)
            {
                attachment = ChatMessage.OrderedAttachments[SelectedPosition];
            }

            if (attachment != null)
            {
                LocalFilesHelper.ObtainLocalFileFromAttachment(attachment, done, doneUrl);
            }
        }

        //Private
        private static void ResetVars()
        {
            _attachment = null;
            _chatMessage = null;
            _position = 0;
        }

        //Segue
        public static void SetAttachment(Attachment attachment)
        {
            _attachment = attachment;
        }

        /// <summary>
        /// position is the index the viewer starts on; Prepare copies it into SelectedPosition.
        /// </summary>
        public static void SetSelectedImage(ChatMessage chatMessage, int position)
        {
            _chatMessage = chatMessage;
            _position = position;
        }
    }
}
