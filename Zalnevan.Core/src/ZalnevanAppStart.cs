using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Zalnevan.Core.Managers;
using Zalnevan.Core.ViewModels;
using Zalnevan.Core.ViewModels.ParametersModels;

namespace Zalnevan.Core
{
    /// <summary>
    /// First screen: the profile chooser when no account is stored, else the channels, which then
    /// sign the stored account in again.
    /// </summary>
    public class ZalnevanAppStart : MvxAppStart
    {
        public ZalnevanAppStart(IMvxApplication application, IMvxNavigationService navigationService) : base(application, navigationService)
        {
        }

        protected override Task NavigateToFirstViewModel(object hint = null)
        {
            if (AccountManager.SharedInstance().HasUserStored())
            {
                return NavigationService.Navigate<ChannelsViewModel, EmptyParameters>(new EmptyParameters());
            }
            return NavigationService.Navigate<ChooseUserProfileViewModel, EmptyParameters>(new EmptyParameters());
        }
    }
}
