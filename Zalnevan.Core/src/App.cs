using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Zalnevan.Core.Interfaces;
using Zalnevan.Core.ViewModels;

namespace Zalnevan.Core
{
    /// <summary>
    /// The platform services, filled in by the platform at start, and the view models that are
    /// live right now.
    /// </summary>
    public static class App
    {
        public static IMessageDialog MessageDialog { get; set; }
        public static INavigationService NavigationService { get; set; }
        public static IOpenBrowser OpenBrowser { get; set; }
        public static ISocialAccountService SocialAccountService { get; set; }
        public static IOneSignalService OneSignalService { get; set; }
        public static INotificationManager NotificationManager { get; set; }
        public static IDeviceInfo DeviceInfo { get; set; }
        public static IVersionInfo VersionInfo { get; set; }
        public static IImageResizeService ImageResizeService { get; set; }
        public static ICameraFixService CameraFixService { get; set; }
        public static IAudioRecorderService AudioRecorderService { get; set; }

        /// <summary>
        /// The view model whose view appeared last.
        /// </summary>
        public static BaseViewModel CurrentViewModel { get; set; }
        public static ChannelsViewModel ChannelsViewModel { get; set; }
        public static MessagesViewModel MessagesViewModel { get; set; }
        public static MenuViewModel MenuViewModel { get; set; }

        /// <summary>
        /// True when the server answers a connection within two seconds.
        /// </summary>
        public static bool InternetConnectionAvailable
        {
            get
            {
                try
                {
                    var server = new Uri(ConstantsEnvironment.URL_HOST_SYNC_API_COMMUNICATIIONS);
                    using var client = new TcpClient();
                    return client.ConnectAsync(server.Host, server.Port).Wait(2000) && client.Connected;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Completes once the server can be reached, checking every second.
        /// </summary>
        public static async Task AwaitInternet()
        {
            while (!await Task.Run(() => InternetConnectionAvailable))
            {
                await Task.Delay(1000);
            }
        }
    }
}
