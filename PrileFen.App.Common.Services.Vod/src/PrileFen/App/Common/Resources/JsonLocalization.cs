/*
 * Marks embedded JSON resources as localization text, distinct from configuration for injection.
 */
using System.Reflection;

namespace PrileFen.App.Common.Resources
{
    public class JsonLocalization : JsonResource
    {
        public JsonLocalization(Assembly assembly, string baseName)
            : base(assembly, baseName)
        {
        }
    }
}
