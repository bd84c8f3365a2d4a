/*
 * Search result whose Kind is fixed to Person, with the matching Person in its Person property.
 */
using PrileFen.App.Common.Services.Vod.Models.Tenant.Persons;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Search
{
    internal class PersonSearchResultItem : SearchResultItem
    {
        public override SearchResultItemKind Kind => SearchResultItemKind.Person;

        public Person Person { get; set; }
    }
}
