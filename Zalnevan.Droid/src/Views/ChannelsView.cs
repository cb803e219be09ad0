/*
 * Shows one list of channels at a time, stories or chats, in a single RecyclerView whose adapter
 * is swapped between two adapters built over the view model's AllStories and AllChats collections.
 * Tab taps change the view model's mode and then redraw. Collection changes, FinishLoading and
 * ShowNewChatButton changes and the tabs all lead to UpdateList, which also sets the empty text
 * and both buttons' visibility. Row taps map the adapter position back into whichever collection
 * the current tab shows. PrepareActivity creates both adapters, and Subscribe hooks their
 * ItemClick events, so the adapters must exist before Subscribe runs.
 */
using System;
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
using Zalnevan.Core.ViewModels.ParametersModels;
using Zalnevan.Droid.Adapters;

namespace Zalnevan.Droid.Views
{
    /// <summary>
    /// The stories and chats tabs; each tab has its own adapter over the view model's list, and
    /// the list shown follows the view model's collections as the observer changes them.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.ChannelsView")]
    public class ChannelsView : BaseView<ChannelsViewModel>
    {
        private TextView _textTabStories;
        private TextView _textTabChats;
        private TextView _textEmpty;
        private Button _buttonAddClass;
        private Button _buttonNewChat;
        private RecyclerView _recyclerChannels;
        /// <summary>
        /// Each adapter is built once over one view model collection and kept; UpdateList swaps
        /// which one the RecyclerView holds instead of creating new ones.
        /// </summary>
        private ChannelsRecyclerAdapter _storiesAdapter;
        private ChannelsRecyclerAdapter _chatsAdapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.ChannelsView);

            PrepareActivity();
        }

        protected override void PrepareActivity()
        {
            _textTabStories = FindViewById<TextView>(Resource.Id.textTabStories);
            _textTabStories.Text = TranslationManager.Translate("channels.title.stories");
            _textTabChats = FindViewById<TextView>(Resource.Id.textTabChats);
            _textTabChats.Text = TranslationManager.Translate("channels.title.chats");
            _textEmpty = FindViewById<TextView>(Resource.Id.textEmpty);
            _buttonAddClass = FindViewById<Button>(Resource.Id.buttonAddClass);
            _buttonAddClass.Text = TranslationManager.Translate("channel.list.add.group");
            _buttonNewChat = FindViewById<Button>(Resource.Id.buttonNewChat);
            _buttonNewChat.Text = TranslationManager.Translate("chat.new.title");

            _storiesAdapter = new ChannelsRecyclerAdapter(this, ViewModel.AllStories);
            _chatsAdapter = new ChannelsRecyclerAdapter(this, ViewModel.AllChats);
            _recyclerChannels = FindViewById<RecyclerView>(Resource.Id.recyclerChannels);
            _recyclerChannels.SetLayoutManager(new LinearLayoutManager(this));
            // Draws the first tab at once; until loading finishes FinishLoading is false, so the
            // empty text and the add-class button stay hidden.
            UpdateList();

            base.PrepareActivity();
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            // Both collections share one handler, so a change to the hidden tab's list also
            // redraws the list that is shown.
            ViewModel.AllStories.CollectionChanged += Channels_CollectionChanged;
            ViewModel.AllChats.CollectionChanged += Channels_CollectionChanged;
            _storiesAdapter.ItemClick += Channel_ItemClick;
            _chatsAdapter.ItemClick += Channel_ItemClick;
            // The mode changes before UpdateList, so IsShowingStories already picks the newly
            // selected tab's adapter.
            _textTabStories.Click += (sender, e) => { ViewModel.ShowStories(); UpdateList(); };
            _textTabChats.Click += (sender, e) => { ViewModel.ShowGroupChannels(); UpdateList(); };
            _buttonAddClass.Click += (sender, e) => ViewModel.ShowAddClassCommand.Execute();
            _buttonNewChat.Click += (sender, e) => ViewModel.ShowNewChatCommand.Execute();
            FindViewById<ImageView>(Resource.Id.imageMenu).Click += (sender, e) => ViewModel.GetNavigationService().Navigate<MenuViewModel, EmptyParameters>(new EmptyParameters());
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.IsLoading):
                    SetProgressVisibility(ViewModel.IsLoading);
                    break;
                // Raised once the account finishes its enrollment; the list starts loading then.
                case nameof(ChannelsViewModel.UserEnrolled):
                    ViewModel.LoadChannels();
                    break;
                case nameof(ViewModel.FinishLoading):
                case nameof(ViewModel.ShowNewChatButton):
                    UpdateList();
                    break;
            }
        }

        /// <summary>
        /// The observer changes the lists off the main thread, so the list is redrawn on it.
        /// </summary>
        private void Channels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RunOnUiThread(UpdateList);
        }

        /// <summary>
        /// The add-channel row opens the add-class screen; other rows open their channel (the view
        /// model ignores student sections).
        /// </summary>
        private void Channel_ItemClick(object sender, int position)
        {
            // The position indexes the list of the tab now shown, the same collection the visible
            // adapter was built over; for example, position 2 on the chats tab is AllChats[2].
            MemberChannel channel = (ViewModel.IsShowingStories() ? ViewModel.AllStories : ViewModel.AllChats)[position];
            if (channel.IsAddChannelWildcard())
                ViewModel.ShowAddClassCommand.Execute();
            else
                ViewModel.ShowChannelMessages(channel);
        }

        /// <summary>
        /// Shows the current tab's list; once loaded, an empty tab says so, and non-teachers
        /// without stories get the add-class button.
        /// </summary>
        private void UpdateList()
        {
            bool stories = ViewModel.IsShowingStories();
            var adapter = stories ? _storiesAdapter : _chatsAdapter;
            // Setting a different adapter already makes the RecyclerView bind every row again, so
            // NotifyDataSetChanged is needed only when the same adapter stays in place.
            if (_recyclerChannels.GetAdapter() != adapter)
                _recyclerChannels.SetAdapter(adapter);
            else
                adapter.NotifyDataSetChanged();

            // A null current user counts as not a teacher.
            bool teacher = ViewModel.CurrentUser()?.IsTeacher() == true;
            // The empty state waits for FinishLoading, so a list that has not loaded yet is not
            // reported as empty.
            bool empty = ViewModel.FinishLoading && !ViewModel.HasAnyDisplayingChannels();
            // On the chats tab the message is chats.empty.title whatever the role; on the stories
            // tab the role picks the teacher or student text.
            _textEmpty.Text = TranslationManager.Translate(!stories ? "chats.empty.title" : teacher ? "channels.empty.teacher" : "channels.empty.student");
            _textEmpty.Visibility = empty ? ViewStates.Visible : ViewStates.Gone;
            // Example: a student on the stories tab after loading, with no channels shown, gives
            // empty true and teacher false, so both the text and the add-class button show; on the
            // chats tab only the text shows.
            _buttonAddClass.Visibility = empty && stories && !teacher ? ViewStates.Visible : ViewStates.Gone;
            // The new-chat button ignores the tab and the empty state and follows only
            // ShowNewChatButton.
            _buttonNewChat.Visibility = ViewModel.ShowNewChatButton ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
