// Stand-in for Plugin.Firebase.Crashlytics: keeps whether crash reports may be collected.
namespace Plugin.Firebase.Crashlytics
{
    public interface IFirebaseCrashlytics
    {
        void SetCrashlyticsCollectionEnabled(bool enabled);
    }

    public static class CrossFirebaseCrashlytics
    {
        public static IFirebaseCrashlytics Current { get; } = new FirebaseCrashlytics();
    }

    internal class FirebaseCrashlytics : IFirebaseCrashlytics
    {
        /// <summary>
        /// The flag is kept only in memory here, while Crashlytics keeps it across app launches.
        /// </summary>
        internal bool CollectionEnabled { get; private set; } = true;

        public void SetCrashlyticsCollectionEnabled(bool enabled)
        {
            CollectionEnabled = enabled;
        }
    }
}
