// Stand-in for the OneSignal .NET SDK (OneSignalSDK.DotNet): this device's tags and notifications live on the Zalnevan server stand-in.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using OneSignalSDK.DotNet.Core;
using OneSignalSDK.DotNet.Core.Notifications;

namespace OneSignalSDK.DotNet
{
    public static class OneSignal
    {
        private static readonly HttpClient Http = new HttpClient();
        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        private static readonly object Lock = new object();
        private static Uri _server;
        private static string _deviceId;

        public static NotificationsManager Notifications { get; } = new NotificationsManager();
        public static UserManager User { get; } = new UserManager();

        internal static string DeviceId => _deviceId;

        /// <summary>Reads the server setting, takes this install's device id and starts fetching the
        /// notifications sent to it.</summary>
        public static void Initialize(string appId)
        {
            // The appId argument is never read in this stub, unlike the OneSignal SDK, which uses
            // it to pick the OneSignal app to register with; here the server comes from
            // ZALNEVAN_SERVER instead.
            lock (Lock)
            {
                _server = new Uri(Environment.GetEnvironmentVariable("ZALNEVAN_SERVER") ?? "http://127.0.0.1:5080/");
                if (_deviceId == null)
                {
                    _deviceId = LoadDeviceId();
                    Notifications.StartPolling();
                }
            }
        }

        /// <summary>One device id per install, kept in the app's data folder.</summary>
        private static string LoadDeviceId()
        {
            var folder = Environment.GetEnvironmentVariable("ZALNEVAN_DATA")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".zalnevan");
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "onesignal-device-id");
            if (File.Exists(file))
                return File.ReadAllText(file).Trim();
            var id = Guid.NewGuid().ToString();
            File.WriteAllText(file, id);
            return id;
        }

        internal static T Send<T>(HttpMethod method, string path, object body = null)
        {
            if (_deviceId == null)
                throw new InvalidOperationException("OneSignal is not initialized.");
            var request = new HttpRequestMessage(method, new Uri(_server, "push/devices/" + _deviceId + "/" + path));
            if (body != null)
                request.Content = JsonContent.Create(body, options: Json);
            using var response = Http.Send(request);
            response.EnsureSuccessStatusCode();
            if (typeof(T) == typeof(object))
                return default;
            using var stream = response.Content.ReadAsStream();
            return JsonSerializer.Deserialize<T>(stream, Json);
        }
    }
}
