/*
 * Abstract base of navigation targets; subtypes override Kind to name their fields.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant
{
    internal abstract class Target
    {
        public abstract TargetKind Kind { get; }
    }
}
