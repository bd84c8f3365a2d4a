namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Search
{
    /// <summary>
    /// Facets a tenant search can group or filter results by, such as genre, languages, age data
    /// and date.
    /// </summary>
    enum FacetKind
    {
        Kind,
        Category,
        Genre,
        AudioLanguage,
        AudioDescriptionLanguage,
        SubtitleLanguage,
        ClosedCaptionLanguage,
        AgeRecommendation,
        ProductionCountry,
        Date,
        AgeRating
    }
}
