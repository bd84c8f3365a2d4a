/*
 * Optional service features the app can check for, covering browsing, account, commerce and
 * playback tracking, with the same names and order as the tenant model's Feature enum.
 */
namespace PrileFen.App.Common.Services.Vod
{
    public enum Feature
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
