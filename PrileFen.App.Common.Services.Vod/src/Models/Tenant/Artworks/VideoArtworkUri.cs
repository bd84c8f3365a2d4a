/*
 * Video artwork holding a single video URI; Kind is always Video.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Artworks
{
    class VideoArtworkUri : ArtworkUri
    {
        public override ArtworkUriKind Kind =>
            ArtworkUriKind.Video;

        public string Video { get; set; }
    }
}
