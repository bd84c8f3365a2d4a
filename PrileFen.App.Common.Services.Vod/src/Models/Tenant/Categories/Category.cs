/*
 * Tenant category with just an id and a name.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Categories
{
    class Category
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
