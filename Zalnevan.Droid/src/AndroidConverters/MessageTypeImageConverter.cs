/*
 * Maps an integer message type code to the drawable resource for its icon, both as an MvvmCross
 * binding converter and through a static method for direct calls.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace Zalnevan.Droid.AndroidConverters
{
    public sealed class MessageTypeImageConverter : MvxValueConverter<int, int>
    {
        protected override int Convert(int value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value);
        }
        public static int Convert(int value)
        {
            // Codes 2 and 15 share one icon, as do 10 and 11. Any unlisted code, such as 6, 8, 13
            // or a negative value, falls to the default and also gets the icon used for 10, so
            // Convert(11) and Convert(6) return the same resource.
            switch (value)
            {
                case 1:
                    return Resource.Drawable.ic_message_type_1;
                case 3:
                    return Resource.Drawable.ic_message_type_3;
                case 4:
                    return Resource.Drawable.ic_message_type_4;
                case 2:
                case 15:
                    return Resource.Drawable.ic_message_type_2;
                case 5:
                    return Resource.Drawable.ic_message_type_5;
                case 7:
                    return Resource.Drawable.ic_message_type_7;
                case 9:
                    return Resource.Drawable.ic_message_type_9;
                case 10:
                case 11:
                    return Resource.Drawable.ic_message_type_10;
                case 12:
                    return Resource.Drawable.ic_message_type_12;
                case 16:
                    return Resource.Drawable.ic_message_type_16;
                case 14:
                    return Resource.Drawable.ic_message_type_14;
                default:
                    return Resource.Drawable.ic_message_type_10;
            }
        }
    }
}
