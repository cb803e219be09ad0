/*
 * Offers the teacher, family and student profiles from which a login starts, and exposes which
 * development environment is in use. The constructor builds the fixed profile list, and Prepare
 * records whether an account is already logged in when it receives BoolParameters. ShowLogin
 * passes the chosen profile and this instance to LoginViewModel, which sets InvalidAppVersion back
 * here when the server rejects the app version.
 */
namespace Zalnevan.Core.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Microsoft.Extensions.Logging;
    using MvvmCross.Navigation;

    public class ChooseUserProfileViewModel : BaseViewModel
    {
        public ObservableCollection<Models.UserProfile> UserProfiles { get; private set; }

        /// <summary>
        /// True only when Prepare received BoolParameters whose _1 was true, as sent when adding a
        /// second account.
        /// </summary>
        public bool AlreadyLogged { get; private set; }

        private bool _showPickerView;
        public bool ShowPickerView
        {
            get { return _showPickerView; }
            set
            {
                _showPickerView = value;
                this.RaisePropertyChanged(() => this.ShowPickerView);
            }
        }

        private bool _invalidAppVersion;
        /// <summary>
        /// Set when the server refused the app version at login, so the view can ask to update.
        /// </summary>
        public bool InvalidAppVersion
        {
            get { return _invalidAppVersion; }
            set
            {
                _invalidAppVersion = value;
                this.RaisePropertyChanged(() => this.InvalidAppVersion);
            }
        }

        public ChooseUserProfileViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService) : base(logFactory, navigationService)
        {

            this.UserProfiles = new ObservableCollection<Models.UserProfile>();

            // Profiles are added in the order Teacher, Parent, Student, which is the order the
            // view lists them; each display name comes from PersonalizationTypeHelper.
            var teacher = new Models.UserProfile { Type = Enums.UserProfileType.Teacher, Name = Helpers.PersonalizationTypeHelper.TeachersTitle() };
            this.UserProfiles.Add(teacher);

            var parent = new Models.UserProfile { Type = Enums.UserProfileType.Parent, Name = Helpers.PersonalizationTypeHelper.FamilyTitle() };
            this.UserProfiles.Add(parent);

            var student = new Models.UserProfile { Type = Enums.UserProfileType.Student, Name = Helpers.PersonalizationTypeHelper.StudentsTitle() };
            this.UserProfiles.Add(student);

        }

        public override void Prepare(ViewModels.ParametersModels.EmptyParameters par)
        {
            base.Prepare(par);

            // This compares exact runtime types, so a subclass of BoolParameters does not match,
            // and plain EmptyParameters leaves AlreadyLogged false.
            if (par.GetType() == typeof(ViewModels.ParametersModels.BoolParameters))
            {
                var parametro = (ViewModels.ParametersModels.BoolParameters)par;

                this.AlreadyLogged = parametro._1;
            }

            this.ShowPickerView = false;

        }

        /// <summary>
        /// type is the enum's integer value; the first matching profile is returned, or null when
        /// none matches.
        /// </summary>
        public Models.UserProfile GetUserProfile(int type)
        {
            var listOfItems = this.UserProfiles.Where(x => (int)x.Type == type).ToList();
            if (listOfItems.Count > 0)
            {
                return listOfItems[0];
            }

            return null;
        }

        public static int GetPositionOfCurrentDev()
        {
            // IndexOf returns -1 when the current DEV is not in Constants.DEVS, and that case
            // falls back to position 0.
            var position = Constants.DEVS.IndexOf(ConstantsEnvironment.DEV);
            if(position < 0)
            {
                return 0;
            }

            return position;
        }

        public static void SetSelectedDev(string dev)
        {
            // Changes the active environment for the running app and also hands it to
            // StoredValuesHelper.SaveDevUsed.
            ConstantsEnvironment.DEV = dev;
            Helpers.StoredValuesHelper.SaveDevUsed(dev);
        }

        public void ShowLogin(Models.UserProfile profile)
        {
            // Passing this instance lets LoginViewModel set InvalidAppVersion on this screen.
            this.NavigationService.Navigate<LoginViewModel, ViewModels.ParametersModels.UserLoginParameters>(new ViewModels.ParametersModels.UserLoginParameters(profile, this));
        }
    }
}
