/*
 * Lets the user switch between the current account and one secondary account that AccountManager
 * may hold. Prepare fills Accounts with the current account and, if there is one, the secondary
 * account, and selects the current one. The view reads and changes the selection through
 * IsSelectedAccount and SetSelectedAccount, which compare Guids. Save closes at once when the
 * selection is unchanged; otherwise it checks the connection and starts AccountManager's account
 * switch on a background task. AddAccount opens the profile picker only while a single account is
 * listed.
 */
namespace Zalnevan.Core.ViewModels
{
    using Helpers;
    using Managers;
    using Microsoft.Extensions.Logging;
    using Models;
    using MvvmCross.ViewModels;
    using MvvmCross.Commands;
    using System.Threading.Tasks;
    using MvvmCross.Navigation;
    using System;

    public class ChangeUserViewModel : BaseViewModel
    {
        public MvxObservableCollection<ZalnevanAccount> Accounts { get; private set; }

        /// <summary>
        /// Holds the chosen account's Guid, not the account object, so selection is always compared
        /// by Guid string.
        /// </summary>
        public string SelectedAccount { get; private set; }

        public ChangeUserViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService) : base(logFactory, navigationService)
        {
            this.Accounts = new MvxObservableCollection<ZalnevanAccount>();

            this.SaveCommand = new MvxCommand(Save);
            this.AddNewUserCommand = new MvxCommand(AddAccount);
        }

        public override void Prepare(ViewModels.ParametersModels.EmptyParameters par)
        {
            base.Prepare(par);

            // CurrentAccount must be non-null here, or reading its Guid throws, and the current
            // account always becomes the initial selection.
            this.Accounts.Add(this.CurrentAccount);
            SelectedAccount = CurrentAccount.Guid;

            var account = AccountManager.SharedInstance().SecondaryAccount();

            if (account != null)
            {
                this.Accounts.Add(account);
            }

            this.Title = TranslationManager.Translate("change.user.title");
        }

        public ZalnevanAccount CurrentAccount
        {
            get => CurrentUser();
        }

        public static ZalnevanAccount SecondaryAccount
        {
            get => AccountManager.SharedInstance().SecondaryAccount();
        }

        public bool IsSelectedAccount(ZalnevanAccount account)
        {
            // The static String.Equals returns true when both sides are null and otherwise
            // compares ordinally.
            return String.Equals(account.Guid, SelectedAccount);
        }

        public void SetSelectedAccount(ZalnevanAccount account)
        {
            // Notifies the view only when the Guid actually changes, so tapping the already
            // selected account raises nothing.
            if (!IsSelectedAccount(account))
            {
                SelectedAccount = account.Guid;
                this.RaisePropertyChanged(() => this.SelectedAccount);
            }
        }

        public IMvxCommand SaveCommand { get; private set; }
        public IMvxCommand AddNewUserCommand { get; private set; }

        public void AddAccount()
        {
            // A count above 1 means a secondary account is already listed: with 2 accounts the
            // maximum message is shown, and with 1 the picker opens.
            if (this.Accounts.Count > 1)
            {
                App.MessageDialog.SendMessage(TranslationManager.Translate("accounts.maximum"));
            }
            else
            {
                ShowChooseUserViewProfile();
            }
        }

        public void Save()
        {
            if (string.IsNullOrEmpty(SelectedAccount))
            {
                App.MessageDialog.SendMessage(TranslationManager.Translate("change.user.no.selected"), TranslationManager.Translate("alert"));
                return;
            }

            // Choosing the account already in use needs no switch, so the screen just closes.
            if (this.SelectedAccount.Equals(CurrentAccount.Guid))
            {
                this.CloseViewModel();
                return;
            }

            if (!this.InternetConnectionAvailable)
            {
                ErrorManager.SendNoInternet();
                return;
            }

            // IsLoading is not cleared in this class; the switch callback closes this view and
            // shows the channels view instead.
            this.IsLoading = true;

            // The switch runs on a thread-pool task that is not awaited, so Save returns as soon
            // as the task is started, and it passes SecondaryAccount rather than a lookup by
            // SelectedAccount.
            Task.Run(async () =>
            {
                await AccountManager.SharedInstance().ChangeCurrentAccount(SecondaryAccount, () =>
                {
                    App.CurrentViewModel.CloseViewModelAndShowChannelsView();
                }, true);
            });
        }

        void ShowChooseUserViewProfile()
        {
            // BoolParameters(true) is read by ChooseUserProfileViewModel.Prepare as AlreadyLogged;
            // this screen then closes so only the picker remains.
            this.NavigationService.Navigate<ChooseUserProfileViewModel, ViewModels.ParametersModels.EmptyParameters>(new ViewModels.ParametersModels.BoolParameters(true));
            CloseViewModel();
        }
    }
}
