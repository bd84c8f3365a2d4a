namespace PrileFen.App.Common.Services.Vod.Videos
{
    /// <summary>
    /// Reasons a video link request can fail: an invalid PIN or a need to sign in again.
    /// </summary>
    public enum FailedVideoUriResultReason
    {
        PinInvalid,
        ReauthenticationNeeded
    }
}
