/*
 * Recompresses image bytes to JPEG at quality 30 without changing their dimensions. It returns
 * null if compression fails, and recycles the decoded bitmap after encoding.
 */
using System.IO;
using Android.Graphics;
using Zalnevan.Core.Interfaces;

namespace Zalnevan.Droid.Services
{
	public class ImageResizeService : IImageResizeService
	{
		byte[] IImageResizeService.ResizeImage(byte[] defaultStream)
		{
			byte[] result = null;
			var options = new BitmapFactory.Options();
			options.InMutable = true;

			Bitmap defaultImg = BitmapFactory.DecodeByteArray(defaultStream, 0, defaultStream.Length, options);
			using (MemoryStream ms = new MemoryStream())
			{
				if (defaultImg.Compress(Bitmap.CompressFormat.Jpeg, 30, ms))
				{
					result = ms.ToArray();
				}
				defaultImg.Recycle();
			}
			return result;
		}
	}
}
