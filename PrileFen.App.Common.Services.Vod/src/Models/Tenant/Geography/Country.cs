/*
 * Tenant API country, copied into the public Country by GeographyService.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Geography
{
    class Country
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
