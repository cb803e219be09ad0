/*
 * Displays a document's name and, when the document is an image, the picture itself, which Picasso
 * loads once the view model sets DisplayUrl. The download button hands OpenDocument to the view
 * model as both its callbacks. OpenDocument stores the path in _pendingOpen and asks for the
 * storage permission; OpenPendingDocument then passes the file to the platform document service.
 * The service reports progress through a callback that sets the view model's cancel action and
 * downloading flag. The handler below listens for that flag and uses it to show or hide the
 * progress indicator.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross;
using Square.Picasso;
using Zalnevan.Core;
using Zalnevan.Core.ViewModels;
using Zalnevan.Droid.Helpers;
using Zalnevan.Droid.Interfaces;

namespace Zalnevan.Droid.Views
{
    /// <summary>
    /// Shows a picture in place; any document opens in the device's viewer from the download
    /// button.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.DocumentViewerView")]
    public class DocumentViewerView : BaseView<DocumentViewerViewModel>
    {
        private TextView _textClose;
        private ImageView _imageDownload;
        private ImageView _imageViewDocument;

        /// <summary>
        /// The path or URL to open once the storage permission is answered.
        /// </summary>
        private string _pendingOpen;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.DocumentViewerView);

            PrepareActivity();
        }

        protected override void PrepareActivity()
        {
            _textClose = FindViewById<TextView>(Resource.Id.textClose);
            _textClose.Text = TranslationManager.Translate("close");
            // The null-conditional leaves the title null when no document is set.
            FindViewById<TextView>(Resource.Id.pageTitle).Text = ViewModel.Document?.FileName();
            _imageDownload = FindViewById<ImageView>(Resource.Id.imageDownload);
            _imageViewDocument = FindViewById<ImageView>(Resource.Id.imageViewDocument);

            base.PrepareActivity();
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            _textClose.Click += (sender, e) => ViewModel.CloseViewModel();
            // The same method is given for both of DownloadDocument's callbacks, so whichever one
            // the view model calls, the file opens the same way.
            _imageDownload.Click += (sender, e) => ViewModel.DownloadDocument(OpenDocument, OpenDocument);
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.IsLoading):
                case nameof(ViewModel.IsDownloadingDocument):

                    // One indicator covers both flags, so it stays up while either of them is
                    // true.
                    SetProgressVisibility(ViewModel.IsLoading || ViewModel.IsDownloadingDocument);

                    break;
                // DisplayUrl is a local file path or a URL.
                case nameof(ViewModel.DisplayUrl):

                    if (ViewModel.Document.IsImage())
                    {
                        _imageViewDocument.Visibility = ViewStates.Visible;
                        // An existing local file is loaded through a Java file object; anything
                        // else goes to Picasso as a URL string.
                        if (System.IO.File.Exists(ViewModel.DisplayUrl))
                            Picasso.Get().Load(new Java.IO.File(ViewModel.DisplayUrl)).Into(_imageViewDocument);
                        else
                            Picasso.Get().Load(ViewModel.DisplayUrl).Into(_imageViewDocument);
                    }

                    break;
            }
        }

        /// <summary>
        /// Saving the file may need the storage permission first; the open goes on from
        /// OnRequestPermissionsResult when it has to be asked.
        /// </summary>
        private void OpenDocument(string pathOrUrl)
        {
            _pendingOpen = pathOrUrl;
            // The path is stored before asking, because the permission answer comes later in
            // OnRequestPermissionsResult without the path.
            PermissionsHelper.RequestPermissionIfNecessary(this, (int)Enums.PermissionsList.ExternalDocument, OpenPendingDocument);
        }

        private void OpenPendingDocument()
        {
            // The progress callback stores the cancel action and the downloading flag on the view
            // model; the handler above listens for that flag's change and toggles the progress
            // indicator.
            Mvx.IoCProvider.Resolve<IDocumentService>().OpenDocument(_pendingOpen, ViewModel.Document.FileName(), ViewModel.Document.FileType,
                (downloading, cancel) => { ViewModel.CancelDownloadAction = cancel; ViewModel.IsDownloadingDocument = downloading; });
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // The request code is not inspected; every permission answer this activity receives
            // goes to ProcessPermissionResult along with OpenPendingDocument to continue with.
            PermissionsHelper.ProcessPermissionResult(grantResults, OpenPendingDocument);
        }
    }
}
