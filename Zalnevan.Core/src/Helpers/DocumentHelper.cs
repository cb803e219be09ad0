/*
 * Resolves an attachment on a background task and reports the outcome on the main thread through
 * one of three callbacks. Payment sources download the receipt bytes from the sync API and hand
 * them over as base64. S3 and Firebase sources ask their service for a download URL, while any
 * other source uses the given url unchanged. Exceptions are sent to Sentry, and every unsuccessful
 * path ends in the error callback.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Zalnevan.Core.Connectors;
using Zalnevan.Core.Managers;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Core.Helpers
{
    /// <summary>
    /// Resolves a document to open: a payment receipt comes as base64 PDF data, any other source
    /// as a URL. Callbacks run on the main thread.
    /// </summary>
    public static class DocumentHelper
    {
        /// <summary>
        /// Shared by all receipt downloads; a request running past 60 seconds throws, which
        /// GetDocument turns into the error callback.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        /// <summary>
        /// fileUrl gets the URL and whether it was newly obtained (so it may expire); receipt gets
        /// the data and the given name (url) of the receipt.
        /// </summary>
        public static void GetDocument(int source, string url, string fileGuid, Action<string, bool> fileUrl, Action<string, string> receipt, Action error)
        {
            // The method returns at once; results reach callers only through the callbacks.
            Task.Run(async () =>
            {
                try
                {
                    if (source == (int)AttachmentSourceType.Payment)
                    {
                        var data = Convert.ToBase64String(await DownloadReceipt(fileGuid));
                        // Here url serves only as the receipt's name; fileGuid is the payment id.
                        App.NavigationService.RunOnMainThread(() => receipt(data, url));
                        return;
                    }
                    WSStringResponse response;
                    if (source == (int)AttachmentSourceType.UserS3)
                    {
                        response = await new WSConnector(AccountManager.SharedInstance().CurrentAccount()).GetAmazonS3TemporaryFileURL(fileGuid);
                    }
                    else if (source == (int)AttachmentSourceType.UserFirebaseStorage)
                    {
                        response = await FirebaseManager.Instance.GetFirebaseStorageURLDownloadAsync(url);
                    }
                    else
                    {
                        // The URL is its own response, so the "newly obtained" flag below comes
                        // out false.
                        response = new WSStringResponse(url, WSConnectorResult.SUCCESS);
                    }
                    // A failed result or blank URL falls through to the error callback.
                    if (response.Response.IsSuccess() && !string.IsNullOrWhiteSpace(response.Value))
                    {
                        App.NavigationService.RunOnMainThread(() => fileUrl(response.Value, response.Value != url));
                        return;
                    }
                }
                catch (Exception e)
                {
                    SentryManager.CaptureException(e);
                }
                App.NavigationService.RunOnMainThread(error);
            });
        }

        private static async Task<byte[]> DownloadReceipt(string paymentId)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, ConstantsEnvironment.URL_HOST_SYNC_API_COMMUNICATIIONS + "zalnevan-payments/" + paymentId + "/download");
            var account = AccountManager.SharedInstance().CurrentAccount();
            if (account != null)
            {
                // Without an account the request goes out unauthenticated.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", account.FirebaseToken);
            }
            using var response = await Client.SendAsync(request);
            // A non-success status throws here and is caught in GetDocument.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsByteArrayAsync();
        }
    }
}
