/*
 * OneSignal access: the device's OneSignal id, its tags as string pairs, and showing a
 * notification for a channel.
 */
using System.Collections.Generic;

namespace Zalnevan.Core.Interfaces
{
    public interface IOneSignalService
    {
        string GetOneSignalId();

        IDictionary<string, string> GetTags();

        void ShowNotification(string title, string text, string channel);
    }
}
