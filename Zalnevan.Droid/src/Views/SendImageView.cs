/*
 * Collects pictures to send to the current channel along with a caption, showing one at a time
 * with its place in the set. Pictures come from the camera or the library after a permission check
 * and enter through ViewModel.AddImage; RemoveImage drops them. Both change MyImages, whose
 * CollectionChanged handler moves the selection and redraws. SelectedImage lives on the view
 * model, and ShowSelectedImage clamps it before every draw. The caption is written to the channel
 * manager on each keystroke. The story target is cycled through static methods of
 * SendImageViewModel, and sending runs NewImageMessageCommand.
 */
using System;
using System.Collections.Specialized;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Zalnevan.Core;
using Zalnevan.Core.ViewModels;
using Zalnevan.Droid.Helpers;
using Zalnevan.Droid.Services;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Droid.Views
{
    /// <summary>
    /// The pictures about to be sent to the channel, one shown at a time, with the caption that
    /// goes with them.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", WindowSoftInputMode = SoftInput.AdjustResize, Name = "Zalnevan.Droid.Views.SendImageView")]
    public class SendImageView : BaseView<SendImageViewModel>
    {
        private ImageView _imageSelected;
        private TextView _textImageCount;
        private EditText _editMessage;
        private Button _buttonTarget;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.SendImageView);

            PrepareActivity();
        }

        protected override void PrepareActivity()
        {
            FindViewById<TextView>(Resource.Id.textClose).Text = TranslationManager.Translate("close");
            FindViewById<TextView>(Resource.Id.pageTitle).Text = ViewModel.OpenChannelManagerInstance.MemberChannel.Title;
            _imageSelected = FindViewById<ImageView>(Resource.Id.imageSelected);
            _textImageCount = FindViewById<TextView>(Resource.Id.textImageCount);
            FindViewById<Button>(Resource.Id.buttonCamera).Text = TranslationManager.Translate("picture.chooser.camera");
            FindViewById<Button>(Resource.Id.buttonLibrary).Text = TranslationManager.Translate("picture.chooser.library");
            FindViewById<Button>(Resource.Id.buttonRemove).Text = TranslationManager.Translate("delete");
            _buttonTarget = FindViewById<Button>(Resource.Id.buttonTarget);
            // The target button appears only for stories.
            _buttonTarget.Visibility = ViewModel.IsStory() ? ViewStates.Visible : ViewStates.Gone;
            // The label text comes from MessagesView, so both screens name the targets the same
            // way.
            _buttonTarget.Text = MessagesView.TargetText(SendImageViewModel.GetCurrentTarget());
            _editMessage = FindViewById<EditText>(Resource.Id.editMessage);
            // A caption the channel manager already holds is restored, and null becomes an empty
            // string.
            _editMessage.Text = ViewModel.OpenChannelManagerInstance.Message ?? "";
            FindViewById<Button>(Resource.Id.buttonSend).Text = TranslationManager.Translate("message.send");
            ShowSelectedImage();

            base.PrepareActivity();
        }

        protected override void Subscribe()
        {
            FindViewById<TextView>(Resource.Id.textClose).Click += (sender, e) => ViewModel.CloseViewModel();
            // A tap on the picture shows the next one.
            _imageSelected.Click += (sender, e) =>
            {
                // Wraps around to the first picture after the last. With 3 pictures, index 2 goes
                // to (2 + 1) % 3 = 0.
                ViewModel.SelectedImage = (ViewModel.SelectedImage + 1) % ViewModel.MyImages.Count;
                ShowSelectedImage();
            };
            FindViewById<Button>(Resource.Id.buttonCamera).Click += (sender, e) =>
                PermissionsHelper.RequestPermissionIfNecessary(this, (int)PermissionsList.Camera, () => GetPicture(PictureSelectorValues.Camera));
            FindViewById<Button>(Resource.Id.buttonLibrary).Click += (sender, e) =>
                PermissionsHelper.RequestPermissionIfNecessary(this, (int)PermissionsList.Library, () => GetPicture(PictureSelectorValues.Library));
            // Only the collection changes here; the CollectionChanged handler redraws with the
            // clamped index.
            FindViewById<Button>(Resource.Id.buttonRemove).Click += (sender, e) => ViewModel.RemoveImage(ViewModel.SelectedImage);
            _buttonTarget.Click += (sender, e) =>
            {
                // The target is advanced on the view model type, and the label is then read back
                // from it.
                SendImageViewModel.IncreaseTarget();
                _buttonTarget.Text = MessagesView.TargetText(SendImageViewModel.GetCurrentTarget());
            };
            // Every keystroke writes the caption straight to the channel manager, with null stored
            // as an empty string.
            _editMessage.TextChanged += (sender, e) => ViewModel.OpenChannelManagerInstance.Message = _editMessage.Text ?? "";
            FindViewById<Button>(Resource.Id.buttonSend).Click += (sender, e) => ViewModel.NewImageMessageCommand.Execute(null);
            // An added picture is the one shown.
            ViewModel.MyImages.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    // For example, adding to 2 pictures makes Count 3 and selects index 2, which
                    // is shown as 3/3.
                    ViewModel.SelectedImage = ViewModel.MyImages.Count - 1;
                }
                // Runs for every kind of change, so after a removal the clamp in ShowSelectedImage
                // brings the index back into range.
                ShowSelectedImage();
            };
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Only the two storage request ids are handled here. requestCode chooses camera or
            // library both for the retry and for the denial message.
            if (requestCode == PermissionsHelper.RequestStorageCameraId || requestCode == PermissionsHelper.RequestStorageLibraryId)
            {
                PermissionsHelper.ProcessPermissionResult(grantResults,
                    () => GetPicture(requestCode == PermissionsHelper.RequestStorageCameraId ? PictureSelectorValues.Camera : PictureSelectorValues.Library),
                    () => Core.App.MessageDialog.SendMessage(TranslationManager.Translate(requestCode == PermissionsHelper.RequestStorageCameraId ? "dialog_message_permission_camera_denied" : "dialog_message_permission_document_denied")));
            }
        }

        private void GetPicture(PictureSelectorValues selector)
        {
            // Only an Error outcome shows a message; other cancel values end silently.
            PictureService.GetPicture(selector, ViewModel.AddImage, cancelled =>
            {
                if (cancelled == PictureCancelledValues.Error)
                {
                    Core.App.MessageDialog.SendMessage(TranslationManager.Translate("settings.file.failed"));
                }
            });
        }

        /// <summary>
        /// Shows the selected picture and its place, as in "2/3".
        /// </summary>
        private void ShowSelectedImage()
        {
            // With no pictures, the last bitmap and count text shown stay as they were.
            if (ViewModel.MyImages.Count == 0)
            {
                return;
            }
            // Clamping keeps the index valid after a removal. Removing the last of 3 pictures
            // while index 2 is selected gives min(2, 1) = 1, shown as 2/2.
            ViewModel.SelectedImage = Math.Min(ViewModel.SelectedImage, ViewModel.MyImages.Count - 1);
            byte[] image = ViewModel.MyImages[ViewModel.SelectedImage].ByteArray;
            _imageSelected.SetImageBitmap(BitmapFactory.DecodeByteArray(image, 0, image.Length));
            // The position is shown counting from 1, so index 0 of 3 reads 1/3.
            _textImageCount.Text = $"{ViewModel.SelectedImage + 1}/{ViewModel.MyImages.Count}";
        }
    }
}
