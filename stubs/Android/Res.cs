// Stand-in for Android.Content.Res: the app's resources as the device holds them (read from the Droid project's Resources folder through ResourceTable).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Host;
using Android.Util;

namespace Android.Content.Res
{
    /// <summary>
    /// Note for the Droid side: call <c>ResourceTable.Register(typeof(Zalnevan.Droid.Resource), resourcesFolder)</c> once,
    /// before the first layout is inflated (the generated Resource class or the Application may do it). resourcesFolder is the
    /// project's Resources folder (layout/*.xml, values/*.xml); the manifest is read from AndroidManifest.xml beside it.
    /// The Resource class's nested classes (Layout, Id, Drawable, Color, Dimension, Style, String, ...) give the id of each
    /// name; a layout id finds layout/NAME.xml. Layout elements are views by class name: plain names from Android.Widget /
    /// Android.Views / Android.Webkit, dotted names matched case-insensitively against the full names of loaded view classes.
    /// Attributes read: android:id, text, hint, visibility, enabled, checked, src, orientation, layout_width, layout_height,
    /// layout_marginTop, columnWidth (through ObtainStyledAttributes); no include or merge.
    /// </summary>
    public static class ResourceTable
    {
        private static readonly Dictionary<int, (string Type, string Name)> ById = new Dictionary<int, (string, string)>();
        private static readonly Dictionary<(string Type, string Name), int> ByName = new Dictionary<(string, string), int>();
        private static readonly Dictionary<(string Type, string Name), string> Values = new Dictionary<(string, string), string>();
        private static readonly Dictionary<int, XElement> Layouts = new Dictionary<int, XElement>();

        public static string ResourcesFolder { get; private set; }
        public static string PackageName { get; private set; } = "app";
        public static int VersionCode { get; private set; } = 1;
        public static string VersionName { get; private set; } = "1.0";

        public static void Register(Type resourceClass, string resourcesFolder)
        {
            lock (ById)
            {
                foreach (var nested in resourceClass.GetNestedTypes())
                {
                    var type = nested.Name switch { "Dimension" => "dimen", "Attribute" => "attr", _ => nested.Name.ToLowerInvariant() };
                    foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        var id = (int)field.GetValue(null);
                        ById[id] = (type, field.Name);
                        ByName[(type, field.Name)] = id;
                    }
                }
                ResourcesFolder = resourcesFolder;
                Layouts.Clear();
                var values = Path.Combine(resourcesFolder, "values");
                if (Directory.Exists(values))
                    foreach (var file in Directory.GetFiles(values, "*.xml"))
                        foreach (var item in XDocument.Load(file).Root.Elements().Where(e => e.Attribute("name") != null))
                            Values[(item.Name.LocalName, item.Attribute("name").Value)] = item.Value.Trim();
                var manifest = Path.Combine(resourcesFolder, "..", "AndroidManifest.xml");
                if (File.Exists(manifest))
                {
                    var root = XDocument.Load(manifest).Root;
                    PackageName = (string)root.Attribute("package") ?? PackageName;
                    VersionCode = int.TryParse((string)root.Attribute(Android + "versionCode"), out var code) ? code : VersionCode;
                    VersionName = (string)root.Attribute(Android + "versionName") ?? VersionName;
                }
            }
        }

        internal static readonly XNamespace Android = "http://schemas.android.com/apk/res/android";

        public static string NameOf(int id)
        {
            lock (ById) return ById.TryGetValue(id, out var entry) ? entry.Name : null;
        }

        internal static int IdOf(string type, string name)
        {
            lock (ById) return ByName.TryGetValue((type, name), out var id) ? id : 0;
        }

        internal static bool Exists(int id)
        {
            lock (ById) return ById.ContainsKey(id);
        }

        internal static XElement Layout(int id)
        {
            lock (ById)
            {
                if (Layouts.TryGetValue(id, out var cached)) return cached;
                if (ResourcesFolder == null) throw new InvalidOperationException("No resource class registered (ResourceTable.Register)");
                if (!ById.TryGetValue(id, out var entry) || entry.Type != "layout")
                    throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x") + " is not a layout");
                var element = XDocument.Load(Path.Combine(ResourcesFolder, "layout", entry.Name + ".xml")).Root;
                Layouts[id] = element;
                return element;
            }
        }

        // "@+id/x", "@dimen/x", "@android:id/x" give the id; anything else 0.
        internal static int Reference(string value)
        {
            if (value == null || !value.StartsWith("@")) return 0;
            var parts = value.TrimStart('@', '+').Split('/');
            if (parts.Length != 2) return 0;
            if (parts[0] == "android:id")
                return (int)(typeof(global::Android.Resource.Id).GetField(char.ToUpperInvariant(parts[1][0]) + parts[1].Substring(1))?.GetValue(null) ?? 0);
            return IdOf(parts[0], parts[1]);
        }

        // A value or a reference to one ("@string/x", "@dimen/x").
        internal static string Resolve(string value)
        {
            if (value == null || !value.StartsWith("@")) return value;
            var parts = value.TrimStart('@').Split('/');
            lock (ById) return parts.Length == 2 && Values.TryGetValue((parts[0], parts[1]), out var found) ? found : value;
        }

        internal static string Value(int id)
        {
            lock (ById) return ById.TryGetValue(id, out var entry) && Values.TryGetValue((entry.Type, entry.Name), out var value) ? value : null;
        }

        // "16dp", "12sp", "3px" (or a reference to one) in pixels.
        internal static float? Pixels(string value)
        {
            value = Resolve(value);
            if (value == null) return null;
            // sp is scaled by Density alone here, so no font scale plays a part, unlike Android,
            // which uses the scaled density.
            foreach (var (unit, scale) in new[] { ("dp", Device.Density), ("dip", Device.Density), ("sp", Device.Density), ("px", 1f) })
                if (value.EndsWith(unit) && float.TryParse(value.Substring(0, value.Length - unit.Length), NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                    return number * scale;
            return null;
        }
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Device = new Resources();

        /// <summary>
        /// The screen layout is always SizeNormal in this stub, while Android reports the size
        /// class of the actual device.
        /// </summary>
        public Configuration Configuration { get; } = new Configuration { ScreenLayout = ScreenLayout.SizeNormal };

        public DisplayMetrics DisplayMetrics
        {
            get
            {
                var metrics = new DisplayMetrics();
                Android.Views.Display.Default.GetMetrics(metrics);
                return metrics;
            }
        }

        public float GetDimension(int id)
            => ResourceTable.Pixels(ResourceTable.Value(id)) ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));

        /// <summary>
        /// defPackage is ignored in this stub, whereas Android looks the name up in the given
        /// package.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) => ResourceTable.IdOf(defType, name);

        public class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public ScreenLayout ScreenLayout { get; set; }
    }

    [Flags]
    public enum ScreenLayout
    {
        SizeNormal = 2,
        SizeLarge = 3,
        SizeMask = 0x0f
    }

    public class TypedArray : Java.Lang.Object
    {
        private readonly string[] _values;

        internal TypedArray(IAttributeSet set, int[] attrs)
        {
            _values = attrs.Select(a => set?.GetAttributeValue(ResourceTable.Android.NamespaceName, global::Android.Resource.Attribute.NameOf(a))).ToArray();
        }

        public int GetDimensionPixelSize(int index, int defValue)
        {
            var pixels = ResourceTable.Pixels(_values[index]);
            // Math.Round rounds halves to even, and a small nonzero size can give 0; Android
            // rounds halves away from zero and makes any nonzero size at least one pixel.
            return pixels.HasValue ? (int)Math.Round(pixels.Value) : defValue;
        }

        /// <summary>
        /// Recycle does nothing in this stub, so a second call or a later read still works; on
        /// Android a TypedArray recycled twice throws.
        /// </summary>
        public void Recycle() { }
    }
}
