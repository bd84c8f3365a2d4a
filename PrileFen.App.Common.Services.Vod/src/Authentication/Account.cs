/*
 * Exposes an account's local part, which only this assembly can set.
 */
using System.Net.Http;
using System.Net.Http.Headers;

namespace PrileFen.App.Common.Services.Vod.Authentication
{
    public class Account
    {
        public LocalAccount Local { get; internal set; }
    }
}
