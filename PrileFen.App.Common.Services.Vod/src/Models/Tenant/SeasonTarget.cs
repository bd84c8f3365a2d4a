/*
 * Target subtype whose Kind is fixed to Season, carrying the season's Id and UriId.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant
{
    internal class SeasonTarget : Target
    {
        public override TargetKind Kind => TargetKind.Season;

        public string Id { get; set; }
        public string UriId { get; set; }
    }
}
