/*
 * Builds small key-value event records and posts them as info or error logs to the backend web
 * service. Each public method fills a dictionary with a code and its fields, and the two private
 * helpers send it on a background task. Events are dropped without notice when there is no
 * internet connection or no logged-in user. Posting is fire-and-forget: callers never wait for the
 * result or see it.
 */
using Zalnevan.Core.Connectors;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalnevan.Core.Managers
{
    static public class KibanaManager
    {
        /// <summary>
        /// channelType picks the code and key field: individual and group channels log
        /// channel_guid, story and broadcast log group_guid, and any other type adds no code.
        /// messageType 0 logs TEXT and anything else IMAGE. A count of -1 or a null Target leaves
        /// that field out.
        /// </summary>
        public static void LogNotifyMessage(int messageType, string key, int channelType, int count = -1, string Target=null)
        {
            Dictionary<string, object> paramsDict = new Dictionary<string, object>();
            
            switch (channelType)
            {
                case Enums.ChannelType.INDIVIDUAL:
                     paramsDict.Add("code", "CHAT_MESSAGE");
                     paramsDict.Add("channel_guid", key);
                    break;
                    
                case Enums.ChannelType.STORY:
                case Enums.ChannelType.BROADCAST:
                    //story
                         paramsDict.Add("code", "STORY_GENERAL_MESSAGE");
                         paramsDict.Add("group_guid", key);
                    break;
                    
                case Enums.ChannelType.GROUPAL:
                         paramsDict.Add("code", "GROUP_CHAT_MESSAGE");
                         paramsDict.Add("channel_guid", key);
                    break;
                    
            }
            paramsDict.Add("message_type", messageType == 0 ? "TEXT" : "IMAGE");
            if (count!=-1)
                paramsDict.Add("message_receivers", count);
             if (Target != null)
                paramsDict.Add("message_target", Target);
             
            PreviousStep(paramsDict);
        }

        public static void LogOneSignalDeviceId(string deviceId)
        {
            PreviousStep(new Dictionary<string, object> { { "code", "ONESIGNAL_DEVICE_INFO" }, { "device_id", deviceId } });
        }

        public static void LogMessageDeleted( string channel_key, int channel_type, string message_key)
        {
            PreviousStep(new Dictionary<string, object> { { "code", "DELETE_MESSAGE" }, { "channel_guid", channel_key }, { "message_guid", message_key }, { "channel_type", channel_type} });
        }

        /// <summary>
        /// A from value of 1 is logged as APP; every other value is logged as NOTIFICATION.
        /// </summary>
        public static void LogNotifyOpen(int from)
        {
            PreviousStep(new Dictionary<string, object> { { "code", "STORY_OPEN" }, { "action_source", from == 1 ? "APP" : "NOTIFICATION" } });
        }

        public static void LogError(string err)
        {
            PreviousStepError(new Dictionary<string, object> { { "code", "ZALNEVAN_NET_ERROR" }, { "error_message", err }, {"error_title","firebase net error" }  });
        }

        /// <summary>
        /// Task.Run is not awaited, so any exception from the web call stays inside that task and
        /// never reaches the caller.
        /// </summary>
        static void PreviousStep(Dictionary<string, object> paramsDict)
        {
            if (App.InternetConnectionAvailable && AccountManager.SharedInstance().UserIsLogged())
            {
                Task.Run(async () =>
                {
                    WSConnector wsConnector = new WSConnector(AccountManager.SharedInstance().CurrentAccount());
                    await wsConnector.LogsNotifyInfo(paramsDict);
                });
            }
        }

        /// <summary>
        /// Mirrors PreviousStep with the same connectivity and login gate, but posts to the error
        /// log endpoint.
        /// </summary>
        static void PreviousStepError(Dictionary<string, object> paramsDict)
        {
            if (App.InternetConnectionAvailable && AccountManager.SharedInstance().UserIsLogged())
            {
                Task.Run(async () =>
                {
                    WSConnector wsConnector = new WSConnector(AccountManager.SharedInstance().CurrentAccount());
                    await wsConnector.LogsNotifyError(paramsDict);
                });
            }
        }
    }
}
