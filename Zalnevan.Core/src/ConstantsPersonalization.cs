/*
 * Compile-time branding, color, feature-switch and service-identifier values; being const, they
 * are copied into calling assemblies at build time, so changing one means rebuilding those
 * callers.
 */
using System;

namespace Zalnevan.Core
{
    public static class ConstantsPersonalization
    {
        public const string APP_NAME = "Zalnevan";
        public const string APP_LOGO_IOS = "LogoZalnevanText";
        public const Int32 COLOR_MAIN = 0x00B1A4;
        public const Int32 COLOR_MAIN_BACKGROUND = 0xD9F4EF;
        public const Int32 MAIN_SCREEN_BACKGROUND = 0xFF2B53;
        /// <summary>
        /// Both switches are compile-time constants, so branches on them are fixed when callers are
        /// built.
        /// </summary>
        public const bool HIDE_SOCIAL_LOGIN = false;
        public const bool IS_CUSTOM_APP = false;
        public const string ONESIGNAL_APP_ID = "YOUR_ONESIGNAL_APP_ID";
        public const string PACKAGE_NAME = "com.garlanoapp.zalnevan";
        public const string APP_STORE_PAGE_ID = "YOUR_APP_STORE_PAGE_ID";
        public const string SECURE_STORAGE_GUID = "4f250261-87fb-4e55-8cec-f73f18d8ad1a";
        public const bool CRASHLYTICS_ENABLED = true;
    }
}
