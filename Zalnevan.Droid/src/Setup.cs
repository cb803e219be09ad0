/*
 * Android setup for MvvmCross. In its first-chance step it assigns the Android implementations of
 * the Core's static App services, registers a logger factory and two lazily built services, and
 * starts Sentry and OneSignal. It also makes ZalnevanNavigationService the navigation service.
 */
using Microsoft.Extensions.Logging;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Core;
using Zalnevan.Core;
using Zalnevan.Core.Extensions;
using Zalnevan.Core.Interfaces;
using Zalnevan.Core.Managers;
using Zalnevan.Droid.Interfaces;
using Zalnevan.Droid.Services;

namespace Zalnevan.Droid
{
    /// <summary>
    /// Fills Core.App with the Android services, registers what the view models resolve, and
    /// starts Sentry and OneSignal.
    /// </summary>
    public class Setup : MvxAndroidSetup<ZalnevanApplication>
    {
        protected override void InitializeFirstChance(IMvxIoCProvider iocProvider)
        {
            // The App services are set in the first-chance step, so they exist before the app
            // start navigates to any view model that uses them.
            Core.App.MessageDialog = new MessageDialog();
            Core.App.NavigationService = new NavigationService();
            Core.App.OpenBrowser = new OpenBrowser();
            Core.App.SocialAccountService = new SocialAccountService();
            Core.App.OneSignalService = new OneSignalService();
            Core.App.NotificationManager = new Helpers.NotificationManager();
            Core.App.DeviceInfo = new DeviceInfo();
            Core.App.VersionInfo = new VersionInfo();
            Core.App.ImageResizeService = new ImageResizeService();
            Core.App.CameraFixService = new CameraFixService();
            Core.App.AudioRecorderService = new AudioRecorderService();

            iocProvider.RegisterSingleton<ILoggerFactory>(new LoggerFactory());
            // Lazy registration builds DocumentService and StoreReviewService only on first
            // resolve, then keeps that one instance for later resolves.
            iocProvider.LazyConstructAndRegisterSingleton<IDocumentService, DocumentService>();
            iocProvider.LazyConstructAndRegisterSingleton<IStoreReviewService, StoreReviewService>();

            SentryManager.Init();
            OneSignalManager.EnsureInitialized();
        }

        protected override IMvxNavigationService CreateNavigationService(IMvxIoCProvider iocProvider)
        {
            // IoCConstruct builds the service through the container, which fills its constructor
            // from the registered services.
            return iocProvider.IoCConstruct<ZalnevanNavigationService>();
        }
    }
}
