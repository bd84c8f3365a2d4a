/*
 * Kinds of artwork link a tenant item carries, including a video link.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Artworks
{
    enum ArtworkUriKind
    {
        Background,
        Teaser,
        Thumbnail,
        CoverLandscape,
        CoverPortrait,
        Video,
        Portrait
    }
}
