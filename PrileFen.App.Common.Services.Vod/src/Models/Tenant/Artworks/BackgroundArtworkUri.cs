/*
 * Background artwork with one URI for each of the resolutions 2160, 1080 and 720; Kind is always
 * Background.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Artworks
{
    class BackgroundArtworkUri : ArtworkUri
    {
        public override ArtworkUriKind Kind =>
            ArtworkUriKind.Background;

        public string Resolution2160 { get; set; }

        public string Resolution1080 { get; set; }

        public string Resolution720 { get; set; }
    }
}
