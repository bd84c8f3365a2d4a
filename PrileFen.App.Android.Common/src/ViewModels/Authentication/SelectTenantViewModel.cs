/*
 * Tenant selection state. ListenerInstanceId goes through the base class's keyed GetValue and
 * SetValue. The initialized flag, tenant group, fetched tenants and search text are plain
 * properties. Tenants starts as an empty list, so it is not null after construction.
 */
using PrileFen.App.Common.Services.Vod;

namespace PrileFen.App.Android.Common.ViewModels.Authentication
{
    public class SelectTenantViewModel : BaseViewModel
    {
        public SelectTenantViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle) { }

        #region Navigation

        public string? ListenerInstanceId
        {
            get => GetValue<string>(nameof(ListenerInstanceId));
            set => SetValue(nameof(ListenerInstanceId), value);
        }

        #endregion

        #region General

        public bool IsInitialized { get; set; }

        public TenantGroup? TenantGroup { get; set; }

        // tenants is the full list of fetched tenants
        public IEnumerable<Tenant> Tenants { get; set; } = new List<Tenant>();

        public string? Search { get; set; }

        #endregion      
    }
}
