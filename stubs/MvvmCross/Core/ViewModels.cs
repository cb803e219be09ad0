// Stand-in for MvvmCross (core): MvvmCross.ViewModels (property change, view models, their loading).
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MvvmCross.IoC;
using MvvmCross.Views;

namespace MvvmCross.ViewModels
{
    public class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Task RaisePropertyChanged(string whichProperty = "")
        {
            // Raised on the main thread when a dispatcher is set, else inline.
            var changedArgs = new PropertyChangedEventArgs(whichProperty);
            return MvxMainThreadDispatcher.Run(() => PropertyChanged?.Invoke(this, changedArgs));
        }

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            return RaisePropertyChanged(((MemberExpression)body).Member.Name);
        }
    }

    public interface IMvxBundle
    {
    }

    public class MvxObservableCollection<T> : ObservableCollection<T>
    {
    }

    public interface IMvxViewModel
    {
        Task InitializeTask { get; set; }
        void Prepare();
        Task Initialize();
        void ViewCreated();
        void ViewAppearing();
        void ViewAppeared();
        void ViewDisappearing();
        void ViewDisappeared();
        void ViewDestroy(bool viewFinishing = true);
    }

    public interface IMvxViewModel<in TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public Task InitializeTask { get; set; }
        public virtual void Prepare() { }
        public virtual Task Initialize() => Task.CompletedTask;
        public virtual void ViewCreated() { }
        public virtual void ViewAppearing() { }
        public virtual void ViewAppeared() { }
        public virtual void ViewDisappearing() { }
        public virtual void ViewDisappeared() { }
        public virtual void ViewDestroy(bool viewFinishing = true) { }
    }

    public abstract class MvxViewModel<TParameter> : MvxViewModel, IMvxViewModel<TParameter>
    {
        public abstract void Prepare(TParameter parameter);
    }

    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType) { ViewModelType = viewModelType; }
        public Type ViewModelType { get; set; }
        public IMvxViewModel ViewModelInstance { get; set; }
    }

    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState);
        IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param, IMvxBundle savedState);
    }

    // Builds the view model through IoC, then Prepare, Prepare(parameter) and Initialize (started, not awaited).
    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        private readonly IMvxIoCProvider _iocProvider;

        public MvxViewModelLoader(IMvxIoCProvider iocProvider) { _iocProvider = iocProvider; }

        /// <summary>
        /// The savedState bundle is ignored here, in both loads; MvvmCross uses it to reload the
        /// view model's saved state.
        /// </summary>
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState)
            => Load(request, vm => { });

        public IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param, IMvxBundle savedState)
            => Load(request, vm => ((IMvxViewModel<TParameter>)vm).Prepare(param));

        private IMvxViewModel Load(MvxViewModelRequest request, Action<IMvxViewModel> prepare)
        {
            var viewModel = request.ViewModelInstance ?? (IMvxViewModel)_iocProvider.IoCConstruct(request.ViewModelType);
            request.ViewModelInstance = viewModel;
            viewModel.Prepare();
            prepare(viewModel);
            viewModel.InitializeTask = viewModel.Initialize();
            return viewModel;
        }
    }
}
