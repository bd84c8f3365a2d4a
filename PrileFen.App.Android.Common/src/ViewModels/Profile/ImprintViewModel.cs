/*
 * Holds the imprint screen's tenant, initialized flag and a nullable Imprint as plain
 * auto-properties; Imprint stays null until something assigns it.
 */
using PrileFen.App.Common.Services.Vod;

namespace PrileFen.App.Android.Common.ViewModels.Profile
{
    public class ImprintViewModel : BaseViewModel
    {
        #region Constructors

        public ImprintViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle)
        {
        }

        #endregion

        #region Properties

        public bool IsInitialized { get; set; }

        public Tenant? Tenant { get; set; }

        public Imprint? Imprint { get; set; }

        #endregion
    }
}
