/*
 * Supplies the app's fixed palette as Android colors. Each color is built from a packed integer by
 * GetSolidColor and cached in a nullable static field the first time it is read. The user-type
 * helpers take a type from the current account or from the caller and let the core converter turn
 * it into such an integer. That integer then goes through the same GetSolidColor path. The tab
 * helpers return either a color or a drawable resource id.
 */
using Android.Graphics;
using Zalnevan.Core.Helpers;
using System;
using Java.Interop;

namespace Zalnevan.Droid.Helpers
{
    public static class CustomColors
    {
        /// <summary>
        /// Each nullable field stays null until its property is first read; the property then
        /// stores the built color, and later reads return the stored value without converting
        /// again.
        /// </summary>
        private static Color? _redColor;
        private static Color? _mainColor;
        private static Color? _teacherGreenColor;
        private static Color? _blueBlack;
        private static Color? _orangeColor;
        private static Color? _greyColor;
        private static Color? _greyEmptyColor;
        private static Color? _greyDarkColor;
        private static Color? _greyLightColor;
        private static Color? _backgroundStoriesColor;
        private static Color? _greyLabelColor;
        private static Color? _greyFlatColor;
        public static Color WhiteColor => Android.Graphics.Color.White;
        public static Color BlackColor => Android.Graphics.Color.Black;
        /// <summary>
        /// The ?? expression assigns the field and unwraps it with .Value in one step, so the first
        /// read both fills the cache and returns the color.
        /// </summary>
        public static Color RedColor => _redColor ?? (_redColor = GetSolidColor(16722771)).Value;
        /// <summary>
        /// MainColor, TeacherGreenColor and GetTitleColor use the same integer, so they yield the
        /// same color.
        /// </summary>
        public static Color MainColor => _mainColor ?? (_mainColor = GetSolidColor(45476)).Value;
        public static Color TeacherGreenColor => _teacherGreenColor ?? (_teacherGreenColor = GetSolidColor(45476)).Value;
        public static Color BlueBlackColor => _blueBlack ?? (_blueBlack = GetSolidColor(5130351)).Value;
        public static Color OrangeColor => _orangeColor ?? (_orangeColor = GetSolidColor(15501613)).Value;
        public static Color GreyColor => _greyColor ?? (_greyColor = GetSolidColor(15987700)).Value;
        public static Color GreyEmptyColor => _greyEmptyColor ?? (_greyEmptyColor = GetSolidColor(14408667)).Value;
        public static Color GreyDarkColor => _greyDarkColor ?? (_greyDarkColor = GetSolidColor(5592405)).Value;
        public static Color GreyLightColor => _greyLightColor ?? (_greyLightColor = GetSolidColor(15066597)).Value;
        public static Color BackgroundStoriesColor => _backgroundStoriesColor ?? (_backgroundStoriesColor = GetSolidColor(15397370)).Value;
        public static Color GreyLabelColor => _greyLabelColor ?? (_greyLabelColor = GetSolidColor(12303291)).Value;
        public static Color GreyFlatColor => _greyFlatColor ?? (_greyFlatColor = GetSolidColor(3094080)).Value;

        /// <summary>
        /// Splits coreColor into channels by integer division and remainder: for 131844, r = 131844
        /// / 65536 = 2, g = (131844 / 256) % 256 = 515 % 256 = 3, b = 131844 % 256 = 4. Red is not
        /// reduced modulo 256, so coreColor must lie in 0..16777215; outside that range a channel
        /// leaves 0..255 and System.Drawing.Color.FromArgb throws.
        /// </summary>
        public static Color GetSolidColor(int coreColor)
        {
            int r = (int)Math.Floor((double)(coreColor / (256 * 256)));
            int g = (int)Math.Floor((double)(coreColor / 256)) % 256;
            int b = coreColor % 256;
            // FromArgb with three arguments sets alpha to 255, and ToArgb packs the result back
            // into the signed int that the Android Color constructor takes.
            return new Android.Graphics.Color(System.Drawing.Color.FromArgb(r, g, b).ToArgb());
        }

        public static Color GetUserColor()
        {
            // Uses the current account's Type; turning it into a packed color is left to the core
            // converter, the same as in both UserTypeColor overloads.
            var currentUser = Core.Managers.AccountManager.SharedInstance().CurrentAccount();
            int color = Core.Helpers.Converters.ConvertUserTypeToColor(currentUser.Type);
            return GetSolidColor(color);
        }

        public static Color UserTypeColor(int type)
        {
            int color = Core.Helpers.Converters.ConvertUserTypeToColor(type);
            return GetSolidColor(color);
        }

        public static Color UserTypeColor(Core.Enums.UserProfileType type)
        {
            int color = Core.Helpers.Converters.ConvertUserTypeToColor(type);
            return GetSolidColor(color);
        }

        public static Color GetTabBackgroundColor()
        {
            // Built anew on each call rather than cached like the palette properties.
            return GetSolidColor(16777215);
        }

        /// <summary>
        /// Returns the resource id of the tab background drawable without a shadow.
        /// </summary>
        public static int GetTabBackgroundNoShadow()
        {
            return Resource.Drawable.tab_background_no_shadow;
        }

        public static int GetTabBackgroundShadow()
        {
            return Resource.Drawable.tab_background_shadow;
        }

        public static Color GetTitleColor()
        {
            return GetSolidColor(45476);
        }
    }
}
