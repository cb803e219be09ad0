// Stand-in for the OneSignal .NET SDK's notification types (OneSignalSDK.DotNet.Core.Notifications).
using System;
using System.Collections.Generic;

namespace OneSignalSDK.DotNet.Core.Notifications
{
    public class Notification
    {
        public string Title { get; }
        public string Body { get; }
        /// <summary>The data the sender attached; null when it attached none.</summary>
        public IDictionary<string, object> AdditionalData { get; }

        internal Notification(SentNotification sent)
        {
            Title = sent.Title;
            Body = sent.Body;
            if (sent.Data != null && sent.Data.Count > 0)
            {
                AdditionalData = new Dictionary<string, object>();
                foreach (var pair in sent.Data)
                    AdditionalData[pair.Key] = pair.Value;
            }
        }
    }

    /// <summary>
    /// Has no Display method, unlike the SDK's, so a prevented notification cannot be shown later.
    /// </summary>
    public class DisplayableNotification : Notification
    {
        internal bool Prevented { get; set; }

        internal DisplayableNotification(SentNotification sent) : base(sent)
        {
        }
    }

    public class NotificationWillDisplayEventArgs : EventArgs
    {
        public DisplayableNotification Notification { get; }

        internal NotificationWillDisplayEventArgs(DisplayableNotification notification)
        {
            Notification = notification;
        }

        /// <summary>Keeps the device from showing this notification.</summary>
        public void PreventDefault() => Notification.Prevented = true;
    }

    public class NotificationClickedEventArgs : EventArgs
    {
        public Notification Notification { get; }

        internal NotificationClickedEventArgs(Notification notification)
        {
            Notification = notification;
        }
    }
}
