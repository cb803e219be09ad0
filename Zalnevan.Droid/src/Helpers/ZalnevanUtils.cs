/*
 * Reports whether the device runs at least a given Android API level, and whether its screen
 * counts as large.
 */
using Android.Content;
using Android.OS;

namespace Zalnevan.Droid.Helpers
{
    public static class ZalnevanUtils
    {
        public static bool IsLollipop()
        {
            return (int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.Lollipop;
        }

        public static bool IsOreo()
        {
            return (int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.O;
        }

        public static bool IsQ()
        {
            return (int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.Q;
        }

        /// <summary>
        /// True from API 33; PermissionsHelper and NotificationManager branch on it for the storage
        /// and notification permissions.
        /// </summary>
        public static bool IsTriamisu()
        {
            return (int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.Tiramisu;
        }

        /// <summary>
        /// Strictly greater, unlike the others: false on API 23 itself, where IsM is true, and true
        /// from API 24.
        /// </summary>
        public static bool IsAboveM()
        {
            return (int)Build.VERSION.SdkInt > (int)BuildVersionCodes.M;

        }
        public static bool IsM()
        {
            return (int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.M;
        }

        public static bool IsTablet(Context context)
        {
            // Masks the screen size bits of the configuration; large and extra-large sizes pass,
            // while normal and small do not.
            return (context.Resources.Configuration.ScreenLayout
                    & Android.Content.Res.ScreenLayout.SizeMask)
                   >= Android.Content.Res.ScreenLayout.SizeLarge;
        }
    }
}
