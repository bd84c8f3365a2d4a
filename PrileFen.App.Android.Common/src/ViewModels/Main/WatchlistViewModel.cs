/*
 * Holds a watchlist of content items, which starts empty, together with its tenant, last
 * initialization time and selection mode state.
 */
using System;
using System.Collections.Generic;
using AndroidX.Lifecycle;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Vod;

namespace PrileFen.App.Android.Common.ViewModels.Main;

public class WatchlistViewModel(SavedStateHandle savedStateHandle) : BaseViewModel(savedStateHandle)
{
    public LazyList<IContentItem> Watchlist { get; set; } = [];

    public DateTime? LastInitializedDateTime { get; set; }

    public Tenant Tenant { get; set; }

    public bool IsSelecting { get; set; }

    /// <summary>
    /// Unlike Watchlist, this has no initializer, so it is null until assigned.
    /// </summary>
    public List<IContentItem> SelectedItems { get; set; }
}
