/*
 * Shows the side menu with the school logo and one tappable row per visible menu item, and
 * rebuilds both whenever the view model reports new items or a logo reset. OnCreate sets the
 * layout before PrepareActivity, because PrepareActivity looks up the views that UpdateItems then
 * fills. Subscribe wires the close text and the view model's change notifications. Each rebuild
 * clears the rows and creates them again from ViewModel.MenuItems.
 */
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Square.Picasso;
using Zalnevan.Core;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels;

namespace Zalnevan.Droid.Views.Menu
{
    /// <summary>
    /// The side menu as a screen of its own: the school logo and one row per visible item.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.Menu.MenuView")]
    public class MenuView : BaseView<MenuViewModel>
    {
        private TextView _textClose;
        private ImageView _imageSchoolLogo;
        private LinearLayout _linearLayoutMenuItems;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.MenuView);

            PrepareActivity();
        }

        protected override void PrepareActivity()
        {
            _textClose = FindViewById<TextView>(Resource.Id.textClose);
            _textClose.Text = TranslationManager.Translate("close");
            _imageSchoolLogo = FindViewById<ImageView>(Resource.Id.imageSchoolLogo);
            _linearLayoutMenuItems = FindViewById<LinearLayout>(Resource.Id.linearLayoutMenuItems);
            // The fields above must be found before this call, since UpdateItems writes to all of
            // them.
            UpdateItems();

            base.PrepareActivity();
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            _textClose.Click += (sender, e) => ViewModel.CloseViewModel();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Both notifications go through the same full rebuild, so a logo reset also
                // recreates every row.
                case nameof(ViewModel.MenuItems):
                case nameof(ViewModel.SchoolImageReset):
                    UpdateItems();
                    break;
            }
        }

        /// <summary>
        /// Items stay in the list when hidden, so only the visible ones get a row. The logo shows,
        /// loaded from storage, while the view model has one ("Hide" means none).
        /// </summary>
        private void UpdateItems()
        {
            // The value is either a storage id for the logo or the literal "Hide", and both the
            // visibility and the download below test for it.
            var logo = ViewModel.EnsureSchoolLogoGuid();
            _imageSchoolLogo.Visibility = logo != "Hide" ? ViewStates.Visible : ViewStates.Gone;
            // The download URL is fetched asynchronously, and Picasso loads the image into the
            // view once the URL arrives.
            if (logo != "Hide")
                FirebaseManager.Instance.GetFirebaseStorageURLDownload(logo, url => Picasso.Get().Load(url).Into(_imageSchoolLogo), null);

            // Old rows are removed first, so a second rebuild does not append duplicates after the
            // first set.
            _linearLayoutMenuItems.RemoveAllViews();
            foreach (MenuItem item in ViewModel.MenuItems)
            {
                if (!item.Visible)
                    continue;
                var row = new TextView(this) { Text = item.Name };
                // Each foreach iteration has its own item variable, so every row's tap acts on the
                // item that row shows.
                row.Click += async (sender, e) => await ViewModel.DoActionForMenuItem(item);
                _linearLayoutMenuItems.AddView(row);
            }
        }
    }
}
