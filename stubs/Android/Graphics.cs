// Stand-in for Android.Graphics and Android.Graphics.Drawables: colours, bitmaps that keep their encoded bytes and pixel size, drawables.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb) { _argb = argb; }

        public byte A => (byte)(_argb >> 24);
        public byte R => (byte)(_argb >> 16);
        public byte G => (byte)(_argb >> 8);
        public byte B => (byte)_argb;

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        public int ToArgb() => _argb;

        public static implicit operator int(Color color) => color._argb;

        public override string ToString() => "#" + _argb.ToString("X8");
    }

    public class ColorFilter : Java.Lang.Object
    {
        internal ColorFilter(Color color) { Color = color; }

        // Host-facing: the tint colour.
        public Color Color { get; }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            SrcAtop,
            Multiply
        }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3
    }

    public class Typeface : Java.Lang.Object
    {
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }
        public bool AntiAlias { get; set; }
    }

    public class Canvas : Java.Lang.Object
    {
        /// <summary>
        /// Draws nothing here, whereas Android paints the circle onto the canvas's bitmap.
        /// </summary>
        public void DrawCircle(float cx, float cy, float radius, Paint paint) { }
    }

    public class Matrix : Java.Lang.Object
    {
        internal float Rotation { get; private set; }

        public bool PreRotate(float degrees)
        {
            Rotation += degrees;
            return true;
        }
    }

    // The encoded image bytes with the pixel size read from their header (PNG, JPEG, GIF); compressing writes the bytes back.
    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(byte[] data, int width, int height)
        {
            Data = data;
            Width = width;
            Height = height;
        }

        internal byte[] Data { get; }
        public int Width { get; }
        public int Height { get; }
        public bool IsRecycled { get; private set; }

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            // Only a quarter turn is honoured, by swapping the given size; x, y and filter are
            // ignored and the result keeps the source's bytes, whereas Android crops and
            // transforms the pixels.
            bool quarterTurn = m != null && Math.Abs(m.Rotation % 180) == 90;
            return new Bitmap(source.Data, quarterTurn ? height : width, quarterTurn ? width : height);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // Writes back the original encoded bytes whatever format and quality are given,
            // whereas Android re-encodes the pixels.
            stream.Write(Data, 0, Data.Length);
            return true;
        }

        public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream) => Task.FromResult(Compress(format, quality, stream));

        public void Recycle() => IsRecycled = true;

        public sealed class CompressFormat : Java.Lang.Object
        {
            private CompressFormat() { }

            public static CompressFormat Jpeg { get; } = new CompressFormat();
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InMutable { get; set; }
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => Decode(data, offset, length);
        /// <summary>
        /// The options, InMutable included, are ignored here, whereas Android honours them.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts) => Decode(data, offset, length);

        public static async Task<Bitmap> DecodeStreamAsync(Stream stream)
        {
            using var buffer = new MemoryStream();
            await stream.CopyToAsync(buffer);
            var data = buffer.ToArray();
            return Decode(data, 0, data.Length);
        }

        // Null when the bytes are no image it knows, as Android answers for undecodable data.
        internal static Bitmap Decode(byte[] data, int offset, int length)
        {
            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            int Big16(int i) => (bytes[i] << 8) | bytes[i + 1];
            if (length >= 24 && bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G')
                return new Bitmap(bytes, (Big16(16) << 16) | Big16(18), (Big16(20) << 16) | Big16(22));
            if (length >= 10 && bytes[0] == 'G' && bytes[1] == 'I' && bytes[2] == 'F')
                return new Bitmap(bytes, bytes[6] | (bytes[7] << 8), bytes[8] | (bytes[9] << 8));
            if (length >= 4 && bytes[0] == 0xFF && bytes[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < length && bytes[i] == 0xFF)
                {
                    int marker = bytes[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                        return new Bitmap(bytes, Big16(i + 7), Big16(i + 5));
                    i += 2 + Big16(i + 2);
                }
            }
            // Formats other than PNG, GIF and JPEG, such as WebP or BMP, give null here, though
            // Android decodes them.
            return null;
        }
    }
}

namespace Android.Graphics.Drawables
{
    // Host-facing: what is drawn: a resource id, a bitmap, or the file/URL it was loaded from.
    public class Drawable : Java.Lang.Object
    {
        public int ResourceId { get; internal set; }
        public Bitmap Bitmap { get; internal set; }
        public string Source { get; internal set; }
        public ColorFilter ColorFilter { get; private set; }

        public int IntrinsicWidth => Bitmap?.Width ?? -1;
        public int IntrinsicHeight => Bitmap?.Height ?? -1;

        public void SetBounds(int left, int top, int right, int bottom) { }
        /// <summary>
        /// The mode is ignored here, whereas Android blends the colour by it.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = new ColorFilter(color);
        public void SetColorFilter(ColorFilter colorFilter) => ColorFilter = colorFilter;
    }

    public class LayerDrawable : Drawable
    {
        private readonly Drawable[] _layers;

        public LayerDrawable(Drawable[] layers) { _layers = layers; }

        public Drawable GetDrawable(int index) => _layers[index];
    }
}

namespace AndroidX.Core.Graphics
{
    public sealed class BlendModeCompat : Java.Lang.Object
    {
        private BlendModeCompat() { }

        public static BlendModeCompat SrcIn { get; } = new BlendModeCompat();
    }

    public static class BlendModeColorFilterCompat
    {
        public static Android.Graphics.ColorFilter CreateBlendModeColorFilterCompat(int color, BlendModeCompat blendModeCompat)
            => new Android.Graphics.ColorFilter(new Android.Graphics.Color(color));
    }
}
