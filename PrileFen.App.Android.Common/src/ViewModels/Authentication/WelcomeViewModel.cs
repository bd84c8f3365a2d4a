/*
 * Welcome screen state: an initialized flag, a tenant and a tenant group. None of them go through
 * the base class's keyed GetValue or SetValue.
 */
using PrileFen.App.Common.Services.Vod;

namespace PrileFen.App.Android.Common.ViewModels.Authentication
{
    public class WelcomeViewModel : BaseViewModel
    {
        public WelcomeViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle) { }             

        #region General

        public bool IsInitialized { get; set; }

        #endregion

        public Tenant? Tenant { get; set; }

        public TenantGroup? TenantGroup { get; set; }
    }
}
