/*
 * Suggestion whose Kind is fixed to Collection, wrapping the suggested Collection in its
 * Collection property.
 */
using PrileFen.App.Common.Services.Vod.Models.Tenant.Collections;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Suggestions
{
    internal class CollectionSuggestion : Suggestion
    {
        public override SuggestionKind Kind => SuggestionKind.Collection;

        public Collection Collection { get; set; }
    }
}
