/*
 * Draws a filled, anti-aliased circle whose diameter matches the view's measured width, in the
 * color SetColor last set. Size holds the radius and is recomputed from MeasuredWidth on every
 * draw; a nested global-layout listener also sets it once after layout, then unregisters itself
 * through a callback into the view.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Java.Lang;
using System;

namespace Zalnevan.Droid.Extensions
{
    public class CircleView : View
    {
        /// <summary>
        /// Shared by SetColor and OnDraw, so a new color appears only when the view is next drawn.
        /// </summary>
        readonly Paint _drawPaint;
        public float Size { get; private set; }

        public CircleView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _drawPaint = new Paint { AntiAlias = true };
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            // Integer division happens before the float conversion: a width of 101 gives radius
            // 50, centring the circle at (50, 50).
            Size = MeasuredWidth / 2;
            canvas.DrawCircle(Size, Size, Size, _drawPaint);
        }

        private void SetOnMeasureCallback()
        {
            ViewTreeObserver.AddOnGlobalLayoutListener(new ViewTreeObserverOnGlobalLayoutListener(this, RemoveOnGlobalLayoutListener));
        }

        public void SetColor(Color color)
        {
            _drawPaint.Color = color;
        }

        void RemoveOnGlobalLayoutListener(ViewTreeObserver.IOnGlobalLayoutListener listener)
        {
            ViewTreeObserver.RemoveOnGlobalLayoutListener(listener);
        }
        
        internal class ViewTreeObserverOnGlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
        {
            readonly CircleView _circleView;
            private readonly Action<ViewTreeObserver.IOnGlobalLayoutListener> _removeOnGlobalLayoutListener;

            public ViewTreeObserverOnGlobalLayoutListener(CircleView circleView, Action<ViewTreeObserver.IOnGlobalLayoutListener> action)
            {
                _circleView = circleView;
                _removeOnGlobalLayoutListener = action;
            }

            public void OnGlobalLayout()
            {
                // Unregistering first makes the Size update run once per registration rather than
                // on every layout pass.
                _removeOnGlobalLayoutListener(this);
                _circleView.Size = _circleView.MeasuredWidth/2;
            }
        }
    }
}
