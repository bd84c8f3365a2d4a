/*
 * Loads each embedded resource whose name starts with a base name and parses it as a JSON object,
 * keyed by the rest of the name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PrileFen.App.Common.Resources
{
    public class JsonResource
    {
        public JsonResource(Assembly assembly, string baseName)
        {
            BaseName = baseName;

            var data = new Dictionary<string, JObject>();

            // Prefix match: with base name "Localization", a resource "Localization.de" is kept
            // under key ".de".
            var resourceNames = assembly.GetManifestResourceNames().Where(r => r.StartsWith(baseName)).ToList();
            foreach (var resourceName in resourceNames)
            {
                using (var stream = assembly.GetManifestResourceStream(resourceName))
                {
                    using (var streamReader = new StreamReader(stream))
                    {
                        // Date parsing is off so date-like strings stay strings, since the loader
                        // rejects date tokens; each resource must be a JSON object or Load throws.
                        using (var jsonTextReader = new JsonTextReader(streamReader) { DateParseHandling = DateParseHandling.None })
                        {
                            var contextName = resourceName.Substring(baseName.Length);
                            data[contextName] = JObject.Load(jsonTextReader);
                        }
                    }
                }
            }

            Data = data;
        }

        public string BaseName { get; private set; }

        public IDictionary<string, JObject> Data { get; private set; }
    }
}
