/*
 * Turns a sender's position in a chat into a palette colour, and a user profile type into a colour
 * or an icon name. The int, Member and account overloads all route into the UserProfileType
 * switches, so any type those switches don't list gets the default colour and the school icon.
 */
using Zalnevan.Core.Models;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Core.Helpers
{
    /// <summary>
    /// Colours are 0xRRGGBB; icons are drawable names.
    /// </summary>
    public static class Converters
    {
        /// <summary>
        /// Eight entries; a caller's index must not be negative.
        /// </summary>
        private static readonly int[] SenderColors = { 0xE5553B, 0x2E86DE, 0x8E44AD, 0x27AE60, 0xD35400, 0x16A085, 0xC0392B, 0x2C3E50 };

        /// <summary>
        /// Title colour of the n-th sender to appear in a chat; the palette repeats after eight.
        /// </summary>
        public static int ConvertChatMessageTitleToUserNumber(int index)
        {
            // Example: index 10 gives 10 % 8 = 2, the third colour; a negative index gives a
            // negative remainder and throws IndexOutOfRangeException.
            return SenderColors[index % SenderColors.Length];
        }

        public static int ConvertUserTypeToColor(UserProfileType type)
        {
            switch (type)
            {
                case UserProfileType.Teacher:
                    return ConstantsPersonalization.COLOR_MAIN;
                case UserProfileType.Parent:
                    return 0xF39C12;
                case UserProfileType.Student:
                    return 0x3498DB;
                default:
                    return 0x999999;
            }
        }

        /// <summary>
        /// The cast does no range check, so any number not matching a listed type falls to the
        /// default.
        /// </summary>
        public static int ConvertUserTypeToColor(int type)
        {
            return ConvertUserTypeToColor((UserProfileType)type);
        }

        public static string ConvertUserTypeToIcon(int type)
        {
            switch ((UserProfileType)type)
            {
                case UserProfileType.Teacher:
                    return "user_type_teacher";
                case UserProfileType.Parent:
                    return "user_type_family";
                case UserProfileType.Student:
                    return "user_type_student";
                default:
                    return "user_type_school";
            }
        }

        /// <summary>
        /// member must not be null; its Type goes through the int overload.
        /// </summary>
        public static string ConvertUserTypeToIcon(this Member member)
        {
            return ConvertUserTypeToIcon(member.Type);
        }

        /// <summary>
        /// account must not be null; the enum is cast to int and back.
        /// </summary>
        public static string ConvertUserTypeToIcon(ZalnevanAccount account)
        {
            return ConvertUserTypeToIcon((int)account.Type);
        }
    }
}
