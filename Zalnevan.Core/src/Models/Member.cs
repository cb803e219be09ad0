/*
 * Models a person in a channel, read either through Firestore property mapping or from a plain
 * dictionary. Type is a number compared against Enums.UserProfileType, and last-seen and join
 * times are stored as longs and turned lazily into DateTime values. A parent can carry related
 * sons, parsed recursively from JSON and joined into a cached display string. Wildcard subclasses
 * override the virtual Is...Wildcard checks, so placeholders sort and refresh differently. Unknown
 * members are filled later from MembersCache, and ToDict and GetDictOfMember write the same keys
 * the dictionary constructor reads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Firebase.Firestore;
using Zalnevan.Core.Caches;
using Zalnevan.Core.Managers;

namespace Zalnevan.Core.Models
{
    public class Member : BaseFirebaseObject
    {
        private DateTime _lastSeen;
        private DateTime _joins;
        private bool _selected;
        private string _relatedSonsCached;
        private string _fullNameWithCommas;

        public class MemberNameComparer : Comparer<Member>
        {
            /// <summary>
            /// Compares the wildcard flag first: false sorts before true, so the channel-details
            /// placeholder lands after every real member. Ties fall back to the custom comparison
            /// of Name.
            /// </summary>
            public override int Compare(Member x, Member y)
            {
                int result = x.IsChannelDetailsWildcard().CompareTo(y.IsChannelDetailsWildcard());
                if(result != 0)
                {
                    return result;
                }
                return StringExtension.CompareStringFieldCustom(x.Name, y.Name);
            }
        }

        public class MemberSurnameComparer : Comparer<Member>
        {
            public override int Compare(Member x, Member y)
            {
                // Compares only Surname; wildcard members get no special placement here.
                return StringExtension.CompareStringFieldCustom(x.Surname, y.Surname);
            }
        }

        [FirestoreProperty("type")]
        public int Type {
            get;
            private set;
        }

        [FirestoreProperty("name")]
        public string Name {
            get;
            protected set;
        }

        [FirestoreProperty("surname")]
        public string Surname {
            get;
            private set;
        }

        /// <summary>
        /// Converts LastSeenLong once and keeps the result in _lastSeen. A zero LastSeenLong yields
        /// DateTime.MinValue, never null. SetInfoFrom copies _lastSeen along with the long, so the
        /// cache stays in step.
        /// </summary>
        public DateTime? LastSeen {
            get {
                if(_lastSeen == default(DateTime) && LastSeenLong != default(long))
                {
                    _lastSeen = LastSeenLong.FromTimeStampLong();
                }
                return _lastSeen;
            }
        }

        [FirestoreProperty("last_seen")]
        public long LastSeenLong {
            get;
            private set;
        }

        /// <summary>
        /// Same lazy conversion as LastSeen, from JoinsLong; a zero value gives DateTime.MinValue.
        /// </summary>
        public DateTime? Joins {
            get {
                if(_joins == default(DateTime) && JoinsLong != default(long))
                {
                    _joins = JoinsLong.FromTimeStampLong();
                }
                return _joins;
            }
        }

        [FirestoreProperty("joins")]
        public long JoinsLong {
            get;
            private set;
        }

        /// <summary>
        /// Set only for Parent members by the dictionary constructor, or copied by reference from
        /// the cache in SetInfoFromCache.
        /// </summary>
        public List<Member> RelatedSons { get; private set; }

        public bool Selected {
            get {
                return _selected;
            }
            set {
                _selected = value;
                RaisePropertyChanged("Selected");
            }
        }

        /// <summary>
        /// Built once on first read by joining each son's full name with " - ". The position
        /// counter leaves no separator after the last son, so two sons give "&lt;first&gt; -
        /// &lt;second&gt;". The value stays null while RelatedSons is null and is not rebuilt if
        /// RelatedSons changes later.
        /// </summary>
        public string RelatedSonsNames {
            get {
                if(_relatedSonsCached == null && RelatedSons != null)
                {
                    int position = 0;
                    StringBuilder childrenNames = new StringBuilder();
                    foreach (Member child in RelatedSons)
                    {
                        childrenNames.Append(child.GetFullName());
                        position++;
                        if(position < RelatedSons.Count) 
                        {
                            childrenNames.Append(" - ");
                        }
                    }
                    _relatedSonsCached = childrenNames.ToString();
                }
                return _relatedSonsCached;
            }
        }

        /// <summary>
        /// Gives "Surname, Name" when a surname exists, else Name alone, and caches the result. If
        /// the result is null or empty, nothing is effectively cached and it is recomputed on every
        /// read.
        /// </summary>
        public string FullNameWithCommas {
            get {
                if(string.IsNullOrEmpty(_fullNameWithCommas))
                {
                    if(string.IsNullOrWhiteSpace(Surname))
                    {
                        _fullNameWithCommas = Name;
                    }
                    else
                    {
                        _fullNameWithCommas = Surname + ", " + Name;
                    }
                }
                return _fullNameWithCommas;
            }
        }

        public Member()
        {
        }

        /// <summary>
        /// Reads each field by key, and a missing key leaves that field null. A missing type
        /// becomes 0, because Convert.ToInt32(null) returns 0. A non-string value under name,
        /// surname or guid makes its cast throw.
        /// </summary>
        public Member(Dictionary<string, object> properties)
        {
            if (properties != null)
            {
                properties.TryGetValue("name", out object name);
                properties.TryGetValue("surname", out object surname);
                properties.TryGetValue("guid", out object guidObject);
                properties.TryGetValue("type", out object typeObject);
                properties.TryGetValue("related", out object relatedSons);
                Guid = (string) guidObject;
                Name = (string) name;
                Surname = (string) surname;
                Type = Convert.ToInt32(typeObject);
                // Sons are parsed only for Parent members. The text of the related value is
                // deserialized as a JSON list, and each element must be a JSON object for the
                // foreach cast. Each object becomes a nested Member through this same constructor.
                if(relatedSons != null && Type == (int)Enums.UserProfileType.Parent)
                {
                    RelatedSons = new List<Member>();
                    var childrenList = JsonConvert.DeserializeObject<List<object>>(relatedSons.ToString());
                    foreach (JObject child in childrenList)
                    {
                        var dict = child.ToObject<Dictionary<string, object>>();
                        RelatedSons.Add(new Member(dict));
                    }
                }
            }
        }

        #region static methods

        public static Member UnknownMember(string guid)
        {
            // Builds a placeholder with Unknown type and a translated name, leaving Surname null.
            return new Member { Guid = guid, Type = (int)Enums.UserProfileType.Unknown, Name = TranslationManager.Translate("member.unknown.name") + " " + TranslationManager.Translate("member.unknown.surname") };
        }

        #endregion

        #region public methods

        public bool IsStudent()
        {
            return Type == (int)Enums.UserProfileType.Student;
        }

        public bool IsParent()
        {
            return Type == (int)Enums.UserProfileType.Parent;
        }

        public bool IsTeacher()
        {
            return Type == (int)Enums.UserProfileType.Teacher;
        }

        public bool IsSchool()
        {
            return Type == (int)Enums.UserProfileType.School;
        }

        public bool IsUnknown()
        {
            return Type == (int)Enums.UserProfileType.Unknown;
        }

        public virtual bool IsNewGroupWildcard()
        {
            return false;
        }

        public virtual bool IsReadWildcard()
        {
            return false;
        }

        public virtual bool IsDeliveredWildcard()
        {
            return false;
        }

        public virtual bool IsChannelDetailsWildcard()
        {
            return false;
        }

        /// <summary>
        /// True only when there is a current account, both guids are non-blank, and the guids are
        /// equal by ordinal, case-sensitive string comparison.
        /// </summary>
        public bool ItsAMeMario()
        {
            var account = AccountManager.SharedInstance().CurrentAccount();
            return account != null && !string.IsNullOrWhiteSpace(account.Guid) && !string.IsNullOrWhiteSpace(Guid) && Guid.Equals(account.Guid);
        }

        public string GetFullName()
        {
            // A null Name yields an empty string even when Surname is set; a blank Surname is
            // dropped.
            if(Name != null)
            {
                if(string.IsNullOrWhiteSpace(Surname))
                {
                    return Name;
                }
                return Name + " " + Surname;
            }
            return string.Empty;
        }

        /// <summary>
        /// Follows the same rules as GetFullName, but puts the surname first, joined by a space
        /// with no comma, unlike FullNameWithCommas.
        /// </summary>
        public string GetFullNameReversed()
        {
            if(Name != null)
            {
                if(string.IsNullOrWhiteSpace(Surname))
                {
                    return Name;
                }
                return Surname + " " + Name;
            }
            return string.Empty;
        }

        public string GetCapitalLetters()
        {
            // Takes the first letter of Name and the first of Surname. With no surname it takes up
            // to the first two letters of Name. A blank Name gives an empty string.
            if(!string.IsNullOrWhiteSpace(Name))
            {
                if(string.IsNullOrWhiteSpace(Surname))
                {
                    // Substring(0, 2) would throw on a one-character name, so only such a name takes
                    // just the first letter.
                    if(Name.Length < 2)
                    {
                        return Name.Substring(0, 1);
                    }
                    return Name.Substring(0, 2);
                }
                return Name.Substring(0, 1) + Surname.Substring(0, 1);
            }
            return string.Empty;
        }

        public bool HasThisSon(string name, CompareInfo compare, CompareOptions option)
        {
            // Matches case-insensitively by lower-casing both strings before the culture-aware
            // IndexOf. Returns false when there are no related sons; name must not be null.
            return RelatedSonsNames != null && compare.IndexOf(RelatedSonsNames.ToLower(), name.ToLower(), option) > -1;
        }

        public void SetSelected(bool selected)
        {
            // Sets the field without raising a property change, unlike the Selected setter, so
            // bound views are not notified.
            _selected = selected;
        }

        public bool IsSelected()
        {
            return _selected;
        }

        public static List<Dictionary<string, object>> GetDictOfMember(List<Member> mems)
        {
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            // Each member becomes the same four-key dictionary that ToDict builds, in input order;
            // mems must not be null.
            foreach (Member mem in mems)
            {
                var item = new Dictionary<string, object>
                {
                    { "guid", mem.Guid },
                    { "name", mem.Name },
                    { "surname", mem.Surname },
                    { "type", mem.Type }
                };
                result.Add(item);
            }
            return result;
        }

        /// <summary>
        /// TARGET_ALL accepts everyone except Unknown members. TARGET_STUDENT accepts students and
        /// teachers, and TARGET_PARENT accepts parents and teachers. Any other target matches
        /// nobody. For example, a teacher matches all three targets, and a school matches only
        /// TARGET_ALL.
        /// </summary>
        public bool MatchesTarget(int target)
        {
            if(target == ModelConstants.TARGET_ALL)
            {
                return !IsUnknown();
            }
            if(target == ModelConstants.TARGET_STUDENT)
            {
                return IsStudent() || IsTeacher();
            }
            return target == ModelConstants.TARGET_PARENT && (IsParent() || IsTeacher());
        }

        public Dictionary<string, object> ToDict()
        {
            return new Dictionary<string, object> {
                { "guid", Guid },
                { "name", Name },
                { "surname", Surname },
                { "type", Type }
            };
        }

        public void RefreshInfoIfNecessary()
        {
            // Wildcard placeholders are excluded, so names such as the read/delivered label are
            // not overwritten with cached values.
            if(Type == (int)Enums.UserProfileType.Unknown && !IsChannelDetailsWildcard() && !IsNewGroupWildcard() && !IsDeliveredWildcard() && !IsReadWildcard())
            {
                SetInfoFromCache();
            }
        }

        public void SetInfoFromCache()
        {
            // Copies Name, Surname, Type and RelatedSons from the cached member; RelatedSons is
            // shared by reference. The cached name strings are not reset, so RelatedSonsNames and
            // FullNameWithCommas keep any value already built.
            if(!string.IsNullOrEmpty(Guid))
            {
                Member cached = MembersCache.GetMember(Guid);
                Name = cached.Name;
                Surname = cached.Surname;
                Type = cached.Type;
                RelatedSons = cached.RelatedSons;
            }
        }

        public void SetInfoFrom(Member copy)
        {
            // Copies only the last-seen time. It also copies the already converted _lastSeen, so
            // the lazy LastSeen getter does not keep an old conversion.
            LastSeenLong = copy.LastSeenLong;
            _lastSeen = copy._lastSeen;
        }

        #endregion
    }
}
