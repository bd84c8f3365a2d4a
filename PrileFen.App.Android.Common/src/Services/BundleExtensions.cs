/*
 * Stores and reads typed values in an Android Bundle under a string key. Strings, ints, doubles
 * and bools use the bundle's native getters and setters, and enums are stored as ints. Every other
 * type is wrapped in Data and written as a JSON string with Newtonsoft.Json. GetValue picks its
 * getter from T alone, so it must be asked for the same type SetValue was called with.
 */
using Android.OS;

namespace PrileFen.App.Android.Common.Services
{
    public static class BundleExtensions
    {
        #region Data

        /// <summary>
        /// One settings instance serves both directions, so writing and reading see the same set of
        /// properties.
        /// </summary>
        static readonly Newtonsoft.Json.JsonSerializerSettings JsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings
        {
            ContractResolver = new InternalContractResolver()
        };

        class InternalContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            /// <summary>
            /// Returns every public and non-public instance property and marks each readable and
            /// writable. That way properties with non-public accessors also take part in the JSON.
            /// </summary>
            protected override IList<Newtonsoft.Json.Serialization.JsonProperty> CreateProperties(Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
            {
                // include also private members as public members
                return type.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).Select(p =>
                {
                    var jsonProperty = CreateProperty(p, memberSerialization);
                    jsonProperty.Readable = true;
                    jsonProperty.Writable = true;
                    return jsonProperty;
                }).ToList();
            }
        }

        /// <summary>
        /// Gives any T, including null or a collection, the same object shape with a single Value
        /// property on write and on read.
        /// </summary>
        private class Data<T>
        {
            public T? Value { get; set; }
        }

        #endregion

        #region Public methods

        public static T GetValue<T>(this Bundle bundle, string key)
        {
            return GetValue<T>(bundle, key, default);
        }

        public static T GetValue<T>(this Bundle bundle, string key, T defaultValue)
        {
            // Only a missing key yields defaultValue. The one-argument overload passes default(T),
            // for example false for bool or null for a reference type.
            if (!bundle.ContainsKey(key)) return defaultValue;
            if (typeof(T) == typeof(string)) return (T)Convert.ChangeType(bundle.GetString(key), typeof(T));
            if (typeof(T) == typeof(int)) return (T)Convert.ChangeType(bundle.GetInt(key), typeof(T));
            if (typeof(T) == typeof(double)) return (T)Convert.ChangeType(bundle.GetDouble(key), typeof(T));
            if (typeof(T) == typeof(bool)) return (T)Convert.ChangeType(bundle.GetBoolean(key), typeof(T));
            // SetValue writes an enum as its int value, which is read back here and cast to T.
            if (typeof(T).IsEnum) return (T)Convert.ChangeType(bundle.GetInt(key), typeof(int));

            // Any other type was written as JSON of Data<T>, so the stored string is parsed into
            // that wrapper and its Value is returned.
            var value = Newtonsoft.Json.JsonConvert.DeserializeObject<Data<T>>((string)bundle.GetString(key), JsonSerializerSettings).Value;

            return value;
        }

        /// <summary>
        /// Writes the value in the form GetValue reads it back: strings, ints, doubles, bools and
        /// enums natively, anything else as a JSON string of Data.
        /// </summary>
        public static void SetValue<T>(this Bundle bundle, string key, T value)
        {
            if (typeof(T) == typeof(string)) bundle.PutString(key, (string)(object)value);
            else if (typeof(T) == typeof(int)) bundle.PutInt(key, (int)(object)value);
            else if (typeof(T) == typeof(double)) bundle.PutDouble(key, (double)(object)value);
            else if (typeof(T) == typeof(bool)) bundle.PutBoolean(key, (bool)(object)value);
            else if (typeof(T).IsEnum) bundle.PutInt(key, Convert.ToInt32(value));
            else bundle.PutString(key, Newtonsoft.Json.JsonConvert.SerializeObject(new Data<T> { Value = value }, JsonSerializerSettings));
        }

        #endregion
    }
}
