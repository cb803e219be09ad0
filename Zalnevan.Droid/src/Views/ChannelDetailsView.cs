/*
 * Builds the channel details screen from the view model's OpenChannelManagerInstance. OnCreate
 * sets the layout and calls PrepareActivity, which reads the channel and the view model's
 * permission flags to label and show the buttons, attaches the members adapter, and finally calls
 * the base, which runs Subscribe. Member and title changes are posted to the UI thread before they
 * touch views. Row taps go through Member_OnClick, which either opens the add-members view, asks
 * to remove a member, or does nothing.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Zalnevan.Core;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels;
using Zalnevan.Droid.Adapters;

namespace Zalnevan.Droid.Views
{
    /// <summary>
    /// The channel's members, kept up to date by the members listener, and the actions the user
    /// may take on the channel: rename it, change its icon, add or remove members, see its media
    /// or leave it.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.ChannelDetailsView")]
    public class ChannelDetailsView : BaseView<ChannelDetailsViewModel>
    {
        private ChannelDetailsMembersRecyclerAdapter _adapter;
        private TextView _textClose;
        private TextView _textTitle;
        private Button _buttonEditTitle;
        private Button _buttonChooseIcon;
        private Button _buttonAddMembers;
        private Button _buttonMultimedia;
        private Button _buttonLeave;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // PrepareActivity looks its views up in this layout, so the content view must be set
            // first. Otherwise FindViewById returns null and setting the texts throws.
            SetContentView(Resource.Layout.ChannelDetailsView);

            PrepareActivity();
        }

        /// <summary>
        /// The members and the channel outlive the screen in the open channels cache.
        /// </summary>
        protected override void OnDestroy()
        {
            // Removing both handlers stops the cached manager objects from holding this destroyed
            // activity and calling into its views.
            ViewModel.OpenChannelManagerInstance.Members.CollectionChanged -= Members_CollectionChanged;
            ViewModel.OpenChannelManagerInstance.MemberChannel.PropertyChanged -= MemberChannel_PropertyChanged;
            base.OnDestroy();
        }

        /// <summary>
        /// The buttons follow the flags that Prepare worked out from the user and the channel.
        /// </summary>
        protected override void PrepareActivity()
        {
            // The channel is read once here for the title and the leave label. Later title changes
            // arrive through MemberChannel_PropertyChanged.
            MemberChannel channel = ViewModel.OpenChannelManagerInstance.MemberChannel;
            _textClose = FindViewById<TextView>(Resource.Id.textClose);
            _textClose.Text = TranslationManager.Translate("close");
            _textTitle = FindViewById<TextView>(Resource.Id.pageTitle);
            _textTitle.Text = channel.Title;

            _buttonEditTitle = FindViewById<Button>(Resource.Id.buttonEditTitle);
            _buttonEditTitle.Text = TranslationManager.Translate("channel.detail.title.name");
            // Buttons the user has no right to are set to Gone rather than Invisible, so they take
            // no space in the layout.
            _buttonEditTitle.Visibility = ViewModel.ShowEditTitle ? ViewStates.Visible : ViewStates.Gone;
            _buttonChooseIcon = FindViewById<Button>(Resource.Id.buttonChooseIcon);
            _buttonChooseIcon.Text = TranslationManager.Translate("edit.channelImage");
            _buttonChooseIcon.Visibility = ViewModel.ShowEditIcon ? ViewStates.Visible : ViewStates.Gone;
            _buttonAddMembers = FindViewById<Button>(Resource.Id.buttonAddMembers);
            _buttonAddMembers.Text = TranslationManager.Translate("chat.add.members");
            _buttonAddMembers.Visibility = ViewModel.CanAddUsers ? ViewStates.Visible : ViewStates.Gone;
            _buttonMultimedia = FindViewById<Button>(Resource.Id.buttonMultimedia);
            // The multimedia button has no flag and is always shown.
            _buttonMultimedia.Text = TranslationManager.Translate("multimedia.title");
            _buttonLeave = FindViewById<Button>(Resource.Id.buttonLeave);
            // Group chats and other chats use different leave wording, chosen by IsGroupChat.
            _buttonLeave.Text = TranslationManager.Translate(channel.IsGroupChat() ? "channel.leaveGroup" : "channel.leaveChat");
            _buttonLeave.Visibility = ViewModel.ShowLeaveButton ? ViewStates.Visible : ViewStates.Gone;

            // The field has the base adapter type. The subclass only adds the row taps.
            _adapter = new MembersAdapter(this);
            RecyclerView recyclerMembers = FindViewById<RecyclerView>(Resource.Id.recyclerMembers);
            recyclerMembers.SetLayoutManager(new LinearLayoutManager(this));
            recyclerMembers.SetAdapter(_adapter);

            // This is called last so that Subscribe finds every view and the adapter already set.
            base.PrepareActivity();
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            _textClose.Click += (sender, e) => ViewModel.CloseViewModel();
            _buttonEditTitle.Click += (sender, e) => ViewModel.ShowEditTitleView();
            // The icon chooser runs through a command, while the other actions call view model
            // methods.
            _buttonChooseIcon.Click += (sender, e) => ViewModel.ShowChooseIconCommand.Execute();
            _buttonAddMembers.Click += (sender, e) => ViewModel.ShowAddMembersView();
            _buttonMultimedia.Click += (sender, e) => ViewModel.ShowChannelMultimediaView();
            _buttonLeave.Click += (sender, e) => ViewModel.LeaveChannel();
            ViewModel.OpenChannelManagerInstance.Members.CollectionChanged += Members_CollectionChanged;
            ViewModel.OpenChannelManagerInstance.MemberChannel.PropertyChanged += MemberChannel_PropertyChanged;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsLoading drives the progress bar. Other view model changes are ignored here.
            if (e.PropertyName == nameof(ViewModel.IsLoading))
                SetProgressVisibility(ViewModel.IsLoading);
        }

        /// <summary>
        /// The members listener changes the list on its own thread.
        /// </summary>
        private void Members_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change, whether an add, a remove or a reset, redraws the whole list.
            RunOnUiThread(() => _adapter.NotifyDataSetChanged());
        }

        /// <summary>
        /// A new title comes back through the channels observer.
        /// </summary>
        private void MemberChannel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only title changes update the header. The title is read again from the manager
            // inside the UI thread call.
            if (e.PropertyName == nameof(MemberChannel.Title))
                RunOnUiThread(() => _textTitle.Text = ViewModel.OpenChannelManagerInstance.MemberChannel.Title);
        }

        /// <summary>
        /// The add row opens the contacts to add. Another member, when the user may remove
        /// members, is removed after a confirmation; teachers cannot be removed.
        /// </summary>
        private void Member_OnClick(int position)
        {
            // A null from GetMember ends the tap without any action.
            Member member = ViewModel.GetMember(position);
            if (member == null)
                return;
            // The wildcard row is checked before the delete rules, so it never reaches the removal
            // question.
            if (member.IsChannelDetailsWildcard())
            {
                if (ViewModel.CanAddUsers)
                    ViewModel.ShowAddMembersView();
                return;
            }
            // Without delete rights, or on the user's own row (matched by Guid), the tap does
            // nothing.
            if (!ViewModel.CanDeleteUsers || member.Guid == ViewModel.CurrentUser().Guid)
                return;
            if (member.IsTeacher())
            {
                // The dialog explains the refusal, and no removal is requested.
                Core.App.MessageDialog.SendMessage(TranslationManager.Translate("delete.teacher"));
                return;
            }
            // Removal runs only on yes. The no action is empty, so declining leaves the list as it
            // is.
            Core.App.MessageDialog.AskQuestion(TranslationManager.Translate("confirm.delete"),
                TranslationManager.Translate("yes"), TranslationManager.Translate("no"),
                () => ViewModel.RemoveUserFromChannel(member), () => { },
                TranslationManager.Translate("delete.from.group"));
        }

        /// <summary>
        /// The members adapter with a tap on each row.
        /// </summary>
        private class MembersAdapter : ChannelDetailsMembersRecyclerAdapter
        {
            private readonly ChannelDetailsView _view;

            public MembersAdapter(ChannelDetailsView view) : base(view, view.ViewModel)
            {
                // The view is kept so row taps can reach its private Member_OnClick, which a
                // nested class may call.
                _view = view;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                RecyclerView.ViewHolder holder = base.OnCreateViewHolder(parent, viewType);
                // The position is read at tap time, not at creation, so a reused or moved row maps
                // to the member it currently shows.
                holder.ItemView.Click += (sender, e) => _view.Member_OnClick(holder.BindingAdapterPosition);
                return holder;
            }
        }
    }
}
