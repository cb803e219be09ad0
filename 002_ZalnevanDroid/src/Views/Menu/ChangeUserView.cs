using Android.App;
using Zalnevan.Core.ViewModels;

namespace Zalnevan.Droid.Views.Menu
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.Menu.ChangeUserView")]
    public class ChangeUserView : BaseView<ChangeUserViewModel>
    {
    }
}
