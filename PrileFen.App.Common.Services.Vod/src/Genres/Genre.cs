/*
 * Public genre with an optional SVG logo; its setters are internal to this assembly.
 */
namespace PrileFen.App.Common.Services.Vod.Genres
{
    public class Genre
    {
        public string Id { get; internal set; }

        public string Name { get; internal set; }

        public SvgImage LogoImage { get; internal set; }
    }
}
