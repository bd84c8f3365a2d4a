// Stand-in for Android.Graphics: colours, bitmaps (they keep their bytes and size; nothing is drawn),
// drawables that say what they show, and the few drawing types the app names.
using System.Globalization;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public Color(int r, int g, int b) : this(255, r, g, b)
        {
        }

        private Color(int a, int r, int g, int b)
        {
            this.argb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);
        }

        public byte A => (byte)(this.argb >> 24);

        public byte R => (byte)(this.argb >> 16);

        public byte G => (byte)(this.argb >> 8);

        public byte B => (byte)this.argb;

        public static Color Transparent => new Color(0);

        public static Color Black => new Color(unchecked((int)0xff000000));

        public static Color White => new Color(unchecked((int)0xffffffff));

        public static Color Argb(int a, int r, int g, int b) => new Color(a, r, g, b);

        public static Color Rgb(int r, int g, int b) => new Color(255, r, g, b);

        /// <summary>
        /// Leading '#' signs are stripped, so text without '#' still parses as hex, and hex of any
        /// length is accepted. Android treats text without '#' as a colour name and rejects hex
        /// that is not six or eight digits.
        /// </summary>
        public static Color ParseColor(string text)
        {
            var hex = text.TrimStart('#');
            var value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (hex.Length == 6)
            {
                value |= 0xff000000;
            }
            return new Color(unchecked((int)value));
        }

        public int ToArgb() => this.argb;

        public static implicit operator int(Color color) => color.argb;

        public bool Equals(Color other) => other.argb == this.argb;

        public override bool Equals(object obj) => obj is Color other && this.Equals(other);

        public override int GetHashCode() => this.argb;

        public static bool operator ==(Color left, Color right) => left.argb == right.argb;

        public static bool operator !=(Color left, Color right) => left.argb != right.argb;

        public override string ToString() => "#" + this.argb.ToString("X8", CultureInfo.InvariantCulture);
    }

    public class Bitmap : Java.Lang.Object
    {
        public Bitmap(int width, int height, byte[] data = null)
        {
            this.Width = width;
            this.Height = height;
            this.Data = data;
        }

        public int Width { get; }

        public int Height { get; }

        public byte[] Data { get; }

        public bool IsRecycled { get; private set; }

        public int AllocationByteCount => this.Width * this.Height * 4;

        public void Recycle() => this.IsRecycled = true;

        /// <summary>
        /// Always reports Argb8888, whatever the bitmap was made with. Android returns the bitmap's
        /// real config.
        /// </summary>
        public Config GetConfig() => Config.Argb8888;

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        public override string ToString() => "bitmap " + this.Width + "x" + this.Height;

        public sealed class Config : Java.Lang.Object
        {
            public static Config Argb8888 { get; } = new Config();
        }
    }

    /// <summary>Keeps the encoded bytes; the size is read from a PNG header.</summary>
    public static class BitmapFactory
    {
        /// <summary>
        /// Data that is not a PNG gives a 0x0 bitmap holding the bytes, where Android returns null
        /// for data it cannot decode. For a PNG, the size comes from the header's width and height
        /// fields.
        /// </summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            var data = copy.ToArray();
            var isPng = data.Length >= 24 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G';
            return isPng ? new Bitmap(BigEndian(data, 16), BigEndian(data, 20), data) : new Bitmap(0, 0, data);
        }

        public static Task<Bitmap> DecodeStreamAsync(Stream stream) => Task.FromResult(DecodeStream(stream));

        public static Bitmap DecodeFile(string path)
        {
            using var stream = File.OpenRead(path);
            return DecodeStream(stream);
        }

        public static Task<Bitmap> DecodeFileAsync(string path) => Task.FromResult(DecodeFile(path));

        private static int BigEndian(byte[] data, int offset) => data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3];
    }

    /// <summary>
    /// Matrix, Paint and Canvas do nothing here: nothing is scaled, translated or drawn into a
    /// bitmap, unlike Android.
    /// </summary>
    public class Matrix : Java.Lang.Object
    {
        public void SetScale(float sx, float sy)
        {
        }

        public bool PostTranslate(float dx, float dy) => true;
    }

    public class Paint : Java.Lang.Object
    {
        public Paint()
        {
        }

        public Paint(PaintFlags flags)
        {
        }
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
        FilterBitmap = 2,
        Dither = 4
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap)
        {
        }

        public void DrawBitmap(Bitmap bitmap, Matrix matrix, Paint paint)
        {
        }

        public void SetBitmap(Bitmap bitmap)
        {
        }
    }

    public class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public int Width() => this.Right - this.Left;

        public int Height() => this.Bottom - this.Top;

        public void Set(int left, int top, int right, int bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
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
        private Typeface(string family, TypefaceStyle style)
        {
            this.Family = family;
            this.Style = style;
        }

        public string Family { get; }

        public TypefaceStyle Style { get; }

        public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);

        public static Typeface DefaultBold { get; } = new Typeface("sans-serif", TypefaceStyle.Bold);

        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface(familyName, style);

        public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface(family?.Family, style);

        /// <summary>
        /// Weights of 600 and above become Bold and the rest Normal, and the italic flag is
        /// dropped. Android keeps the exact weight and italic.
        /// </summary>
        public static Typeface Create(Typeface family, int weight, bool italic) => new Typeface(family?.Family, weight >= 600 ? TypefaceStyle.Bold : TypefaceStyle.Normal);
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public virtual int IntrinsicWidth => -1;

        public virtual int IntrinsicHeight => -1;

        public int Alpha { get; set; } = 255;

        public void SetTint(int color)
        {
        }

        public void SetTintList(Android.Content.Res.ColorStateList tint)
        {
        }

        public Drawable Mutate() => this;

        /// <summary>What the drawable shows, as the host prints it.</summary>
        public virtual string Describe() => this.GetType().Name;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            this.Color = color;
        }

        public Color Color { get; set; }

        public override string Describe() => "color " + this.Color;
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Android.Content.Res.Resources resources, Bitmap bitmap)
        {
            this.Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }

        public override int IntrinsicWidth => this.Bitmap?.Width ?? -1;

        public override int IntrinsicHeight => this.Bitmap?.Height ?? -1;

        public override string Describe() => this.Bitmap?.ToString() ?? "bitmap";
    }

    /// <summary>A drawable resource of the package (by id).</summary>
    public class ResourceDrawable : Drawable
    {
        public ResourceDrawable(int resourceId)
        {
            this.ResourceId = resourceId;
        }

        public int ResourceId { get; }

        public override string Describe() => "@drawable/" + Android.Content.Res.Resources.NameOf(this.ResourceId);
    }

    /// <summary>An image loaded from a uri (what the image loader was given).</summary>
    public class UriDrawable : Drawable
    {
        public UriDrawable(string uri)
        {
            this.Uri = uri;
        }

        public string Uri { get; }

        public override string Describe() => this.Uri;
    }
}
