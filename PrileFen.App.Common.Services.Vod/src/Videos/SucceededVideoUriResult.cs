using System;

namespace PrileFen.App.Common.Services.Vod.Videos
{
    /// <summary>
    /// MpegDashUri:
    /// The URI of an MPEG-DASH manifest file.
    /// null if unavailable.
    /// 
    /// HlsUri:
    /// The URI of an HLS master playlist.
    /// null if unavailable.
    /// </summary>
    public class SucceededVideoUriResult : VideoUriResult
    {
        /// <summary>
        /// A successful result may carry a DASH manifest, an HLS playlist or both, and each of them
        /// can be null.
        /// </summary>
        public string MpegDashUri { get; internal set; }
        public string HlsUri { get; internal set; }
        public string ThumbnailsUri { get; internal set; }
        /// <summary>
        /// PlaybackProgress here comes back with the stream, apart from the copy kept on Video.
        /// </summary>
        public double? PlaybackProgress { get; internal set; }
        public TimeSpan? IntroStart { get; internal set; }
        public TimeSpan? IntroEnd { get; internal set; }
        public TimeSpan? CreditsStart { get; internal set; }
        /// <summary>
        /// Each DRM system has its own licence address, and FairPlay also needs a certificate
        /// address.
        /// </summary>
        public string WidevineLicenseServerUri { get; internal set; }
        public string PlayReadyLicenseServerUri { get; internal set; }
        public string FairPlayLicenseServerUri { get; internal set; }
        public string FairPlayCertificateUri { get; internal set; }

        /// <summary>
        /// Gets or sets the point in time at which the VideoUriResult expires.
        /// </summary>
        public DateTime? ExpirationDateTime { get; set; }
        public string VideoSessionId { get; internal set; }
        public string PlayerKind { get; internal set; }
    }
}
