/*
 * Abstract base of trailer states; subtypes fix Kind, the value to switch on.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Trailers
{
    internal abstract class TrailerState
    {
        public abstract TrailerStateKind Kind { get; }
    }
}
