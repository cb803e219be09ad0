// Stand-in for Android.Widget: the framework widgets the Droid files and their layouts use, toasts, the spinner and its adapter.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Text;
using Android.Util;
using Android.Views;
using Java.Lang;

namespace Android.Widget
{
    public class TextView : View
    {
        private string _text = "";

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Text
        {
            get => _text;
            set => SetText(value, BufferType.Normal);
        }

        // The styled text last set (spans), if any.
        public ICharSequence TextFormatted { get; private set; }
        public string Hint { get; set; }
        // Host-facing: the web addresses Linkify found in the text.
        public string[] Urls { get; internal set; } = new string[0];
        public GravityFlags Gravity { get; set; }
        /// <summary>
        /// The color starts as black in this stub, whereas on Android the starting text color comes
        /// from the theme and the text appearance.
        /// </summary>
        public int CurrentTextColor { get; private set; } = Color.Black;
        public Typeface Typeface { get; private set; }
        public TypefaceStyle TypefaceStyle { get; private set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public void SetText(string text, BufferType type)
        {
            var before = _text;
            _text = text ?? "";
            TextFormatted = null;
            Urls = new string[0];
            TextChanged?.Invoke(this, new TextChangedEventArgs(_text, 0, before.Length, _text.Length));
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new SpannableStringBuilder(_text)));
        }

        public void SetText(ICharSequence text, BufferType type)
        {
            SetText(text?.ToString(), type);
            TextFormatted = text;
        }

        public void SetTextColor(Color color) => CurrentTextColor = color;

        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
            Typeface = tf;
            TypefaceStyle = style;
        }

        public enum BufferType
        {
            Normal,
            Spannable,
            Editable
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class CompoundButton : Button
    {
        private bool _checked;

        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        // A tap toggles the button before the click handlers run.
        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// defStyleAttr is ignored in this stub, while on Android this constructor reads default
        /// attribute values from the style that attribute names in the theme.
        /// </summary>
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }

        // What is shown: a resource, a bitmap, or a file/URL loaded through Picasso (see Drawable).
        public Drawable Drawable { get; private set; }
        public ColorFilter ColorFilter { get; private set; }
        public int MaxWidth { get; private set; }
        public int MaxHeight { get; private set; }

        public void SetColorFilter(Color color) => ColorFilter = new ColorFilter(color);
        public void SetColorFilter(ColorFilter cf) => ColorFilter = cf;
        public void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new Drawable { Bitmap = bm };
        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
        public void SetImageResource(int resId) => Drawable = resId == 0 ? null : new Drawable { ResourceId = resId };
        public void SetMaxWidth(int maxWidth) => MaxWidth = maxWidth;
        public void SetMaxHeight(int maxHeight) => MaxHeight = maxHeight;
    }

    public class ProgressBar : View
    {
        private int _progress;

        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Setting Max here leaves a larger Progress as it is, unlike Android, whose setMax lowers
        /// the progress to the new maximum.
        /// </summary>
        public int Max { get; set; } = 100;
        public int Progress
        {
            get => _progress;
            set => _progress = System.Math.Max(0, System.Math.Min(Max, value));
        }

        // Background, secondary progress and progress layers, as the framework's progress drawable has.
        public Drawable ProgressDrawable { get; set; } = new LayerDrawable(new[] { new Drawable(), new Drawable(), new Drawable() });
        public Drawable IndeterminateDrawable { get; set; } = new Drawable();
    }

    public class AbsSeekBar : ProgressBar
    {
        public AbsSeekBar(Context context) : base(context) { }
        public AbsSeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Drawable Thumb { get; set; } = new Drawable();
    }

    public class SeekBar : AbsSeekBar
    {
        public SeekBar(Context context) : base(context) { }
        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;
        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;

        // Host-facing: the thumb dragged to a position.
        public void Drag(int progress)
        {
            // Only the start and stop tracking events are raised around the new Progress, while
            // Android's seek bar also reports each progress change to its listener, which this
            // stub offers no event for.
            StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs(this));
            Progress = progress;
            StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
        }

        public class StartTrackingTouchEventArgs : EventArgs
        {
            public StartTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }
            public SeekBar SeekBar { get; }
        }

        public class StopTrackingTouchEventArgs : EventArgs
        {
            public StopTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }
            public SeekBar SeekBar { get; }
        }
    }

    public class RatingBar : AbsSeekBar
    {
        public RatingBar(Context context) : base(context) { }
        public RatingBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public float Rating { get; set; }
    }

    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Orientation Orientation { get; set; }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height) => new LayoutParams(width, height);

        internal override int ContentHeight(List<View> children)
            => Orientation == Orientation.Vertical ? children.Sum(c => c.Height) : base.ContentHeight(children);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public interface ISpinnerAdapter
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, ISpinnerAdapter
    {
        public abstract int Count { get; }
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
    }

    public class ArrayAdapter<T> : BaseAdapter
    {
        private readonly Context _context;
        private readonly int _resource;
        private readonly IList<T> _objects;

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            _context = context;
            _resource = textViewResourceId;
            _objects = objects;
        }

        public override int Count => _objects.Count;
        public T GetItem(int position) => _objects[position];

        // A row of the given layout, its text view showing the item.
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(_context).Inflate(_resource, parent, false);
            // A row whose view is not a TextView is returned unfilled here, while Android's
            // ArrayAdapter throws when the row given by the resource is not a TextView.
            if (view is TextView text) text.Text = _objects[position]?.ToString();
            return view;
        }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }
        public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    // Shows the adapter's view of the selected item; ItemSelected fires when a layout finds the selection changed.
    public class Spinner : AdapterView
    {
        private ISpinnerAdapter _adapter;
        private int _notifiedPosition = -1;

        public Spinner(Context context) : base(context) { }
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public int SelectedItemPosition { get; private set; } = -1;

        public ISpinnerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                SelectedItemPosition = value != null && value.Count > 0 ? 0 : -1;
                _notifiedPosition = -1;
                Refresh();
            }
        }

        public void SetSelection(int position)
        {
            SelectedItemPosition = position;
            Refresh();
        }

        private void Refresh()
        {
            MainLooper.Post(() =>
            {
                RemoveAllViews();
                if (_adapter == null || SelectedItemPosition < 0 || SelectedItemPosition >= _adapter.Count) return;
                var view = _adapter.GetView(SelectedItemPosition, null, this);
                AddView(view);
                if (_notifiedPosition == SelectedItemPosition) return;
                _notifiedPosition = SelectedItemPosition;
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, view, SelectedItemPosition, SelectedItemPosition));
            });
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private Toast(string text, ToastLength duration) { Text = text; Duration = duration; }

        // Host-facing: what the toast says.
        public string Text { get; }
        public ToastLength Duration { get; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text, duration);

        public void Show()
        {
            // The toast is only recorded in the host's list here, whereas Android puts it on
            // screen for the given duration.
            lock (Device.ToastList) Device.ToastList.Add(this);
        }

        public override string ToString() => Text;
    }
}
