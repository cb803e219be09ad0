// Stand-in for the OneSignal .NET SDK's user (OneSignalSDK.DotNet.Core): tags kept by the Zalnevan server stand-in for this device.
using System.Collections.Generic;
using System.Net.Http;

namespace OneSignalSDK.DotNet.Core
{
    public class UserManager
    {
        /// <summary>This device's id, null until OneSignal is initialized.</summary>
        public string OneSignalId => OneSignal.DeviceId;

        public IDictionary<string, string> GetTags() => OneSignal.Send<Dictionary<string, string>>(HttpMethod.Get, "tags");

        public void AddTags(IDictionary<string, string> tags) => OneSignal.Send<object>(HttpMethod.Post, "tags", tags);

        public void RemoveTags(params string[] keys) => OneSignal.Send<object>(HttpMethod.Post, "tags/remove", keys);

        public void RemoveTag(string key) => RemoveTags(key);
    }
}
