// Stand-in for the push service: the tags of each device and the notifications sent to them.
using System.Collections.Generic;
using System.Linq;

namespace Zalnevan.Server
{
    /// <summary>The push service: device tags and the notifications sent to them.</summary>
    public class PushService
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, Dictionary<string, string>> _tags = new Dictionary<string, Dictionary<string, string>>();
        private readonly Dictionary<string, List<PushNotification>> _pending = new Dictionary<string, List<PushNotification>>();

        public Dictionary<string, string> GetTags(string device)
        {
            lock (_lock)
                return _tags.TryGetValue(device, out var tags) ? new Dictionary<string, string>(tags) : new Dictionary<string, string>();
        }

        public void AddTags(string device, IDictionary<string, string> tags)
        {
            lock (_lock)
            {
                if (!_tags.TryGetValue(device, out var kept))
                    _tags[device] = kept = new Dictionary<string, string>();
                foreach (var tag in tags)
                    kept[tag.Key] = tag.Value;
            }
        }

        public void RemoveTags(string device, IEnumerable<string> keys)
        {
            lock (_lock)
            {
                if (_tags.TryGetValue(device, out var kept))
                    foreach (var key in keys)
                        kept.Remove(key);
            }
        }

        /// <summary>Hands the device the notifications sent to it since it last asked.</summary>
        public List<PushNotification> TakeNotifications(string device)
        {
            lock (_lock)
            {
                // Notifications wait in this queue until the device asks for them, and each is
                // handed over once, since taking them removes the device's list; a real push
                // service delivers notifications to the device itself instead of waiting to be
                // polled.
                if (!_pending.Remove(device, out var notifications))
                    notifications = new List<PushNotification>();
                return notifications;
            }
        }

        /// <summary>Sends one notification to every device that carries one of the tags ("user_chat_guid_{guid}").</summary>
        public void SendToTags(IEnumerable<string> tags, string title, string body, Dictionary<string, string> data)
        {
            var wanted = new HashSet<string>(tags);
            lock (_lock)
            {
                foreach (var device in _tags.Where(d => d.Value.Keys.Any(wanted.Contains)).Select(d => d.Key))
                {
                    if (!_pending.TryGetValue(device, out var notifications))
                        _pending[device] = notifications = new List<PushNotification>();
                    notifications.Add(new PushNotification
                    {
                        Title = title,
                        Body = body,
                        Data = new Dictionary<string, string>(data ?? new Dictionary<string, string>())
                    });
                }
            }
        }
    }

    public class PushNotification
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public Dictionary<string, string> Data { get; set; }
    }
}
