/*
 * Search result of kind Series; Series.Series is spelled out because Series alone resolves to the
 * namespace here.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Search
{
    internal class SeriesSearchResultItem : SearchResultItem
    {
        public override SearchResultItemKind Kind => SearchResultItemKind.Series;

        public Series.Series Series { get; set; }
    }
}
