/*
 * Shows one attachment that is handed over through a static slot. A caller stores it with
 * SetAttachmentDocument before navigating, and Prepare moves it into Document and clears the slot.
 * When the view appears, the attachment is resolved to either a local file path or a remote URL,
 * and the result is published through DisplayUrl. GetContentType maps the attachment's media type
 * to a MIME string for the view. DownloadDocument resolves the same file again but passes the path
 * or URL to the caller instead.
 */
using System;
using System.IO;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels.ParametersModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;

namespace Zalnevan.Core.ViewModels
{
    public class DocumentViewerViewModel : BaseViewModel
    {
        //Public Attributes
        public Attachment Document { get; private set; }
        public string DisplayUrl { get; private set; }

        //Private Attributes
        private static Attachment _document;

        public DocumentViewerViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService) : base(logFactory, navigationService)
        {
        }

        public override void Prepare(EmptyParameters e)
        {
            base.Prepare(e);

            Document = _document;
            // Clearing after the copy means a later viewer opened without a new
            // SetAttachmentDocument call gets a null Document rather than this attachment again.
            ResetDocument();
        }
        public override void ViewAppeared()
        {
            base.ViewAppeared();

            IsLoading = true;
            // The first callback receives a local path and the second a URL; both clear IsLoading
            // whatever the outcome, and each updates DisplayUrl only when its value is usable.
            LocalFilesHelper.ObtainLocalFileFromAttachment(Document, filePath =>
            {
                IsLoading = false;
                // A local path is used only if the file is actually present on disk at this
                // moment.
                if (!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath))
                {
                    DisplayUrl = filePath;
                    RaisePropertyChanged(nameof(DisplayUrl));
                }
            }, fileUrl =>
            {
                IsLoading = false;
                if (!string.IsNullOrWhiteSpace(fileUrl))
                {
                    DisplayUrl = fileUrl;
                    RaisePropertyChanged(nameof(DisplayUrl));
                }
            });
        }

        public string GetContentType()
        {
            string contetnType = "";
            // Audio and pictures get fixed types whatever their extension, documents are looked up
            // by extension, and any other media type returns the initial empty string.
            switch (Document.GetMediaType())
            {
                case Enums.MediaType.Audio:
                    contetnType = "audio/m4a";
                    break;
                case Enums.MediaType.Picture:
                    contetnType = "image/jpeg";
                    break;
                case Enums.MediaType.Document:
                    contetnType = FileTypeHelper.ObtainMymeType(Document.Extension);
                    break;
                default:
                    break;
            }
            return contetnType;
        }

        /// <summary>
        /// path and url are the caller's continuations; an empty result from either branch shows
        /// the translated server error instead of calling them.
        /// </summary>
        public void DownloadDocument(Action<string> path, Action<string> url)
        {
            IsDownloadingDocument = true;
            LocalFilesHelper.ObtainLocalFileFromAttachment(Document, filePath =>
            {
                IsDownloadingDocument = false;
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    path(filePath);
                }
                else
                {
                    App.MessageDialog.SendMessage(TranslationManager.Translate("server.error"));
                }
            }, fileUrl =>
            {
                IsDownloadingDocument = false;
                if (!string.IsNullOrWhiteSpace(fileUrl))
                {
                    url(fileUrl);
                }
                else
                {
                    App.MessageDialog.SendMessage(TranslationManager.Translate("server.error"));
                }
            });
        }

        public static void SetAttachmentDocument(Attachment attachment)
        {
            if (attachment == null)
            {
                return;
            }

            // Null attachments and attachments that are not images, documents or payments are
            // ignored, which leaves any previously stored attachment in place.
            if (attachment.IsImage() || attachment.IsDocument() || attachment.IsPayment())
            {
                _document = attachment;
            }
        }

        public static void ResetDocument()
        {
            _document = null;
        }
    }
}
