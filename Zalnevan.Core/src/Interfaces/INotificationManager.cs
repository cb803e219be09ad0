/*
 * Platform checks for push-notification capability and whether permission is granted.
 */
namespace Zalnevan.Core.Interfaces
{
    public interface INotificationManager
    {
        bool CanRecievePushNotifications();

        bool PushNotificationGranted();
    }
}
