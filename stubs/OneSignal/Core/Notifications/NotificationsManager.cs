// Stand-in for the OneSignal .NET SDK's notifications (OneSignalSDK.DotNet.Core.Notifications): fetches what the Zalnevan server stand-in sent to this device.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace OneSignalSDK.DotNet.Core.Notifications
{
    public class NotificationsManager
    {
        private readonly List<Notification> _displayed = new List<Notification>();

        public event EventHandler<NotificationWillDisplayEventArgs> WillDisplay;
        public event EventHandler<NotificationClickedEventArgs> Clicked;

        public bool Permission { get; private set; }

        /// <summary>The notifications shown on the device and not tapped yet.</summary>
        public IReadOnlyList<Notification> Displayed
        {
            get { lock (_displayed) return _displayed.ToArray(); }
        }

        /// <summary>The device's user grants the permission when asked.</summary>
        public Task<bool> RequestPermissionAsync(bool fallbackToSettings)
        {
            Permission = true;
            return Task.FromResult(true);
        }

        /// <summary>The device's user taps a notification.</summary>
        public void Tap(Notification notification)
        {
            lock (_displayed) _displayed.Remove(notification);
            Clicked?.Invoke(this, new NotificationClickedEventArgs(notification));
        }

        internal void StartPolling()
        {
            Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        foreach (var sent in OneSignal.Send<List<SentNotification>>(HttpMethod.Get, "notifications"))
                            Receive(new DisplayableNotification(sent));
                    }
                    catch (Exception)
                    {
                    }
                    await Task.Delay(200);
                }
            });
        }

        /// <summary>The app may keep the notification from being shown while it handles WillDisplay.</summary>
        private void Receive(DisplayableNotification notification)
        {
            WillDisplay?.Invoke(this, new NotificationWillDisplayEventArgs(notification));
            if (!notification.Prevented)
                lock (_displayed) _displayed.Add(notification);
        }
    }

    internal class SentNotification
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public Dictionary<string, string> Data { get; set; }
    }
}
