/*
 * Portrait artwork with a thumbnail URI and URIs at 1x, 2x and 4x scale; Kind is always Portrait.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Artworks
{
    class PortraitArtworkUri : ArtworkUri
    {
        public override ArtworkUriKind Kind =>
            ArtworkUriKind.Portrait;

        public string Thumbnail { get; set; }

        public string Resolution1x { get; set; }

        public string Resolution2x { get; set; }

        public string Resolution4x { get; set; }
    }
}
