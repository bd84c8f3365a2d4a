/*
 * Deserializes JSON into a concrete subclass of an abstract, non-generic type. It picks the class
 * from the object's "kind" property and then fills the members with the serializer; writing is not
 * supported.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;

namespace PrileFen.App.Common.Application
{
    internal class AbstractClassJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            if (objectType.GetTypeInfo().IsAbstract && !objectType.GetTypeInfo().IsGenericType)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Requires a "kind" property. For abstract Foo.Content with kind "Movie", it first tries
        /// Foo.MovieContent and then Foo.Movie, both in the same assembly.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);
            var kindPrefix = jObject["kind"].Value<string>();

            object value = null;
            try
            {
                value = Activator.CreateInstance(Type.GetType(objectType.AssemblyQualifiedName.Replace(objectType.Name + ",", kindPrefix + objectType.Name + ",")));
            }
            catch
            {
            }
            // Null here means the first name did not resolve; a failure of this second attempt
            // propagates.
            if (value == null)
            {
                value = Activator.CreateInstance(Type.GetType(objectType.AssemblyQualifiedName.Replace(objectType.Name + ",", kindPrefix + ",")));
            }

            serializer.Populate(jObject.CreateReader(), value);

            return value;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new InvalidOperationException();
        }
    }
}
