using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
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
            recyclerIcons.Adapter = new IconsAdapter(this, (IMvxAndroidBindingContext)BindingContext);
            recyclerIcons.ItemTemplateId = Resource.Layout.item_choose_channel_icon;
            recyclerIcons.ItemsSource = ViewModel.IconImageNames;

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

        /// <summary>
        /// The icons adapter with a tap on each row, which chooses the icon at that position.
        /// </summary>
        private class IconsAdapter : ChooseChannelIconRecyclerAdapter
        {
            private readonly ChooseChannelIconView _view;

            public IconsAdapter(ChooseChannelIconView view, IMvxAndroidBindingContext bindingContext) : base(view, bindingContext)
            {
                _view = view;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                RecyclerView.ViewHolder holder = base.OnCreateViewHolder(parent, viewType);
                holder.ItemView.Click += (sender, e) => _view.ViewModel.SelectIconAtPosition(holder.BindingAdapterPosition);
                return holder;
            }
        }
    }
}
