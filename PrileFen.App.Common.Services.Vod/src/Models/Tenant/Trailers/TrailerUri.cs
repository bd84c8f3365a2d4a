/*
 * Trailer stream addresses for MPEG-DASH and HLS, plus an address for thumbnails.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Trailers
{
    internal class TrailerUri
    {
        public string MpegDash { get; set; }
        public string Hls { get; set; }
        public string Thumbnails { get; set; }
    }
}
