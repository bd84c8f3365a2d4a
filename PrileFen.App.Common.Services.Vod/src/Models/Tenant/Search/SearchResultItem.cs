/*
 * Abstract base of search result items; subtypes override Kind to say which payload they carry.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Search
{
    internal abstract class SearchResultItem
    {
        public abstract SearchResultItemKind Kind { get; }
    }
}
