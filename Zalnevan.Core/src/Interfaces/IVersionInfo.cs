/*
 * Reports the app's version string and build number from the platform.
 */
namespace Zalnevan.Core.Interfaces
{
    public interface IVersionInfo
    {
        string GetAppVersion();

        string GetAppBuildNumber();
    }
}
