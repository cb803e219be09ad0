/*
 * Second step of creating a group: the user types a name, sees the members chosen earlier and taps
 * create. The title field and ViewModel.Title are kept in step in both directions. Each keystroke
 * writes Title, and a Title change made by the view model is copied back into the field. Creation
 * is attempted only when CanCreateGroup allows it, and IsLoading drives the progress indicator.
 */
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Widget;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Zalnevan.Core;
using Zalnevan.Core.ViewModels;
using Zalnevan.Droid.Adapters;

namespace Zalnevan.Droid.Views
{
    /// <summary>
    /// Names the new group, lists its chosen members and creates it.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.NewGroupChatDetailsView")]
    public class NewGroupChatDetailsView : BaseView<NewGroupChatDetailsViewModel>
    {
        private TextView _textClose;
        private EditText _editTitle;
        private Button _buttonCreate;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.NewGroupChatDetailsView);

            PrepareActivity();
        }

        protected override void PrepareActivity()
        {
            _textClose = FindViewById<TextView>(Resource.Id.textClose);
            _textClose.Text = TranslationManager.Translate("close");
            FindViewById<TextView>(Resource.Id.pageTitle).Text = TranslationManager.Translate("chat.new.group");
            _editTitle = FindViewById<EditText>(Resource.Id.editTitle);
            _editTitle.Hint = TranslationManager.Translate("chat.group.title");
            _buttonCreate = FindViewById<Button>(Resource.Id.buttonCreate);
            _buttonCreate.Text = TranslationManager.Translate("create");

            MvxRecyclerView recyclerMembers = FindViewById<MvxRecyclerView>(Resource.Id.recyclerMembers);
            recyclerMembers.Adapter = new NewGroupChatDetailsRecyclerAdapter(this, (IMvxAndroidBindingContext)BindingContext);
            recyclerMembers.ItemTemplateId = Resource.Layout.item_new_group_chat_details;
            // The list shows the members selected on the previous screen, as held by the view
            // model.
            recyclerMembers.ItemsSource = ViewModel.SelectedMembers;

            base.PrepareActivity();
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            _textClose.Click += (sender, e) => ViewModel.CloseViewModel();
            // Title is written on every change of the text, so the view model sees each keystroke
            // and can refuse it.
            _editTitle.TextChanged += (sender, e) => ViewModel.Title = _editTitle.Text;
            _buttonCreate.Click += (sender, e) =>
            {
                // When CanCreateGroup returns false the tap does nothing, and no message is shown
                // here.
                if (ViewModel.CanCreateGroup())
                    ViewModel.CreateGroupChat();
            };
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.IsLoading):
                    SetProgressVisibility(ViewModel.IsLoading);
                    break;
                // A name over 25 characters is refused, so the field goes back to the kept one.
                case nameof(ViewModel.Title):
                    // The comparison stops a loop. Setting Text fires TextChanged, which writes
                    // Title again, so the field is set only when the two differ.
                    if (_editTitle.Text != ViewModel.Title)
                        _editTitle.Text = ViewModel.Title;
                    break;
            }
        }
    }
}
