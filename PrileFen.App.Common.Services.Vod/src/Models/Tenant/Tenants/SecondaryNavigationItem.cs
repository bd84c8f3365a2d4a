/*
 * Secondary navigation entry: a title and its Target, without a highlight colour.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    internal class SecondaryNavigationItem
    {
        public string Title { get; set; }
        public Target Target { get; set; }
    }
}
