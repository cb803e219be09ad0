// Stand-in for MvvmCross (core): the navigation service (MvvmCross.Navigation) and the view presenter it asks.
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.IoC;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Presenters
{
    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);
        Task<bool> Close(IMvxViewModel viewModel);
    }
}

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel;
        Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>;
        Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default);
    }

    public class MvxNavigationService : IMvxNavigationService
    {
        protected IMvxViewModelLoader ViewModelLoader { get; }
        protected IMvxViewDispatcher ViewDispatcher { get; }
        protected IMvxIoCProvider IocProvider { get; }

        public MvxNavigationService(IMvxViewModelLoader viewModelLoader, IMvxViewDispatcher viewDispatcher, IMvxIoCProvider iocProvider)
        {
            ViewModelLoader = viewModelLoader;
            ViewDispatcher = viewDispatcher;
            IocProvider = iocProvider;
        }

        /// <summary>
        /// Here the presentation bundle and the cancellation token are ignored, and no navigation
        /// events are raised; MvvmCross passes the bundle's values on with the request, honours the
        /// token and raises its navigating and navigated events.
        /// </summary>
        public virtual Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel
        {
            var request = new MvxViewModelRequest(typeof(TViewModel));
            ViewModelLoader.LoadViewModel(request, null);
            return Show(request);
        }

        public virtual Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>
        {
            var request = new MvxViewModelRequest(typeof(TViewModel));
            ViewModelLoader.LoadViewModel(request, param, null);
            return Show(request);
        }

        public virtual Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default)
            => OnMainThread(presenter => presenter.Close(viewModel));

        private Task<bool> Show(MvxViewModelRequest request)
            => OnMainThread(presenter => presenter.Show(request));

        // The presenter is looked up at each call, then asked on the main thread.
        private async Task<bool> OnMainThread(Func<IMvxViewPresenter, Task<bool>> action)
        {
            var presenter = IocProvider.Resolve<IMvxViewPresenter>();
            Task<bool> result = null;
            if (ViewDispatcher == null || ViewDispatcher.IsOnMainThread)
                result = action(presenter);
            else if (!await ViewDispatcher.RequestMainThreadAction(() => result = action(presenter), false))
                return false;
            return await result;
        }
    }
}
