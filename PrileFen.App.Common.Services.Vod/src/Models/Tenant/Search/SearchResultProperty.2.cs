namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Search
{
    /// <summary>
    /// Properties that tenant search results can be sorted by, including random order.
    /// </summary>
    enum SearchResultProperty
    {
        Score,
        ImpressionScore,
        Title,
        Date,
        ActiveSinceDateTime,
        Random
    }
}
