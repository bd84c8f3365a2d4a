/*
 * Flattens the JSON objects of several resources into one lookup of leaf values keyed by
 * colon-joined paths. The constructor seeds a path stack from each resource's key, then walks the
 * object recursively. EnterContext and ExitContext push and pop one segment and rebuild the
 * current path, and each leaf is stored under it. Has and Get then read the flattened map.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace PrileFen.App.Common.Resources
{
    public class JsonResourceLoader
    {
        /// <summary>
        /// Path segments, bottom first; recreated for each resource entry.
        /// </summary>
        private readonly Stack<string> context;

        private string currentPath;

        private readonly IDictionary<string, JToken> data = new Dictionary<string, JToken>();

        public JsonResourceLoader(IEnumerable<JsonResource> resources)
        {
            foreach (var resource in resources)
            {
                foreach (var resourceData in resource.Data)
                {
                    context = new Stack<string>();

                    var key = resourceData.Key;
                    // The text after the last dot becomes the first segment, then each non-blank
                    // slash part follows: key "a/b.c" gives prefix "c:a:b", and ".de" gives "de".
                    if (key.LastIndexOf(".") >= 0)
                    {
                        var trim = key.LastIndexOf(".") + 1;
                        context.Push(key.Substring(trim));
                        key = key.Substring(0, key.LastIndexOf("."));
                    }

                    foreach (var part in key.Split('/').ToList())
                    {
                        if (!string.IsNullOrWhiteSpace(part))
                        {
                            context.Push(part);
                        }
                    }

                    VisitJsonObject(resourceData.Value);
                }
            }
        }

        private void VisitJsonObject(JObject jsonObject)
        {
            foreach (var property in jsonObject.Properties())
            {
                EnterContext(property.Name);
                VisitJsonToken(property.Value);
                ExitContext();
            }
        }

        private void VisitJsonToken(JToken jsonToken)
        {
            switch (jsonToken.Type)
            {
                case JTokenType.Object:
                    VisitJsonObject(jsonToken.Value<JObject>());
                    break;
                case JTokenType.Array:
                    VisitJsonArray(jsonToken.Value<JArray>());
                    break;
                case JTokenType.Integer:
                case JTokenType.Float:
                case JTokenType.String:
                case JTokenType.Boolean:
                case JTokenType.Null:
                case JTokenType.Raw:
                case JTokenType.Bytes:
                    // A later resource or entry with the same path overwrites the earlier value.
                    data[currentPath] = jsonToken;
                    break;
                // Other token kinds, such as dates or comments, are rejected.
                default:
                    throw new System.FormatException();
            }
        }

        private void VisitJsonArray(JArray jsonArray)
        {
            for (var i = 0; i < jsonArray.Count; i++)
            {
                // Array items are addressed by index, e.g. "Langs:0", "Langs:1".
                EnterContext(i.ToString());
                VisitJsonToken(jsonArray[i]);
                ExitContext();
            }
        }

        private void EnterContext(string context)
        {
            this.context.Push(context);

            // A stack enumerates top first, so it is reversed to put the outermost segment first.
            currentPath = string.Join(":", this.context.Reverse());
        }

        private void ExitContext()
        {
            context.Pop();

            currentPath = string.Join(":", context.Reverse());
        }

        public bool Has(string key)
        {
            return data.ContainsKey(key);
        }

        /// <summary>
        /// A missing key yields default(T): null for strings, 0 for int.
        /// </summary>
        public T Get<T>(string key)
        {
            if (!data.ContainsKey(key))
            {
                return default(T);
            }

            return data[key].Value<T>();
        }
    }
}
