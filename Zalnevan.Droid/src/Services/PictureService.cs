/*
 * Gets an image as a Document from either the camera or the gallery and reports the outcome
 * through one of two callbacks. GetPicture switches to the main thread and picks the camera or
 * gallery path. Each path turns the image into bytes, wraps them with Document.CreateImage and
 * calls the success callback. Otherwise it calls the cancel callback with Cancelled or Error.
 */
using System;
using System.IO;
using static Zalnevan.Core.Enums;
using Zalnevan.Core.Models;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace Zalnevan.Droid.Services
{
    public static class PictureService
    {
        static async System.Threading.Tasks.Task TakePhoto(Action<Document> onPictureTaken, Action<PictureCancelledValues> onPictureCancelled)
        {
            try
            {
                // A null result means the capture produced no image and is treated as the user
                // cancelling.
                byte[] imageBytes = await Core.App.CameraFixService.CapturePhotoAsync();

                if (imageBytes != null)
                {
                    var document = Document.CreateImage(imageBytes);
                    onPictureTaken(document);
                }
                else
                {
                    onPictureCancelled(PictureCancelledValues.Cancelled);
                }
            }
            catch (Exception)
            {
                // A camera failure is reported as Error, not Cancelled.
                onPictureCancelled(PictureCancelledValues.Error);
            }
        }

        /// <summary>
        /// Unlike TakePhoto, this path has no try/catch, so an exception from the picker or the
        /// stream reaches the awaiting task rather than the cancel callback.
        /// </summary>
        static async System.Threading.Tasks.Task ChoosePicture(Action<Document> onPictureChoosed, Action<PictureCancelledValues> onPictureCancelled)
        {
            // A null FileResult means the user closed the picker without choosing a photo.
            FileResult photo = await MediaPicker.Default.PickPhotoAsync();
            if (photo != null)
            {
                using Stream sourceStream = await photo.OpenReadAsync();
                if (sourceStream != null)
                {
                    using var memoryStream = new MemoryStream();
                    await sourceStream.CopyToAsync(memoryStream);
                    var document = Document.CreateImage(memoryStream.ToArray());
                    onPictureChoosed(document);
                }
                else
                {
                    // A picked file whose stream comes back null counts as an Error rather than a
                    // cancellation.
                    onPictureCancelled(PictureCancelledValues.Error);
                }
            }
            else
            {
                onPictureCancelled(PictureCancelledValues.Cancelled);
            }
        }

        /// <summary>
        /// When capture is not supported, the camera does nothing and no callback fires; the gallery
        /// still opens.
        /// </summary>
        public static void GetPicture(PictureSelectorValues selector, Action<Document> onSuccess, Action<PictureCancelledValues> onCancelled)
        {
            // Any non-camera selector takes the gallery path, so the gallery stays reachable on
            // devices without capture support.
            if (MediaPicker.Default.IsCaptureSupported || selector != PictureSelectorValues.Camera)
            {
                Core.App.NavigationService.RunOnMainThread(async () =>
                {
                    if (selector == PictureSelectorValues.Camera)
                    {
                        await TakePhoto(onSuccess, onCancelled);
                    }
                    else
                    {
                        await ChoosePicture(onSuccess, onCancelled);
                    };
                });
            }
        }
    }
}
