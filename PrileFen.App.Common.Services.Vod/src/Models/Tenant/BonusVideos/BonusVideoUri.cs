/*
 * Stream URIs for a bonus video: MPEG-DASH, HLS and a thumbnails URI.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.BonusVideos
{
    class BonusVideoUri
    {
        public string MpegDash { get; set; }

        public string Hls { get; set; }

        public string Thumbnails { get; set; }
    }
}
