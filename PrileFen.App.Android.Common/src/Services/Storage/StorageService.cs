/*
 * Keeps key-value settings and credentials in one private Android SharedPreferences file, behind
 * the async IStorageService interface. Every method does its work synchronously and returns a
 * completed task. Values and credentials share one key space, so the same key name used in both
 * refers to a single entry.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Storage;
using Newtonsoft.Json;

namespace PrileFen.App.Android.Common.Services.Storage
{
    public class StorageService : IStorageService
    {
        private readonly ISharedPreferences sharedPreferences;

        public StorageService(Context context)
        {
            // Opened once per instance; every read and write below goes to this file.
            sharedPreferences = context.GetSharedPreferences("storageservice", FileCreationMode.Private);
        }

        /// <summary>
        /// True for any stored entry, whatever its type.
        /// </summary>
        public Task<bool> HasValueAsync(string key)
        {
            return Task.FromResult(sharedPreferences.Contains(key));
        }

        /// <summary>
        /// Throws ServiceException NotFound for a missing key, so callers should check
        /// HasValueAsync first. Any type other than string, int, double or bool is read as JSON
        /// wrapped in a Data object.
        /// </summary>
        public Task<T> GetValueAsync<T>(string key)
        {
            if (!sharedPreferences.Contains(key))
                throw new ServiceException(ServiceExceptionKind.NotFound);

            if (typeof(T) == typeof(string))
                return Task.FromResult((T)Convert.ChangeType(sharedPreferences.GetString(key, null), typeof(T)));

            if (typeof(T) == typeof(int))
                return Task.FromResult((T)Convert.ChangeType(sharedPreferences.GetInt(key, default), typeof(T)));

            // Doubles are kept as floats, so precision is lost: 0.1 comes back as about
            // 0.10000000149.
            if (typeof(T) == typeof(double))
                return Task.FromResult((T)Convert.ChangeType(sharedPreferences.GetFloat(key, default), typeof(T)));

            if (typeof(T) == typeof(bool))
                return Task.FromResult((T)Convert.ChangeType(sharedPreferences.GetBoolean(key, default), typeof(T)));

            // Other types were stored as JSON; a whitespace-only string yields the type's default
            // instead of being parsed.
            var json = sharedPreferences.GetString(key, "{}");

            if (String.IsNullOrWhiteSpace(json))
                return Task.FromResult<T>(default);

            // The JSON has the shape {"Value": ...}; for example, a list holding 1 and 2 is stored
            // as {"Value":[1,2]}.
            return Task.FromResult(JsonConvert.DeserializeObject<Data<T>>(json).Value);
        }

        /// <summary>
        /// Stores the value in the form GetValueAsync reads it back: strings, ints, doubles (as a
        /// float) and bools natively, anything else as JSON wrapped in a Data object.
        /// </summary>
        public Task SetValueAsync<T>(string key, T value)
        {
            var editor = sharedPreferences.Edit();

            if (typeof(T) == typeof(string))
                editor.PutString(key, (string)(object)value);
            else if (typeof(T) == typeof(int))
                editor.PutInt(key, (int)(object)value);
            else if (typeof(T) == typeof(double))
                editor.PutFloat(key, (float)(double)(object)value);
            else if (typeof(T) == typeof(bool))
                editor.PutBoolean(key, (bool)(object)value);
            else
                editor.PutString(key, JsonConvert.SerializeObject(new Data<T> { Value = value }));

            // Commit writes synchronously before the completed task is returned.
            editor.Commit();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Removing a missing key is not an error, and any exception from the editor is swallowed.
        /// </summary>
        public Task ClearValueAsync(string key)
        {
            try
            {
                var editor = sharedPreferences.Edit();
                editor.Remove(key);
                editor.Commit();
            }
            catch
            {
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Same check as HasValueAsync, against the same file.
        /// </summary>
        public Task<bool> HasCredentialsAsync(string key)
        {
            return Task.FromResult(sharedPreferences.Contains(key));
        }

        /// <summary>
        /// Like GetValueAsync for strings: a missing key throws ServiceException NotFound.
        /// </summary>
        public Task<string> GetCredentialsAsync(string key)
        {
            if (!sharedPreferences.Contains(key))
                throw new ServiceException(ServiceExceptionKind.NotFound);

            return Task.FromResult(sharedPreferences.GetString(key, null));
        }

        public Task SetCredentialsAsync(string key, string value)
        {
            try
            {
                var editor = sharedPreferences.Edit();

                // A null, empty or whitespace value deletes the credential instead of storing it,
                // so HasCredentialsAsync then returns false.
                if (String.IsNullOrWhiteSpace(value))
                {
                    editor.Remove(key);
                }
                else
                {
                    editor.PutString(key, value);
                }

                // Failures anywhere in the write are swallowed, so callers get no signal that
                // nothing was saved.
                editor.Commit();
            }
            catch
            {
            }

            return Task.CompletedTask;
        }

        public Task ClearCredentialsAsync(string key)
        {
            try
            {
                var editor = sharedPreferences.Edit();
                editor.Remove(key);
                editor.Commit();
            }
            catch
            {
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Gives every non-primitive value a JSON object root, even for lists or plain numbers.
        /// </summary>
        private class Data<T>
        {
            public T Value { get; set; }
        }
    }
}
