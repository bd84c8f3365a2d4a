namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Videos
{
    /// <summary>
    /// States a tenant video can be in, from inactive or blocked through upcoming to an active
    /// rental.
    /// </summary>
    enum VideoStateKind
    {
        Inactive,
        GeoBlocked,
        AgeRatingBlocked,
        Upcoming,
        Available,
        ExclusivelyAvailable,
        Active,
        ActiveRental
    }
}
