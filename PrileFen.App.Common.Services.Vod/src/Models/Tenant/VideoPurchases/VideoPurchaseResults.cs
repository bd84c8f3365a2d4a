/*
 * Set of purchases; TotalCount is nullable and separate from Results, so it need not match them.
 */
using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.VideoPurchases
{
    internal class VideoPurchaseResults
    {
        public IEnumerable<VideoPurchase> Results { get; set; }
        public int? TotalCount { get; set; }
    }
}
