// Stand-in for Android (Manifest, Resource), Android.OS, Android.Util, Android.Text*, Android.Runtime as the Droid files use them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Widget;
using Java.Lang;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    // The framework's own resources.
    public static class Resource
    {
        public static class Attribute
        {
            public const int ColumnWidth = 0x01010317;

            // "ColumnWidth" is android:columnWidth.
            internal static string NameOf(int id)
            {
                var field = typeof(Attribute).GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id);
                return field == null ? null : char.ToLowerInvariant(field.Name[0]) + field.Name.Substring(1);
            }
        }

        public static class Id
        {
            public const int Content = 0x01020002;
        }
    }
}

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        O = 26,
        Q = 29,
        Tiramisu = 33
    }

    public static class Build
    {
        public static string Model => "Android stand-in";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => Device.SdkInt;
            public static string Sdk => ((int)Device.SdkInt).ToString();
        }
    }

    public interface IBinder
    {
    }

    public class Bundle : Java.Lang.Object
    {
    }

    public sealed class Looper : Java.Lang.Object
    {
        private Looper() { }

        // The main thread's looper; the only one on the device.
        public static Looper MainLooper { get; } = new Looper();

        public static Looper MyLooper() => MainLooper.IsCurrent ? MainLooper : null;

        private bool IsCurrent => Android.Host.MainLooper.IsCurrent;
    }

    // The device's shared storage is a folder under ZALNEVAN_DATA (or ~/.zalnevan).
    public static class Environment
    {
        public static string DirectoryDownloads => "Download";

        internal static string StorageRoot
        {
            get
            {
                var data = System.Environment.GetEnvironmentVariable("ZALNEVAN_DATA");
                if (string.IsNullOrEmpty(data))
                    data = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".zalnevan");
                return Path.Combine(data, "device-storage");
            }
        }

        /// <summary>
        /// Creates the folder if it is missing, whereas Android returns the path without creating
        /// it, and that directory may not yet exist.
        /// </summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var path = Path.Combine(StorageRoot, type);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceUri, string name);
    }

    public class AndroidRuntimeException : Java.Lang.Exception
    {
        public AndroidRuntimeException(string message) : base(message) { }
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
            => unit == ComplexUnitType.Px ? value : value * metrics.Density;
    }
}

namespace Android.Text
{
    public interface IEditable : ICharSequence
    {
    }

    [Flags]
    public enum SpanTypes
    {
        InclusiveExclusive = 17
    }

    public class SpannableStringBuilder : Java.Lang.Object, IEditable
    {
        private readonly string _text;
        private readonly List<(Java.Lang.Object What, int Start, int End)> _spans = new List<(Java.Lang.Object, int, int)>();

        public SpannableStringBuilder(string text) { _text = text ?? ""; }

        /// <summary>
        /// The flags are ignored. An out-of-range span throws System.IndexOutOfRangeException here,
        /// where Android throws java.lang.IndexOutOfBoundsException.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end > _text.Length || start > end) throw new IndexOutOfRangeException("setSpan (" + start + " ... " + end + ") ends beyond length " + _text.Length);
            _spans.Add((what, start, end));
        }

        // Host-facing: the objects attached to ranges of the text.
        public IEnumerable<Java.Lang.Object> Spans => _spans.Select(s => s.What);

        public override string ToString() => _text;
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
        {
            Text = text;
            Start = start;
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }

        public IEditable Editable { get; }
    }
}

namespace Android.Text.Style
{
    public class ImageSpan : Java.Lang.Object
    {
        public ImageSpan(Drawable drawable) { Drawable = drawable; }

        public Drawable Drawable { get; }
    }
}

namespace Android.Text.Util
{
    [Flags]
    public enum MatchOptions
    {
        WebUrls = 1
    }

    // Finds the web addresses in the text; the text view keeps them (Urls).
    public static class Linkify
    {
        private static readonly Regex WebUrl = new Regex(@"\b(?:https?://|www\.)[^\s<>""]+", RegexOptions.IgnoreCase);

        /// <summary>
        /// The mask is not read, and no spans are added to the text. Every match of the one
        /// web-address pattern is stored in Urls instead, unlike Android's Linkify, which turns
        /// matches into clickable URL spans.
        /// </summary>
        public static bool AddLinks(TextView text, MatchOptions mask)
        {
            var urls = WebUrl.Matches(text.Text).Select(m => m.Value).ToArray();
            text.Urls = urls;
            return urls.Length > 0;
        }
    }
}
