/*
 * Holds a message's audience as read from Firestore and decides whether a given member belongs to
 * it. IsTarget checks an explicit Guid list when SingleTarget is set, and otherwise filters by the
 * member's profile type; ToCustomDictionary writes the three fields back under the same keys they
 * are read from.
 */
using System.Collections.Generic;
using Plugin.Firebase.Firestore;

namespace Zalnevan.Core.Models
{
    public class Recipients : IFirestoreObject
    {
        [FirestoreProperty("singleTarget")]
        public bool SingleTarget { get; private set; }

        [FirestoreProperty("target")]
        public int Target { get; private set; }

        [FirestoreProperty("guidList")]
        public List<string> GuidList { get; private set; }

        public Dictionary<object, object> ToCustomDictionary()
        {
            return new Dictionary<object, object> {
                { "singleTarget", SingleTarget },
                { "target", Target },
                { "guidList", GuidList }
            };
        }

        /// <summary>
        /// A single-target list that is null counts everyone; otherwise the target kind decides,
        /// and any unlisted target value means everyone but the school.
        /// </summary>
        public bool IsTarget(Member member)
        {
            // A null member is never a target.
            if(member != null)
            {
                if(SingleTarget)
                {
                    if(GuidList == null)
                    {
                        return true;
                    }
                    // Matching is by exact Guid string, with no lookup of the member's type.
                    return GuidList.Contains(member.Guid);
                }
                // Unlike Member.MatchesTarget, teachers are not included in the student or parent
                // targets here, and unknown members pass the default branch.
                switch (Target)
                {
                    case ModelConstants.TARGET_STUDENT:
                        return member.IsStudent();
                    case ModelConstants.TARGET_PARENT:
                        return member.IsParent();
                    default:
                        return !member.IsSchool();
                }
            }
            return false;
        }
    }
}
