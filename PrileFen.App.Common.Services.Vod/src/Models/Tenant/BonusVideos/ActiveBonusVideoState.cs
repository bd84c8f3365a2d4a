/*
 * Bonus video state of kind Active; IsPinRequired is nullable, so a missing value stays null
 * rather than false.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.BonusVideos
{
    class ActiveBonusVideoState : BonusVideoState
    {
        public override BonusVideoStateKind Kind =>
            BonusVideoStateKind.Active;

        public bool? IsPinRequired { get; set; }
    }
}
