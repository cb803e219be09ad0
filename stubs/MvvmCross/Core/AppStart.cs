// Stand-in for MvvmCross (core): the application and its app start (MvvmCross.ViewModels).
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    public interface IMvxApplication
    {
        void Initialize();
    }

    public interface IMvxAppStart
    {
        bool IsStarted { get; }
        void Start(object hint = null);
        Task StartAsync(object hint = null);
    }

    public class MvxApplication : IMvxApplication
    {
        public virtual void Initialize() { }

        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
            => Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxAppStart, MvxAppStart<TViewModel>>();

        protected void RegisterCustomAppStart<TMvxAppStart>() where TMvxAppStart : class, IMvxAppStart
            => Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxAppStart, TMvxAppStart>();
    }

    public abstract class MvxAppStart : IMvxAppStart
    {
        protected MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            Application = application;
            NavigationService = navigationService;
        }

        protected IMvxApplication Application { get; }
        protected IMvxNavigationService NavigationService { get; }
        public bool IsStarted { get; private set; }

        // Not waited for; a failure is thrown on the thread that started it (the main thread), as an unhandled error of the app.
        public void Start(object hint = null)
        {
            var context = SynchronizationContext.Current ?? new SynchronizationContext();
            StartAsync(hint).ContinueWith(t =>
            {
                var error = t.Exception.GetBaseException();
                context.Post(_ => ExceptionDispatchInfo.Capture(error).Throw(), null);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Each call sets IsStarted and navigates again, unlike MvvmCross, whose app start does
        /// nothing once it has started.
        /// </summary>
        public async Task StartAsync(object hint = null)
        {
            IsStarted = true;
            await NavigateToFirstViewModel(hint);
        }

        protected abstract Task NavigateToFirstViewModel(object hint = null);
    }

    public class MvxAppStart<TViewModel> : MvxAppStart where TViewModel : IMvxViewModel
    {
        public MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService) : base(application, navigationService) { }

        protected override Task NavigateToFirstViewModel(object hint = null) => NavigationService.Navigate<TViewModel>();
    }
}
