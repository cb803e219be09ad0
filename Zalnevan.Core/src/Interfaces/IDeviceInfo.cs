/*
 * Platform-supplied device and app details; PlatformVersion returns 1 for iOS or 2 for Android.
 */
namespace Zalnevan.Core.Interfaces
{
    public interface IDeviceInfo
    {
        string AppVersion();

        string OSVersion();

        string DeviceName();

        string Locale();

        int PlatformVersion();

        string PlatformText();

        bool AppRunning();
    }
}
