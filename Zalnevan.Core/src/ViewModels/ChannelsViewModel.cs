/*
 * Keeps two lists in step with a live channel-membership observer: AllStories for wall channels
 * and AllChats for the rest, each backed by a dictionary keyed by Guid. The observer hands over
 * batches to ProcessChanges, which applies removals, then additions and updates, then adds the
 * add-channel wildcard and starts any pending student fetch. For family users, stories are grouped
 * under per-student section headers that count their stories. A story whose student is not yet in
 * StudentCache is queued and fetched by LoadPendingStudents. Once the observer is registered,
 * NextStepsAfterLoading may open the channel named by a push notification.
 */
using Zalnevan.Core.Caches;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels;
using Zalnevan.Core.ViewModels.Modals;
using Zalnevan.Core.ViewModels.ParametersModels;
using MvvmCross.Commands;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.ViewModels;

namespace Zalnevan.Core.ViewModels;

public class ChannelsViewModel : BaseViewModel
{
    /// <summary>
    /// Created in the constructor; Comparer recreates it if it is ever null. It is used for every
    /// sorted insert into both lists.
    /// </summary>
    private MemberChannelComparer _memberComparer;
    /// <summary>
    /// Created at most once by AddWildcardNewCodeIfNecessary and then kept. HasAnyStories discounts
    /// it, so a list holding only this entry counts as empty.
    /// </summary>
    private MemberChannelWildcardAddChannel _addChannelsWildcard;
    /// <summary>
    /// Set once registration succeeds. Later calls to SetObserverForChannelMembers then skip
    /// registration and only run NextStepsAfterLoading.
    /// </summary>
    private bool _observerWorking = false;
    /// <summary>
    /// Set when a story names a student missing from StudentCache; LoadPendingStudents acts only
    /// while it is true.
    /// </summary>
    private bool _needLoadStudents = false;
    /// <summary>
    /// True while a student fetch is in flight, so that at most one fetch runs at a time.
    /// </summary>
    private bool _loadingStudents = false;
    /// <summary>
    /// Keyed by the student's GetCustomGuid(), not by the channel's StudentGuid. Each value is the
    /// header shown in AllStories and counts that student's stories.
    /// </summary>
    private readonly Dictionary<string, MemberChannelWildcardStudentSection> _channelsForEachStudent;
    /// <summary>
    /// Keyed by the channel's StudentGuid. Each value holds the stories waiting for that student to
    /// be fetched.
    /// </summary>
    private readonly Dictionary<string, List<MemberChannel>> _needLoadStudentGuids;
    private bool _showNewChatButton = false;

    /// <summary>
    /// Besides real stories, this list also holds wildcard entries: section headers and the
    /// add-channel entry. The dictionary below holds only real stories.
    /// </summary>
    public ObservableCollection<MemberChannel> AllStories { get; private set; }
    private Dictionary<string, MemberChannel> AllStoriesOriginal { get; set; }
    public ObservableCollection<MemberChannel> AllChats { get; private set; }
    /// <summary>
    /// Holds every chat, including those that EnsureChatVisible keeps out of AllChats. Lookups by
    /// Guid go here.
    /// </summary>
    private Dictionary<string, MemberChannel> AllChatsOriginal { get; set; }
    public bool ShowNewChatButton
    {
        get => _showNewChatButton;
        set
        {
            _showNewChatButton = value;
            RaisePropertyChanged(nameof(ShowNewChatButton));
        }
    }

    /// <summary>
    /// Read from AccountManager on every access; RaiseUserIsEnrolled notifies the view when it
    /// changes.
    /// </summary>
    public static bool UserEnrolled => AccountManager.SharedInstance().UserIsEnrolled();

    /// <summary>
    /// Decides whether HasAnyDisplayingChannels checks stories or chats; ShowStories and
    /// ShowGroupChannels switch it.
    /// </summary>
    private bool _showingStories = true;

    public ChannelsViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService) : base(logFactory, navigationService)
    {
        ShowAddClassCommand = new MvxCommand(ShowAddClassView);
        ShowNewChatCommand = new MvxCommand(ShowNewChat);
        _memberComparer = new MemberChannelComparer();
        AllStories = new ObservableCollection<MemberChannel>();
        AllStoriesOriginal = new Dictionary<string, MemberChannel>();
        AllChatsOriginal = new Dictionary<string, MemberChannel>();
        AllChats = new ObservableCollection<MemberChannel>();
        _channelsForEachStudent = new Dictionary<string, MemberChannelWildcardStudentSection>();
        _needLoadStudentGuids = new Dictionary<string, List<MemberChannel>>();
        // Published globally so that other code reaches this instance through App; the most
        // recently constructed instance wins.
        App.ChannelsViewModel = this;
    }

    public static void ManageFirstLoad()
    {
        // Runs in the background without being awaited, so the caller returns at once.
        Task.Run(async () =>
        {
            await AccountManager.SharedInstance().StartAccountIfLogged();
        });
    }

    public MemberChannelComparer Comparer => _memberComparer ?? (_memberComparer = new MemberChannelComparer());

    public MemberChannel GetIndividualChatChannelWithUserFromAllChannels(string userGUID)
    {
        // Searches the dictionary, so hidden chats are found as well. When several individual
        // chats contain the user, the first one enumerated is returned.
        var channels = AllChatsOriginal.Values.Where(x => x.IsIndividualChat() && x.ContainsAdmin(userGUID)).ToList();
        return channels.Count > 0 ? channels[0] : null;
    }

    public override void ViewAppeared()
    {
        base.ViewAppeared();
        // With no account, loading is flagged and the account start is kicked off. With an account
        // but no enrollment, nothing happens here.
        if (AccountManager.SharedInstance().CurrentAccount() == null)
        {
            IsLoading = true;
            ManageFirstLoad();
        }
        else if (UserEnrolled)
        {
            LoadChannels();
        }
    }

    #region Observer

    private void AddOrUpdateChannel(MemberChannel channel)
    {
        // A channel with an empty or null Guid is ignored.
        if (!string.IsNullOrEmpty(channel.Guid))
        {
            if (channel.IsWall())
            {
                // The old entry is removed first, because Dictionary.Add throws on a duplicate
                // key. Removing it also lets the updated story be reinserted at its sorted place.
                if (AllStoriesOriginal.ContainsKey(channel.Guid))
                {
                    AllStories.RemoveAll(x => x.Guid == channel.Guid);
                    AllStoriesOriginal.Remove(channel.Guid);
                    // Lowers the student section's count, and may drop the header; the story is
                    // counted again below if it stays.
                    RemoveOrUpdateSectionIfNecessary(channel);
                }
                // A disabled story is dropped from both the list and the dictionary, and its
                // student section count goes down; a story that stays is counted again.
                if (!channel.Disabled)
                {
                    AddStudenSectionIfNecessary(channel);
                    AllStories.AddSorted(channel, Comparer);
                    AllStoriesOriginal.Add(channel.Guid, channel);
                }

            }
            else
            {
                // The individual-chat title is set before the chat is reinserted, so that the
                // sorted insert sees it.
                channel.SetIndividualChatTitleIfNecessary();
                if (AllChatsOriginal.ContainsKey(channel.Guid))
                {
                    AllChats.RemoveAll(x => x.Guid == channel.Guid);
                    AllChatsOriginal.Remove(channel.Guid);
                }
                // A chat for which EnsureChatVisible returns false is still stored in the
                // dictionary below, but it is left out of the visible list.
                if (channel.EnsureChatVisible())
                {
                    AllChats.AddSorted(channel, Comparer);
                }
                AllChatsOriginal.Add(channel.Guid, channel);
            }
            // Runs for both stories and chats, so an open channel manager sees the newest data;
            // removals do not reach it.
            OpenChannelsCaches.UpdateChannel(channel);
        }
    }

    private void RemoveChannel(MemberChannel channel)
    {
        if (!string.IsNullOrEmpty(channel.Guid))
        {
            if (channel.IsWall())
            {
                if (AllStoriesOriginal.ContainsKey(channel.Guid))
                {
                    // The filter spares wildcard entries, so a header or add-channel entry that
                    // shares the Guid is not removed.
                    AllStories.RemoveAll(x => x.Guid == channel.Guid && !x.IsAddChannelWildcard() && !x.IsStudentSectionWildcard());
                    AllStoriesOriginal.Remove(channel.Guid);
                }
                // Called even when the dictionary did not hold the story.
                RemoveOrUpdateSectionIfNecessary(channel);
            }
            else
            {
                if (AllChatsOriginal.ContainsKey(channel.Guid))
                {
                    AllChats.RemoveAll(x => x.Guid == channel.Guid);
                    AllChatsOriginal.Remove(channel.Guid);
                }
            }
        }
    }

    private void ProcessChanges(List<MemberChannel> added, List<MemberChannel> updates, List<MemberChannel> removes)
    {
        // Removals run first. A batch that both removes and adds a Guid therefore ends with the
        // channel present. Updates take the same path as additions.
        removes?.ForEach(RemoveChannel);
        added?.ForEach(AddOrUpdateChannel);
        updates?.ForEach(AddOrUpdateChannel);
        AddWildcardNewCodeIfNecessary();
        LoadPendingStudents();
    }

    #endregion

    public bool HasAnyDisplayingChannels()
    {
        return _showingStories ? HasAnyStories() : HasAnyChats();
    }

    public bool HasAnyStories()
    {
        // Example: the wildcard plus one story gives a count of 2 > 1, which is true; the wildcard
        // alone gives 1 > 1, which is false. Section headers count as entries.
        return AllStories != null && AllStories.Count > (_addChannelsWildcard != null ? 1 : 0);
    }

    public bool HasAnyChats()
    {
        return AllChats != null && AllChats.Any();
    }

    public bool IsShowingStories()
    {
        return _showingStories;
    }

    public IMvxCommand ShowAddClassCommand { get; private set; }

    public IMvxCommand ShowNewChatCommand { get; private set; }

    public Task RaiseUserIsEnrolled()
    {
        return RaisePropertyChanged(nameof(UserEnrolled));
    }

    public void LoadChannels()
    {
        // Runs in the background and is not awaited; it allows 5 retries of the observer
        // registration.
        Task.Run(async () =>
        {
            await SetObserverForChannelMembers(5);
        });
    }

    public void ShowStories()
    {
        _showingStories = true;
        ShowNewChatButton = false;
    }

    public void ShowGroupChannels()
    {
        _showingStories = false;
        // Sandbox users, and the case with no current user, get no new-chat button.
        ShowNewChatButton = CurrentUser() != null && !CurrentUser().IsSandbox();
    }

    private async Task SetObserverForChannelMembers(int retry = 5)
    {
        // While registration is pending, IsLoading stays true across every retry.
        if (!_observerWorking)
        {
            IsLoading = true;
            await App.AwaitInternet();
            // An empty or null return from the observer registration is treated as success.
            if (string.IsNullOrEmpty(FirebaseManager.Instance.ObserveChangesInMemberChannels(ProcessChanges)))
            {
                IsLoading = false;
                FinishLoading = true;
                _observerWorking = true;
                await NextStepsAfterLoading();
            }
            else if (retry > 0)
            {
                // Each retry awaits internet again. With retry = 5 there are up to six attempts in
                // total, and after that the login is retried.
                await SetObserverForChannelMembers(retry - 1);
            }
            else
            {
                await AccountManager.SharedInstance().RetryLogin(10);
            }
        }
        else
        {
            await NextStepsAfterLoading();
        }
    }

    private void ShowAddClassView()
    {
        // Navigation is ignored while loading, and the same holds in ShowNewChat.
        if (!IsLoading)
        {
            NavigationService.Navigate<AddClassViewModel, EmptyParameters>(new EmptyParameters());
        }
    }

    private void ShowNewChat()
    {
        if (!IsLoading)
        {
            NavigationService.Navigate<NewIndividualChatViewModel, EmptyParameters>(new EmptyParameters());
        }
    }

    public async Task NextStepsAfterLoading()
    {
        try
        {
            App.MenuViewModel?.RaiseSchoolLogo();
            await Task.Delay(500);
            // This is read after a 500 ms wait. When a notification channel is found, it is opened
            // on the main thread with from = 2, and the store review is skipped.
            var memberChannel = PushNotificactionChannel();
            if (memberChannel != null)
            {
                App.NavigationService.RunOnMainThread(() =>
                {
                    ShowChannelMessages(memberChannel, 2);
                });
                return;
            }
            CrossStoreReview.ReviewIfItsTime();
        }
        catch (Exception ex)
        {
            // Errors are reported to SentryManager and swallowed, so the caller never sees them.
            SentryManager.CaptureException(ex);
        }
    }

    public void ShowChannelMessages(MemberChannel memberChannel, int from = 1)
    {
        // Null and wildcard entries are ignored, so tapping a header or the add entry opens
        // nothing.
        if (memberChannel != null && !memberChannel.IsStudentSectionWildcard() && !memberChannel.IsAddChannelWildcard())
        {
            // The channel is registered in OpenChannelsCaches before navigation, and
            // MessagesViewModel receives only the Guid.
            OpenChannelsCaches.SetNewOpenChannelManager(memberChannel);
            if (memberChannel.IsWall())
            {
                // Logged only for stories. from is 1 by default and 2 when the call comes from a
                // push notification.
                KibanaManager.LogNotifyOpen(from);
            }
            NavigationService.Navigate<MessagesViewModel, StringParameters>(new StringParameters(memberChannel.Guid, null));
        }
    }

    public void TryShowChannelMessages(string memberChannelGuid, bool retry = true)
    {
        // Only chats are searched, so a story Guid is never found here.
        var channel = AllChatsOriginal.GetValueOrDefault(memberChannelGuid);
        if (channel != null)
        {
            ShowChannelMessages(channel);
            return;
        }
        if (retry)
        {
            // One delayed retry after 700 ms, back on the main thread with retry = false. That
            // gives at most two attempts, and the call then gives up silently.
            Task.Run(async () =>
            {
                await Task.Delay(700);
                App.NavigationService.RunOnMainThread(() =>
                {
                    TryShowChannelMessages(memberChannelGuid, false);
                });
            });
        }
    }

    private void AddStudenSectionIfNecessary(MemberChannel channel)
    {
        // Sections exist only for family users and only for stories that carry a StudentGuid.
        if (CurrentUser().IsFamily() && !string.IsNullOrWhiteSpace(channel.StudentGuid))
        {
            var student = StudentCache.GetStudent(channel.StudentGuid);
            if (student != null)
            {
                // An existing header's count goes up; otherwise a new header is sorted into
                // AllStories and stored under the custom guid.
                if (_channelsForEachStudent.ContainsKey(student.GetCustomGuid()))
                {
                    _channelsForEachStudent[student.GetCustomGuid()].AddChannel(channel.StudentGuid);
                }
                else
                {
                    var section = new MemberChannelWildcardStudentSection(student.GetCustomGuid(), student.Guid, student.GetFullName());
                    AllStories.AddSorted(section, Comparer);
                    _channelsForEachStudent.Add(student.GetCustomGuid(), section);
                }
                // Tags the story with its header's key.
                channel.SetCustomStudentGuid(student.GetCustomGuid());
                return;
            }
            // For an unknown student, the story is queued; several stories of one student share a
            // single list and a single fetch.
            _needLoadStudents = true;
            if (!_needLoadStudentGuids.TryGetValue(channel.StudentGuid, out var pendingChannels))
            {
                var channels = new List<MemberChannel> { channel };
                _needLoadStudentGuids.Add(channel.StudentGuid, channels);
                return;
            }
            pendingChannels.Add(channel);
        }
    }

    private void RemoveOrUpdateSectionIfNecessary(MemberChannel channel)
    {
        // Mirrors AddStudenSectionIfNecessary. If the student is no longer cached, or has no
        // header, nothing changes.
        if (CurrentUser().IsFamily() && !string.IsNullOrWhiteSpace(channel.StudentGuid))
        {
            var student = StudentCache.GetStudent(channel.StudentGuid);
            if (student != null && _channelsForEachStudent.ContainsKey(student.GetCustomGuid()))
            {
                var section = _channelsForEachStudent[student.GetCustomGuid()];
                section.RemoveChannel();
                if (!section.HasChannels())
                {
                    // The header and its entry go once its last story is gone, so a story that
                    // comes back gets a header again.
                    AllStories.Remove(section);
                    _channelsForEachStudent.Remove(student.GetCustomGuid());
                }
            }
        }
    }

    /// <summary>
    /// Runs at most one fetch at a time, guarded by _loadingStudents. After a fetch its students
    /// leave the queue and the stories queued meanwhile are fetched next; a failed fetch clears the
    /// queue, so channels still without a student after a failure stay without a section.
    /// </summary>
    private void LoadPendingStudents()
    {
        if (_needLoadStudents && !_loadingStudents)
        {
            _loadingStudents = true;
            if (_needLoadStudentGuids.Count > 0)
            {
                // This snapshot of the queued keys decides what is fetched and later removed; keys
                // queued during the fetch are not part of it.
                var members = new List<GuidWrapper>();
                foreach (var studentGuid in _needLoadStudentGuids.Keys)
                {
                    members.Add(new GuidWrapper(studentGuid));
                }
                if (members.Count > 0)
                {
                    Task.Run(async () =>
                    {
                        // Runs off the main thread; every change to the queue and the sections is
                        // posted back below.
                        WSConnector conn = new WSConnector(CurrentUser());
                        var wsResult = await conn.RefreshStudentsCache(members);
                        // The queue and the sections are read and changed on the main thread, where
                        // the observer's batches change them too.
                        App.NavigationService.RunOnMainThread(() =>
                        {
                            if (!wsResult.IsSuccess())
                            {
                                ResetPendingStudents();
                            }
                            else
                            {
                                // New sections are collected here and added in one resort.
                                var newParts = new List<MemberChannel>();
                                foreach (var studentGuid in members.Select(member => member.guid))
                                {
                                    // A student that the refresh still did not put in the cache
                                    // gets no header, and its stories keep no custom guid.
                                    var student = StudentCache.GetStudent(studentGuid);
                                    if (student != null)
                                    {
                                        if (_channelsForEachStudent.ContainsKey(student.GetCustomGuid()))
                                        {
                                            _channelsForEachStudent[student.GetCustomGuid()].AddChannel(studentGuid);
                                        }
                                        else
                                        {
                                            var section = new MemberChannelWildcardStudentSection(student.GetCustomGuid(), student.Guid, student.GetFullName());
                                            newParts.Add(section);
                                            _channelsForEachStudent.Add(student.GetCustomGuid(), section);
                                        }
                                        // The key is still present, because the snapshot's keys
                                        // leave the queue only after this loop.
                                        var channels = _needLoadStudentGuids[studentGuid];
                                        if (channels != null)
                                        {
                                            foreach (var pendingChannel in channels)
                                            {
                                                pendingChannel.SetCustomStudentGuid(student.GetCustomGuid());
                                            }
                                        }
                                    }
                                }
                                AllStories.ResortWithExtra(newParts, Comparer);
                                // Only the fetched students leave the queue; stories queued during the
                                // fetch get a fetch of their own.
                                members.ForEach(member => _needLoadStudentGuids.Remove(member.guid));
                                _loadingStudents = false;
                                // Handles stories queued during the fetch. If none were queued,
                                // the empty queue reaches ResetPendingStudents and the flags are
                                // cleared.
                                LoadPendingStudents();
                            }
                        });
                    });
                    return;
                }
                // Reached with an empty queue as well; it clears the flags, so later stories can
                // start a new fetch.
                ResetPendingStudents();
                return;
            }
            ResetPendingStudents();
        }
    }

    private void AddWildcardNewCodeIfNecessary()
    {
        // Teachers never get the add-channel entry. For the others it appears once any entry
        // exists, and a section header alone is enough.
        if (!CurrentUser().IsTeacher() && AllStories != null && AllStories.Any() && _addChannelsWildcard == null)
        {
            _addChannelsWildcard = new MemberChannelWildcardAddChannel();
            AllStories.AddSorted(_addChannelsWildcard, Comparer);
        }
    }

    private MemberChannel PushNotificactionChannel()
    {
        MemberChannel found = null;
        // A notification Guid takes precedence and is matched only against visible chats.
        // Otherwise the notification name is matched only against story titles, using exact string
        // equality.
        if (!string.IsNullOrEmpty(OneSignalManager.NotificationChannelGuid))
        {
            if (AllChats != null && AllChats.Count > 0)
            {
                for (var i = 0; found == null && i < AllChats.Count; i++)
                {
                    var chat = AllChats[i];
                    if (!string.IsNullOrEmpty(chat.Guid) && !chat.IsAddChannelWildcard() && !chat.IsStudentSectionWildcard() && chat.Guid == OneSignalManager.NotificationChannelGuid)
                    {
                        found = chat;
                    }
                }
            }
        }
        else if (!string.IsNullOrEmpty(OneSignalManager.NotificationChannelName) && AllStories != null && AllStories.Count > 0)
        {
            for (var i = 0; found == null && i < AllStories.Count; i++)
            {
                var story = AllStories[i];
                if (!string.IsNullOrEmpty(story.Title) && !string.IsNullOrEmpty(story.Guid) && !story.IsAddChannelWildcard() && !story.IsStudentSectionWildcard() && story.Title.Equals(OneSignalManager.NotificationChannelName))
                {
                    found = story;
                }
            }
        }
        // The notification is cleared whether or not a match was found, so it is handled once.
        OneSignalManager.ResetNotificationChannel();
        return found;
    }

    private void ResetPendingStudents()
    {
        // Clearing the queue drops the stories still waiting; they stay without a header until
        // they arrive again in a later batch.
        _needLoadStudents = false;
        _loadingStudents = false;
        _needLoadStudentGuids.Clear();
    }
}
