/*
 * Wraps the OneSignal push SDK: lazy initialization with notification handlers, per-account tags
 * used to target pushes, and push sending through the backend web service. Tags are kept in sync
 * with the accounts on the device as user_chat_guid_{guid} keys. When a notification is tapped,
 * its channel guid or name is stored in the static NotificationChannel properties.
 * ResetNotificationChannel and ShouldCloseChannel compare an opened channel against those values
 * and clear them once that channel is reached. Incoming notifications for channels that are
 * already open are not shown.
 */
using System;
using System.Threading.Tasks;
using OneSignalSDK.DotNet;
using System.Collections.Generic;
using OneSignalSDK.DotNet.Core;
using OneSignalSDK.DotNet.Core.Notifications;
using Zalnevan.Core.Caches;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels;

namespace Zalnevan.Core.Managers
{
    public static class OneSignalManager
    {
        /// <summary>
        /// Set only by Initialize; it is false after a failed attempt, so EnsureInitialized tries
        /// again on its next call.
        /// </summary>
        private static bool Initialized;
        public static string NotificationChannelGuid { get; private set; }
        public static string NotificationChannelName { get; private set; }

        /// <summary>
        /// Each call retries Initialize until one attempt succeeds, then returns true without
        /// touching the SDK again.
        /// </summary>
        public static bool EnsureInitialized()
        {
            if (!Initialized)
            {
                Initialize();
            }
            return Initialized;
        }

        /// <summary>
        /// Each call attaches the display and click handlers again, so EnsureInitialized is the
        /// path that runs this at most once after success.
        /// </summary>
        public static void Initialize()
        {
            try
            {
                string APP_ID = "YOUR_ONESIGNAL_APP_ID";
                
                OneSignal.Initialize(APP_ID);
                OneSignal.Notifications.WillDisplay += NotificationReceived;
                OneSignal.Notifications.Clicked += HandleNotificationOpened;
                // The permission request task is not awaited, so Initialized becomes true without
                // waiting for the user's answer.
                OneSignal.Notifications.RequestPermissionAsync(true);
                Initialized = true;
            }
            catch (Exception err)
            {
                SentryManager.CaptureException(err);
                Initialized = false;
            }
        }
        
        public static string GetOneSignalId()
        {
            return App.OneSignalService.GetOneSignalId();
        }

        public static bool PermissionIsGranted()
        {
            return OneSignal.Notifications.Permission;
        }

        public static void ResetTags()
        {
            RemoveAllTags();
            CreateTags();
        }

        /// <summary>
        /// Compares wanted tags with current ones: one user_chat_guid_{guid} tag per account guid
        /// is wanted, current tags not wanted are removed, and wanted tags already present are not
        /// sent again. Example: accounts a and b with current tags user_chat_guid_a and x removes x
        /// and adds only user_chat_guid_b.
        /// </summary>
        public static void CreateTags()
        {
            if (EnsureInitialized()) {

                    List<string> usersGuids = AccountManager.SharedInstance().GetUsersGuids();

                    IDictionary<string, string> tags = App.OneSignalService.GetTags();
                    Dictionary<string, string> tags_to_add = new Dictionary<string, string>();
                    foreach (var user in usersGuids)
                    {
                        // A guid that appears twice in the account list still produces one tag.
                        if (!tags_to_add.ContainsKey(user) && !tags_to_add.ContainsKey("user_chat_guid_" + user))
                            tags_to_add.Add("user_chat_guid_" + user, "true");
                    }

                    List<string> tags_to_delete = new List<string>();
                    // An exception while reading the current keys is swallowed, and the removals
                    // and additions collected so far are still applied.
                    try
                    {
                        if (tags != null)
                        {
                            foreach (string tag in tags.Keys)
                            {
                                if (!tags_to_add.ContainsKey(tag) && !tags_to_delete.Contains(tag))
                                    // Delete extra tags
                                    tags_to_delete.Add(tag);
                                else if (tags_to_add.ContainsKey(tag))
                                    // Don' add tags that already exist
                                    tags_to_add.Remove(tag);
                            }
                        }
                    }
                    catch (Exception) { }
                    if (tags_to_delete.Count > 0)
                    {
                        OneSignal.User.RemoveTags(tags_to_delete.ToArray());
                    }
                    if (tags_to_add.Count > 0)
                    {
                        OneSignal.User.AddTags(tags_to_add);
                    }
                // The device id is logged after each tag sync, but only when the SDK is
                // initialized.
                KibanaManager.LogOneSignalDeviceId(GetOneSignalId());
            }
        }

        public static void RemoveAllTags()
        {
            if (EnsureInitialized())
            {
                IDictionary<string, string> tags = App.OneSignalService.GetTags();
                List<string> tags_to_delete = new List<string>();
                if (tags != null)
                {
                    foreach (var tag in tags.Keys)
                    {
                        tags_to_delete.Add(tag);
                    }
                }
                

                if (tags_to_delete.Count > 0)
                {
                    OneSignal.User.RemoveTags(tags_to_delete.ToArray());
                }
            }
        }

        /// <summary>
        /// Removes the tag for a single account guid, using the same prefix that CreateTags adds.
        /// </summary>
        public static void DeleteUserChatTag(string value)
        {
            if (EnsureInitialized())
            {
                OneSignal.User.RemoveTag("user_chat_guid_" + value);
            }
        }

        /// <summary>
        /// Shows the app's own notification only when the pushed channel is not open, and cancels
        /// the SDK display while the app runs, so a foreground push appears at most once. A
        /// notification without a title or body is left to the SDK. Errors go to Sentry.
        /// </summary>
        static void NotificationReceived(object sender, NotificationWillDisplayEventArgs e)
        {
            try
            {
                DisplayableNotification notification = e.Notification;

                if (notification.Title != null && notification.Body != null)
                {
                    string title = notification.Title;
                    string message = notification.Body;
                    IDictionary<string, object> additionalData = notification.AdditionalData;

                    // channel and channel_name come from the push payload, may each be null, and
                    // are passed to the open-channel check as they are.
                    string channel = additionalData != null && additionalData.ContainsKey("channel") ? additionalData["channel"].ToString() : null;
                    string channel_name = additionalData != null && additionalData.ContainsKey("channel_name") ? additionalData["channel_name"].ToString() : null;

                    if (!OpenChannelsCaches.IsChannelOpen(channel, channel_name))
                    {
                        App.OneSignalService.ShowNotification(title, message, channel);
                    }

                    if(App.DeviceInfo.AppRunning())
                        e.PreventDefault();

                }
            }
            catch (Exception ex)
            {
                SentryManager.CaptureException(ex);
            }
        }

        /// <summary>
        /// Stores the tapped notification's channel guid and name. If the channels list is the
        /// current screen, NextStepsAfterLoading is started on a worker thread. A payload without
        /// additional data leaves the previous values in place.
        /// </summary>
        static void HandleNotificationOpened(object sender, NotificationClickedEventArgs e)
        {
            IDictionary<string, object> additionalData = e.Notification.AdditionalData;
            if (additionalData != null)
            {

                NotificationChannelGuid = additionalData.ContainsKey("channel") ? additionalData["channel"].ToString() : null;
                NotificationChannelName = additionalData.ContainsKey("channel_name") ? additionalData["channel_name"].ToString() : null;

                if (App.CurrentViewModel != null && App.ChannelsViewModel != null &&
                    App.CurrentViewModel == App.ChannelsViewModel)
                {
                    Task.Run(App.ChannelsViewModel.NextStepsAfterLoading);
                }
            }
        }

        /// <summary>
        /// Wall channels go to the story endpoint with a receiver-to-text map; other channels go to
        /// the chat endpoint with the receiver list. Errors are captured and not thrown, so a
        /// message that already committed still returns true from SendChatMessage.
        /// </summary>
        public static async Task SendPushNotification(List<string> receivers,string pushText,int messageType, MemberChannel channel)
        {
            try
            {
                if (channel.IsWall())
                { 
                    //story
                    Dictionary<string, string> receiversData = new Dictionary<string, string>();
                    foreach (string user in receivers)
                    {
                        // Dictionary.Add throws on a repeated receiver guid; the catch below
                        // reports it, and no story push is sent.
                        receiversData.Add(user, pushText);
                    }

                    await OneSignalManager.SendStoryPushNotificationAsync(messageType, channel.Title, channel.Type,
                        AccountManager.SharedInstance().CurrentAccount().GetFullName(), receiversData);
                }
                else
                {
                    //other channels
                    await OneSignalManager.SendChatMessagePushNotificationAsync(channel.Guid,pushText,  messageType, channel.Title, channel.Type,
                        AccountManager.SharedInstance().CurrentAccount().GetFullName(), receivers);
                }
            }
            catch (Exception err)
            {
                SentryManager.CaptureException(err);
            }
        }

        #region BACKEND

        /// <summary>
        /// Both backend senders capture their own exceptions, so SendPushNotification's catch only
        /// sees errors raised before they are called.
        /// </summary>
        public static async Task SendStoryPushNotificationAsync(int messageType, string channelName, int channelType, string senderName, Dictionary<string, string> receiversData)
        {
            try
            {
                WSConnector connector = new WSConnector();
                await connector.SendStoryPushNotification(channelName, messageType, channelType, senderName, receiversData);
            }
            catch (Exception ex)
            {
                SentryManager.CaptureException(ex);
            }
        }

        public static async Task SendChatMessagePushNotificationAsync(string channelKey, string message, int messageType, string channelName, int channelType, string senderName, List<string> receiverGuids)
        {
            try
            {
                WSConnector connector = new WSConnector();
                await connector.SendChatMessagePushNotification(channelKey, channelName, message, messageType, channelType, senderName, receiverGuids);
            }
            catch (Exception ex)
            {
                SentryManager.CaptureException(ex);
            }
        }

        #endregion

        /// <summary>
        /// Clears the stored tap target without checking any channel.
        /// </summary>
        public static void ResetNotificationChannel()
        {
            NotificationChannelGuid = null;
            NotificationChannelName = null;
        }

        /// <summary>
        /// Clears the stored target only if the channel matches it: by guid when a guid is stored,
        /// otherwise by title. Example: a stored guid g1 and a channel with guid g1 clears both
        /// fields, while a channel with guid g2 leaves them.
        /// </summary>
        public static void ResetNotificationChannel(MemberChannel memberChannel)
        {
            if (memberChannel != null)
            {
                bool channelEquals = false;
                if (!string.IsNullOrWhiteSpace(NotificationChannelGuid))
                {
                    channelEquals = memberChannel.Guid.Equals(NotificationChannelGuid);
                }
                else if (!string.IsNullOrWhiteSpace(NotificationChannelName))
                {
                    channelEquals = memberChannel.Title.Equals(NotificationChannelName);
                }

                if (channelEquals)
                {
                    NotificationChannelGuid = null;
                    NotificationChannelName = null;
                }
            }
        }

        /// <summary>
        /// Returns true for a missing channel or guid, and false when nothing is stored. Otherwise
        /// it returns true when the guid differs from the stored one or, with only a name stored,
        /// when the title is set and differs. A match clears the stored target.
        /// </summary>
        public static bool ShouldCloseChannel(MemberChannel memberChannel)
        {
            if (memberChannel == null || string.IsNullOrEmpty(memberChannel.Guid))
            {
                return true;
            }

            if (string.IsNullOrWhiteSpace(NotificationChannelGuid) && string.IsNullOrWhiteSpace(NotificationChannelName))
            {
                return false;
            }

            bool shouldLeave = false;
            if (!string.IsNullOrWhiteSpace(NotificationChannelGuid))
            {
                shouldLeave = !memberChannel.Guid.Equals(NotificationChannelGuid);
            }
            else if (!string.IsNullOrWhiteSpace(NotificationChannelName))
            {
                // An empty title counts as a match, so the channel stays open and the stored
                // target is cleared.
                shouldLeave = !string.IsNullOrEmpty(memberChannel.Title) && !memberChannel.Title.Equals(NotificationChannelName);
            }

            if (!shouldLeave)
            {
                NotificationChannelGuid = null;
                NotificationChannelName = null;
            }

            return shouldLeave;
        }
    }
}
