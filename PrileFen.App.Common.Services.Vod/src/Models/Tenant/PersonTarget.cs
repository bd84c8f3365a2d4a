/*
 * Target subtype whose Kind is fixed to Person, carrying the person's Id and UriId.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant
{
    internal class PersonTarget : Target
    {
        public override TargetKind Kind => TargetKind.Person;

        public string Id { get; set; }
        public string UriId { get; set; }
    }
}
