/*
 * Exposes the current user's name, initials, email and the app version for the profile screen,
 * each computed from CurrentUser() on every read. Prepare registers this instance in the IoC
 * container.
 */
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using Zalnevan.Core.ViewModels.ParametersModels;
using MvvmCross;
using Zalnevan.Core.Managers;

namespace Zalnevan.Core.ViewModels
{
    public class UserProfileViewModel : BaseViewModel
    {
        private string _imageURL;

        public string ImageURL
        {
            get {
                _imageURL = "";
                return _imageURL;
            }
        }

        public string FullName
        {
            get { return CurrentUser().Name + " " + CurrentUser().Surname; }
        }

        public string CapitalLetters
        {
            // Takes the first character of Name and of Surname, so a name starting with M and a
            // surname starting with L give "ML"; both must be non-empty or Substring throws.
            get { return CurrentUser().Name.Substring(0, 1) + CurrentUser().Surname.Substring(0, 1); }
        }

        public string Email
        {
            get { return CurrentUser().Email; }
        }

        public string  AppVersion
        {
            // For example, version 2.1 with build 45 gives "Zalnevan 2.1 (45)".
            get { return "Zalnevan " + App.VersionInfo.GetAppVersion() + " (" + App.VersionInfo.GetAppBuildNumber() + ")"; }
        }

        public UserProfileViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService) : base(logFactory, navigationService)
        {
        }

        public override void Prepare(EmptyParameters par)
        {
            // Later container lookups of UserProfileViewModel return this instance.
            Mvx.IoCProvider.RegisterSingleton(this);
        }
    }
}
