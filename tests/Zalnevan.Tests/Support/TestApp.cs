using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Maui.Media;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using OneSignalSDK.DotNet;
using Zalnevan.Core;
using Zalnevan.Core.Extensions;
using Zalnevan.Core.Interfaces;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels;
using Zalnevan.Core.ViewModels.ParametersModels;

namespace Zalnevan.Tests
{
    /// <summary>
    /// The platform part of the app for tests: fills App with recording services and registers, in
    /// Mvx.IoCProvider, the logger factory, the app's navigation service and a presenter that
    /// records what it shows, so view models can be built and navigated as on the device.
    /// Main-thread work runs inline. Call Start() at the beginning of each test; it also clears
    /// what was recorded before.
    /// </summary>
    public static class TestApp
    {
        public static TestMessageDialog Dialog { get; } = new TestMessageDialog();
        public static TestNavigation Navigation { get; } = new TestNavigation();
        public static TestPresenter Presenter { get; } = new TestPresenter();
        public static TestOneSignalService OneSignalService { get; } = new TestOneSignalService();
        public static TestSocialAccountService SocialAccountService { get; } = new TestSocialAccountService();

        public static void Start()
        {
            Dialog.Reset();
            Navigation.Reset();
            Presenter.Reset();

            App.MessageDialog = Dialog;
            App.NavigationService = Navigation;
            App.SocialAccountService = SocialAccountService;
            App.OneSignalService = OneSignalService;
            App.DeviceInfo = new TestDeviceInfo();

            // A fresh container and inline main-thread work, also after a test that started the app (DroidApp).
            var ioc = Mvx.IoCProvider = new MvxIoCContainer();
            MvxMainThreadDispatcher.Instance = null;
            ioc.RegisterSingleton<ILoggerFactory>(NullLoggerFactory.Instance);
            ioc.RegisterSingleton<IMvxViewPresenter>(Presenter);
            ioc.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader(ioc));
            ioc.RegisterSingleton<IMvxNavigationService>(new ZalnevanNavigationService(ioc.Resolve<IMvxViewModelLoader>(), null, ioc));
        }

        public static IMvxNavigationService NavigationService => Mvx.IoCProvider.Resolve<IMvxNavigationService>();

        /// <summary>
        /// Navigates to the view model as the app does (Prepare with the parameter, then shown and
        /// appeared) and returns it.
        /// </summary>
        public static async Task<TViewModel> Show<TViewModel>(EmptyParameters parameter = null) where TViewModel : BaseViewModel
        {
            await NavigationService.Navigate<TViewModel, EmptyParameters>(parameter ?? new EmptyParameters());
            return (TViewModel)Presenter.Shown.Last(x => x is TViewModel);
        }

        /// <summary>
        /// Waits until the condition holds (the app does much of its work in the background) and
        /// fails the test after the timeout.
        /// </summary>
        public static async Task Until(Func<bool> condition, string what, int timeoutMs = 15000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    throw new TimeoutException("Waited in vain for " + what);
                }
                await Task.Delay(50);
            }
        }
    }

    /// <summary>
    /// Records the text of every dialog. A question is answered with its affirmative button; that
    /// action and a message's OK action run at once, as if tapped.
    /// </summary>
    public class TestMessageDialog : IMessageDialog
    {
        private readonly List<string> _texts = new List<string>();

        public List<string> Texts { get { lock (_texts) return _texts.ToList(); } }

        public void Reset()
        {
            lock (_texts) _texts.Clear();
        }

        private void Add(string text)
        {
            lock (_texts) _texts.Add(text);
        }

        public void MakeToast(string text) => Add(text);

        public void SendAlert(string message) => Add(message);

        public void SendMessage(string message, string title = null) => Add(message);

        public void SendMessage(string title, string message, Action okAction)
        {
            Add(message);
            okAction?.Invoke();
        }

        public void AskQuestion(string question, string buttonAfirmative, string buttonNegative, Action positiveAction, Action negativeAction = null, string title = null)
        {
            Add(question);
            positiveAction?.Invoke();
        }

        public void AskQuestionReverse(string question, string buttonAfirmative, string buttonNegative, Action positiveAction, Action negativeAction, string title = null)
            => AskQuestion(question, buttonAfirmative, buttonNegative, positiveAction, negativeAction, title);

        public void AskMultipleQuestion(string question, string buttonAfirmative, string buttonNegative, string buttonNeutral, Action positiveAction, Action negativeAction, Action neutralAction, string title = null)
            => AskQuestion(question, buttonAfirmative, buttonNegative, positiveAction, negativeAction, title);
    }

    /// <summary>
    /// Runs main-thread actions inline and records the screen resets and pops by name
    /// ("ShowChannelsViewModelAndClear", "ShowChooseUserViewModelAndClear", "PopToChannelsViewController").
    /// </summary>
    public class TestNavigation : INavigationService
    {
        private readonly List<string> _calls = new List<string>();

        public List<string> Calls { get { lock (_calls) return _calls.ToList(); } }

        public void Reset()
        {
            lock (_calls) _calls.Clear();
        }

        private void Record(string call)
        {
            lock (_calls) _calls.Add(call);
        }

        public void ShowChannelsViewModelAndClear(BaseViewModel currentViewModel) => Record(nameof(ShowChannelsViewModelAndClear));

        public void ShowChooseUserViewModelAndClear(BaseViewModel currentViewModel) => Record(nameof(ShowChooseUserViewModelAndClear));

        public void PopToChannelsViewController(BaseViewModel currentViewModel) => Record(nameof(PopToChannelsViewController));

        public void RunOnMainThread(Action action) => action?.Invoke();

        public void RunOnMainThreadControlled(Action action) => action?.Invoke();

        public Task<bool> EnsureCurrentController() => Task.FromResult(true);
    }

    /// <summary>
    /// Shows a view model as a view would: it is recorded in Shown and its ViewAppeared runs.
    /// Closing records it in Closed, runs ViewDestroy and lets the screen below appear again.
    /// </summary>
    public class TestPresenter : IMvxViewPresenter
    {
        private readonly List<IMvxViewModel> _shown = new List<IMvxViewModel>();
        private readonly List<IMvxViewModel> _closed = new List<IMvxViewModel>();
        private readonly List<IMvxViewModel> _stack = new List<IMvxViewModel>();

        public List<IMvxViewModel> Shown { get { lock (_shown) return _shown.ToList(); } }
        public List<IMvxViewModel> Closed { get { lock (_shown) return _closed.ToList(); } }

        public void Reset()
        {
            lock (_shown)
            {
                _shown.Clear();
                _closed.Clear();
                _stack.Clear();
            }
        }

        public Task<bool> Show(MvxViewModelRequest request)
        {
            var viewModel = request.ViewModelInstance;
            lock (_shown)
            {
                _shown.Add(viewModel);
                _stack.Add(viewModel);
            }
            viewModel.ViewAppeared();
            return Task.FromResult(true);
        }

        public Task<bool> Close(IMvxViewModel viewModel)
        {
            IMvxViewModel below;
            lock (_shown)
            {
                _closed.Add(viewModel);
                var wasTop = _stack.LastOrDefault() == viewModel;
                _stack.Remove(viewModel);
                below = wasTop ? _stack.LastOrDefault() : null;
            }
            viewModel.ViewDestroy();
            below?.ViewAppeared();
            return Task.FromResult(true);
        }
    }

    /// <summary>Password accounts: a silent refresh always succeeds.</summary>
    public class TestSocialAccountService : ISocialAccountService
    {
        public Task<bool> RefreshLogin() => Task.FromResult(true);

        public Task<bool> FinishOffSocialAccount() => Task.FromResult(true);

        public void ResetSocialType(char type) { }
    }

    /// <summary>The OneSignal stand-in's device id and tags; a notification is not shown.</summary>
    public class TestOneSignalService : IOneSignalService
    {
        public string GetOneSignalId() => OneSignal.User.OneSignalId;

        public IDictionary<string, string> GetTags() => OneSignal.User.GetTags();

        public void ShowNotification(string title, string text, string channel) { }
    }

    internal class TestDeviceInfo : IDeviceInfo
    {
        public string AppVersion() => "1.0 (1)";
        public string OSVersion() => "Test";
        public string DeviceName() => "Test device";
        public string Locale() => "en-US";
        public int PlatformVersion() => (int)Enums.DeviceInfo.DEVICE_PLATFORM.Android;
        public string PlatformText() => "ANDROID";
        public bool AppRunning() => true;
    }
}
