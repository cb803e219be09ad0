using System;
using Zalnevan.Core.Helpers;

namespace Zalnevan.Core
{
    /// <summary>
    /// Backend hosts. The server comes from the ZALNEVAN_SERVER setting, read on every use.
    /// </summary>
    public static class ConstantsEnvironment
    {
        private const string DEFAULT_SERVER = "http://127.0.0.1:5080/";
        private static string _dev;

        /// <summary>
        /// The environment picked in the profile chooser; starts as the stored choice.
        /// </summary>
        public static string DEV
        {
            get => _dev ??= StoredValuesHelper.GetDevUsed();
            set => _dev = value;
        }

        public static string URL_HOST_SYNC_API_COMMUNICATIIONS => Server() + "ws/";

        public static string URL_HOST_SYNC_COMMUNICATIONS => Server() + "web/";

        private static string Server()
        {
            var server = Environment.GetEnvironmentVariable("ZALNEVAN_SERVER");
            if (string.IsNullOrWhiteSpace(server))
            {
                server = DEFAULT_SERVER;
            }
            return server.EndsWith("/") ? server : server + "/";
        }
    }
}
