/*
 * Reports the current download settings through assembly-only setters, pairing the cellular and
 * external storage options with flags for whether each can be used, plus free storage sizes.
 */
namespace PrileFen.App.Android.Common.Services.Downloads;

public class DownloadSettings
{
    public bool CanEnableCellularDownloads { get; internal set; }

    public bool AreCellularDownloadsEnabled { get; internal set; }

    public bool CanUseExternalStorage { get; internal set; }

    public bool IsExternalStorageUsed { get; internal set; }

    public long FreeInternalStorage { get; internal set; }

    public long? FreeExternalStorage { get; internal set; }

    public VideoQuality VideoQuality { get; internal set; }
}
