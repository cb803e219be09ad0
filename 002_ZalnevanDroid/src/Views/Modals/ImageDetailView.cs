using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Zalnevan.Core.ViewModels;

namespace Zalnevan.Droid.Views.Modals
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Base", Name = "Zalnevan.Droid.Views.Modals.ImageDetailView")]
    public class ImageDetailView : BaseView<ImageDetailViewModel>
    {
        /// <summary>
        /// Draws a picture given as encoded image bytes.
        /// </summary>
        public void ShowImage(ImageView imageView, byte[] image)
        {
            RunOnUiThread(() =>
            {
                imageView.Visibility = ViewStates.Visible;
                imageView.SetImageBitmap(BitmapFactory.DecodeByteArray(image, 0, image.Length));
            });
        }
    }
}
