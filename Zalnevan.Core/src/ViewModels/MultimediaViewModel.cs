/*
 * Holds the image and document attachments for a media screen, filled either from one chat message
 * or from a whole channel. Prepare reads two strings. When the second is set, the first picks a
 * cached channel manager and the second picks a message, whose ordered attachments become either
 * Documents or Images. When only the first is set, the channel manager is kept for later. On the
 * first ViewAppeared, a kept manager starts LoadAttachments in the background, which splits the
 * channel's attachments into both lists and raises change notifications. The Show methods hand an
 * attachment to a detail view model through a static setter and then navigate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalnevan.Core.Caches;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels.ParametersModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;

namespace Zalnevan.Core.ViewModels
{
    public class MultimediaViewModel : BaseViewModel
    {
        /// <summary>
        /// Set on the first ViewAppeared so the channel load runs once per instance, even if the
        /// view appears again.
        /// </summary>
        private bool _firstLoad;

        #region Properties

        public List<Attachment> Images { get; private set; }

        public List<Attachment> Documents { get; private set; }

        public OpenChannelManager ChannelManager { get; private set; }

        public ChatMessage ChatMessage { get; private set; }

        #endregion

        #region Initialization

        public MultimediaViewModel(ILoggerFactory logFactory , IMvxNavigationService navigationService) : base(logFactory , navigationService) { }

        public override void Prepare(EmptyParameters par)
        {
            // The cast requires callers to pass StringParameters; any other EmptyParameters
            // subtype throws InvalidCastException here.
            var parameter = (StringParameters) par;
            // Both lists start empty so the count methods and bindings see a list even when no
            // branch below fills them.
            Images = new List<Attachment>();
            Documents = new List<Attachment>();

            if (!string.IsNullOrEmpty(parameter.secondString))
            {
                var channel = OpenChannelsCaches.GetOpenChannelManager(parameter.firstString);
                ChatMessage = channel.GetChatMessage(parameter.secondString);
                if (ChatMessage != null)
                {
                    // A document message is checked first; a message that is neither document nor
                    // image leaves both lists empty. ChannelManager stays null on this path, so
                    // ViewAppeared starts no channel load.
                    if (ChatMessage.IsDocument())
                    {
                        Documents = ChatMessage.OrderedAttachments;
                        return;
                    }
                    if (ChatMessage.IsImage())
                    {
                        Images = ChatMessage.OrderedAttachments;
                        return;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(parameter.firstString))
            {
                // Only this branch sets ChannelManager, which is what makes ViewAppeared start the
                // channel-wide load.
                ChannelManager = OpenChannelsCaches.GetOpenChannelManager(parameter.firstString);
                Documents = new List<Attachment>();
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            if (!_firstLoad)
            {
                _firstLoad = true;

                if (ChannelManager != null)
                {
                    // Cleared again at the end of LoadAttachments.
                    IsLoading = true;
                    // The task is not awaited, so ViewAppeared returns while loading continues in
                    // the background.
                    Task.Run(LoadAttachments);
                }
            }
        }

        #endregion

        #region Interface

        public bool ShowOnlyDocuments()
        {
            // True only on the single-message path with a document message; the channel-wide path
            // always gives false because ChatMessage stays null.
            return (ChatMessage != null) && ChatMessage.IsDocument();
        }

        public bool ShowOnlImages()
        {
            return (ChatMessage != null) && ChatMessage.IsImage();
        }

        public int DocumentCount()
        {
            // Returns 0 for a null or empty list.
            if ((Documents != null) && Documents.Any())
            {
                return Documents.Count();
            }
            return 0;
        }

        public int ImagesCount()
        {
            if ((Images != null) && Images.Any())
            {
                return Images.Count();
            }
            return 0;
        }

        #endregion

        #region Private Methods

        private async Task LoadAttachments()
        {
            var attachments = await ChannelManager.GetChannelAttachments();
            // If the channel returns null or nothing, the empty lists from Prepare stay, and the
            // notifications below still fire so loading still ends.
            if ((attachments != null) && attachments.Any())
            {
                // Attachments that are neither image nor document appear in neither list.
                Images = attachments.Where(att => att.IsImage()).ToList();
                Documents = attachments.Where(att => att.IsDocument()).ToList();
            }

            // The lists are replaced, not changed in place, so these notifications are what make
            // bindings pick up the new instances.
            await RaisePropertyChanged(nameof(Images));
            await RaisePropertyChanged(nameof(Documents));
            FinishLoading = true;
            IsLoading = false;
        }

        public void ShowImageAtPosition(Attachment attachment)
        {
            // Navigation carries only EmptyParameters, so the attachment reaches the detail view
            // model through its static setter first.
            ImageDetailViewModel.SetAttachment(attachment);
            NavigationService.Navigate<ImageDetailViewModel, EmptyParameters>(new EmptyParameters());
        }

        public void ShowImageAtPosition(int pos)
        {
            // Positions at or past the count are ignored: with 3 images, pos 2 opens the last one
            // and pos 3 does nothing.
            if (ImagesCount() > pos)
            {
                ShowImageAtPosition(Images[pos]);
            }
        }

        public void ShowAttachment(Attachment attachment)
        {
            // Same hand-over as for images: a static setter, then navigation with empty
            // parameters.
            DocumentViewerViewModel.SetAttachmentDocument(attachment);
            NavigationService.Navigate<DocumentViewerViewModel, EmptyParameters>(new EmptyParameters());
        }

        #endregion
    }
}
