namespace PrileFen.App.Common.Services.Vod.Search
{
    /// <summary>
    /// Groups that search results are split into, including trending lists.
    /// </summary>
    public enum SearchResultsKind
    {
        Movies,
        TrendingMovies,
        Episodes,
        TrendingSeries,
        Series,
        Collections,
        Seasons,
        Persons
    }
}
