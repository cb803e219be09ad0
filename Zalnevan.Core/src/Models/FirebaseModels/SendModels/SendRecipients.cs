/*
 * Holds a send target for Firestore, either through the attribute-mapped properties or through the
 * dictionary from ToCustomDictionary, which uses the same keys. CreateRecipients is the only shown
 * way to set values, and it always sets SingleTarget to false.
 */
using System.Collections.Generic;
using Plugin.Firebase.Firestore;

namespace Zalnevan.Core.Models.FirebaseModels.SendModels
{
    public class SendRecipients : IFirestoreObject
    {
        [FirestoreProperty("singleTarget")]
        public bool SingleTarget { get; private set; }

        [FirestoreProperty("target")]
        public int Target { get; private set; }

        public Dictionary<object, object> ToCustomDictionary()
        {
            return new Dictionary<object, object>()
            {
                { "singleTarget", SingleTarget },
                { "target", Target }
            };
        }

        public static SendRecipients CreateRecipients(int target)
        {
            return new SendRecipients() { Target = target, SingleTarget = false};
        }

    }
}
