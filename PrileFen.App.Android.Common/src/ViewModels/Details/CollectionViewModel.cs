/*
 * Holds the state of a collection details screen. IdOrUriId is read and written through the base
 * class's GetValue and SetValue under its own property name, while the other members are plain
 * auto-properties.
 */
using AndroidX.Lifecycle;
using Android.OS;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Collections;

namespace PrileFen.App.Android.Common.ViewModels.Details;

public class CollectionViewModel(SavedStateHandle savedStateHandle) : BaseViewModel(savedStateHandle)
{
    public string IdOrUriId
    {
        get => GetValue<string>(nameof(IdOrUriId));
        set => SetValue(nameof(IdOrUriId), value);
    }

    public bool IsInitialized { get; set; }

    public Tenant Tenant { get; set; }

    public Collection Collection { get; set; }

    public bool IsOnWatchlist { get; set; }

    public IParcelable SavedInnerLayoutManagerState { get; set; }
}
