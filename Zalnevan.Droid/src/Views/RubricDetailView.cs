/*
 * Shows a rubric's link as tappable text that opens it in the browser, using the same layout as
 * WebViewView; the close label calls CloseViewModel.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Zalnevan.Core;
using Zalnevan.Core.ViewModels;

namespace Zalnevan.Droid.Views
{
    /// <summary>
    /// Shows the rubric's link in the web page's layout; a tap opens it in the browser.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.RubricDetailView")]
    public class RubricDetailView : BaseView<RubricDetailViewModel>
    {
        private TextView _textLink;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The layout is WebViewView's, so the ids looked up below come from that layout.
            SetContentView(Resource.Layout.WebViewView);

            PrepareActivity();
        }

        protected override void PrepareActivity()
        {
            FindViewById<TextView>(Resource.Id.textClose).Text = TranslationManager.Translate("close");
            _textLink = FindViewById<TextView>(Resource.Id.textLink);
            // Link is read once here for display and again on each tap, so a tap opens the value
            // the view model holds at that moment.
            _textLink.Text = ViewModel.Link;

            base.PrepareActivity();
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            // textClose is looked up again here rather than kept in a field.
            FindViewById<TextView>(Resource.Id.textClose).Click += (sender, e) => ViewModel.CloseViewModel();
            _textLink.Click += (sender, e) => Core.App.OpenBrowser.OpenURL(ViewModel.Link);
        }
    }
}
