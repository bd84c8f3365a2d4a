/*
 * Holds the downloads screen's tenant and an initialized flag as plain auto-properties; neither
 * goes through GetValue or SetValue, so both live only on this instance.
 */
using PrileFen.App.Common.Services.Vod;

namespace PrileFen.App.Android.Common.ViewModels.Main
{
    public class DownloadsViewModel : BaseViewModel
    {
        #region Constructors

        public DownloadsViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle)
        {
        }

        #endregion

        #region Properties

        public bool IsInitialized { get; set; }

        public Tenant? Tenant { get; set; }

        #endregion
    }
}
