/*
 * First step of creating a group: lists the members with a check box on each and moves on to
 * naming the group. A row tap flips the Selected flag on the member object itself and redraws the
 * whole list. MembersAdapter then sets each check box from that flag as the rows are bound. The
 * next button runs ShowCreateGroupChatViewCommand.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using MvvmCross.Commands;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Zalnevan.Core;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels;
using Zalnevan.Droid.Adapters;

namespace Zalnevan.Droid.Views
{
    /// <summary>
    /// Chooses the members of a new group: a tap on a member selects or deselects them, the
    /// button goes on to the group's name.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.NewGroupChatView")]
    public class NewGroupChatView : BaseView<NewGroupChatViewModel>
    {
        private TextView _textClose;
        private Button _buttonNext;
        /// <summary>
        /// Kept in a field so that ToggleMember can reach the adapter and redraw it.
        /// </summary>
        private MvxRecyclerView _recyclerMembers;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.NewGroupChatView);

            PrepareActivity();
        }

        protected override void PrepareActivity()
        {
            _textClose = FindViewById<TextView>(Resource.Id.textClose);
            _textClose.Text = TranslationManager.Translate("close");
            FindViewById<TextView>(Resource.Id.pageTitle).Text = TranslationManager.Translate("chat.new.group");
            _buttonNext = FindViewById<Button>(Resource.Id.buttonNext);
            _buttonNext.Text = TranslationManager.Translate("accept");

            _recyclerMembers = FindViewById<MvxRecyclerView>(Resource.Id.recyclerMembers);
            _recyclerMembers.Adapter = new MembersAdapter(this, (IMvxAndroidBindingContext)BindingContext);
            _recyclerMembers.ItemTemplateId = Resource.Layout.item_channel_members;
            _recyclerMembers.ItemsSource = ViewModel.Members;
            // ItemClick receives the tapped Member, so the selection is toggled here in the view,
            // not by a view model command.
            _recyclerMembers.ItemClick = new MvxCommand<Member>(ToggleMember);

            base.PrepareActivity();
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            _textClose.Click += (sender, e) => ViewModel.CloseViewModel();
            _buttonNext.Click += (sender, e) => ViewModel.ShowCreateGroupChatViewCommand.Execute();
        }

        private void ToggleMember(Member member)
        {
            member.Selected = !member.Selected;
            // The whole data set is redrawn because the row's position is not known here. Binding
            // then resets every check box from Selected.
            _recyclerMembers.Adapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// The row's check box shows whether the member is selected.
        /// </summary>
        private class MembersAdapter : ChannelMembersRecyclerAdapter
        {
            public MembersAdapter(NewGroupChatView view, IMvxAndroidBindingContext bindingContext) : base(view, bindingContext)
            {
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                base.OnBindViewHolder(holder, position);
                // Set after the base binding, so this value is the one that stays on the row.
                // GetItem returns the Member at that position in ItemsSource.
                holder.ItemView.FindViewById<CheckBox>(Resource.Id.checkBox_Member).Checked = ((Member)GetItem(position)).Selected;
            }
        }
    }
}
