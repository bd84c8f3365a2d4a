/*
 * Extension helpers that wrap an assembly and a resource base name into a JsonResource or one of
 * its two subclasses; each call reads the embedded resources again.
 */
using System.Reflection;

namespace PrileFen.App.Common.Resources
{
    public static class AssemblyExtensions
    {
        public static JsonResource CreateJsonResource(this Assembly assembly, string basePath)
        {
            return new JsonResource(assembly, basePath);
        }

        public static JsonConfiguration CreateJsonConfiguration(this Assembly assembly, string basePath)
        {
            return new JsonConfiguration(assembly, basePath);
        }

        public static JsonLocalization CreateJsonLocalization(this Assembly assembly, string basePath)
        {
            return new JsonLocalization(assembly, basePath);
        }
    }
}
