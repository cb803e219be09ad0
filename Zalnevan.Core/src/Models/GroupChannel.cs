/*
 * Decides whether a group channel matches a recipient target constant, using the last character of
 * its Guid to tell student channels from parent channels.
 */
using Plugin.Firebase.Firestore;
using System.Linq;

namespace Zalnevan.Core.Models
{
    public class GroupChannel : BaseFirebaseObject
    {
        [FirestoreProperty("disabled")]
        public bool Disabled { get; private set; }

        public bool MatchesTarget(int target)
        {
            switch (target)
            {
                case ModelConstants.TARGET_ALL:
                    return true;
                case ModelConstants.TARGET_STUDENT:
                    // Example: a Guid ending in 1 matches the student target only.
                    return Guid.Last().Equals('1');
                case ModelConstants.TARGET_PARENT:
                    return Guid.Last().Equals('2');
            }
            return false;
        }
    }
}
