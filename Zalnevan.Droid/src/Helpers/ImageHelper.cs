/*
 * Maps icon names and channel positions to drawable resource ids, and pulls the number out of
 * hyphenated icon names.
 */
using Android.Content;
using Android.Views;
using System;

namespace Zalnevan.Droid.Helpers
{
    public static class ImageHelper
    {
        public static int GetDrawableIcon(Context context, string name)
        {
            // Hyphens become underscores to match drawable resource names, so "icon-3" looks up
            // icon_3; GetIdentifier returns 0 when no such drawable exists.
            return context.Resources.GetIdentifier(name.Replace("-", "_"), "drawable", context.ApplicationInfo.PackageName);
        }

        public static int GetChannelIcon(Context context, int pos)
        {
            // Position 7 gives "icon_7".
            string channel = "icon_" + pos;
            return GetDrawableIcon(context, channel);
        }

        public static int GetChannelIconNumber(string name)
        {
            int icon = 0;
            if (!String.IsNullOrEmpty(name))
            {
                // Takes the text after the first hyphen, so "icon-12" gives 12. With no hyphen,
                // IndexOf is -1 and the whole name is parsed. A trailing hyphen leaves an empty
                // string and 0 is returned. Any other non-numeric text makes int.Parse throw.
                var t = name.Substring(name.IndexOf("-") + 1);
                if (!String.IsNullOrEmpty(t))
                {
                    icon = int.Parse(t);
                }
            }
            return icon;
        }

        public static int GetIconNumber(string name)
        {
            int number = 0;
            if (!string.IsNullOrEmpty(name))
            {
                // Same as GetChannelIconNumber but without the empty check, so "icon-" reaches
                // int.Parse with an empty string and throws.
                number = int.Parse(name.Substring(name.IndexOf("-") + 1));
            }
            return number;
        }

    }
}
