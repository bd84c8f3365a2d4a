/*
 * States of a tenant bonus video: blocked by age rating or active.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.BonusVideos
{
    enum BonusVideoStateKind
    {
        AgeRatingBlocked,
        Active
    }
}
