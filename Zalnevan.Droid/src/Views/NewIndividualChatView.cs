/*
 * Lists contacts to start a chat with, narrowed by a filter field. Loading starts at the end of
 * OnCreate, once the views exist, and UpdateEmpty runs when it completes. Each keystroke in the
 * filter writes ViewModel.Filter. The view model answers with a Members change, which replaces the
 * list's ItemsSource. A tap on a row runs SelectMemberCommand.
 */
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Zalnevan.Core;
using Zalnevan.Core.ViewModels;
using Zalnevan.Droid.Adapters;

namespace Zalnevan.Droid.Views
{
    /// <summary>
    /// The user's contacts, filtered by name; a contact opens or creates the chat with them, the
    /// first row starts a group.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.NewIndividualChatView")]
    public class NewIndividualChatView : BaseView<NewIndividualChatViewModel>
    {
        private TextView _textClose;
        private EditText _editFilter;
        private TextView _textEmpty;
        private MvxRecyclerView _recyclerMembers;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.NewIndividualChatView);

            PrepareActivity();

            // Called after PrepareActivity because UpdateEmpty reads _textEmpty, which is found
            // there.
            ViewModel.LoadMembers(UpdateEmpty);
        }

        protected override void PrepareActivity()
        {
            _textClose = FindViewById<TextView>(Resource.Id.textClose);
            _textClose.Text = TranslationManager.Translate("close");
            FindViewById<TextView>(Resource.Id.pageTitle).Text = TranslationManager.Translate("chat.new.title");
            _editFilter = FindViewById<EditText>(Resource.Id.editFilter);
            _textEmpty = FindViewById<TextView>(Resource.Id.textEmpty);
            // EmptyText is read once; later changes to it do not reach the label.
            _textEmpty.Text = ViewModel.EmptyText;

            _recyclerMembers = FindViewById<MvxRecyclerView>(Resource.Id.recyclerMembers);
            _recyclerMembers.Adapter = new NewChatMembersRecyclerAdapter(this, (IMvxAndroidBindingContext)BindingContext);
            _recyclerMembers.ItemTemplateId = Resource.Layout.item_new_chat_members;
            _recyclerMembers.ItemsSource = ViewModel.Members;
            // The view model's command receives the tapped row's item directly.
            _recyclerMembers.ItemClick = ViewModel.SelectMemberCommand;

            base.PrepareActivity();
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            _textClose.Click += (sender, e) => ViewModel.CloseViewModel();
            // The filter is written on every keystroke, so the list narrows while the user types.
            _editFilter.TextChanged += (sender, e) => ViewModel.Filter = _editFilter.Text;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.IsLoading):
                    SetProgressVisibility(ViewModel.IsLoading);
                    break;
                // A filter gives a new collection each time.
                case nameof(ViewModel.Members):
                    // ItemsSource is reassigned because the list otherwise keeps showing the old
                    // collection.
                    _recyclerMembers.ItemsSource = ViewModel.Members;
                    break;
            }
        }

        /// <summary>
        /// Called once the contacts are loaded (or the device is offline).
        /// </summary>
        private void UpdateEmpty()
        {
            // Its only caller is the load completion, so a filter that leaves no matches does not
            // run it.
            _textEmpty.Visibility = ViewModel.Members.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
