namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    /// <summary>
    /// Tenant-side list of switchable features; its names and order match the public Feature enum,
    /// so a numeric cast between the two keeps its meaning only while both stay aligned.
    /// </summary>
    enum Feature
    {
        PublicContent,
        PublicTrailersAndBonusVideos,
        Cooperations,
        Newsletters,
        Profile,
        Watchlist,
        Purchases,
        Rentals,
        Subscriptions,
        ChannelsAdvertisement,
        Coupons,
        Suggestions,
        Registration,
        PasswordReset,
        UserNameVerification,
        PlaybackProgress
    }
}
