/*
 * Trailer state whose Kind is fixed to Active; IsPinRequired is nullable, so it may be unset as
 * well as true or false.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Trailers
{
    internal class ActiveTrailerState : TrailerState
    {
        public override TrailerStateKind Kind => TrailerStateKind.Active;

        public bool? IsPinRequired { get; set; }
    }
}
