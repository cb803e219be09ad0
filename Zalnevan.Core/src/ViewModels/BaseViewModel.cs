/*
 * Shared state and navigation for the screen view models. Each bindable flag setter stores its
 * value and raises PropertyChanged with its own name, even when the value is unchanged, so bound
 * views always refresh. A plain close goes through the injected MvvmCross navigation service,
 * while the clearing variants go through App.NavigationService. ViewAppeared records the instance
 * as App.CurrentViewModel, so that reference follows whichever screen last appeared.
 */
using System;
using System.Threading.Tasks;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels.ParametersModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Zalnevan.Core.ViewModels
{
    /// <summary>
    /// Common base of the screens: navigation, the current account, loading flags, and the close
    /// and reset navigation. A view model becomes App.CurrentViewModel when its view appears.
    /// </summary>
    public abstract class BaseViewModel : MvxViewModel<EmptyParameters>
    {
        private readonly ILoggerFactory _logFactory;
        private bool _isLoading;
        private bool _finishLoading;
        private bool _isUploadingDocument;
        private bool _isDownloadingDocument;
        private string _title;

        protected BaseViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService)
        {
            _logFactory = logFactory;
            NavigationService = navigationService;
        }

        protected IMvxNavigationService NavigationService { get; }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        public bool FinishLoading
        {
            get => _finishLoading;
            set
            {
                _finishLoading = value;
                RaisePropertyChanged(nameof(FinishLoading));
            }
        }

        public bool IsUploadingDocument
        {
            get => _isUploadingDocument;
            set
            {
                _isUploadingDocument = value;
                RaisePropertyChanged(nameof(IsUploadingDocument));
            }
        }

        public bool IsDownloadingDocument
        {
            get => _isDownloadingDocument;
            set
            {
                _isDownloadingDocument = value;
                RaisePropertyChanged(nameof(IsDownloadingDocument));
            }
        }

        /// <summary>
        /// Set by the platform while a download runs; invoking it cancels the download.
        /// </summary>
        public Action CancelDownloadAction { get; set; }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// This reads App.InternetConnectionAvailable on each get and raises no change
        /// notification, so a binding sees a new value only when it reads the property again.
        /// </summary>
        public bool InternetConnectionAvailable => App.InternetConnectionAvailable;

        /// <summary>
        /// MvvmCross requires Prepare for the parameter type. Screens here receive EmptyParameters
        /// and keep nothing from it.
        /// </summary>
        public override void Prepare(EmptyParameters parameter)
        {
        }

        public override void ViewAppeared()
        {
            // The current view model is set after the base handling, and only on appear. Nothing
            // here clears it when the view disappears, so it keeps pointing at this instance until
            // another screen appears.
            base.ViewAppeared();
            App.CurrentViewModel = this;
        }

        public ILoggerFactory GetLoggerFactory()
        {
            return _logFactory;
        }

        public IMvxNavigationService GetNavigationService()
        {
            return NavigationService;
        }

        public ZalnevanAccount CurrentUser()
        {
            // This asks the shared AccountManager on every call, so the result follows account
            // changes instead of being fixed at construction.
            return AccountManager.SharedInstance().CurrentAccount();
        }

        public virtual Task<bool> CloseViewModel()
        {
            // It is virtual so a screen can add its own steps before closing. The bool comes from
            // the navigation service.
            return NavigationService.Close(this);
        }

        /// <summary>
        /// Leaves the channels screen as the only one.
        /// </summary>
        public void CloseViewModelAndShowChannelsView()
        {
            // Unlike CloseViewModel, this goes through App.NavigationService and passes this
            // instance along.
            App.NavigationService.ShowChannelsViewModelAndClear(this);
        }

        /// <summary>
        /// Leaves the profile chooser as the only screen.
        /// </summary>
        public void CloseViewModelAndShowChooseUserProfile()
        {
            App.NavigationService.ShowChooseUserViewModelAndClear(this);
        }
    }
}
