using Android.App;
using Zalnevan.Core.ViewModels;

namespace Zalnevan.Droid.Views
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.NewIndividualChatView")]
    public class NewIndividualChatView : BaseView<NewIndividualChatViewModel>
    {
    }
}
