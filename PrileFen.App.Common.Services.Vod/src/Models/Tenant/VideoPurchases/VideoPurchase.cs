/*
 * Purchase entry wrapping the purchased Video, which may be any Video subtype.
 */
using PrileFen.App.Common.Services.Vod.Models.Tenant.Videos;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.VideoPurchases
{
    internal class VideoPurchase
    {
        public Video Video { get; set; }
    }
}
