/*
 * Opens a document for a view model. File types 1 to 3 go straight to the document service by URL.
 * Any other type is first fetched through the core DocumentHelper, which answers with a file URL,
 * a receipt string or a failure. The URL and receipt answers ask for the external document
 * permission before opening, and they record the request in fields so OpenAfterPermission can
 * repeat the open later. One instance keeps only the latest request, and a new call overwrites it.
 */
using Android;
using Android.App;
using Zalnevan.Core;
using static Zalnevan.Core.App;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.ViewModels;
using Zalnevan.Droid.Interfaces;
using MvvmCross;
using System;

namespace Zalnevan.Droid.Helpers
{
    public class DocumentHelperAndroid
    {
        string _documentURL;
        string _documentName;
        int _fileType;
        string _fileInBytes;
        BaseViewModel _baseModel;
        public void TryOpenDocument(BaseViewModel model, Activity activity, string documentURL, string documentName, int source, string fileGUID, int fileType)
        {
            // IsLoading is cleared again on every path: after the direct open, and inside each of
            // the three callbacks.
            model.IsLoading = true;
            if(fileType == 1 
                || fileType == 2
                || fileType == 3)
            {
                // No progress callback is passed, so the model's download state is not touched on
                // this path, and no permission is requested.
                Mvx.IoCProvider.Resolve<IDocumentService>().OpenDocument(documentURL, documentName, fileType, null);
                model.IsLoading = false;
            }
            else
            {
                Core.Helpers.DocumentHelper.GetDocument(source, documentURL, fileGUID,
                    (fileUrl, needReload) =>
                    {
                        // Saved for OpenAfterPermission, whose URL branch needs the URL, name,
                        // type and model; clearing _fileInBytes makes that branch the one taken.
                        _documentURL = fileUrl;
                        _fileInBytes = null;
                        _documentName = documentName;
                        _fileType = fileType;
                        _baseModel = model;
                        model.IsLoading = false;
                        // The open runs here only if the permission is already held; otherwise the
                        // system request is started and the stored fields are what remain for
                        // opening afterwards.
                        PermissionsHelper.RequestPermissionIfNecessary(activity, (int)Enums.PermissionsList.ExternalDocument, () =>
                        {
                            // The service reports download progress through this callback, which
                            // hands the cancel action and the downloading flag to the model.
                            Mvx.IoCProvider.Resolve<IDocumentService>().OpenDocument(fileUrl, documentName, fileType,
                                    (downloading, cancel) => { model.CancelDownloadAction = cancel; model.IsDownloadingDocument = downloading; });
                        });
                    },
                    (fileString, fileName) =>
                    {
                        // A non-empty _fileInBytes makes OpenAfterPermission open a receipt
                        // instead of a URL; the URL callback clears it.
                        _fileInBytes = fileString;
                        _documentName = fileName;
                        model.IsLoading = false;
                        PermissionsHelper.RequestPermissionIfNecessary(activity, (int)Enums.PermissionsList.ExternalDocument, () =>
                        {
                            Mvx.IoCProvider.Resolve<IDocumentService>().OpenPaymentReciptPDF(fileString, _documentName);
                            model.IsLoading = false;
                            model.IsDownloadingDocument = false;
                        });
                    },
                    () =>
                    {
                        // On failure nothing is stored; the user sees a translated server error
                        // alert.
                        model.IsLoading = false;
                        MessageDialog.SendMessage(Core.TranslationManager.Translate("alert"), Core.TranslationManager.Translate("server.error"), () => { });
                    });
            }
        }

        /// <summary>
        /// Repeats the last recorded open: a non-blank receipt string wins, otherwise the stored
        /// URL is opened. Call it only after TryOpenDocument has reached its URL or receipt
        /// callback, because the URL branch writes to _baseModel.
        /// </summary>
        public void OpenAfterPermission()
        {
            if (!String.IsNullOrWhiteSpace(_fileInBytes))
            {
                Mvx.IoCProvider.Resolve<IDocumentService>().OpenPaymentReciptPDF(_fileInBytes, _documentName);
            }else
                Mvx.IoCProvider.Resolve<IDocumentService>().OpenDocument(_documentURL, _documentName, _fileType,
                                    (downloading, cancel) => { _baseModel.CancelDownloadAction = cancel; _baseModel.IsDownloadingDocument = downloading; });
        }
    }
}
