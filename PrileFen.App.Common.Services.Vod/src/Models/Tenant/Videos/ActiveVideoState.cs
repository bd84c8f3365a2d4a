/*
 * Video state of kind Active; IsPinRequired is nullable, so it may be left unset.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Videos
{
    internal class ActiveVideoState : VideoState
    {
        public override VideoStateKind Kind => VideoStateKind.Active;

        public bool? IsPinRequired { get; set; }
    }
}
