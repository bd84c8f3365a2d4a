namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Artworks
{
    /// <summary>
    /// Discriminator for ArtworkUri subclasses; Undefined is the zero default of the enum.
    /// </summary>
    enum ArtworkUriKind
    {
        Undefined,
        Background,
        CoverLandscape,
        CoverPortrait,
        Portrait,
        Teaser,
        Thumbnail,
        Video
    }
}
