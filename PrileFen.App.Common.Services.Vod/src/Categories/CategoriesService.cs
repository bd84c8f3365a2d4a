/*
 * Turns a tenant API category model into a public Category that keeps only its id and name. The
 * service is internal and the result's setters are assembly-internal, so outside callers can only
 * read it.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks.Dataflow;
using MC = PrileFen.App.Common.Services.Vod.Models.Tenant.Categories;

namespace PrileFen.App.Common.Services.Vod.Categories
{
    internal class CategoriesService
    {
        public Category GetCategory(MC.Category category)
        {
            return new Category
            {
                Id = category.Id,
                Name = category.Name,
            };
        }
    }

    public class Category
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }
    }
}
