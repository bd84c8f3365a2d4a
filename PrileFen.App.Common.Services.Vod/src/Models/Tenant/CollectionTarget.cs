/*
 * Target subtype whose Kind is fixed to Collection, carrying the Id and UriId that identify the
 * collection.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant
{
    internal class CollectionTarget : Target
    {
        public override TargetKind Kind => TargetKind.Collection;

        public string Id { get; set; }
        public string UriId { get; set; }
    }
}
