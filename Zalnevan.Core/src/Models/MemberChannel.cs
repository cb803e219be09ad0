/*
 * Models a chat channel read from Firestore: its type, title, admins, last-message owner, and
 * timestamps stored as longs and converted lazily. MemberChannelComparer orders channel lists: it
 * places the wildcard entries, groups channels by custom student guid, and then puts the newest
 * update first. Individual chats are created with an empty title, so their title, subtitle and
 * initials are taken from the other admin's cached Member. The static Create methods build the
 * channel-plus-members dictionaries for new channels, always adding the current account.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Plugin.Firebase.Firestore;
using Zalnevan.Core.Caches;
using Zalnevan.Core.Managers;

namespace Zalnevan.Core.Models
{
    public class MemberChannelComparer : Comparer<MemberChannel>
    {
        public override int Compare(MemberChannel x, MemberChannel y)
        {
            // The add-channel wildcard sorts after every other entry, since false compares before
            // true.
            int result = x.IsAddChannelWildcard().CompareTo(y.IsAddChannelWildcard());
            if(result != 0)
            {
                return result;
            }
            // The arguments are swapped, so custom student guids come in reverse of
            // CompareStringFieldCustom order, and each student's channels stay together.
            result = StringExtension.CompareStringFieldCustom(y.StudentCustomGuid, x.StudentCustomGuid);
            if(result != 0)
            {
                return result;
            }
            // Also swapped: within one student guid, the student-section wildcard comes before
            // that student's channels, acting as their header.
            result = y.IsStudentSectionWildcard().CompareTo(x.IsStudentSectionWildcard());
            if(result != 0)
            {
                return result;
            }
            // Swapped again, so the newest LastUpdate comes first. Equal times fall back to Title,
            // compared in normal argument order.
            result = DateTimeExtension.CompareTo(y.LastUpdate, x.LastUpdate);
            if(result == 0)
            {
                result = StringExtension.CompareStringFieldCustom(x.Title, y.Title);
            }
            return result;
        }
    }

    public class MemberChannel : BaseFirebaseObject
    {
        private DateTime _lastSeen;
        /// <summary>
        /// Nullable so that null means "not converted yet", unlike _lastSeen, which uses
        /// DateTime.MinValue for that.
        /// </summary>
        private DateTime? _lastUpdate;

        [FirestoreProperty("type")]
        public int Type {
            get;
            private set;
        }

        [FirestoreProperty("user_type")]
        public int UserType {
            get;
            private set;
        }

        [FirestoreProperty("disabled")]
        public bool Disabled {
            get;
            private set;
        }

        [FirestoreProperty("guidPublic")]
        public string GuidPublic {
            get;
            private set;
        }

        [FirestoreProperty("defaultPicture")]
        public int DefaultPicture {
            get;
            private set;
        }

        [FirestoreProperty("lastMessageOwner")]
        public string LastMessageOwner {
            get;
            private set;
        }

        [FirestoreProperty("last_seen")]
        public long LastSeenLong {
            get;
            private set;
        }

        [FirestoreProperty("lastUpdate")]
        public long LastUpdateLong {
            get;
            private set;
        }

        [FirestoreProperty("schoolGuid")]
        public string SchoolGuid {
            get;
            private set;
        }

        [FirestoreProperty("studentGuid")]
        public string StudentGuid {
            get;
            protected set;
        }

        public string Subtitle { get; private set; }

        public string StudentCustomGuid { get; protected set; }

        [FirestoreProperty("title")]
        public string Title {
            get;
            protected set;
        }

        [FirestoreProperty("adminList")]
        public List<string> Admins { get; private set; }

        public int TypeTalking { get; private set; }

        public string ReciverCapitalLetters { get; private set; }

        /// <summary>
        /// Returns DateTime.MinValue while LastSeenLong is 0; once converted, the value is cached.
        /// </summary>
        public DateTime LastSeen {
            get {
                if(_lastSeen == DateTime.MinValue && LastSeenLong != default(long))
                {
                    _lastSeen = LastSeenLong.FromTimeStampLong();
                }
                return _lastSeen;
            }
        }

        /// <summary>
        /// Stays null while LastUpdateLong is 0, which makes IsPendingRead return false for a
        /// channel with no update time.
        /// </summary>
        public DateTime? LastUpdate {
            get {
                if(_lastUpdate == null && LastUpdateLong != default(long))
                {
                    _lastUpdate = LastUpdateLong.FromTimeStampLong();
                }
                return _lastUpdate;
            }
        }

        /// <summary>
        /// determina si el channel es el wall basado en el type que trae de firebase
        /// </summary>
        public bool IsWall()
        {
            return Type == Enums.ChannelType.STORY || Type == Enums.ChannelType.BROADCAST;
        }
        public bool IsStory()
        {
            return Type == Enums.ChannelType.STORY;
        }

        public bool IsBroadcast()
        {
            return Type == Enums.ChannelType.BROADCAST;
        }

        public bool IsGroupChat()
        {
            return Type == Enums.ChannelType.GROUPAL;
        }

        public bool IsIndividualChat()
        {
            return Type == Enums.ChannelType.INDIVIDUAL;
        }

        /// <summary>
        /// Pending means: the channel has a Guid, the last message's owner is set and differs from
        /// the current account, and LastUpdate.IsAfter(LastSeen) holds. A missing LastUpdate always
        /// gives false.
        /// </summary>
        public bool IsPendingRead()
        {
            if(!string.IsNullOrWhiteSpace(Guid))
            {
                string guestGuid = AccountManager.SharedInstance().CurrentAccount().Guid;
                if(!string.IsNullOrWhiteSpace(LastMessageOwner) && !LastMessageOwner.Equals(guestGuid))
                {
                    if(LastUpdate != null)
                    {
                        return LastUpdate.Value.IsAfter(LastSeen);
                    }
                    return false;
                }
            }
            return false;
        }

        public virtual bool IsStudentSectionWildcard()
        {
            return false;
        }

        public virtual bool IsAddChannelWildcard()
        {
            return false;
        }

        public bool ContainsAdmin(string userGuid)
        {
            // Returns false for a null or empty admin list; matching is exact string equality
            // through List.Contains.
            return Admins != null && Admins.Count > 0 && Admins.Contains(userGuid);
        }

        public bool EnsureChatVisible()
        {
            // Channels that are not individual chats are always visible. An individual chat shows
            // only once LastMessageOwner is set.
            return !string.IsNullOrWhiteSpace(LastMessageOwner) || !IsIndividualChat();
        }

        public void SetCustomStudentGuid(string guid)
        {
            // Blank guids are ignored, so an existing custom guid is never cleared through this
            // method.
            if(!string.IsNullOrWhiteSpace(guid))
            {
                StudentCustomGuid = guid;
            }
        }

        public void UpdateData(MemberChannel channel)
        {
            // Copies only Title and DefaultPicture, raising a change event for both so bound views
            // refresh; a null channel is ignored.
            if(channel != null)
            {
                this.Title = channel.Title;
                this.DefaultPicture = channel.DefaultPicture;
                RaisePropertyChanged("Title");
                RaisePropertyChanged("DefaultPicture");
            }
        }

        public void SetIndividualChatTitleIfNecessary()
        {
            // The peer is the admin whose guid differs from the current account; if there are
            // several, the last one in the list wins. Title, subtitle (the peer's related sons),
            // initials and TypeTalking then come from the cached member. Nothing happens when
            // Admins is null.
            if(IsIndividualChat())
            {
                string guestGuid = AccountManager.SharedInstance().CurrentAccount().Guid;
                string memberGuid = "";
                if(Admins != null)
                {
                    foreach (string admin in Admins)
                    {
                        if(!admin.Equals(guestGuid))
                        {
                            memberGuid = admin;
                        }
                    }
                    var member = MembersCache.GetMember(memberGuid);
                    Title = member.GetFullName();
                    Subtitle = member.RelatedSonsNames;
                    ReciverCapitalLetters = member.GetCapitalLetters();
                    TypeTalking = member.Type;
                }
            }
        }

        public void ResetIndividualChatTitleIfNecessary()
        {
            // Repeats the cache lookup only while TypeTalking is Unknown, so a peer already
            // resolved to a known type is not looked up again.
            if(IsIndividualChat() && TypeTalking == (int)Enums.UserProfileType.Unknown)
            {
                SetIndividualChatTitleIfNecessary();
            }
        }

        #region public static methods

        /// <summary>
        /// Both the current account and the peer become admins. The result is {channel: {...},
        /// members: [peer, account]}, and guid is the channel id supplied by the caller.
        /// </summary>
        public static Dictionary<string, object> CreateIndividualChatChannel(Member member, string guid)
        {
            ZalnevanAccount account = AccountManager.SharedInstance().CurrentAccount();
            List<string> adminList = new List<string>{ account.Guid, member.Guid };
            var channel = new Dictionary<string, object> {
                { "guid", guid },
                { "title", string.Empty },
                { "disabled", false },
                { "adminList", adminList },
                { "type", Enums.ChannelType.INDIVIDUAL }
            };
            List<Dictionary<string, object>> members = new List<Dictionary<string, object>> { member.ToDict(), account.ToDict() };
            return new Dictionary<string, object> { { "channel", channel }, { "members", members } };
        }

        /// <summary>
        /// Only teachers become admins: each teacher among members, plus the current account if it
        /// is a teacher. The account is appended to the members list without checking whether
        /// members already contains it.
        /// </summary>
        public static Dictionary<string, object> CreateGroupChatChannel(ObservableCollection<Member> members, string guid, string title)
        {
            List<string> adminGuids = new List<string>();
            List<Dictionary<string, object>> membersList = new List<Dictionary<string, object>>();
            foreach (Member mem in members)
            {
                membersList.Add(mem.ToDict());
                if(mem.IsTeacher())
                {
                    adminGuids.Add(mem.Guid);
                }
            }
            ZalnevanAccount account = AccountManager.SharedInstance().CurrentAccount();
            membersList.Add(account.ToDict());
            if(account.IsTeacher())
            {
                adminGuids.Add(account.Guid);
            }
            var channel = new Dictionary<string, object> {
                { "guid", guid },
                { "title", title },
                { "disabled", false },
                { "adminList", adminGuids },
                { "type", Enums.ChannelType.GROUPAL }
            };
            return new Dictionary<string, object> { { "channel", channel }, { "members", membersList } };
        }

        #endregion

        public MemberChannel()
        {
        }
    }
}
