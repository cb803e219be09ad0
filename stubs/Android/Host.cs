// Stand-in for the Android device itself: the main-thread looper, the activity stack, and the host-facing API (Android.Host.Device) that starts, reads and drives the app.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Snackbar;

namespace Android.Host
{
    // The main (UI) thread: one queue of actions run in order, with its synchronization context installed.
    internal static class MainLooper
    {
        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        private static readonly Thread Thread;
        private static int _pending;

        internal static readonly SynchronizationContext Context = new LooperSynchronizationContext();

        static MainLooper()
        {
            Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        internal static bool IsCurrent => Thread.CurrentThread == Thread;
        internal static bool IsIdle => Volatile.Read(ref _pending) == 0;

        private static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            foreach (var action in Queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { Device.Crashed(e); }
                finally { Interlocked.Decrement(ref _pending); }
            }
        }

        internal static void Post(Action action)
        {
            Interlocked.Increment(ref _pending);
            Queue.Add(action);
        }

        // Runs on the main thread and waits; exceptions reach the caller.
        internal static void Send(Action action)
        {
            if (IsCurrent) { action(); return; }
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }
    }

    internal class LooperSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => MainLooper.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => MainLooper.Send(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
    }

    /// <summary>
    /// The device as a host (a test or the example) sees it. Every call that drives the app runs on the main thread and
    /// then waits until the main thread is idle; an exception the app let escape on the main thread is thrown from it.
    /// </summary>
    public static class Device
    {
        private static readonly List<Exception> _crashes = new List<Exception>();
        private static readonly HashSet<string> _denied = new HashSet<string>();
        private static readonly HashSet<string> _requested = new HashSet<string>();

        internal static readonly List<Activity> Stack = new List<Activity>();
        private static int _layoutScheduled;

        // The application object (made by Start, or a plain one at first use).
        public static Application App { get; internal set; }

        // Settings of the device.
        public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
        public static int ScreenWidth { get; set; } = 1080;
        public static int ScreenHeight { get; set; } = 1920;
        public static float Density { get; set; } = 3f;
        // The Google account on the device is the id token in ZALNEVAN_GOOGLE_ACCOUNT (none when unset).
        public static string GoogleAccount => System.Environment.GetEnvironmentVariable("ZALNEVAN_GOOGLE_ACCOUNT");
        internal static bool GoogleSignedOut;
        /// <summary>Counts the resets: what an earlier use left playing belongs to a process that is gone.</summary>
        internal static int Uses;
        // Whether the soft keyboard is up (a text field was typed into and nothing hid it).
        public static bool KeyboardShown { get; internal set; }
        // The text last copied to the clipboard (null when nothing was).
        public static string ClipboardText => ClipboardManager.Instance.PrimaryClip?.Text;

        internal static readonly List<Toast> ToastList = new List<Toast>();
        internal static readonly List<Dialog> DialogList = new List<Dialog>();
        internal static readonly List<Snackbar> SnackbarList = new List<Snackbar>();
        internal static readonly List<Intent> ExternalIntentList = new List<Intent>();

        // What the app showed, in order.
        public static IReadOnlyList<Toast> Toasts => Snapshot(ToastList);
        public static IReadOnlyList<Dialog> Dialogs => Snapshot(DialogList);
        public static IReadOnlyList<Snackbar> Snackbars => Snapshot(SnackbarList);
        // Intents for other apps (browser, viewers, share, settings, mail), in order.
        public static IReadOnlyList<Intent> ExternalIntents => Snapshot(ExternalIntentList);
        public static IReadOnlyList<Exception> Crashes => Snapshot(_crashes);

        public static Activity CurrentActivity => MainLooperRead(() => Stack.LastOrDefault());
        // Bottom to top.
        public static IReadOnlyList<Activity> Activities => MainLooperRead(() => Stack.ToList());
        public static Dialog ShownDialog => Dialogs.LastOrDefault(d => d.IsShowing);

        /// <summary>The view (shown or not) with this id name (android:id="@+id/name") in the dialog on top if one is shown, else in the current activity.</summary>
        public static T Find<T>(string idName) where T : View
        {
            int id = Android.Content.Res.ResourceTable.IdOf("id", idName);
            return Run(() => (T)(ShownDialog?.Root ?? Stack.LastOrDefault()?.ContentView)?.FindViewById(id));
        }

        // Permissions: all granted unless denied here.
        public static void Deny(string permission) { lock (_denied) _denied.Add(permission); }
        public static void Grant(string permission) { lock (_denied) _denied.Remove(permission); }
        internal static bool IsGranted(string permission) { lock (_denied) return !_denied.Contains(permission); }
        internal static bool WasRequested(string permission) { lock (_requested) return _requested.Contains(permission); }
        internal static void Requested(string permission) { lock (_requested) _requested.Add(permission); }

        /// <summary>
        /// Starts the app as the launcher does: creates the application class (the given type, else the loaded one marked
        /// [Application]), calls its OnCreate, then starts the activity marked MainLauncher, if there is one.
        /// </summary>
        public static void Start(Type applicationType = null, Type launcherActivity = null)
        {
            var types = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(SafeTypes).ToList();
            applicationType ??= types.FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<ApplicationAttribute>() != null);
            launcherActivity ??= types.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Run(() =>
            {
                if (applicationType != null)
                {
                    App = (Application)(applicationType.GetConstructor(System.Type.EmptyTypes) != null
                        ? Activator.CreateInstance(applicationType)
                        : Activator.CreateInstance(applicationType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer));
                    App.OnCreate();
                }
            });
            if (launcherActivity != null)
                StartActivity(new Intent(Android.App.Application.Context, launcherActivity).AddFlags(ActivityFlags.NewTask));
        }

        public static void StartActivity(Intent intent)
        {
            Run(() => Android.App.Application.Context.StartActivity(intent));
        }

        // Runs on the main thread, waits for it, then for the main thread to be idle.
        public static void Run(Action action)
        {
            MainLooper.Send(action);
            WaitIdle();
        }

        public static T Run<T>(Func<T> func)
        {
            T result = default;
            Run(() => { result = func(); });
            return result;
        }

        /// <summary>Waits until the main thread has had nothing to do for quietMillis (on the main thread itself, at once).</summary>
        public static void WaitIdle(int quietMillis = 50, int timeoutMillis = 10000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMillis);
            var quietSince = DateTime.UtcNow;
            while (!MainLooper.IsCurrent && DateTime.UtcNow < deadline)
            {
                if (!MainLooper.IsIdle) quietSince = DateTime.UtcNow;
                else if ((DateTime.UtcNow - quietSince).TotalMilliseconds >= quietMillis) break;
                Thread.Sleep(5);
            }
            ThrowIfCrashed();
        }

        /// <summary>Waits until the condition (checked on the main thread) holds; false on timeout.</summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMillis = 10000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMillis);
            while (true)
            {
                bool holds = false;
                MainLooper.Send(() => holds = condition());
                ThrowIfCrashed();
                if (holds) { WaitIdle(); return true; }
                if (DateTime.UtcNow > deadline) return false;
                Thread.Sleep(20);
            }
        }

        /// <summary>Taps a view, as a finger would: only a shown and enabled view can be tapped.</summary>
        public static void Tap(View view)
        {
            Run(() =>
            {
                if (!view.IsShown || !view.Enabled)
                    throw new InvalidOperationException("The view is not shown or not enabled: " + Describe(view));
                if (view is EditText && view.RequestFocus()) KeyboardShown = true;
                view.PerformClick();
            });
        }

        /// <summary>Taps the shown view with this text (or the tappable view around it), in the dialog on top if any, else the current screen.</summary>
        public static void Tap(string text)
        {
            View target = Run(() =>
            {
                var found = ShownViews().OfType<TextView>().FirstOrDefault(v => v.Text == text)
                            ?? ShownViews().OfType<TextView>().FirstOrDefault(v => string.Equals(v.Text?.Trim(), text, StringComparison.OrdinalIgnoreCase));
                if (found == null) throw new InvalidOperationException("No shown view has the text '" + text + "'");
                View tappable = found;
                while (tappable != null && !tappable.HasOnClickListeners) tappable = tappable.Parent as View;
                return tappable ?? found;
            });
            Tap(target);
        }

        /// <summary>Types into a text field: the text replaces what it held (TextChanged and AfterTextChanged fire).</summary>
        public static void Type(TextView field, string text)
        {
            Run(() =>
            {
                field.RequestFocus();
                KeyboardShown = true;
                field.Text = text;
            });
        }

        /// <summary>The back key: cancels the shown dialog if it is cancelable, else the current activity handles it.</summary>
        public static void Back()
        {
            Run(() =>
            {
                var dialog = ShownDialog;
                if (dialog != null) { if (dialog.Cancelable) dialog.Cancel(); return; }
                Stack.LastOrDefault()?.OnBackPressed();
            });
        }

        /// <summary>The home key, then the app brought back from the recent apps: the activity on top stops, then starts and resumes again.</summary>
        public static void HomeAndBack()
        {
            Run(() =>
            {
                var top = Stack.LastOrDefault();
                top?.Pause();
                top?.Stop();
            });
            Run(() => Stack.LastOrDefault()?.Restart());
        }

        /// <summary>The texts shown: those of the dialog on top if one is shown, else those of the current activity.</summary>
        public static List<string> Texts() => Run(() => ShownViews().OfType<TextView>().Select(v => v.Text).Where(t => !string.IsNullOrEmpty(t)).ToList());

        /// <summary>A readable dump of the screen: the activity, its shown texts and text fields (an empty one with its hint), and the dialog on top.</summary>
        public static string Describe()
        {
            return Run(() =>
            {
                var text = new StringBuilder();
                var activity = Stack.LastOrDefault();
                text.AppendLine("[" + (activity?.GetType().Name ?? "no activity") + "]");
                if (activity != null)
                    foreach (var view in Shown(activity.ContentView).OfType<TextView>().Where(Listed))
                        text.AppendLine("  " + Describe(view));
                var dialog = ShownDialog;
                if (dialog != null)
                {
                    text.AppendLine("  <dialog>");
                    foreach (var view in Shown(dialog.Root).OfType<TextView>().Where(Listed))
                        text.AppendLine("    " + Describe(view));
                }
                return text.ToString();
            });
        }

        // Texts, and the text fields even when empty, so that a reader sees where to type.
        private static bool Listed(TextView view) => !string.IsNullOrEmpty(view.Text) || view is EditText;

        private static string Describe(View view)
        {
            var name = Android.Content.Res.ResourceTable.NameOf(view.Id);
            var label = view is TextView t ? (string.IsNullOrEmpty(t.Text) && t is EditText ? "(" + t.Hint + ")" : t.Text) : "";
            if (view is CompoundButton c) label += c.Checked ? " [on]" : " [off]";
            return view.GetType().Name + (name != null ? " #" + name : "") + ": " + label;
        }

        /// <summary>Clears the device between uses: finishes every activity, stops what plays, forgets what was shown, the permissions, the Google sign-out and the clipboard.</summary>
        public static void Reset()
        {
            Interlocked.Increment(ref Uses);
            Run(() =>
            {
                for (int i = Stack.Count - 1; i >= 0; i--) Stack[i].Destroy();
                Stack.Clear();
                foreach (var dialog in Dialogs) dialog.Dismiss();
            });
            foreach (var list in new System.Collections.IList[] { ToastList, DialogList, SnackbarList, ExternalIntentList })
                lock (list) list.Clear();
            lock (_crashes) _crashes.Clear();
            lock (_denied) _denied.Clear();
            lock (_requested) _requested.Clear();
            GoogleSignedOut = false;
            KeyboardShown = false;
            ClipboardManager.Instance.PrimaryClip = null;
        }

        internal static IEnumerable<View> ShownViews()
        {
            var dialog = ShownDialog;
            if (dialog != null) return Shown(dialog.Root);
            var activity = Stack.LastOrDefault();
            return activity == null ? Enumerable.Empty<View>() : Shown(activity.ContentView);
        }

        internal static IEnumerable<View> Shown(View root)
        {
            if (root == null || root.Visibility != ViewStates.Visible) yield break;
            yield return root;
            if (root is ViewGroup group)
                foreach (var child in group.Children.ToList())
                    foreach (var view in Shown(child))
                        yield return view;
        }

        internal static void Crashed(Exception e)
        {
            System.Console.Error.WriteLine("Android stand-in: uncaught exception on the main thread: " + e);
            lock (_crashes) _crashes.Add(e);
        }

        private static int _crashesThrown;

        private static void ThrowIfCrashed()
        {
            Exception first = null;
            lock (_crashes)
                if (_crashes.Count > _crashesThrown) { first = _crashes[_crashesThrown]; _crashesThrown = _crashes.Count; }
            if (first != null) throw new InvalidOperationException("The app crashed on the main thread: " + first.Message, first);
        }

        private static IReadOnlyList<T> Snapshot<T>(List<T> list)
        {
            lock (list) return list.ToList();
        }

        private static T MainLooperRead<T>(Func<T> read)
        {
            T value = default;
            MainLooper.Send(() => value = read());
            return value;
        }

        private static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        // ---- Activities (always on the main thread) ----

        internal static void Launch(Intent intent)
        {
            var type = intent.ComponentType;
            var flags = intent.Flags;
            var top = Stack.LastOrDefault();
            if (flags.HasFlag(ActivityFlags.NewTask) && flags.HasFlag(ActivityFlags.ClearTask))
            {
                for (int i = Stack.Count - 1; i >= 0; i--) Stack[i].Destroy();
                top = null;
            }
            else if (flags.HasFlag(ActivityFlags.ClearTop) && Stack.Any(a => a.GetType() == type))
            {
                var existing = Stack.Last(a => a.GetType() == type);
                while (Stack.Last() != existing) Stack.Last().Destroy();
                if (flags.HasFlag(ActivityFlags.SingleTop))
                {
                    existing.NewIntent(intent);
                    existing.Restart();
                    ScheduleLayout();
                    return;
                }
                existing.Destroy();
                top = Stack.LastOrDefault();
            }
            else if (flags.HasFlag(ActivityFlags.SingleTop) && top?.GetType() == type)
            {
                top.NewIntent(intent);
                return;
            }
            top?.Pause();
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            Stack.Add(activity);
            activity.Create();
            top?.Stop();
            ScheduleLayout();
        }

        internal static void Finished(Activity activity)
        {
            if (!Stack.Contains(activity)) return;
            bool wasTop = Stack.Last() == activity;
            if (wasTop) activity.Pause();
            Stack.Remove(activity);
            if (wasTop) Stack.LastOrDefault()?.Restart();
            activity.Destroy();
            ScheduleLayout();
        }

        // A layout pass of the shown window, once the main thread gets to it (as a frame would).
        internal static void ScheduleLayout()
        {
            if (Interlocked.Exchange(ref _layoutScheduled, 1) == 1) return;
            MainLooper.Post(() =>
            {
                Volatile.Write(ref _layoutScheduled, 0);
                var activity = Stack.LastOrDefault();
                activity?.ContentView.Layout(ScreenWidth, ScreenHeight);
                foreach (var dialog in Dialogs.Where(d => d.IsShowing)) dialog.Root?.Layout(ScreenWidth, ScreenHeight);
                activity?.TreeObserver.DispatchGlobalLayout();
            });
        }
    }
}
