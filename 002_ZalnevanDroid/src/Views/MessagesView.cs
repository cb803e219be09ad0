using Android.App;
using Zalnevan.Droid.Helpers;
using Zalnevan.Core.ViewModels;

namespace Zalnevan.Droid.Views
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.MessagesView")]
    public class MessagesView : BaseView<MessagesViewModel>
    {
        /// <summary>
        /// Set while a document tapped in the list is being opened.
        /// </summary>
        public static bool OpenDocument { get; set; }

        /// <summary>
        /// Helper of the last document opened, kept so the open can go on after a permission
        /// result.
        /// </summary>
        public static DocumentHelperAndroid DocumentHelper { get; set; }
    }
}
