// Stand-in for MvvmCross (core): main-thread dispatching (MvvmCross.Views) and MvvmCross.Base helpers.
using System;
using System.Threading.Tasks;

namespace MvvmCross.Views
{
    public interface IMvxViewDispatcher
    {
        bool IsOnMainThread { get; }
        Task<bool> RequestMainThreadAction(Action action, bool maskExceptions = true);
    }

    public static class MvxMainThreadDispatcher
    {
        // Set by the platform part; with none set, actions run inline on the calling thread.
        public static IMvxViewDispatcher Instance { get; set; }

        public static Task<bool> Run(Action action)
        {
            var dispatcher = Instance;
            if (dispatcher == null || dispatcher.IsOnMainThread)
            {
                action();
                return Task.FromResult(true);
            }
            return dispatcher.RequestMainThreadAction(action);
        }
    }
}

namespace MvvmCross.Base
{
    public static class MvxObjectExtensions
    {
        public static void DisposeIfDisposable(this object thing)
        {
            if (thing is IDisposable disposable)
                disposable.Dispose();
        }
    }
}
