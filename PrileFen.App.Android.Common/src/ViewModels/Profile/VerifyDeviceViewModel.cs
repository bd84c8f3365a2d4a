/*
 * Holds the device verification screen's tenant, an initialized flag and a nullable user code
 * string, all as plain auto-properties that live only on this instance.
 */
using PrileFen.App.Common.Services.Vod;

namespace PrileFen.App.Android.Common.ViewModels.Profile
{
    public class VerifyDeviceViewModel : BaseViewModel
    {
        #region Constructors

        public VerifyDeviceViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle)
        {
        }

        #endregion

        #region Properties

        public bool IsInitialized { get; set; }

        public Tenant? Tenant { get; set; }

        public string? UserCode { get; set; }

        #endregion
    }
}
