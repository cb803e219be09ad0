/*
 * Lists the view model's icon image names in an MvvmCross recycler view, which binds each row
 * through ChooseChannelIconRecyclerAdapter and the item_choose_channel_icon layout. A row tap
 * hands the tapped name back to the view model as an index into IconImageNames. Close dismisses
 * the screen, and IsLoading drives the progress indicator.
 */
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Widget;
using MvvmCross.Commands;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Zalnevan.Core;
using Zalnevan.Core.ViewModels;
using Zalnevan.Droid.Adapters;

namespace Zalnevan.Droid.Views.LoginSignup
{
    /// <summary>
    /// The icons a story or broadcast can take; a tap sends the chosen one.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.LoginSignup.ChooseChannelIconView")]
    public class ChooseChannelIconView : BaseView<ChooseChannelIconViewModel>
    {
        private TextView _textClose;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.ChooseChannelIconView);

            PrepareActivity();
        }

        protected override void PrepareActivity()
        {
            _textClose = FindViewById<TextView>(Resource.Id.textClose);
            _textClose.Text = TranslationManager.Translate("close");
            FindViewById<TextView>(Resource.Id.pageTitle).Text = TranslationManager.Translate("chooseIcon.title");

            MvxRecyclerView recyclerIcons = FindViewById<MvxRecyclerView>(Resource.Id.recyclerIcons);
            // The adapter needs the activity's binding context, cast to the Android binding
            // context type, to bind its rows.
            recyclerIcons.Adapter = new ChooseChannelIconRecyclerAdapter(this, (IMvxAndroidBindingContext)BindingContext);
            recyclerIcons.ItemTemplateId = Resource.Layout.item_choose_channel_icon;
            // The rows and the click lookup both use IconImageNames, so the tapped name is found
            // in the list the rows came from; if a name appears twice, IndexOf returns its first
            // position.
            recyclerIcons.ItemsSource = ViewModel.IconImageNames;
            // A tap chooses the icon at the tapped row's position.
            recyclerIcons.ItemClick = new MvxCommand<string>(icon => ViewModel.SelectIconAtPosition(ViewModel.IconImageNames.IndexOf(icon)));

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
            if (e.PropertyName == nameof(ViewModel.IsLoading))
                SetProgressVisibility(ViewModel.IsLoading);
        }
    }
}
