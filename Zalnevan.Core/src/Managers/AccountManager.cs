/*
 * Keeps the signed-in account and at most one secondary account, and handles login, signup,
 * relogin, enrollment, license checks, account switching and logout. Accounts are saved as one
 * JSON set in secure storage through the nested SecureStorageManager. The last-used account Guid
 * is stored separately and decides which saved account becomes current at startup.
 * StartAccountIfLogged loads the accounts, then RetryLogin and ShortEnrollment call each other
 * with a shrinking retry count until enrollment finishes or an error alert clears everything.
 * After enrollment a one-shot timer re-runs relogin and the license check every 30 minutes, or
 * every 2 seconds while offline or after a failed relogin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Zalnevan.Core.Caches;
using Zalnevan.Core.Connectors;
using static Zalnevan.Core.Enums;
using Zalnevan.Core.Exceptions;
using Zalnevan.Core.Extensions;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.JSONConverters;
using Zalnevan.Core.Models;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Timer = System.Timers.Timer;

namespace Zalnevan.Core.Managers
{
    public class AccountManager
    {
        /// <summary>
        /// Instance handed out by SharedInstance; it is created on the first call and reused for
        /// every later call.
        /// </summary>
        private static AccountManager _instance;
        /// <summary>
        /// Active account; every login, enrollment, license and cache operation works on it, and
        /// FinishOffCurrentAccount sets it back to null.
        /// </summary>
        private ZalnevanAccount _currentAccount;
        /// <summary>
        /// The other stored account, offered as the account to switch to after logout;
        /// ChangeCurrentAccount moves the old current account into this slot.
        /// </summary>
        private ZalnevanAccount _secondaryAccount;
        /// <summary>
        /// One timer shared by both license-check schedules; because AutoReset is false it fires
        /// once and must be re-armed after each tick.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Stops StartAccountIfLogged from starting a second restore while one is still running;
        /// every path that ends enrollment or shows an error sets it back to false.
        /// </summary>
        private bool _initializing;

        public static AccountManager SharedInstance()
        {
            if (_instance == null)
            {
                _instance = new();
            }
            return _instance;
        }

        public AccountManager()
        {
        }

        public bool UserIsLogged()
        {
            // A current account that is not logged in counts as not logged.
            return _currentAccount != null && _currentAccount.isAccountLogged();
        }

        public bool HasUserStored()
        {
            // Checks only the persisted last-used Guid, so it can be true before the accounts have
            // been loaded into memory.
            return !string.IsNullOrWhiteSpace(StoredValuesHelper.GetLastAccountUsed());
        }

        public bool UserIsEnrolled()
        {
            // Enrolled needs both flags; ShortEnrollment sets the enrolled flag through
            // FinishEnrollment and StopCurrentAccount clears it.
            return _currentAccount != null && _currentAccount.isAccountLogged() && _currentAccount.isAccountEnrolled();
        }

        public ZalnevanAccount CurrentAccount()
        {
            return _currentAccount;
        }

        public ZalnevanAccount SecondaryAccount()
        {
            return _secondaryAccount;
        }

        public bool IsPartnerCyvemex()
        {
            // Without a current account the answer is false; otherwise the result is whether the
            // partner ids saved for that account contain 21.
            if(_currentAccount != null)
            {
                var ids = StoredValuesHelper.GetPartnersIds(_currentAccount);
                if(ids != null && ids.Count > 0)
                {
                    return ids.Contains(21);
                }
            }
            return false;
        }

        public List<string> GetUsersGuids()
        {
            // The current Guid comes first and the secondary second, and null or empty Guids are
            // skipped, so the list holds zero, one or two entries.
            var guids = new List<string>();
            if (_currentAccount != null && !string.IsNullOrEmpty(_currentAccount.Guid))
            {
                guids.Add(_currentAccount.Guid);
            }
            if (_secondaryAccount != null && !string.IsNullOrEmpty( _secondaryAccount.Guid))
            {
                guids.Add(_secondaryAccount.Guid);
            }
            return guids;
        }

        public bool CanAddGoogleAccount()
        {
            // Each provider may appear at most once across the two account slots: a Google account
            // in either slot blocks adding another one.
            if(_currentAccount != null && _currentAccount.IsGoogleAccount())
            {
                return false;
            }
            if (_secondaryAccount != null && _secondaryAccount.IsGoogleAccount())
            {
                return false;
            }
            return true;
        }

        public bool CanAddMicrosoftAccount()
        {
            // Same one-per-provider rule as CanAddGoogleAccount, applied to Microsoft accounts.
            if (_currentAccount != null && _currentAccount.IsMicrosoftAccount())
            {
                return false;
            }
            if (_secondaryAccount != null && _secondaryAccount.IsMicrosoftAccount())
            {
                return false;
            }
            return true;
        }

        public bool CanAddAppleAccount()
        {
            // Same one-per-provider rule, applied to Apple accounts.
            if (_currentAccount != null && _currentAccount.IsAppleAccount())
            {
                return false;
            }
            if (_secondaryAccount != null && _secondaryAccount.IsAppleAccount())
            {
                return false;
            }
            return true;
        }

        public Task RefreshSocialLogin(string socialLogin)
        {
            // Needs a current account; the refreshed token is saved right away, and StoreAccount
            // merges it into the stored entry with the same Guid.
            _currentAccount.RefreshSocialToken(socialLogin);
            return SecureStorageManager.StoreAccount(_currentAccount);
        }

        public async Task StartAccountIfLogged()
        {
            // A call made while a restore is already running returns at once and does nothing.
            if (!_initializing)
            {
                // The flag is set before the await so that a call made during the load is ignored.
                if (_currentAccount == null)
                {
                    _initializing = true;
                    await RetriveSavedAccounts();
                }

                // A logged but not enrolled account still needs the relogin and enrollment steps;
                // an account that is already enrolled, or not logged, only clears the flag.
                if (_currentAccount != null && _currentAccount.isAccountLogged() && !_currentAccount.isAccountEnrolled())
                {
                    _initializing = true;
                    await RetryLogin();
                }
                else if (_currentAccount == null)
                {
                    _initializing = false;
                    // No account could be restored even though one was expected, so the user is
                    // shown an error and all stored accounts are cleared.
                    InformUserErrorAndClear(TranslationManager.Translate("login.invalidCredentials"));
                }
                else
                {
                    _initializing = false;
                }
            }
        }

        public async Task RetryLogin(int numberOfRetry = 10)
        {
            // Each call uses up one retry before doing any work. With the default 10 the first
            // attempt runs with 9, and a call made with 1 goes straight to the server error.
            numberOfRetry -= 1;
            if (numberOfRetry > 0)
            {
                if(_currentAccount == null)
                {
                    await RetriveSavedAccounts();
                }

                if (_currentAccount != null)
                {
                    await App.AwaitInternet();
                    // 0 means the token refresh and relogin worked, 1 means the server returned a
                    // different account, and 2 means any other failure.
                    var relogin = await ReloginCurrentAccount();

                    if (relogin == 0)
                    {
                        // ShortEnrollment gets the already lowered count and, if it fails, passes
                        // the same count back here, so each full round uses one retry.
                        await ShortEnrollment(numberOfRetry);
                    }
                    else if (relogin == 1)
                    {
                        _initializing = false;
                        InformUserErrorAndClear(TranslationManager.Translate("login.invalidCredentials"));
                    }
                    else
                    {
                        // A network or other failure uses two retries per round: 9 is passed here
                        // as 8 and lowered again to 7 at the top of the method.
                        await RetryLogin(numberOfRetry - 1);
                    }
                }
                else
                {
                    _initializing = false;
                    InformUserErrorAndClear(TranslationManager.Translate("server.error"));
                }
            }
            else
            {
                _initializing = false;
                InformUserErrorAndClear(TranslationManager.Translate("server.error"));
            }
        }

        private async Task ShortEnrollment(int retry = 8)
        {
            bool willRetry = false;
            // When the count has reached zero the enrollment ends with the invalid credentials
            // alert, which also clears all accounts.
            if (retry > 0)
            {
                try
                {
                    // The steps run in a fixed order (error reporting user, license, school data,
                    // Firebase), each waiting for an internet connection first; the first failure
                    // stops the chain and asks for a retry.
                    if (_currentAccount != null && _currentAccount.isAccountLogged())
                    {
                        await App.AwaitInternet();
                        SentryManager.SetCurrentUser(_currentAccount);

                        await App.AwaitInternet();
                        if (await CheckUserLicense(_currentAccount))
                        {
                            await App.AwaitInternet();
                            if (await RefreshSchoolDataCache(_currentAccount))
                            {
                                await App.AwaitInternet();
                                // Here a null result from StartInstanceForUser counts as success,
                                // and any other value sends the flow back to RetryLogin.
                                if (await FirebaseManager.StartInstanceForUser(_currentAccount) == null)
                                {
                                    ViewModels.SettingsViewModel.ConfigureNotificationSubscriptions(StoredValuesHelper.GetNotificationsEnabled());
                                    // The account is marked enrolled only after all earlier steps
                                    // worked, so UserIsEnrolled stays false while enrollment is
                                    // still in progress.
                                    _currentAccount.FinishEnrollment();

                                    // The enrolled event is raised on the main thread because it
                                    // reaches the channels view model.
                                    App.NavigationService.RunOnMainThread(() =>
                                    {
                                        App.ChannelsViewModel?.RaiseUserIsEnrolled();
                                    });
                                    _initializing = false;
                                    // Enrollment starts the 30-minute license timer; the timer is
                                    // only re-armed if it is not already running.
                                    SetResetCheckLicenseTimer();
                                }
                                else
                                {
                                    willRetry = true;
                                }
                            }
                            else
                            {
                                willRetry = true;
                            }
                        }
                        else
                        {
                            willRetry = true;
                        }
                    }
                    else
                    {
                        willRetry = true;
                    }
                }
                catch (Exception e)
                {
                    SentryManager.CaptureException(e);
                    // An exception in any step is reported and treated like a failed step, so it
                    // leads to a new relogin attempt.
                    willRetry = true;
                }
            }
            else
            {
                _initializing = false;
                InformUserErrorAndClear(TranslationManager.Translate("login.invalidCredentials"));
            }

            if (willRetry)
            {
                // Retrying goes back through RetryLogin, which lowers the count again and
                // refreshes the login first.
                await RetryLogin(retry);
            }
        }

        public async Task StopCurrentAccount()
        {
            // Makes the account inactive but keeps it stored: Firebase is ended, the enrolled flag
            // is reset and the member and student caches are reset.
            if (_currentAccount != null && _currentAccount.isAccountLogged())
            {
                await FirebaseManager.EndInstanceUser();
                _currentAccount.ResetEnrollment();
                MembersCache.ResetCurrentCache();
                StudentCache.ResetCurrentCache();
            }
        }

        public async Task FinishOffCurrentAccount()
        {
            // Unlike StopCurrentAccount, this also signs out of the social provider, forgets the
            // last-used Guid and removes the account and its data from the device.
            if (_currentAccount != null && _currentAccount.isAccountLogged())
            {
                await App.SocialAccountService.FinishOffSocialAccount();
                await FirebaseManager.EndInstanceUser();
                StoredValuesHelper.DeleteLastAccountUsed();
                await FinishOffAccount(_currentAccount);
                // Cleared only after the removal finishes; the secondary account is left as it is
                // so that a caller can still switch to it.
                _currentAccount = null;
            }
        }

        private Task FinishOffAccount(ZalnevanAccount account)
        {
            // Removes everything kept for one account: both caches, its sandbox flag, its chat
            // tag, and its entry in secure storage, matched by Guid.
            MembersCache.DeleteCacheForUser(account);
            StudentCache.DeleteCacheForUser(account);
            StoredValuesHelper.DeleteUserIsSandbox(account);
            OneSignalManager.DeleteUserChatTag(account.Guid);
            return SecureStorageManager.RemoveAccount(account);
        }

        private void InformUserErrorAndClear(string message)
        {
            // Runs on a background task and is not awaited, so callers continue right away while
            // all accounts are cleared before the alert appears.
            Task.Run(async () =>
            {
                await ClearAccounts();
                App.NavigationService.RunOnMainThread(() =>
                {
                    // The alert is shown on the main thread; closing it sends the user to the
                    // profile chooser.
                    App.MessageDialog.SendMessage(TranslationManager.Translate("alert"),message, () =>
                    {
                        App.CurrentViewModel.CloseViewModelAndShowChooseUserProfile();
                    });
                });
            });
        }

        private async Task RetriveSavedAccounts(Action success = null)
        {
            // Accounts found in the older plain storage are first copied into secure storage, and
            // that storage entry is then removed even if reading it failed.
            var jsonAccounts = StoredValuesHelper.GetAccountStorage();
            if (!string.IsNullOrEmpty(jsonAccounts))
            {
                try
                {
                    var list = JsonConvert.DeserializeObject<List<ZalnevanAccount>>(jsonAccounts);
                    foreach (var account in list)
                    {
                        await SecureStorageManager.StoreAccount(account);
                    }
                }
                catch (Exception e)
                {
                    SentryManager.CaptureException(e);
                }
                StoredValuesHelper.RemoveAccountStorage();
            }

            // The Guid of the last account used decides which stored account is current and which
            // is secondary.
            var accounts = await SecureStorageManager.GetSavedAccounts();
            var idLastAccount = StoredValuesHelper.GetLastAccountUsed();
            if (accounts != null && accounts.Any())
            {
                var firstAccount = accounts.First();
                ZalnevanAccount secondAccount = null;
                // Only the first and last accounts in enumeration order are used, so at most two
                // stored accounts take part.
                if (accounts.Count > 1)
                {
                    secondAccount = accounts.Last();
                }

                // With no last-used Guid saved, the first account becomes current and its Guid is
                // saved so that later starts pick the same one.
                if (string.IsNullOrWhiteSpace(idLastAccount))
                {
                    _currentAccount = firstAccount;
                    StoredValuesHelper.SaveCurrentAccount(_currentAccount.Guid);
                    _secondaryAccount = secondAccount;
                }
                else if (idLastAccount.Equals(firstAccount.Guid))
                {
                    _currentAccount = firstAccount;
                    _secondaryAccount = secondAccount;
                }
                else
                {
                    // Any last-used Guid that does not match the first account makes the last
                    // account current; with a single stored account the current slot is left null.
                    _currentAccount = secondAccount;
                    _secondaryAccount = firstAccount;
                }
            }
            // The optional callback runs after the slots are set, including when nothing was
            // stored.
            success?.Invoke();
        }

        public void LoginUser(string email, string password, string idToken, UserProfileType type, Action success, Action<string> fail, Action invalidVersion)
        {
            // The connector keeps the credentials; the request runs on a background task and the
            // method returns before it finishes.
            WSConnector dataConnector = new(email, password, type, idToken);
            Task.Run(async () =>
            {
                var (_account,response) = await dataConnector.LoginUser();

                if(response == WSConnectorResult.SUCCESS)
                {
                    // The account is stored before it becomes current, so a restart after this
                    // point can find it again.
                    await SecureStorageManager.StoreAccount(_account);
                    await ChangeCurrentAccount(_account, success);
                }
                else if(response == WSConnectorResult.INVALID_VERSION)
                {
                    // Each result is reported through exactly one of the three callbacks, always
                    // on the main thread.
                    App.NavigationService.RunOnMainThread(invalidVersion);
                }
                else
                {
                    App.NavigationService.RunOnMainThread(() =>
                    {
                        fail.Invoke(response.GetString());
                    });
                }
            });



        }

        public async Task<int> ReloginCurrentAccount()
        {
            try
            {
                // The social provider token is refreshed first; if that returns false, no server
                // login is attempted and the result is 2.
                var resultLogin = await Task.Run(App.SocialAccountService.RefreshLogin);
                if (resultLogin)
                {
                    WSConnector dataConnector = new(_currentAccount);
                    var (newAccount, _) = await dataConnector.LoginUser();
                    // 0 is returned only when the server gives back the same account; its new
                    // Firebase and id tokens are copied into the in-memory account and saved.
                    if (newAccount != null && _currentAccount.IsSameAccount(newAccount))
                    {
                        _currentAccount.RefreshTokens(newAccount.FirebaseToken, newAccount.IdToken);
                        await SecureStorageManager.StoreAccount(newAccount);
                        return 0;
                    }
                    else if (newAccount != null)
                    {
                        // A different account from the server means the stored credentials no
                        // longer belong to this user, so 1 is returned and callers treat it as
                        // invalid credentials.
                        return 1;
                    }
                }
            }
            catch (Exception e)
            {
                SentryManager.CaptureException(e);
            }
            // A false social refresh, an empty server reply and any exception all end up here as
            // 2, which callers handle as retry later.
            return 2;
        }

        public void SignupUser(String name, String surname, String email, String password, UserProfileType type, Action success, Action<string> fail, Action invalidVersion)
        {
            try
            {
                WSConnector dataConnector = new();
                Task.Run(async () =>
                {
                    var (account, response) = await dataConnector.SignupUser(name, surname, email, password, type);
                    // Success needs both a success result and a non-null account; anything else,
                    // apart from an invalid version, goes to fail.
                    if (response == WSConnectorResult.SUCCESS && account != null)
                    {
                        await SecureStorageManager.StoreAccount(account);
                        await ChangeCurrentAccount(account, success);
                    }
                    else if (response == WSConnectorResult.INVALID_VERSION)
                    {
                        App.NavigationService.RunOnMainThread(invalidVersion);
                    }
                    else
                    {
                        App.NavigationService.RunOnMainThread(() =>
                        {
                            fail.Invoke(response.GetString());
                        });
                    }
                }).ContinueWith(task =>
                {
                    SentryManager.CaptureException(task.Exception.InnerException);
                    App.NavigationService.RunOnMainThread(() => fail.Invoke(WSConnectorResult.EXCEPTION.GetString()));
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception e)
            {
                SentryManager.CaptureException(e);
                fail.Invoke(WSConnectorResult.EXCEPTION.GetString());
            }
        }

        public void ForgotPassword(String email, UserProfile userProfile, Action success, Action<string> fail)
        {
            Task.Run(async () =>
            {
                try
                {
                    WSConnector dataConnector = new();
                    // The profile's Type decides which kind of account the reset request is for.
                    var result = await dataConnector.ForgotPassword(email, userProfile.Type);

                    if (result == WSConnectorResult.SUCCESS)
                    {
                        App.NavigationService.RunOnMainThread(success);
                        return;
                    }
                    App.NavigationService.RunOnMainThread(() => fail.Invoke(result.GetString()));
                }
                catch (Exception e)
                {
                    // Exceptions are wrapped in an AccountException before they are turned into a
                    // readable message for fail.
                    App.NavigationService.RunOnMainThread(() => fail.Invoke(ErrorManager.GetErrorDescriptionFromException(new AccountException("Forgot password error", e))));
                }
            });
        }

        private void StopCheckLicenseTimer()
        {
            // Stopping keeps the timer object, so the SetReset methods can start it again later.
            _timer?.Stop();
        }

        private void SetResetCheckLicenseTimer()
        {
            // The timer is created with the handler attached once; later calls only restart it
            // when it is stopped, so a running countdown is never shortened or lengthened.
            if (_timer == null)
            {
                _timer = new()
                {
                    Interval = 1.8e+6 // every 30 minutes
                };
                _timer.Elapsed += TimerCheckLicense;
                _timer.AutoReset = false;
                _timer.Start();
            }
            else if (_timer.Enabled == false)
            {
                // 1.8e+6 milliseconds is 1,800,000 ms, which is 30 minutes; the interval is set
                // again because the offline schedule may have changed it to 2000.
                _timer.Interval = 1.8e+6;
                _timer.Start();
            }
        }

        private void SetResetCheckLicenseNoInternetTimer()
        {
            if (_timer == null)
            {
                // Same timer as SetResetCheckLicenseTimer, but on a 2000 ms interval so a check is
                // retried two seconds after no connection or a failed relogin.
                _timer = new()
                {
                    Interval = 2000
                };
                _timer.Elapsed += TimerCheckLicense;
                _timer.AutoReset = false;
                _timer.Start();
            }
            else if (_timer.Enabled == false)
            {
                _timer.Interval = 2000;
                _timer.Start();
            }
        }

        private async Task<bool> CheckUserLicense(ZalnevanAccount account)
        {
            try
            {
                // When no logged account is given the check is skipped and true is returned, so
                // the enrollment chain goes on.
                if (account != null && account.isAccountLogged())
                {
                    WSConnector dataConnector = new(account);
                    var result = await dataConnector.CheckLicense();
                    return result.IsSuccess();
                }
            }
            catch (Exception e)
            {
                // An exception shows an error dialog and counts as a failed license, which makes
                // ShortEnrollment retry.
                App.MessageDialog.SendMessage(ErrorManager.GetErrorDescriptionFromException(e),null);
                return false;
            }
            return true;
        }

        private void TimerCheckLicense(object sender, EventArgs e)
        {
            Task.Run(async () =>
            {
                // The handler does its work on a background task; each branch arms the timer
                // again, except an invalid login, which clears the accounts instead.
                if (App.InternetConnectionAvailable && _currentAccount != null)
                {
                    var relogin = await ReloginCurrentAccount();
                    // Result 1 means the server returned a different account, so everything is
                    // cleared and the user is sent back to profile selection.
                    if (relogin == 1) // invalid login
                    {
                        InformUserErrorAndClear(TranslationManager.Translate("login.invalidCredentials"));
                    }
                    else if (relogin == 0)
                    {
                        // The 30-minute schedule is re-armed only after a successful relogin and
                        // license check; relogin result 2 leads to the 2-second schedule.
                        await CheckLicenseNow();
                        SetResetCheckLicenseTimer();
                    }
                    else
                    {
                        SetResetCheckLicenseNoInternetTimer();
                    }
                }
                else
                {
                    SetResetCheckLicenseNoInternetTimer();
                }
            });
        }

        public async Task CheckLicenseNow()
        {
            // School data is refreshed only when the license check passes, and both results are
            // ignored here.
            if (await CheckUserLicense(_currentAccount))
            {
                await RefreshSchoolDataCache(_currentAccount);
            }
        }

        public async Task ChangeCurrentAccount(ZalnevanAccount account, Action success, bool relogUser = false)
        {
            if (_currentAccount != null)
            {
                // Choosing the account that is already current only calls success, with no relogin
                // or enrollment.
                if (_currentAccount.Guid == account.Guid)
                {
                    App.NavigationService.RunOnMainThread(success);
                    return;
                }
                else
                {
                    // The old current account becomes secondary before it is stopped, so the user
                    // can switch back later.
                    _secondaryAccount = _currentAccount;
                    await Task.Run(StopCurrentAccount);
                }
            }
            else
            {
                // With no current account there is nothing to demote, so the secondary slot is
                // cleared; after logout this drops the account being switched to from that slot.
                _secondaryAccount = null;
            }

            _currentAccount = account;
            // The new Guid is saved as last used so that RetriveSavedAccounts makes it current on
            // the next start.
            StoredValuesHelper.SaveCurrentAccount(account.Guid);

            if (relogUser)
            {
                // relogUser is used when the account comes from storage and its tokens may be old;
                // a fresh login skips this step.
                var relogin = await ReloginCurrentAccount();
                if (relogin == 1) // invalid login
                {
                    InformUserErrorAndClear(TranslationManager.Translate("login.invalidCredentials"));
                }
                else
                {
                    // success runs before enrollment starts, so the UI moves on while
                    // ShortEnrollment and its retries run in the background.
                    App.NavigationService.RunOnMainThread(success);
                    await Task.Run(async () =>
                    {
                        await ShortEnrollment();
                    });
                }
            }
            else
            {
                App.NavigationService.RunOnMainThread(success);
                await Task.Run(async () =>
                {
                    await ShortEnrollment();
                });
            }
        }

        public async Task LogoutAndAskNextStep(Action continueWithSecondary, Action close, Action<bool> loading)
        {
            if (_currentAccount != null)
            {
                loading.Invoke(true);
                // The current account is removed first; the secondary account is still kept, so
                // the user can be asked whether to switch to it.
                await FinishOffCurrentAccount();
                if (_secondaryAccount != null)
                {
                    App.NavigationService.RunOnMainThread(() =>
                    {
                        App.MessageDialog.AskQuestion(TranslationManager.Translate("change.user.question"),
                        TranslationManager.Translate("yes"), TranslationManager.Translate("no"), () =>
                        {
                            Task.Run(async () =>
                            {
                                // Because the current slot is now null, ChangeCurrentAccount moves
                                // the secondary account into the current slot, clears the
                                // secondary slot and logs in again before enrolling.
                                await ChangeCurrentAccount(_secondaryAccount, () =>
                                {
                                    loading.Invoke(false);
                                    continueWithSecondary.Invoke();
                                }, relogUser: true);
                            });
                        }, () =>
                        {
                            Task.Run(async () =>
                            {
                                // Saying no removes the remaining account as well, then stops the
                                // loading indicator and closes.
                                await ClearAccounts();
                                loading.Invoke(false);
                                close.Invoke();
                            });
                        });
                    });
                }
                else
                {
                    await ClearAccounts();
                    loading.Invoke(false);
                    close.Invoke();
                }
            }
        }

        private async Task<bool> RefreshSchoolDataCache(ZalnevanAccount account)
        {
            // The result reports only whether the school members request worked; an account that
            // is not logged in gives false.
            if (account != null && account.isAccountLogged())
            {
                WSConnector dataConnector = new(account);
                var resultMembers = await dataConnector.GetAllSchoolMembers();
                return resultMembers.IsSuccess();
            }
            return false;
        }

        public async Task ClearAccounts()
        {
            // The timer is stopped first so that a tick cannot start a relogin while accounts are
            // being removed.
            StopCheckLicenseTimer();
            await FinishOffCurrentAccount();
            var accounts = await SecureStorageManager.GetSavedAccounts();
            // Every stored account is removed, including one that is not in either slot, and then
            // all chat tags and the last-used Guid are cleared.
            foreach (var account in accounts)
            {
                await FinishOffAccount(account);
            }
            _secondaryAccount = null;
            OneSignalManager.RemoveAllTags();
            StoredValuesHelper.DeleteLastAccountUsed();
        }

        /**
        * Change user language
        **/
        public void ChangeLanguageUser(String languageCodestring, Action success, Action<string> fail)
        {
            Task.Run(async () =>
            {
                WSConnector dataConnector = new(_currentAccount);
                var responseChangingLanguage = await dataConnector.UserChangeLanguage(languageCodestring);
                // The request uses the current account and runs on a background task; only the
                // callbacks run on the main thread.
                if (responseChangingLanguage.IsSuccess())
                {
                    App.NavigationService.RunOnMainThread(success);
                }
                else
                {
                    var message = responseChangingLanguage.GetString();
                    int intMessage = -1;
                    // The result text is read as an integer: 1, 2 and 0 select the family,
                    // students and teachers titles to put in place of the {{p1}} token before the
                    // text goes to fail.
                    if (int.TryParse(message, out intMessage))
                    {
                        if (intMessage == 1)
                        {
                            message = message.Replace("{{p1}}", PersonalizationTypeHelper.FamilyTitle());
                        }
                        else if (intMessage == 2)
                        {
                            message = message.Replace("{{p1}}", PersonalizationTypeHelper.StudentsTitle());
                        }
                        else if (intMessage == 0)
                        {
                            message = message.Replace("{{p1}}", PersonalizationTypeHelper.TeachersTitle());
                        }
                    }
                    App.NavigationService.RunOnMainThread(() =>
                    {
                        fail.Invoke(message);
                    });
                }
            });
        }

        /// <summary>
        /// All saved accounts are stored as one JSON set under a single secure storage key, so
        /// every change reads the whole set, edits it and writes it back.
        /// </summary>
        private static class SecureStorageManager
        {
            public static async Task<HashSet<ZalnevanAccount>> GetSavedAccounts()
            {
                var jsonAccounts = await SecureStorage.GetAsync("4f250261-87fb-4e55-8cec-f73f18d8ad1a");
                if (!string.IsNullOrWhiteSpace(jsonAccounts))
                {
                    try
                    {
                        var settings = new JsonSerializerSettings();
                        settings.Converters.Add(new ZalnevanAccountJsonConverter());
                        // Reading uses ZalnevanAccountJsonConverter; if the stored text is empty
                        // or cannot be read, an empty set is returned (after an error dialog when
                        // parsing failed).
                        return JsonConvert.DeserializeObject<HashSet<ZalnevanAccount>>(jsonAccounts, settings);
                    }
                    catch (Exception e)
                    {
                        App.MessageDialog.SendMessage(ErrorManager.GetErrorDescriptionFromException(e),null);
                    }
                }
                return new HashSet<ZalnevanAccount>();
            }

            public static async Task RemoveAccount(ZalnevanAccount account)
            {
                var accounts = await GetSavedAccounts();
                // Accounts are matched only by Guid; removing a Guid that is not stored writes the
                // same set back.
                var storeAccounts = accounts.Where(x => !x.Guid.Equals(account.Guid)).ToHashSet();
                await StoreAccounts(storeAccounts);
            }

            public static async Task<bool> StoreAccount(ZalnevanAccount account)
            {
                var accounts = await GetSavedAccounts();
                var existingAccount = false;
                // An existing entry with the same Guid only gets the new Firebase and id tokens,
                // so its other stored fields stay as they were; an unknown Guid is added as a new
                // entry.
                foreach(var acc in accounts.Where(x => x.Guid.Equals(account.Guid)))
                {
                    acc.RefreshTokens(account.FirebaseToken, account.IdToken);
                    existingAccount = true;
                }

                if(!existingAccount)
                {
                    accounts.Add(account);
                }

                await StoreAccounts(accounts);
                return true;
            }

            private static Task StoreAccounts(HashSet<ZalnevanAccount> accounts)
            {
                try
                {
                    // If serialization throws, an error dialog is shown and a completed task is
                    // returned, so callers continue as if the write worked.
                    var strInfoAccount = JsonConvert.SerializeObject(accounts);
                    return SecureStorage.SetAsync("4f250261-87fb-4e55-8cec-f73f18d8ad1a", strInfoAccount);
                }
                catch (Exception e)
                {
                    App.MessageDialog.SendMessage(ErrorManager.GetErrorDescriptionFromException(new AccountException("Store accounts error", e)),null);
                }
                return Task.CompletedTask;
            }
        }
    }
}
