/*
 * Carries the three settings a caller may change, each publicly settable and named as in
 * DownloadSettings.
 */
namespace PrileFen.App.Android.Common.Services.Downloads;

public class DownloadSettingsUpdate
{
    public bool AreCellularDownloadsEnabled { get; set; }

    public bool IsExternalStorageUsed { get; set; }

    public VideoQuality VideoQuality { get; set; }
}
