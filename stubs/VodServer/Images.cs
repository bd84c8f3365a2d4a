// Part of the stand-in for the VOD backend: the images behind the logo and artwork URIs, made at run time
// (a small SVG for logos, a one-colour 8x8 JPEG for artworks; the colour follows from the name).
using System.Security;

namespace VodServer;

public static class Images
{
    public static IResult Get(string name)
    {
        // FNV-1a, so that a name keeps its colour from run to run.
        var hash = name.Aggregate(2166136261u, (h, ch) => (h ^ ch) * 16777619u);
        var (r, g, b) = ((byte)(hash >> 16), (byte)(hash >> 8), (byte)hash);
        if (name.EndsWith(".svg"))
        {
            var label = SecurityElement.Escape(name[..^4]);
            return Results.Text(
                $"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"240\" height=\"60\" viewBox=\"0 0 240 60\"><rect width=\"240\" height=\"60\" rx=\"8\" fill=\"#{r:X2}{g:X2}{b:X2}\"/>"
                + $"<text x=\"120\" y=\"36\" font-family=\"sans-serif\" font-size=\"14\" text-anchor=\"middle\" fill=\"#FFFFFF\">{label}</text></svg>",
                "image/svg+xml");
        }

        return name.EndsWith(".jpg") ? Results.Bytes(Jpeg(r, g, b), "image/jpeg") : Results.NotFound();
    }

    /// <summary>
    /// A baseline JPEG of one 8x8 block per YCbCr component, all in one colour: the quantization table is all ones,
    /// so each block is only its DC value, and the Huffman tables hold just the DC categories used and end-of-block.
    /// </summary>
    public static byte[] Jpeg(byte r, byte g, byte b)
    {
        double[] ycc = { 0.299 * r + 0.587 * g + 0.114 * b, 128 - 0.168736 * r - 0.331264 * g + 0.5 * b, 128 + 0.5 * r - 0.418688 * g - 0.081312 * b };
        var dc = ycc.Select(v => (int)Math.Round((Math.Clamp(v, 0, 255) - 128) * 8)).ToArray();
        static int Category(int v)
        {
            var n = 0;
            for (v = Math.Abs(v); v > 0; v >>= 1)
            {
                n++;
            }

            return n;
        }

        var categories = dc.Select(Category).Distinct().OrderBy(c => c).Select(c => (byte)c).ToArray();
        var bits = new List<bool>();
        void Put(int value, int count)
        {
            for (var i = count - 1; i >= 0; i--)
            {
                bits.Add(((value >> i) & 1) == 1);
            }
        }

        foreach (var v in dc)
        {
            var category = Category(v);
            Put(Array.IndexOf(categories, (byte)category), 2); // DC code: the canonical codes 00, 01, 10
            Put(v >= 0 ? v : v + (1 << category) - 1, category);
            Put(0, 1); // AC: end of block
        }

        while (bits.Count % 8 != 0)
        {
            bits.Add(true);
        }

        var scan = new List<byte>();
        for (var i = 0; i < bits.Count; i += 8)
        {
            var value = (byte)bits.Skip(i).Take(8).Aggregate(0, (acc, bit) => (acc << 1) | (bit ? 1 : 0));
            scan.Add(value);
            if (value == 0xFF)
            {
                scan.Add(0);
            }
        }

        var dcBits = new byte[16];
        dcBits[1] = (byte)categories.Length;
        var acBits = new byte[16];
        acBits[0] = 1;
        return new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 }
            .Concat(new byte[] { 0xFF, 0xDB, 0, 67, 0 }).Concat(Enumerable.Repeat((byte)1, 64))
            .Concat(new byte[] { 0xFF, 0xC0, 0, 17, 8, 0, 8, 0, 8, 3, 1, 0x11, 0, 2, 0x11, 0, 3, 0x11, 0 })
            .Concat(new byte[] { 0xFF, 0xC4, 0, (byte)(19 + categories.Length), 0x00 }).Concat(dcBits).Concat(categories)
            .Concat(new byte[] { 0xFF, 0xC4, 0, 20, 0x10 }).Concat(acBits).Concat(new byte[] { 0 })
            .Concat(new byte[] { 0xFF, 0xDA, 0, 12, 3, 1, 0x00, 2, 0x00, 3, 0x00, 0, 63, 0 })
            .Concat(scan)
            .Concat(new byte[] { 0xFF, 0xD9 })
            .ToArray();
    }
}
