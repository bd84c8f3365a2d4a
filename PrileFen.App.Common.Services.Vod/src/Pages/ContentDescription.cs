/*
 * Internal search settings for a block of content: base type, base and facet query strings, a
 * result count, a sort property and direction, and a pagination switch.
 */
using PrileFen.App.Common.Services.Vod.Models.Tenant.Search;

namespace PrileFen.App.Common.Services.Vod.Pages
{
    public class ContentDescription
    {
        internal string BaseTypeQuery { get; set; }

        internal string BaseQuery { get; set; }

        internal string FacetsQuery { get; set; }

        internal int Take { get; set; }

        internal SearchResultProperty OrderBy { get; set; }

        internal SortDirection SortDirection { get; set; }

        internal bool IsPaginationEnabled { get; set; }
    }
}
