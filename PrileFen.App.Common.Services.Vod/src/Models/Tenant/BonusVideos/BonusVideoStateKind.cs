namespace PrileFen.App.Common.Services.Vod.Models.Tenant.BonusVideos
{
    /// <summary>
    /// Kinds of bonus video state; Undefined is the zero default.
    /// </summary>
    enum BonusVideoStateKind
    {
        Undefined,
        Active,
        AgeRatingBlocked
    }
}
