// Stand-in for MvvmCross's Android start-up (MvvmCross.Platforms.Android.Core): the application class that runs the setup, and the setup that fills the IoC and initializes the app.
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android.Core
{
    /// <summary>
    /// The app's Setup registers its own services in InitializeFirstChance (for the view models: ILoggerFactory, and
    /// IMvxNavigationService if not the default MvxNavigationService); its MvxApplication's Initialize registers the app start.
    /// </summary>
    public abstract class MvxAndroidSetup
    {
        public Context ApplicationContext { get; private set; }

        public virtual void PlatformInitialize(global::Android.App.Application application) => ApplicationContext = application;

        // IoC, main-thread dispatcher, view model loader, presenter, navigation, then the app's own Initialize.
        public virtual void Initialize()
        {
            var ioc = CreateIocProvider();
            Mvx.IoCProvider = ioc;
            ioc.RegisterSingleton<IMvxIoCProvider>(ioc);
            var dispatcher = new MvxAndroidViewDispatcher();
            ioc.RegisterSingleton<IMvxViewDispatcher>(dispatcher);
            MvxMainThreadDispatcher.Instance = dispatcher;
            ioc.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader(ioc));
            ioc.RegisterSingleton<IMvxViewPresenter>(CreateViewPresenter());
            InitializeFirstChance(ioc);
            if (!ioc.CanResolve<IMvxNavigationService>())
                ioc.RegisterSingleton<IMvxNavigationService>(CreateNavigationService(ioc));
            var app = CreateApp(ioc);
            ioc.RegisterSingleton<IMvxApplication>(app);
            app.Initialize();
            InitializeLastChance(ioc);
        }

        protected virtual IMvxIoCProvider CreateIocProvider() => new MvxIoCContainer();
        protected virtual IMvxViewPresenter CreateViewPresenter() => new MvxAndroidViewPresenter();
        protected virtual IMvxNavigationService CreateNavigationService(IMvxIoCProvider iocProvider) => iocProvider.IoCConstruct<MvxNavigationService>();
        protected virtual void InitializeFirstChance(IMvxIoCProvider iocProvider) { }
        protected virtual void InitializeLastChance(IMvxIoCProvider iocProvider) { }
        protected abstract IMvxApplication CreateApp(IMvxIoCProvider iocProvider);
    }

    public class MvxAndroidSetup<TApplication> : MvxAndroidSetup where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxApplication CreateApp(IMvxIoCProvider iocProvider) => iocProvider.IoCConstruct<TApplication>();
    }

    /// <summary>
    /// The app's [Application] class derives from MvxAndroidApplication&lt;Setup, App&gt; (a constructor (IntPtr,
    /// JniHandleOwnership) or none). OnCreate runs the setup; the launcher activity runs the app start. A host starts it
    /// with Android.Host.Device.Start(typeof(TheApplication)).
    /// </summary>
    public abstract class MvxAndroidApplication : global::Android.App.Application
    {
        protected MvxAndroidApplication() { }
        protected MvxAndroidApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected abstract MvxAndroidSetup CreateSetup();

        public override void OnCreate()
        {
            base.OnCreate();
            var setup = CreateSetup();
            setup.PlatformInitialize(this);
            setup.Initialize();
        }
    }

    public abstract class MvxAndroidApplication<TMvxAndroidSetup, TApplication> : MvxAndroidApplication
        where TMvxAndroidSetup : MvxAndroidSetup<TApplication>, new()
        where TApplication : class, IMvxApplication, new()
    {
        protected MvxAndroidApplication() { }
        protected MvxAndroidApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected override MvxAndroidSetup CreateSetup() => new TMvxAndroidSetup();
    }
}
