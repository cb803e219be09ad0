// Stand-in for the school's data behind its web service: people, classes, broadcasts, invitations, seeded from seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zalnevan.Server
{
    /// <summary>The school's data, loaded from the seed file.</summary>
    public class SchoolData
    {
        public class Person
        {
            public string Guid, Email, Password, Name, Surname, Language;
            public int Type;
            public bool Sandbox;
            public List<string> Children = new List<string>();
        }

        /// <summary>A sign-in with a provider (last char of the app's token: 0 Google, 1 Microsoft, 3 Apple).</summary>
        public class Identity
        {
            public string Provider, Token, User;
        }

        /// <summary>A class: its story (the teachers' wall) with one channel for its students ("{story}-1")
        /// and one for its families ("{story}-2").</summary>
        public class SchoolClass
        {
            public string Guid, Name, Story;
            public int Icon = 1;
            public List<string> Teachers = new List<string>(), Students = new List<string>(), Families = new List<string>();
            [JsonIgnore] public string StudentsChannel => Story + "-1";
            [JsonIgnore] public string FamiliesChannel => Story + "-2";
        }

        /// <summary>A broadcast: the owner's wall is Guid, the subscribers' is Public.</summary>
        public class Broadcast
        {
            public string Guid, Public, Name, Owner;
            public int Icon = 1;
            public List<string> Subscribers = new List<string>();
        }

        /// <summary>UserType 2 enrolls the student Invitee, 1 the family of Invitee, 3 subscribes to a broadcast.</summary>
        public class Invitation
        {
            public string Code, Target, Invitee;
            public int UserType;
            public bool Used;
        }

        public class Payment
        {
            public string Id, Concept, Total;
        }

        public string SchoolGuid, SchoolName, SchoolThumbnail;
        public List<int> Partners = new List<int>();
        public List<Person> People = new List<Person>();
        public List<Identity> Identities = new List<Identity>();
        public List<SchoolClass> Classes = new List<SchoolClass>();
        public List<Broadcast> Broadcasts = new List<Broadcast>();
        public List<Invitation> Invitations = new List<Invitation>();
        public List<Payment> Payments = new List<Payment>();
        /// <summary>Documents written as they are at start (messages sent from the school's web).</summary>
        public Dictionary<string, JObject> Documents = new Dictionary<string, JObject>();

        /// <summary>What the app sent to the log endpoints ("info" or "error", the signed-in user or null, data).</summary>
        [JsonIgnore] public List<(string Kind, string User, JObject Data)> Logs = new List<(string, string, JObject)>();
        /// <summary>The e-mails a password reset was sent to.</summary>
        [JsonIgnore] public List<string> PasswordResets = new List<string>();
        /// <summary>Submitted task files: (message guid, user, file name, bytes).</summary>
        [JsonIgnore] public List<(string Message, string User, string Name, byte[] Data)> Submissions = new List<(string, string, string, byte[])>();

        public static SchoolData Load(string path) => JsonConvert.DeserializeObject<SchoolData>(File.ReadAllText(path));

        public Person FindPerson(string guid) => People.FirstOrDefault(p => p.Guid == guid);

        public Person FindByEmail(string email) => People.FirstOrDefault(p => string.Equals(p.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

        public IEnumerable<SchoolClass> ClassesOf(string guid) => Classes.Where(c => c.Teachers.Contains(guid) || c.Students.Contains(guid) || c.Families.Contains(guid));

        public IEnumerable<string> MembersOf(SchoolClass c) => c.Teachers.Concat(c.Students).Concat(c.Families);

        /// <summary>The channel whose members/{user} documents stand for a wall: a class's story for its
        /// students' and families' channels, a broadcast's owner wall for its public one; else the channel itself.</summary>
        public string MainChannel(string channelGuid)
        {
            var schoolClass = Classes.FirstOrDefault(c => c.StudentsChannel == channelGuid || c.FamiliesChannel == channelGuid);
            return schoolClass?.Story ?? Broadcasts.FirstOrDefault(b => b.Public == channelGuid)?.Guid ?? channelGuid;
        }

        /// <summary>Every channel guid that shows the same wall or chat (story and its group channels).</summary>
        public List<string> ChannelFamily(string channelGuid)
        {
            var main = MainChannel(channelGuid);
            var schoolClass = Classes.FirstOrDefault(c => c.Story == main);
            if (schoolClass != null)
                return new List<string> { main, schoolClass.StudentsChannel, schoolClass.FamiliesChannel };
            var broadcast = Broadcasts.FirstOrDefault(b => b.Guid == main);
            return broadcast != null ? new List<string> { main, broadcast.Public } : new List<string> { main };
        }

        /// <summary>Who the person may start a chat with: teachers everyone in their classes and the other
        /// teachers; families and students the teachers of their classes (of their children's, for families).</summary>
        public List<Person> ContactsOf(Person person)
        {
            IEnumerable<string> guids;
            if (person.Type == 0)
                guids = ClassesOf(person.Guid).SelectMany(MembersOf).Concat(People.Where(p => p.Type == 0).Select(p => p.Guid));
            else
                guids = ClassesOf(person.Guid).SelectMany(c => c.Teachers);
            return guids.Where(g => g != person.Guid).Distinct().Select(FindPerson).Where(p => p != null).ToList();
        }

        /// <summary>A member as the app's Member(Dictionary) reads it; families carry their children in "related".</summary>
        public JObject MemberJson(Person person)
        {
            var json = ShortJson(person);
            if (person.Type == 1)
                json["related"] = new JArray(person.Children.Select(FindPerson).Where(c => c != null).Select(ShortJson));
            return json;
        }

        public static JObject ShortJson(Person person) => new JObject
        {
            ["guid"] = person.Guid, ["name"] = person.Name, ["surname"] = person.Surname, ["type"] = person.Type
        };
    }
}
