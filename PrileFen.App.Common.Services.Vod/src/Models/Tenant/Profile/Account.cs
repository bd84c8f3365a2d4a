/*
 * Account wrapper whose single member, Local, holds the local account details.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Profile
{
    internal class Account
    {
        public LocalAccount Local { get; set; }
    }
}
