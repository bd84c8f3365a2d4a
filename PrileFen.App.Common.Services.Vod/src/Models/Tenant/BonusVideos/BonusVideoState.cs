/*
 * Abstract base for bonus video states; each subclass fixes Kind.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.BonusVideos
{
    abstract class BonusVideoState
    {
        public abstract BonusVideoStateKind Kind { get; }
    }
}
