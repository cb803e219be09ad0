// Stand-in for Android.Content, Android.Content.PM, Android.Net, Android.Provider and Android.Webkit as the Droid files use them.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content.PM;
using Android.Content.Res;
using Android.Host;
using Android.Util;
using Android.Views;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string InputMethodService = "input_method";
        public const string ClipboardService = "clipboard";

        public virtual string PackageName => ResourceTable.PackageName;
        public ApplicationInfo ApplicationInfo => new ApplicationInfo { PackageName = PackageName };
        public PackageManager PackageManager => new PackageManager();
        public Resources Resources => Resources.Device;

        /// <summary>
        /// Only these three names give a service in this stub. Other names give null, including
        /// those, such as the notification service, for which Android returns a manager.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name)
            => name == LayoutInflaterService ? LayoutInflater.From(this)
            : name == InputMethodService ? Android.Views.InputMethods.InputMethodManager.Instance
            : name == ClipboardService ? ClipboardManager.Instance : (Java.Lang.Object)null;

        public Permission CheckSelfPermission(string permission) => Device.IsGranted(permission) ? Permission.Granted : Permission.Denied;

        // The app's folder on the device's external storage (kept under ZALNEVAN_DATA).
        public Java.IO.File GetExternalFilesDir(string type)
        {
            var path = Path.Combine(Android.OS.Environment.StorageRoot, "Android", "data", PackageName, "files", type ?? "");
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) => new TypedArray(set, attrs);

        // An intent naming an activity type starts it on the device; any other goes to another app and is recorded.
        // Outside an activity, as on Android, the intent must ask for a new task.
        public void StartActivity(Intent intent)
        {
            if (!(this is Android.App.Activity) && !intent.Flags.HasFlag(ActivityFlags.NewTask))
                throw new AndroidRuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
            // An intent without an activity type is only recorded and never throws. Android throws
            // ActivityNotFoundException when no installed app handles an implicit intent.
            if (intent.ComponentType != null)
                MainLooper.Post(() => Device.Launch(intent));
            else
                lock (Device.ExternalIntentList) Device.ExternalIntentList.Add(intent);
        }

        public void StartActivities(Intent[] intents)
        {
            foreach (var intent in intents) StartActivity(intent);
        }
    }

    // The device's clipboard: what was copied last (Android.Host.Device.ClipboardText reads it).
    public class ClipboardManager : Java.Lang.Object
    {
        internal static readonly ClipboardManager Instance = new ClipboardManager();

        private ClipboardManager() { }

        public ClipData PrimaryClip { get; set; }
    }

    public class ClipData : Java.Lang.Object
    {
        private ClipData(string text) { Text = text; }

        internal string Text { get; }

        // The label only describes the clip to the user; the device keeps the text.
        public static ClipData NewPlainText(string label, string text) => new ClipData(text);
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        ClearTask = 0x8000,
        NewDocument = 0x80000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000
    }

    public class ActivityNotFoundException : Java.Lang.Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraStream = "android.intent.extra.STREAM";

        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent() { }
        public Intent(Context packageContext, System.Type type) { ComponentType = type; }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        // Host-facing: the activity class the intent names.
        public System.Type ComponentType { get; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; Type = null; return this; }
        public Intent SetType(string type) { Type = type; Data = null; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent PutExtra(string name, string value) { _extras[name] = value; return this; }
        public Intent PutExtra(string name, string[] value) { _extras[name] = value; return this; }
        public Intent PutExtra(string name, Android.OS.IParcelable value) { _extras[name] = value; return this; }

        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var value) ? value as string : null;
        public string[] GetStringArrayExtra(string name) => _extras.TryGetValue(name, out var value) ? value as string[] : null;
        public Java.Lang.Object GetParcelableExtra(string name) => _extras.TryGetValue(name, out var value) ? value as Java.Lang.Object : null;

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser._extras[ExtraIntent] = target;
            chooser._extras[ExtraTitle] = title;
            return chooser;
        }

        /// <summary>
        /// The format differs from Android's Intent.toString, which labels its fields, as in "act="
        /// and "dat=".
        /// </summary>
        public override string ToString() => "Intent { " + (Action ?? ComponentType?.Name) + (Data != null ? " " + Data : "") + (Type != null ? " " + Type : "") + " }";
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public interface IDialogInterface
    {
        void Cancel();
        void Dismiss();
    }

    public interface IDialogInterfaceOnShowListener
    {
        void OnShow(IDialogInterface dialog);
    }
}

namespace Android.Content.PM
{
    public class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public int VersionCode { get; set; }
        public string VersionName { get; set; }
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    // The one package installed is the app, as its manifest describes it.
    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != ResourceTable.PackageName) throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = packageName, VersionCode = ResourceTable.VersionCode, VersionName = ResourceTable.VersionName };
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly string _text;

        private Uri(string text) { _text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme => _text.Contains(':') ? _text.Substring(0, _text.IndexOf(':')) : null;
        /// <summary>
        /// A string that is not an absolute URI gives null here. Android's Uri also returns the
        /// path of a relative one, such as "docs/a.pdf".
        /// </summary>
        public string Path => System.Uri.TryCreate(_text, UriKind.Absolute, out var uri) ? System.Uri.UnescapeDataString(uri.AbsolutePath) : null;

        public override string ToString() => _text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionAppNotificationSettings = "android.settings.APP_NOTIFICATION_SETTINGS";
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ExtraAppPackage = "android.provider.extra.APP_PACKAGE";
    }
}

namespace Android.Webkit
{
    public class MimeTypeMap : Java.Lang.Object
    {
        /// <summary>
        /// Only these extensions are known, and any other gives null from GetMimeTypeFromExtension.
        /// Android's map covers many more types.
        /// </summary>
        private static readonly Dictionary<string, string> Types = new Dictionary<string, string>
        {
            ["pdf"] = "application/pdf", ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png",
            ["gif"] = "image/gif", ["mp4"] = "video/mp4", ["mp3"] = "audio/mpeg", ["m4a"] = "audio/mp4",
            ["txt"] = "text/plain", ["doc"] = "application/msword", ["zip"] = "application/zip",
            ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ["xls"] = "application/vnd.ms-excel", ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ["ppt"] = "application/vnd.ms-powerpoint", ["pptx"] = "application/vnd.openxmlformats-officedocument.presentationml.presentation"
        };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public string GetMimeTypeFromExtension(string extension)
            => extension != null && Types.TryGetValue(extension.ToLowerInvariant(), out var type) ? type : null;
    }
}
