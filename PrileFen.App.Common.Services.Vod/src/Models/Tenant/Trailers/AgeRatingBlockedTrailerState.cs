/*
 * Trailer state of kind AgeRatingBlocked, carrying no data beyond its Kind.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Trailers
{
    internal class AgeRatingBlockedTrailerState : TrailerState
    {
        public override TrailerStateKind Kind => TrailerStateKind.AgeRatingBlocked;
    }
}
