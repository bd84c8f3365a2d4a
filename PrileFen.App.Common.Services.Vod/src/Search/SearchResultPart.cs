using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod.Search
{
    /// <summary>
    /// One group of search results of the same kind.
    /// </summary>
    public class SearchResultPart
    {
        public SearchResultsKind Kind { get; internal set; }
        public IEnumerable<IContentItem> ContentItems { get; internal set; }
    }
}
