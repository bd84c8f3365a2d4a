/*
 * Suggestion whose Kind is fixed to Series, wrapping the suggested Series.Series in its Series
 * property.
 */
using PrileFen.App.Common.Services.Vod.Models.Tenant.Series;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Suggestions
{
    internal class SeriesSuggestion : Suggestion
    {
        public override SuggestionKind Kind => SuggestionKind.Series;

        public Series.Series Series { get; set; }
    }
}
