namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Trailers
{
    /// <summary>
    /// Availability states of a tenant trailer; Unavailable is the default value.
    /// </summary>
    enum TrailerStateKind
    {
        Unavailable,
        AgeRatingBlocked,
        Active
    }
}
