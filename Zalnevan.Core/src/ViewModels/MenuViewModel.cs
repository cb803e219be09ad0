/*
 * Builds the side menu and runs the action for a tapped item. Prepare creates nine items in a
 * fixed display order and keeps each one both in a field and in a staging list. A background task
 * then waits for an enrolled current account and calls LoadItems, which sets names, user details,
 * visibility and the school logo, then publishes a new MenuItems collection. LoadItems depends on
 * the item fields that Prepare creates, so it must not run before Prepare. DoActionForMenuItem
 * maps an item's Type to an action; most screens are opened through the shared channels view
 * model's navigation service.
 */
namespace Zalnevan.Core.ViewModels
{
    using System;
    using System.Threading.Tasks;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using Helpers;
    using Managers;
    using Models;
    using Microsoft.Extensions.Logging;
    using MvvmCross.Navigation;

    /// <summary>
    /// Side menu; items are created once in Prepare and filled in once an enrolled account exists.
    /// </summary>
    public class MenuViewModel : BaseViewModel
    {
        /// <summary>
        /// Each field refers to the same object that is stored in provisionalList, so LoadItems can
        /// change names and visibility through the field while the list keeps the display order.
        /// </summary>
        MenuItem changeUser;
        MenuItem helpItem;
        MenuItem settingsItem;
        MenuItem rateUsItem;
        MenuItem assesmentItem;
        MenuItem attendanceItem;
        MenuItem paymentsItem;
        MenuItem closeItem;
        MenuItem scheduleItem;

        /// <summary>
        /// Filled once per Prepare in display order; LoadItems copies it into MenuItems.
        /// </summary>
        List<MenuItem> provisionalList;

        /// <summary>
        /// Exposes the logo value, which may be the "Hide" sentinel, under its own property name so
        /// that RaiseSchoolLogo can tell views to reload only the logo.
        /// </summary>
        public string SchoolImageReset
        {
            get => _schoolImageGuid;
        }

        /// <summary>
        /// Read once when the object is built; if App.ChannelsViewModel was null then, settings and
        /// change-user navigation do nothing, even if a channels view model appears later.
        /// </summary>
        readonly ChannelsViewModel _channelsViewModel = App.ChannelsViewModel;

        /// <summary>
        /// "Hide" is the sentinel meaning no school logo is available.
        /// </summary>
        String _schoolImageGuid = "Hide";

        /// <summary>
        /// Null until Prepare runs, and then empty until LoadItems replaces the whole collection.
        /// </summary>
        public ObservableCollection<MenuItem> MenuItems { get; private set; }

        public MenuViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService) : base(logFactory, navigationService)
        {
            // Each new instance overwrites the shared reference, so App.MenuViewModel points to
            // the most recently built menu.
            App.MenuViewModel = this;
        }

        /// <summary>
        /// Each call rebuilds every item and the staging list and starts another polling task.
        /// </summary>
        public override void Prepare(ViewModels.ParametersModels.EmptyParameters par)
        {
            this.MenuItems = new ObservableCollection<MenuItem>();
            this.provisionalList = new List<MenuItem>();

            // The change-user item has no fixed icon; LoadItems sets its IconName to the user's
            // e-mail, or to "" when there is no user.
            this.changeUser = new MenuItem { Type = Enums.MenuEnum.ChangeUser };
            this.provisionalList.Add(this.changeUser);

            this.assesmentItem = new MenuItem { IconName = "menuIconMarks", Type = Enums.MenuEnum.Marks };
            this.provisionalList.Add(this.assesmentItem);

            this.attendanceItem = new MenuItem { IconName = "menuIconAttendance", Type = Enums.MenuEnum.Attendance };
            this.provisionalList.Add(this.attendanceItem);

            this.paymentsItem = new MenuItem { IconName = "menuIconPayments", Type = Enums.MenuEnum.Payments };
            this.provisionalList.Add(this.paymentsItem);
            
            this.scheduleItem = new MenuItem { IconName = "menuIconSchedule", Type = Enums.MenuEnum.Schedule };
            this.provisionalList.Add(this.scheduleItem);

            this.helpItem = new MenuItem { IconName = "menuIconHelp", Type = Enums.MenuEnum.Help };
            this.provisionalList.Add(this.helpItem);

            this.rateUsItem = new MenuItem { IconName = "menuIconRating", Type = Enums.MenuEnum.RateUs };
            this.provisionalList.Add(this.rateUsItem);

            this.settingsItem = new MenuItem { IconName = "menuIconSettings", Type = Enums.MenuEnum.Settings };
            this.provisionalList.Add(this.settingsItem);

            this.closeItem = new MenuItem { IconName = "menuIconLogout", Type = Enums.MenuEnum.Close };
            this.provisionalList.Add(this.closeItem);

            // Polls every 200 ms until a current, enrolled account exists, then loads the items
            // off the main thread; it never stops if none appears.
            Task.Run(async () =>
            {
                // CurrentAccount is read twice in each check, so the loop ends only when both
                // reads return an account that is enrolled at that moment.
                while (AccountManager.SharedInstance().CurrentAccount() == null || !AccountManager.SharedInstance().CurrentAccount().isAccountEnrolled())
                {
                    await Task.Delay(200);
                }
                // LoadItems runs on this background task, so the property changes it raises are
                // not on the main thread.
                LoadItems();
            });
        }

        public void LoadItems()
        {
            // These three names are set whether or not a user is present.
            this.helpItem.Name = TranslationManager.Translate("menuItem.help");
            this.settingsItem.Name = TranslationManager.Translate("menuItem.config");
            this.closeItem.Name = TranslationManager.Translate("menuItem.close");

            // With no current user, the change-user item falls back to empty strings and the
            // Teacher type.
            var usr = CurrentUser();
            if (usr != null)
            {
                this.changeUser.Name = usr.GetFullName();
                this.changeUser.IconName = usr.Email;
                this.changeUser.Initials = usr.GetCapitalLetters();
                this.changeUser.UserType = usr.Type;
            }
            else
            {
                this.changeUser.Name = "";
                this.changeUser.IconName = "";
                this.changeUser.Initials = "";
                this.changeUser.UserType = Enums.UserProfileType.Teacher;
            }

            // This flag is always false here, so the items below depend only on the user being a
            // non-teacher, and help is always visible.
            bool canShowAttendanceSettingsForCurrentAccount = false;
            // For example, a parent or a student gives true, a teacher gives false, and no user
            // gives false.
            var isAnotherTypeDifferentFromStudent = usr != null && !usr.IsTeacher() && !canShowAttendanceSettingsForCurrentAccount;
            // True for teachers and parents, false for students, and false when no user is
            // present.
            var isNotStudent = usr != null && !usr.IsStudent();

            // Marks, attendance, payments and schedule show for logged users who are not teachers;
            // rating shows for non-students.
            this.assesmentItem.Visible = isAnotherTypeDifferentFromStudent;
            this.attendanceItem.Visible = isAnotherTypeDifferentFromStudent;
            this.paymentsItem.Visible = isAnotherTypeDifferentFromStudent;
            this.scheduleItem.Visible = isAnotherTypeDifferentFromStudent;
            this.rateUsItem.Visible = isNotStudent;
            this.helpItem.Visible = !canShowAttendanceSettingsForCurrentAccount;

            this.rateUsItem.Name = TranslationManager.Translate("menuItem.rate");
            this.assesmentItem.Name = TranslationManager.Translate("menuItem.marks");
            this.attendanceItem.Name = TranslationManager.Translate("menuItem.attendance");
            this.paymentsItem.Name = TranslationManager.Translate("menuItem.payments");
            this.scheduleItem.Name = TranslationManager.Translate("menuItem.schedule");

            // The logo is chosen again on every load, so a user with several school thumbnails can
            // get a different one each time.
            _schoolImageGuid = GetOneSchoolLogoGuid();

            // A new collection is built and assigned so bindings see one change instead of one
            // event per item; hidden items stay in the list and rely on Visible.
            var list = new ObservableCollection<MenuItem>();
            foreach (var item in this.provisionalList)
            {
                list.Add(item);
            }

            // MenuItems has a plain auto-property setter, so the change must be raised explicitly.
            MenuItems = list;
            this.RaisePropertyChanged(() => this.MenuItems);

        }

        /// <summary>
        /// Retries the logo lookup only while it still holds the "Hide" sentinel.
        /// </summary>
        public string EnsureSchoolLogoGuid()
        {
            // Once a real thumbnail value is stored it is kept, so later calls do not pick a new
            // random one.
            if (_schoolImageGuid == "Hide")
            {
                _schoolImageGuid = GetOneSchoolLogoGuid();
            }

            return _schoolImageGuid;
        }

        /// <summary>
        /// A type that is not listed in the switch does nothing.
        /// </summary>
        public async Task DoActionForMenuItem(MenuItem menuItem)
        {
            switch (menuItem.Type)
            {
                case Enums.MenuEnum.Help:
                    OpenHelp();
                    break;
                case Enums.MenuEnum.Settings:
                    await OpenSettings();
                    break;
                case Enums.MenuEnum.RateUs:
                    OpenStoreRating();
                    break;
                case Enums.MenuEnum.Payments:
                    // Payments open an external portal for that partner and the in-app web view
                    // otherwise.
                    if (AccountManager.SharedInstance().IsPartnerCyvemex())
                    {
                        OpenCometaWeb();
                    }
                    else
                    {
                        OpenWebViewLink(menuItem.Type);
                    }
                    break;
                case Enums.MenuEnum.Schedule:
                case Enums.MenuEnum.Marks:
                case Enums.MenuEnum.Attendance:
                case Enums.MenuEnum.MyMedios:
                    OpenWebViewLink(menuItem.Type);
                    break;
                case Enums.MenuEnum.Close:
                    // The logout work starts inside the dialog's callback and moves to a
                    // background task, so the callback returns without waiting for logout.
                    App.MessageDialog.AskQuestion(TranslationManager.Translate("session.close"), TranslationManager.Translate("yes"), TranslationManager.Translate("no"), () =>
                    {
                        Task.Run(async () =>
                        {
                            // Logout then either reopens channels (another account remains) or
                            // returns to the profile picker; the loading callback drives the
                            // channels spinner.
                            await AccountManager.SharedInstance().LogoutAndAskNextStep(
                            () => { App.NavigationService.RunOnMainThread(() => { App.CurrentViewModel.CloseViewModelAndShowChannelsView(); }); },
                            () => { App.NavigationService.RunOnMainThread(() => { App.CurrentViewModel.CloseViewModelAndShowChooseUserProfile(); }); },
                            (isLoading) =>
                            {
                                // The captured channels view model can be null, so the spinner is
                                // updated only when it exists.
                                if (this._channelsViewModel != null)
                                {
                                    this._channelsViewModel.IsLoading = isLoading;
                                }
                            });
                        });

                    });
                    break;
                case Enums.MenuEnum.ChangeUser:
                    await RequestChangeUser();
                    break;
            }
        }

        public void RaiseSchoolLogo()
        {
            this.RaisePropertyChanged(() => this.SchoolImageReset);
        }

        /// <summary>
        /// With several school thumbnails one is picked at random each call; with none, or no
        /// logged user, returns "Hide".
        /// </summary>
        string GetOneSchoolLogoGuid()
        {
            // Returns "Hide" when there is no user, the account is not logged in, or the thumbnail
            // list is null or empty.
            var usr = CurrentUser();
            if (usr != null)
            {
                if (usr.isAccountLogged())
                {
                    var thumbnails = Helpers.StoredValuesHelper.GetUserSchoolsThumbnails(usr);
                    if (thumbnails != null && thumbnails.Count > 0)
                    {
                        if (thumbnails.Count > 1)
                        {
                            // The upper bound is exclusive, so with 3 thumbnails the index is 0, 1
                            // or 2; a new Random is created on each call.
                            var randomNumber = new Random().Next(0, thumbnails.Count);
                            return thumbnails[randomNumber];
                        }
                        return thumbnails[0];
                    }
                }
            }

            return "Hide";
        }

        async Task OpenSettings()
        {
            // With no channels view model there is no navigation service to use, so nothing opens.
            if (this._channelsViewModel != null)
            {
                await this._channelsViewModel.GetNavigationService().Navigate<SettingsViewModel, ViewModels.ParametersModels.EmptyParameters>(new ViewModels.ParametersModels.EmptyParameters());
            }
        }

        public async Task RequestChangeUser()
        {
            if (this._channelsViewModel != null)
            {
                await this._channelsViewModel.GetNavigationService().Navigate<ChangeUserViewModel, ViewModels.ParametersModels.EmptyParameters>(new ViewModels.ParametersModels.EmptyParameters());
            }
        }

        void OpenHelp()
        {
            // The teacher help URL is used for every user type.
            App.OpenBrowser.OpenURL(UrlHelper.GetTeacherHelpUrl());
        }

        void OpenStoreRating()
        {
            Helpers.CrossStoreReview.Review();
        }

        void OpenCometaWeb()
        {
            // Opens a fixed external address in the browser, without using UrlHelper.
            App.OpenBrowser.OpenURL("https://portal.getcometa.com/");
        }

        /// <summary>
        /// Option is the MenuEnum value as an int, and UrlHelper turns it into the page URL. A
        /// StringParameters is passed under the EmptyParameters type argument. The navigation task
        /// is not awaited.
        /// </summary>
        void OpenWebViewLink(int Option)
        {
            // Unlike the other navigation helpers, this one does not check for a null channels
            // view model.
            this._channelsViewModel.GetNavigationService().Navigate<WebViewViewModel, ViewModels.ParametersModels.EmptyParameters>(new ViewModels.ParametersModels.StringParameters(UrlHelper.GetWSUrlForOption(Option)));
        }
    }
}
