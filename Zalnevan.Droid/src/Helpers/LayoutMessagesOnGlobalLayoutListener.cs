/*
 * A global layout listener that, on every layout pass, tells a callback whether a relative layout
 * is more than 200 dp shorter than its root view.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System;

namespace Zalnevan.Droid.Helpers
{
    /// <summary>
    /// Derives from Java.Lang.Object so the listener can be handed to the Java ViewTreeObserver.
    /// </summary>
    public class LayoutMessagesOnGlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
    {
        private readonly RelativeLayout _layout;
        private readonly Action<bool> _action;

        public LayoutMessagesOnGlobalLayoutListener(RelativeLayout layout, Action<bool> action)
        {
            _layout = layout;
            _action = action;
        }

        public void OnGlobalLayout()
        {
            // With density 2.0, 200 dp is 400 px; a root of 1800 px and a layout of 1300 px give
            // 500, so true is passed. The callback fires on every pass, even when the answer is
            // unchanged.
            int diff = _layout.RootView.Height - _layout.Height;
            _action?.Invoke(diff > DpToPx(_layout.Context, 200));
        }

        private float DpToPx(Context context, float valueInDp)
        {
            var metrics = context.Resources.DisplayMetrics;
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, valueInDp, metrics);
        }
    }
}
