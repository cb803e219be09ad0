/*
 * Reports the app's version name and build number from the package manager's record for this app's
 * own package, looked up again on every call.
 */
using Zalnevan.Core.Interfaces;

namespace Zalnevan.Droid.Services
{
    public class VersionInfo : IVersionInfo
    {
        private Android.Content.PM.PackageInfo GetPackageInfo()
        {
            return Zalnevan.AppInstance.ApplicationContext.PackageManager.GetPackageInfo(Zalnevan.AppInstance.ApplicationContext.PackageName, 0);
        }

        string IVersionInfo.GetAppBuildNumber()
        {
            // The integer version code is returned as decimal text, e.g. 42 becomes "42".
            return GetPackageInfo().VersionCode.ToString();
        }

        string IVersionInfo.GetAppVersion()
        {
            return GetPackageInfo().VersionName;
        }
    }
}
