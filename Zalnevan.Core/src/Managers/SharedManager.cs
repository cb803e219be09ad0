/*
 * Holds a notification channel key and name for the whole process in one eagerly created instance.
 * The values are plain fields, null until set and replaced on each call, with no locking.
 */
namespace Zalnevan.Core.Managers
{
    public sealed class SharedManager
    {
        private static readonly SharedManager _instance = new SharedManager();

        private string _handledNotificationChannelKey;
        private string _handledNotificationChannelName;

        /// <summary>
        /// The constructor is private, so Instance is the only way to reach the shared values.
        /// </summary>
        private SharedManager()
        {

        }

        public static SharedManager Instance
        {
            get { return _instance; }
        }

        //handledNotificationChannelKey

        public void SetHandledNotificationChannelKey(string channelKey)
        {
            _handledNotificationChannelKey = channelKey;
        }

        public string GetHandledNotificationChannelKey()
        {
            return _handledNotificationChannelKey;
        }

        //Channel name

        public void SetHandledNotificationChannelName(string channelName)
        {
            _handledNotificationChannelName = channelName;
        }

        public string GetHandledNotificationChannelName()
        {
            return _handledNotificationChannelName;
        }
    }
}
