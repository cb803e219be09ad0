/*
 * Keeps the client-side state of one open channel: a sorted list of chat messages, its members
 * and, for stories, its group channels. Firebase observers fill these lists, and each snapshot is
 * applied as removes, then adds, then updates. Message snapshots also rebuild date-section entries
 * and the sender titles and triangles inside the same list, so views bound to ChatMessages get the
 * display order directly. Paging opens one more observer for each page, and every message observer
 * is kept until FinishInstance disposes them. A one-shot timer sends a last-seen update for the
 * channel, first after 200 ms and then every 60 s while updates succeed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;
using MvvmCross.Base;
using MvvmCross.ViewModels;

namespace Zalnevan.Core.Managers
{
    /// <summary>
    /// Derives from MvvmCross's notifier so CanLoadMore can be bound; Message and the collection
    /// properties raise no notification when they are set.
    /// </summary>
    public class OpenChannelManager : MvxNotifyPropertyChanged
    {
        private string _message;

        public string Message
        {
            get => _message;
            set
            {
                // Stores at most 2000 characters: a 2500-character value keeps its first 2000, and
                // shorter values are stored as given. A null value throws, because Length is read.
                const int max = 2000;
                _message = value.Length <= max ? value : value.Substring(startIndex: 0, max);
            }
        }
        private bool _canLoadMore;
        /// <summary>
        /// Cleared while a page of older messages is being requested and set again only when a page
        /// returns messages, so it also blocks overlapping LoadMoreMessages calls; every change
        /// raises a notification.
        /// </summary>
        public bool CanLoadMore { get => _canLoadMore; protected set { _canLoadMore = value; RaisePropertyChanged(nameof(CanLoadMore)); } }
        public MemberChannel MemberChannel { get; protected set; }
        public ObservableCollection<ChatMessage> ChatMessages {  get; protected set; }
        public List<GroupChannel> GroupChannels { get; protected set; }
        public ObservableCollection<Member> Members { get; protected set; }

        /// <summary>
        /// Set by the first snapshot of the live observer; together with the saved observers it
        /// tells GetCurrentMessages whether to subscribe again.
        /// </summary>
        private bool _firstLoad;
        /// <summary>
        /// Created once by AddNewMemberWildcardIfNecessary; being non-null also records that the
        /// wildcard entry is already in Members.
        /// </summary>
        private MemberWildcardChannelDetails _memberWildcardChannelDetails;
        /// <summary>
        /// These comparers fix the order used by every AddSorted call on ChatMessages and Members.
        /// </summary>
        private readonly ChatMessageComparer chatMessageComparer;
        private readonly Member.MemberNameComparer memberComparer;
        /// <summary>
        /// Attachment cache keyed by attachment Guid, rebuilt from each fetch in
        /// GetChannelAttachments.
        /// </summary>
        private Dictionary<string, Attachment> _channelAttachments;
        /// <summary>
        /// Owner-to-title-colour cache; its current count is the index for the next new owner's
        /// colour.
        /// </summary>
        private Dictionary<string, int> _dictUserColors;

        /// <summary>
        /// Holds the live message observer plus one observer for each loaded page;
        /// StopAllMessageObservers disposes them.
        /// </summary>
        private readonly List<IDisposable> _messageObservers;
        private IDisposable _groupChannelsObserver;
        private IDisposable _membersObserver;

        /// <summary>
        /// Group channel Guid returned by the web service for a non-teacher on a wall; it is looked
        /// up once and then reused.
        /// </summary>
        private string _mainChannelGuid;
        private Timer _lastSeenUpdateTimer;

        /// <summary>
        /// Creates ChatMessages and Members up front, so both start non-null; GroupChannels stays
        /// null until a story needs it, and _channelAttachments stays null until the first
        /// attachment fetch.
        /// </summary>
        public OpenChannelManager(MemberChannel channel)
        {
            MemberChannel = channel;
            _messageObservers = new List<IDisposable>();
            ChatMessages = new ObservableCollection<ChatMessage>();
            Members = new ObservableCollection<Member>();
            chatMessageComparer = new ChatMessageComparer();
            memberComparer = new Member.MemberNameComparer();
            _dictUserColors = new Dictionary<string, int>();
        }

        /// <summary>
        /// Disposes the message, group-channel and member observers; the last-seen timer is stopped
        /// separately through StopLastSeenTimer.
        /// </summary>
        public void FinishInstance()
        {
            StopAllMessageObservers();
        }

        /// <summary>
        /// Subscribes only when no first snapshot has arrived yet or no observer has been saved.
        /// Otherwise it just calls success, because the existing observer keeps ChatMessages
        /// current. The list is cleared first so the first snapshot rebuilds it. The subscription
        /// is started from a thread-pool task with fromReference -1.
        /// </summary>
        public void GetCurrentMessages(Action success, Action stopLoading, Action<string> error)
        {
            //If is first time loading open observer if not trigger first
            if (!_firstLoad || _messageObservers.Count == 0)
            {
                ChatMessages.Clear();
                System.Threading.Tasks.Task.Run(() =>
                {
                    FirebaseManager.Instance.ObserveChangesInChannelMessages(
                        MemberChannel.Guid,
                        success: (added, updates, removes) =>
                        {
                            //Proccess data
                            ProccessMessageChanges(added, updates, removes);
                            // Only the first snapshot turns paging on; after that,
                            // LoadMoreMessages alone changes CanLoadMore. success runs after every
                            // snapshot.
                            if (!_firstLoad)
                            {
                                _firstLoad = true;
                                CanLoadMore = true;
                            }
                            success();
                        },
                        firstLoad: (observer) =>
                        {
                            // The observer is saved so FinishInstance can dispose it and so later
                            // calls skip subscribing again.
                            SaveMessageObserver(observer);
                            stopLoading();
                        },
                        error,
                        fromReference: -1
                    );
                });
            }
            else
            {
                success(); //Alredy have observers and first load
            }
        }

        /// <summary>
        /// Requests an older page only when paging is on and at least five messages are loaded; in
        /// every other case success is called at once. CanLoadMore is cleared before the task
        /// starts, so a second call made before the page arrives gets only success. The page is a
        /// further observer starting at GetFirstMessageReference; when that returns -1, success is
        /// called without subscribing.
        /// </summary>
        public void LoadMoreMessages(Action success, Action firstLoad, Action<string> error)
        {
            if (CanLoadMore && ChatMessages.Count >= 5)
            {
                if (ChatMessages != null)
                {
                    CanLoadMore = false;
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        long fromReference = GetFirstMessageReference();
                        if (fromReference != -1)
                        {
                            FirebaseManager.Instance.ObserveChangesInChannelMessages(
                                MemberChannel.Guid,
                                success: (added, updates, removes) =>
                                {
                                    // Processed here, on the thread that delivers every snapshot,
                                    // so a page never changes the list at the same time as the
                                    // live observer or another page.
                                    //Proccess data
                                    ProccessMessageChanges(added, updates, removes);
                                    // An empty page (added null or count 0) leaves CanLoadMore
                                    // false, so later LoadMoreMessages calls only call success.
                                    System.Threading.Tasks.Task taskLoadMore = System.Threading.Tasks.Task.Run(async () =>
                                    {
                                        //Delay for Section and title sorting
                                        await System.Threading.Tasks.Task.Delay(50);
                                        //Can load more messages only if didnt load more and came more than 0
                                        if (!CanLoadMore && added != null && added.Count >= 1)
                                        {
                                            CanLoadMore = true;
                                        }
                                    });
                                },
                                firstLoad: (disposable) =>
                                {
                                    // Success is reported when the page observer is delivered;
                                    // that observer is then kept with the others until
                                    // FinishInstance.
                                    SaveMessageObserver(disposable);
                                    success();
                                },
                                error,
                                fromReference
                            );
                        }
                        else
                        {
                            success();
                        }
                    });
                }
                else
                {
                    GetCurrentMessages(firstLoad, success, error);
                }
            }
            else
            {
                success();
            }
        }


        /// <summary>
        /// Returns the Guids of the other group channels a story targets, or the public Guid of a
        /// broadcast channel. It returns null for any other channel and for a broadcast without a
        /// public Guid. For a story, GroupChannels is used when it is set; otherwise the list is
        /// fetched once and a group-channel observer is started for later calls.
        /// </summary>
        public async System.Threading.Tasks.Task<List<string>> GetAllTargetChannels(int target)
        {
            //Only for story
            if (MemberChannel.IsStory())
            {
                List<GroupChannel> channels = GroupChannels;
                if (channels == null)
                {
                    channels = await FirebaseManager.Instance.GetGroupChannels(MemberChannel.Guid);
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        // ObserveGroupChannels sets GroupChannels to an empty list at once, so a
                        // later call reads that list, possibly still empty, instead of fetching
                        // again.
                        ObserveGroupChannels();
                    }); //To save data in the list updated
                }
                List<string> guids = new List<string>();
                if (channels != null)
                {
                    foreach (GroupChannel channel in channels)
                    {
                        // Skips disabled channels, the story's own channel and any channel whose
                        // MatchesTarget rejects target.
                        if (!channel.Disabled && channel.Guid != MemberChannel.Guid && channel.MatchesTarget(target))
                        {
                            guids.Add(channel.Guid.ToString());
                        }
                    }
                }
                return guids;
            }
            else if (MemberChannel.IsBroadcast() && !string.IsNullOrEmpty(MemberChannel.GuidPublic))
            {
                return new List<string>() { MemberChannel.GuidPublic };
            }
            return null;
        }

        private void ObserveGroupChannels()
        {
            // Guarded by _groupChannelsObserver, which is assigned only when the firstLoad
            // callback runs.
            if (_groupChannelsObserver == null)
            {
                GroupChannels = new List<GroupChannel>();
                FirebaseManager.Instance.ObserveChangesInGroupChannels(
                    MemberChannel.Guid,
                    success: ProccessGroupChannelChanges,
                    firstLoad: (observer) =>
                    {
                        _groupChannelsObserver = observer;
                    }
                );
            }
        }

        /// <summary>
        /// Works on a copy of Members, so observer updates do not affect the loop. When Members is
        /// empty and no member observer exists, members are fetched directly and an observer is
        /// started for later calls. Members with ItsAMeMario true, the channel-details wildcard,
        /// members that do not match target and members with an empty Guid are left out. A null
        /// fetch gives an empty list.
        /// </summary>
        public async System.Threading.Tasks.Task<List<string>> GetAllTargetedChannelMembers(int target)
        {
            //Its for all channels, either story or group chat, but can be null
            List<Member> members = Members.ToList();
            //If is empty have to download it
            if (members.Count == 0 && _membersObserver == null)
            {
                members = await FirebaseManager.Instance.GetChannelMembers(MemberChannel.Guid);
                await System.Threading.Tasks.Task.Run(() =>
                {
                    ObserveChannelMembers();
                });
            }
            List<string> guids = new List<string>();
            if (members != null)
            {
                foreach (Member member in members)
                {
                    if (!member.ItsAMeMario() && !member.IsChannelDetailsWildcard() && member.MatchesTarget(target) && !string.IsNullOrEmpty(member.Guid))
                    {
                        guids.Add(member.Guid.ToString());
                    }
                }
            }
            return guids;
        }

        /// <summary>
        /// Starts the member observer and calls success after each applied snapshot; when an
        /// observer already exists, success is called once, without waiting.
        /// </summary>
        public void GetAllChannelMembers(Action success)
        {
            if (_membersObserver == null)
            {
                //Only use on chats
                Members.Clear();
                FirebaseManager.Instance.ObserveChangesInChannelMembers(
                    MemberChannel.Guid,
                    success: (added, updates, removes) =>
                    {
                        //Proccess data
                        ProccessChannelMemberChanges(added, updates, removes);
                        success();
                    },
                    firstLoad: (observer) =>
                    {
                        _membersObserver = observer;
                    }
                );
            }
            else
            {
                success();
            }
        }

        /// <summary>
        /// Splits members for one message into two collections: index 0 holds those whose LastSeen
        /// IsAfter the message date, and index 1 holds the rest. Members come from a copy or a
        /// one-time fetch, as in GetAllTargetedChannelMembers, and a null fetch returns an empty
        /// outer collection. Stories keep only members the message targets, walls apply the same
        /// test to each member, and other channel types include everyone.
        /// </summary>
        public async System.Threading.Tasks.Task<ObservableCollection<ObservableCollection<Member>>> GetReadDeliveredMembersFor(ChatMessage message)
        {
            ObservableCollection<ObservableCollection<Member>> retList = new ObservableCollection<ObservableCollection<Member>>();
            List<Member> members = Members.ToList();
            //If is empty have to download it
            if (members.Count == 0 && _membersObserver == null)
            {
                members = await FirebaseManager.Instance.GetChannelMembers(MemberChannel.Guid);
                await System.Threading.Tasks.Task.Run(() =>
                {
                    ObserveChannelMembers();
                });
            }
            if (members != null)
            {
                if (MemberChannel.IsStory())
                {
                    members = members.Where(message.IsTarget).ToList();
                }
                ObservableCollection<Member> read = new ObservableCollection<Member>();
                ObservableCollection<Member> delivered = new ObservableCollection<Member>();
                foreach (Member member in members)
                {
                    bool check = true;
                    if (MemberChannel.IsWall())
                    {
                        check = message.IsTarget(member);
                    }
                    if (check)
                    {
                        // Cached info is loaded before LastSeen is compared, so the split uses the
                        // cached value.
                        member.SetInfoFromCache();
                        if (member.LastSeen.IsAfter(message.Date))
                        {
                            read.Add(member);
                        }
                        else
                        {
                            delivered.Add(member);
                        }
                    }
                }
                retList.Add(read);
                retList.Add(delivered);
            }
            return retList;
        }

        /// <summary>
        /// Same subscription as GetAllChannelMembers, but with no caller callback; snapshots go
        /// straight to ProccessChannelMemberChanges.
        /// </summary>
        private void ObserveChannelMembers()
        {
            if (_membersObserver == null)
            {
                //Only use on chats
                Members.Clear();
                FirebaseManager.Instance.ObserveChangesInChannelMembers(
                    MemberChannel.Guid,
                    success: ProccessChannelMemberChanges,
                    firstLoad: (observer) =>
                    {
                        _membersObserver = observer;
                    }
                );
            }
        }

        public bool Started()
        {
            // The constructor always sets ChatMessages, so this returns false only if a subclass
            // clears it.
            return ChatMessages != null;
        }

        public bool HasMessages()
        {
            return ChatMessages != null && ChatMessages.Count > 0;
        }

        public int MessageCount()
        {
            if (ChatMessages == null)
                return 0;
            return ChatMessages.Count;
        }

        public bool HasMembers()
        {
            return Members != null && Members.Count > 0;
        }

        public int MembersCount()
        {
            if (Members == null)
                return 0;
            return Members.Count;
        }

        public ChatMessage GetChatMessage(String messageGuid)
        {
            if (HasMessages())
            {
                // Returns the first message with the given Guid, or null when nothing matches or
                // the list is empty.
                return ChatMessages.FirstOrDefault((message) => message.Guid == messageGuid);
            }
            return null;
        }

        public string GetChannelGuid()
        {
            if (MemberChannel != null)
            {
                return MemberChannel.Guid;
            }
            return null;
        }

        public int GetChannelType()
        {
            if (MemberChannel != null)
            {
                // Returns 0 when there is no channel.
                return MemberChannel.Type;
            }
            return 0;
        }

        private void SaveMessageObserver(IDisposable messageObserver)
        {
            if (_messageObservers != null)
            {
                _messageObservers.Add(messageObserver);
            }
        }

        /// <summary>
        /// Disposes each observer but keeps the list and fields as they are, so afterwards
        /// GetCurrentMessages still finds observers and only calls success.
        /// </summary>
        private void StopAllMessageObservers()
        {
            if (_messageObservers != null)
            {
                foreach (IDisposable observer in _messageObservers)
                {
                    observer.DisposeIfDisposable();
                }
            }
            if (_groupChannelsObserver != null)
            {
                _groupChannelsObserver.DisposeIfDisposable();
            }
            if (_membersObserver != null)
            {
                _membersObserver.DisposeIfDisposable();
            }
        }

        /// <summary>
        /// Applies a locally created message through the same path as snapshots, then rebuilds
        /// sections and titles across the whole list.
        /// </summary>
        public void AddUserChatMessage(ChatMessage message)
        {
            AddOrUpdateChatMessage(message);
            RefreshDateSectionsAndTitles();
        }

        public void RemoveUserChatMessage(ChatMessage message)
        {
            RemoveChatMessage(message);
            RefreshDateSectionsAndTitles();
        }

        /// <summary>
        /// Updates replace rather than modify: the old copy is removed, then the new one is
        /// inserted at its comparer position. A message marked Deleted is only removed, so an
        /// update with Deleted set takes it off the list.
        /// </summary>
        private void AddOrUpdateChatMessage(ChatMessage message)
        {
            if (ChatMessages != null)
            {
                RemoveChatMessage(message); //To update takes the old value
                if (!message.Deleted)
                {
                    ChatMessages.AddSorted(message, chatMessageComparer);
                }
            }
        }

        private void RemoveChatMessage(ChatMessage message)
        {
            // Besides matching Guids, handling a welcome message also drops welcome messages from
            // other owners. After AddOrUpdateChatMessage, only this owner's welcome messages
            // remain.
            ChatMessages?.RemoveAll(x =>
                                        //Same guid
                                        message.Guid == x.Guid ||
                                        //Removed welcome message from other user? will remove it too
                                        (message.IsWelcomeMessage() && x.IsWelcomeMessage() && !message.SameOwner(x)));
        }

        /// <summary>
        /// Removes run before adds and updates, so a snapshot that removes and re-adds the same
        /// Guid ends with that message present. Sections and titles are rebuilt once per snapshot,
        /// not once per message.
        /// </summary>
        private void ProccessMessageChanges(List<ChatMessage> added, List<ChatMessage> updates, List<ChatMessage> removes)
        {
            removes?.ForEach(RemoveChatMessage);
            added?.ForEach(AddOrUpdateChatMessage);
            updates?.ForEach(AddOrUpdateChatMessage);
            RefreshDateSectionsAndTitles();
        }

        private void AddOrUpdateGroupChannel(GroupChannel groupChannel)
        {
            // Group channels are appended unsorted, after any entry with the same Guid is removed.
            if (GroupChannels != null)
            {
                RemoveGroupChannel(groupChannel);
                GroupChannels.Add(groupChannel);
            }
        }

        private void RemoveGroupChannel(GroupChannel groupChannel)
        {
            GroupChannels?.RemoveAll(x => groupChannel.Guid == x.Guid);
        }
        private void ProccessGroupChannelChanges(List<GroupChannel> added, List<GroupChannel> updates, List<GroupChannel> removes)
        {
            removes?.ForEach(RemoveGroupChannel);
            added?.ForEach(AddOrUpdateGroupChannel);
            updates?.ForEach(AddOrUpdateGroupChannel);
        }

        private void AddOrUpdateChannelMember(Member member)
        {
            if (Members != null)
            {
                // A known member is updated in place and keeps its current position, since nothing
                // is re-sorted; only a new member gets cached info and a sorted insert.
                IEnumerable<Member> founded = Members.Where(x => x.Guid == member.Guid);
                if (founded.Any())
                {
                    founded.First().SetInfoFrom(member);
                }
                else
                {
                    member.SetInfoFromCache();
                    Members.AddSorted(member, memberComparer);
                }
            }
        }

        private void RemoveChannelMember(Member member)
        {
            Members?.RemoveAll(x => member.Guid == x.Guid);
        }
        /// <summary>
        /// Each snapshot ends with AddNewMemberWildcardIfNecessary, which adds the wildcard at most
        /// once per instance.
        /// </summary>
        private void ProccessChannelMemberChanges(List<Member> added, List<Member> updates, List<Member> removes)
        {
            removes?.ForEach(RemoveChannelMember);
            added?.ForEach(AddOrUpdateChannelMember);
            updates?.ForEach(AddOrUpdateChannelMember);
            AddNewMemberWildcardIfNecessary();
        }

        /// <summary>
        /// Rebuilds the cache from a fresh fetch. Guids already cached keep their earlier
        /// Attachment object, new Guids take the fetched one, Guids no longer returned are dropped,
        /// and entries with an empty Guid are skipped. A null result empties the cache. Any
        /// exception is swallowed and leaves the previous cache; this includes a duplicate Guid in
        /// the fetched list, which makes Add throw before the assignment.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Attachment>> GetChannelAttachments()
        {
            //We maintain a local cache
            Dictionary<string, Attachment> dict = new Dictionary<string, Attachment>();
            if (_channelAttachments == null)
                _channelAttachments = new Dictionary<string, Attachment>();
            try
            {
                if (MemberChannel != null)
                {
                    List<Attachment> attachments = await FirebaseManager.Instance.GetChannelAttachments(MemberChannel.Guid);
                    if (attachments != null)
                    {
                        foreach (Attachment attachment in attachments)
                        {
                            if (!string.IsNullOrEmpty(attachment.Guid))
                            {
                                if (!_channelAttachments.ContainsKey(attachment.Guid))
                                    dict.Add(attachment.Guid, attachment);
                                else
                                    dict.Add(attachment.Guid, _channelAttachments[attachment.Guid]);
                            }
                        }
                        _channelAttachments = dict;
                    }
                    else
                    {
                        _channelAttachments.Clear();
                    }
                }
            }
            catch (Exception)
            {
                
            }
            // With no MemberChannel the cache is returned unchanged, which is empty on the first
            // call.
            return _channelAttachments.Values.ToList();
        }

        /// <summary>
        /// Drops the timer as well as stopping it, so the next SetLastSeenTimer builds a fresh one
        /// starting at 200 ms.
        /// </summary>
        public void StopLastSeenTimer()
        {
            if (_lastSeenUpdateTimer != null)
            {
                _lastSeenUpdateTimer.Stop();
                _lastSeenUpdateTimer = null;
            }
        }
        public void SetLastSeenTimer()
        {
            // Creates a timer only when none exists, so calls made while one is running or waiting
            // to be restarted are ignored.
            if (_lastSeenUpdateTimer == null)
            {
                _lastSeenUpdateTimer = new Timer
                {
                    Interval = 200 //200 miliseconds
                };
                _lastSeenUpdateTimer.Elapsed += TimerLastSeen;
                //Its false so we can start it after each render message
                _lastSeenUpdateTimer.AutoReset = false;
                _lastSeenUpdateTimer.Start();
            }
        }

        /// <summary>
        /// Restarts the one-shot timer with a 60 s interval; the Enabled check keeps a timer that
        /// is already running from being started twice.
        /// </summary>
        private void ResetLastSeenTimer()
        {
            if (_lastSeenUpdateTimer != null)
            {
                if (!_lastSeenUpdateTimer.Enabled)
                {
                    //Change interval to a bigger one
                    _lastSeenUpdateTimer.Interval = 60000; //60 seconds
                    _lastSeenUpdateTimer.Start();
                }
            }
        }
        /// <summary>
        /// Elapsed fires on a thread-pool thread, so the async update runs in its own task. The
        /// timer is re-armed only when the user is enrolled and the update returns true. Otherwise
        /// it stays stopped until StopLastSeenTimer and SetLastSeenTimer create a new one.
        /// </summary>
        private void TimerLastSeen(object sender, EventArgs e)
        {
            System.Threading.Tasks.Task.Run(async () =>
            {
                bool check = AccountManager.SharedInstance().UserIsEnrolled();
                if (check)
                {
                    check = await UpdateLastSeen();
                }
                if (check)
                {
                    ResetLastSeenTimer();
                }
            });
        }
        /// <summary>
        /// Chooses the channel whose last-seen value is written. For a non-teacher on a wall, it is
        /// the group channel Guid from the web service, cached after the first successful lookup.
        /// In every other case, it is the channel's own Guid. If the lookup fails the Guid stays
        /// empty, no update is sent, and the false result ends the timer cycle.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> UpdateLastSeen()
        {
            string channelGuid = string.Empty;
            ZalnevanAccount account = AccountManager.SharedInstance().CurrentAccount();
            //If is wall and is a student we have to search for the class
            if (MemberChannel.IsWall() && !account.IsTeacher())
            {
                if (string.IsNullOrEmpty(_mainChannelGuid))
                {
                    WSConnector ws = new WSConnector(account);
                    WSStringResponse response = await ws.FindGroupChannelGuid(MemberChannel.Guid);
                    if (response.Response.IsSuccess())
                    {
                        _mainChannelGuid = response.Value;
                    }
                }
                channelGuid = _mainChannelGuid;
            }
            else
            {
                channelGuid = MemberChannel.Guid;
            }
            return !string.IsNullOrEmpty(channelGuid) && await FirebaseManager.Instance.UpdateChannelLastSeen(channelGuid, MemberChannel.Guid);
        }

        /// <summary>
        /// Walks ChatMessages once. Between two adjacent non-section messages on different days,
        /// and before a welcome message not already preceded by a section, it inserts a section
        /// with the previous message's DateLong through the comparer. It removes consecutive
        /// sections and a leading section, and an existing section after a message takes that
        /// message's DateLong. When an item is removed, i stays put so the next item is read at the
        /// same index.
        /// </summary>
        private void RefreshDateSectionsAndTitles()
        {
            if (HasMessages())
            {
                int i = 0;
                ChatMessage prevMessage = null;
                while (i < ChatMessages.Count)
                {
                    ChatMessage message = ChatMessages[i];
                    if (prevMessage != null)
                    {
                        if (prevMessage.IsDateSection() && message.IsDateSection())
                        {
                            //Repeated date section should remove one
                            ChatMessages.Remove(message);
                        }
                        else if ((!prevMessage.IsDateSection() && !message.IsDateSection() && !prevMessage.Date.IsSameDay(message.Date))
                            || (!prevMessage.IsDateSection() && message.IsWelcomeMessage()))
                        {
                            //Not the same day from last message add section first
                            ChatMessageWildcardDateSection section = new ChatMessageWildcardDateSection(prevMessage.DateLong);
                            SetTitleIfNecessary(prevMessage);
                            SetTriangleIfNecessary(message);
                            ChatMessages.AddSorted(section, chatMessageComparer);
                            //Add 2 messages, because it will trigger this cycle twice
                            i += 2;
                            // The current message becomes prev, so the next item is compared with
                            // it and not with the inserted section.
                            prevMessage = message;
                        }
                        else if (!prevMessage.IsDateSection() && message.IsDateSection())
                        {
                            //Update to make sure it has the latest time in millis
                            ((ChatMessageWildcardDateSection)message).UpdateDateSection(prevMessage.DateLong);
                            SetTitleIfNecessary(prevMessage);
                            prevMessage = message;
                            i++;
                        }
                        else if (prevMessage.IsDateSection() && !message.IsDateSection())
                        {
                            //Just message after a date section
                            prevMessage = message;
                            SetTriangleIfNecessary(message);
                            i++;
                        }
                        else
                        {
                            // Messages without an owner keep whatever title and triangle state
                            // they already have.
                            if (message.HasOwner() && prevMessage.HasOwner())
                            {
                                if (message.Owner != prevMessage.Owner)
                                {
                                    //Different owners, show title and tringle
                                    SetTriangleIfNecessary(message);
                                    SetTitleIfNecessary(prevMessage);
                                }
                                else
                                {
                                    //Same owners, remove title and triangle
                                    RemoveTriangle(message);
                                    RemoveTitle(prevMessage);
                                }
                            }
                            prevMessage = message;
                            i++;
                        }
                    }
                    else
                    {
                        // A leading date section is removed, and the item that moves into index 0
                        // is examined next.
                        if (message.IsDateSection())
                        {
                            ChatMessages.Remove(message);
                        }
                        else
                        {
                            SetTriangleIfNecessary(message);
                            prevMessage = message;
                            i++;
                        }
                    }
                }
                if (prevMessage != null && !prevMessage.IsDateSection() && !prevMessage.IsWelcomeMessage())
                {
                    //Always add the last date and check if prev message isnt a welcome message
                    SetTitleIfNecessary(prevMessage);
                    // Like the sections made inside the loop, this one carries the last message's
                    // DateLong and is placed by the comparer.
                    ChatMessageWildcardDateSection section = new ChatMessageWildcardDateSection(prevMessage.DateLong);
                    ChatMessages.AddSorted(section, chatMessageComparer);
                }
            }
        }

        /// <summary>
        /// Titles appear only in group chats, on messages that have an owner, have no title yet and
        /// have ItsAMeMario false; the colour comes from the per-owner cache.
        /// </summary>
        private void SetTitleIfNecessary(ChatMessage message)
        {
            if ((MemberChannel.IsGroupChat() && !message.HasTitle() && message.HasOwner()) && !message.ItsAMeMario())
            {
                //Set title from current user
                message.SetOwnerAsTitle();
                message.SetTitleColor(GetColorForUserGuid(message));
            }
        }

        private void RemoveTitle(ChatMessage message)
        {
            // Removing titles and triangles, and setting triangles, only applies in group and
            // individual chats; other channel types keep their state.
            if (MemberChannel.IsGroupChat() || MemberChannel.IsIndividualChat())
            {
               //Set title to invisible
               message.ResetTitle();
            }
        }

        private void SetTriangleIfNecessary(ChatMessage message)
        {
            if (MemberChannel.IsGroupChat() || MemberChannel.IsIndividualChat())
            {
                message.ShowTriangle = true;
            }
        }

        private void RemoveTriangle(ChatMessage message)
        {
            if (MemberChannel.IsGroupChat() || MemberChannel.IsIndividualChat())
            {
                message.ShowTriangle = false;
            }
        }

        /// <summary>
        /// Each owner keeps one colour for as long as this manager exists. The first owner seen
        /// gets ConvertChatMessageTitleToUserNumber(0), the second gets
        /// ConvertChatMessageTitleToUserNumber(1), and so on. A null message gives 0.
        /// </summary>
        private int GetColorForUserGuid(ChatMessage message)
        {
            if (message != null)
            {
                int color = 0;
                if (_dictUserColors == null)
                {
                    _dictUserColors = new Dictionary<string, int>();
                }
                //Look for user color on cache
                if (_dictUserColors.ContainsKey(message.Owner))
                {
                    _dictUserColors.TryGetValue(message.Owner, out color);
                }
                //If didnt find new one
                if (color == 0)
                {
                    color = Converters.ConvertChatMessageTitleToUserNumber(_dictUserColors.Count);
                    _dictUserColors.Add(message.Owner, color);
                    return color;
                }
                return color; //Found on cache
            }
            return 0;
        }

        /// <summary>
        /// Reads from the end of the list. The first step takes ChatMessages[Count-1].DateLong and
        /// stops unless that value is -1; in that case it moves one item toward the front. Example:
        /// DateLongs 30, 20, 10 return 10. An empty list returns -1, which LoadMoreMessages treats
        /// as nothing to page from.
        /// </summary>
        private long GetFirstMessageReference()
        {
            long reference = -1;
            if (ChatMessages != null && ChatMessages.Count > 0)
            {
                for (int i = ChatMessages.Count - 1; reference == -1 && i >= 0; reference = ChatMessages[i].DateLong, i--);
            }
            return reference;
        }

        /// <summary>
        /// Adds the channel-details wildcard to Members once per instance, only in group chats and
        /// only when the current account is a teacher.
        /// </summary>
        private void AddNewMemberWildcardIfNecessary()
        {
            if (MemberChannel.IsGroupChat() && AccountManager.SharedInstance().CurrentAccount().IsTeacher() && _memberWildcardChannelDetails == null)
            {
                _memberWildcardChannelDetails = new MemberWildcardChannelDetails();
                Members.AddSorted(_memberWildcardChannelDetails, memberComparer);
            }
        }
    }
}
