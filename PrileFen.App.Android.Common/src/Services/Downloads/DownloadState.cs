namespace PrileFen.App.Android.Common.Services.Downloads;

/// <summary>
/// The state of a download
/// </summary>
public enum DownloadState
{
    /// <summary>
    /// The download is in progress
    /// </summary>
    Downloading,

    /// <summary>
    /// The download is paused
    /// </summary>
    Paused,

    /// <summary>
    /// The download has finished
    /// </summary>
    Downloaded,

    /// <summary>
    /// An error occured during the download
    /// </summary>
    Failed
}
