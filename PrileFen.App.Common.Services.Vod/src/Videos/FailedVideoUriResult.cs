namespace PrileFen.App.Common.Services.Vod.Videos
{
    /// <summary>
    /// Describes the reason for the failure to provide a VideoUriResult.
    /// </summary>
    public class FailedVideoUriResult : VideoUriResult
    {
        /// <summary>
        /// Gets the reason for the failure to provide a VideoUriResult.
        /// </summary>
        public FailedVideoUriResultReason Reason { get; internal set; }
    }
}
