/*
 * Holds the state of a main page screen. IdOrUriId and IsCustomBackNavigation go through the base
 * class's GetValue and SetValue under their property names; the rest are auto-properties.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using AndroidX.Lifecycle;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Pages;

namespace PrileFen.App.Android.Common.ViewModels.Main;

public class PageViewModel(SavedStateHandle savedStateHandle) : BaseViewModel(savedStateHandle)
{
    public string IdOrUriId
    {
        get => GetValue<string>(nameof(IdOrUriId));
        set => SetValue(nameof(IdOrUriId), value);
    }

    public Page Page { get; set; }

    public Tenant Tenant { get; set; }

    /// <summary>
    /// Starts as an empty LazyList from a collection expression, and Navigation below starts as an
    /// empty list, so neither is null before loading.
    /// </summary>
    public LazyList<PagePart> PageParts { get; set; } = [];

    public DateTime? LastInitializedDateTime { get; set; }

    public IEnumerable<PrimaryNavigationItem> Navigation { get; set; } = new List<PrimaryNavigationItem>();

    public bool IsCustomBackNavigation
    {
        get => GetValue<bool>(nameof(IsCustomBackNavigation));
        set => SetValue(nameof(IsCustomBackNavigation), value);
    }

    public IDictionary<int, IParcelable> SavedInnerLayoutManagerStates { get; set; } = new Dictionary<int, IParcelable>();
}
