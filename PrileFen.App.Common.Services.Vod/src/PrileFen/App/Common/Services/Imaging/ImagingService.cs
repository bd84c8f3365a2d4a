/*
 * Base for platform imaging: renders SVG markup to a PNG stream scaled to fit a box, and picks the
 * best-sized URI from a JPEG image's variants. Subclasses supply the SVG parser through LoadSvg.
 */
using PrileFen.App.Common.Services.Vod;
using SkiaSharp;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace PrileFen.App.Common.Services.Imaging
{
    public abstract class ImagingService
    {
        protected abstract SKPicture LoadSvg(XmlReader xmlReader);

        protected Stream SvgToPng(string data, double width, double height)
        {
            // Matches CSS rules like ".icon{fill:#FFF;}" and rewrites class="icon" attributes to
            // fill="#fff", so a colour set in a style sheet reaches LoadSvg as a plain attribute.
            // One fill per rule and exact single-class attributes are handled.
            var regex = new Regex(@"\.(?<class>[A-Za-z0-9\-]+)(\s*){([^}]*)(\s*)fill:(\s*)(?<color>[#A-Za-z0-9]+)(\s*);(\s*)([^}]*)}");

            foreach (Match match in regex.Matches(data))
            {
                var className = match.Groups["class"].Value;
                var colorValue = match.Groups["color"].Value;

                data = Regex.Replace(data, "class=\"" + className + "\"", "fill=\"" + colorValue.ToLowerInvariant() + "\"");
            }

            SKPicture picture;

            using (var stringReader = new StringReader(data))
            {
                using (var xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                {
                    picture = LoadSvg(xmlReader);
                }
            }

            // Fits inside the box, keeping the aspect ratio: for a 100x50 picture in a 300x300
            // box, the box ratio 1 is not above 2, so scale = 300/100 = 3 and the PNG is 300x150.
            var scale = 1.0 * width / height > picture.CullRect.Width / picture.CullRect.Height ? height / picture.CullRect.Height : width / picture.CullRect.Width;

            var image = SKImage.FromPicture(picture, new SKSizeI((int)(picture.CullRect.Width * scale), (int)(picture.CullRect.Height * scale)), SKMatrix.CreateScale((float)scale, (float)scale));

            return image.Encode(SKEncodedImageFormat.Png, 100).AsStream();
        }

        protected string SelectImage(JpegImage image, double width, double height)
        {
            return SelectImageUri(image, width, height)?.Uri;
        }

        public ImageUri SelectImageUri(JpegImage image, double width, double height)
        {
            // Picks the smallest variant, by width then height, that covers both sizes. With
            // 200x100, 400x200 and 800x400, a 300x150 request gets 400x200, and a 1000x500 request
            // falls back to the largest, 800x400. Null or no variants gives null.
            if (image == null || !image.Uris.Any())
            {
                return null;
            }

            var imageUri = image.Uris
                .OrderBy(i => i.Width)
                .ThenBy(i => i.Height)
                .Where(i => i.Width >= width && i.Height >= height)
                .FirstOrDefault();

            if (imageUri == null)
            {
                imageUri = image.Uris
                    .OrderByDescending(i => i.Width)
                    .ThenByDescending(i => i.Height)
                    .First();
            }

            return imageUri;
        }
    }
}
