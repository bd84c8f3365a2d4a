/*
 * Holds the main screen's state: two preferred menu indexes kept through GetValue and SetValue,
 * plus plain flags, the tenant and the primary navigation list, which starts as an empty list.
 */
using PrileFen.App.Common.Services.Vod;

namespace PrileFen.App.Android.Common.ViewModels.Main
{
    public class MainViewModel : BaseViewModel
    {
        #region Constructors

        public MainViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle)
        {
        }

        #endregion

        #region Properties

        public bool HasEvaluatedIntent { get; set; }

        public bool IsInitialized { get; set; }

        public Tenant? Tenant { get; set; }

        /// <summary>
        /// -1 is handed to GetValue here; as list indexes start at 0, it cannot match a real menu
        /// item.
        /// </summary>
        public int PreferredHomeMenuItemIndex
        {
            get => GetValue(-1);
            set => SetValue(value);
        }

        public int PreferredLibraryMenuItemIndex
        {
            get => GetValue(-1);
            set => SetValue(value);
        }

        public IEnumerable<PrimaryNavigationItem> Navigation { get; set; } = new List<PrimaryNavigationItem>();

        public bool SwitchToDownloads { get; set; }

        #endregion
    }
}
