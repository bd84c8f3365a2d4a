/*
 * Primary navigation entry: title, highlight colour and the Target it leads to, which may be any
 * Target subtype.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    internal class PrimaryNavigationItem
    {
        public string Title { get; set; }

        public string HighlightColor { get; set; }

        public Target Target { get; set; }
    }
}
