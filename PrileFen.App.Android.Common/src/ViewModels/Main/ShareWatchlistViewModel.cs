/*
 * Holds the tenant, an initialized flag and a public URI for sharing a watchlist, all as plain
 * auto-properties.
 */
using AndroidX.Lifecycle;
using PrileFen.App.Common.Services.Vod;

namespace PrileFen.App.Android.Common.ViewModels.Main;

public class ShareWatchlistViewModel(SavedStateHandle savedStateHandle) : BaseViewModel(savedStateHandle)
{
    public Tenant Tenant { get; set; }

    public bool IsInitialized { get; set; }

    public string PublicUri { get; set; }
}
