using PrileFen.App.Android.Common.Services.Downloads;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.VideoPurchases;
using PrileFen.App.Common.Services.Vod.VideoRentals;
using PrileFen.App.Common.Services.Vod.Watchlist;

namespace PrileFen.App.Android.Common.ViewModels.Profile
{
    public class AppSettingsViewModel : BaseViewModel
    {
        #region Constructors

        public AppSettingsViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle)
        {
        }

        #endregion

        #region Properties

        public bool IsInitialized { get; set; }

        public Tenant? Tenant { get; set; }

        /// <summary>
        /// Sort orders start at the ones the lists use when none is stored. They are plain
        /// properties, so a recreated instance begins with these defaults again.
        /// </summary>
        public WatchlistSortOrder WatchlistSortOrder { get; set; } = WatchlistSortOrder.Title;

        public VideoPurchaseSortOrder VideoPurchaseSortOrder { get; set; } = VideoPurchaseSortOrder.PurchaseDate;

        public VideoRentalSortOrder VideoRentalSortOrder { get; set; } = VideoRentalSortOrder.RentalDate;

        /// <summary>
        /// Expired rentals are included unless this is set to false.
        /// </summary>
        public bool IncludeExpiredRentals { get; set; } = true;

        public DownloadSettings DownloadSettings { get; set; }

        public DownloadSettingsUpdate DownloadSettingsUpdate { get; set; }

        #endregion
    }
}
