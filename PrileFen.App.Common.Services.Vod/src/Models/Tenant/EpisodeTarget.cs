/*
 * Target subtype whose Kind is fixed to Episode, carrying the episode's Id and UriId.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant
{
    internal class EpisodeTarget : Target
    {
        public override TargetKind Kind => TargetKind.Episode;

        public string Id { get; set; }
        public string UriId { get; set; }
    }
}
