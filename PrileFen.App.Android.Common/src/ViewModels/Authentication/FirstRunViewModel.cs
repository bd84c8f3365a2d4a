/*
 * First-run screen state. The initialized flag, tenant and tenant group are plain properties and
 * are not passed through the base class's keyed GetValue or SetValue.
 */
using PrileFen.App.Common.Services.Vod;

namespace PrileFen.App.Android.Common.ViewModels.Authentication
{
    public class FirstRunViewModel : BaseViewModel
    {
        public FirstRunViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle) { }

        #region General

        public bool IsInitialized { get; set; }

        #endregion

        public Tenant? Tenant { get; set; }

        public TenantGroup? TenantGroup { get; set; }
    }
}
