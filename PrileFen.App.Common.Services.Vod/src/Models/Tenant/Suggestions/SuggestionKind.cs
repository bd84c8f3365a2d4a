namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Suggestions
{
    /// <summary>
    /// Kinds of item a tenant suggestion can point to.
    /// </summary>
    enum SuggestionKind
    {
        Movie,
        Series,
        Collection
    }
}
