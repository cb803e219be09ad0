/*
 * Wraps a single string key in an object that exposes it as a read-only guid property.
 */
namespace Zalnevan.Core.Models
{
    public class GuidWrapper
    {
        public string guid { get; private set; }

        public GuidWrapper(string key)
        {
            guid = key;
        }
    }
}
