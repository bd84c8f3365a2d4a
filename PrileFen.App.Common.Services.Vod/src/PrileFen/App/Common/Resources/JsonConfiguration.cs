/*
 * Marks embedded JSON resources as configuration so the container can inject them separately.
 */
using System.Reflection;

namespace PrileFen.App.Common.Resources
{
    public class JsonConfiguration : JsonResource
    {
        public JsonConfiguration(Assembly assembly, string baseName)
            : base(assembly, baseName)
        {
        }
    }
}
