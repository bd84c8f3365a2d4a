/*
 * Suggestion whose Kind is fixed to Movie, wrapping the suggested Movie in its Movie property.
 */
using PrileFen.App.Common.Services.Vod.Models.Tenant.Videos;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Suggestions
{
    internal class MovieSuggestion : Suggestion
    {
        public override SuggestionKind Kind => SuggestionKind.Movie;

        public Movie Movie { get; set; }
    }
}
