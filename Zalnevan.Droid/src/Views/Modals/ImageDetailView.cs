/*
 * Shows one attachment of a message full size and, when the message has more than one, a strip of
 * all of them that picks which one is shown. The view model holds the selected position. A tap in
 * the strip writes it, and ShowSelectedImage reads it back to load that picture through Picasso or
 * from raw bytes. The download button shares the view model's Image when it is set, otherwise the
 * attachment at that position. PrepareActivity must find the views before Subscribe attaches
 * handlers to them.
 */
using System;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Square.Picasso;
using Zalnevan.Core;
using Zalnevan.Core.Models;
using Zalnevan.Core.ViewModels;
using Zalnevan.Droid.Adapters;
using Zalnevan.Droid.CustomEventArgs;
using Zalnevan.Droid.Interfaces;

namespace Zalnevan.Droid.Views.Modals
{
    /// <summary>
    /// The selected picture in full, with the message's pictures below it when there are several.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.Modals.ImageDetailView")]
    public class ImageDetailView : BaseView<ImageDetailViewModel>
    {
        private TextView _textClose;
        private ImageView _imageDownload;
        private ImageView _imageViewDetail;
        /// <summary>
        /// Kept in a field so that Subscribe can attach to its item-click event after
        /// PrepareActivity has built it.
        /// </summary>
        private ImageDetailRecyclerAdapter _adapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.ImageDetailView);

            PrepareActivity();
        }

        protected override void PrepareActivity()
        {
            _textClose = FindViewById<TextView>(Resource.Id.textClose);
            _textClose.Text = TranslationManager.Translate("close");
            _imageDownload = FindViewById<ImageView>(Resource.Id.imageDownload);
            _imageViewDetail = FindViewById<ImageView>(Resource.Id.imageViewDetail);

            MvxRecyclerView recyclerImages = FindViewById<MvxRecyclerView>(Resource.Id.recyclerImages);
            _adapter = new ImageDetailRecyclerAdapter(this, ViewModel, (IMvxAndroidBindingContext)BindingContext);
            recyclerImages.Adapter = _adapter;
            recyclerImages.ItemTemplateId = Resource.Layout.item_image_detail;
            // With one attachment or none the strip is hidden, because there is nothing to switch
            // to.
            recyclerImages.Visibility = ViewModel.AttachmentCount() > 1 ? ViewStates.Visible : ViewStates.Gone;

            // The first picture shown is the one at whatever SelectedPosition held when the screen
            // opened.
            ShowSelectedImage();

            base.PrepareActivity();
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            _textClose.Click += (sender, e) => ViewModel.CloseViewModel();
            _imageDownload.Click += Download_OnClick;
            _adapter.OnItemClick += Adapter_OnItemClick;
        }

        private void Adapter_OnItemClick(object sender, PictureEventArgs e)
        {
            // The position is written before ShowSelectedImage runs, because that method reads the
            // view model and takes no parameter.
            ViewModel.SelectedPosition = e.Position;
            ShowSelectedImage();
        }

        /// <summary>
        /// The picture comes as a local file, a URL or the bytes of a picture not sent yet.
        /// </summary>
        private void ShowSelectedImage()
        {
            // All three callbacks draw into the same large ImageView, so whichever call finishes
            // last decides what is shown.
            ViewModel.LoadImageAttachmentForPosition(ViewModel.SelectedPosition,
                path => Picasso.Get().Load(new Java.IO.File(path)).Into(_imageViewDetail),
                url => Picasso.Get().Load(url).Into(_imageViewDetail),
                bytes => ShowImage(_imageViewDetail, bytes));
        }

        /// <summary>
        /// The selected picture is fetched and offered to the apps that can take it. The name
        /// only gives the file's type.
        /// </summary>
        protected void Download_OnClick(object sender, EventArgs e)
        {
            IDocumentService documentService = Mvx.IoCProvider.Resolve<IDocumentService>();
            // Used only for the file name in the URL case. ElementAtOrDefault gives null when the
            // position is past the end, and the name passed is then null too.
            Attachment image = ViewModel.Image ?? ViewModel.ChatMessage?.OrderedAttachments?.ElementAtOrDefault(ViewModel.SelectedPosition);

            // A local path is passed both as the file and as its name.
            ViewModel.DownloadSelectedImage(path => documentService.ShareImage(path, path), url => documentService.ShareImage(url, image?.FileName()));
        }

        /// <summary>
        /// Draws a picture given as encoded image bytes.
        /// </summary>
        public void ShowImage(ImageView imageView, byte[] image)
        {
            // Decoding and setting the bitmap are posted to the UI thread, so the bytes callback
            // also works when it is called from another thread.
            RunOnUiThread(() =>
            {
                imageView.Visibility = ViewStates.Visible;
                // BitmapFactory returns null for bytes it cannot decode, and the view is then left
                // blank.
                imageView.SetImageBitmap(BitmapFactory.DecodeByteArray(image, 0, image.Length));
            });
        }
    }
}
