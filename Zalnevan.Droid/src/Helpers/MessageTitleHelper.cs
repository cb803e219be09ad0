/*
 * Turns a chat message's numeric title color into an Android color, falling back to opaque black.
 */
using Android.Graphics;
using System;

namespace Zalnevan.Droid.Helpers
{

    public static class MessageTitleHelper
    {
        public static Color TitleColor(Core.Models.ChatMessage chatMessage)
        {
            // X4 pads to at least four hex digits, and only exactly six digits are split into
            // channels: 0x1A2B3C becomes "1A2B3C", giving red 26, green 43 and blue 60. Any other
            // length, including "0000", returns black.
            var colorTitle = chatMessage.TitleColor.ToString("X4");

            if (colorTitle != "0000" && colorTitle.Length == 6)
            {
                var red = Int32.Parse(colorTitle.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                var green = Int32.Parse(colorTitle.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                var blue = Int32.Parse(colorTitle.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);

                return new Android.Graphics.Color(System.Drawing.Color.FromArgb(red, green, blue).ToArgb());
            }

            return new Android.Graphics.Color(System.Drawing.Color.FromArgb(0, 0, 0).ToArgb());
        }
    }
}
