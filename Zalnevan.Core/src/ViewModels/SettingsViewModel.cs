/*
 * Builds the settings screen as a list of sections and keeps it in step with language changes and
 * the notification switch. The sections are profile, language, notifications, an iOS-only account
 * deletion for non-teachers, and a push test section that is always last. Prepare must run first:
 * it registers this instance in the IoC container, picks the default language, reads the stored
 * notification preference and then builds the sections, which depend on both. The push test flow
 * resets the OneSignal tags and sends a test push to the current user. When
 * DidReceiveNotificationPush reports that push, the section shows a received row.
 */
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels.ParametersModels;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Core.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        //Private Vars
        private bool _notificationsON;
        /// <summary>
        /// Set when a test push is sent and cleared when it arrives, so only the first push after a
        /// test counts.
        /// </summary>
        private bool _waittingForPush;
        /// <summary>
        /// Row objects are kept so that ReloadTitles and ReloadPushSection can update titles and
        /// switch state in place without rebuilding the sections.
        /// </summary>
        private SettingsItem _profileItem;
        private SettingsItem _languageItem;
        private SettingsItem _notificationsSwitch;
        private SettingsItem _deleteUserItem;
        private SettingsItem _pushTesterItem;
        private SettingsItem _pushReceivedItem;
        private bool _showPickerView;
        private SettingsLanguageItem _currentLanguage;
        private bool _notificationReceived;

        //Variables
        public ObservableCollection<ObservableCollection<SettingsItem>> SettingsItems { get; private set; }
        public ObservableCollection<SettingsLanguageItem> LanguageItems { get; private set; }

        public bool ShowPickerView
        {
            get { return _showPickerView; }
            set
            {
                _showPickerView = value;
                RaisePropertyChanged(nameof(ShowPickerView));
            }
        }

        public SettingsLanguageItem CurrentLanguage
        {
            get { return _currentLanguage; }
            set
            {
                _currentLanguage = value;
                RaisePropertyChanged(nameof(CurrentLanguage));
            }
        }

        public bool NotificationReceived
        {
            get { return _notificationReceived; }
            set
            {
                _notificationReceived = value;
                RaisePropertyChanged(nameof(NotificationReceived));
            }
        }

        /// <summary>
        /// Works as a signal: setting any value only raises the change notification, and the getter
        /// always returns false.
        /// </summary>
        public bool LanguageChanged
        {
            get { return false; }
            set { RaisePropertyChanged(nameof(LanguageChanged)); }
        }

        public SettingsViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService) : base(logFactory, navigationService)
        {
        }

        public override void Prepare()
        {
            base.Prepare();

            // Later resolutions of SettingsViewModel from the container return this instance.
            Mvx.IoCProvider.RegisterSingleton(this);

            ShowPickerView = false;
            // Must run before LoadItems, which reads CurrentLanguage.languageName; SettingsItems
            // must also exist before LoadItems clears it.
            LoadLanguage();
            // Notifications count as on only if the stored preference is enabled and the device
            // can currently receive pushes.
            _notificationsON = StoredValuesHelper.GetNotificationsEnabled() && App.NotificationManager.CanRecievePushNotifications();

            SettingsItems = new ObservableCollection<ObservableCollection<SettingsItem>>();
            LoadItems();
        }

        private int GetPositionLanguageDefault()
        {
            return TranslationManager.GetPositionDefaultLanguage();
        }

        public int GetPositionOfCurrentLanguage()
        {
            return CurrentLanguage.languagePosition;
        }
        public bool GetNotificationsOn()
        {
            return _notificationsON;
        }

        /// <summary>
        /// Stores the choice, adds or removes the OneSignal tags to match it, then shows or hides
        /// the push test rows.
        /// </summary>
        public void SetNotificationsOn(bool notificationsOn)
        {
            _notificationsON = notificationsOn;
            StoredValuesHelper.SetNotificationsEnabled(_notificationsON);
            ConfigureNotificationSubscriptions(_notificationsON);
            ReloadPushSection();
        }

        public void SetCurrentLanguage(SettingsLanguageItem languageItem)
        {
            CurrentLanguage = languageItem;
            ChangeLanguage();
        }

        /// <summary>
        /// Skipped for sandbox users. On success the titles are translated again and
        /// LanguageChanged fires so that bound views can refresh; on failure the server error
        /// message is shown.
        /// </summary>
        public void ChangeLanguage()
        {
            if (!StoredValuesHelper.GetUserIsSandbox(CurrentUser()))
            {
                IsLoading = true;
                TranslationManager.ChangeLanguage(CurrentLanguage.languageCode, () =>
                {
                    IsLoading = false;
                    ReloadTitles();
                    LanguageChanged = true;
                }, () =>
                {
                    IsLoading = false;
                    App.MessageDialog.SendMessage(TranslationManager.Translate("server.error"));
                });
            }
        }

        public void DeleteUser()
        {
            // Two nested confirmations must both be accepted before the deletion request is sent.
            App.MessageDialog.AskQuestion(TranslationManager.Translate("delete.user.first.question"), TranslationManager.Translate("no"), TranslationManager.Translate("yes"), null, () =>
            {
                App.MessageDialog.AskQuestion(TranslationManager.Translate("delete.user.second.question"), TranslationManager.Translate("no"), TranslationManager.Translate("yes"), null, () =>
                {
                    IsLoading = true;
                    // The web service call runs off the UI thread, and its result is shown back on
                    // the main thread.
                    _ = Task.Run(async () =>
                    {
                        WSConnector connector = new WSConnector(CurrentUser());
                        Enums.WSConnectorResult response = await connector.DeleteUserAccount();
                        IsLoading = false;
                        App.NavigationService.RunOnMainThread(() =>
                        {
                            if (response.IsSuccess())
                            {
                                // The callback given with the final message finishes off the
                                // current account in the background and then, on the main thread,
                                // closes the current view model and shows the profile chooser.
                                App.MessageDialog.SendMessage(TranslationManager.Translate("alert"), TranslationManager.Translate("delete.user.final"), () =>
                                {
                                    _ = Task.Run(async () =>
                                    {
                                        await AccountManager.SharedInstance().FinishOffCurrentAccount();
                                        App.NavigationService.RunOnMainThread(() =>
                                        {
                                            App.CurrentViewModel.CloseViewModelAndShowChooseUserProfile();
                                        });
                                    });
                                });
                            }
                            else
                            {
                                // On failure the text of the connector result itself is shown.
                                App.MessageDialog.SendAlert(response.GetString());
                            }
                        });
                    });
                }, TranslationManager.Translate("alert"));
            }, TranslationManager.Translate("alert"));
        }

        /// <summary>
        /// Clears any earlier received state, resets the OneSignal tags and waits 2000 ms before
        /// hiding the loading indicator and asking whether to send a test push.
        /// </summary>
        public async Task ResetPush()
        {
            NotificationReceived = false;
            IsLoading = true;
            OneSignalManager.ResetTags();
            await Task.Delay(2000);
            IsLoading = false;
            App.MessageDialog.AskQuestion(TranslationManager.Translate("notifications.test.question"), TranslationManager.Translate("yes"), TranslationManager.Translate("no"), async () =>
            {
                // Set before the send is awaited, so a push that arrives during the await is still
                // recognised.
                _waittingForPush = true;
                await OneSignalManager.SendChatMessagePushNotificationAsync("PUSH_TEST", TranslationManager.Translate("notifications.test.title"), 0, TranslationManager.Translate("notifications.test.push.sender"), 1, TranslationManager.Translate("notifications.test.push.sender"), new System.Collections.Generic.List<string> { CurrentUser().Guid });
            });
        }

        public void DidReceiveNotificationPush()
        {
            // Clearing the flag first makes later pushes do nothing until the next test.
            // NotificationReceived must be true before RecivedPushNotification runs, because that
            // method checks it.
            if (_waittingForPush)
            {
                _waittingForPush = false;
                NotificationReceived = true;
                RecivedPushNotification();
            }
        }

        /// <summary>
        /// true creates the OneSignal tags and false removes all of them.
        /// </summary>
        public static void ConfigureNotificationSubscriptions(bool settings)
        {
            if (settings)
            {
                OneSignalManager.CreateTags();
            }
            else
            {
                OneSignalManager.RemoveAllTags();
            }
        }

        /// <summary>
        /// Rebuilds every section from scratch, replaces the contents of SettingsItems and stores
        /// the rows that later reloads change. The push tester row is added only when notifications
        /// are on, and the received row only when a test push has also arrived.
        /// </summary>
        public void LoadItems()
        {
            ObservableCollection<SettingsItem> profileSection = new ObservableCollection<SettingsItem>();
            _profileItem = new SettingsItem();
            _profileItem.Title = TranslationManager.Translate("menuItem.profile");
            _profileItem.type = (int)SettingsItemType.Profile;
            profileSection.Add(_profileItem);
            ObservableCollection<SettingsItem> languageSection = new ObservableCollection<SettingsItem>();
            _languageItem = new SettingsItem();
            _languageItem.Title = TranslationManager.Translate("settingsItem.language");
            _languageItem.language = CurrentLanguage.languageName;
            _languageItem.type = (int)SettingsItemType.LanguageSelector;
            languageSection.Add(_languageItem);
            ObservableCollection<SettingsItem> notificationsSection = new ObservableCollection<SettingsItem>();
            _notificationsSwitch = new SettingsItem();
            _notificationsSwitch.Title = TranslationManager.Translate("settingsItem.enableNotifications");

            _notificationsSwitch.type = (int)SettingsItemType.Switch;
            _notificationsSwitch.notificationsON = _notificationsON;
            notificationsSection.Add(_notificationsSwitch);
            ObservableCollection<SettingsItem> deleteUserSection = new ObservableCollection<SettingsItem>();
            _deleteUserItem = new SettingsItem();
            _deleteUserItem.Title = TranslationManager.Translate("settingsItem.deleteUser");
            _deleteUserItem.type = (int)SettingsItemType.DeleteUser;
            deleteUserSection.Add(_deleteUserItem);
            ObservableCollection<SettingsItem> pushTesterSection = new ObservableCollection<SettingsItem>();
            SettingsItem pushIdItem = new SettingsItem();
            pushIdItem.type = (int)SettingsItemType.OneSignalPlayerId;
            pushTesterSection.Add(pushIdItem);
            // This row's title is the OneSignal identifier rather than translated text, so
            // ReloadTitles leaves it alone.
            pushIdItem.Title = OneSignalManager.GetOneSignalId();
            _pushTesterItem = new SettingsItem();
            _pushTesterItem.Title = TranslationManager.Translate("notifications.test.title");
            _pushTesterItem.type = (int)SettingsItemType.PushTester;
            _pushReceivedItem = new SettingsItem();
            _pushReceivedItem.Title = TranslationManager.Translate("notifications.test.received");
            _pushReceivedItem.type = (int)SettingsItemType.PushReceived;

            if (_notificationsON)
            {
                pushTesterSection.Add(_pushTesterItem);
                if (_notificationReceived)
                {
                    pushTesterSection.Add(_pushReceivedItem);
                }
            }

            SettingsItems.Clear();
            SettingsItems.Add(profileSection);
            SettingsItems.Add(languageSection);
            SettingsItems.Add(notificationsSection);

            // The deletion section exists only on iOS for users who are not teachers, so section
            // indexes differ by platform; code that needs the push section uses the last index
            // instead.
            if (App.DeviceInfo.PlatformVersion() == (int)DeviceInfo.DEVICE_PLATFORM.iOS && !CurrentUser().IsTeacher())
            {
                SettingsItems.Add(deleteUserSection);
            }

            // Must stay the last section, because ReloadPushSection and RecivedPushNotification
            // reach it as SettingsItems[Count - 1].
            SettingsItems.Add(pushTesterSection);

            RaisePropertyChanged(nameof(SettingsItems));
        }

        /// <summary>
        /// Translates the stored rows again in place. It requires LoadItems to have run, since the
        /// row fields are null before that.
        /// </summary>
        public void ReloadTitles()
        {

            _profileItem.Title = TranslationManager.Translate("menuItem.profile");

            _languageItem.Title = TranslationManager.Translate("settingsItem.language");
            _languageItem.language = CurrentLanguage.languageName;

            _notificationsSwitch.Title = TranslationManager.Translate("settingsItem.enableNotifications");
            _notificationsSwitch.notificationsON = _notificationsON;
            _deleteUserItem.Title = TranslationManager.Translate("settingsItem.deleteUser");

            _pushTesterItem.Title = TranslationManager.Translate("notifications.test.title");
            _pushReceivedItem.Title = TranslationManager.Translate("notifications.test.received");

            RaisePropertyChanged(nameof(SettingsItems));
        }

        /// <summary>
        /// Changes the last section directly. With notifications on, the tester row is appended,
        /// plus the received row if a test push arrived; with them off, both rows are removed, and
        /// Remove on an absent row just returns false.
        /// </summary>
        public void ReloadPushSection()
        {
            _notificationsSwitch.notificationsON = _notificationsON;
            if (_notificationsON)
            {
                SettingsItems[SettingsItems.Count - 1].Add(_pushTesterItem);
                if (_notificationReceived)
                {
                    SettingsItems[SettingsItems.Count - 1].Add(_pushReceivedItem);
                }
            }
            else
            {
                SettingsItems[SettingsItems.Count - 1].Remove(_pushTesterItem);
                SettingsItems[SettingsItems.Count - 1].Remove(_pushReceivedItem);
            }
            RaisePropertyChanged(nameof(SettingsItems));
        }

        /// <summary>
        /// Removing the row before the conditional add keeps it from appearing twice, and leaves it
        /// out when notifications are off.
        /// </summary>
        public void RecivedPushNotification()
        {
            SettingsItems[SettingsItems.Count - 1].Remove(_pushReceivedItem);
            if (_notificationsON && _notificationReceived)
            {
                SettingsItems[SettingsItems.Count - 1].Add(_pushReceivedItem);
            }
            RaisePropertyChanged(nameof(SettingsItems));
        }

        public void LoadLanguage()
        {
            LanguageItems = LoadLanguageItems();
            // Indexes the list by the default position, which relies on each item's position
            // matching its place in the list; a position of 2 selects Català with code ca-es.
            CurrentLanguage = LanguageItems[GetPositionLanguageDefault()];
        }

        /// <summary>
        /// Returns a new collection on every call. The third argument of each item equals its
        /// index, which LoadLanguage and GetPositionOfCurrentLanguage depend on.
        /// </summary>
        public static ObservableCollection<SettingsLanguageItem> LoadLanguageItems()
        {
            return new ObservableCollection<SettingsLanguageItem>
            {
                new SettingsLanguageItem("English", "en-us", 0),
                new SettingsLanguageItem("Castellano", "es-es", 1),
                new SettingsLanguageItem("Català", "ca-es", 2),
                new SettingsLanguageItem("Euskara", "eu-es", 3),
                new SettingsLanguageItem("Français", "fr-fr", 4),
                new SettingsLanguageItem("Italiano", "it-it", 5),
                new SettingsLanguageItem("Deutsch", "de-de", 6),
            };
        }

        /// <summary>
        /// Opens the profile screen with no data, because UserProfileViewModel reads the current
        /// user itself.
        /// </summary>
        public async Task ShowUserProfile()
        {
            await NavigationService.Navigate<UserProfileViewModel, EmptyParameters>(new EmptyParameters());
        }
    }
}
