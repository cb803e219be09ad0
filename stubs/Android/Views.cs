// Stand-in for Android.Views: the view tree (with a simple layout pass), click/touch input, the layout inflater that reads the app's layout XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Host;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        private static readonly Canvas SharedCanvas = new Canvas();
        private readonly Dictionary<int, Java.Lang.Object> _tags = new Dictionary<int, Java.Lang.Object>();
        private IOnClickListener _onClickListener;
        private ViewStates _visibility = ViewStates.Visible;
        private ViewTreeObserver _observer;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }

        public Context Context { get; }
        public int Id { get; set; } = NoId;
        public ViewGroup Parent { get; internal set; }
        public View RootView => Parent == null ? this : Parent.RootView;
        public Display Display => Display.Default;
        public ViewTreeObserver ViewTreeObserver => (Context as Android.App.Activity)?.TreeObserver ?? (_observer ??= new ViewTreeObserver());

        public event EventHandler Click;
        public event EventHandler<TouchEventArgs> Touch;

        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public Java.Lang.Object GetTag(int key) => _tags.TryGetValue(key, out var tag) ? tag : null;
        public void SetTag(int key, Java.Lang.Object tag) => _tags[key] = tag;

        public ViewStates Visibility
        {
            get => _visibility;
            set { _visibility = value; Device.ScheduleLayout(); }
        }

        // This view and every parent visible.
        public bool IsShown => _visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);

        public bool ClipToOutline { get; set; }
        public bool Enabled { get; set; } = true;
        public bool NestedScrollingEnabled { get; set; } = true;
        public bool VerticalScrollBarEnabled { get; set; } = true;
        public float Alpha { get; set; } = 1f;
        public bool HasOnClickListeners => _onClickListener != null || Click != null;

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        public int MinimumWidth { get; private set; }
        public int MinimumHeight { get; private set; }
        // Host-facing: the colour last given to SetBackgroundColor.
        public Color? BackgroundColor { get; private set; }

        public void SetBackgroundColor(Color color) => BackgroundColor = color;
        public void SetMinimumWidth(int minWidth) => MinimumWidth = minWidth;
        public void SetMinimumHeight(int minHeight) => MinimumHeight = minHeight;
        public void SetOnClickListener(IOnClickListener l) => _onClickListener = l;
        /// <summary>
        /// Does nothing: OnDraw runs only in a layout pass here, while Android redraws an
        /// invalidated view on its next frame.
        /// </summary>
        public void Invalidate() { }
        // A layout pass (measure included) once the main thread gets to it.
        public void RequestLayout() => Android.Host.Device.ScheduleLayout();

        // The window of the activity it is shown in.
        public Android.OS.IBinder WindowToken => RootView == (Context as Android.App.Activity)?.ContentView ? (Android.App.Activity)Context : null;

        public bool IsFocused => (Context as Android.App.Activity)?.CurrentFocus == this;

        /// <summary>
        /// Any view in the shown activity's content tree takes focus here, whether or not it is
        /// focusable, visible or enabled; Android refuses views that are not focusable.
        /// </summary>
        public bool RequestFocus()
        {
            if (!(Context is Android.App.Activity activity) || WindowToken == null) return false;
            activity.CurrentFocus = this;
            return true;
        }

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public View FindViewById(int id) => Find(id);
        /// <summary>
        /// An id of NoId matches the first view that has no id, whereas Android's findViewById
        /// returns null for NO_ID.
        /// </summary>
        internal virtual View Find(int id) => Id == id ? this : null;

        // Fires the click listener and the Click handlers, as a tap does.
        public virtual bool PerformClick()
        {
            if (!HasOnClickListeners) return false;
            _onClickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Only this view's Touch handlers run. The event is not hit-tested or passed to children
        /// or to OnTouchEvent, as Android's dispatch does.
        /// </summary>
        public bool DispatchTouchEvent(MotionEvent e)
        {
            var args = new TouchEventArgs(Touch != null, e);
            Touch?.Invoke(this, args);
            return args.Handled;
        }

        protected virtual void OnDraw(Canvas canvas) { }
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
            => SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        // Measure (children first), size, draw. Width: the parent's unless fixed; height: fixed, the parent's, or the content's.
        internal void Layout(int availableWidth, int availableHeight)
        {
            var lp = LayoutParameters;
            int width = lp == null || lp.Width < 0 ? availableWidth : lp.Width;
            int innerHeight = lp != null && lp.Height >= 0 ? lp.Height : availableHeight;
            var children = (this as ViewGroup)?.Children.Where(c => c.Visibility != ViewStates.Gone).ToList() ?? new List<View>();
            foreach (var child in children) child.Layout(width, innerHeight);
            int height = lp == null || lp.Height == ViewGroup.LayoutParams.MatchParent ? availableHeight
                : lp.Height >= 0 ? lp.Height : Math.Max(MinimumHeight, ContentHeight(children));
            // OnMeasure always gets EXACTLY specs of the chosen size, never AT_MOST or
            // UNSPECIFIED, and no margin or padding is subtracted from them.
            OnMeasure(MeasureSpec.MakeMeasureSpec(width), MeasureSpec.MakeMeasureSpec(height));
            if (MeasuredWidth != Width || MeasuredHeight != Height)
            {
                int oldWidth = Width, oldHeight = Height;
                Width = MeasuredWidth;
                Height = MeasuredHeight;
                OnSizeChanged(Width, Height, oldWidth, oldHeight);
            }
            OnDraw(SharedCanvas);
        }

        /// <summary>
        /// A group is as tall as its tallest non-gone child, not the sum of its children, whatever
        /// its orientation. A childless TextView or ImageView gets 48 dp (96 px at density 2), and
        /// any other childless view gets 0.
        /// </summary>
        internal virtual int ContentHeight(List<View> children)
            => children.Count > 0 ? children.Max(c => c.Height) : this is TextView || this is ImageView ? (int)(48 * Device.Density) : 0;

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public static class MeasureSpec
        {
            private const int Exactly = 1 << 30;

            public static int GetSize(int measureSpec) => measureSpec & ~(3 << 30);
            internal static int MakeMeasureSpec(int size) => (size & ~(3 << 30)) | Exactly;
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal IReadOnlyList<View> Children => _children;
        public int ChildCount => _children.Count;
        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public void AddView(View child)
        {
            if (child.Parent != null) throw new Java.Lang.IllegalStateException("The specified child already has a parent.");
            child.Parent = this;
            child.LayoutParameters ??= GenerateLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            _children.Add(child);
            Device.ScheduleLayout();
        }

        public void RemoveView(View child)
        {
            if (_children.Remove(child)) child.Parent = null;
            Device.ScheduleLayout();
        }

        public void RemoveAllViews()
        {
            foreach (var child in _children) child.Parent = null;
            _children.Clear();
            Device.ScheduleLayout();
        }

        internal override View Find(int id)
        {
            if (Id == id) return this;
            foreach (var child in _children)
            {
                var found = child.Find(id);
                if (found != null) return found;
            }
            return null;
        }

        internal virtual LayoutParams GenerateLayoutParams(int width, int height) => new MarginLayoutParams(width, height);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height) { Width = width; Height = height; }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
        }
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        Left = 3,
        Center = 17
    }

    public enum SoftInput
    {
        AdjustResize = 0x10
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2
    }

    public class MotionEvent : Java.Lang.Object
    {
        private readonly float _x, _y;

        // Host-facing: a touch event at a point.
        public MotionEvent(MotionEventActions action, float x, float y) { Action = action; _x = x; _y = y; }

        public MotionEventActions Action { get; }
        public float GetX() => _x;
        public float GetY() => _y;
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        private readonly List<IOnGlobalLayoutListener> _listeners = new List<IOnGlobalLayoutListener>();

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener victim) => _listeners.Add(victim);
        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener victim) => _listeners.Remove(victim);

        internal void DispatchGlobalLayout()
        {
            foreach (var listener in _listeners.ToList()) listener.OnGlobalLayout();
        }

        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public class Display : Java.Lang.Object
    {
        internal static readonly Display Default = new Display();
        internal static readonly IWindowManager Manager = new WindowManager();

        public void GetMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = Device.ScreenWidth;
            outMetrics.HeightPixels = Device.ScreenHeight;
            outMetrics.Density = Device.Density;
        }

        private class WindowManager : Java.Lang.Object, IWindowManager
        {
            public Display DefaultDisplay => Default;
        }
    }

    public class InflateException : Java.Lang.Exception
    {
        public InflateException(string message) : base(message) { }
    }

    // Builds views from the app's layout XML (see ResourceTable).
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly Dictionary<string, Type> ViewTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private readonly Context _context;

        private LayoutInflater(Context context) { _context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Create(ResourceTable.Layout(resource), root);
            if (root == null || !attachToRoot) return view;
            root.AddView(view);
            return root;
        }

        private View Create(XElement element, ViewGroup parent)
        {
            var attrs = new XmlAttributeSet(element);
            var view = Construct(FindType(element.Name.LocalName), attrs);
            if (parent != null)
                view.LayoutParameters = LayoutParams(parent, attrs);
            var id = ResourceTable.Reference(attrs.Get("id"));
            if (id != 0) view.Id = id;
            if (attrs.Get("visibility") is string visibility)
                view.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (attrs.Get("enabled") == "false") view.Enabled = false;
            if (view is TextView text)
            {
                if (attrs.Get("text") is string value) text.Text = ResourceTable.Resolve(value);
                if (attrs.Get("hint") is string hint) text.Hint = ResourceTable.Resolve(hint);
            }
            if (view is CompoundButton button && attrs.Get("checked") == "true") button.Checked = true;
            if (view is ImageView image && ResourceTable.Reference(attrs.Get("src")) is int src && src != 0) image.SetImageResource(src);
            if (view is LinearLayout linear && attrs.Get("orientation") is string orientation)
                linear.Orientation = orientation == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
            // <requestFocus> children are skipped without giving the view focus, whereas Android's
            // inflater makes the parent request focus.
            if (view is ViewGroup group)
                foreach (var child in element.Elements().Where(e => e.Name.LocalName != "requestFocus"))
                    group.AddView(Create(child, group));
            return view;
        }

        /// <summary>
        /// layout_marginTop is the only margin read, whereas Android also reads the other margins.
        /// A size that ResourceTable.Pixels cannot read becomes 0 px.
        /// </summary>
        private static ViewGroup.LayoutParams LayoutParams(ViewGroup parent, XmlAttributeSet attrs)
        {
            int Size(string value) => value == "match_parent" || value == "fill_parent" ? ViewGroup.LayoutParams.MatchParent
                : value == "wrap_content" || value == null ? ViewGroup.LayoutParams.WrapContent
                : (int)Math.Round(ResourceTable.Pixels(value) ?? 0);
            var lp = parent.GenerateLayoutParams(Size(attrs.Get("layout_width")), Size(attrs.Get("layout_height")));
            if (lp is ViewGroup.MarginLayoutParams margins && ResourceTable.Pixels(attrs.Get("layout_marginTop")) is float top)
                margins.TopMargin = (int)Math.Round(top);
            return lp;
        }

        /// <summary>
        /// Falls back to a (Context) constructor, whereas Android's LayoutInflater needs the
        /// (Context, AttributeSet) constructor and throws InflateException without it. When neither
        /// constructor exists, Activator throws MissingMethodException here.
        /// </summary>
        private View Construct(Type type, XmlAttributeSet attrs)
        {
            try
            {
                var withAttrs = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
                return withAttrs != null
                    ? (View)withAttrs.Invoke(new object[] { _context, attrs })
                    : (View)Activator.CreateInstance(type, _context);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        // Plain names are framework widgets; dotted names are classes by full name, in any letter case.
        private static Type FindType(string name)
        {
            lock (ViewTypes)
            {
                if (ViewTypes.TryGetValue(name, out var known)) return known;
                var views = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a =>
                {
                    try { return a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
                }).Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract);
                var candidates = name.Contains('.') ? new[] { name } : new[] { "Android.Widget." + name, "Android.Views." + name, "Android.Webkit." + name };
                // Names match in any letter case here, while Android's inflater matches class
                // names exactly.
                var type = views.FirstOrDefault(t => candidates.Contains(t.FullName, StringComparer.OrdinalIgnoreCase))
                    ?? throw new InflateException("Binary XML file: Error inflating class " + name);
                ViewTypes[name] = type;
                return type;
            }
        }

        private class XmlAttributeSet : Java.Lang.Object, IAttributeSet
        {
            private readonly XElement _element;

            public XmlAttributeSet(XElement element) { _element = element; }

            public string Get(string name) => GetAttributeValue(ResourceTable.Android.NamespaceName, name);

            public string GetAttributeValue(string namespaceUri, string name)
                => (string)(namespaceUri == null
                    ? _element.Attributes().FirstOrDefault(a => a.Name.LocalName == name)
                    : _element.Attribute(XName.Get(name, namespaceUri)));
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0
    }

    // The soft keyboard: shown while a text field is typed into (Android.Host.Device.KeyboardShown).
    public class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Instance = new InputMethodManager();

        private InputMethodManager() { }

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            bool wasShown = Device.KeyboardShown;
            Device.KeyboardShown = false;
            return wasShown && windowToken != null;
        }
    }
}
