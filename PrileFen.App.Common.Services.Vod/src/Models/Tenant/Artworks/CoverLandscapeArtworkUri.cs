/*
 * Landscape cover artwork: a thumbnail URI plus URIs at 1x, 2x and 4x scale; Kind is always
 * CoverLandscape.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Artworks
{
    class CoverLandscapeArtworkUri : ArtworkUri
    {
        public override ArtworkUriKind Kind =>
            ArtworkUriKind.CoverLandscape;

        public string Thumbnail { get; set; }

        public string Resolution1x { get; set; }

        public string Resolution2x { get; set; }

        public string Resolution4x { get; set; }
    }
}
