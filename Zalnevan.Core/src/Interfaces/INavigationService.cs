/*
 * Platform navigation to the channel and user-choice screens, given the current view model, plus
 * helpers to run actions on the UI thread.
 */
using System;
using System.Threading.Tasks;
using Zalnevan.Core.ViewModels;

namespace Zalnevan.Core.Interfaces
{
    public interface INavigationService
    {
        void ShowChannelsViewModelAndClear(BaseViewModel currentViewModel);

        void ShowChooseUserViewModelAndClear(BaseViewModel currentViewModel);

        void PopToChannelsViewController(BaseViewModel currentViewModel);

        void RunOnMainThread(Action action);

        void RunOnMainThreadControlled(Action action);

        /// <summary>
        /// Async check that completes with a success flag.
        /// </summary>
        Task<bool> EnsureCurrentController();
    }
}
