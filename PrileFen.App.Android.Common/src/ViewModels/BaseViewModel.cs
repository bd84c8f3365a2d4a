using AndroidX.Lifecycle;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace PrileFen.App.Android.Common.ViewModels
{
    public abstract partial class BaseViewModel : ViewModel
    {
        #region Constructor

        public BaseViewModel(SavedStateHandle savedStateHandle)
        {
            this.savedStateHandle = savedStateHandle;
        }

        #endregion
        #region Functions

        /// <summary>
        /// Without a key, the calling property's name is the key.
        /// </summary>
        protected T GetValue<T>([CallerMemberName] string key = "")
        {
            return GetValue(key, default(T));
        }

        protected T GetValue<T>(T defaultValue, [CallerMemberName] string key = "")
        {
            return GetValue(key, defaultValue);
        }

        protected T GetValue<T>(string key, T defaultValue)
        {
            // Missing keys and stored nulls both give the default, so a default can't be told
            // apart from a saved null.
            if (!savedStateHandle.Contains(key))
                return defaultValue;

            var result = savedStateHandle.Get(key);

            if (result is null)
                return defaultValue;

            if (typeof(T) == typeof(string))
                return (T)Convert.ChangeType(result.ToString(), typeof(T));

            // Only a Java Integer is accepted here; any other boxed number makes the cast null and
            // the call throws.
            if (typeof(T) == typeof(int))
                return (T)Convert.ChangeType((result as Java.Lang.Integer).IntValue(), typeof(T));

            if (typeof(T) == typeof(double))
                return (T)Convert.ChangeType((result as Java.Lang.Number).DoubleValue(), typeof(T));

            if (typeof(T) == typeof(bool))
                return (T)Convert.ChangeType((result as Java.Lang.Boolean).BooleanValue(), typeof(T));

            // Enums come back from their int value, so the saved entry must be a Java Integer.
            if (typeof(T).IsEnum)
                return (T)Convert.ChangeType((result as Java.Lang.Integer).IntValue(), typeof(int));

            // Anything that is not a string, number, bool or enum is read as JSON wrapped in a
            // Data<T> envelope under "Value", so the stored text must have that shape.
            return JsonConvert.DeserializeObject<Data<T>>(result.ToString(), JsonSerializerSettings).Value;
        }

        /// <summary>
        /// Saves the value in the form GetValue reads it back: strings, numbers, bools and enums as
        /// Java values, anything else as JSON wrapped in a Data envelope.
        /// </summary>
        protected void SetValue<T>(string key, T value)
        {
            StoreValue(key, value);
        }

        private void StoreValue<T>(string key, T value)
        {
            if (value is null)
                savedStateHandle.Set(key, null);
            else if (typeof(T) == typeof(string))
                savedStateHandle.Set(key, new Java.Lang.String((string)(object)value));
            else if (typeof(T) == typeof(int))
                savedStateHandle.Set(key, new Java.Lang.Integer((int)(object)value));
            else if (typeof(T) == typeof(double))
                savedStateHandle.Set(key, new Java.Lang.Double((double)(object)value));
            else if (typeof(T) == typeof(bool))
                savedStateHandle.Set(key, new Java.Lang.Boolean((bool)(object)value));
            else if (typeof(T).IsEnum)
                savedStateHandle.Set(key, new Java.Lang.Integer(Convert.ToInt32(value)));
            else
                savedStateHandle.Set(key, new Java.Lang.String(JsonConvert.SerializeObject(new Data<T> { Value = value }, JsonSerializerSettings)));
        }

        /// <summary>
        /// Keeps a string under a key; being non-generic, it is the one a key and a string value
        /// call, not the key-less overload.
        /// </summary>
        protected void SetValue(string key, string value)
        {
            StoreValue(key, value);
        }

        /// <summary>
        /// Without a key, the calling property's name is the key.
        /// </summary>
        protected void SetValue<T>(T value, [CallerMemberName] string key = "")
        {
            StoreValue(key, value);
        }

        public void LoadBundle(global::Android.OS.Bundle bundle)
        {
            if (bundle is null)
                return; // No Arguments available

            var dataSource = bundle;

            // Every argument is copied over whatever is already saved under the same key, so
            // arguments win over restored state.
            foreach (string key in dataSource.KeySet())
            {
                savedStateHandle.Set(key, dataSource.Get(key));
            }
        }

        #endregion
        #region Properties

        public string InstanceId
        {
            get
            {
                // The first read creates a GUID and saves it, so later reads and reads after a
                // process restart return the same id.
                if (savedStateHandle.Contains(nameof(InstanceId)))
                    return GetValue<string>(nameof(InstanceId));

                var result = Guid.NewGuid().ToString();
                SetValue(nameof(InstanceId), result);
                
                return result;
            }
        }

        #endregion
        #region Fields

        private readonly SavedStateHandle savedStateHandle;

        #endregion
        #region Json Serializer Configuration

        class Data<T>
        {
            public T Value { get; set; } = default!;
        }

        class InternalContractResolver : DefaultContractResolver
        {
            /// <summary>
            /// Public and non-public instance properties are all serialized, each forced readable
            /// and, where it has a setter, writable, so private setters still round-trip through
            /// JSON.
            /// </summary>
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                return [.. type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Select((p) =>
                {
                    var result = CreateProperty(p, memberSerialization);
                    result.Readable = true;
                    result.Writable = p.CanWrite;

                    return result;
                })];
            }
        }

        private readonly static JsonSerializerSettings JsonSerializerSettings = new()
        {
            ContractResolver = new InternalContractResolver()
        };

        #endregion
    }
}
