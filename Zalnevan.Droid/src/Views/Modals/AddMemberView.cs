/*
 * Lists contacts that can be added to a group, filtered by typed text, and adds the selected ones
 * when the add button runs SaveNewChannelMembers. The filter text goes to the view model's Filter
 * on every change, and the view model then publishes a new Members list. The property handler
 * swaps that list into the recycler on the UI thread and shows an empty message when needed. The
 * nested MembersAdapter turns taps on a row or its check box into SelectMember calls and redraws
 * the tick from each member's Selected flag.
 */
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Zalnevan.Core;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels.Modals;
using Zalnevan.Droid.Adapters;

namespace Zalnevan.Droid.Views.Modals
{
    /// <summary>
    /// The user's contacts that are not in the group yet, filtered by name; the ticked ones are
    /// added to it.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.Modals.AddMemberView")]
    public class AddMemberView : BaseView<AddMemberViewModel>
    {
        private TextView _textClose;
        private EditText _editFilter;
        private Button _buttonAdd;
        private TextView _textEmpty;
        private MvxRecyclerView _recyclerMembers;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.AddMemberView);

            PrepareActivity();
        }

        protected override void PrepareActivity()
        {
            _textClose = FindViewById<TextView>(Resource.Id.textClose);
            _textClose.Text = TranslationManager.Translate("close");
            FindViewById<TextView>(Resource.Id.pageTitle).Text = TranslationManager.Translate("chat.add.members");
            _editFilter = FindViewById<EditText>(Resource.Id.editFilter);
            _buttonAdd = FindViewById<Button>(Resource.Id.buttonAdd);
            _buttonAdd.Text = TranslationManager.Translate("add");
            _textEmpty = FindViewById<TextView>(Resource.Id.textEmpty);
            // The empty text is filled now but stays hidden until loading finishes with no
            // members.
            _textEmpty.Text = ViewModel.EmptyText;

            _recyclerMembers = FindViewById<MvxRecyclerView>(Resource.Id.recyclerMembers);
            // The nested adapter is used instead of its base so that taps select members and ticks
            // follow Selected.
            _recyclerMembers.Adapter = new MembersAdapter(this, (IMvxAndroidBindingContext)BindingContext);
            _recyclerMembers.ItemTemplateId = Resource.Layout.item_channel_members;
            // This is the first source; each Members notification replaces it.
            _recyclerMembers.ItemsSource = ViewModel.Members;

            base.PrepareActivity();
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            _textClose.Click += (sender, e) => ViewModel.CloseViewModel();
            // Each keystroke updates the filter, with no delay between changes.
            _editFilter.TextChanged += (sender, e) => ViewModel.Filter = _editFilter.Text;
            _buttonAdd.Click += (sender, e) => ViewModel.SaveNewChannelMembers.Execute();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        /// <summary>
        /// The contacts arrive on a worker thread; a filter or a selection gives the list again.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.IsLoading):
                    SetProgressVisibility(ViewModel.IsLoading);
                    break;
                case nameof(ViewModel.Members):
                    RunOnUiThread(() =>
                    {
                        _recyclerMembers.ItemsSource = ViewModel.Members;
                        // For example, while FinishLoading is false an empty list hides the text,
                        // so it does not flash before the contacts arrive; once it is true, 0
                        // members show it.
                        _textEmpty.Visibility = ViewModel.FinishLoading && ViewModel.Members.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
                    });
                    break;
            }
        }

        /// <summary>
        /// The members adapter with the row's tick following the member's selection; a tap on the
        /// row or on the tick selects or deselects the member.
        /// </summary>
        private class MembersAdapter : ChannelMembersRecyclerAdapter
        {
            /// <summary>
            /// The view is kept so the adapter's handlers can reach its view model.
            /// </summary>
            private readonly AddMemberView _view;

            public MembersAdapter(AddMemberView view, IMvxAndroidBindingContext bindingContext) : base(view, bindingContext)
            {
                _view = view;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                RecyclerView.ViewHolder holder = base.OnCreateViewHolder(parent, viewType);
                // The position is read when tapped, not when created, so a recycled holder selects
                // the member it currently shows.
                void select(object sender, System.EventArgs e) => _view.ViewModel.SelectMember((Member)GetItem(holder.BindingAdapterPosition));
                holder.ItemView.Click += select;
                // A tap on the tick goes to the box's own click, so it gets the same handler as
                // the row.
                holder.ItemView.FindViewById<CheckBox>(Resource.Id.checkBox_Member).Click += select;
                return holder;
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                base.OnBindViewHolder(holder, position);
                // The tick is set on every bind, so a recycled row does not keep the previous
                // member's state.
                holder.ItemView.FindViewById<CheckBox>(Resource.Id.checkBox_Member).Checked = ((Member)GetItem(holder.BindingAdapterPosition)).Selected;
            }
        }
    }
}
