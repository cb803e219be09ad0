// Stand-in for MvvmCross's Android views: MvxActivity (with its view model's lifecycle), the view presenter that shows XViewModel as the activity XView, the main-thread dispatcher on the device's looper.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android.Views
{
    public class MvxActivity : Activity, IMvxBindingContextOwner, IMvxLayoutInflaterHolder
    {
        private IMvxViewModel _viewModel;

        public MvxActivity()
        {
            BindingContext = new MvxAndroidBindingContext(this, this);
        }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                DataContext = value;
            }
        }

        // The view model this activity shows: the one the navigation prepared for it, else a new one built as navigation builds them.
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Here savedInstanceState plays no part in finding the view model; MvvmCross passes it
            // to its view model loader so saved state can be restored.
            if (ViewModel == null)
                ViewModel = Presenters.MvxAndroidViewPresenter.TakeViewModel(Intent) ?? LoadViewModel();
            ViewModel?.ViewCreated();
        }

        protected override void OnStart()
        {
            base.OnStart();
            ViewModel?.ViewAppearing();
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel?.ViewAppeared();
        }

        protected override void OnPause()
        {
            ViewModel?.ViewDisappearing();
            base.OnPause();
        }

        protected override void OnStop()
        {
            ViewModel?.ViewDisappeared();
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            ViewModel?.ViewDestroy(IsFinishing);
            base.OnDestroy();
        }

        protected virtual Type ViewModelType => Presenters.MvxAndroidViewPresenter.ViewModelTypeFor(GetType());

        private IMvxViewModel LoadViewModel()
        {
            var type = ViewModelType;
            if (type == null) return null;
            var ioc = Mvx.IoCProvider;
            var loader = ioc.TryResolve<IMvxViewModelLoader>(out var registered) ? registered : new MvxViewModelLoader(ioc);
            return loader.LoadViewModel(new MvxViewModelRequest(type), null);
        }
    }

    public class MvxActivity<TViewModel> : MvxActivity where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        protected override Type ViewModelType => typeof(TViewModel);
    }

    // Runs actions on the device's main thread.
    public class MvxAndroidViewDispatcher : IMvxViewDispatcher
    {
        public bool IsOnMainThread => Looper.MyLooper() == Looper.MainLooper;

        public Task<bool> RequestMainThreadAction(Action action, bool maskExceptions = true)
        {
            if (IsOnMainThread)
            {
                Run(action, maskExceptions, null);
                return Task.FromResult(true);
            }
            var done = new TaskCompletionSource<bool>();
            global::Android.App.Application.SynchronizationContext.Post(_ => Run(action, maskExceptions, done), null);
            return done.Task;
        }

        private static void Run(Action action, bool maskExceptions, TaskCompletionSource<bool> done)
        {
            try
            {
                action();
                done?.SetResult(true);
            }
            catch (Exception e) when (maskExceptions || done != null)
            {
                if (maskExceptions) done?.SetResult(false);
                else done.SetException(e);
            }
        }
    }
}

namespace MvvmCross.Platforms.Android.Presenters
{
    // Shows XViewModel as the activity named XView (any namespace of the loaded assemblies), handing it the view model.
    public class MvxAndroidViewPresenter : IMvxViewPresenter
    {
        private const string ViewModelKey = "MvvmCross.ViewModelKey";
        private static readonly ConcurrentDictionary<string, IMvxViewModel> Pending = new ConcurrentDictionary<string, IMvxViewModel>();

        public Task<bool> Show(MvxViewModelRequest request)
        {
            var viewType = ViewTypeFor(request.ViewModelType)
                ?? throw new KeyNotFoundException("Could not find view for " + request.ViewModelType);
            var top = global::Android.Host.Device.Activities.LastOrDefault();
            var intent = new Intent(top ?? global::Android.App.Application.Context, viewType);
            if (top == null) intent.AddFlags(ActivityFlags.NewTask);
            if (request.ViewModelInstance != null)
            {
                var key = Guid.NewGuid().ToString();
                Pending[key] = request.ViewModelInstance;
                intent.PutExtra(ViewModelKey, key);
            }
            (top ?? global::Android.App.Application.Context).StartActivity(intent);
            return Task.FromResult(true);
        }

        public Task<bool> Close(IMvxViewModel viewModel)
        {
            var activity = global::Android.Host.Device.Activities.OfType<Views.MvxActivity>().LastOrDefault(a => a.ViewModel == viewModel);
            activity?.Finish();
            return Task.FromResult(activity != null);
        }

        internal static IMvxViewModel TakeViewModel(Intent intent)
        {
            var key = intent?.GetStringExtra(ViewModelKey);
            return key != null && Pending.TryRemove(key, out var viewModel) ? viewModel : null;
        }

        /// <summary>
        /// Views are found by name alone here (XViewModel to XView); MvvmCross first maps each view
        /// to the view model given by its generic argument, as in MvxActivity&lt;TViewModel&gt;,
        /// and falls back to the name.
        /// </summary>
        internal static Type ViewTypeFor(Type viewModelType)
        {
            var name = viewModelType.Name.EndsWith("ViewModel") ? viewModelType.Name.Substring(0, viewModelType.Name.Length - "ViewModel".Length) + "View" : null;
            return name == null ? null : Types().FirstOrDefault(t => t.Name == name && typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract);
        }

        internal static Type ViewModelTypeFor(Type viewType)
        {
            var name = viewType.Name.EndsWith("View") ? viewType.Name + "Model" : null;
            return name == null ? null : Types().FirstOrDefault(t => t.Name == name && typeof(IMvxViewModel).IsAssignableFrom(t) && !t.IsAbstract);
        }

        private static IEnumerable<Type> Types() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a =>
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        });
    }
}
