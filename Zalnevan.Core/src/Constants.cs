using System.Collections.Generic;

namespace Zalnevan.Core
{
    /// <summary>
    /// Web page options of UrlHelper; each number equals its MenuItemType.
    /// </summary>
    public static class Constants
    {
        public const int OPTION_1_MENU_SCHEDULE = 1;
        public const int OPTION_7_MENU_MARKS = 7;
        public const int OPTION_8_MENU_ATTENDANCE = 8;
        public const int OPTION_10_MENU_ECSA = 10;
        public const int OPTION_1001_PAY_PAYMENT = 1001;
        public const int OPTION_1002_REFUSE_PAYMENT = 1002;
        public const int OPTION_1003_AUTHORIZATION = 1003;

        /// <summary>
        /// Backend environments a developer can pick.
        /// </summary>
        public static readonly List<string> DEVS = new List<string> { "dev1" };
    }
}
