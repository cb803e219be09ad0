/*
 * Sends crash and error reports through Sentry instead of Firebase Crashlytics, and attaches
 * context to the Sentry scope. Init turns Crashlytics collection off and starts the SDK with
 * session tracking and global mode, so one scope is shared by the whole app. The other methods
 * write the account's Email and Guid as the user and add channel or Firebase-path tags, which
 * accompany later events. CaptureException filters out some cancellation and network exception
 * types before sending.
 */
using System;
using Zalnevan.Core.Models;
using Plugin.Firebase.Crashlytics;
using Sentry;

namespace Zalnevan.Core.Managers
{
    public static class SentryManager
    {
        public static void Init()
        {
            //We implement sentry to FCM, so we cannot use the sentry native embded
            CrossFirebaseCrashlytics.Current.SetCrashlyticsCollectionEnabled(false);

            // Initialize Sentry SDK
            SentrySdk.Init(options =>
            {
                options.Dsn =
                    "https://SENTRY_PUBLIC_KEY@sentry.example/0";

                options.Debug = false; // Sentry debugging

                // Enable automatic session tracking
                options.AutoSessionTracking = true;

                // Enable global error handling
                options.IsGlobalModeEnabled = true;
            });
        }

        /// <summary>
        /// A null account changes nothing, so any earlier user stays on the scope.
        /// </summary>
        public static void SetCurrentUser(ZalnevanAccount account)
        {
            // Set user context
            if (account != null)
            {
                SentrySdk.ConfigureScope(scope =>
                {
                    scope.User = new SentryUser
                    {
                        Email = account.Email, Username = account.Guid
                    };
                });
            }
        }

        /// <summary>
        /// An empty guid is ignored and the previous channel tag stays; the user is refreshed only
        /// when an account is passed in.
        /// </summary>
        public static void SetChannelGuid(string guid, ZalnevanAccount account)
        {
            if (!string.IsNullOrEmpty(guid))
            {
                SentrySdk.ConfigureScope(scope =>
                {
                    scope.SetTag("channel_guid", guid);
                    if (account != null)
                    {
                        scope.User = new SentryUser
                        {
                            Email = account.Email, Username = account.Guid
                        };
                    }
                });
            }
        }

        public static void SetFirebasePath(string path, ZalnevanAccount account)
        {
            // Whitespace-only paths are ignored, just like empty ones.
            if (!string.IsNullOrWhiteSpace(path))
            {
                SentrySdk.ConfigureScope(scope =>
                {
                    scope.SetTag("firebase_path", path);
                    if (account != null)
                    {
                        scope.User = new SentryUser
                        {
                            Email = account.Email, Username = account.Guid
                        };
                    }
                });
            }
        }

        /// <summary>
        /// Types are compared exactly, so subclasses of the three filtered exceptions are still
        /// reported. Capture happens only inside the account branch, so nothing is sent when there
        /// is no current account. A null exception is ignored.
        /// </summary>
        public static void CaptureException(Exception ex)
        {
            ZalnevanAccount account;
            //Those errors are not that important to report
            if (ex != null
                && ex.GetType() != typeof(System.Threading.Tasks.TaskCanceledException)
                && ex.GetType() != typeof(System.Net.WebException)
                && ex.GetType() != typeof(System.Net.Http.HttpRequestException))
            {
                account = AccountManager.SharedInstance().CurrentAccount();
                SentrySdk.ConfigureScope(scope =>
                {
                    if (account != null)
                    {
                        scope.User = new SentryUser
                        {
                            Email = account.Email, Username = account.Guid
                        };
                        SentrySdk.CaptureException(ex);
                    }
                });
            }
        }
    }
}
