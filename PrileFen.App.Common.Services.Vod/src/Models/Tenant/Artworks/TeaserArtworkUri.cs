/*
 * Teaser artwork with one URI for each resolution 2160, 1080 and 720; Kind is always Teaser.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Artworks
{
    class TeaserArtworkUri : ArtworkUri
    {
        public override ArtworkUriKind Kind =>
            ArtworkUriKind.Teaser;

        public string Resolution2160 { get; set; }

        public string Resolution1080 { get; set; }

        public string Resolution720 { get; set; }
    }
}
