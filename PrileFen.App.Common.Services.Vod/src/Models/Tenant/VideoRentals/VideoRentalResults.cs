/*
 * Set of rentals; TotalCount is nullable and separate from Results, so it need not match them.
 */
using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.VideoRentals
{
    internal class VideoRentalResults
    {
        public IEnumerable<VideoRental> Results { get; set; }
        public int? TotalCount { get; set; }
    }
}
