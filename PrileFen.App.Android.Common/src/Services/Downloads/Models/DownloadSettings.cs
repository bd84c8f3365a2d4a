/*
 * Plain record of three download settings: external storage use, cellular downloads on or off, and
 * a maximum video bitrate.
 */
namespace PrileFen.App.Android.Common.Services.Downloads.Models
{
    internal class DownloadSettings
    {
        public bool IsExternalStorageUsed { get; set; }
        public bool AreCellularDownloadsEnabled { get; set; }
        public int MaximumVideoBitrate { get; set; }
    }
}
