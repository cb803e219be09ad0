using Android.App;
using Zalnevan.Core.ViewModels;

namespace Zalnevan.Droid.Views.LoginSignup
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.LoginSignup.ChooseUserProfileView")]
    public class ChooseUserProfileView : BaseView<ChooseUserProfileViewModel>
    {
    }
}
