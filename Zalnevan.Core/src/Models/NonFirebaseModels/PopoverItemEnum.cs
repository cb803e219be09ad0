/*
 * Popover menu actions, numbered implicitly 0 to 2 in declaration order.
 */
namespace Zalnevan.Core.Models.NonFirebaseModels
{
    public enum PopoverItemEnum
	{
		Info,
		Delete,
		Copy
	}
}
