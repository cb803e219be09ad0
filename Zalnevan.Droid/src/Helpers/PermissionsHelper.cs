/*
 * Turns the app's permission codes into Android runtime permission requests, skipping any that the
 * running API level does not need. When nothing is missing it runs a callback at once. When
 * something is missing it either asks the system, tagging the request with a request code
 * constant, or offers a dialog that opens the app's settings page. The dialog is used when Android
 * would show no rationale for a permission that has already been asked for. A preference flag per
 * permission name records that first request, and ProcessPermissionResult turns the system's
 * answers into a granted or refused callback.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using AndroidX.Core.App;
using Zalnevan.Core;
using static Zalnevan.Core.App;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalnevan.Droid.Helpers
{
    public static class PermissionsHelper
    {
        /// <summary>
        /// Request codes passed to RequestPermissions so a later result can be matched to its kind
        /// of request; AskToShowAppSettings also switches on them.
        /// </summary>
        public const int RequestStorageCameraId = 111;
        public const int RequestStorageLibraryId = 222;
        public const int RequestStorageDocumentId = 333;
        public const int RequestRecordAudioId = 444;
        public const int RequestNotificationsId = 555;
        public const int RequestStorageDocumentExternalId = 666;
        /// <summary>
        /// Prefix of the preference key; the name of the first requested permission is appended to
        /// it.
        /// </summary>
        private const string PermissionAskedKey = "PermissionAsked.";

        /// <summary>
        /// permission is a PermissionsList code. Unknown codes count as granted and run
        /// alreadyGranted at once.
        /// </summary>
        public static void RequestPermissionIfNecessary(Activity activity, int permission, Action alreadyGranted = null)
        {
            // Each failed check sets the flag to false, adds a permission name and sets
            // requestCode together, so whenever a request is needed the list is non-empty and the
            // code is not -1.
            List<string> permissionsToReq = new List<string>();
            bool alreadyGrantedPermissions = true;
            int requestCode = -1;

            switch (permission)
            {
                case (int)Enums.PermissionsList.Camera:
                    // Camera also needs write storage below API 33. Both share one request code
                    // and go into one request: on API 30 with neither granted, the list is Camera,
                    // then WriteExternalStorage.
                    if (activity.CheckSelfPermission(Manifest.Permission.Camera) != Permission.Granted)
                    {
                        alreadyGrantedPermissions = false;
                        permissionsToReq.Add(Manifest.Permission.Camera);
                        requestCode = RequestStorageCameraId;
                    }
                    if (!ZalnevanUtils.IsTriamisu() && activity.CheckSelfPermission(Manifest.Permission.WriteExternalStorage) != Permission.Granted)
                    {
                        alreadyGrantedPermissions = false;
                        permissionsToReq.Add(Manifest.Permission.WriteExternalStorage);
                        requestCode = RequestStorageCameraId;
                    }
                    break;
                case (int)Enums.PermissionsList.Library: // Storage library
                    // From API 33 read storage is not requested, so Library and Document count as
                    // granted there.
                    if (!ZalnevanUtils.IsTriamisu() && activity.CheckSelfPermission(Manifest.Permission.ReadExternalStorage) != Permission.Granted)
                    {
                        alreadyGrantedPermissions = false;
                        permissionsToReq.Add(Manifest.Permission.ReadExternalStorage);
                        requestCode = RequestStorageLibraryId;
                    }
                    break;
                case (int)Enums.PermissionsList.Document: // Open Document
                    if (!ZalnevanUtils.IsTriamisu() && activity.CheckSelfPermission(Manifest.Permission.ReadExternalStorage) != Permission.Granted)
                    {
                        alreadyGrantedPermissions = false;
                        permissionsToReq.Add(Manifest.Permission.ReadExternalStorage);
                        requestCode = RequestStorageDocumentId;
                    }
                    break;
                case (int)Enums.PermissionsList.RecordAudio: // Record Audio
                    if (activity.CheckSelfPermission(Manifest.Permission.RecordAudio) != Permission.Granted)
                    {
                        alreadyGrantedPermissions = false;
                        permissionsToReq.Add(Manifest.Permission.RecordAudio);
                        requestCode = RequestRecordAudioId;
                    }
                    break;
                case (int)Enums.PermissionsList.Notifications: // Notifications
                    // The notification permission is checked only from API 33; below that, this
                    // code counts as granted.
                    if (ZalnevanUtils.IsTriamisu() && activity.CheckSelfPermission(Manifest.Permission.PostNotifications) != Permission.Granted)
                    {
                        alreadyGrantedPermissions = false;
                        permissionsToReq.Add(Manifest.Permission.PostNotifications);
                        requestCode = RequestNotificationsId;
                    }
                    break;
                case (int)Enums.PermissionsList.ExternalDocument: // Open Document External
                    // Write storage is needed only below Android Q (API 29).
                    if(!ZalnevanUtils.IsQ() && activity.CheckSelfPermission(Manifest.Permission.WriteExternalStorage) != Permission.Granted)
                    {
                        alreadyGrantedPermissions = false;
                        permissionsToReq.Add(Manifest.Permission.WriteExternalStorage);
                        requestCode = RequestStorageDocumentExternalId;
                    }
                    break;
            }

            // alreadyGranted runs only when nothing is missing right now. When a request is made
            // it is not run, and acting on the later result is left to ProcessPermissionResult or
            // other result handling.
            if (alreadyGrantedPermissions)
            {
                if (alreadyGranted != null)
                    alreadyGranted();
            }
            else
            {
                // If no rationale should be shown, the app goes to the settings dialog instead of
                // asking again. Before the very first request no rationale is shown either, so a
                // permission never asked for is requested.
                if (permissionsToReq.IsEmpty() || CanRequestPermission(activity, permissionsToReq[0])
                    || !Microsoft.Maui.Storage.Preferences.Get(PermissionAskedKey + permissionsToReq[0], false))
                {
                    // The flag is set before asking, so if the user denies and Android then stops
                    // offering a rationale, the next call goes to the settings dialog. Only the
                    // first permission in the list is checked and flagged.
                    Microsoft.Maui.Storage.Preferences.Set(PermissionAskedKey + permissionsToReq[0], true);
                    activity.RequestPermissions(permissionsToReq.ToArray(), requestCode);
                }
                else
                {
                    // requestCode picks the dialog text and the settings screen.
                    AskToShowAppSettings(requestCode);
                }
            }
        }

        /// <summary>
        /// Does nothing at all when next is null, even if notGranted is given. An empty responses
        /// array counts as all granted, and the loop stops at the first refusal.
        /// </summary>
        public static void ProcessPermissionResult(Permission[] responses, Action next = null, Action notGranted = null)
        {
            if (next != null)
            {
                bool allAreGranted = true;

                for (int i = 0; allAreGranted && i < responses.Length; i++)
                    if (responses[i] != Permission.Granted)
                        allAreGranted = false;

                if (allAreGranted)
                {
                    next.Invoke();
                }
                else
                {
                    if (notGranted != null)
                        notGranted.Invoke();
                }
            }
        }

        /// <summary>
        /// ShouldShowRequestPermissionRationale is true when the app asked before, the user denied,
        /// and Android still lets the app ask again.
        /// </summary>
        private static bool CanRequestPermission(Activity activity, string permission)
        {
            return ActivityCompat.ShouldShowRequestPermissionRationale(activity, permission);
        }

        private static void AskToShowAppSettings(int selectedOption)
        {
            string yes = TranslationManager.Translate("yes"), no = TranslationManager.Translate("no");
            // Unknown codes show nothing; the notification code gets its own message and settings
            // screen.
            switch (selectedOption)
            {
                case RequestStorageCameraId:
                case RequestStorageLibraryId:
                case RequestStorageDocumentId:
                case RequestRecordAudioId:
                case RequestStorageDocumentExternalId:
                    MessageDialog.AskQuestion(TranslationManager.Translate("app.permission.request"),
                        yes, no, OpenAppPermissionSettings);
                    break;
                case RequestNotificationsId:
                    AskToShowNotificationSettings();
                    break;
            }
        }

        private static void OpenAppPermissionSettings()
        {
            // Started from the application context rather than an activity, which is why NewTask
            // is needed; ClearTask clears any existing task for the settings screen before it
            // opens.
            var context = Android.App.Application.Context;
            var intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
            intent.SetData(Android.Net.Uri.Parse("package:" + context.PackageName));
            intent.AddFlags(ActivityFlags.NewTask);
            intent.AddFlags(ActivityFlags.ClearTask);
            context.StartActivity(intent);
        }

        /// <summary>
        /// Can also be called directly. It shows a translated yes/no question and opens the
        /// notification settings only when the user answers yes.
        /// </summary>
        public static void AskToShowNotificationSettings()
        {
            MessageDialog.AskQuestion(TranslationManager.Translate("app.permission.request.notification"),
                        TranslationManager.Translate("yes"), TranslationManager.Translate("no"), ShowNotificationSettings);
        }

        private static void ShowNotificationSettings()
        {
            var context = Android.App.Application.Context;
            var intent = new Intent();
            // From API 26 the app's own notification page is opened through the package extra;
            // older versions fall back to the app details page.
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.O)
            {
                intent.SetAction(Android.Provider.Settings.ActionAppNotificationSettings);
                intent.PutExtra(Android.Provider.Settings.ExtraAppPackage, context.PackageName);
            }
            else
            {
                intent.SetAction(Android.Provider.Settings.ActionApplicationDetailsSettings);
                intent.SetData(Android.Net.Uri.Parse("package:" + context.PackageName));
            }
            intent.AddFlags(ActivityFlags.NewTask);
            context.StartActivity(intent);
        }
    }
}
