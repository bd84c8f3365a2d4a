/*
 * Set of watchlist items with the watchlist's PublicId; TotalCount is nullable and separate from
 * Results, so it need not match them.
 */
using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Watchlist
{
    internal class WatchlistResults
    {
        public string PublicId { get; set; }

        public IEnumerable<WatchlistItem> Results { get; set; }
        public int? TotalCount { get; set; }
    }
}
