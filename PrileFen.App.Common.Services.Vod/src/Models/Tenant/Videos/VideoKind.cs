namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Videos
{
    /// <summary>
    /// Whether a tenant video is a movie or an episode.
    /// </summary>
    enum VideoKind
    {
        Movie,
        Episode
    }
}
