/*
 * Captures a photo with the MAUI media picker and returns it as JPEG bytes whose pixels are
 * already turned upright, or null when no photo comes back. CapturePhotoAsync opens the captured
 * stream and reads its EXIF orientation through GetImageOrientation. It then rewinds the stream,
 * decodes it into a bitmap, redraws that bitmap through a rotation matrix and re-encodes the
 * result at full JPEG quality.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using Zalnevan.Core.Interfaces;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using AndroidExif = AndroidX.ExifInterface.Media.ExifInterface;

namespace Zalnevan.Droid.Services
{
    public class CameraFixService : ICameraFixService
    {
        public CameraFixService() { }

        public async Task<byte[]> CapturePhotoAsync(MediaPickerOptions options = null)
        {
            options ??= new MediaPickerOptions();

            var photo = await MediaPicker.Default.CapturePhotoAsync(options);
            if (photo == null)
                return null;

            var stream = await photo.OpenReadAsync();
            try
            {
                // The stream is read twice, once for EXIF and once for decoding, so it has to be
                // seekable and is rewound before each read.
                stream.Position = 0;
                var orientation = GetImageOrientation(stream);
                stream.Position = 0;
                var originalBitmap = await BitmapFactory.DecodeStreamAsync(stream);
                var matrix = new Matrix();
                // Only rotations are applied; the flip cases leave the matrix unchanged.
                switch (orientation)
                {
                    case ImageOrientation.Rotate180: matrix.PreRotate(180); break;
                    case ImageOrientation.Transpose: matrix.PreRotate(90); break;
                    case ImageOrientation.Rotate90: matrix.PreRotate(90); break;
                    case ImageOrientation.Transverse: matrix.PreRotate(-90); break;
                    case ImageOrientation.Rotate270: matrix.PreRotate(-90); break;
                    case ImageOrientation.Normal:
                    case ImageOrientation.FlipHorizontal:
                    case ImageOrientation.FlipVertical:
                    default: break;

                }
                // The whole bitmap is redrawn through the matrix, so a 90 or -90 degree turn swaps
                // width and height in the output; the filter flag smooths the resampled pixels.
                var outBitmap = Bitmap.CreateBitmap(originalBitmap, 0, 0, originalBitmap.Width, originalBitmap.Height, matrix, true);

                using var outStream = new MemoryStream();
                // The returned bytes hold the rotated pixels, so a viewer needs no orientation tag
                // to show them upright.
                await outBitmap.CompressAsync(Bitmap.CompressFormat.Jpeg, 100, outStream);
                originalBitmap.Recycle();
                outBitmap.Recycle();
                outStream.Position = 0;
                return outStream.ToArray();
            }
            finally
            {
                if (stream != null) await stream.DisposeAsync();
            }
        }

        /// <summary>
        /// Reads the EXIF orientation tag as text and parses it onto ImageOrientation, so a numeric
        /// string such as "3" becomes the member whose value is 3. A missing or empty tag gives
        /// Undefined, and text that matches no member makes Enum.Parse throw.
        /// </summary>
        private static ImageOrientation GetImageOrientation(Stream stream)
        {
            var ei = new AndroidExif(stream);
            var rotationText = ei.GetAttribute(AndroidExif.TagOrientation);
            var ret = string.IsNullOrEmpty(rotationText)
                ? ImageOrientation.Undefined
                : (ImageOrientation)Enum.Parse(typeof(ImageOrientation), rotationText);
            ei.Dispose();
            return ret;
        }
    }
}
