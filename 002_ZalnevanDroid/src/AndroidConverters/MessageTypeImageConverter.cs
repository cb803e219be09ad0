using System;
using System.Globalization;
using MvvmCross.Converters;

namespace Zalnevan.Droid.AndroidConverters
{
    /// <summary>
    /// Maps a message type number to its icon. Types 2 and 15 share one icon. Any unlisted value,
    /// including 0 and negatives, falls to the same icon as types 10 and 11.
    /// </summary>
    public sealed class MessageTypeImageConverter : MvxValueConverter<int, int>
    {
        protected override int Convert(int value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value);
        }
        /// <summary>
        /// Static so code outside a binding can use the same mapping.
        /// </summary>
        public static int Convert(int value)
        {
            switch (value)
            {
                case 1:
                    return 2131165560;
                case 3:
                    return 2131165557;
                case 4:
                    return 2131165558;
                case 2:
                case 15:
                    return 2131165553;
                case 5:
                    return 2131165559;
                case 7:
                    return 2131165571;
                case 9:
                    return 2131165554;
                case 10:
                case 11:
                    return 2131165574;
                case 12:
                    return 2131165570;
                case 16:
                    return 2131165555;
                case 14:
                    return 2131165569;
                default:
                    return 2131165574;
            }
        }
    }
}
