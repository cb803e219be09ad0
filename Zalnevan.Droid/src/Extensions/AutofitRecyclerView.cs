/*
 * A RecyclerView that switches between a grid layout manager and a linear one, and in grid mode
 * chooses the column count while measuring. The column width comes from android:columnWidth or
 * SetColumnWidth, and a count from SetFixedSpanCount overrides it; both setters request a new
 * layout so that OnMeasure applies the change. Every grid setter, and the size recording in
 * OnSizeChanged, acts only while grid mode is current and does nothing in linear mode. Each layout
 * manager is created on first use and kept, so switching back to grid brings back its last span
 * count.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using AndroidX.RecyclerView.Widget;

namespace Zalnevan.Droid.Extensions
{
    public class AutofitRecyclerView : RecyclerView
    {
        /// <summary>
        /// Picks which of the two kept layout managers is attached.
        /// </summary>
        public enum LayoutManagerMode
        {
            Grid,
            Linear
        }

        private GridLayoutManager _gridLayoutManager;
        private LinearLayoutManager _linearLayoutManager;
        /// <summary>
        /// Starts as Grid, the enum's default value, and Init sets Grid again through
        /// SetLayoutManagerMode.
        /// </summary>
        private LayoutManagerMode _setLayoutManagerMode;
        /// <summary>
        /// Column width in pixels, or -1 when counting columns by width is off.
        /// </summary>
        private int _columnWidth = -1;
        /// <summary>
        /// Column count that overrides the width rule; -1 means none, and the setter stores only
        /// positive values or -1.
        /// </summary>
        private int _fixedSpanCount = -1;
        /// <summary>
        /// Set only while in grid mode, so it can stay -1 when the view is first sized in linear
        /// mode.
        /// </summary>
        private int _currentWidth = -1;
        private int _currentHeight = -1;
        private int _displaymetricsWidthPixels = -1;
        private int _displaymetricsHeightPixels = -1;

        public AutofitRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init(context, attrs);
        }

        public AutofitRecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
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

            // In linear mode the column settings are kept but not applied.
            if (_setLayoutManagerMode == LayoutManagerMode.Grid)
            {
                if (_columnWidth > 0 || _fixedSpanCount != -1)
                {
                    // For example, 720 px wide with 200 px columns gives 3 columns. A fixed count
                    // overrides this, also without a column width, and the result is never below 1.
                    _gridLayoutManager.SpanCount =
                        _fixedSpanCount != -1 ? _fixedSpanCount : Math.Max(1, MeasuredWidth / _columnWidth);
                }
            }
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);

            if (_setLayoutManagerMode == LayoutManagerMode.Grid)
            {
                // Runs when a side of the old size is zero, as on the first layout pass. The
                // metrics object is filled from the activity's default display and then from this
                // view's Display, and the second call's values are the ones stored.
                if (oldw == 0 || oldh == 0)
                {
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
                // Without the attribute this gives -1, so the grid keeps one column until a width
                // or fixed count is set.
                _columnWidth = array.GetDimensionPixelSize(0, -1);
                array.Recycle();
            }

            // Attaches the grid manager with one span; the column width read above takes effect at
            // the first measure.
            SetLayoutManagerMode(LayoutManagerMode.Grid);
        }

        public void SetAutoMeasure(bool value = true)
        {
            if (_setLayoutManagerMode == LayoutManagerMode.Grid)
            {
                _gridLayoutManager.AutoMeasureEnabled = value;
            }
        }

        public void ResetFixedSpanCount()
        {
            if (_setLayoutManagerMode == LayoutManagerMode.Grid)
            {
                _fixedSpanCount = -1;
                RequestLayout();
            }
        }

        public void SetFixedSpanCount(int value)
        {
            // A call made in linear mode is dropped, not kept for later, so grid values must be
            // set after switching to grid.
            if (_setLayoutManagerMode == LayoutManagerMode.Grid)
            {
                // Zero or negative input clears the fixed count, just as ResetFixedSpanCount does.
                _fixedSpanCount = value > 0 ? value : -1;
                RequestLayout();
            }
        }

        public void SetColumnWidth(int value)
        {
            if (_setLayoutManagerMode == LayoutManagerMode.Grid)
            {
                _columnWidth = value > 0 ? value : -1;
                RequestLayout();
            }
        }

        public void SetSpanCount(int value)
        {
            if (_setLayoutManagerMode == LayoutManagerMode.Grid)
            {
                // Sets the count at once, without a new layout; values below 2 become 1. The next
                // OnMeasure replaces it whenever a column width or fixed count is active.
                _gridLayoutManager.SpanCount = value > 1 ? value : 1;
            }
        }

        public void SetLayoutManagerMode(LayoutManagerMode mode)
        {
            // The mode is stored before the switch, so the grid setters follow the new mode at
            // once.
            _setLayoutManagerMode = mode;

            switch (mode)
            {
                case LayoutManagerMode.Grid:
                    // A reused grid manager keeps the span count and auto-measure setting from its
                    // earlier use.
                    if (_gridLayoutManager == null)
                    {
                        _gridLayoutManager = new GridLayoutManager(Context, 1);
                    }

                    // Called even when this manager is already attached.
                    SetLayoutManager(_gridLayoutManager);

                    break;
                case LayoutManagerMode.Linear:
                    if (_linearLayoutManager == null)
                    {
                        // Created with only the context, so it uses LinearLayoutManager's own
                        // default orientation.
                        _linearLayoutManager = new LinearLayoutManager(Context);
                    }

                    SetLayoutManager(_linearLayoutManager);

                    break;
            }
        }
    }
}
