using System;
using System.IO;
using System.Threading.Tasks;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Managers;
using Zalnevan.Core.Models;

namespace Zalnevan.Core.Helpers
{
    /// <summary>
    /// An attachment's file from the app's local files when it is there, else its download URL.
    /// Exactly one callback runs; the URL one runs on the main thread, with null when no URL could
    /// be had.
    /// </summary>
    public static class LocalFilesHelper
    {
        public static void ObtainLocalFileFromAttachment(Attachment attachment, Action<string> localFile, Action<string> fileUrl)
        {
            var path = GetLocalPath(attachment.GetLocalStorageFolder(), attachment.GetLocalStorageName());
            if (File.Exists(path))
            {
                localFile(path);
                return;
            }
            ObtainUrl(attachment.LoadFileDownloadUrl, fileUrl);
        }

        /// <summary>
        /// Both callbacks also get the attachment's Guid.
        /// </summary>
        public static void ObtainLocalThumbnailFileFromAttachment(Attachment attachment, Action<string, string> fileData, Action<string, string> fileUrl)
        {
            var path = GetLocalPath(attachment.GetLocalStorageFolder(), attachment.GetLocalThumbnailStorageName());
            if (File.Exists(path))
            {
                fileData(path, attachment.Guid);
                return;
            }
            ObtainUrl(attachment.LoadFileThumbnailDownloadUrl, url => fileUrl(url, attachment.Guid));
        }

        /// <summary>
        /// Path of a file in the app's local files (under the ZALNEVAN_DATA setting), creating its
        /// folder.
        /// </summary>
        public static string GetLocalPath(string folder, string name)
        {
            var data = Environment.GetEnvironmentVariable("ZALNEVAN_DATA");
            if (string.IsNullOrWhiteSpace(data))
            {
                data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".zalnevan");
            }
            var directory = Directory.CreateDirectory(Path.Combine(data, "files", folder));
            return Path.Combine(directory.FullName, name);
        }

        private static void ObtainUrl(Func<Task<WSStringResponse>> request, Action<string> done)
        {
            Task.Run(async () =>
            {
                string url = null;
                try
                {
                    var response = await request();
                    if (response.Response.IsSuccess())
                    {
                        url = response.Value;
                    }
                }
                catch (Exception e)
                {
                    SentryManager.CaptureException(e);
                }
                App.NavigationService.RunOnMainThread(() => done(url));
            });
        }
    }
}
