/*
 * Runs a search screen whose toolbar search field shows suggestions while the user types.
 * Submitting a query searches for it, while a blank query loads a browse result whose available
 * filters become a row of buttons above the results. Each result part is one row of a vertical
 * list, drawn as a horizontal list of avatars or thumbnails through a per-row inner adapter kept
 * in innerAdapters. Loads run on Task.Run, store their outcome on the view model and post UI
 * changes back to the view, each guarded by IsResumed. A shared counter drops overtaken results,
 * and a changed filter comes back as a fragment result that starts a filtered reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.CursorAdapter.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation;
using AndroidX.RecyclerView.Widget;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Main;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Categories;
using PrileFen.App.Common.Services.Vod.Collections;
using PrileFen.App.Common.Services.Vod.Geography;
using PrileFen.App.Common.Services.Vod.Genres;
using PrileFen.App.Common.Services.Vod.Pages;
using PrileFen.App.Common.Services.Vod.Persons;
using PrileFen.App.Common.Services.Vod.Search;
using PrileFen.App.Common.Services.Vod.Seasons;
using PrileFen.App.Common.Services.Vod.Series;
using PrileFen.App.Common.Services.Vod.Videos;
using Google.Android.Material.AppBar;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Button;
using Google.Android.Material.Dialog;
using AndroidX.Core.View;
using Fragment = AndroidX.Fragment.App.Fragment;
using SearchView = AndroidX.AppCompat.Widget.SearchView;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using SimpleCursorAdapter = AndroidX.CursorAdapter.Widget.SimpleCursorAdapter;
using CursorAdapter = AndroidX.CursorAdapter.Widget.CursorAdapter;
using Navigation = AndroidX.Navigation.Navigation;

namespace PrileFen.App.Android.Common.Fragments.Main;

/// <summary>
/// Acts as its own listener for the search item's expand and collapse, and for fragment results
/// keyed on the view model's instance id.
/// </summary>
public class SearchFragment : Fragment, IMenuItemOnActionExpandListener, IFragmentResultListener
{
  private VodService vodService;
  private LocalizationService localizationService;
  private ImagingService imagingService;
  private NavigationService navigationService;
  private MaterialToolbar toolbar;
  private IMenuItem searchMenuItem;
  private SearchView searchView;
  private LoadingView loadingView;
  private LinearLayout serviceUnavailableLinearLayout;
  private TextView serviceUnavailableTextView;
  private MaterialButton serviceUnavailableButton;
  private TextView emptyTextView;
  private RecyclerView recyclerView;
  private RecyclerView.RecycledViewPool recycledViewPool;
  private RecyclerViewAdapter adapter;
  /// <summary>
  /// Maps an outer list position to the adapter of the horizontal list bound there.
  /// BindSearchResultPart adds entries and UnbindSearchResultPart removes them, so only rows that
  /// are currently bound have one. When the filter row exists it takes position 0, which is why
  /// every lookup for a result part adds one to the part's index.
  /// </summary>
  private IDictionary<int, RecyclerViewAdapter> innerAdapters = new Dictionary<int, RecyclerViewAdapter>();
  private SimpleCursorAdapter suggestionsCursorAdapter;
  private int horizontalFragmentPadding;
  private int verticalRowPadding;
  /// <summary>
  /// Holds the query, the loaded parts, the filter, the tenant and the saved scroll states.
  /// OnCreateView and OnResume rebuild the screen from it rather than from fields.
  /// </summary>
  private SearchViewModel viewModel;
  /// <summary>
  /// Filter buttons to show in the row at position 0, in display order, as chosen by LoadFilters.
  /// Null means there is no filter row, so outer position p maps directly to part p.
  /// </summary>
  private IEnumerable<Filter> filters;
  /// <summary>
  /// Counts the searches and filter runs started, so a result overtaken by a later one is dropped.
  /// </summary>
  private int loadCount;

  /// <summary>
  /// Identifies each filter button; the order on screen is set by LoadFilters, not by this
  /// declaration.
  /// </summary>
  private enum Filter
  {
    Type,
    Category,
    Genre,
    AudioLanguage,
    AudioDescriptionLanguage,
    SubtitleLanguage,
    ClosedCaptionLanguage,
    AgeRecommendation,
    MinimumAgeRating,
    MaximumAgeRating,
    ProductionCountry,
    Date,
  }

  /// <summary>
  /// Returns the button text for a filter from localization keys. The age recommendation button
  /// instead uses the tenant's AgeRecommendationProvider text, so viewModel.Tenant must be loaded
  /// before any filter button is bound. SearchAsync sets it before LoadFilters can produce a
  /// non-null list.
  /// </summary>
  private string GetFilterLabel(
    Filter filter
  )
  {
    switch (filter)
    {
      case Filter.Type:
        return this.localizationService.Get("Views:Search:TypeLabel");
      case Filter.Category:
        return this.localizationService.Get("Views:Search:CategoryLabel");
      case Filter.Genre:
        return this.localizationService.Get("Views:Search:GenreLabel");
      case Filter.AudioLanguage:
        return this.localizationService.Get("Views:Search:AudioLanguageLabel");
      case Filter.AudioDescriptionLanguage:
        return this.localizationService.Get("Views:Search:AudioDescriptionLanguageLabel");
      case Filter.SubtitleLanguage:
        return this.localizationService.Get("Views:Search:SubtitleLanguageLabel");
      case Filter.ClosedCaptionLanguage:
        return this.localizationService.Get("Views:Search:ClosedCaptionLanguageLabel");
      case Filter.MinimumAgeRating:
        return this.localizationService.Get("Views:Search:MinimumAgeRatingLabel");
      case Filter.MaximumAgeRating:
        return this.localizationService.Get("Views:Search:MaximumAgeRatingLabel");
      case Filter.ProductionCountry:
        return this.localizationService.Get("Views:Search:ProductionCountryLabel");
      case Filter.Date:
        return this.localizationService.Get("Views:Search:DateLabel");
      case Filter.AgeRecommendation:
        return this.viewModel.Tenant.AgeRecommendationProvider;
      default:
        throw new NotSupportedException("Filter not supported.");
    }
  }

  /// <summary>
  /// Adds the item, or for an episode or season its series, to the watchlist through the matching
  /// service call, then records the new state on the item and refreshes its card. The caller has
  /// already set IsChangingState to true and redrawn the card with its loading overlay, and both
  /// paths here clear that flag. On failure IsOnWatchlist is left unchanged, so the card returns to
  /// its earlier state.
  /// </summary>
  private async Task AddToWatchlistAsync(SearchResultPart searchResultPart, IContentItem contentItem)
  {
    try
    {
      if (contentItem is Movie)
        await this.vodService.Watchlist.AddMovieToWatchlistAsync(contentItem.Id);
      // Episodes and seasons resolve to their series, so the whole series is added rather than the
      // single episode or season.
      if (contentItem is Episode episode)
        await this.vodService.Watchlist.AddSeriesToWatchlistAsync(episode.Season.Series.Id);
      if (contentItem is Season season)
        await this.vodService.Watchlist.AddSeriesToWatchlistAsync(season.Series.Id);
      if (contentItem is Series series1)
        await this.vodService.Watchlist.AddSeriesToWatchlistAsync(series1.Id);
      if (contentItem is Collection collection)
        await this.vodService.Watchlist.AddCollectionToWatchlistAsync(collection.Id);
      // These fields are set on the worker thread before the refresh is posted, so the posted
      // callback and any rebind in between already see the final state.
      contentItem.IsOnWatchlist = true;
      contentItem.IsChangingState = false;
      this.View?.Post((Action) (() =>
      {
        if (!this.IsResumed)
          return;
        var partIndex = this.viewModel.SearchResultParts.ToList().IndexOf(searchResultPart);
        var itemIndex = searchResultPart.ContentItems.ToList().IndexOf(contentItem);
        // Both indexes are looked up again when the callback runs, because a newer load may have
        // replaced the parts. If the part or the item is gone, or its row is not bound now, there
        // is nothing to refresh. Example: with a filter row, part index 2 lives at outer position
        // 3.
        if (partIndex < 0 || itemIndex < 0 || !this.innerAdapters.TryGetValue(partIndex + (this.filters != null ? 1 : 0), out var innerAdapter))
          return;
        // Passes the part's item count and a range whose start and end are both the item's index,
        // covering just this card.
        innerAdapter.NotifyChanged(searchResultPart.ContentItems.Count(), new PrileFen.App.Common.Services.Range(itemIndex, itemIndex));
      }));
    }
    catch
    {
      // The failure path posts through a main-looper Handler rather than View.Post, so
      // IsChangingState is cleared even when the view is already gone. The card refresh still
      // happens only while the fragment is resumed.
      new Handler(Looper.MainLooper).Post((Action) (() =>
      {
        contentItem.IsChangingState = false;
        if (!this.IsResumed)
          return;
        this.innerAdapters[this.viewModel.SearchResultParts.ToList().IndexOf(searchResultPart) + (this.filters != null ? 1 : 0)].NotifyChanged(searchResultPart.ContentItems.Count(), new PrileFen.App.Common.Services.Range(searchResultPart.ContentItems.ToList().IndexOf(contentItem), searchResultPart.ContentItems.ToList().IndexOf(contentItem)));
      }));
    }
  }

  /// <summary>
  /// Mirrors AddToWatchlistAsync: it removes the item, or for an episode or season its series, from
  /// the watchlist, then clears IsChangingState and refreshes the card. On failure it only clears
  /// the flag and refreshes the card.
  /// </summary>
  private async Task RemoveFromWatchlistAsync(
    SearchResultPart searchResultPart,
    IContentItem contentItem
  )
  {
    try
    {
      if (contentItem is Movie)
        await this.vodService.Watchlist.RemoveMovieFromWatchlistAsync(contentItem.Id);
      if (contentItem is Episode episode)
        await this.vodService.Watchlist.RemoveSeriesFromWatchlistAsync(episode.Season.Series.Id);
      if (contentItem is Season season)
        await this.vodService.Watchlist.RemoveSeriesFromWatchlistAsync(season.Series.Id);
      if (contentItem is Series series1)
        await this.vodService.Watchlist.RemoveSeriesFromWatchlistAsync(series1.Id);
      if (contentItem is Collection collection)
        await this.vodService.Watchlist.RemoveCollectionFromWatchlistAsync(collection.Id);
      contentItem.IsOnWatchlist = false;
      contentItem.IsChangingState = false;
      // The card's adapter is found by the part's current index plus one when the filter row
      // exists, the same position rule used throughout.
      this.View?.Post((Action) (() =>
      {
        if (!this.IsResumed)
          return;
        this.innerAdapters[this.viewModel.SearchResultParts.ToList().IndexOf(searchResultPart) + (this.filters != null ? 1 : 0)].NotifyChanged(searchResultPart.ContentItems.Count(), new PrileFen.App.Common.Services.Range(searchResultPart.ContentItems.ToList().IndexOf(contentItem), searchResultPart.ContentItems.ToList().IndexOf(contentItem)));
      }));
    }
    catch
    {
      new Handler(Looper.MainLooper).Post((Action) (() =>
      {
        contentItem.IsChangingState = false;
        if (!this.IsResumed)
          return;
        this.innerAdapters[this.viewModel.SearchResultParts.ToList().IndexOf(searchResultPart) + (this.filters != null ? 1 : 0)].NotifyChanged(searchResultPart.ContentItems.Count(), new PrileFen.App.Common.Services.Range(searchResultPart.ContentItems.ToList().IndexOf(contentItem), searchResultPart.ContentItems.ToList().IndexOf(contentItem)));
      }));
    }
  }

  /// <summary>
  /// Handles each change to the search text. A blank query is treated as a submit, which clears
  /// suggestions and loads the browse result. Otherwise the query is stored on the view model and
  /// suggestions are fetched after a pause; the search itself runs only when the query is
  /// submitted.
  /// </summary>
  private void QueryTextChanged(object sender, EventArgs e)
  {
    if (!this.IsResumed)
      return;
    var search = this.searchView.Query;
    // Whitespace-only text is normalized to null so that blank and empty text compare the same
    // wherever Search is checked.
    if (string.IsNullOrWhiteSpace(search))
      search = (string) null;
    if (search == null)
    {
      this.QueryTextSubmitted(sender, e);
    }
    else
    {
      // Returning when the text equals the stored query avoids a second suggestion request when
      // the event fires with unchanged text.
      if (this.viewModel.Search == search)
        return;
      this.viewModel.Search = search;
      Task.Run((async () =>
      {
        try
        {
          if (!string.IsNullOrWhiteSpace(search))
          {
            // Debounce: after 500 ms the request goes ahead only if Search still equals the text
            // this task captured. Typing "ab" then "abc" within 500 ms starts two tasks, but the
            // first one finds Search is "abc" and returns, so only "abc" is sent.
            await Task.Delay(500);
            if (this.viewModel.Search != search)
              return;
            // The service receives the stored query and 20; its result is copied into a cursor on
            // the UI thread.
            var suggestions = await this.vodService.Search.SuggestAsync(this.viewModel.Search, 20);
            this.View?.Post((Action) (() =>
            {
              if (!this.IsResumed)
                return;
              // A CursorAdapter needs an "_id" column. "suggest_text_1" is the column the
              // suggestions adapter maps onto text_view_title in OnCreateView, and the suggestion
              // handlers read it back by that name. Each suggestion's list index serves as its id.
              var cursor = new MatrixCursor(new string[2]
              {
                "_id",
                "suggest_text_1"
              });
              for (var index = 0; index < suggestions.Count(); ++index)
                cursor.AddRow(new Java.Lang.Object[2]
                {
                  new Java.Lang.Integer(index),
                  new Java.Lang.String(suggestions.ElementAt(index))
                });
              // Per the CursorAdapter API, ChangeCursor swaps in the new rows and closes the
              // previous cursor.
              this.suggestionsCursorAdapter.ChangeCursor((ICursor) cursor);
            }));
          }
        }
        catch
        {
          // Any failure of the delay or the request shows an empty suggestion list, so suggestions
          // from an earlier query do not remain.
          this.View?.Post((Action) (() =>
          {
            if (!this.IsResumed)
              return;
            var cursor = new MatrixCursor(new string[2]
            {
              "_id",
              "suggest_text_1"
            });
            this.suggestionsCursorAdapter.ChangeCursor((ICursor) cursor);
          }));
        }
      }));
    }
  }

  /// <summary>
  /// Reads the text of the tapped suggestion from its cursor row and puts it in the search field
  /// with submit set to true. That raises QueryTextSubmit and so runs QueryTextSubmitted. Rows
  /// whose text is blank are ignored.
  /// </summary>
  private void SuggestionClicked(object sender, SearchView.SuggestionClickEventArgs e)
  {
    var item = this.suggestionsCursorAdapter.GetItem(e.Position) as MatrixCursor;
    if (item == null)
      return;
    var searchSuggestion = item.GetString(item.GetColumnIndex("suggest_text_1"));
    if (string.IsNullOrWhiteSpace(searchSuggestion))
      return;
    this.searchView.SetQuery(searchSuggestion, true);
  }

  /// <summary>
  /// Works like SuggestionClicked, for a suggestion chosen by selection rather than by a tap.
  /// </summary>
  private void SuggestionSelected(object sender, SearchView.SuggestionSelectEventArgs e)
  {
    var item = this.suggestionsCursorAdapter.GetItem(e.Position) as MatrixCursor;
    if (item == null)
      return;
    var searchSuggestion = item.GetString(item.GetColumnIndex("suggest_text_1"));
    if (string.IsNullOrWhiteSpace(searchSuggestion))
      return;
    this.searchView.SetQuery(searchSuggestion, true);
  }

  /// <summary>
  /// Starts a fresh load for the current text. It clears the suggestions, stores the normalized
  /// query, resets IsInitialized so SearchAsync will post its UI update, and empties the parts so
  /// the old rows disappear while loading. The filter menu item stays hidden until a load decides
  /// whether a filter exists.
  /// </summary>
  private void QueryTextSubmitted(object sender, EventArgs e)
  {
    if (!this.IsResumed)
      return;
    var cursor = new MatrixCursor(new string[2]
    {
      "_id",
      "suggest_text_1"
    });
    this.suggestionsCursorAdapter.ChangeCursor((ICursor) cursor);
    var search = (string) this.searchView.Query;
    if (string.IsNullOrWhiteSpace(search))
      search = (string) null;
    this.viewModel.Search = search;
    // Without this reset, SearchAsync would replace the data but return before posting the UI,
    // leaving the loading view up.
    this.viewModel.IsInitialized = false;
    this.viewModel.SearchResultParts = new List<SearchResultPart>();
    this.adapter.NotifyChanged(0);
    // With a query the progress indicator delay is zero. With a blank query it is
    // TimeSpan.MaxValue, the same value OnCreateView sets.
    this.loadingView.ProgressIndicatorDelay = !string.IsNullOrWhiteSpace(this.viewModel.Search) ? TimeSpan.Zero : TimeSpan.MaxValue;
    this.loadingView.SetIsLoading(true, true);
    this.toolbar.Menu.FindItem(Resource.Id.item_filter).SetVisible(false);
    Task.Run((Func<Task>) (async () => await this.SearchAsync()));
  }

  /// <summary>
  /// Usable row width is the list width minus the horizontal fragment padding on both sides.
  /// Example: a 400 px list with 20 px padding leaves 360 px.
  /// </summary>
  private int GetRowWidth() => this.recyclerView.Width - 2 * this.horizontalFragmentPadding;

  /// <summary>
  /// Spacing between cards in a row is DpToPx(10) on lists narrower than DpToPx(480), and
  /// DpToPx(15) otherwise.
  /// </summary>
  private int GetInterItemSpacing() => this.recyclerView.Width < this.Resources.DisplayMetrics.DpToPx(480.0) ? (int) this.Resources.DisplayMetrics.DpToPx(10.0) : (int) this.Resources.DisplayMetrics.DpToPx(15.0);

  /// <summary>
  /// Avatars per row: n cards of width w with n - 1 gaps of spacing s fit when n·w + (n - 1)·s ≤
  /// row, that is when n ≤ (row + s) / (w + s). The floor of that quotient is used, with a minimum
  /// of 1. Card width is DpToPx(90) below DpToPx(720) of list width, otherwise DpToPx(110). Example
  /// with those taken as 90 and 10: a 360 row gives floor(370 / 100) = 3.
  /// </summary>
  private int GetAvatarItemsPerRow() => this.recyclerView.Width < this.Resources.DisplayMetrics.DpToPx(720.0) ? Math.Max(1, (int) Math.Floor((double) (this.GetRowWidth() + this.GetInterItemSpacing()) / (this.Resources.DisplayMetrics.DpToPx(90.0) + (double) this.GetInterItemSpacing()))) : Math.Max(1, (int) Math.Floor((double) (this.GetRowWidth() + this.GetInterItemSpacing()) / (this.Resources.DisplayMetrics.DpToPx(110.0) + (double) this.GetInterItemSpacing())));

  /// <summary>
  /// On narrow lists, thumbnails per row come from the same fitting formula with 140-wide cards.
  /// Wider lists use fixed counts of 2, 3, 4 or 5 as the width passes the DpToPx 720, 960 and 1200
  /// thresholds. Example: a 360 row with spacing 10 and DpToPx(140) taken as 140 gives floor(370 /
  /// 150) = 2.
  /// </summary>
  private int GetThumbnailItemsPerRow()
  {
    if (this.recyclerView.Width < this.Resources.DisplayMetrics.DpToPx(480.0))
      return Math.Max(1, (int) Math.Floor((double) (this.GetRowWidth() + this.GetInterItemSpacing()) / (this.Resources.DisplayMetrics.DpToPx(140.0) + (double) this.GetInterItemSpacing())));
    if (this.recyclerView.Width < this.Resources.DisplayMetrics.DpToPx(720.0))
      return 2;
    if (this.recyclerView.Width < this.Resources.DisplayMetrics.DpToPx(960.0))
      return 3;
    return this.recyclerView.Width >= this.Resources.DisplayMetrics.DpToPx(1200.0) ? 5 : 4;
  }

  /// <summary>
  /// Person parts use avatar cards; every other kind uses thumbnail cards.
  /// </summary>
  private int GetItemsPerRow(SearchResultPart searchResultPart) => searchResultPart.Kind == SearchResultsKind.Persons ? this.GetAvatarItemsPerRow() : this.GetThumbnailItemsPerRow();

  private int GetRowInterItemSpacings(SearchResultPart searchResultPart) => this.GetInterItemSpacing() * (this.GetItemsPerRow(searchResultPart) - 1);

  private int GetRowItemsWidth(SearchResultPart searchResultPart) => this.GetRowWidth() - this.GetRowInterItemSpacings(searchResultPart);

  /// <summary>
  /// Card width spreads the row width left after the gaps evenly over the cards, truncated to whole
  /// pixels. Example: a 360 row with spacing 10 and 2 cards gives (360 - 10) / 2 = 175.
  /// </summary>
  private int GetItemWidth(SearchResultPart searchResultPart) => this.GetRowItemsWidth(searchResultPart) / this.GetItemsPerRow(searchResultPart);

  /// <summary>
  /// Avatars are square; thumbnails use a 16:9 ratio (1.777…).
  /// </summary>
  private double GetAspectRatio(SearchResultPart searchResultPart) => searchResultPart.Kind == SearchResultsKind.Persons ? 1.0 : 1.7777777777777777;

  /// <summary>
  /// Card height is the image height, taken from the width and the aspect ratio, plus
  /// GetTextHeight(14.0) for the title. Avatars add DpToPx(4) more. Example thumbnail: 175 / 1.777…
  /// ≈ 98.4, plus the text height, truncated to an int.
  /// </summary>
  private int GetItemHeight(SearchResultPart searchResultPart) => searchResultPart.Kind == SearchResultsKind.Persons ? (int) ((double) this.GetItemWidth(searchResultPart) / this.GetAspectRatio(searchResultPart) + this.Resources.DisplayMetrics.DpToPx(4.0) + this.Resources.DisplayMetrics.GetTextHeight(14.0)) : (int) ((double) this.GetItemWidth(searchResultPart) / this.GetAspectRatio(searchResultPart) + this.Resources.DisplayMetrics.GetTextHeight(14.0));

  /// <summary>
  /// The layout id doubles as the outer view type: position 0 is the filter row when filters exist,
  /// and every other position is a result part.
  /// </summary>
  private int GetSearchResultPartViewResource(int position) => position == 0 && this.filters != null ? Resource.Layout.view_search_filters : Resource.Layout.view_search_result_part;

  /// <summary>
  /// Runs once for each new outer row view, treating both layouts alike. The inner lists share one
  /// RecycledViewPool, so card views scrolled out of one row can be reused by another. Prefetch and
  /// item animations are switched off.
  /// </summary>
  private void InitializeSearchResultPart(RecyclerViewHolder viewHolder)
  {
    viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
    RecyclerView recyclerView = viewHolder.RegisterView<RecyclerView>(Resource.Id.recycler_view);
    recyclerView.SetRecycledViewPool(this.recycledViewPool);
    recyclerView.HasFixedSize = true;
    recyclerView.SetItemAnimator((RecyclerView.ItemAnimator) null);
    RecyclerLinearLayoutManager linearLayoutManager = new RecyclerLinearLayoutManager(this.Activity, 0)
    {
      ItemPrefetchEnabled = false
    };
    recyclerView.SetLayoutManager((RecyclerView.LayoutManager) linearLayoutManager);
  }

  /// <summary>
  /// Binds an outer position to either the filter buttons or a result part. Each bind creates a
  /// fresh inner adapter and records it in innerAdapters under this position. The spacing
  /// decoration is created on the first bind and reused afterwards, with its provider replaced each
  /// time so it refers to the current data.
  /// </summary>
  private void BindSearchResultPart(RecyclerViewHolder viewHolder, int position)
  {
    RecyclerView recyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
    TextView view1 = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
    RecyclerLinearLayoutManager linearLayoutManager = recyclerView.GetLayoutManager() as RecyclerLinearLayoutManager;
    SpaceItemDecoration itemDecoration;
    // Reusing decoration 0 keeps decorations from piling up when a recycled row is bound again.
    if (recyclerView.ItemDecorationCount > 0)
    {
      itemDecoration = recyclerView.GetItemDecorationAt(0) as SpaceItemDecoration;
    }
    else
    {
      itemDecoration = new SpaceItemDecoration();
      recyclerView.AddItemDecoration((RecyclerView.ItemDecoration) itemDecoration);
    }
    // The filter row keeps the layout size set here, while a result row is fixed to GetItemHeight
    // so every card in that part fits.
    if (position == 0 && this.filters != null)
    {
      recyclerView.LayoutParameters = (ViewGroup.LayoutParams) new LinearLayout.LayoutParams(-1, -2);
      view1.Text = this.localizationService.Get("Views:Search:FilterHeader");
      RecyclerViewAdapter adapter = new RecyclerViewAdapter(this.filters.Count<Filter>())
      {
        ViewResourceProvider = (Func<int, int>) (subPosition => Resource.Layout.view_button),
        InitializationProvider = (Action<RecyclerViewHolder, int>) ((f, viewResource) => this.InitializeFilter(f)),
        BindingProvider = (Action<RecyclerViewHolder, int>) ((i, subPosition) => this.BindFilter(i, subPosition)),
        UnbindingProvider = (Action<RecyclerViewHolder>) (l => this.UnbindFilter(l))
      };
      recyclerView.SetAdapter((RecyclerView.Adapter) adapter);
      this.innerAdapters[position] = adapter;
      // A gap follows every button but the last. Example: with 4 filters, indexes 0 to 2 get
      // GetInterItemSpacing and index 3 gets 0.
      itemDecoration.HorizontalSpaceProvider = (Func<int, int>) (n => n < this.filters.Count<Filter>() - 1 ? this.GetInterItemSpacing() : 0);
    }
    else
    {
      // Outer positions are shifted by the filter row: with filters, outer position 1 shows part
      // 0.
      SearchResultPart searchResultPart = this.viewModel.SearchResultParts.ElementAt<SearchResultPart>(position - (this.filters != null ? 1 : 0));
      recyclerView.LayoutParameters = (ViewGroup.LayoutParams) new LinearLayout.LayoutParams(-1, this.GetItemHeight(searchResultPart));
      view1.Text = this.localizationService.GetSearchResultsKind(searchResultPart.Kind);
      RecyclerViewAdapter adapter = new RecyclerViewAdapter(searchResultPart.ContentItems.Count<IContentItem>())
      {
        ViewResourceProvider = (Func<int, int>) (subPosition => this.GetContentItemViewResource(searchResultPart)),
        InitializationProvider = (Action<RecyclerViewHolder, int>) ((p, viewResource) => this.InitializeContentItem(p, viewResource)),
        BindingProvider = (Action<RecyclerViewHolder, int>) ((q, subPosition) => this.BindContentItem(searchResultPart, q, subPosition)),
        UnbindingProvider = (Action<RecyclerViewHolder>) (s => this.UnbindContentItem(s)),
        ClickedHandler = (Action<RecyclerViewHolder>) (t => this.ContentItemClicked(searchResultPart, t)),
        LongClickedHandler = (Func<RecyclerViewHolder, bool>) (v => this.ContentItemLongClicked(searchResultPart, v))
      };
      recyclerView.SetAdapter((RecyclerView.Adapter) adapter);
      this.innerAdapters[position] = adapter;
      // The same rule applies to cards: each card except the last in the part is followed by the
      // inter-item spacing.
      itemDecoration.HorizontalSpaceProvider = (Func<int, int>) (x => x < searchResultPart.ContentItems.Count<IContentItem>() - 1 ? this.GetInterItemSpacing() : 0);
    }
    // Restores the horizontal scroll saved when this position was last unbound. Otherwise it
    // scrolls to the start, so a recycled row does not keep another part's offset. Saved states
    // are cleared whenever a load replaces the parts.
    if (this.viewModel.SavedInnerLayoutManagerStates.ContainsKey(position))
      linearLayoutManager.OnRestoreInstanceState(this.viewModel.SavedInnerLayoutManagerStates[position]);
    else
      linearLayoutManager.ScrollToPosition(0);
  }

  /// <summary>
  /// Called when an outer row is recycled. It drops the row's inner adapter from innerAdapters,
  /// saves the inner list's scroll state under its position for BindSearchResultPart, then swaps in
  /// an empty adapter.
  /// </summary>
  private void UnbindSearchResultPart(RecyclerViewHolder viewHolder)
  {
    if (this.innerAdapters.ContainsKey(viewHolder.BindingAdapterPosition))
      this.innerAdapters.Remove(viewHolder.BindingAdapterPosition);
    RecyclerView view = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
    this.viewModel.SavedInnerLayoutManagerStates[viewHolder.BindingAdapterPosition] = view.GetLayoutManager().OnSaveInstanceState();
    // Passing true to SwapAdapter asks RecyclerView to remove and recycle the old adapter's card
    // views now rather than keep them attached.
    view.SwapAdapter((RecyclerView.Adapter) new RecyclerViewAdapter(0), true);
  }

  /// <summary>
  /// Returns the layout id for each card; it also becomes the card's view type, which
  /// InitializeContentItem and BindContentItem check.
  /// </summary>
  private int GetContentItemViewResource(SearchResultPart searchResultPart) => searchResultPart.Kind == SearchResultsKind.Persons ? Resource.Layout.view_avatar : Resource.Layout.view_thumbnail;

  /// <summary>
  /// Registers the child views of a new card according to its layout. Thumbnail cards also set up
  /// their action loading overlay, which BindContentItem shows while a watchlist change is pending,
  /// and make the title beneath the image visible.
  /// </summary>
  private void InitializeContentItem(RecyclerViewHolder viewHolder, int viewResource)
  {
    if (viewResource == Resource.Layout.view_avatar)
    {
      viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
      viewHolder.RegisterView<TextView>(Resource.Id.text_view_monogram);
    }
    else
    {
      if (viewResource != Resource.Layout.view_thumbnail)
        return;
      viewHolder.RegisterView<TextView>(Resource.Id.text_view_indicator_title);
      viewHolder.RegisterView<TextView>(Resource.Id.text_view_indicator_subtitle);
      viewHolder.RegisterView<FrameLayout>(Resource.Id.frame_layout_indicator);
      viewHolder.RegisterView<ImageView>(Resource.Id.image_view);
      LoadingView view = viewHolder.RegisterView<LoadingView>(Resource.Id.loading_view_action);
      view.ProgressIndicatorDelay = TimeSpan.Zero;
      view.DarkenBackground = true;
      view.IsSmallProgressIndicator = true;
      viewHolder.RegisterView<TextView>(Resource.Id.text_view_outer_title).Visibility = ViewStates.Visible;
    }
  }

  /// <summary>
  /// Binds one card of a part. It sizes the card to the computed width and height, then fills the
  /// avatar's monogram and title, or the thumbnail's indicators, title, pending-state overlay and
  /// image.
  /// </summary>
  private void BindContentItem(
    SearchResultPart searchResultPart,
    RecyclerViewHolder viewHolder,
    int position
  )
  {
    IContentItem contentItem = searchResultPart.ContentItems.ElementAt<IContentItem>(position);
    int itemWidth = this.GetItemWidth(searchResultPart);
    int itemHeight = this.GetItemHeight(searchResultPart);
    // Layout parameters are set on every bind because the size depends on the list width and the
    // part kind, and either can differ for a reused view.
    viewHolder.ItemView.LayoutParameters = (ViewGroup.LayoutParams) new RecyclerView.LayoutParams(itemWidth, itemHeight);
    if (viewHolder.ItemViewType == Resource.Layout.view_avatar)
    {
      TextView view1 = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
      TextView view2 = viewHolder.GetView<TextView>(Resource.Id.text_view_monogram);
      // The monogram shows a text indicator's title; any other indicator clears it, so a reused
      // view does not keep earlier text.
      if (contentItem.Indicator is TextIndicator indicator1)
        view2.Text = indicator1.Title;
      else
        view2.Text = (string) null;
      view1.Text = contentItem.ShortTitle;
    }
    else
    {
      if (viewHolder.ItemViewType != Resource.Layout.view_thumbnail)
        return;
      TextView view3 = viewHolder.GetView<TextView>(Resource.Id.text_view_outer_title);
      TextView view4 = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_title);
      TextView view5 = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_subtitle);
      FrameLayout view6 = viewHolder.GetView<FrameLayout>(Resource.Id.frame_layout_indicator);
      ImageView view7 = viewHolder.GetView<ImageView>(Resource.Id.image_view);
      LoadingView view8 = viewHolder.GetView<LoadingView>(Resource.Id.loading_view_action);
      // The symbol frame shows only for symbol indicators. A text indicator's title and subtitle
      // lines each show only when non-blank; without a text indicator both lines are hidden and
      // cleared.
      view6.Visibility = contentItem.Indicator is SymbolIndicator ? ViewStates.Visible : ViewStates.Gone;
      if (contentItem.Indicator is TextIndicator indicator2)
      {
        view4.Visibility = !string.IsNullOrWhiteSpace(indicator2.Title) ? ViewStates.Visible : ViewStates.Gone;
        view4.Text = indicator2.Title;
        view5.Visibility = !string.IsNullOrWhiteSpace(indicator2.Subtitle) ? ViewStates.Visible : ViewStates.Gone;
        view5.Text = indicator2.Subtitle;
      }
      else
      {
        view4.Visibility = ViewStates.Gone;
        view4.Text = (string) null;
        view5.Visibility = ViewStates.Gone;
        view5.Text = (string) null;
      }
      view3.Text = contentItem.ShortTitle;
      // A null IsChangingState counts as false.
      view8.SetIsLoading(contentItem.IsChangingState.GetValueOrDefault(), true);
      // The image is requested at the card's own size with this fragment passed along;
      // UnbindContentItem unloads it for the same ImageView.
      this.imagingService.LoadImage(contentItem.ThumbnailImage, (double) itemWidth, (double) itemHeight, (Fragment) this, view7, true);
    }
  }

  /// <summary>
  /// Only thumbnail cards load images, so avatar cards have nothing to release.
  /// </summary>
  private void UnbindContentItem(RecyclerViewHolder viewHolder)
  {
    if (viewHolder.ItemViewType != Resource.Layout.view_thumbnail)
      return;
    this.imagingService.UnloadImage((Fragment) this, viewHolder.GetView<ImageView>(Resource.Id.image_view));
  }

  /// <summary>
  /// Opens the detail screen for the tapped card, with the navigation service choosing the action
  /// and arguments for its type.
  /// </summary>
  private void ContentItemClicked(
    SearchResultPart searchResultPart,
    RecyclerViewHolder viewHolder
  )
  {
    IContentItem contentItem = searchResultPart.ContentItems.ElementAt<IContentItem>(viewHolder.BindingAdapterPosition);
    Navigation.FindNavController(this.Activity, Resource.Id.nav_host_fragment_root).TryNavigate(this.navigationService.GetActionId(contentItem), this.navigationService.GetBundle(contentItem));
  }

  /// <summary>
  /// Opens a bottom sheet of actions for the held card and returns true to consume the long press.
  /// It returns false and shows nothing for a missing item, an item with a watchlist change in
  /// progress, or a person.
  /// </summary>
  private bool ContentItemLongClicked(
    SearchResultPart searchResultPart,
    RecyclerViewHolder viewHolder
  )
  {
    IContentItem contentItem = searchResultPart.ContentItems.ElementAt<IContentItem>(viewHolder.BindingAdapterPosition);
    if (contentItem == null)
      return false;
    bool? isChangingState = contentItem.IsChangingState;
    if ((!isChangingState.HasValue ? 0 : (isChangingState.Value ? 1 : 0)) != 0)
      return false;
    if (contentItem is Person)
      return false;
    BottomSheetDialog dialog = new BottomSheetDialog(this.Context);
    dialog.Behavior.State = 3;
    View view = this.LayoutInflater.Inflate(Resource.Layout.view_context_bottom_sheet, (ViewGroup) null);
    LinearLayout linearLayout1 = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_play);
    // Play is offered only for movies, series, seasons and episodes. It navigates with the same
    // action as details but passes true as the extra GetBundle argument.
    if (contentItem is Movie || contentItem is Series || contentItem is Season || contentItem is Episode)
    {
      linearLayout1.Visibility = ViewStates.Visible;
      linearLayout1.Click += (EventHandler) ((s, e) =>
      {
        dialog.Dismiss();
        Navigation.FindNavController(this.Activity, Resource.Id.nav_host_fragment_root).TryNavigate(this.navigationService.GetActionId(contentItem), this.navigationService.GetBundle(contentItem, true));
      });
      view.FindViewById<TextView>(Resource.Id.text_view_play).Text = this.localizationService.Get("Views:Dialog:ContentItemContextMenu:PlayButton");
    }
    // Show details is always offered and does the same as a normal tap.
    LinearLayout linearLayout2 = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_show_details);
    linearLayout2.Visibility = ViewStates.Visible;
    linearLayout2.Click += (EventHandler) ((s, e) =>
    {
      dialog.Dismiss();
      Navigation.FindNavController(this.Activity, Resource.Id.nav_host_fragment_root).TryNavigate(this.navigationService.GetActionId(contentItem), this.navigationService.GetBundle(contentItem));
    });
    view.FindViewById<TextView>(Resource.Id.text_view_show_details).Text = this.localizationService.Get("Views:Dialog:ContentItemContextMenu:ShowDetailsButton");
    // Watchlist entries appear only when CanChangeWatchlistState is true. Exactly one of add or
    // remove is shown, depending on IsOnWatchlist.
    if (contentItem.CanChangeWatchlistState.Value)
    {
      LinearLayout linearLayout3 = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_add_to_watchlist);
      if (!contentItem.IsOnWatchlist.Value)
      {
        linearLayout3.Visibility = ViewStates.Visible;
        linearLayout3.Click += (EventHandler) ((s, e) =>
        {
          dialog.Dismiss();
          // Marking the item as changing and refreshing its card shows the loading overlay and
          // blocks another long-press menu until AddToWatchlistAsync clears the flag. The service
          // call then runs off the UI thread.
          contentItem.IsChangingState = new bool?(true);
          this.innerAdapters[this.viewModel.SearchResultParts.ToList().IndexOf(searchResultPart) + (this.filters != null ? 1 : 0)].NotifyChanged(searchResultPart.ContentItems.Count(), new PrileFen.App.Common.Services.Range(searchResultPart.ContentItems.ToList().IndexOf(contentItem), searchResultPart.ContentItems.ToList().IndexOf(contentItem)));
          Task.Run((Func<Task>) (async () => await this.AddToWatchlistAsync(searchResultPart, contentItem)));
        });
        view.FindViewById<TextView>(Resource.Id.text_view_add_to_watchlist).Text = this.localizationService.Get("Views:Dialog:ContentItemContextMenu:AddToWatchlistButton");
      }
      LinearLayout linearLayout4 = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_remove_from_watchlist);
      if (contentItem.IsOnWatchlist.Value)
      {
        linearLayout4.Visibility = ViewStates.Visible;
        linearLayout4.Click += (EventHandler) ((s, e) =>
        {
          dialog.Dismiss();
          // The same pending-state step comes before RemoveFromWatchlistAsync.
          contentItem.IsChangingState = new bool?(true);
          this.innerAdapters[this.viewModel.SearchResultParts.ToList().IndexOf(searchResultPart) + (this.filters != null ? 1 : 0)].NotifyChanged(searchResultPart.ContentItems.Count(), new PrileFen.App.Common.Services.Range(searchResultPart.ContentItems.ToList().IndexOf(contentItem), searchResultPart.ContentItems.ToList().IndexOf(contentItem)));
          Task.Run((Func<Task>) (async () => await this.RemoveFromWatchlistAsync(searchResultPart, contentItem)));
        });
        view.FindViewById<TextView>(Resource.Id.text_view_remove_from_watchlist).Text = this.localizationService.Get("Views:Dialog:ContentItemContextMenu:RemoveFromWatchlistButton");
      }
    }
    dialog.SetContentView(view);
    dialog.Show();
    return true;
  }

  /// <summary>
  /// Filter buttons size themselves to their content.
  /// </summary>
  private void InitializeFilter(RecyclerViewHolder viewHolder)
  {
    viewHolder.ItemView.LayoutParameters = (ViewGroup.LayoutParams) new RecyclerView.LayoutParams(-2, -2);
    viewHolder.RegisterView<MaterialButton>(Resource.Id.button).LayoutParameters = (ViewGroup.LayoutParams) new FrameLayout.LayoutParams(-2, -2);
  }

  /// <summary>
  /// Binds a filter button's label and tenant tint. Removing the handler before adding it keeps a
  /// reused button from firing FilterClicked twice; UnbindFilter removes it again.
  /// </summary>
  private void BindFilter(RecyclerViewHolder viewHolder, int position)
  {
    MaterialButton view = viewHolder.GetView<MaterialButton>(Resource.Id.button);
    view.Click -= new EventHandler(this.FilterClicked);
    view.Click += new EventHandler(this.FilterClicked);
    view.Text = this.GetFilterLabel(this.filters.ElementAt<Filter>(position));
    view.SupportBackgroundTintList = this.viewModel.Tenant.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
  }

  private void UnbindFilter(RecyclerViewHolder viewHolder) => viewHolder.GetView<MaterialButton>(Resource.Id.button).Click -= new EventHandler(this.FilterClicked);

  /// <summary>
  /// Finds which filter button was tapped and shows a list of that filter's available values.
  /// Choosing a value writes just that value into the current ContentFilter and opens the content
  /// items screen with it. Cancelling the dialog changes nothing.
  /// </summary>
  private void FilterClicked(object sender, EventArgs e)
  {
    // The button sits inside an item view of the horizontal list. The loop climbs parents until it
    // reaches the view whose parent is a RecyclerView, which is that item view, and the position
    // of its holder indexes the filters.
    for (IViewParent viewParent = (sender as MaterialButton).Parent; viewParent.Parent != null; viewParent = viewParent.Parent)
    {
      if (viewParent.Parent is RecyclerView parent)
      {
        RecyclerView.ViewHolder childViewHolder = parent.GetChildViewHolder(viewParent as View);
        Filter filter = this.filters.ElementAt<Filter>(childViewHolder.BindingAdapterPosition);
        // The filter row is built from SearchResult, so this reads the filter of the same browse
        // result.
        ContentFilter contentFilter = this.viewModel.SearchResult.GetFilter();
        switch (filter)
        {
          case Filter.Type:
            new MaterialAlertDialogBuilder((Context) this.Activity).SetTitle(this.localizationService.Get("Views:SelectContentType:TabHeader")).SetItems(contentFilter.AvailableTypes.Select<ContentType, string>((Func<ContentType, string>) (t => this.localizationService.GetContentType(t))).ToArray<string>(), (EventHandler<DialogClickEventArgs>) ((s, g) =>
            {
              // Type, category and genre receive a one-element list holding the chosen value; the
              // other filters receive the value itself.
              contentFilter.Types = (IEnumerable<ContentType>) new List<ContentType>()
              {
                contentFilter.AvailableTypes.ElementAt<ContentType>(g.Which)
              };
              Bundle i = new Bundle();
              i.SetValue<string>("Title", this.localizationService.Get("Views:ContentFilter:TabHeader"));
              i.SetValue<ContentFilter>("Filter", contentFilter);
              Navigation.FindNavController(this.Activity, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_any_to_content_items, i);
            })).SetCancelable(true).Show();
            return;
          case Filter.Category:
            new MaterialAlertDialogBuilder((Context) this.Activity).SetTitle(this.localizationService.Get("Views:SelectCategory:TabHeader")).SetItems(contentFilter.AvailableCategories.Select<Category, string>((Func<Category, string>) (c => c.Name)).ToArray<string>(), (EventHandler<DialogClickEventArgs>) ((s, l) =>
            {
              contentFilter.Categories = (IEnumerable<Category>) new List<Category>()
              {
                contentFilter.AvailableCategories.ElementAt<Category>(l.Which)
              };
              Bundle n = new Bundle();
              n.SetValue<string>("Title", this.localizationService.Get("Views:ContentFilter:TabHeader"));
              n.SetValue<ContentFilter>("Filter", contentFilter);
              Navigation.FindNavController(this.Activity, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_any_to_content_items, n);
            })).SetCancelable(true).Show();
            return;
          case Filter.Genre:
            new MaterialAlertDialogBuilder((Context) this.Activity).SetTitle(this.localizationService.Get("Views:SelectGenre:TabHeader")).SetItems(contentFilter.AvailableGenres.Select<Genre, string>((Func<Genre, string>) (c => c.Name)).ToArray<string>(), (EventHandler<DialogClickEventArgs>) ((s, p) =>
            {
              contentFilter.Genres = (IEnumerable<Genre>) new List<Genre>()
              {
                contentFilter.AvailableGenres.ElementAt<Genre>(p.Which)
              };
              Bundle q = new Bundle();
              q.SetValue<string>("Title", this.localizationService.Get("Views:ContentFilter:TabHeader"));
              q.SetValue<ContentFilter>("Filter", contentFilter);
              Navigation.FindNavController(this.Activity, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_any_to_content_items, q);
            })).SetCancelable(true).Show();
            return;
          case Filter.AudioLanguage:
            new MaterialAlertDialogBuilder((Context) this.Activity).SetTitle(this.localizationService.Get("Views:SelectLanguage:TabHeader")).SetItems(contentFilter.AvailableAudioLanguages.Select<Language, string>((Func<Language, string>) (c => c.Name)).ToArray<string>(), (EventHandler<DialogClickEventArgs>) ((s, v) =>
            {
              // Which is the index of the tapped entry, matching the order of the list the dialog
              // was built from.
              contentFilter.AudioLanguage = contentFilter.AvailableAudioLanguages.ElementAt<Language>(v.Which);
              Bundle x = new Bundle();
              x.SetValue<string>("Title", this.localizationService.Get("Views:ContentFilter:TabHeader"));
              x.SetValue<ContentFilter>("Filter", contentFilter);
              Navigation.FindNavController(this.Activity, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_any_to_content_items, x);
            })).SetCancelable(true).Show();
            return;
          case Filter.AudioDescriptionLanguage:
            new MaterialAlertDialogBuilder((Context) this.Activity).SetTitle(this.localizationService.Get("Views:SelectLanguage:TabHeader")).SetItems(contentFilter.AvailableAudioDescriptionLanguages.Select<Language, string>((Func<Language, string>) (c => c.Name)).ToArray<string>(), (EventHandler<DialogClickEventArgs>) ((s, @as) =>
            {
              contentFilter.AudioDescriptionLanguage = contentFilter.AvailableAudioDescriptionLanguages.ElementAt<Language>(@as.Which);
              Bundle by = new Bundle();
              by.SetValue<string>("Title", this.localizationService.Get("Views:ContentFilter:TabHeader"));
              by.SetValue<ContentFilter>("Filter", contentFilter);
              Navigation.FindNavController(this.Activity, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_any_to_content_items, by);
            })).SetCancelable(true).Show();
            return;
          case Filter.SubtitleLanguage:
            new MaterialAlertDialogBuilder((Context) this.Activity).SetTitle(this.localizationService.Get("Views:SelectLanguage:TabHeader")).SetItems(contentFilter.AvailableSubtitleLanguages.Select<Language, string>((Func<Language, string>) (c => c.Name)).ToArray<string>(), (EventHandler<DialogClickEventArgs>) ((s, db) =>
            {
              contentFilter.SubtitleLanguage = contentFilter.AvailableSubtitleLanguages.ElementAt<Language>(db.Which);
              Bundle @do = new Bundle();
              @do.SetValue<string>("Title", this.localizationService.Get("Views:ContentFilter:TabHeader"));
              @do.SetValue<ContentFilter>("Filter", contentFilter);
              Navigation.FindNavController(this.Activity, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_any_to_content_items, @do);
            })).SetCancelable(true).Show();
            return;
          case Filter.ClosedCaptionLanguage:
            new MaterialAlertDialogBuilder((Context) this.Activity).SetTitle(this.localizationService.Get("Views:SelectLanguage:TabHeader")).SetItems(contentFilter.AvailableClosedCaptionLanguages.Select<Language, string>((Func<Language, string>) (c => c.Name)).ToArray<string>(), (EventHandler<DialogClickEventArgs>) ((s, dp) =>
            {
              contentFilter.ClosedCaptionLanguage = contentFilter.AvailableClosedCaptionLanguages.ElementAt<Language>(dp.Which);
              Bundle dx = new Bundle();
              dx.SetValue<string>("Title", this.localizationService.Get("Views:ContentFilter:TabHeader"));
              dx.SetValue<ContentFilter>("Filter", contentFilter);
              Navigation.FindNavController(this.Activity, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_any_to_content_items, dx);
            })).SetCancelable(true).Show();
            return;
          case Filter.AgeRecommendation:
            new MaterialAlertDialogBuilder((Context) this.Activity).SetTitle(this.localizationService.Get("Views:SelectAge:TabHeader")).SetItems(contentFilter.AvailableAgeRecommendations.Select<AgeRecommendationRange, string>((Func<AgeRecommendationRange, string>) (c => this.localizationService.GetAgeRecommendationRange(c))).ToArray<string>(), (EventHandler<DialogClickEventArgs>) ((s, dy) =>
            {
              contentFilter.AgeRecommendation = contentFilter.AvailableAgeRecommendations.ElementAt<AgeRecommendationRange>(dy.Which);
              Bundle id = new Bundle();
              id.SetValue<string>("Title", this.localizationService.Get("Views:ContentFilter:TabHeader"));
              id.SetValue<ContentFilter>("Filter", contentFilter);
              Navigation.FindNavController(this.Activity, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_any_to_content_items, id);
            })).SetCancelable(true).Show();
            return;
          case Filter.MinimumAgeRating:
            // Offers whole ages from max(1, Minimum) up to max(1, Maximum). Example: Minimum 0 and
            // Maximum 18 give Range(1, 18), ages 1 to 18. LoadFilters adds this button only when
            // Maximum ≥ max(1, Minimum), so the count is at least 1.
            var minimumAges = Enumerable.Range(Math.Max(1, contentFilter.AvailableAgeRating.Minimum), Math.Max(1, contentFilter.AvailableAgeRating.Maximum) - Math.Max(1, contentFilter.AvailableAgeRating.Minimum) + 1).ToList<int>();
            new MaterialAlertDialogBuilder((Context) this.Activity).SetTitle(this.localizationService.Get("Views:SelectAge:TabHeader")).SetItems(minimumAges.Select<int, string>((Func<int, string>) (c => this.localizationService.GetAge(c))).ToArray<string>(), (EventHandler<DialogClickEventArgs>) ((s, @if) =>
            {
              contentFilter.MinimumAgeRating = new int?(minimumAges.ElementAt<int>(@if.Which));
              Bundle @in = new Bundle();
              @in.SetValue<string>("Title", this.localizationService.Get("Views:ContentFilter:TabHeader"));
              @in.SetValue<ContentFilter>("Filter", contentFilter);
              Navigation.FindNavController(this.Activity, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_any_to_content_items, @in);
            })).SetCancelable(true).Show();
            return;
          case Filter.MaximumAgeRating:
            // The maximum dialog offers the same ages as the minimum dialog.
            var maximumAges = Enumerable.Range(Math.Max(1, contentFilter.AvailableAgeRating.Minimum), Math.Max(1, contentFilter.AvailableAgeRating.Maximum) - Math.Max(1, contentFilter.AvailableAgeRating.Minimum) + 1).ToList<int>();
            new MaterialAlertDialogBuilder((Context) this.Activity).SetTitle(this.localizationService.Get("Views:SelectAge:TabHeader")).SetItems(maximumAges.Select<int, string>((Func<int, string>) (c => this.localizationService.GetAge(c))).ToArray<string>(), (EventHandler<DialogClickEventArgs>) ((s, @is) =>
            {
              contentFilter.MaximumAgeRating = new int?(maximumAges.ElementAt<int>(@is.Which));
              Bundle on = new Bundle();
              on.SetValue<string>("Title", this.localizationService.Get("Views:ContentFilter:TabHeader"));
              on.SetValue<ContentFilter>("Filter", contentFilter);
              Navigation.FindNavController(this.Activity, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_any_to_content_items, on);
            })).SetCancelable(true).Show();
            return;
          case Filter.ProductionCountry:
            new MaterialAlertDialogBuilder((Context) this.Activity).SetTitle(this.localizationService.Get("Views:SelectCountry:TabHeader")).SetItems(contentFilter.AvailableProductionCountries.Select<Country, string>((Func<Country, string>) (c => c.Name)).ToArray<string>(), (EventHandler<DialogClickEventArgs>) ((s, or) =>
            {
              contentFilter.ProductionCountry = contentFilter.AvailableProductionCountries.ElementAt<Country>(or.Which);
              Bundle px = new Bundle();
              px.SetValue<string>("Title", this.localizationService.Get("Views:ContentFilter:TabHeader"));
              px.SetValue<ContentFilter>("Filter", contentFilter);
              Navigation.FindNavController(this.Activity, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_any_to_content_items, px);
            })).SetCancelable(true).Show();
            return;
          case Filter.Date:
            new MaterialAlertDialogBuilder((Context) this.Activity).SetTitle(this.localizationService.Get("Views:SelectDateRange:TabHeader")).SetItems(contentFilter.AvailableDates.Select<DateRange, string>((Func<DateRange, string>) (c => c.Title)).ToArray<string>(), (EventHandler<DialogClickEventArgs>) ((s, sp) =>
            {
              contentFilter.Date = contentFilter.AvailableDates.ElementAt<DateRange>(sp.Which);
              Bundle add = new Bundle();
              add.SetValue<string>("Title", this.localizationService.Get("Views:ContentFilter:TabHeader"));
              add.SetValue<ContentFilter>("Filter", contentFilter);
              Navigation.FindNavController(this.Activity, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_any_to_content_items, add);
            })).SetCancelable(true).Show();
            return;
          default:
            return;
        }
      }
    }
  }

  /// <summary>
  /// Opens the filter screen for the current search's filter, passing this view model's instance
  /// id. That id also forms the result key registered in OnCreate. Other menu items, or a missing
  /// filter, do nothing.
  /// </summary>
  private void MenuItemClicked(object sender, Toolbar.MenuItemClickEventArgs e)
  {
    if (e.Item.ItemId != Resource.Id.item_filter)
      return;
    if (this.viewModel.Filter != null)
    {
      Bundle args = new Bundle();
      args.SetValue<string>("ListenerInstanceId", this.viewModel.InstanceId);
      args.SetValue<ContentFilter>("Filter", this.viewModel.Filter);
      Navigation.FindNavController(this.Activity, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_search_to_content_filter_root, args);
    }
  }

  /// <summary>
  /// Retries the last load from the service-unavailable button, keeping the current query.
  /// </summary>
  private void RefreshClicked(object sender, EventArgs e)
  {
    this.loadingView.SetIsLoading(true, false);
    this.toolbar.Menu.FindItem(Resource.Id.item_filter).SetVisible(false);
    Task.Run((Func<Task>) (async () => await this.SearchAsync()));
  }

  /// <summary>
  /// Builds the filter button list from the browse result's available values. The row exists only
  /// after initialization and for a result that supports filtering, so a text search, which leaves
  /// SearchResult null, never shows it. An empty list becomes null, so no empty row is drawn.
  /// </summary>
  private void LoadFilters()
  {
    if (!this.viewModel.IsInitialized || this.viewModel.SearchResult == null || !this.viewModel.SearchResult.SupportsFilter)
    {
      this.filters = (IEnumerable<Filter>) null;
    }
    else
    {
      List<Filter> filterList = new List<Filter>();
      ContentFilter contentFilter = this.viewModel.SearchResult.GetFilter();
      // A type filter needs at least two types to choose between; every other filter needs at
      // least one value.
      if (contentFilter.AvailableTypes.Count<ContentType>() > 1)
        filterList.Add(Filter.Type);
      if (contentFilter.AvailableCategories.Any<Category>())
        filterList.Add(Filter.Category);
      if (contentFilter.AvailableGenres.Any<Genre>())
        filterList.Add(Filter.Genre);
      if (contentFilter.AvailableAgeRecommendations.Any<AgeRecommendationRange>())
        filterList.Add(Filter.AgeRecommendation);
      // Example: Minimum 0 with Maximum 18 qualifies; Maximum 0 does not, since no age of 1 or
      // more fits.
      if (contentFilter.AvailableAgeRating != null && contentFilter.AvailableAgeRating.Maximum >= Math.Max(1, contentFilter.AvailableAgeRating.Minimum))
      {
        filterList.Add(Filter.MinimumAgeRating);
        filterList.Add(Filter.MaximumAgeRating);
      }
      if (contentFilter.AvailableAudioLanguages.Any<Language>())
        filterList.Add(Filter.AudioLanguage);
      if (contentFilter.AvailableAudioDescriptionLanguages.Any<Language>())
        filterList.Add(Filter.AudioDescriptionLanguage);
      if (contentFilter.AvailableSubtitleLanguages.Any<Language>())
        filterList.Add(Filter.SubtitleLanguage);
      if (contentFilter.AvailableClosedCaptionLanguages.Any<Language>())
        filterList.Add(Filter.ClosedCaptionLanguage);
      if (contentFilter.AvailableProductionCountries.Any<Country>())
        filterList.Add(Filter.ProductionCountry);
      if (contentFilter.AvailableDates.Any<DateRange>())
        filterList.Add(Filter.Date);
      if (!filterList.Any<Filter>())
        filterList = (List<Filter>) null;
      this.filters = (IEnumerable<Filter>) filterList;
    }
  }

  /// <summary>
  /// Loads results for the stored query, or the browse result when the query is blank. Each run is
  /// tagged with a new loadCount value, so an overtaken run drops its result. The UI update is
  /// posted only when the view model was not yet initialized; otherwise only the data is replaced.
  /// </summary>
  private async Task SearchAsync()
  {
    // Interlocked gives two loads started together distinct numbers.
    var load = Interlocked.Increment(ref this.loadCount);
    if (!string.IsNullOrWhiteSpace(this.viewModel.Search))
    {
      try
      {
        if (this.viewModel.Tenant == null)
          this.viewModel.Tenant = await this.vodService.GetTenantAsync();
        SearchResult searchResult = await this.vodService.Search.SearchAsync(this.viewModel.Search);
        // A result that a later search or filter run has overtaken is dropped; the later one
        // announces its own parts.
        if (load != this.loadCount)
          return;
        // A text search leaves SearchResult null, which keeps the filter row away. The toolbar
        // filter item instead opens the filter screen with the result's filter, which is set only
        // when filtering is supported and at least one part came back.
        this.viewModel.SearchResult = (SearchResult) null;
        this.viewModel.SearchResultParts = searchResult.Parts;
        this.viewModel.SavedInnerLayoutManagerStates.Clear();
        this.viewModel.Filter = searchResult.SupportsFilter && searchResult.Parts.Count<SearchResultPart>() > 0 ? searchResult.GetFilter() : (ContentFilter) null;
        this.filters = (IEnumerable<Filter>) null;
        // An initialized view model means the UI was built from earlier data, so nothing is posted
        // here.
        if (this.viewModel.IsInitialized)
          return;
        this.viewModel.IsInitialized = true;
        this.View?.Post((Action) (() =>
        {
          if (!this.IsResumed)
            return;
          // Tenant colors are applied here because this load may have been the one that fetched
          // the tenant.
          this.serviceUnavailableButton.SetTextColor(this.viewModel.Tenant.HighlightColor.ToColor());
          MenuItemCompat.SetIconTintList(this.toolbar.Menu.FindItem(Resource.Id.item_filter), this.viewModel.Tenant.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_text_disabled)));
          this.adapter.NotifyChanged(this.viewModel.SearchResultParts.Count<SearchResultPart>());
          this.serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;
          // For a text search, an empty part list shows the empty label.
          this.emptyTextView.Visibility = this.viewModel.SearchResultParts.Any<SearchResultPart>() ? ViewStates.Gone : ViewStates.Visible;
          this.loadingView.SetIsLoading(false, true);
          this.toolbar.Menu.FindItem(Resource.Id.item_filter).SetVisible(this.viewModel.Filter != null);
        }));
      }
      catch (ServiceException ex) when (ex.Kind == ServiceExceptionKind.NotFound)
      {
        // NotFound clears the data and shows the service-unavailable panel with its retry button.
        // The filtered clause has to come first, because a plain ServiceException clause ahead of
        // it would catch everything it does.
        this.viewModel.SearchResult = (SearchResult) null;
        this.viewModel.SearchResultParts = (IEnumerable<SearchResultPart>) new List<SearchResultPart>();
        this.viewModel.SavedInnerLayoutManagerStates.Clear();
        this.viewModel.Filter = (ContentFilter) null;
        this.filters = (IEnumerable<Filter>) null;
        this.View?.Post((Action) (() =>
        {
          if (!this.IsResumed)
            return;
          this.adapter.NotifyChanged(0);
          this.serviceUnavailableLinearLayout.Visibility = ViewStates.Visible;
          this.emptyTextView.Visibility = ViewStates.Gone;
          this.loadingView.SetIsLoading(false, true);
        }));
      }
      catch (ServiceException)
      {
        // Other service errors show the empty label rather than the retry panel.
        this.viewModel.SearchResult = (SearchResult) null;
        this.viewModel.SearchResultParts = (IEnumerable<SearchResultPart>) new List<SearchResultPart>();
        this.viewModel.SavedInnerLayoutManagerStates.Clear();
        this.viewModel.Filter = (ContentFilter) null;
        this.filters = (IEnumerable<Filter>) null;
        this.View?.Post((Action) (() =>
        {
          if (!this.IsResumed)
            return;
          this.adapter.NotifyChanged(0);
          this.serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;
          this.emptyTextView.Visibility = ViewStates.Visible;
          this.loadingView.SetIsLoading(false, true);
        }));
      }
    }
    else
    {
      try
      {
        if (this.viewModel.Tenant == null)
          this.viewModel.Tenant = await this.vodService.GetTenantAsync();
        var searchResult = await this.vodService.Search.SearchAsync();
        if (load != this.loadCount)
          return;
        // The browse result is kept in SearchResult so LoadFilters can build the filter row from
        // it. Filter is null, so the toolbar filter item stays hidden.
        this.viewModel.SearchResult = searchResult;
        this.viewModel.SearchResultParts = this.viewModel.SearchResult.Parts;
        this.viewModel.SavedInnerLayoutManagerStates.Clear();
        this.viewModel.Filter = (ContentFilter) null;
        // When the view model is already initialized, the filter list is still rebuilt for the new
        // result, but no UI update is posted.
        if (this.viewModel.IsInitialized)
        {
          this.LoadFilters();
          return;
        }
        this.viewModel.IsInitialized = true;
        this.LoadFilters();
        this.View?.Post((Action) (() =>
        {
          if (!this.IsResumed)
            return;
          this.serviceUnavailableButton.SetTextColor(this.viewModel.Tenant.HighlightColor.ToColor());
          MenuItemCompat.SetIconTintList(this.toolbar.Menu.FindItem(Resource.Id.item_filter), this.viewModel.Tenant.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_text_disabled)));
          // The count includes the filter row when LoadFilters produced one; for example, 3 parts
          // plus filters make 4 rows.
          this.adapter.NotifyChanged(this.viewModel.SearchResultParts.Count<SearchResultPart>() + (this.filters != null ? 1 : 0));
          this.serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;
          // The empty label is never shown for the browse result.
          this.emptyTextView.Visibility = ViewStates.Gone;
          this.loadingView.SetIsLoading(false, true);
        }));
      }
      catch (ServiceException)
      {
        // In browse mode, errors show neither the retry panel nor the empty label, only an empty
        // list.
        this.viewModel.SearchResult = (SearchResult) null;
        this.viewModel.SearchResultParts = (IEnumerable<SearchResultPart>) new List<SearchResultPart>();
        this.viewModel.SavedInnerLayoutManagerStates.Clear();
        this.viewModel.Filter = (ContentFilter) null;
        this.filters = (IEnumerable<Filter>) null;
        this.View?.Post((Action) (() =>
        {
          if (!this.IsResumed)
            return;
          this.adapter.NotifyChanged(0);
          this.serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;
          this.emptyTextView.Visibility = ViewStates.Gone;
          this.loadingView.SetIsLoading(false, true);
        }));
      }
    }
  }

  /// <summary>
  /// Loads parts for the filter stored by OnFragmentResult, with the same loadCount guard as
  /// SearchAsync. SearchResult is cleared and the filter list nulled, so no filter row is drawn.
  /// The toolbar filter item is shown so the filter can be edited again.
  /// </summary>
  private async Task FilterAsync()
  {
    var load = Interlocked.Increment(ref this.loadCount);
    try
    {
      this.viewModel.SearchResult = (SearchResult) null;
      var searchResultParts = await this.vodService.Search.FilterAsync(this.viewModel.Filter);
      if (load != this.loadCount)
        return;
      this.viewModel.SearchResultParts = searchResultParts;
      this.viewModel.SavedInnerLayoutManagerStates.Clear();
      this.filters = (IEnumerable<Filter>) null;
      // The UI is posted only on this first load, since OnFragmentResult reset IsInitialized.
      if (!this.viewModel.IsInitialized)
      {
        this.viewModel.IsInitialized = true;
        this.View?.Post((Action) (() =>
        {
          if (!this.IsResumed)
            return;
          this.adapter.NotifyChanged(this.viewModel.SearchResultParts.Count<SearchResultPart>());
          this.serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;
          this.emptyTextView.Visibility = this.viewModel.SearchResultParts.Any<SearchResultPart>() ? ViewStates.Gone : ViewStates.Visible;
          this.loadingView.SetIsLoading(false, true);
          this.toolbar.Menu.FindItem(Resource.Id.item_filter).SetVisible(true);
        }));
      }
    }
    catch (ServiceException ex) when (ex.Kind == ServiceExceptionKind.NotFound)
    {
      // Failures are handled as in SearchAsync: NotFound shows the retry panel, other service
      // errors show the empty label, and the filter is dropped in both cases.
      this.viewModel.SearchResult = (SearchResult) null;
      this.viewModel.SearchResultParts = (IEnumerable<SearchResultPart>) new List<SearchResultPart>();
      this.viewModel.SavedInnerLayoutManagerStates.Clear();
      this.viewModel.Filter = (ContentFilter) null;
      this.filters = (IEnumerable<Filter>) null;
      this.View?.Post((Action) (() =>
      {
        if (!this.IsResumed)
          return;
        this.adapter.NotifyChanged(0);
        this.serviceUnavailableLinearLayout.Visibility = ViewStates.Visible;
        this.emptyTextView.Visibility = ViewStates.Gone;
        this.loadingView.SetIsLoading(false, true);
      }));
    }
    catch (ServiceException)
    {
      this.viewModel.SearchResult = (SearchResult) null;
      this.viewModel.SearchResultParts = (IEnumerable<SearchResultPart>) new List<SearchResultPart>();
      this.viewModel.SavedInnerLayoutManagerStates.Clear();
      this.viewModel.Filter = (ContentFilter) null;
      this.filters = (IEnumerable<Filter>) null;
      this.View?.Post((Action) (() =>
      {
        if (!this.IsResumed)
          return;
        this.adapter.NotifyChanged(0);
        this.serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;
        this.emptyTextView.Visibility = ViewStates.Visible;
        this.loadingView.SetIsLoading(false, true);
      }));
    }
  }

  /// <summary>
  /// Resolves the services and the view model and converts the paddings once. It then registers for
  /// filter-change results on the activity's fragment manager under the instance id plus
  /// "-FilterChanged". With this fragment as lifecycle owner, results are delivered only while it
  /// is at least started.
  /// </summary>
  public override void OnCreate(Bundle savedInstanceState)
  {
    base.OnCreate(savedInstanceState);
    this.vodService = this.GetService<VodService>();
    this.localizationService = this.GetService<LocalizationService>();
    this.imagingService = this.GetService<ImagingService>();
    this.navigationService = this.GetService<NavigationService>();
    this.viewModel = this.GetViewModel<SearchViewModel>();
    this.horizontalFragmentPadding = (int) this.Resources.DisplayMetrics.DpToPx(20.0);
    this.verticalRowPadding = (int) this.Resources.DisplayMetrics.DpToPx(30.0);
    this.Activity.SupportFragmentManager.SetFragmentResultListener(this.viewModel.InstanceId + "-FilterChanged", this, (IFragmentResultListener) this);
  }

  public override View OnCreateView(
    LayoutInflater inflater,
    ViewGroup container,
    Bundle savedInstanceState
  )
  {
    // The filter list is built before the outer adapter, so the adapter's initial count includes
    // the filter row.
    this.LoadFilters();
    View view = inflater.Inflate(Resource.Layout.fragment_search, container, false);
    this.loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view);
    // Starts with the blank-query delay; QueryTextSubmitted switches it to zero when a query is
    // present.
    this.loadingView.ProgressIndicatorDelay = TimeSpan.MaxValue;
    this.emptyTextView = view.FindViewById<TextView>(Resource.Id.text_view_empty);
    this.emptyTextView.Text = this.localizationService.Get("Views:Search:EmptyLabel");
    // When the view is recreated after a completed text search, the empty label is restored from
    // the stored parts; in every other state it starts hidden.
    if (this.viewModel.IsInitialized && !string.IsNullOrWhiteSpace(this.viewModel.Search))
      this.emptyTextView.Visibility = this.viewModel.SearchResultParts.Any<SearchResultPart>() ? ViewStates.Gone : ViewStates.Visible;
    else
      this.emptyTextView.Visibility = ViewStates.Gone;
    this.serviceUnavailableLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_service_unavailable);
    this.serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;
    this.serviceUnavailableTextView = view.FindViewById<TextView>(Resource.Id.text_view_service_unavailable);
    this.serviceUnavailableTextView.Text = this.localizationService.Get("Views:Main:ServiceUnavailable:Title");
    this.serviceUnavailableButton = view.FindViewById<MaterialButton>(Resource.Id.button_service_unavailable);
    this.serviceUnavailableButton.Text = this.localizationService.Get("Views:Main:ServiceUnavailable:Button");
    this.serviceUnavailableButton.Click += new EventHandler(this.RefreshClicked);
    this.toolbar = view.FindViewById<MaterialToolbar>(Resource.Id.toolbar);
    this.toolbar.InflateMenu(Resource.Menu.menu_search);
    this.toolbar.Menu.FindItem(Resource.Id.item_filter).SetTitle(this.localizationService.Get("Views:ContentFilter:TabHeader"));
    this.toolbar.Menu.FindItem(Resource.Id.item_filter).SetVisible(this.viewModel.Filter != null);
    this.toolbar.MenuItemClick += new EventHandler<Toolbar.MenuItemClickEventArgs>(this.MenuItemClicked);
    // Once initialized, the tenant is present, so its colors can be applied right away; before
    // that, SearchAsync applies them.
    if (this.viewModel.IsInitialized)
      MenuItemCompat.SetIconTintList(this.toolbar.Menu.FindItem(Resource.Id.item_filter), this.viewModel.Tenant.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_text_disabled)));
    this.searchMenuItem = this.toolbar.Menu.FindItem(Resource.Id.item_search);
    this.searchMenuItem.SetOnActionExpandListener((IMenuItemOnActionExpandListener) this);
    this.searchView = this.searchMenuItem.ActionView as SearchView;
    this.searchView.LayoutParameters = (ViewGroup.LayoutParams) new ViewGroup.LayoutParams(-1, -2);
    this.searchView.MaxWidth = int.MaxValue;
    this.searchView.QueryHint = this.localizationService.Get("Views:SelectTenant:SearchTabHeader");
    // Restores the stored query without submitting it, so recreating the view does not start a
    // search.
    this.searchView.SetQuery(this.viewModel.Search, false);
    this.searchView.QueryTextChange += new EventHandler<SearchView.QueryTextChangeEventArgs>(this.QueryTextChanged);
    this.searchView.QueryTextSubmit += new EventHandler<SearchView.QueryTextSubmitEventArgs>(this.QueryTextSubmitted);
    this.searchView.SuggestionClick += new EventHandler<SearchView.SuggestionClickEventArgs>(this.SuggestionClicked);
    this.searchView.SuggestionSelect += new EventHandler<SearchView.SuggestionSelectEventArgs>(this.SuggestionSelected);
    // The suggestion adapter starts without a cursor and maps column "suggest_text_1" onto each
    // row's text_view_title; QueryTextChanged supplies the cursors.
    this.suggestionsCursorAdapter = new SimpleCursorAdapter((Context) this.Activity, Resource.Layout.view_search_suggestion_item, (ICursor) null, new string[1]
    {
      "suggest_text_1"
    }, new int[1]{ Resource.Id.text_view_title }, 2);
    this.searchView.SuggestionsAdapter = (CursorAdapter) this.suggestionsCursorAdapter;
    this.searchView.FindViewById(Resource.Id.search_plate).SetBackgroundColor(global::Android.Graphics.Color.Transparent);
    // A new pool is made for each view; every inner list shares it, and OnDestroyView disposes it.
    this.recycledViewPool = new RecyclerView.RecycledViewPool();
    this.recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
    this.recyclerView.HasFixedSize = true;
    RecyclerLinearLayoutManager linearLayoutManager = new RecyclerLinearLayoutManager(this.Activity, 1)
    {
      ItemPrefetchEnabled = false
    };
    this.recyclerView.SetLayoutManager((RecyclerView.LayoutManager) linearLayoutManager);
    // The outer row count is the number of parts, plus one when the filter row exists.
    this.adapter = new RecyclerViewAdapter(this.viewModel.SearchResultParts.Count<SearchResultPart>() + (this.filters != null ? 1 : 0))
    {
      ViewResourceProvider = (Func<int, int>) (position => this.GetSearchResultPartViewResource(position)),
      InitializationProvider = (Action<RecyclerViewHolder, int>) ((viewHolder, viewResource) => this.InitializeSearchResultPart(viewHolder)),
      BindingProvider = (Action<RecyclerViewHolder, int>) ((viewHolder, position) => this.BindSearchResultPart(viewHolder, position)),
      UnbindingProvider = (Action<RecyclerViewHolder>) (viewHolder => this.UnbindSearchResultPart(viewHolder))
    };
    this.recyclerView.SetAdapter((RecyclerView.Adapter) this.adapter);
    // Guards against stacking a second spacing decoration on the list.
    if (this.recyclerView.ItemDecorationCount > 0)
      this.recyclerView.RemoveItemDecorationAt(0);
    this.recyclerView.AddItemDecoration((RecyclerView.ItemDecoration) new SpaceItemDecoration()
    {
      // A vertical gap follows every row but the last. Example: 3 parts plus the filter row make 4
      // rows, so positions 0 to 2 get verticalRowPadding and position 3 gets 0.
      VerticalSpaceProvider = (Func<int, int>) (position => position < this.viewModel.SearchResultParts.Count<SearchResultPart>() + (this.filters != null ? 1 : 0) - 1 ? this.verticalRowPadding : 0)
    });
    this.recyclerView.SetItemAnimator((RecyclerView.ItemAnimator) null);
    if (this.viewModel.IsInitialized)
      this.serviceUnavailableButton.SetTextColor(this.viewModel.Tenant.HighlightColor.ToColor());
    return view;
  }

  /// <summary>
  /// Unhooks every event handler attached in OnCreateView, disposes the wrappers of the views and
  /// adapters, and nulls the fields. Posted callbacks check IsResumed before touching any of them.
  /// </summary>
  public override void OnDestroyView()
  {
    if (this.serviceUnavailableButton != null)
    {
      this.serviceUnavailableButton.Click -= new EventHandler(this.RefreshClicked);
      this.serviceUnavailableButton.Dispose();
      this.serviceUnavailableButton = (MaterialButton) null;
    }
    if (this.serviceUnavailableTextView != null)
    {
      this.serviceUnavailableTextView.Dispose();
      this.serviceUnavailableTextView = (TextView) null;
    }
    if (this.serviceUnavailableLinearLayout != null)
    {
      this.serviceUnavailableLinearLayout.Dispose();
      this.serviceUnavailableLinearLayout = (LinearLayout) null;
    }
    if (this.emptyTextView != null)
    {
      this.emptyTextView.Dispose();
      this.emptyTextView = (TextView) null;
    }
    if (this.recycledViewPool != null)
    {
      this.recycledViewPool.Dispose();
      this.recycledViewPool = (RecyclerView.RecycledViewPool) null;
    }
    if (this.recyclerView != null)
    {
      // The layout manager and adapter are detached before the list itself is disposed.
      this.recyclerView.GetLayoutManager()?.Dispose();
      this.recyclerView.SetLayoutManager((RecyclerView.LayoutManager) null);
      this.recyclerView.SetAdapter((RecyclerView.Adapter) null);
      this.recyclerView.Dispose();
      this.recyclerView = (RecyclerView) null;
    }
    if (this.adapter != null)
    {
      this.adapter.Dispose();
      this.adapter = (RecyclerViewAdapter) null;
    }
    if (this.suggestionsCursorAdapter != null)
    {
      this.suggestionsCursorAdapter.Dispose();
      this.suggestionsCursorAdapter = (SimpleCursorAdapter) null;
    }
    if (this.searchView != null)
    {
      this.searchView.SuggestionSelect -= new EventHandler<SearchView.SuggestionSelectEventArgs>(this.SuggestionSelected);
      this.searchView.SuggestionClick -= new EventHandler<SearchView.SuggestionClickEventArgs>(this.SuggestionClicked);
      this.searchView.QueryTextSubmit -= new EventHandler<SearchView.QueryTextSubmitEventArgs>(this.QueryTextSubmitted);
      this.searchView.QueryTextChange -= new EventHandler<SearchView.QueryTextChangeEventArgs>(this.QueryTextChanged);
      this.searchView.Dispose();
      this.searchView = (SearchView) null;
    }
    if (this.searchMenuItem != null)
    {
      this.searchMenuItem.SetOnActionExpandListener((IMenuItemOnActionExpandListener) null);
      this.searchMenuItem.Dispose();
      this.searchMenuItem = (IMenuItem) null;
    }
    if (this.toolbar != null)
    {
      this.toolbar.MenuItemClick -= new EventHandler<Toolbar.MenuItemClickEventArgs>(this.MenuItemClicked);
      this.toolbar.Dispose();
      this.toolbar = (MaterialToolbar) null;
    }
    if (this.loadingView != null)
    {
      this.loadingView.Dispose();
      this.loadingView = (LoadingView) null;
    }
    // View resources held by the navigation service are released after the base teardown.
    base.OnDestroyView();
    this.navigationService.FreeViewResources();
  }

  /// <summary>
  /// Every resume reports activity to the service in the background. Returning with loaded data
  /// redraws everything from the view model; otherwise it shows loading and starts SearchAsync. The
  /// search field is expanded each time, since collapsing it leaves the screen.
  /// </summary>
  public override void OnResume()
  {
    base.OnResume();
    this.navigationService.SetDayNightBar((Fragment) this);
    Task.Run((Func<Task>) (async () => await this.vodService.Events.SendActivityAsync()));
    if (this.viewModel.IsInitialized)
    {
      this.navigationService.FreeAllViewResources();
      // The filter list is rebuilt before the adapter count is set, so the filter row is counted.
      this.LoadFilters();
      this.serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;
      // Unlike OnCreateView, this sets the empty label from the parts alone, whether or not a
      // query is stored.
      this.emptyTextView.Visibility = this.viewModel.SearchResultParts.Any<SearchResultPart>() ? ViewStates.Gone : ViewStates.Visible;
      this.adapter.NotifyChanged(this.viewModel.SearchResultParts.Count() + (this.filters != null ? 1 : 0));
      this.loadingView.SetIsLoading(false, false);
      this.toolbar.Menu.FindItem(Resource.Id.item_filter).SetVisible(this.viewModel.Filter != null);
    }
    else
    {
      // A first visit, or one after a reset, shows loading and hides the filter item until
      // SearchAsync decides.
      this.loadingView.SetIsLoading(true, false);
      this.toolbar.Menu.FindItem(Resource.Id.item_filter).SetVisible(false);
      Task.Run((Func<Task>) (async () => await this.SearchAsync()));
    }
    this.searchMenuItem.ExpandActionView();
  }

  /// <summary>
  /// Hides the soft keyboard for this view's window when the screen pauses.
  /// </summary>
  public override void OnPause()
  {
    base.OnPause();
    (this.Activity.GetSystemService("input_method") as InputMethodManager).HideSoftInputFromWindow(this.View.WindowToken, HideSoftInputFlags.None);
  }

  /// <summary>
  /// Removes the listener registered in OnCreate under the same key.
  /// </summary>
  public override void OnDestroy()
  {
    this.Activity.SupportFragmentManager.ClearFragmentResultListener(this.viewModel.InstanceId + "-FilterChanged");
    base.OnDestroy();
  }

  /// <summary>
  /// Collapsing the search field leaves the screen by navigating up; returning false keeps the
  /// action view from collapsing.
  /// </summary>
  public bool OnMenuItemActionCollapse(IMenuItem item)
  {
    Navigation.FindNavController(this.Activity, Resource.Id.nav_host_fragment_root).NavigateUp();
    return false;
  }

  /// <summary>
  /// Allows the search item to expand, which OnResume requests every time.
  /// </summary>
  public bool OnMenuItemActionExpand(IMenuItem item) => true;

  /// <summary>
  /// Ignores any other key. For a changed filter, it clears the loaded data, stores the filter from
  /// the bundle, empties the list, shows loading, hides the filter item and starts FilterAsync.
  /// </summary>
  public void OnFragmentResult(string requestKey, Bundle bundle)
  {
    if (!(requestKey == this.viewModel.InstanceId + "-FilterChanged"))
      return;
    // Resetting IsInitialized makes FilterAsync post its UI update once its data arrives.
    this.viewModel.IsInitialized = false;
    this.viewModel.SearchResultParts = (IEnumerable<SearchResultPart>) new List<SearchResultPart>();
    this.viewModel.SearchResult = (SearchResult) null;
    this.viewModel.Filter = bundle.GetValue<ContentFilter>("Filter");
    this.adapter.NotifyChanged(0);
    this.loadingView.SetIsLoading(true, true);
    this.toolbar.Menu.FindItem(Resource.Id.item_filter).SetVisible(false);
    Task.Run((Func<Task>) (async () => await this.FilterAsync()));
  }
}
