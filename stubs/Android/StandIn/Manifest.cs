// Part of the Android stand-in: the installed app's manifest (AndroidManifest.xml embedded in the
// application's assembly), as the system reads it.
using System.Xml.Linq;

namespace Android.StandIn
{
    public static class Manifest
    {
        private static XDocument Read()
        {
            var assembly = Device.Current.Application?.GetType().Assembly;
            using var stream = assembly?.GetManifestResourceStream("AndroidManifest.xml");
            return stream == null ? null : XDocument.Load(stream);
        }

        /// <summary>The application's meta-data value of that name, or null.</summary>
        public static string MetaData(string name) => Read()?.Root.Element("application")?.Elements("meta-data")
            .Select(e => e.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value))
            .FirstOrDefault(a => a.TryGetValue("name", out var n) && n == name)?.GetValueOrDefault("value");

        public static IReadOnlyList<string> Permissions => Read()?.Root.Elements("uses-permission")
            .Select(e => e.Attributes().First(a => a.Name.LocalName == "name").Value).ToList() ?? new List<string>();
    }
}
