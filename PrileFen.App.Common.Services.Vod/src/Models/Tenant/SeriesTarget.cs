/*
 * Target subtype whose Kind is fixed to Series, carrying the series' Id and UriId.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant
{
    internal class SeriesTarget : Target
    {
        public override TargetKind Kind => TargetKind.Series;

        public string Id { get; set; }
        public string UriId { get; set; }
    }
}
