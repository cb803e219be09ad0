/*
 * Wraps the app's Firestore and storage access for the logged-in account. A static instance is
 * created on login and cleared on logout, and its methods build document paths with the private
 * path helpers before handing reads, batched writes and snapshot listeners to FirebaseConnector.
 * Sending a message first uploads any local attachments, then queues the message and its
 * attachments into every target channel and the sender's own channel in one batch. Only after that
 * batch commits successfully are push notifications sent and the event logged. The instance holds
 * one listener on the user's member-channel list, which FinishMainObserver disposes before the
 * instance is dropped.
 */
using Zalnevan.Core.Caches;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Exceptions;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels;
using MvvmCross.Base;
using Plugin.Firebase.Auth;
using Plugin.Firebase.Firestore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FirebaseModels = Zalnevan.Core.Models.FirebaseModels;

namespace Zalnevan.Core.Managers
{
    /// <summary>
    /// Instance is set by StartInstanceForUser and cleared by EndInstanceUser; the listener field
    /// below lives on that instance, so its lifetime follows the login session.
    /// </summary>
    public class FirebaseManager
    {
        private static FirebaseManager _instance = null;
        /// <summary>
        /// Handle for the listener on members_channels/{user}/channels; null means no listener is
        /// active, which ObserveChangesInMemberChannels checks before opening another.
        /// </summary>
        private IDisposable _memberChannelsObserver;

        public FirebaseManager() { }

        public static FirebaseManager Instance { get { return _instance; } }


        /// <summary>
        /// Returns null on success and a translated error description when login yields no user.
        /// The instance is assigned before the login call, so Instance is non-null even when login
        /// fails.
        /// </summary>
        public static async Task<string> StartInstanceForUser(ZalnevanAccount zalnevanAccount)
        {
            _instance = new FirebaseManager();

            IFirebaseUser user = await FirebaseConnector.LogUser(zalnevanAccount, false);

            if (user != null)
                return null;
            
            return ErrorManager.GetErrorDescriptionFromException(new ZalnevanException(TranslationManager.Translate("server.error"), null));
        }
                
        /// <summary>
        /// Returns a completed task and changes nothing when there is no instance or no signed-in
        /// Firebase user; otherwise it tears down state and returns the sign-out task.
        /// </summary>
        public static Task EndInstanceUser()
        {
            if (_instance != null && CrossFirebaseAuth.Current.CurrentUser != null)
            {
                // The listener handle is only reachable through the instance, so it must be
                // disposed before the instance is set to null.
                _instance.FinishMainObserver();
                
                OpenChannelsCaches.ResetCurrentCache();
                
                _instance = null;                
                
                return CrossFirebaseAuth.Current.SignOutAsync();
            }
            return Task.CompletedTask;
        }

        #region FIREBASE REQUESTS

        /// <summary>
        /// The three read methods only build the path from the channel guid and pass it on, so
        /// their results and errors are whatever the connector returns.
        /// </summary>
        public Task<List<GroupChannel>> GetGroupChannels(string channelGuid)
        {
            return FirebaseConnector.ReadGroupChannels(GroupChannelPath(channelGuid));
        }

        public Task<List<Member>> GetChannelMembers(string channelGuid)
        {
            return FirebaseConnector.ReadMembers(ChannelMembersPath(channelGuid));
        }

        public Task<List<Attachment>> GetChannelAttachments(string channelGuid)
        {
            return FirebaseConnector.ReadAttachments(ChannelAttachmentsPath(channelGuid));
        }

        /// <summary>
        /// Returns false when attachment upload leaves nothing to send; otherwise returns the batch
        /// commit result. target is passed to openChannelManager to choose the extra channels
        /// written and the members notified.
        /// </summary>
        public async Task<bool> SendChatMessage(ChatMessage chatMessage, int target, OpenChannelManager openChannelManager)
        {
            // One connector collects every write so the message reaches all channels in a single
            // commit.
            FirebaseConnector firebaseBatchManager = new FirebaseConnector();

            FirebaseModels.SendModels.SendChatMessage sendChatMessage = await UploadFilesFromMessage(chatMessage, openChannelManager.MemberChannel);
            if (sendChatMessage != null)
            {
                List<string> channelsKeys = await openChannelManager.GetAllTargetChannels(target);
                // The text is captured before the wall branch may replace sendChatMessage, so the
                // push always uses the text of the first send model.
                var pushText = sendChatMessage.Text;
                if (channelsKeys != null && channelsKeys.Count > 0)
                {
                    foreach (string key in channelsKeys)
                    {
                        // Each target channel gets the plain or attachment send model; only the
                        // sender's own channel may get the wall variant built below.
                        WriteChannel(firebaseBatchManager, key, sendChatMessage);
                    }
                }
                // On wall channels, the copy stored in the sender's own channel also records the
                // recipients for target and the sender's user info.
                if (openChannelManager.MemberChannel.IsWall())
                {
                    var sendChatMessageTeacher = FirebaseModels.SendModels.SendChatMessageTeacherAttachments.CopyFrom(chatMessage, sendChatMessage);
                    sendChatMessageTeacher.AddRecipients(target);
                    sendChatMessageTeacher.AddUserInfo();
                    sendChatMessage = sendChatMessageTeacher;
                }
                // The own channel is written after the loop because sendChatMessage may have been
                // replaced by the wall variant just above.
                WriteChannel(firebaseBatchManager, openChannelManager.MemberChannel.Guid, sendChatMessage);

                // Receivers are fetched before the commit, but the push and the log only happen if
                // the commit returns true; a failed commit returns false with nothing sent.
                List<string> receivers = await openChannelManager.GetAllTargetedChannelMembers(target);
                var result = await firebaseBatchManager.CommitAllWrites();
                if (result)
                {
                    await OneSignalManager.SendPushNotification(receivers, pushText, chatMessage.Type, openChannelManager.MemberChannel);
                    KibanaManager.LogNotifyMessage(chatMessage.Type, openChannelManager.GetChannelGuid(), openChannelManager.GetChannelType(),
                            receivers.Count, chatMessage.GetTargetString());
                }
                return result;
            }
            return false;
        }

        /// <summary>
        /// Queues one delete for channels/{channel}/messages/{message}. Returns an empty string on
        /// success, or the translated server error when the commit returns false or throws.
        /// </summary>
        public async Task<string> DeleteChatMessage(ChatMessage chatMessage, OpenChannelManager openChannelManager)
        {
            var returnMessage = string.Empty;
            FirebaseConnector firebaseBatchManager = new FirebaseConnector();
            string messageChannelPath = ChannelMessagePath(openChannelManager.GetChannelGuid(), chatMessage.Guid);
            firebaseBatchManager.AddDelete(messageChannelPath);
            try
            {
                var result = await firebaseBatchManager.CommitAllWrites();
                if (!result)
                {
                    returnMessage = TranslationManager.Translate("server.error");
                }
            }
            catch (Exception )
            {
                returnMessage = TranslationManager.Translate("server.error");
            }
            return returnMessage;
        }

        /// <summary>
        /// Writes the same UTC timestamp to two documents in one batch: the user's entry under the
        /// channel's members and the user's own member-channel entry, so both copies agree.
        /// </summary>
        public async Task<bool> UpdateChannelLastSeen(string channelGuid, string memberChannelGuid)
        {
            ZalnevanAccount user = AccountManager.SharedInstance().CurrentAccount();
            long ahora = DateTime.UtcNow.GetTimestampFirebase();
            Dictionary<object, object> seen = new Dictionary<object, object>() { { "last_seen", ahora } };
            FirebaseConnector firebaseBatchManager = new FirebaseConnector();
            //actualizar channel/{guid}/members/{user_guid}->last_seen
            string refPath = ChannelMemberPath(channelGuid, user.Guid);
            firebaseBatchManager.AddUpdate(refPath, seen);
            //actualizar members_channel/{user}/{channel}->last_seen
            refPath = MemberChannelPath(user.Guid, memberChannelGuid);
            firebaseBatchManager.AddUpdate(refPath, seen);
            // Exceptions from the commit are swallowed and reported as false, like a commit that
            // returns false.
            try
            {
                return await firebaseBatchManager.CommitAllWrites();
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Without local attachments this returns a plain send model. With attachments, each is
        /// uploaded to the channel's storage; uploads that return null are skipped, and if none
        /// succeed the result is null, which makes SendChatMessage return false. Any exception also
        /// yields null.
        /// </summary>
        private async Task<FirebaseModels.SendModels.SendChatMessage> UploadFilesFromMessage(ChatMessage message, MemberChannel channel)
        {
            try
            {
                if (message.HasLocalAttachments())
                {
                    FirebaseModels.SendModels.SendChatMessageAttachments sendChatMessge = new FirebaseModels.SendModels.SendChatMessageAttachments(message);
                    foreach (Document document in message.LocalAttachments)
                    {
                        // Uploads run one after another. For example, with three files where one
                        // upload returns null, the message is sent with the other two.
                        BaseFirebaseObject uploadedDocument = await FirebaseConnector.UploadOneAttachment(document, channel.Guid);
                        if (uploadedDocument != null)
                            sendChatMessge.AddAttachment(uploadedDocument);
                    }
                    if (sendChatMessge.HasAttachments())
                        return sendChatMessge;
                    return null;
                }
                return new FirebaseModels.SendModels.SendChatMessage(message);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Callback form of the download-URL lookup. It runs on a worker thread, chooses Firebase
        /// storage or the web service from the path, then calls success with the URL or fail with
        /// the response message. Either callback may be null.
        /// </summary>
        public void GetFirebaseStorageURLDownload(string filePath, Action<string> success, Action<string> fail)
        {
            Task.Run(async () =>
            {
                WSStringResponse response;
                // Paths containing this bucket name are resolved through Firebase storage; every
                // other path goes to the backend web service.
                if (filePath.Contains("media-bucket.example"))
                {
                    response = await FirebaseConnector.GetDownloadUrlFromStorage(filePath);
                }
                else
                {
                    WSConnector connector = new WSConnector();
                    response = await connector.ObtainStorageDownloadUrl(filePath);
                }

                // Both callbacks are invoked on the main thread, not on the worker thread that
                // fetched the URL.
                App.NavigationService.RunOnMainThread(() =>
                {
                    if (response.Response.IsSuccess())
                    {
                        if (success != null)
                        {
                            success.Invoke(response.Value);
                        }
                    }
                    else
                    {
                        if (fail != null)
                        {
                            fail.Invoke(response.Response.GetString());
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Uses the same routing as the callback version, but returns the task so the caller can
        /// await it and handle the response itself.
        /// </summary>
        public Task<WSStringResponse> GetFirebaseStorageURLDownloadAsync(string filePath)
        {
            if (filePath.Contains("media-bucket.example"))
            {
                return FirebaseConnector.GetDownloadUrlFromStorage(filePath);
            }
            else
            {
                WSConnector connector = new WSConnector();
                return connector.ObtainStorageDownloadUrl(filePath);
            }
        }

        #endregion

        #region REALTIME UPDATES

        /// <summary>
        /// Calling this again does nothing, because the handle is cleared after disposal; clearing
        /// it also lets ObserveChangesInMemberChannels open a new listener.
        /// </summary>
        public void FinishMainObserver()
        {
            if (_memberChannelsObserver != null)
            {
                _memberChannelsObserver.DisposeIfDisposable();
                _memberChannelsObserver = null;
            }
        }

        /// <summary>
        /// Returns null when a listener was opened. Otherwise it returns an error description:
        /// "Observer already on" if one is active, or a generic error when there is no current
        /// account guid or the connector returns no handle.
        /// </summary>
        public string ObserveChangesInMemberChannels(Action<List<MemberChannel>, List<MemberChannel>, List<MemberChannel>> changes)
        {
            if (_memberChannelsObserver == null)
            {
                if (AccountManager.SharedInstance().CurrentAccount() != null && 
                    !string.IsNullOrEmpty(AccountManager.SharedInstance().CurrentAccount().Guid))
                {
                    _memberChannelsObserver = FirebaseConnector.ObserveMemberChannelsCollection(MemberChannelsPath(AccountManager.SharedInstance().CurrentAccount().Guid), changes);
                    if (_memberChannelsObserver != null)
                    {
                        return null;
                    }
                    return ErrorManager.GetErrorDescriptionFromException(new ObserverException("Something happened", null));                    
                }
                return ErrorManager.GetErrorDescriptionFromException(new ObserverException("Something happened", null));
            }
            return ErrorManager.GetErrorDescriptionFromException(new ObserverException("Observer already on", null));
        }

        /// <summary>
        /// fromReference defaults to -1 and is passed straight to the connector. The caller owns the
        /// IDisposable given to firstLoad and must dispose it to stop listening.
        /// </summary>
        public void ObserveChangesInChannelMessages(string channelGuid, Action<List<ChatMessage>, List<ChatMessage>, List<ChatMessage>> success, Action<IDisposable> firstLoad, Action<String> error, long fromReference = -1)
        {
            IDisposable observer = FirebaseConnector.ObserveMessageCollection(ChannelMessagesPath(channelGuid), success, fromReference);
            if (observer != null)
            {
                // firstLoad is called right after the connector returns the handle; the handle is
                // not kept here.
                firstLoad(observer);
            }
            else
            {
                error(ErrorManager.GetErrorDescriptionFromException(new ObserverException("Something happened", null)));
            }
        }

        /// <summary>
        /// Unlike the messages observer, a failure here is silent: firstLoad is simply never called.
        /// </summary>
        public void ObserveChangesInGroupChannels(string channelGuid, Action<List<GroupChannel>, List<GroupChannel>, List<GroupChannel>> success, Action<IDisposable> firstLoad)
        {
            IDisposable observer = FirebaseConnector.ObserveGroupChannelsCollection(GroupChannelPath(channelGuid), success);
            if (observer != null)
            {
                firstLoad(observer);
            }
        }

        /// <summary>
        /// Follows the same pattern as the group-channel observer: the caller keeps and disposes
        /// the handle, and a null handle is reported to no one.
        /// </summary>
        public void ObserveChangesInChannelMembers(string channelGuid, Action<List<Member>, List<Member>, List<Member>> success, Action<IDisposable> firstLoad)
        {
            IDisposable observer = FirebaseConnector.ObserveMemberCollection(ChannelMembersPath(channelGuid), success);
            if (observer != null)
            {
                firstLoad(observer);
            }
        }

        /// <summary>
        /// Returns null for a null channel or message, or an empty guid on either. Otherwise the
        /// reference is cached on the message, so later calls return the stored OriginalReference
        /// even if a different channel is passed.
        /// </summary>
        public IDocumentReference GetMessageReferenceFor(MemberChannel channel, ChatMessage message)
        {
            if (channel == null || message == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(channel.Guid) || string.IsNullOrEmpty(message.Guid))
            {
                return null;
            }

            if (message.OriginalReference != null)
            {
                return message.OriginalReference; 
            }

            message.OriginalReference = FirebaseConnector.GetDocumentReference(ChannelMessagePath(channel.Guid, message.Guid));
            
            return message.OriginalReference;
        }

        #endregion

        #region PATHS

        /// <summary>
        /// Paths are assembled from segments by FirebasePathBuild; for example,
        /// ChannelMessagePath("c1", "m1") nests channels, c1, messages, m1.
        /// </summary>
        private string ChannelPath(string channelGuid)
        {
            return FirebaseConnector.FirebasePathBuild(new string[] { "channels", channelGuid });
        }

        private string ChannelMessagesPath(string channelGuid)
        {
            return FirebaseConnector.FirebasePathBuild(new string[] { ChannelPath(channelGuid), "messages" });
        }

        private string ChannelAttachmentsPath(string channelGuid)
        {
            return FirebaseConnector.FirebasePathBuild(new string[] { ChannelPath(channelGuid), "attachments" });
        }

        private string ChannelMessagePath(string channelGuid, string messageGuid)
        {
            return FirebaseConnector.FirebasePathBuild(new string[] { ChannelMessagesPath(channelGuid), messageGuid }); ;
        }

        private string ChanneAttachmentPath(string channelGuid, string attachmentGuid)
        {
            return FirebaseConnector.FirebasePathBuild(new string[] { ChannelAttachmentsPath(channelGuid), attachmentGuid });
        }

        /// <summary>
        /// The per-user channel list lives in its own top-level tree, separate from channels;
        /// UpdateChannelLastSeen writes to both trees.
        /// </summary>
        private string MemberChannelsPath(string userGuid)
        {
            return FirebaseConnector.FirebasePathBuild(new string[] { "members_channels", userGuid, "channels" });
        }
        
        private string MemberChannelPath(string userGuid, string channelGuid)
        {
            return FirebaseConnector.FirebasePathBuild(new string[] { MemberChannelsPath(userGuid), channelGuid });
        }

        /// <summary>
        /// Lists the channels and guid segments directly instead of calling ChannelPath; the
        /// resulting segments match ChannelPath's.
        /// </summary>
        private string ChannelMembersPath(string channelGuid)
        {
            return FirebaseConnector.FirebasePathBuild(new string[] { "channels", channelGuid, "members" });
        }

        private string ChannelMemberPath(string channelGuid, string memberGuid)
        {
            return FirebaseConnector.FirebasePathBuild(new string[] { ChannelMembersPath(channelGuid), memberGuid });
        }

        /// <summary>
        /// Group channels are kept under group_channels/{guid}/channels and are read and observed
        /// with this same path.
        /// </summary>
        private string GroupChannelPath(string channelGuid)
        {
            return FirebaseConnector.FirebasePathBuild(new string[] { "group_channels", channelGuid, "channels" });
        }

        #endregion

        #region WRITES

        /// <summary>
        /// Queues the message at channels/{channel}/messages/{guid}. For the two
        /// attachment-carrying send models, it also queues each attachment at
        /// channels/{channel}/attachments/{attachment guid}. Type matching uses GetType equality,
        /// not inheritance.
        /// </summary>
        private void WriteChannel(FirebaseConnector firebaseBatchManager, string channel, FirebaseModels.SendModels.SendChatMessage sendChatMessage)
        {
            firebaseBatchManager.AddWrite(ChannelMessagePath(channel, sendChatMessage.Guid), sendChatMessage);

            List<BaseFirebaseObject> attachmentsToWrite = null;
            if (typeof(FirebaseModels.SendModels.SendChatMessageAttachments) == sendChatMessage.GetType())
            {
                attachmentsToWrite = ((FirebaseModels.SendModels.SendChatMessageAttachments)sendChatMessage).Attachments;
            }
            else if (typeof(FirebaseModels.SendModels.SendChatMessageTeacherAttachments) == sendChatMessage.GetType())
            {
                attachmentsToWrite = ((FirebaseModels.SendModels.SendChatMessageTeacherAttachments)sendChatMessage).Attachments;
            }
            if (attachmentsToWrite != null)
            {
                foreach (var attachment in attachmentsToWrite)
                {
                    firebaseBatchManager.AddWrite(ChanneAttachmentPath(channel, attachment.Guid), attachment);
                }
            }
        }

        #endregion
    }
}
