/*
 * Measures an image view so its height follows the drawable's aspect ratio at the width the parent
 * offers. It falls back to standard image measuring when there is no drawable or its intrinsic
 * width is not positive.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Zalnevan.Droid.Extensions
{
    public class ProportionalImageView : ImageView
    {
        public ProportionalImageView(Context context) : base(context)
        {
        }

        public ProportionalImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ProportionalImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            Drawable d = Drawable;

            if (d != null && d.IntrinsicWidth > 0)
            {
                int width = MeasureSpec.GetSize(widthMeasureSpec);
                // Example: an offered width of 300 with a 200×100 drawable gives 300 * 100 / 200 =
                // 150; multiplying before dividing keeps integer precision.
                int height = width * d.IntrinsicHeight / d.IntrinsicWidth;
                SetMeasuredDimension(width, height);
            }
            else
                base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }
    }
}
