/*
 * Abstract base of suggestions; subtypes override Kind to name their payload.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Suggestions
{
    internal abstract class Suggestion
    {
        public abstract SuggestionKind Kind { get; }
    }
}
