/*
 * A RecyclerView with MvvmCross binding that lays items out in a grid and chooses the number of
 * columns while measuring. The column width comes from the android:columnWidth layout attribute or
 * from SetColumnWidth, and a count set through SetFixedSpanCount overrides it. Both setters
 * request a new layout so that OnMeasure applies the change. OnSizeChanged records the first size
 * the view receives and the display's pixel size, which the read-only properties expose.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using AndroidX.RecyclerView.Widget;
using MvvmCross.DroidX.RecyclerView;
namespace Zalnevan.Droid.Extensions
{
    public class AutofitMvxRecyclerView : MvxRecyclerView
    {
        /// <summary>
        /// Created in Init with one span and attached as the layout manager; every span change goes
        /// through it.
        /// </summary>
        private GridLayoutManager _gridLayoutManager;
        /// <summary>
        /// Column width in pixels, or -1 when counting columns by width is off.
        /// </summary>
        private int _columnWidth = -1;
        /// <summary>
        /// Column count that overrides the width rule; -1 means none, and the setters store only
        /// positive values or -1.
        /// </summary>
        private int _fixedSpanCount = -1;
        /// <summary>
        /// Set from the first OnSizeChanged after a zero width; later resizes don't change it.
        /// </summary>
        private int _currentWidth = -1;
        private int _currentHeight = -1;
        private int _displaymetricsWidthPixels = -1;
        private int _displaymetricsHeightPixels = -1;

        public AutofitMvxRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init(context, attrs);
        }

        public AutofitMvxRecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Init(context, attrs);
        }

        public int CurrentWidth
        {
            get
            {
                return _currentWidth;
            }
        }

        public int CurrentHeight
        {
            get
            {
                return _currentHeight;
            }
        }

        public int DisplaymetricsWidthPixels
        {
            get
            {
                return _displaymetricsWidthPixels;
            }
        }

        public int DisplaymetricsHeightPixels
        {
            get
            {
                return _displaymetricsHeightPixels;
            }
        }

        protected override void OnMeasure(int widthSpec, int heightSpec)
        {
            base.OnMeasure(widthSpec, heightSpec);

            if (_columnWidth > 0 || _fixedSpanCount != -1)
            {
                // A fixed count wins over the width rule, also without a column width. For example,
                // 1080 px wide with 300 px columns gives 3 columns; a width narrower than one column
                // still gives 1.
                _gridLayoutManager.SpanCount =
                    _fixedSpanCount != -1 ? _fixedSpanCount : Math.Max(1, MeasuredWidth / _columnWidth);
            }
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);

            if (oldw == 0 || oldh == 0)
            {
                // Runs when a side of the old size is zero, as on the first layout pass. The
                // metrics object is filled from the activity's default display and then from this
                // view's Display, and the second call's values are the ones stored.
                DisplayMetrics displaymetrics = new DisplayMetrics();
                AppInstance.CurrentActivity.WindowManager.DefaultDisplay.GetMetrics(displaymetrics);
                Display.GetMetrics(displaymetrics);
                _displaymetricsWidthPixels = displaymetrics.WidthPixels;
                _displaymetricsHeightPixels = displaymetrics.HeightPixels;
            }

            if (oldw == 0)
            {
                _currentWidth = w;
            }

            if (oldh == 0)
            {
                _currentHeight = h;
            }
        }

        private void Init(Context context, IAttributeSet attrs)
        {
            // http://developer.android.com/reference/android/R.styleable.html#View_stretchColumns
            // http://developer.android.com/reference/android/R.styleable.html#View_layout_span
            if (attrs != null)
            {
                int[] attrsArray =
                {
                    global::Android.Resource.Attribute.ColumnWidth // android:columnWidth
                };

                TypedArray array = context.ObtainStyledAttributes(attrs, attrsArray);
                // Without the attribute this gives -1, so the grid stays at one column until a
                // width or fixed count is set.
                _columnWidth = array.GetDimensionPixelSize(0, -1);
                array.Recycle();
            }

            _gridLayoutManager = new GridLayoutManager(Context, 1);
            SetLayoutManager(_gridLayoutManager);
        }

        public void SetAutoMeasure(bool value = true)
        {
            _gridLayoutManager.AutoMeasureEnabled = value;
        }

        public void ResetFixedSpanCount()
        {
            _fixedSpanCount = -1;
            RequestLayout();
        }

        public void SetFixedSpanCount(int value)
        {
            // Zero or negative input clears the fixed count, just as ResetFixedSpanCount does.
            _fixedSpanCount = value > 0 ? value : -1;
            RequestLayout();
        }

        public void SetColumnWidth(int value)
        {
            _columnWidth = value > 0 ? value : -1;
            RequestLayout();
        }

        public void SetSpanCount(int value)
        {
            // Sets the count at once, without a new layout; values below 2 become 1. The next
            // OnMeasure replaces it whenever a column width or fixed count is active.
            _gridLayoutManager.SpanCount = value > 1 ? value : 1;
        }
    }
}
