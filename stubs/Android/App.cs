// Stand-in for Android.App: activities (run by the device stand-in), the application, dialogs, pending intents.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Name { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
    }

    // Only its nested names are imported by the app.
    public class ActionBar : Java.Lang.Object
    {
    }

    public class Application : Android.Content.Context
    {
        private readonly List<IActivityLifecycleCallbacks> _callbacks = new List<IActivityLifecycleCallbacks>();

        public Application() { }
        public Application(IntPtr javaReference, JniHandleOwnership transfer) { }

        public static Android.Content.Context Context => Device.App ??= new Application();
        public static SynchronizationContext SynchronizationContext => MainLooper.Context;

        public virtual void OnCreate() { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => _callbacks.Add(callback);

        internal static void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            if (Device.App != null)
                foreach (var callback in Device.App._callbacks.ToList()) call(callback);
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityStarted(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityStopped(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityDestroyed(Activity activity);
        }
    }

    public class Activity : Android.Content.Context, IBinder
    {
        private enum State { New, Created, Started, Resumed, Paused, Stopped, Destroyed }

        private State _state;
        private FrameLayout _content;

        internal FrameLayout ContentView => _content ??= new FrameLayout(this) { Id = Android.Resource.Id.Content };
        internal ViewTreeObserver TreeObserver { get; } = new ViewTreeObserver();

        public Intent Intent { get; set; }
        public Application Application => (Application)Android.App.Application.Context;
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed => _state == State.Destroyed;
        // Host-facing: whether the activity is in the foreground.
        public bool IsResumed => _state == State.Resumed;
        public IWindowManager WindowManager => Display.Manager;
        public View CurrentFocus { get; internal set; }
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public T FindViewById<T>(int id) where T : View => ContentView.FindViewById<T>(id);
        public View FindViewById(int id) => ContentView.FindViewById(id);

        public void SetContentView(int layoutResID)
        {
            ContentView.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, ContentView, true);
        }

        public void SetContentView(View view)
        {
            ContentView.RemoveAllViews();
            ContentView.AddView(view);
        }

        public void RunOnUiThread(Action action)
        {
            if (MainLooper.IsCurrent) action();
            else MainLooper.Post(action);
        }

        // The device answers at once for what it was granted (Android.Host.Device.Deny takes a permission away).
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            MainLooper.Post(() =>
            {
                var results = permissions.Select(p =>
                {
                    Device.Requested(p);
                    return Device.IsGranted(p) ? Permission.Granted : Permission.Denied;
                }).ToArray();
                OnRequestPermissionsResult(requestCode, permissions, results);
            });
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        // Only Google's sign-in screen (the Android.Gms stand-in) is started for a result: it answers at once.
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            if (intent.Action != Android.Gms.Auth.Api.Auth.SignInAction)
                throw new NotSupportedException("Only Google's sign-in is started for a result on this device: " + intent.Action);
            var (result, data) = Android.Gms.Auth.Api.Auth.SignInScreen();
            MainLooper.Post(() => OnActivityResult(requestCode, result, data));
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void Finish()
        {
            IsFinishing = true;
            MainLooper.Post(() => Device.Finished(this));
        }

        public virtual void OnBackPressed() => Finish();

        protected virtual void OnCreate(Bundle savedInstanceState) => Android.App.Application.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        protected virtual void OnStart() => Android.App.Application.Dispatch(c => c.OnActivityStarted(this));
        protected virtual void OnResume() => Android.App.Application.Dispatch(c => c.OnActivityResumed(this));
        protected virtual void OnPause() => Android.App.Application.Dispatch(c => c.OnActivityPaused(this));
        protected virtual void OnStop() => Android.App.Application.Dispatch(c => c.OnActivityStopped(this));
        protected virtual void OnRestart() { }
        protected virtual void OnDestroy() => Android.App.Application.Dispatch(c => c.OnActivityDestroyed(this));
        protected virtual void OnNewIntent(Intent intent) { }

        // ---- lifecycle, driven by the device ----

        internal void Create()
        {
            _state = State.Created;
            // The saved state is always null in this stub. Android passes the saved Bundle when it
            // recreates an activity.
            OnCreate(null);
            if (IsFinishing) return;
            _state = State.Started;
            OnStart();
            Resume();
        }

        internal void Resume()
        {
            if (_state == State.Resumed || _state == State.Destroyed) return;
            _state = State.Resumed;
            OnResume();
        }

        internal void Pause()
        {
            if (_state != State.Resumed) return;
            _state = State.Paused;
            OnPause();
        }

        internal void Stop()
        {
            if (_state != State.Paused && _state != State.Started) return;
            _state = State.Stopped;
            OnStop();
        }

        internal void Restart()
        {
            if (_state == State.Stopped)
            {
                OnRestart();
                _state = State.Started;
                OnStart();
            }
            Resume();
        }

        internal void NewIntent(Intent intent) => OnNewIntent(intent);

        internal void Destroy()
        {
            if (_state == State.Destroyed) return;
            Pause();
            Stop();
            IsFinishing = true;
            Device.Stack.Remove(this);
            foreach (var dialog in Device.Dialogs.Where(d => d.Context == this && d.IsShowing).ToList()) dialog.Dismiss();
            _state = State.Destroyed;
            OnDestroy();
        }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private IDialogInterfaceOnShowListener _onShow;

        public Dialog(Android.Content.Context context) { Context = context; }

        public Android.Content.Context Context { get; }
        public bool IsShowing { get; private set; }
        // Host-facing: whether back or a tap outside closes it.
        public bool Cancelable { get; private set; } = true;

        public void SetCancelable(bool flag) => Cancelable = flag;
        public void SetOnShowListener(IDialogInterfaceOnShowListener listener) => _onShow = listener;

        public virtual void Show()
        {
            if (IsShowing) return;
            BuildWindow();
            IsShowing = true;
            lock (Device.DialogList) { Device.DialogList.Remove(this); Device.DialogList.Add(this); }
            _onShow?.OnShow(this);
            Device.ScheduleLayout();
        }

        public void Cancel() => Dismiss();
        public void Dismiss() => IsShowing = false;

        internal virtual void BuildWindow() { }
        // The dialog's window content.
        internal virtual View Root => null;
    }

    public class AlertDialog : Dialog
    {
        private readonly SortedDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> _buttonSpecs
            = new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
        private readonly Dictionary<int, Button> _buttons = new Dictionary<int, Button>();
        private LinearLayout _window;

        protected AlertDialog(Android.Content.Context context) : base(context) { }

        // Host-facing: what the dialog shows.
        public string Title { get; private set; }
        public string Message { get; private set; }
        public View View { get; private set; }
        public IEnumerable<Button> Buttons => _buttons.Values;

        public void SetTitle(string title) => Title = title;
        public void SetMessage(string message) => Message = message;
        public void SetView(View view) => View = view;

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
            => _buttonSpecs[whichButton] = (text, handler);

        public Button GetButton(int whichButton) => _buttons.TryGetValue(whichButton, out var button) ? button : null;

        // Neutral, negative, positive: left to right, as Android lays them out.
        internal override void BuildWindow()
        {
            _window = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            if (!string.IsNullOrEmpty(Title)) _window.AddView(new TextView(Context) { Text = Title });
            if (Message != null) _window.AddView(new TextView(Context) { Text = Message });
            if (View != null) { (View.Parent as ViewGroup)?.RemoveView(View); _window.AddView(View); }
            _buttons.Clear();
            foreach (var spec in _buttonSpecs)
            {
                int which = spec.Key;
                var button = new Button(Context) { Text = spec.Value.Text };
                button.Click += (sender, e) =>
                {
                    spec.Value.Handler?.Invoke(this, new DialogClickEventArgs(which));
                    Dismiss();
                };
                _buttons[which] = button;
                _window.AddView(button);
            }
        }

        internal override View Root => _window;

        public class Builder
        {
            private readonly AlertDialog _dialog;

            public Builder(Android.Content.Context context) { _dialog = new AlertDialog(context); }
            /// <summary>
            /// The theme is ignored in this stub, whereas Android styles the dialog with it.
            /// </summary>
            public Builder(Android.Content.Context context, int themeResId) : this(context) { }

            public Builder SetTitle(string title) { _dialog.SetTitle(title); return this; }
            public Builder SetMessage(string message) { _dialog.SetMessage(message); return this; }
            public Builder SetView(View view) { _dialog.SetView(view); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.SetButton((int)DialogButtonType.Positive, text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.SetButton((int)DialogButtonType.Negative, text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.SetButton((int)DialogButtonType.Neutral, text, handler); return this; }
            /// <summary>
            /// Returns the single dialog the builder made in its constructor, so a second Create
            /// gives the same dialog, and setters called after Create still change it. On Android,
            /// each create() makes a new AlertDialog.
            /// </summary>
            public AlertDialog Create() => _dialog;

            public AlertDialog Show()
            {
                _dialog.Show();
                return _dialog;
            }
        }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    [Flags]
    public enum PendingIntentFlags
    {
        CancelCurrent = 0x10000000,
        Immutable = 0x4000000
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Intent intent) { Intent = intent; }

        // Host-facing: the intent it would start.
        public Intent Intent { get; }

        /// <summary>
        /// The request code and flags are ignored, and each call wraps the intent in a new object.
        /// Android matches an existing PendingIntent by intent and request code and applies the
        /// flags.
        /// </summary>
        public static PendingIntent GetActivity(Android.Content.Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new PendingIntent(intent);
    }
}
