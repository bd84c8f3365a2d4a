/*
 * Holds the search screen's tenant, result, result parts, filter, search text and saved inner
 * layout manager states, all as plain auto-properties that bypass the base class's GetValue and
 * SetValue.
 */
using System.Collections.Generic;
using Android.OS;
using AndroidX.Lifecycle;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Pages;
using PrileFen.App.Common.Services.Vod.Search;

namespace PrileFen.App.Android.Common.ViewModels.Main;

public class SearchViewModel(SavedStateHandle savedStateHandle) : BaseViewModel(savedStateHandle)
{
    public Tenant Tenant { get; set; }

    public bool IsInitialized { get; set; }

    public SearchResult SearchResult { get; set; }

    /// <summary>
    /// Both collections start empty rather than null.
    /// </summary>
    public IEnumerable<SearchResultPart> SearchResultParts { get; set; } = new List<SearchResultPart>();

    public IDictionary<int, IParcelable> SavedInnerLayoutManagerStates { get; set; } = new Dictionary<int, IParcelable>();

    public ContentFilter Filter { get; set; }

    public string Search { get; set; }
}
