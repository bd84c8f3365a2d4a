using System.Net.Http;
using System.Net.Http.Headers;
using MSC = PrileFen.App.Common.Services.Vod.Models.Tenant.Subscriptions;
using User = PrileFen.App.Common.Services.Vod.Models.Tenant.Users.User;

namespace PrileFen.App.Common.Services.Vod.Authentication
{
    /// <summary>
    /// Wraps the local account; the setter is internal so callers only read it.
    /// </summary>
    public class Account
    {
        public LocalAccount Local { get; internal set; }
    }
}
