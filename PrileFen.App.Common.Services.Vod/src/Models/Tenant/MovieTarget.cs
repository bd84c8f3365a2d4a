/*
 * Target subtype whose Kind is fixed to Movie, carrying the movie's Id and UriId.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant
{
    internal class MovieTarget : Target
    {
        public override TargetKind Kind => TargetKind.Movie;

        public string Id { get; set; }
        public string UriId { get; set; }
    }
}
