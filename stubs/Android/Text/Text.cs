// Stand-in for Android.Text: text-change events, editables, and HTML turned into plain text with
// its links kept (Html.FromHtml).
using System.Net;
using System.Text.RegularExpressions;

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text, int start, int beforeCount, int afterCount)
        {
            this.Text = text;
            this.Start = start;
            this.BeforeCount = beforeCount;
            this.AfterCount = afterCount;
        }

        public IEnumerable<char> Text { get; }

        public int Start { get; }

        public int BeforeCount { get; }

        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable)
        {
            this.Editable = editable;
        }

        public IEditable Editable { get; }
    }

    public interface IEditable : Java.Lang.ICharSequence
    {
    }

    public class Editable : Java.Lang.Object, IEditable
    {
        private readonly string text;

        public Editable(string text)
        {
            this.text = text;
        }

        public override string ToString() => this.text;
    }

    public interface ITextWatcher : Android.Runtime.IJavaObject
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
    }

    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    /// <summary>Text with the links it held (href, text).</summary>
    public class SpannedString : Java.Lang.Object, ISpanned
    {
        private readonly string text;

        public SpannedString(string text, IReadOnlyList<(string Url, string Text)> links)
        {
            this.text = text;
            this.Links = links;
        }

        public IReadOnlyList<(string Url, string Text)> Links { get; }

        public override string ToString() => this.text;
    }

    public enum FromHtmlOptions
    {
        ModeLegacy = 0,
        ModeCompact = 63
    }

    public static class Html
    {
        private static readonly Regex link = new Regex("<a\\s[^>]*href=[\"']([^\"']*)[\"'][^>]*>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly Regex lineBreak = new Regex("<br\\s*/?>|</p>|</div>|</li>|</h[1-6]>", RegexOptions.IgnoreCase);

        private static readonly Regex tag = new Regex("<[^>]+>");

        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

        /// <summary>
        /// The flags are ignored, so ModeCompact and ModeLegacy give the same text, unlike Android,
        /// which spaces blocks differently per mode. Only br, closing p, div, li and h1 to h6 tags
        /// become line breaks.
        /// </summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var links = link.Matches(source ?? string.Empty).Select(m => (m.Groups[1].Value, WebUtility.HtmlDecode(tag.Replace(m.Groups[2].Value, string.Empty)))).ToList();
            var text = WebUtility.HtmlDecode(tag.Replace(lineBreak.Replace(source ?? string.Empty, "\n"), string.Empty));
            return new SpannedString(text.TrimEnd('\n'), links);
        }
    }

    public static class TextUtils
    {
        public static bool IsEmpty(string text) => string.IsNullOrEmpty(text);

        public enum TruncateAt
        {
            Start = 0,
            Middle = 1,
            End = 2,
            Marquee = 3
        }
    }

    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        TextVariationEmailAddress = 32,
        TextVariationPassword = 128,
        TextVariationVisiblePassword = 144,
        NumberVariationPassword = 16,
        TextFlagNoSuggestions = 524288
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod : Android.Runtime.IJavaObject
    {
    }

    public interface ITransformationMethod : Android.Runtime.IJavaObject
    {
    }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }

    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
    }
}

namespace Android.Text
{
    public class TextPaint : Android.Graphics.Paint
    {
        public bool AntiAlias { get; set; }

        public float TextSize { get; set; } = 14f;

        /// <summary>An average glyph is about half as wide as the text is high.</summary>
        public float MeasureText(string text) => (text ?? string.Empty).Length * this.TextSize * 0.5f;
    }

    public abstract class Layout : Java.Lang.Object
    {
        public enum Alignment
        {
            AlignNormal = 0,
            AlignOpposite = 1,
            AlignCenter = 2
        }

        public abstract int Height { get; }

        public abstract int LineCount { get; }
    }

    /// <summary>Breaks the text into lines of the given width by its measured length, one line per paragraph at least.</summary>
    public class StaticLayout : Layout
    {
        private readonly int lineCount;

        private readonly float lineHeight;

        public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingMult, float spacingAdd, bool includePad)
        {
            var paragraphs = (source ?? string.Empty).Split('\n');
            // Width comes from the estimate in MeasureText, not from font metrics, and align and
            // includePad are ignored. For example, "hello world" at size 14 measures 77; at width
            // 50 that is 2 lines, each 16.8 high, so Height is 34.
            this.lineCount = paragraphs.Sum(p => Math.Max(1, (int)Math.Ceiling(paint.MeasureText(p) / Math.Max(1, width))));
            this.lineHeight = paint.TextSize * 1.2f * spacingMult + spacingAdd;
        }

        public override int Height => (int)Math.Ceiling(this.lineCount * this.lineHeight);

        public override int LineCount => this.lineCount;
    }
}

namespace Android.Text
{
    /// <summary>A text view's layout: the lines it shows, and whether the last one is cut short.</summary>
    public class TextLayout : Layout
    {
        private readonly StaticLayout layout;

        private readonly int maxLines;

        private readonly bool ellipsized;

        public TextLayout(StaticLayout layout, int maxLines, bool ellipsized)
        {
            this.layout = layout;
            this.maxLines = maxLines;
            this.ellipsized = ellipsized;
        }

        public override int LineCount => Math.Min(this.layout.LineCount, this.maxLines);

        public override int Height => this.layout.Height * this.LineCount / Math.Max(1, this.layout.LineCount);

        public int GetEllipsisCount(int line) => this.ellipsized && line == this.LineCount - 1 && this.layout.LineCount > this.maxLines ? 1 : 0;
    }
}

namespace Android.Text.Format
{
    public static class Formatter
    {
        /// <summary>A byte count in decimal units (1 kB = 1000 B) as Android shows it, e.g. 1500000 -> "1.50 MB".</summary>
        public static string FormatFileSize(Android.Content.Context context, long sizeBytes)
        {
            string[] units = { "B", "kB", "MB", "GB", "TB", "PB" };
            double result = sizeBytes;
            var unit = 0;
            while (Math.Abs(result) > 900 && unit < units.Length - 1)
            {
                result /= 1000;
                unit++;
            }
            // The context is ignored and invariant culture is used, so the decimal point is always
            // a dot, unlike Android, which follows the device locale.
            var format = unit == 0 || Math.Abs(result) >= 100 ? "0" : "0.00";
            return result.ToString(format, System.Globalization.CultureInfo.InvariantCulture) + " " + units[unit];
        }
    }
}
