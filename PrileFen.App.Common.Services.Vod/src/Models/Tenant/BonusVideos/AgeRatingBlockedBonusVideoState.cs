/*
 * Bonus video state of kind AgeRatingBlocked, which carries no data beyond its Kind.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.BonusVideos
{
    class AgeRatingBlockedBonusVideoState : BonusVideoState
    {
        public override BonusVideoStateKind Kind =>
            BonusVideoStateKind.AgeRatingBlocked;
    }
}
