/*
 * Async key-value storage contract, with separate operations for plain values and for credential
 * strings, each able to check, read, write and clear.
 */
using System.Threading.Tasks;

namespace PrileFen.App.Common.Services.Storage
{
    public interface IStorageService
    {
        Task<bool> HasValueAsync(string key);

        Task<T> GetValueAsync<T>(string key);

        Task SetValueAsync<T>(string key, T value);

        Task ClearValueAsync(string key);

        Task<bool> HasCredentialsAsync(string key);

        Task<string> GetCredentialsAsync(string key);

        Task SetCredentialsAsync(string key, string value);

        Task ClearCredentialsAsync(string key);
    }
}
