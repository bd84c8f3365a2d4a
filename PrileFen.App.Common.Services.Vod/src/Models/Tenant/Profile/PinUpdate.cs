/*
 * Carries a new PIN and a nullable starting age, so the age may be omitted.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Profile
{
    internal class PinUpdate
    {
        public string NewPin { get; set; }
        public int? NewPinStartingAge { get; set; }
    }
}
