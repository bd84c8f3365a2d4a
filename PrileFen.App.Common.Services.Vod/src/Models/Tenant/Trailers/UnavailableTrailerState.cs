/*
 * Trailer state of kind Unavailable, carrying no data beyond its Kind.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Trailers
{
    internal class UnavailableTrailerState : TrailerState
    {
        public override TrailerStateKind Kind => TrailerStateKind.Unavailable;
    }
}
