/*
 * Rental entry wrapping the rented Video, which may be any Video subtype.
 */
using PrileFen.App.Common.Services.Vod.Models.Tenant.Videos;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.VideoRentals
{
    internal class VideoRental
    {
        public Video Video { get; set; }
    }
}
