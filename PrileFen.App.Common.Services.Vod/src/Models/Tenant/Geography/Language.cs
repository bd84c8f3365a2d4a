/*
 * Tenant API language, copied into the public Language by GeographyService.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Geography
{
    class Language
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
