using PrileFen.App.Common.Services.Vod.Pages;
using System;
using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod.Search
{
    /// <summary>
    /// The result of a search, grouped into parts by kind, with an optional filter to refine it.
    /// </summary>
    public class SearchResult
    {
        internal Func<ContentFilter> FilterProvider { get; set; }

        public bool SupportsFilter { get; internal set; }

        public IEnumerable<SearchResultPart> Parts { get; internal set; }

        /// <summary>
        /// Returns null when no filter provider was set; each call builds a new filter from the
        /// provider.
        /// </summary>
        public ContentFilter GetFilter()
        {
            return FilterProvider?.Invoke();
        }
    }
}
