namespace PrileFen.App.Android.Common.Services.Downloads;

/// <summary>
/// The quality of a video
/// </summary>
public enum VideoQuality
{
    /// <summary>
    /// The video is in low quality
    /// </summary>
    Low = 1499,

    /// <summary>
    /// The video is in mid quality
    /// </summary>
    Medium = 2499,

    /// <summary>
    /// The video is in high quality
    /// </summary>
    High = 9999
}
