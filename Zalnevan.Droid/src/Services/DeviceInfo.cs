/*
 * Reports app, device and platform details for shared code: package version name and code, device
 * model, SDK level, and the fixed platform markers 2 and "ANDROID".
 */
using Android.Content.PM;
using Android.OS;
using Zalnevan.Core.Interfaces;

namespace Zalnevan.Droid.Services
{
    public class DeviceInfo : IDeviceInfo
    {
        public string AppVersion()
        {
            var _packageInfo = AppInstance.ApplicationContext.PackageManager.GetPackageInfo(AppInstance.ApplicationContext.PackageName, default(PackageInfoFlags));
            // Combines the version name and code, so name "1.4" with code 57 yields "1.4 (57)".
            return _packageInfo.VersionName + " (" + _packageInfo.VersionCode + ")";
        }

        public string DeviceName()
        {
            return Build.Model;
        }

        public string Locale()
        {
            return AppInstance.DefaultLanguage;
        }

        public string OSVersion()
        {
            // Build.VERSION.Sdk is the API level as text, so level 33 gives "Android 33".
            return "Android " + Build.VERSION.Sdk;
        }

        public int PlatformVersion()
        {
            return 2;
        }

        public string PlatformText()
        {
            return "ANDROID";
        }

        public bool AppRunning()
        {
            return AppInstance.IsRunning();
        }
    }
}
