/*
 * Builds and runs a settings screen with a profile entry, a language spinner, a notifications
 * switch and push-test rows. OnCreate sets the layout and calls PrepareActivity, which fills
 * everything in through UpdateViews. UpdateViews colours and translates the fixed views, then
 * walks the view model's settings items. For each item it titles a row and shows or hides it, with
 * the notifications switch deciding the notification rows. The view fields are shared between
 * UpdateViews, the click handlers and UpdateVsibilitiesNotifications. View-model changes come back
 * through ViewModel_PropertyChanged, where a language change reruns UpdateViews.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using AndroidX.AppCompat.App;
using System;
using MvvmCross.ViewModels;
using Zalnevan.Core.ViewModels;
using MvvmCross.IoC;
using AndroidX.AppCompat.Widget;
using Android.Graphics;
using Zalnevan.Droid.Helpers;
using System.ComponentModel;
using Zalnevan.Core;
using Zalnevan.Core.Models;
using System.Collections.ObjectModel;
using Android.Views;
using Android.Provider;
using Android.Net;
using Zalnevan.Core.Helpers;
using Microsoft.Extensions.Logging;
using Serilog;
using static Zalnevan.Core.App;
using Zalnevan.Core.Managers;
using AndroidX.RecyclerView.Widget;
using AndroidX.AppCompat.Content.Res;
using static Android.App.ActionBar;

namespace Zalnevan.Droid.Views
{
    /// <summary>
    /// Orientation and ScreenSize are declared as handled config changes, so rotating the device
    /// does not recreate the activity and UpdateViews is not rerun on rotation.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustResize, Name = "Zalnevan.Droid.Views.SettingsView")]
    public class SettingsView : BaseView<SettingsViewModel>
    {
        /// <summary>
        /// Spinner position of the current language; -1 until UpdateViews reads it.
        /// SpinnerLanguage_ItemSelected ignores every event while it is -1, and treats an event at
        /// this same position as no change.
        /// </summary>
        private int _initialLanguagePosition = -1;

        private TextView _textClose;
        private SwitchCompat _switchEnableNotifications;

        private Spinner _spinnerLanguage;
        /// <summary>
        /// Row and separator references are kept as fields because their visibility is changed
        /// again after setup, by UpdateVsibilitiesNotifications and ViewModel_PropertyChanged.
        /// </summary>
        private LinearLayout _llayoutNotificationsTest;
        private LinearLayout _llayoutNotificationsTestReceived;
        private LinearLayout _linearLayoutOthersTitle;
        private LinearLayout _llayoutOneSignalPlayerId;
        private LinearLayout _linearLayoutUserProfile;


        private View _viewTestSeparator;
        private View _oneSignalPlayerIdSeparator;
        private View _viewEnableNotificationsSeparator;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.SettingsView);

            // PrepareActivity runs after SetContentView because UpdateViews looks up views from
            // this layout with FindViewById.
            PrepareActivity();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Applies only on API level 33 (Tiramisu) and above. If a stored flag asks for a
            // refresh and push permission is now granted, notifications are switched on in the
            // switch, the view model, the visible rows and storage.
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.Tiramisu)
            {
                if (StoredValuesHelper.GetNeedRefreshPushSettings() && global::Zalnevan.Core.App.NotificationManager.PushNotificationGranted())
                {
                    _switchEnableNotifications.Checked = true;
                    ViewModel.SetNotificationsOn(true);
                    UpdateVsibilitiesNotifications(true);
                    StoredValuesHelper.SetNotificationsEnabled(true);
                    // Clearing the flag makes this a one-time step, so later resumes do not force
                    // the switch back on.
                    StoredValuesHelper.RemoveNeedRefreshPushSettings();
                }
            }
        }

        /// <summary>
        /// Cargar los rangos UI y demás cosas del Activity
        /// </summary>
        protected override void PrepareActivity()
        {
            // UpdateViews runs before the base preparation so the view fields are assigned first;
            // Subscribe only attaches handlers to fields that are not null.
            UpdateViews();

            base.PrepareActivity();
        }

        /// <summary>
        /// Called on setup, after a language change and after the switch is toggled. It re-reads
        /// every translation and recomputes every visibility, so rerunning it refreshes the whole
        /// screen from the view model.
        /// </summary>
        public void UpdateViews()
        {
            FindViewById<RelativeLayout>(Resource.Id.topBar).SetBackgroundColor(CustomColors.GetTabBackgroundColor());
            _textClose = FindViewById<TextView>(Resource.Id.textClose);
            _textClose.SetText(TranslationManager.Translate("close"), TextView.BufferType.Normal);
            _textClose.SetTextColor(CustomColors.GetTitleColor());
            TextView textTitle = FindViewById<TextView>(Resource.Id.pageTitle);
            textTitle.SetText(TranslationManager.Translate("menuItem.config"), TextView.BufferType.Normal);
            textTitle.SetTextColor(CustomColors.GetTitleColor());

            FindViewById<LinearLayout>(Resource.Id.linearLayoutUserProfileTitle).SetBackgroundColor(CustomColors.GetSolidColor(0xe5e5e5));
            TextView textTitleUserProfile = FindViewById<TextView>(Resource.Id.textUserProfileTitle);
            textTitleUserProfile.SetTextColor(CustomColors.GetSolidColor(0x555555));
            textTitleUserProfile.SetText(TranslationManager.Translate("menuItem.profile").ToUpper(), TextView.BufferType.Normal);

            FindViewById<View>(Resource.Id.viewUserProfileSeparatorTop).SetBackgroundColor(CustomColors.GetSolidColor(0xbbbbbb));

            _linearLayoutUserProfile = FindViewById<LinearLayout>(Resource.Id.linearLayoutUserProfile);

            var viewUserProfileSeparatorBottom = FindViewById<View>(Resource.Id.viewUserProfileSeparatorBottom);
            viewUserProfileSeparatorBottom.SetBackgroundColor(CustomColors.GetSolidColor(0xbbbbbb));
            // This separator and the language footer image are coloured but always hidden, on
            // every run.
            viewUserProfileSeparatorBottom.Visibility = ViewStates.Gone;

            FindViewById<ImageView>(Resource.Id.imageViewUserImageProfile).SetColorFilter(CustomColors.GetSolidColor(0xbbbbbb));
            FindViewById<TextView>(Resource.Id.textViewMenuUser).SetText(TranslationManager.Translate("menuItem.profile"), TextView.BufferType.Normal);

            FindViewById<LinearLayout>(Resource.Id.linearLayoutLanguageTitle).SetBackgroundColor(CustomColors.GetSolidColor(0xe5e5e5));
            TextView textTitleLanguage = FindViewById<TextView>(Resource.Id.textLanguageTitle);
            textTitleLanguage.SetTextColor(CustomColors.GetSolidColor(0x555555));
            textTitleLanguage.SetText(TranslationManager.Translate("settings.language").ToUpper(), TextView.BufferType.Normal);


            FindViewById<View>(Resource.Id.viewLanguageSeparetorTop).SetBackgroundColor(CustomColors.GetSolidColor(0xbbbbbb));
            FindViewById<LinearLayout>(Resource.Id.linearLayoutLanguageTop);

            // Read before the adapter is built so the spinner starts on the current language. For
            // example, position 2 becomes the guard value, and the selection event for position 2
            // is then ignored.
            _initialLanguagePosition = ViewModel.GetPositionOfCurrentLanguage();
            LanguageAdapter customAdapter = new(this, Resource.Layout.SpinnerLanguageItem, ViewModel.LanguageItems);

            _spinnerLanguage = FindViewById<Spinner>(Resource.Id.spinnerLanguage);
            _spinnerLanguage.Adapter = customAdapter;
            _spinnerLanguage.SetSelection(_initialLanguagePosition);

            ImageView imageViewLanguageFooter = FindViewById<ImageView>(Resource.Id.imageViewLanguageFooter);
            imageViewLanguageFooter.SetColorFilter(CustomColors.GetSolidColor(0xbbbbbb));
            imageViewLanguageFooter.Visibility = ViewStates.Gone;

            FindViewById<LinearLayout>(Resource.Id.linearLayoutLanguageBotton);
            FindViewById<View>(Resource.Id.viewLanguageSeparetorBotton).SetBackgroundColor(CustomColors.GetSolidColor(0xbbbbbb));



            FindViewById<LinearLayout>(Resource.Id.linearLayoutNotificatinTitle).SetBackgroundColor(CustomColors.GetSolidColor(0xe5e5e5));
            TextView textTitleNotificacion = FindViewById<TextView>(Resource.Id.textNotificationsTitle);
            textTitleNotificacion.SetTextColor(CustomColors.GetSolidColor(0x555555));
            textTitleNotificacion.SetText(TranslationManager.Translate("settings.notifications.title").ToUpper(), TextView.BufferType.Normal);
            FindViewById<View>(Resource.Id.viewNotificationsSeparetorTop).SetBackgroundColor(CustomColors.GetSolidColor(0xbbbbbb));

            _linearLayoutOthersTitle = FindViewById<LinearLayout>(Resource.Id.linearLayoutOtherNotificationsTitle);
            _linearLayoutOthersTitle.SetBackgroundColor(CustomColors.GetSolidColor(0xe5e5e5));

            TextView textTitleOtrasNotificacion = FindViewById<TextView>(Resource.Id.textOtherNotificationsTitle);
            textTitleOtrasNotificacion.SetTextColor(CustomColors.GetSolidColor(0x555555));
            textTitleOtrasNotificacion.SetText(TranslationManager.Translate("settings.others").ToUpper(), TextView.BufferType.Normal);

            FindViewById<View>(Resource.Id.viewOptionsSeparatorTop).SetBackgroundColor(CustomColors.GetSolidColor(0xbbbbbb));

            _llayoutNotificationsTest = FindViewById<LinearLayout>(Resource.Id.linearLayoutNotificationsTest);
            _viewTestSeparator = FindViewById<View>(Resource.Id.viewTestSeparator);
            _viewTestSeparator.SetBackgroundColor(CustomColors.GetSolidColor(0xbbbbbb));
            _viewTestSeparator.Visibility = ViewStates.Gone;

            ImageView imageViewResetPush = FindViewById<ImageView>(Resource.Id.imageViewResetPush);
            imageViewResetPush.SetColorFilter(CustomColors.GetSolidColor(0xbbbbbb));

            _llayoutNotificationsTestReceived = FindViewById<LinearLayout>(Resource.Id.linearLayoutNotificationsTestReceived);

            ImageView imageViewTestReceived = FindViewById<ImageView>(Resource.Id.imageViewTestReceived);
            imageViewTestReceived.SetColorFilter(CustomColors.MainColor);

            _llayoutOneSignalPlayerId = FindViewById<LinearLayout>(Resource.Id.linearLayoutOneSignalPlayerId);
            _oneSignalPlayerIdSeparator = FindViewById<View>(Resource.Id.viewSeparatorOneSignalPlayerIdBottom);
            _oneSignalPlayerIdSeparator.SetBackgroundColor(CustomColors.GetSolidColor(0xbbbbbb));
            TextView textIdOneSignal = FindViewById<TextView>(Resource.Id.textIdOneSignal);
            // A fixed label; the item's title goes into the subtext row in the OneSignalPlayerId
            // case.
            textIdOneSignal.Text = $"Id.";


            FindViewById<View>(Resource.Id.viewSeparatorOthersBottom).SetBackgroundColor(CustomColors.GetSolidColor(0xbbbbbb));

            // Starts as Gone and changes only in the Switch case. PushTester and PushReceived
            // items that come before the Switch item in the collections therefore see Gone.
            ViewStates notificacionState = ViewStates.Gone;

            // SettingsItems is a collection of groups; each item's type picks which row it fills.
            // Types with no case are skipped.
            foreach (ObservableCollection<SettingsItem> collection in ViewModel.SettingsItems)
            {
                foreach (SettingsItem item in collection)
                {
                    switch (item.type)
                    {
                        case (int)SettingsItemType.Switch:

                            _switchEnableNotifications = FindViewById<SwitchCompat>(Resource.Id.switchEnableNotifications);
                            _switchEnableNotifications.Checked = ViewModel.GetNotificationsOn();
                            // Only a checked switch makes the notification-dependent rows visible.
                            notificacionState = _switchEnableNotifications.Checked ? ViewStates.Visible : ViewStates.Gone;

                            FindViewById<TextView>(Resource.Id.textNotifications).Text = item.Title;
                            _viewEnableNotificationsSeparator = FindViewById<View>(Resource.Id.viewSeparatorNotificationOptionsBottom);
                            _viewEnableNotificationsSeparator.SetBackgroundColor(CustomColors.GetSolidColor(0xbbbbbb));
                            _viewEnableNotificationsSeparator.Visibility = notificacionState;
                            break;
                        case (int)SettingsItemType.LanguageSelector:
                            SettingsItemLanguage(item);

                            break;
                        case (int)SettingsItemType.PushTester:

                            // The test row, the Id row and the "others" title share the switch's
                            // visibility.
                            _llayoutNotificationsTest.Visibility = notificacionState;
                            _llayoutOneSignalPlayerId.Visibility = notificacionState;
                            _linearLayoutOthersTitle.Visibility = notificacionState;

                            FindViewById<TextView>(Resource.Id.textNotificationsTest1).Text = item.Title;
                            break;
                        case (int)SettingsItemType.PushReceived:

                            // The received row needs both a received test and an enabled switch.
                            // If NotificationReceived is true but the switch is off,
                            // notificacionState is Gone, so the row stays hidden.
                            _llayoutNotificationsTestReceived.Visibility = ViewModel.NotificationReceived ? notificacionState : ViewStates.Gone;
                            _viewTestSeparator.Visibility = ViewModel.NotificationReceived ? notificacionState : ViewStates.Gone;

                            FindViewById<TextView>(Resource.Id.textNotificationsTestReceived).Text = item.Title;
                            FindViewById<ImageView>(Resource.Id.imageViewTestReceived).SetColorFilter(CustomColors.MainColor);

                            break;
                        case (int)SettingsItemType.OneSignalPlayerId:
                            // Reads the switch directly, so it relies on the Switch case
                            // having already assigned _switchEnableNotifications.
                            _oneSignalPlayerIdSeparator.Visibility = _switchEnableNotifications.Checked ? ViewStates.Visible : ViewStates.Gone;

                            FindViewById<TextView>(Resource.Id.subtextOneSignalId).Text = item.Title;
                            break;
                    }
                }
            }

        }

        /// <summary>
        /// Trata las subscripciones de los views (eventos listener)
        /// </summary>
        protected override void Subscribe()
        {
            // Each view handler is attached only if UpdateViews assigned its field;
            // _switchEnableNotifications, for instance, stays null when no Switch item exists.
            if (_textClose != null) {
                _textClose.Click += Close_OnClick;
            }
            if (_switchEnableNotifications != null) {
                _switchEnableNotifications.Click += SwitchEnableNotifications_OnClick;
            }
            if (_spinnerLanguage != null) {
                _spinnerLanguage.ItemSelected += SpinnerLanguage_ItemSelected;
            }
            if (_llayoutNotificationsTest != null) {
                _llayoutNotificationsTest.Click += ResetPush_OnClick;
            }
            if (_linearLayoutUserProfile != null) {
                _linearLayoutUserProfile.Click += ShowUserProfile_OnClick;
            }
            // Attached without a null check; ViewModel_PropertyChanged then drives loading,
            // test-result and language updates.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        protected void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName) {
                case nameof(ViewModel.IsLoading):

                    SetProgressVisibility(ViewModel.IsLoading);

                    break;
                case nameof(ViewModel.NotificationReceived):

                    // Unlike UpdateViews, this ignores the switch state and shows the row whenever
                    // a test notification is reported.
                    _llayoutNotificationsTestReceived.Visibility = ViewModel.NotificationReceived ? ViewStates.Visible : ViewStates.Gone;
                    _viewTestSeparator.Visibility = ViewModel.NotificationReceived ? ViewStates.Visible : ViewStates.Gone;
                    FindViewById<TextView>(Resource.Id.textNotificationsTestReceived).Text = TranslationManager.Translate("notifications.test.received");

                    break;
                case nameof(ViewModel.LanguageChanged):

                    // Rebuilds all texts in the new language. The guard position is re-read, so
                    // the new adapter's initial selection does not trigger another language
                    // change.
                    UpdateViews();

                    break;
            }
        }

        protected void Close_OnClick(Object sender, EventArgs e)
        {
            // The progress indicator and keyboard are dismissed before the view model closes the
            // screen.
            SetProgressVisibility(false);

            AppInstance.HideSoftKeyboard();
            ViewModel.CloseViewModel();

        }

        protected void SpinnerLanguage_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            Spinner view = (Spinner)sender;

            // Tag holds the item type set in SettingsItemLanguage, so events only pass once the
            // LanguageSelector item has been processed.
            int forType = (int)view.Tag;
            // Example: guard 2 and the user picks 0, so the guard becomes 0 and LanguageItems[0]
            // is applied. A repeat event at 0 is then ignored.
            if (forType == (int)SettingsItemType.LanguageSelector && _initialLanguagePosition != -1 && _initialLanguagePosition != e.Position)
            {
                _initialLanguagePosition = e.Position;
                ViewModel.SetCurrentLanguage(ViewModel.LanguageItems[e.Position]);
            }
        }

        protected void SwitchEnableNotifications_OnClick(object sender, EventArgs e)
        {
            // A compound button toggles before its Click fires, so checkedValue is the new state.
            // The switch is put back at once and reaches the new state only when the permission
            // callback runs; otherwise it stays as it was.
            bool checkedValue = _switchEnableNotifications.Checked;
            _switchEnableNotifications.Checked = !checkedValue;

            PermissionsHelper.RequestPermissionIfNecessary(this, (int)Enums.PermissionsList.Notifications, () =>
            {
                // The view updates are posted to the UI thread, whichever thread invokes the
                // callback.
                RunOnUiThread(() =>
                {
                    _switchEnableNotifications.Checked = checkedValue;
                    ViewModel.SetNotificationsOn(_switchEnableNotifications.Checked);
                    UpdateVsibilitiesNotifications(_switchEnableNotifications.Checked);
                });

            });
        }

        protected void ResetPush_OnClick(object sender, EventArgs e)
        {
            // Without notification permission the user is sent toward the notification settings
            // and no reset is requested.
            if (!OneSignalManager.PermissionIsGranted())
            {
                PermissionsHelper.AskToShowNotificationSettings();
                return;
            }

            ViewModel.ResetPush();
        }

        protected void ShowUserProfile_OnClick(object sender, EventArgs e)
        {
            ViewModel.ShowUserProfile();
        }

        /// <summary>
        /// Switching notifications on or off always hides the "test received" row and its
        /// separator. A result from an earlier test is not shown after a toggle: the view model's
        /// received flag is cleared too, since UpdateViews then rebuilds the rows from the new
        /// switch state and that flag.
        /// </summary>
        private void UpdateVsibilitiesNotifications(bool isChecked)
        {

            var notificacionState = isChecked ? ViewStates.Visible : ViewStates.Gone;

            _linearLayoutOthersTitle.Visibility = notificacionState;
            _llayoutNotificationsTest.Visibility = notificacionState;
            _llayoutOneSignalPlayerId.Visibility = notificacionState;
            _llayoutNotificationsTestReceived.Visibility = ViewStates.Gone;
            _viewTestSeparator.Visibility = ViewStates.Gone;
            ViewModel.NotificationReceived = false;
            _oneSignalPlayerIdSeparator.Visibility = notificacionState;
            _viewEnableNotificationsSeparator.Visibility = notificacionState;

            UpdateViews();
        }
        private void SettingsItemLanguage(SettingsItem item)
        {
            // Re-reads the current language position so the spinner and the selection guard match
            // the view model each time UpdateViews runs.
            _initialLanguagePosition = ViewModel.GetPositionOfCurrentLanguage();

            FindViewById<TextView>(Resource.Id.textLanguage).Text = item.Title;
            // Stores the item type on the spinner for the check in SpinnerLanguage_ItemSelected.
            _spinnerLanguage.Tag = item.type;
            _spinnerLanguage.SetSelection(_initialLanguagePosition);
        }


        /// <summary>
        /// Feeds the language spinner. The closed view and the drop-down rows use the same item
        /// layout and show each item's languageName.
        /// </summary>
        internal class LanguageAdapter : ArrayAdapter<SettingsLanguageItem>
        {
            private Context _context;
            private int _resource;
            private ObservableCollection<SettingsLanguageItem> _source;


            public LanguageAdapter(Context context, int resource, ObservableCollection<SettingsLanguageItem> source) : base(context, resource, source)
            {
                _context = context;
                _resource = resource;
                _source = source;
            }

            public override View GetDropDownView(int position, View convertView, ViewGroup parent)
            {
                return CreateItemView(position, convertView, parent);
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {

                return CreateItemView(position, convertView, parent);
            }

            private View CreateItemView(int position, View convertView, ViewGroup parent)
            {
                // A new view is inflated on every call and convertView is never reused, so each
                // row is built fresh from the source item at that position.
                View v = LayoutInflater.From(_context).Inflate(_resource, parent, false);

                TextView textView = v.FindViewById<TextView>(Resource.Id.textLanguage);
                textView.Text = _source[position].languageName;

                return v;
            }
        }
    }
}
