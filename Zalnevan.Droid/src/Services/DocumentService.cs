/*
 * Opens or shares documents through Android intents. OpenDocument passes media URLs straight to a
 * viewer; for any other type it downloads the bytes with WebClient, saves them under a downloads
 * folder, and ConvertAndOpenDocument then exposes the file through FileProvider and starts a
 * viewer. OpenPaymentReciptPDF runs the same save-and-open path on base64 PDF bytes. ShareImage
 * downloads to the temp folder and opens a share chooser instead. Failures surface to the user as
 * localized toasts or a message dialog.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Widget;
using AndroidX.Core.Content;
using Java.IO;
using Zalnevan.Core;
using Zalnevan.Core.Managers;
using System.IO;
using System.Net;
using Android.Webkit;
using Android.Runtime;
using Zalnevan.Droid.Interfaces;
using Zalnevan.Droid.Helpers;

namespace Zalnevan.Droid.Services
{
    public class DocumentService : IDocumentService
    {
        /// <summary>
        /// Set from documentName in OpenDocument's download branch and overwritten on each such
        /// call.
        /// </summary>
        public string aDocumentName;

        public DocumentService() : base() { }
        public void OpenDocument(string url, string documentName, int fileType, System.Action<bool, Action> loading = null)
        {
            if (url != null && !url.Contains("gs://"))
            {
                // Image, video and audio are not downloaded; their URL goes directly to whichever
                // app handles ActionView for it.
                if (fileType is (int)FileType.Image or (int)FileType.Video or (int)FileType.Audio)
                {
                    var uri = Android.Net.Uri.Parse(url);
                    var intent = new Intent(Intent.ActionView, uri);
                    // NewTask is required because the activity is started from the application
                    // context, not from an activity.
                    intent.AddFlags(ActivityFlags.NewTask);
                    try
                    {
                        AppInstance.ApplicationContext.StartActivity(intent);
                    }
                    catch (ActivityNotFoundException)
                    {
                        Toast.MakeText(Application.Context, TranslationManager.Translate("alert.invalid.document"), ToastLength.Long)
                            .Show();
                    }
                }
                else
                {
                    aDocumentName = documentName;

                    try
                    {
                        WebClient webClient = new WebClient();
                        // The cancel action given to the caller hides the loading state and aborts
                        // the download. WebClient still raises DownloadDataCompleted after
                        // CancelAsync, and reading e.Result on a cancelled download throws, so
                        // that path ends in the handler's catch.
                        loading?.Invoke(true, () =>
                        {
                            loading.Invoke(false, null);
                            webClient.CancelAsync();
                        });

                        // Runs when the download finishes; ConvertAndOpenDocument posts the viewer
                        // launch back to the main thread.
                        webClient.DownloadDataCompleted +=
                            (sender, e) =>
                            {
                                try
                                {
                                    loading?.Invoke(false, null);
                                    var documentData = e.Result;

                                    string directory = "";
                                    // When IsQ holds, the app-specific downloads folder is used;
                                    // otherwise the public Downloads directory is used.
                                    if (ZalnevanUtils.IsQ())
                                    {
                                        directory = Application.Context
                                            .GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads)
                                            .AbsolutePath;
                                    }
                                    else
                                    {
                                        directory =
                                            Android.OS.Environment
                                                .GetExternalStoragePublicDirectory(Android.OS.Environment
                                                    .DirectoryDownloads)
                                                .AbsolutePath;

                                    }

                                    // Only the final path segment of the name is kept, so
                                    // "a/b/report.PDF" is saved as "report.PDF" directly inside
                                    // the chosen folder.
                                    String localFileName = GetLocalFileName(documentName);
                                    String localPath = Path.Combine(directory.ToString(), localFileName);
                                    // The extension is reduced to a lowercase bare form for MIME
                                    // lookup, e.g. ".PDF" becomes "pdf"; a name with no extension
                                    // leaves an empty string.
                                    String localFileNameExtension = Path.GetExtension(documentName);
                                    if (localFileNameExtension != null && localFileNameExtension.Length > 0)
                                    {
                                        localFileNameExtension = localFileNameExtension.Replace(".", "");
                                        localFileNameExtension = localFileNameExtension.ToLower();
                                    }

                                    ConvertAndOpenDocument(localPath, localFileNameExtension, documentData);
                                }
                                catch (Exception ex)
                                {
                                    SentryManager.CaptureException(ex);
                                    Toast.MakeText(Application.Context, TranslationManager.Translate("server.error"), ToastLength.Long)
                                        .Show();
                                }
                            };
                        // A malformed URL makes this constructor throw; the outer catch then
                        // clears the loading state and shows the error toast.
                        var uri = new System.Uri(url);
                        webClient.DownloadDataAsync(uri);

                    }
                    catch (Exception e)
                    {
                        loading?.Invoke(false, null);
                        SentryManager.CaptureException(e);
                        Toast.MakeText(Application.Context, TranslationManager.Translate("server.error"), ToastLength.Long)
                            .Show();
                    }
                }
            }
        }

        /// <summary>
        /// Decodes the base64 text into the PDF bytes and names the file from paymentName. The
        /// extension is always "pdf", whatever that name ends with.
        /// </summary>
        public void OpenPaymentReciptPDF(string byteString, string paymentName)
        {
            var bytes = Convert.FromBase64String(byteString);
            string directory = "";
            if (ZalnevanUtils.IsQ())
            {
                directory = Application.Context
                    .GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
            }
            else
            {
                directory =
                    Android.OS.Environment
                        .GetExternalStoragePublicDirectory(Android.OS.Environment
                            .DirectoryDownloads).AbsolutePath;

            }

            String localFileName = GetLocalFileName(paymentName);
            String localPath = System.IO.Path.Combine(directory.ToString(), localFileName);
            String localFileNameExtension = "pdf";

            ConvertAndOpenDocument(localPath, localFileNameExtension, bytes);
        }

        /// <summary>
        /// Returns the last path segment of the name. A null or empty name, an empty final segment
        /// such as in "docs/", or "." or ".." is replaced by a new GUID with no extension.
        /// </summary>
        private static string GetLocalFileName(string name)
        {
            var fileName = string.IsNullOrEmpty(name) ? null : System.IO.Path.GetFileName(name);
            return string.IsNullOrEmpty(fileName) || fileName == "." || fileName == ".."
                ? Guid.NewGuid().ToString()
                : fileName;
        }

        /// <summary>
        /// Writes the bytes synchronously on the calling thread, then posts the viewer launch to
        /// the application's main thread. Only the write is inside this try; an exception raised
        /// within the posted callback is not caught here.
        /// </summary>
        private void ConvertAndOpenDocument(string path, string extension, byte[] bytes)
        {
            try
            {
                System.IO.File.WriteAllBytes(path, bytes);
                Android.App.Application.SynchronizationContext.Post(_ =>
                {
                    var uriPath = new Java.IO.File(path);
                    // The intent is built only if the written file can be read; otherwise nothing
                    // is opened and no message is shown.
                    if (uriPath.CanRead())
                    {
                        // The authority is the package name plus ".fileprovider"; the content URI
                        // lets another app read a file it could not open by path.
                        var fileUri = FileProvider.GetUriForFile(Application.Context,
                            Application.Context.PackageName + ".fileprovider", uriPath);
                        // An extension MimeTypeMap does not know yields a null type, which is
                        // passed on to the intent unchanged.
                        var intentMimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);
                        var intent = new Intent(Intent.ActionView);
                        intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.NewDocument);
                        intent.SetDataAndType(fileUri, intentMimeType);
                        // Grants the receiving app read access to the content URI for this intent.
                        intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                        try
                        {
                            Application.Context.StartActivities(new Intent[] { intent });
                        }
                        catch (ActivityNotFoundException)
                        {
                            Toast.MakeText(Application.Context, TranslationManager.Translate("alert.invalid.document"), ToastLength.Long)
                                .Show();
                        }
                    }
                }, null);
            }
            catch (Exception ex)
            {
                Zalnevan.Core.App.MessageDialog.SendMessage(ex.Message, "", () => { });
            }
        }



        /// <summary>
        /// Reachable only through IDocumentService because it is an explicit implementation. There
        /// is no loading callback, and an invalid URL is ignored the same way as in OpenDocument.
        /// </summary>
        void IDocumentService.ShareImage(string url, string documentName)
        {
            if (url != null && !url.Contains("gs://"))
            {
                try
                {
                    WebClient webClient = new WebClient();

                    webClient.DownloadDataCompleted +=
                        (sender, e) =>
                        {
                            try
                            {
                                var documentData = e.Result;
                                var directory = System.IO.Path.GetTempPath();
                                // Every share writes to the same translated name in the temp
                                // folder, so each new share overwrites the previous file. That
                                // name has no extension; documentName is used only for the MIME
                                // type.
                                String localFileName = TranslationManager.Translate("document.name");
                                String localPath = System.IO.Path.Combine(directory, localFileName);
                                String localFileNameExtension = System.IO.Path.GetExtension(documentName);
                                if (localFileNameExtension != null && localFileNameExtension.Length > 0)
                                {
                                    localFileNameExtension = localFileNameExtension.Replace(".", "");
                                    localFileNameExtension = localFileNameExtension.ToLower();
                                }
                                System.IO.File.WriteAllBytes(localPath, documentData);
                                Android.App.Application.SynchronizationContext.Post(_ =>
                                {
                                    var uriPath = new Java.IO.File(localPath);
                                    if (uriPath.CanRead())
                                    {
                                        var fileUri = FileProvider.GetUriForFile(Application.Context,
                                            Application.Context.PackageName + ".fileprovider", uriPath);
                                        // The MIME type comes from documentName's extension, e.g.
                                        // "photo.JPG" gives "jpg" and the image/jpeg type.
                                        var intentMimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(localFileNameExtension);
                                        var intent = new Intent(Intent.ActionSend);
                                        intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.NewDocument);
                                        // A share carries its file in the stream extra, not as data.
                                        intent.SetType(intentMimeType);
                                        intent.PutExtra(Intent.ExtraStream, fileUri);
                                        intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                                        try
                                        {
                                            // The chooser is started from the application context, so it
                                            // needs NewTask too.
                                            Application.Context.StartActivity(Intent.CreateChooser(intent, "Share").AddFlags(ActivityFlags.NewTask));
                                        }
                                        catch (ActivityNotFoundException)
                                        {
                                            Toast.MakeText(Application.Context, TranslationManager.Translate("alert.invalid.document"), ToastLength.Long)
                                                .Show();
                                        }
                                    }
                                }, null);
                            }
                            catch (Exception)
                            {
                                Toast.MakeText(Application.Context, TranslationManager.Translate("server.error"), ToastLength.Long)
                                    .Show();
                            }
                        };
                    // A malformed URL throws here and is reported by the outer catch with a toast.
                    var uri = new System.Uri(url);
                    webClient.DownloadDataAsync(uri);

                }
                catch (Exception)
                {
                    Toast.MakeText(Application.Context, TranslationManager.Translate("server.error"), ToastLength.Long)
                        .Show();
                }
            }
        }

    }

}
