/*
 * Plain record of one download's details: whether it is on external storage, the content item id,
 * display texts, runtime, an optional expiry time, whether a thumbnail exists, and a license
 * string.
 */
using System;

namespace PrileFen.App.Android.Common.Services.Downloads.Models
{
    internal class DownloadMetadata
    {
        public bool IsExternal { get; set; }

        public string ContentItemId { get; set; }
        public string Title { get; set; }
        public int Runtime { get; set; }
        public string IndicatorTitle { get; set; }
        public string IndicatorSubtitle { get; set; }
        public string Summary { get; set; }
        public DateTime? ExpirationDateTime { get; set; }
        public bool HasThumbnail { get; set; }
        public string License { get; set; }
    }
}
