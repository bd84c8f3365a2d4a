/*
 * One set of search results with their Facets; TotalCount is nullable and kept apart from Results,
 * so it need not equal the items held.
 */
using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Search
{
    internal class SearchResults
    {
        public IEnumerable<SearchResultItem> Results { get; set; }
        public Facets Facets { get; set; }
        public int? TotalCount { get; set; }
    }
}
