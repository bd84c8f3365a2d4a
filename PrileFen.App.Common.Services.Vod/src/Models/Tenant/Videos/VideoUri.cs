/*
 * Playback details for one video: MPEG-DASH, HLS and thumbnail addresses, optional progress and
 * intro and credits markers, license server addresses for Widevine, PlayReady and FairPlay plus
 * the FairPlay certificate address, an optional expiry and a video session Id. Each marker is
 * nullable, so a missing intro or credits point stays null.
 */
using System;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Videos
{
    internal class VideoUri
    {
        public string MpegDash { get; set; }
        public string Hls { get; set; }
        public string Thumbnails { get; set; }

        public double? PlaybackProgress { get; set; }

        public double? IntroStart { get; set; }
        public double? IntroEnd { get; set; }

        public double? CreditsStart { get; set; }

        public string WidevineLicenseServerUri { get; set; }
        public string PlayReadyLicenseServerUri { get; set; }
        public string FairPlayLicenseServerUri { get; set; }
        public string FairPlayCertificateUri { get; set; }

        public DateTime? ExpirationDateTime { get; set; }

        public string VideoSessionId { get; set; }
    }
}
