// Stand-in for the AndroidX libraries the Droid files use: AppCompat, Core (compat helpers, FileProvider, notifications), ExifInterface, RecyclerView (lays out one bound holder per adapter item).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}

namespace AndroidX.AppCompat.Content.Res
{
    /// <summary>
    /// This stub has no members, unlike AndroidX, where AppCompatResources offers GetDrawable for a
    /// resource id.
    /// </summary>
    public static class AppCompatResources
    {
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context) : base(context) { }
        public SwitchCompat(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace AndroidX.Activity.Result.Contract
{
    public static class ActivityResultContracts
    {
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        // True once the permission was asked for and refused, as Android answers before asking again.
        public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission)
            => Device.WasRequested(permission) && !Device.IsGranted(permission);
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            /// <summary>
            /// Each setter ignores its argument and returns the same builder, and there is no
            /// Build. In AndroidX, the builder records these values and Build produces the
            /// notification.
            /// </summary>
            public Builder(Context context) { }

            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentIntent(PendingIntent intent) => this;
            public Builder SetContentText(string text) => this;
            public Builder SetContentTitle(string title) => this;
            public Builder SetSmallIcon(int icon) => this;
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Drawable GetDrawable(Context context, int id)
        {
            if (!ResourceTable.Exists(id)) throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            return new Drawable { ResourceId = id };
        }
    }

    // The content URI's path is the file's absolute path.
    public static class FileProvider
    {
        /// <summary>
        /// No check against the provider's configured paths is made here. AndroidX maps the file
        /// through those paths and throws IllegalArgumentException for a file outside them.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
            => Android.Net.Uri.Parse("content://" + authority + new System.Uri(file.AbsolutePath).AbsolutePath);
    }
}

namespace AndroidX.ExifInterface.Media
{
    // Reads the orientation tag from a JPEG's Exif block.
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";

        private readonly Dictionary<string, string> _attributes = new Dictionary<string, string>();

        /// <summary>
        /// Only the Orientation tag in the first IFD of a JPEG's Exif block is read, so every other
        /// tag gives null from GetAttribute. AndroidX's ExifInterface reads the other Exif tags as
        /// well.
        /// </summary>
        public ExifInterface(Stream inputStream)
        {
            using var buffer = new MemoryStream();
            inputStream.CopyTo(buffer);
            var b = buffer.ToArray();
            if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8) return;
            int i = 2;
            while (i + 4 < b.Length && b[i] == 0xFF)
            {
                int length = (b[i + 2] << 8) | b[i + 3];
                if (b[i + 1] == 0xE1 && i + 10 < b.Length && b[i + 4] == 'E' && b[i + 5] == 'x' && b[i + 6] == 'i' && b[i + 7] == 'f')
                {
                    int tiff = i + 10;
                    bool little = b[tiff] == 'I';
                    int U16(int p) => little ? b[p] | (b[p + 1] << 8) : (b[p] << 8) | b[p + 1];
                    int U32(int p) => little ? U16(p) | (U16(p + 2) << 16) : (U16(p) << 16) | U16(p + 2);
                    int ifd = tiff + U32(tiff + 4);
                    for (int e = 0, count = U16(ifd); e < count && ifd + 14 + e * 12 <= b.Length; e++)
                    {
                        int entry = ifd + 2 + e * 12;
                        if (U16(entry) == 0x0112) _attributes[TagOrientation] = U16(entry + 8).ToString();
                    }
                    return;
                }
                i += 2 + length;
            }
        }

        public string GetAttribute(string tag) => _attributes.TryGetValue(tag, out var value) ? value : null;
    }
}

namespace AndroidX.RecyclerView.Widget
{
    // Lays out every item: for each position of its adapter one holder (kept across changes while the view type stays), bound, as a child.
    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;

        private Adapter _adapter;
        private LayoutManager _layoutManager;
        private List<ViewHolder> _holders = new List<ViewHolder>();
        private bool _rebuildScheduled;

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }

        public bool HasFixedSize { get; set; }

        public void SetAdapter(Adapter adapter)
        {
            _adapter?.Views.Remove(this);
            _adapter = adapter;
            adapter?.Views.Add(this);
            foreach (var holder in _holders) holder.Position = NoPosition;
            _holders = new List<ViewHolder>();
            ScheduleRebuild();
        }

        public Adapter GetAdapter() => _adapter;
        public void SetLayoutManager(LayoutManager layout) => _layoutManager = layout;
        public LayoutManager GetLayoutManager() => _layoutManager;

        public ViewHolder GetChildViewHolder(View child) => _holders.FirstOrDefault(h => h.ItemView == child);
        public ViewHolder FindViewHolderForAdapterPosition(int position) => _holders.FirstOrDefault(h => h.Position == position);

        internal void ScheduleRebuild(bool unknownPositions = false)
        {
            if (unknownPositions)
                foreach (var holder in _holders) holder.Position = NoPosition;
            if (_rebuildScheduled) return;
            _rebuildScheduled = true;
            MainLooper.Post(Rebuild);
        }

        private void Rebuild()
        {
            _rebuildScheduled = false;
            var old = _holders;
            _holders = new List<ViewHolder>();
            RemoveAllViews();
            if (_adapter == null) return;
            for (int i = 0, count = _adapter.ItemCount; i < count; i++)
            {
                int viewType = _adapter.GetItemViewType(i);
                var holder = i < old.Count && old[i].ItemViewType == viewType && old[i].IsRecyclable ? old[i] : null;
                if (holder == null)
                {
                    holder = _adapter.OnCreateViewHolder(this, viewType);
                    holder.ItemViewType = viewType;
                }
                holder.Position = i;
                _holders.Add(holder);
                _adapter.OnBindViewHolder(holder, i);
                (holder.ItemView.Parent)?.RemoveView(holder.ItemView);
                AddView(holder.ItemView);
            }
            foreach (var gone in old.Except(_holders)) gone.Position = NoPosition;
        }

        internal override int ContentHeight(List<View> children)
        {
            int span = Math.Max(1, (_layoutManager as GridLayoutManager)?.SpanCount ?? 1);
            return children.Count == 0 ? 0 : (children.Count + span - 1) / span * children.Max(c => c.Height);
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Views = new List<RecyclerView>();

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;

            // Every change lays the list out again. After a change of the whole data set the holders' positions are
            // unknown (NoPosition) until then, as on a device.
            public void NotifyDataSetChanged()
            {
                foreach (var view in Views.ToList()) view.ScheduleRebuild(unknownPositions: true);
            }

            /// <summary>
            /// Each item notification here rebinds every position. On a device, NotifyItemChanged
            /// rebinds only the given position, and insert or remove notifications shift the other
            /// holders without rebinding them.
            /// </summary>
            public void NotifyItemChanged(int position) => Relayout();
            public void NotifyItemInserted(int position) => Relayout();
            public void NotifyItemRemoved(int position) => Relayout();
            public void NotifyItemRangeChanged(int positionStart, int itemCount) => Relayout();

            private void Relayout()
            {
                foreach (var view in Views.ToList()) view.ScheduleRebuild();
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            internal int Position = NoPosition;

            protected ViewHolder(View itemView) { ItemView = itemView; }

            public View ItemView { get; set; }
            public bool IsRecyclable { get; set; } = true;
            public int ItemViewType { get; internal set; }
            public int AbsoluteAdapterPosition => Position;
            public int BindingAdapterPosition => Position;
            public int LayoutPosition => Position;
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            public bool AutoMeasureEnabled { get; set; } = true;
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context) { SpanCount = spanCount; }

        public int SpanCount { get; set; }
    }
}
