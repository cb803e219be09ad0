/*
 * Menu and settings item kinds. MenuItemType runs 0 to 11 implicitly, and Enums.MenuEnum reuses
 * these numbers, so reordering changes them.
 */
namespace Zalnevan.Core.Models
{
    public enum MenuItemType
    {
        Profile,
        Schedule,
        Help,
        Logout,
        Settings,
        Rating,
        ChooseUser,
        Marks,
        Attendance,
        Skills,
        Payments,
        SchoolItem,
        PaymentPay = 1001,
        PaymentRefuse = 1002,
        Authorization = 1003,
    }

    public enum SettingsItemType
	{
		Text,
		Switch,
		/// <summary>
		/// The explicit 4 skips 2 and 3, so the members after it are 5 through 9.
		/// </summary>
		LanguageSelector = 4,
		PushTester,
		PushReceived,
        OneSignalPlayerId,
		Profile,
        DeleteUser
	}
}
