using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.OS;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Content.Res;
using Android.Gms.Cast.Framework;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.AppBar;
using Google.Android.Material.Button;
using AndroidX.RecyclerView.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using Bumptech.Glide.Load.Resource.Bitmap;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Seasons;
using PrileFen.App.Common.Services.Vod.Series;
using PrileFen.App.Common.Services.Vod.Videos;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.ViewModels.Details;
using PrileFen.App.Android.Common.Views;
using _Microsoft.Android.Resource.Designer;
using CV=PrileFen.App.Common.Services.Vod.Collections;
using VS=PrileFen.App.Common.Services.Vod.Seasons;
using VSR=PrileFen.App.Common.Services.Vod.Series;
using VV=PrileFen.App.Common.Services.Vod.Videos;

namespace PrileFen.App.Android.Common.Fragments.Details
{
  /// <summary>
  /// Data that must outlive the view lives in the view model; most view fields below are assigned
  /// in OnCreateView and set back to null in OnDestroyView.
  /// </summary>
  public class CollectionFragment: AndroidX.Fragment.App.Fragment
  {
    #region Fields

    /// <summary>
    /// Width-to-height ratio of suggestion thumbnails. GetSuggestionItemHeight divides the item
    /// width by it, so a 320 px wide thumbnail is 180 px tall before the title line is added.
    /// </summary>
    private readonly double suggestionAspectRatio = 16.0 / 9.0;

    /// <summary>
    /// Services are fetched once in OnCreate and used by every later callback, including the
    /// background tasks.
    /// </summary>
    private VodService vodService;
    private LocalizationService localizationService;
    private ImagingService imagingService;
    private NavigationService navigationService;

    /// <summary>
    /// Full-screen spinner shown while the collection loads; OnCreateView gives it a 1.5 second
    /// indicator delay, while the per-item spinners use no delay.
    /// </summary>
    private LoadingView loadingView;
    /// <summary>
    /// Shown only when the collection lookup fails with NotFound; its button retries the load
    /// through RefreshClicked.
    /// </summary>
    private LinearLayout serviceUnavailableLinearLayout;
    private TextView serviceUnavailableTextView;
    private MaterialButton serviceUnavailableButton;
    /// <summary>
    /// Container behind both toolbars; the scroll listener sets its background alpha and elevation.
    /// </summary>
    private FrameLayout toolbarFrameLayout;
    /// <summary>
    /// Two stacked toolbars with the same title. The scroll listener shows darkToolbar, whose icons
    /// use the night text color, near the top of the page and switches to toolbar by swapping their
    /// alpha once the page has scrolled.
    /// </summary>
    private MaterialToolbar toolbar;
    private MaterialToolbar darkToolbar;
    private RecyclerView recyclerView;
    /// <summary>
    /// Given only to the partner-logo RecyclerView of each header, so logo views can be shared when
    /// a header is bound again.
    /// </summary>
    private RecyclerView.RecycledViewPool recycledViewPool;
    /// <summary>
    /// Its Handler recomputes the toolbar appearance from the scroll offset; it is also called
    /// directly after loading, after resuming and once at view creation.
    /// </summary>
    private RecyclerScrollListener recyclerScrollListener;
    /// <summary>
    /// Outer adapter for the header, item boxes and suggestions row. Its row count stays 0 until
    /// the collection is loaded, so the binding and span callbacks that read viewModel.Collection
    /// run only once it exists.
    /// </summary>
    private RecyclerViewAdapter adapter;
    /// <summary>
    /// Inner adapter of the suggestions row while that row is bound; BindContentItem sets it and
    /// UnbindContentItem sets it to null.
    /// </summary>
    private RecyclerViewAdapter suggestionsAdapter;
    /// <summary>
    /// Pixel values computed once in OnCreate from 20 dp and 30 dp.
    /// </summary>
    private int horizontalFragmentPadding;
    private int verticalRowPadding;
    /// <summary>
    /// Holds the tenant, the loaded collection, the collection's watchlist flag, the saved scroll
    /// state of the suggestions row and whether loading has finished.
    /// </summary>
    private CollectionViewModel viewModel;
    /// <summary>
    /// True from a header watchlist tap until ToggleWatchlistAsync finishes; while set, the header
    /// button is disabled, its spinner shows and further taps are ignored.
    /// </summary>
    private bool isTogglingWatchlist;
    /// <summary>
    /// Pending suggestion loads. Being a stack, the most recently queued action runs first when the
    /// queue drains.
    /// </summary>
    private readonly Stack<Action> loadingActions = new Stack<Action>();

    #endregion

    #region Asynchronous methods

    /// <summary>
    /// Runs on a background task started from a long-press menu, after the caller has set
    /// IsChangingState and redrawn the item. The watchlist call is chosen by the item's runtime
    /// type: episodes and seasons add their parent series, so the series id, not the episode or
    /// season id, goes to the service.
    /// </summary>
    private async Task AddToWatchlistAsync(IContentItem contentItem)
    {
      // Every exception is caught below; nothing is rethrown and no alert is shown.
      try {
        if (contentItem is Movie) {
          await vodService.Watchlist.AddMovieToWatchlistAsync(contentItem.Id);
        }
        if (contentItem is Episode episode) {
          await vodService.Watchlist.AddSeriesToWatchlistAsync(episode.Season.Series.Id);
        }
        if (contentItem is Season season) {
          await vodService.Watchlist.AddSeriesToWatchlistAsync(season.Series.Id);
        }
        if (contentItem is VSR::Series series) {
          await vodService.Watchlist.AddSeriesToWatchlistAsync(series.Id);
        }
        if (contentItem is CV::Collection collection) {
          await vodService.Watchlist.AddCollectionToWatchlistAsync(collection.Id);
        }
        // Item state is changed on the main looper even when the fragment is not resumed, so the
        // full rebind in OnResume shows the new state later; only the immediate redraw is skipped.
        new Handler(Looper.MainLooper).Post(() => {
          contentItem.IsOnWatchlist = true;
          contentItem.IsChangingState = false;
          if (!IsResumed) {
            return;
          }
          // The item can be in the main list or among the suggestions. Main-list positions are
          // shifted by 1 for the header. The count passed is 1 + number of items, plus 1 only when
          // Suggestions is enabled and at least one suggestion exists; e.g. 6 items with 4
          // suggestions give 8, and the item at index 2 is redrawn at position 3.
          if (viewModel.Collection.ContentItems.Contains(contentItem)) {
            adapter.NotifyChanged(
              1 + viewModel.Collection.ContentItems.Count() + ((viewModel.Tenant.Features.Contains(Feature.Suggestions) && viewModel.Collection.Suggestions.Any()) ? 1 : 0),
              new PrileFen.App.Common.Services.Range(1 + viewModel.Collection.ContentItems.ToList().IndexOf(contentItem), 1 + viewModel.Collection.ContentItems.ToList().IndexOf(contentItem))
            );
          } else if (viewModel.Collection.Suggestions.Contains(contentItem)) {
            // Suggestion positions are not shifted because the inner adapter has no header row.
            suggestionsAdapter.NotifyChanged(viewModel.Collection.Suggestions.Count, new PrileFen.App.Common.Services.Range(viewModel.Collection.Suggestions.IndexOf(contentItem), viewModel.Collection.Suggestions.IndexOf(contentItem)));
          }
        });
      } catch {
        // Failure path: the item keeps its previous watchlist state; only its busy flag is cleared
        // so the spinner goes away.
        new Handler(Looper.MainLooper).Post(() => {
          contentItem.IsChangingState = false;
          if (!IsResumed) {
            return;
          }
          if (viewModel.Collection.ContentItems.Contains(contentItem)) {
            adapter.NotifyChanged(
              1 + viewModel.Collection.ContentItems.Count() + ((viewModel.Tenant.Features.Contains(Feature.Suggestions) && viewModel.Collection.Suggestions.Any()) ? 1 : 0),
              new PrileFen.App.Common.Services.Range(1 + viewModel.Collection.ContentItems.ToList().IndexOf(contentItem), 1 + viewModel.Collection.ContentItems.ToList().IndexOf(contentItem))
            );
          } else if (viewModel.Collection.Suggestions.Contains(contentItem)) {
            suggestionsAdapter.NotifyChanged(viewModel.Collection.Suggestions.Count, new PrileFen.App.Common.Services.Range(viewModel.Collection.Suggestions.IndexOf(contentItem), viewModel.Collection.Suggestions.IndexOf(contentItem)));
          }
        });
      }
    }

    /// <summary>
    /// Counterpart of AddToWatchlistAsync: episodes and seasons remove their whole series, and the
    /// success path sets IsOnWatchlist to false before the same redraw.
    /// </summary>
    private async Task RemoveFromWatchlistAsync(IContentItem contentItem)
    {
      try {
        if (contentItem is Movie) {
          await vodService.Watchlist.RemoveMovieFromWatchlistAsync(contentItem.Id);
        }
        if (contentItem is Episode episode) {
          await vodService.Watchlist.RemoveSeriesFromWatchlistAsync(episode.Season.Series.Id);
        }
        if (contentItem is Season season) {
          await vodService.Watchlist.RemoveSeriesFromWatchlistAsync(season.Series.Id);
        }
        if (contentItem is VSR::Series series) {
          await vodService.Watchlist.RemoveSeriesFromWatchlistAsync(series.Id);
        }
        if (contentItem is CV::Collection collection) {
          await vodService.Watchlist.RemoveCollectionFromWatchlistAsync(collection.Id);
        }

        // Same main-looper update as in AddToWatchlistAsync, with the watchlist flag cleared
        // instead of set.
        new Handler(Looper.MainLooper).Post(() => {
          contentItem.IsOnWatchlist = false;
          contentItem.IsChangingState = false;
          if (!IsResumed) {
            return;
          }
          if (viewModel.Collection.ContentItems.Contains(contentItem)) {
            adapter.NotifyChanged(
              1 + viewModel.Collection.ContentItems.Count() + ((viewModel.Tenant.Features.Contains(Feature.Suggestions) && viewModel.Collection.Suggestions.Any()) ? 1 : 0),
              new PrileFen.App.Common.Services.Range(1 + viewModel.Collection.ContentItems.ToList().IndexOf(contentItem), 1 + viewModel.Collection.ContentItems.ToList().IndexOf(contentItem))
            );
          } else if (viewModel.Collection.Suggestions.Contains(contentItem)) {
            suggestionsAdapter.NotifyChanged(viewModel.Collection.Suggestions.Count, new PrileFen.App.Common.Services.Range(viewModel.Collection.Suggestions.IndexOf(contentItem), viewModel.Collection.Suggestions.IndexOf(contentItem)));
          }
        });
      } catch {
        // Failure path: only the busy flag is cleared and the item is redrawn with its old state.
        new Handler(Looper.MainLooper).Post(() => {
          contentItem.IsChangingState = false;
          if (!IsResumed) {
            return;
          }
          if (viewModel.Collection.ContentItems.Contains(contentItem)) {
            adapter.NotifyChanged(
              1 + viewModel.Collection.ContentItems.Count() + ((viewModel.Tenant.Features.Contains(Feature.Suggestions) && viewModel.Collection.Suggestions.Any()) ? 1 : 0),
              new PrileFen.App.Common.Services.Range(1 + viewModel.Collection.ContentItems.ToList().IndexOf(contentItem), 1 + viewModel.Collection.ContentItems.ToList().IndexOf(contentItem))
            );
          } else if (viewModel.Collection.Suggestions.Contains(contentItem)) {
            suggestionsAdapter.NotifyChanged(viewModel.Collection.Suggestions.Count, new PrileFen.App.Common.Services.Range(viewModel.Collection.Suggestions.IndexOf(contentItem), viewModel.Collection.Suggestions.IndexOf(contentItem)));
          }
        });
      }
    }

    #endregion

    #region Delayed tasks common

    /// <summary>
    /// Pushes a load and tries to drain the queue at once, so when the list is not settling the
    /// action runs within this call.
    /// </summary>
    private void QueueLoadingAction(Action action)
    {
      loadingActions.Push(action);
      ExecuteLoadingActions();
    }

    /// <summary>
    /// Leaves actions queued while the list is settling after a fling; the grid layout manager's
    /// ScrollStateHandler calls this again, which drains them once the state has changed.
    /// </summary>
    private void ExecuteLoadingActions()
    {
      if (recyclerView.ScrollState == RecyclerView.ScrollStateSettling) {
        return;
      }

      // TryPop loops until the stack is empty, so actions pushed while this loop runs are also
      // executed in this pass.
      while (loadingActions.TryPop(out Action action)) {
        action();
      }
    }

    #endregion

    #region Event handlers

    /// <summary>
    /// Shared by the back buttons of both toolbars; navigates up through the root navigation host.
    /// </summary>
    private void CloseClicked(object sender, EventArgs e)
    {
      AndroidX.Navigation.Navigation.FindNavController((global::Android.App.Activity)Activity, Resource.Id.nav_host_fragment_root).NavigateUp();
    }

    /// <summary>
    /// Share is ignored until loading has finished because the intent needs the collection's web
    /// URI and title.
    /// </summary>
    private void MenuItemClicked(object sender, AndroidX.AppCompat.Widget.Toolbar.MenuItemClickEventArgs e)
    {
      if (!viewModel.IsInitialized) {
        return;
      }
      if (e.Item.ItemId == Resource.Id.item_share) {
        // Builds a plain-text send intent carrying the web URI and the title, and wraps it in the
        // system chooser with no chooser title.
        Intent sendIntent = new Intent();
        sendIntent.SetAction(Intent.ActionSend);
        sendIntent.PutExtra(Intent.ExtraText, viewModel.Collection.WebClientUri);
        sendIntent.PutExtra(Intent.ExtraTitle, viewModel.Collection.Title);
        sendIntent.SetType("text/plain");
        Intent shareIntent = Intent.CreateChooser(sendIntent, (string)null);
        Activity.StartActivity(shareIntent);
      }
    }

    /// <summary>
    /// Opens the text screen with the full synopsis. When a teaser exists it comes first, separated
    /// from the synopsis by two line breaks, so teaser and synopsis read as two paragraphs.
    /// </summary>
    private void SynopsisClicked(object sender, EventArgs e)
    {
      string text = viewModel.Collection.Synopsis;
      if (!string.IsNullOrWhiteSpace(viewModel.Collection.Teaser)) {
        text = viewModel.Collection.Teaser + "\n\n" + text;
      }
      Bundle arguments = new Bundle();
      arguments.SetValue("Title", viewModel.Collection.Title);
      arguments.SetValue("Text", text);
      AndroidX.Navigation.Navigation.FindNavController((global::Android.App.Activity)Activity, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_any_to_text, arguments);
    }

    /// <summary>
    /// A tap while a toggle is running does nothing.
    /// </summary>
    private void WatchlistClicked(object sender, EventArgs e)
    {
      if (isTogglingWatchlist) {
        return;
      }
      isTogglingWatchlist = true;
      // Redraws only the header (range 0 to 0) so the button is disabled and its spinner shows
      // before the background task starts; the count passed is the same as GetItemCount.
      adapter.NotifyChanged(
        1 + viewModel.Collection.ContentItems.Count() + ((viewModel.Tenant.Features.Contains(Feature.Suggestions)) ? 1 : 0),
        new PrileFen.App.Common.Services.Range(0, 0)
      );
      Task.Run(async () => await ToggleWatchlistAsync());
    }

    /// <summary>
    /// Retry from the service-unavailable view: shows the full-screen spinner and reloads on a
    /// background task.
    /// </summary>
    private void RefreshClicked(object sender, EventArgs e)
    {
      loadingView.SetIsLoading(true, false);
      Task.Run(async () => await LoadCollectionDetailsAsync());
    }

    #endregion

    #region Sizes

    /// <summary>
    /// Width available for items: the list width minus the side padding on both sides, e.g. 1080 px
    /// with 40 px padding gives 1000 px.
    /// </summary>
    private int GetRowWidth()
    {
      return recyclerView.Width - 2 * horizontalFragmentPadding;
    }

    /// <summary>
    /// One item per row below 960 dp of list width, two at or above it; item widths, span sizes and
    /// the last-row spacing all depend on this.
    /// </summary>
    private int GetItemsPerRow()
    {
      return (recyclerView.Width < Resources.DisplayMetrics.DpToPx(960) ? 1 : 2);
    }

    /// <summary>
    /// The gap between items in a row is twice the side padding, so one item per row gives 0 and
    /// two give 2 × padding.
    /// </summary>
    private int GetRowInterItemSpacings()
    {
      return 2 * horizontalFragmentPadding * (GetItemsPerRow() - 1);
    }

    /// <summary>
    /// Row width left for the items themselves once the gaps are taken out.
    /// </summary>
    private int GetRowItemsWidth()
    {
      return GetRowWidth() - GetRowInterItemSpacings();
    }

    /// <summary>
    /// Example with two per row: a 2000 px list and 40 px padding give row width 1920, one 80 px
    /// gap, 1840 px for items and 920 px each; integer division drops any remainder.
    /// </summary>
    private int GetItemWidth()
    {
      return GetRowItemsWidth() / GetItemsPerRow();
    }

    /// <summary>
    /// Box height starts at a third of the box width and is reduced for larger boxes. If the 160 dp
    /// and 220 dp thresholds come to 320 and 440 px: width 600 gives 198, kept as is; width 1200
    /// gives 396, scaled by 3/4 to 297; width 1500 gives 495, scaled by 9/16 to 278.
    /// </summary>
    private int GetItemHeight()
    {
      int desiredHeight = (int)(GetItemWidth() * 0.33);
      if (desiredHeight < Resources.DisplayMetrics.DpToPx(160)) {
        return desiredHeight;
      }
      if (desiredHeight < Resources.DisplayMetrics.DpToPx(220)) {
        return (int)(desiredHeight / 4.0 * 3);
      }
      return (int)(desiredHeight / 16.0 * 9);
    }

    /// <summary>
    /// Rows of item boxes, rounded up: 5 items at 2 per row give 3 rows. The vertical spacing uses
    /// this to find the last row.
    /// </summary>
    private int GetNumberOfRows()
    {
      return (int)Math.Ceiling(1.0 * viewModel.Collection.ContentItems.Count() / GetItemsPerRow());
    }

    /// <summary>
    /// Gap between suggestion thumbnails: 10 dp on lists narrower than 480 dp, 15 dp otherwise.
    /// </summary>
    private int GetSuggestionInterItemSpacing()
    {
      if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(480)) {
        return (int)Resources.DisplayMetrics.DpToPx(10);
      }
      return (int)Resources.DisplayMetrics.DpToPx(15);
    }

    /// <summary>
    /// On narrow lists, as many 140 dp thumbnails as fit, counting one gap per thumbnail with one
    /// gap added to the row width because n thumbnails need only n - 1 gaps, and never fewer than
    /// 1. Example: row 900 px, gap 20 px, 140 dp = 280 px gives floor(920 / 300) = 3. Wider lists
    /// use fixed counts from 2 to 5 by width band.
    /// </summary>
    private int GetSuggestionItemsPerRow()
    {
      if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(480)) {
        return (int)Math.Max(1, Math.Floor((GetRowWidth() + GetSuggestionInterItemSpacing()) / (Resources.DisplayMetrics.DpToPx(140) + GetSuggestionInterItemSpacing())));
      }
      if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(720)) {
        return 2;
      }
      if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(960)) {
        return 3;
      }
      if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(1200)) {
        return 4;
      }
      return 5;
    }

    /// <summary>
    /// Total gap width in one visible set of suggestions: one gap fewer than the thumbnails per
    /// row.
    /// </summary>
    private int GetSuggestionRowInterItemSpacings()
    {
      return GetSuggestionInterItemSpacing() * (GetSuggestionItemsPerRow() - 1);
    }

    private int GetSuggestionRowItemsWidth()
    {
      return GetRowWidth() - GetSuggestionRowInterItemSpacings();
    }

    /// <summary>
    /// Width per suggestion so the chosen number fills the row exactly; continuing the example,
    /// (900 - 2 × 20) / 3 = 286 px.
    /// </summary>
    private int GetSuggestionItemWidth()
    {
      return GetSuggestionRowItemsWidth() / GetSuggestionItemsPerRow();
    }

    /// <summary>
    /// Thumbnail at 16:9 plus GetTextHeight(14) for the outer title line shown beneath it.
    /// </summary>
    private int GetSuggestionItemHeight()
    {
      return (int)(GetSuggestionItemWidth() / suggestionAspectRatio + Resources.DisplayMetrics.GetTextHeight(14));
    }
    #endregion

    #region Content items generic

    /// <summary>
    /// Maps an outer position to a layout id, which also serves as the view type that
    /// UnbindContentItem compares. With 4 items, position 0 is the header, 1 to 4 are item boxes
    /// and 5 is the suggestions row; position 5 exists only when GetItemCount includes it.
    /// </summary>
    private int GetContentItemViewResource(int position)
    {
      if (position == 0) {
        return Resource.Layout.view_collection_header;
      }
      position--;
      if (position == viewModel.Collection.ContentItems.Count()) {
        return Resource.Layout.view_collection_suggestions;
      }
      return Resource.Layout.view_right_summary_box;
    }
    #endregion

    #region Content item views

    /// <summary>
    /// Runs once per new holder: registers the views the bind methods later fetch with GetView and
    /// applies settings that do not change between bindings, such as fixed texts, tints and layout
    /// managers.
    /// </summary>
    private void InitializeContentItem(RecyclerViewHolder viewHolder, int viewResource)
    {
      if (viewResource == Resource.Layout.view_collection_header) {
        viewHolder.RegisterView<ImageView>(Resource.Id.image_view_background);
        viewHolder.RegisterView<View>(Resource.Id.view_separator);
        viewHolder.RegisterView<ImageView>(Resource.Id.image_view_title_logo);
        viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
        viewHolder.RegisterView<TextView>(Resource.Id.text_view_teaser);
        viewHolder.RegisterView<FrameLayout>(Resource.Id.frame_layout_partners);
        viewHolder.RegisterView<TextView>(Resource.Id.text_view_partners_title);
        // Partner logos share the fragment's view pool, run without item animations and are laid
        // out from the far end because the horizontal layout is reversed.
        RecyclerView partnersRecyclerView = viewHolder.RegisterView<RecyclerView>(Resource.Id.recycler_view_partners);
        partnersRecyclerView.SetRecycledViewPool(recycledViewPool);
        partnersRecyclerView.SetItemAnimator(null);
        RecyclerLinearLayoutManager layoutManager = new RecyclerLinearLayoutManager(Activity, LinearLayoutManager.Horizontal) {
          ItemPrefetchEnabled = false,
          ReverseLayout = true
        };
        partnersRecyclerView.SetLayoutManager(layoutManager);
        DarkMoreTextView synopsisTextView = viewHolder.RegisterView<DarkMoreTextView>(Resource.Id.dark_more_text_view_synopsis);
        synopsisTextView.MoreButtonText = localizationService.Get("Views:Main:EllipsisLabel");
        synopsisTextView.MoreButtonTint = viewModel.Tenant.HighlightColor.ToColor();
        // The watchlist background and controls are removed from the layout when the tenant lacks
        // the Watchlist feature.
        viewHolder.RegisterView<View>(Resource.Id.view_watchlist_background).Visibility = viewModel.Tenant.Features.Contains(Feature.Watchlist) ? ViewStates.Visible : ViewStates.Gone;
        viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_watchlist).Visibility = viewModel.Tenant.Features.Contains(Feature.Watchlist) ? ViewStates.Visible : ViewStates.Gone;
        LoadingView watchlistLoadingView = viewHolder.RegisterView<LoadingView>(Resource.Id.loading_view_watchlist);
        // Below 720 dp the watchlist spinner gets zero width with weight 1 so it stretches within
        // its row; on wider lists it wraps its content.
        if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(720)) {
          watchlistLoadingView.LayoutParameters = new LinearLayout.LayoutParams(
            0,
            ViewGroup.LayoutParams.WrapContent,
            1
          );
        } else {
          watchlistLoadingView.LayoutParameters = new LinearLayout.LayoutParams(
            ViewGroup.LayoutParams.WrapContent,
            ViewGroup.LayoutParams.WrapContent
          );
        }
        watchlistLoadingView.ProgressIndicatorDelay = TimeSpan.Zero;
        watchlistLoadingView.IsSmallProgressIndicator = true;
        watchlistLoadingView.ProgressIndicatorTint = viewModel.Tenant.HighlightColor.ToColor();
        MaterialButton watchlistButton = viewHolder.RegisterView<MaterialButton>(Resource.Id.button_watchlist);
        watchlistButton.Text = localizationService.Get("Views:Collection:WatchlistButton");
        // The button background uses the tenant highlight color, with the disabled button color
        // passed for the disabled state used while a toggle runs.
        watchlistButton.SupportBackgroundTintList = viewModel.Tenant.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
      } else if (viewResource == Resource.Layout.view_collection_suggestions) {
        // The suggestions row gets a fixed header text and a horizontal list without prefetch or
        // item animations; its adapter is created in every bind.
        viewHolder.RegisterView<TextView>(Resource.Id.text_view_title).Text = localizationService.Get("Views:Collection:SuggestionsHeader");
        RecyclerView suggestionsRecyclerView = viewHolder.RegisterView<RecyclerView>(Resource.Id.recycler_view);
        suggestionsRecyclerView.HasFixedSize = true;
        suggestionsRecyclerView.SetItemAnimator(null);
        RecyclerLinearLayoutManager layoutManager = new RecyclerLinearLayoutManager(Activity, LinearLayoutManager.Horizontal) {
          ItemPrefetchEnabled = false
        };
        suggestionsRecyclerView.SetLayoutManager(layoutManager);
      } else {
        // Item boxes: title, subtitle, summary, optional indicator, thumbnail and a spinner placed
        // over the thumbnail.
        viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
        viewHolder.RegisterView<TextView>(Resource.Id.text_view_subtitle);
        viewHolder.RegisterView<TextView>(Resource.Id.text_view_summary);
        viewHolder.RegisterView<TextView>(Resource.Id.text_view_indicator_title);
        viewHolder.RegisterView<TextView>(Resource.Id.text_view_indicator_subtitle);
        viewHolder.RegisterView<FrameLayout>(Resource.Id.frame_layout_indicator);
        viewHolder.RegisterView<ImageView>(Resource.Id.image_view);
        // The item spinner appears without delay over a darkened background while a watchlist
        // change for that item runs.
        LoadingView loadingView = viewHolder.RegisterView<LoadingView>(Resource.Id.loading_view_action);
        loadingView.ProgressIndicatorDelay = TimeSpan.Zero;
        loadingView.DarkenBackground = true;
        loadingView.IsSmallProgressIndicator = true;
      }
    }

    /// <summary>
    /// Fills a holder for one outer position. The header branch returns early; after that the
    /// position is shifted past the header so it can be compared with the item count.
    /// </summary>
    private void BindContentItem(RecyclerViewHolder viewHolder, int position)
    {
      if (position == 0) {
        int rowWidth = recyclerView.Width;
        // Header image height is 60% of the list height, clamped between 300 dp and 700 dp; e.g. a
        // 2000 px list with limits of 600 and 1400 px gives 1200 px.
        int headerHeight = (int)Math.Min(Math.Max(recyclerView.Height * 0.6, Resources.DisplayMetrics.DpToPx(300)), Resources.DisplayMetrics.DpToPx(700));
        ImageView backgroundImageView = viewHolder.GetView<ImageView>(Resource.Id.image_view_background);
        backgroundImageView.LayoutParameters = new FrameLayout.LayoutParams(
          ViewGroup.LayoutParams.MatchParent,
          headerHeight
        );
        View separatorView = viewHolder.GetView<View>(Resource.Id.view_separator);
        FrameLayout partnersFrameLayout = viewHolder.GetView<FrameLayout>(Resource.Id.frame_layout_partners);
        // The partner section and its separator appear only from 720 dp of width, and then only
        // when there is a partner title or at least one logo.
        if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(720)) {
          partnersFrameLayout.Visibility = ViewStates.Gone;
          separatorView.Visibility = ViewStates.Gone;
        } else {
          partnersFrameLayout.Visibility = (!string.IsNullOrWhiteSpace(viewModel.Collection.PartnersTitle) || viewModel.Collection.PartnerLogos.Any()) ? ViewStates.Visible : ViewStates.Gone;
          separatorView.Visibility = (!string.IsNullOrWhiteSpace(viewModel.Collection.PartnersTitle) || viewModel.Collection.PartnerLogos.Any()) ? ViewStates.Visible : ViewStates.Gone;
        }
        TextView partnersTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_partners_title);
        partnersTitleTextView.Visibility = !string.IsNullOrWhiteSpace(viewModel.Collection.PartnersTitle) ? ViewStates.Visible : ViewStates.Gone;
        partnersTitleTextView.Text = viewModel.Collection.PartnersTitle;
        RecyclerView partnersRecyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view_partners);
        // A new logo adapter is built on every header bind from the current PartnerLogos;
        // UnbindContentItem replaces it with an empty one.
        RecyclerViewAdapter partnerLogoAdapter = new RecyclerViewAdapter(viewModel.Collection.PartnerLogos.Count()) {
          ViewResourceProvider = (int subPosition) => {
            return Resource.Layout.view_partner_logo;
          },
          InitializationProvider = (RecyclerViewHolder holder, int viewResource) => {
            InitializePartnerLogo(holder);
          },
          BindingProvider = (RecyclerViewHolder holder, int subPosition) => {
            BindPartnerLogo(holder, subPosition);
          },
          UnbindingProvider = (RecyclerViewHolder holder) => {
            UnbindPartnerLogo(holder);
          }
        };
        partnersRecyclerView.SetAdapter(partnerLogoAdapter);
        // Reuses the decoration added on an earlier bind, since adding a new one each time would
        // stack them; the first logo gets no leading space and the others 16 dp.
        SpaceItemDecoration itemDecoration;
        if (partnersRecyclerView.ItemDecorationCount > 0) {
          itemDecoration = partnersRecyclerView.GetItemDecorationAt(0) as SpaceItemDecoration;
        } else {
          itemDecoration = new SpaceItemDecoration();
          partnersRecyclerView.AddItemDecoration(itemDecoration);
        }
        itemDecoration.HorizontalSpaceProvider = (int age) => age == 0 ? 0 : (int)Resources.DisplayMetrics.DpToPx(16);
        (partnersRecyclerView.GetLayoutManager() as RecyclerLinearLayoutManager).ScrollToPosition(0);

        // The logo list is hidden when there are no logos, even if the partner title is shown.
        partnersRecyclerView.Visibility = viewModel.Collection.PartnerLogos.Any() ? ViewStates.Visible : ViewStates.Gone;

        // The title logo may use the list width minus 20 dp per side, and the smaller of 100 dp or
        // a third of that width as height. The logo and the plain title text are shown
        // exclusively, depending on whether LightTitleLogo is set.
        double viewWidth = recyclerView.Width - 2 * Resources.DisplayMetrics.DpToPx(20);
        double maxTitleLogoHeight = Math.Min(Resources.DisplayMetrics.DpToPx(100), viewWidth * 0.33);
        ImageView titleLogoImageView = viewHolder.GetView<ImageView>(Resource.Id.image_view_title_logo);
        titleLogoImageView.Visibility = viewModel.Collection.LightTitleLogo != null ? ViewStates.Visible : ViewStates.Gone;
        TextView titleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
        titleTextView.Text = viewModel.Collection.Title;
        titleTextView.Visibility = viewModel.Collection.LightTitleLogo == null ? ViewStates.Visible : ViewStates.Gone;
        TextView teaserTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_teaser);
        teaserTextView.Visibility = (!string.IsNullOrWhiteSpace(viewModel.Collection.Teaser)) ? ViewStates.Visible : ViewStates.Gone;
        teaserTextView.Text = viewModel.Collection.Teaser;
        DarkMoreTextView synopsisTextView = viewHolder.GetView<DarkMoreTextView>(Resource.Id.dark_more_text_view_synopsis);
        synopsisTextView.Visibility = !string.IsNullOrWhiteSpace(viewModel.Collection.Synopsis) ? ViewStates.Visible : ViewStates.Gone;
        // Line breaks become spaces and runs of two or more spaces collapse to one, so two line
        // breaks between words end up as a single space in the collapsed synopsis.
        synopsisTextView.Text = Regex.Replace(
          (viewModel.Collection.Synopsis ?? string.Empty).Replace('\n', ' '),
          @"[ ]([ ])+",
          @" "
        );
        // Removing before adding keeps exactly one subscription when a recycled holder is bound
        // again; the same is done for the watchlist button.
        synopsisTextView.MoreClicked -= SynopsisClicked;
        synopsisTextView.MoreClicked += SynopsisClicked;
        LoadingView watchlistLoadingView = viewHolder.GetView<LoadingView>(Resource.Id.loading_view_watchlist);
        // Spinner and enabled state follow isTogglingWatchlist, while the icon follows the view
        // model's IsOnWatchlist rather than the collection object's flag.
        watchlistLoadingView.SetIsLoading(isTogglingWatchlist, true);
        MaterialButton watchlistButton = viewHolder.GetView<MaterialButton>(Resource.Id.button_watchlist);
        watchlistButton.Enabled = !isTogglingWatchlist;
        if (viewModel.IsOnWatchlist) {
          watchlistButton.SetIconResource(Resource.Drawable.icon_on_watchlist);
        } else {
          watchlistButton.SetIconResource(Resource.Drawable.icon_not_on_watchlist);
        }
        watchlistButton.Click -= WatchlistClicked;
        watchlistButton.Click += WatchlistClicked;
        // Falls back to the thumbnail when there is no background image; focal point coordinates
        // are passed only when the chosen image has them.
        JpegImage bestBackgroundImage = viewModel.Collection.BackgroundImage ?? viewModel.Collection.ThumbnailImage;
        imagingService.LoadImage(
          bestBackgroundImage,
          rowWidth,
          headerHeight,
          this,
          backgroundImageView,
          bestBackgroundImage?.FocalPoint?.X,
          bestBackgroundImage?.FocalPoint?.Y,
          true
        );
        imagingService.LoadImage(
          viewModel.Collection.LightTitleLogo,
          viewWidth,
          maxTitleLogoHeight,
          this,
          titleLogoImageView
        );
        return;
      }
      position--;
      if (position == viewModel.Collection.ContentItems.Count()) {
        // The horizontal list is set to exactly one suggestion item's height.
        RecyclerView suggestionsRecyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
        suggestionsRecyclerView.LayoutParameters = new LinearLayout.LayoutParams(
          ViewGroup.LayoutParams.MatchParent,
          GetSuggestionItemHeight()
        );
        RecyclerLinearLayoutManager suggestionsLayoutManager = suggestionsRecyclerView.GetLayoutManager() as RecyclerLinearLayoutManager;
        // Built anew on each bind with Suggestions.Count slots; slots not yet loaded are drawn as
        // blanks by BindSuggestion. The adapter is stored in suggestionsAdapter so watchlist
        // changes and RangeLoaded can redraw it.
        RecyclerViewAdapter suggestionsContentAdapter = new RecyclerViewAdapter(viewModel.Collection.Suggestions.Count) {
          ViewResourceProvider = (int subPosition) => {
            return Resource.Layout.view_thumbnail;
          },
          InitializationProvider = (RecyclerViewHolder viewHolder, int viewResource) => {
            InitializeSuggestion(viewHolder);
          },
          BindingProvider = (RecyclerViewHolder viewHolder, int position) => {
            BindSuggestion(viewHolder, position);
          },
          UnbindingProvider = (RecyclerViewHolder viewHolder) => {
            UnbindSuggestion(viewHolder);
          },
          ClickedHandler = (RecyclerViewHolder viewHolder) => {
            SuggestionClicked(viewHolder);
          },
          LongClickedHandler = (RecyclerViewHolder viewHolder) => {
            return SuggestionLongClicked(viewHolder);
          }
        };
        suggestionsRecyclerView.SetAdapter(suggestionsContentAdapter);
        suggestionsAdapter = suggestionsContentAdapter;
        SpaceItemDecoration itemDecoration;
        if (suggestionsRecyclerView.ItemDecorationCount > 0) {
          itemDecoration = suggestionsRecyclerView.GetItemDecorationAt(0) as SpaceItemDecoration;
        } else {
          itemDecoration = new SpaceItemDecoration();
          suggestionsRecyclerView.AddItemDecoration(itemDecoration);
        }
        // Every suggestion except the last gets a trailing gap.
        itemDecoration.HorizontalSpaceProvider = (int position) => {
          return position == viewModel.Collection.Suggestions.Count - 1 ? 0 : GetSuggestionInterItemSpacing();
        };
        // Restores the horizontal scroll position saved when this row was last unbound; a fresh
        // load clears the saved state, so the row then starts at the first suggestion.
        if (viewModel.SavedInnerLayoutManagerState != null) {
          suggestionsLayoutManager.OnRestoreInstanceState(viewModel.SavedInnerLayoutManagerState);
        } else {
          suggestionsLayoutManager.ScrollToPosition(0);
        }
        // Resubscribes once per bind so newly loaded ranges redraw this row; UnbindContentItem
        // removes the handler.
        viewModel.Collection.Suggestions.RangeLoaded -= SuggestionsRangeLoaded;
        viewModel.Collection.Suggestions.RangeLoaded += SuggestionsRangeLoaded;
      } else {
        // Item box branch. Sizes come from the grid helpers so one or two boxes fill each row.
        int itemWidth = GetItemWidth();
        int itemHeight = GetItemHeight();
        double textHeight = itemHeight;
        viewHolder.ItemView.LayoutParameters = new RecyclerView.LayoutParams(
          itemWidth,
          itemHeight
        );
        IContentItem contentItem = viewModel.Collection.ContentItems.ElementAt(position);
        TextView titleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
        TextView subtitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle);
        TextView summaryTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_summary);
        TextView indicatorTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_title);
        TextView indicatorSubtitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_subtitle);
        FrameLayout indicatorFrameLayout = viewHolder.GetView<FrameLayout>(Resource.Id.frame_layout_indicator);
        ImageView imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
        // Thumbnail and its spinner both take a third of the box width and its full height.
        imageView.LayoutParameters = new FrameLayout.LayoutParams((int)(GetItemWidth() * 0.33), ViewGroup.LayoutParams.MatchParent);
        LoadingView loadingView = viewHolder.GetView<LoadingView>(Resource.Id.loading_view_action);
        loadingView.LayoutParameters = new FrameLayout.LayoutParams((int)(GetItemWidth() * 0.33), ViewGroup.LayoutParams.MatchParent);
        // A symbol indicator shows its frame; a text indicator fills the title and subtitle, each
        // hidden when blank; any other indicator clears both texts.
        indicatorFrameLayout.Visibility = contentItem.Indicator is SymbolIndicator ? ViewStates.Visible : ViewStates.Gone;
        if (contentItem.Indicator is TextIndicator textIndicator) {
          indicatorTitleTextView.Visibility = !string.IsNullOrWhiteSpace(textIndicator.Title) ? ViewStates.Visible : ViewStates.Gone;
          indicatorTitleTextView.Text = textIndicator.Title;
          indicatorSubtitleTextView.Visibility = !string.IsNullOrWhiteSpace(textIndicator.Subtitle) ? ViewStates.Visible : ViewStates.Gone;
          indicatorSubtitleTextView.Text = textIndicator.Subtitle;
        } else {
          indicatorTitleTextView.Visibility = ViewStates.Gone;
          indicatorTitleTextView.Text = null;
          indicatorSubtitleTextView.Visibility = ViewStates.Gone;
          indicatorSubtitleTextView.Text = null;
        }
        titleTextView.Text = contentItem.ShortTitle;
        textHeight -= Resources.DisplayMetrics.GetTextHeight(16);
        subtitleTextView.Text = contentItem.ShortMetadataSummary;
        if (!string.IsNullOrWhiteSpace(contentItem.ShortMetadataSummary)) {
          textHeight -= Resources.DisplayMetrics.GetTextHeight(12);
          subtitleTextView.Visibility = ViewStates.Visible;
        } else {
          subtitleTextView.Visibility = ViewStates.Gone;
        }
        textHeight -= Resources.DisplayMetrics.DpToPx(4);
        summaryTextView.SetMaxLines((int)((textHeight - Resources.DisplayMetrics.DpToPx(20)) / Resources.DisplayMetrics.GetTextHeight(14)));
        summaryTextView.Text = Regex.Replace(
          (contentItem.Summary ?? string.Empty).Replace('\n', ' '),
          @"[ ]([ ])+",
          @" "
        );
        // The summary is hidden when blank, using the raw summary rather than the cleaned text.
        summaryTextView.Visibility = !string.IsNullOrWhiteSpace(contentItem.Summary) ? ViewStates.Visible : ViewStates.Gone;
        // The spinner follows the item's busy flag, with null treated as not busy.
        loadingView.SetIsLoading(contentItem.IsChangingState ?? false, true);
        // Loads the thumbnail for the image view's current size, centered on the focal point when
        // there is one.
        imagingService.LoadImage(
          contentItem.ThumbnailImage,
          imageView.Width,
          imageView.Height,
          this,
          imageView,
          contentItem.ThumbnailImage?.FocalPoint?.X,
          contentItem.ThumbnailImage?.FocalPoint?.Y,
          true
        );
      }
    }

    /// <summary>
    /// Releases what BindContentItem acquired, chosen by view type, which is the layout id.
    /// </summary>
    private void UnbindContentItem(RecyclerViewHolder viewHolder) {
      if (viewHolder.ItemViewType == Resource.Layout.view_collection_header) {
        ImageView backgroundImageView = viewHolder.GetView<ImageView>(Resource.Id.image_view_background);
        ImageView titleLogoImageView = viewHolder.GetView<ImageView>(Resource.Id.image_view_title_logo);
        // Header: unloads both images, detaches the two click handlers and empties the logo list.
        imagingService.UnloadImage(this, backgroundImageView);
        imagingService.UnloadImage(this, titleLogoImageView);
        DarkMoreTextView synopsisTextView = viewHolder.GetView<DarkMoreTextView>(Resource.Id.dark_more_text_view_synopsis);
        synopsisTextView.MoreClicked -= SynopsisClicked;
        MaterialButton watchlistButton = viewHolder.GetView<MaterialButton>(Resource.Id.button_watchlist);
        watchlistButton.Click -= WatchlistClicked;
        RecyclerView partnersRecyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view_partners);
        // Swapping in an empty adapter with true removes and recycles the existing logo views.
        partnersRecyclerView.SwapAdapter(new RecyclerViewAdapter(0), true);
      } else if (viewHolder.ItemViewType == Resource.Layout.view_collection_suggestions) {
        // Cleared first so RangeLoaded redraws no longer reach this row; the inner scroll state is
        // saved in the view model and restored on the next bind.
        suggestionsAdapter = null;
        RecyclerView suggestionsRecyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
        viewModel.SavedInnerLayoutManagerState = suggestionsRecyclerView.GetLayoutManager().OnSaveInstanceState();
        suggestionsRecyclerView.SwapAdapter(new RecyclerViewAdapter(0), true);
        // The view model's collection is checked for null before unsubscribing from its
        // suggestions.
        if (viewModel.Collection?.Suggestions != null) {
          viewModel.Collection.Suggestions.RangeLoaded -= SuggestionsRangeLoaded;
        }
      } else {
        // Item box: only the thumbnail needs unloading.
        ImageView imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
        imagingService.UnloadImage(this, imageView);
      }
    }
    #endregion

    #region Partners

    /// <summary>
    /// Partner logo holders contain just one image view.
    /// </summary>
    private void InitializePartnerLogo(RecyclerViewHolder viewHolder)
    {
      viewHolder.RegisterView<ImageView>(Resource.Id.image_view);
    }

    /// <summary>
    /// Each logo view starts at the list width by 60 dp; once the bitmap is loaded the callback
    /// resizes the view to the bitmap's pixel size so logos take only their own width in the row.
    /// </summary>
    private void BindPartnerLogo(RecyclerViewHolder viewHolder, int position)
    {
      SvgImage logo = viewModel.Collection.PartnerLogos.ElementAt(position);
      ImageView imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
      imageView.LayoutParameters = new FrameLayout.LayoutParams(
        recyclerView.Width,
        (int)this.Resources.DisplayMetrics.DpToPx(60)
      );
      imagingService.LoadImage(
        logo,
        recyclerView.Width,
        this.Resources.DisplayMetrics.DpToPx(60),
        this,
        imageView,
        bitmap => {
          imageView.LayoutParameters = new FrameLayout.LayoutParams(
            bitmap.Width,
            bitmap.Height
          );
        },
        true
      );
    }

    /// <summary>
    /// Unloads the logo image when its holder is recycled.
    /// </summary>
    private void UnbindPartnerLogo(RecyclerViewHolder viewHolder)
    {
      ImageView imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
      imagingService.UnloadImage(this, imageView);
    }
    #endregion

    #region Suggestions
    /// <summary>
    /// Suggestion thumbnails show their title beneath the image, so the outer title view is made
    /// visible; the spinner is set up like the item box spinner.
    /// </summary>
    private void InitializeSuggestion(RecyclerViewHolder viewHolder)
    {
      viewHolder.RegisterView<TextView>(Resource.Id.text_view_indicator_title);
      viewHolder.RegisterView<TextView>(Resource.Id.text_view_indicator_subtitle);
      viewHolder.RegisterView<FrameLayout>(Resource.Id.frame_layout_indicator);
      viewHolder.RegisterView<ImageView>(Resource.Id.image_view);
      viewHolder.RegisterView<TextView>(Resource.Id.text_view_outer_title).Visibility = ViewStates.Visible;
      LoadingView loadingView = viewHolder.RegisterView<LoadingView>(Resource.Id.loading_view_action);
      loadingView.ProgressIndicatorDelay = TimeSpan.Zero;
      loadingView.DarkenBackground = true;
      loadingView.IsSmallProgressIndicator = true;
    }

    /// <summary>
    /// An unloaded slot (null) queues a load for its position and draws a blank placeholder: no
    /// indicator, a single-space title, no spinner and no image. The RangeLoaded event redraws the
    /// slot once data arrives.
    /// </summary>
    private void BindSuggestion(RecyclerViewHolder viewHolder, int position)
    {
      IContentItem contentItem = viewModel.Collection.Suggestions[position];
      if (contentItem == null) {
        QueueLoadingAction(() => viewModel.Collection.Suggestions.Load(position));
      }
      // Sizes are recomputed per bind, so a width change that rebinds the row also resizes its
      // thumbnails.
      int itemWidth = GetSuggestionItemWidth();
      int itemHeight = GetSuggestionItemHeight();
      viewHolder.ItemView.LayoutParameters = new RecyclerView.LayoutParams(
        itemWidth,
        itemHeight
      );
      TextView titleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_outer_title);
      TextView indicatorTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_title);
      TextView indicatorSubtitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_subtitle);
      FrameLayout indicatorFrameLayout = viewHolder.GetView<FrameLayout>(Resource.Id.frame_layout_indicator);
      ImageView imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
      LoadingView loadingView = viewHolder.GetView<LoadingView>(Resource.Id.loading_view_action);
      if (contentItem == null) {
        indicatorFrameLayout.Visibility = ViewStates.Gone;
        indicatorTitleTextView.Text = null;
        indicatorSubtitleTextView.Text = null;
        titleTextView.Text = " ";
        loadingView.SetIsLoading(false, false);
        imagingService.UnloadImage(this, imageView);
        return;
      }
      indicatorFrameLayout.Visibility = contentItem.Indicator is SymbolIndicator ? ViewStates.Visible : ViewStates.Gone;
      if (contentItem.Indicator is TextIndicator textIndicator) {
        indicatorTitleTextView.Visibility = !string.IsNullOrWhiteSpace(textIndicator.Title) ? ViewStates.Visible : ViewStates.Gone;
        indicatorTitleTextView.Text = textIndicator.Title;
        indicatorSubtitleTextView.Visibility = !string.IsNullOrWhiteSpace(textIndicator.Subtitle) ? ViewStates.Visible : ViewStates.Gone;
        indicatorSubtitleTextView.Text = textIndicator.Subtitle;
      } else {
        indicatorTitleTextView.Visibility = ViewStates.Gone;
        indicatorTitleTextView.Text = null;
        indicatorSubtitleTextView.Visibility = ViewStates.Gone;
        indicatorSubtitleTextView.Text = null;
      }
      // A loaded suggestion shows its short title and indicator like an item box.
      titleTextView.Text = contentItem.ShortTitle;
      loadingView.SetIsLoading(contentItem.IsChangingState ?? false, true);
      // Loaded at the holder's full size without a focal point.
      imagingService.LoadImage(
        contentItem.ThumbnailImage,
        itemWidth,
        itemHeight,
        this,
        imageView,
        true
      );
    }

    private void UnbindSuggestion(RecyclerViewHolder viewHolder)
    {
      ImageView imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
      imagingService.UnloadImage(this, imageView);
    }
    #endregion

    #region Clicks

    /// <summary>
    /// Taps on the header and on the suggestions row itself are ignored; suggestion taps arrive
    /// through the inner adapter's SuggestionClicked. Other taps navigate to the destination and
    /// arguments the navigation service derives from the item.
    /// </summary>
    private void ContentItemClicked(RecyclerViewHolder viewHolder)
    {
      int position = viewHolder.BindingAdapterPosition;
      if (position == 0) {
        return;
      }
      position--;
      if (position == viewModel.Collection.ContentItems.Count()) {
        return;
      }
      IContentItem contentItem = viewModel.Collection.ContentItems.ElementAt(position);
      AndroidX.Navigation.Navigation.FindNavController((global::Android.App.Activity)Activity, Resource.Id.nav_host_fragment_root).TryNavigate(navigationService.GetActionId(contentItem), navigationService.GetBundle(contentItem));
    }

    /// <summary>
    /// Opens a bottom sheet menu for an item box. Returns false without a menu for the header, the
    /// suggestions row, a null item or an item whose watchlist change is still running.
    /// </summary>
    private bool ContentItemLongClicked(RecyclerViewHolder viewHolder)
    {
      int position = viewHolder.BindingAdapterPosition;
      if (position == 0) {
        return false;
      }
      position--;
      if (position == viewModel.Collection.ContentItems.Count()) {
        return false;
      }
      IContentItem contentItem = viewModel.Collection.ContentItems.ElementAt(position);
      if (contentItem == null) {
        return false;
      }
      if (contentItem.IsChangingState ?? false) {
        return false;
      }

      BottomSheetDialog dialog = new BottomSheetDialog(Context);
      dialog.Behavior.State = BottomSheetBehavior.StateExpanded;
      View view = LayoutInflater.Inflate(Resource.Layout.view_context_bottom_sheet, null);
      LinearLayout playLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_play);
      // Play appears only for movies, series, seasons and episodes and navigates with GetBundle's
      // second argument set to true; Show details always appears and uses the plain bundle.
      if (contentItem is VV.Movie || contentItem is VSR::Series || contentItem is VS.Season || contentItem is VV.Episode) {
        playLinearLayout.Visibility = ViewStates.Visible;
        playLinearLayout.Click += (s, e) => {
          dialog.Dismiss();
          AndroidX.Navigation.Navigation.FindNavController((global::Android.App.Activity)Activity, Resource.Id.nav_host_fragment_root).TryNavigate(navigationService.GetActionId(contentItem), navigationService.GetBundle(contentItem, true));
        };
        view.FindViewById<TextView>(Resource.Id.text_view_play).Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:PlayButton");
      }
      View showDetailsLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_show_details);
      showDetailsLinearLayout.Visibility = ViewStates.Visible;
      showDetailsLinearLayout.Click += (s, e) => {
        dialog.Dismiss();
        AndroidX.Navigation.Navigation.FindNavController((global::Android.App.Activity)Activity, Resource.Id.nav_host_fragment_root).TryNavigate(navigationService.GetActionId(contentItem), navigationService.GetBundle(contentItem));
      };
      view.FindViewById<TextView>(Resource.Id.text_view_show_details).Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:ShowDetailsButton");
      // Watchlist entries appear only when the item allows changes, and then exactly one of add or
      // remove, chosen by IsOnWatchlist.
      if (contentItem.CanChangeWatchlistState.Value) {
        LinearLayout addToWatchlistLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_add_to_watchlist);
        if (!contentItem.IsOnWatchlist.Value) {
          addToWatchlistLinearLayout.Visibility = ViewStates.Visible;
          addToWatchlistLinearLayout.Click += (s, e) => {
            dialog.Dismiss();
            // Marks the item busy and redraws its box before the task starts, so the spinner shows
            // at once and further long presses are refused until AddToWatchlistAsync clears the
            // flag.
            contentItem.IsChangingState = true;
            adapter.NotifyChanged(
              1 + viewModel.Collection.ContentItems.Count() + ((viewModel.Tenant.Features.Contains(Feature.Suggestions) && viewModel.Collection.Suggestions.Any()) ? 1 : 0),
              new PrileFen.App.Common.Services.Range(1 + viewModel.Collection.ContentItems.ToList().IndexOf(contentItem), 1 + viewModel.Collection.ContentItems.ToList().IndexOf(contentItem))
            );
            Task.Run(async () => await AddToWatchlistAsync(contentItem));
          };
          view.FindViewById<TextView>(Resource.Id.text_view_add_to_watchlist).Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:AddToWatchlistButton");
        }
        LinearLayout removeFromWatchlistLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_remove_from_watchlist);
        if (contentItem.IsOnWatchlist.Value) {
          removeFromWatchlistLinearLayout.Visibility = ViewStates.Visible;
          removeFromWatchlistLinearLayout.Click += (s, e) => {
            dialog.Dismiss();
            // Same sequence as adding, ending in RemoveFromWatchlistAsync.
            contentItem.IsChangingState = true;
            adapter.NotifyChanged(
              1 + viewModel.Collection.ContentItems.Count() + ((viewModel.Tenant.Features.Contains(Feature.Suggestions) && viewModel.Collection.Suggestions.Any()) ? 1 : 0),
              new PrileFen.App.Common.Services.Range(1 + viewModel.Collection.ContentItems.ToList().IndexOf(contentItem), 1 + viewModel.Collection.ContentItems.ToList().IndexOf(contentItem))
            );
            Task.Run(async () => await RemoveFromWatchlistAsync(contentItem));
          };
          view.FindViewById<TextView>(Resource.Id.text_view_remove_from_watchlist).Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:RemoveFromWatchlistButton");
        }
      }
      // The menu is shown expanded at once because the behavior state was set before showing.
      dialog.SetContentView(view);
      dialog.Show();
      return true;
    }

    #endregion

    #region Prefetching

    /// <summary>
    /// Called by the grid's prefetch. When the suggestions row position, one past the last item, is
    /// about to be prepared, the first suggestions are requested early through the loading queue.
    /// </summary>
    private void PrefetchContentItems(IEnumerable<int> positions)
    {
      foreach (int position in positions) {
        if (position == viewModel.Collection.ContentItems.Count() + 1) {
          QueueLoadingAction(() => viewModel.Collection.Suggestions.Load(0));
        }
      }
    }

    #endregion

    #region Suggestions

    /// <summary>
    /// Suggestion taps: unloaded slots do nothing; loaded items navigate to their detail
    /// destination.
    /// </summary>
    private void SuggestionClicked(RecyclerViewHolder viewHolder)
    {
      int position = viewHolder.BindingAdapterPosition;
      IContentItem contentItem = viewModel.Collection.Suggestions[position];
      if (contentItem == null) {
        return;
      }
      AndroidX.Navigation.Navigation.FindNavController((global::Android.App.Activity)Activity, Resource.Id.nav_host_fragment_root).TryNavigate(navigationService.GetActionId(contentItem), navigationService.GetBundle(contentItem));
    }

    /// <summary>
    /// Same menu as ContentItemLongClicked, but redraws go to the suggestions adapter with
    /// positions that need no header shift.
    /// </summary>
    private bool SuggestionLongClicked(RecyclerViewHolder viewHolder)
    {
      int position = viewHolder.BindingAdapterPosition;
      IContentItem contentItem = viewModel.Collection.Suggestions[position];
      if (contentItem == null) {
        return false;
      }
      if (contentItem.IsChangingState ?? false) {
        return false;
      }

      BottomSheetDialog dialog = new BottomSheetDialog(Context);
      dialog.Behavior.State = BottomSheetBehavior.StateExpanded;
      View view = LayoutInflater.Inflate(Resource.Layout.view_context_bottom_sheet, null);
      LinearLayout playLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_play);
      if (contentItem is VV.Movie || contentItem is VSR::Series || contentItem is VS.Season || contentItem is VV.Episode) {
        playLinearLayout.Visibility = ViewStates.Visible;
        playLinearLayout.Click += (s, e) => {
          dialog.Dismiss();
          AndroidX.Navigation.Navigation.FindNavController((global::Android.App.Activity)Activity, Resource.Id.nav_host_fragment_root).TryNavigate(navigationService.GetActionId(contentItem), navigationService.GetBundle(contentItem, true));
        };
        view.FindViewById<TextView>(Resource.Id.text_view_play).Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:PlayButton");
      }
      View showDetailsLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_show_details);
      showDetailsLinearLayout.Visibility = ViewStates.Visible;
      showDetailsLinearLayout.Click += (s, e) => {
        dialog.Dismiss();
        AndroidX.Navigation.Navigation.FindNavController((global::Android.App.Activity)Activity, Resource.Id.nav_host_fragment_root).TryNavigate(navigationService.GetActionId(contentItem), navigationService.GetBundle(contentItem));
      };
      view.FindViewById<TextView>(Resource.Id.text_view_show_details).Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:ShowDetailsButton");
      if (contentItem.CanChangeWatchlistState.Value) {
        LinearLayout addToWatchlistLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_add_to_watchlist);
        if (!contentItem.IsOnWatchlist.Value) {
          addToWatchlistLinearLayout.Visibility = ViewStates.Visible;
          addToWatchlistLinearLayout.Click += (s, e) => {
            dialog.Dismiss();
            // The item is marked busy and its thumbnail redrawn before the background call, so a
            // second long press is refused.
            contentItem.IsChangingState = true;
            suggestionsAdapter.NotifyChanged(viewModel.Collection.Suggestions.Count, new PrileFen.App.Common.Services.Range(viewModel.Collection.Suggestions.IndexOf(contentItem), viewModel.Collection.Suggestions.IndexOf(contentItem)));
            Task.Run(async () => await AddToWatchlistAsync(contentItem));
          };
          view.FindViewById<TextView>(Resource.Id.text_view_add_to_watchlist).Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:AddToWatchlistButton");
        }
        LinearLayout removeFromWatchlistLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_remove_from_watchlist);
        if (contentItem.IsOnWatchlist.Value) {
          removeFromWatchlistLinearLayout.Visibility = ViewStates.Visible;
          removeFromWatchlistLinearLayout.Click += (s, e) => {
            dialog.Dismiss();
            contentItem.IsChangingState = true;
            suggestionsAdapter.NotifyChanged(viewModel.Collection.Suggestions.Count, new PrileFen.App.Common.Services.Range(viewModel.Collection.Suggestions.IndexOf(contentItem), viewModel.Collection.Suggestions.IndexOf(contentItem)));
            Task.Run(async () => await RemoveFromWatchlistAsync(contentItem));
          };
          view.FindViewById<TextView>(Resource.Id.text_view_remove_from_watchlist).Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:RemoveFromWatchlistButton");
        }
      }
      dialog.SetContentView(view);
      dialog.Show();
      return true;
    }

    /// <summary>
    /// Posts the redraw to the view's thread; it is dropped when the view is gone, when the
    /// fragment is not resumed or when the suggestions row is not bound.
    /// </summary>
    private void SuggestionsRangeLoaded(object sender, PrileFen.App.Common.Services.Range e)
    {
      View?.Post(() => {
        if (!IsResumed) {
          return;
        }
        suggestionsAdapter?.NotifyChanged(viewModel.Collection.Suggestions.Count, e);
      });
    }

    /// <summary>
    /// The outer rows: the header, one per content item and, when the tenant offers them, the
    /// suggestions.
    /// </summary>
    private int GetItemCount()
    {
      // With 7 items this gives 9 rows when the tenant has Suggestions and 8 without.
      return viewModel.Collection.ContentItems.Count() + (viewModel.Tenant.Features.Contains(Feature.Suggestions) ? 2 : 1);
    }

    #endregion

    #region Asynchronous methods

    /// <summary>
    /// Fetches the tenant only the first time, then the collection, and writes both into the view
    /// model before posting any UI work, so every later bind reads loaded data.
    /// </summary>
    private async Task LoadCollectionDetailsAsync()
    {
      try {
        if (viewModel.Tenant == null) {
          viewModel.Tenant = await vodService.GetTenantAsync();
        }
        viewModel.Collection = await vodService.Collections.GetCollectionAsync(viewModel.IdOrUriId);
        // A missing watchlist flag counts as not on the watchlist.
        viewModel.IsOnWatchlist = viewModel.Collection.IsOnWatchlist.HasValue && viewModel.Collection.IsOnWatchlist.Value;
        // Cleared so the suggestions of a freshly loaded collection start at the first item.
        viewModel.SavedInnerLayoutManagerState = null;
        viewModel.IsInitialized = true;
        View?.Post(() => {
          if (!IsResumed) {
            return;
          }
          ((TextView)serviceUnavailableButton).SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
          // Share becomes usable now that the web URI and title are known.
          toolbar.Menu.FindItem(Resource.Id.item_share).SetEnabled(true);
          toolbar.Title = viewModel.Collection.Title;
          darkToolbar.Title = viewModel.Collection.Title;
          // Rebuilds the whole list and reruns the scroll handler so the toolbar matches the
          // current offset.
          adapter.NotifyChanged(GetItemCount());
          serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;
          loadingView.SetIsLoading(false, true);
          recyclerScrollListener.Handler();
        });
      } catch (ServiceException e) {
        // NotFound empties the list and shows the retry view; the tenant may still be null here,
        // so the button tint is applied only when it exists.
        if (e.Kind == ServiceExceptionKind.NotFound) {
          viewModel.SavedInnerLayoutManagerState = null;
          View?.Post(() => {
            if (!IsResumed) {
              return;
            }
            if (viewModel.Tenant != null) {
              ((TextView)serviceUnavailableButton).SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
            }
            adapter.NotifyChanged(0);
            serviceUnavailableLinearLayout.Visibility = ViewStates.Visible;
            loadingView.SetIsLoading(false, true);
          });
        } else {
          // Other service errors show an alert that is given this method for a retry.
          View?.Post(() => {
            if (!IsResumed) {
              return;
            }
            navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, e, LoadCollectionDetailsAsync);
          });
        }
      }
    }

    /// <summary>
    /// The boolean returned by the service becomes the new IsOnWatchlist, so the button icon
    /// follows what the service reports.
    /// </summary>
    private async Task ToggleWatchlistAsync()
    {
      try {
        if (viewModel.IsOnWatchlist) {
          viewModel.IsOnWatchlist = await vodService.Watchlist.RemoveCollectionFromWatchlistAsync(viewModel.Collection.Id);
        } else {
          viewModel.IsOnWatchlist = await vodService.Watchlist.AddCollectionToWatchlistAsync(viewModel.Collection.Id);
        }
        // Cleared before the redraw is posted, so the rebound header shows an enabled button
        // without a spinner.
        isTogglingWatchlist = false;
        View?.Post(() => {
          if (!IsResumed) {
            return;
          }
          adapter.NotifyChanged(
            1 + viewModel.Collection.ContentItems.Count() + ((viewModel.Tenant.Features.Contains(Feature.Suggestions)) ? 1 : 0),
            new PrileFen.App.Common.Services.Range(0, 0)
          );
        });
      } catch (ServiceException e) {
        // On error IsOnWatchlist keeps its value; the header is redrawn to clear the spinner and
        // an alert is shown.
        isTogglingWatchlist = false;
        View?.Post(() => {
          if (!IsResumed) {
            return;
          }
          adapter.NotifyChanged(
            GetItemCount(),
            new PrileFen.App.Common.Services.Range(0, 0)
          );
          navigationService.ShowAlert(this, viewModel.Tenant.HighlightColor, e);
        });
      }
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Resolves the services and the view model from the fragment arguments, and converts the
    /// paddings to pixels once.
    /// </summary>
    public override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      vodService = this.GetService<VodService>();
      localizationService = this.GetService<LocalizationService>();
      imagingService = this.GetService<ImagingService>();
      navigationService = this.GetService<NavigationService>();
      viewModel = this.GetViewModel<CollectionViewModel>(Arguments);
      horizontalFragmentPadding = (int)Resources.DisplayMetrics.DpToPx(20);
      verticalRowPadding = (int)Resources.DisplayMetrics.DpToPx(30);
    }

    /// <summary>
    /// Builds the toolbars, the retry view and the outer list. The adapter starts with 0 rows
    /// unless the view model is already initialized; OnResume or the load completion fills it
    /// later.
    /// </summary>
    public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
      View view = inflater.Inflate(Resource.Layout.fragment_collection, container, false);

      toolbarFrameLayout = view.FindViewById<FrameLayout>(Resource.Id.frame_layout_toolbar);

      // The main toolbar starts transparent; share stays disabled until loading has finished and a
      // cast button is set up in its menu.
      toolbar = view.FindViewById<MaterialToolbar>(Resource.Id.toolbar);
      toolbar.Title = viewModel.Collection?.Title;
      toolbar.SetNavigationIcon(Resource.Drawable.abc_ic_ab_back_material);
      toolbar.NavigationClick += CloseClicked;
      toolbar.InflateMenu(Resource.Menu.menu_collection);
      toolbar.SetBackgroundColor(global::Android.Graphics.Color.Transparent);
      toolbar.Menu.FindItem(Resource.Id.item_share).SetTitle(localizationService.Get("Views:Main:ShareButton"));
      toolbar.Menu.FindItem(Resource.Id.item_share).SetEnabled(viewModel.IsInitialized);
      toolbar.MenuItemClick += MenuItemClicked;
      CastButtonFactory.SetUpMediaRouteButton(Context, toolbar.Menu, Resource.Id.item_cast);

      // The dark toolbar has the same title and handlers but tints its back and share icons with
      // the night text color.
      darkToolbar = view.FindViewById<MaterialToolbar>(Resource.Id.toolbar_dark);
      darkToolbar.Title = viewModel.Collection?.Title;
      darkToolbar.SetNavigationIcon(Resource.Drawable.abc_ic_ab_back_material);
      darkToolbar.NavigationClick += CloseClicked;
      darkToolbar.InflateMenu(Resource.Menu.menu_collection_dark);
      darkToolbar.SetBackgroundColor(global::Android.Graphics.Color.Transparent);
      darkToolbar.MenuItemClick += MenuItemClicked;
      CastButtonFactory.SetUpMediaRouteButton(Context, darkToolbar.Menu, Resource.Id.item_cast);
      darkToolbar.SetNavigationIconTint((int)this.GetColor(Resource.Color.text_primary_night));
      darkToolbar.Menu.FindItem(Resource.Id.item_share).SetTitle(localizationService.Get("Views:Main:ShareButton"));
      MenuItemCompat.SetIconTintList(darkToolbar.Menu.FindItem(Resource.Id.item_share), ColorStateList.ValueOf(this.GetColor(Resource.Color.text_primary_night)));

      loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view);
      loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);

      // The retry view starts hidden and appears only after a NotFound load.
      serviceUnavailableLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_service_unavailable);
      serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;
      serviceUnavailableTextView = view.FindViewById<TextView>(Resource.Id.text_view_service_unavailable);
      serviceUnavailableTextView.Text = localizationService.Get("Views:Main:ServiceUnavailable:Title");
      serviceUnavailableButton = view.FindViewById<MaterialButton>(Resource.Id.button_service_unavailable);
      serviceUnavailableButton.Text = localizationService.Get("Views:Main:ServiceUnavailable:Button");
      serviceUnavailableButton.Click += RefreshClicked;

      recycledViewPool = new RecyclerView.RecycledViewPool();
      recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
      recyclerView.HasFixedSize = true;
      // Over the first 60 dp of scroll the toolbar background and title fade in: fraction = offset
      // / 60 dp, alpha = fraction × 255, elevation = fraction × 4 dp. At 30 dp the fraction is
      // 0.5, giving alpha 127 and 2 dp, and the dark toolbar still shows because the switch needs
      // more than 0.5. Past 60 dp, or before loading, the toolbar is opaque with 4 dp elevation.
      recyclerScrollListener = new RecyclerScrollListener(() => {
        global::Android.Graphics.Color textPrimaryColor = this.GetColor(Resource.Color.text_primary);
        global::Android.Graphics.Color backgroundColor = this.GetColor(Resource.Color.background);
        if (viewModel.IsInitialized) {
          int scrollY = recyclerView.ComputeVerticalScrollOffset();
          if (scrollY < Resources.DisplayMetrics.DpToPx(60)) {
            double percent = 1.0 * scrollY / Resources.DisplayMetrics.DpToPx(60);
            toolbarFrameLayout.SetBackgroundColor(global::Android.Graphics.Color.Argb((int)(percent * 255), backgroundColor.R, backgroundColor.G, backgroundColor.B));
            toolbarFrameLayout.Elevation = (int)Resources.DisplayMetrics.DpToPx(percent * 4);
            toolbar.SetTitleTextColor(global::Android.Graphics.Color.Argb((int)(percent * 255), textPrimaryColor.R, textPrimaryColor.G, textPrimaryColor.B));
            darkToolbar.SetTitleTextColor(global::Android.Graphics.Color.Argb((int)(percent * 255), textPrimaryColor.R, textPrimaryColor.G, textPrimaryColor.B));
            if (percent > 0.5) {
              toolbar.Alpha = 1.0f;
              darkToolbar.Alpha = 0.0f;
            } else {
              toolbar.Alpha = 0.0f;
              darkToolbar.Alpha = 1.0f;
            }
            return;
          }
        }
        toolbar.SetTitleTextColor(textPrimaryColor);
        toolbar.Alpha = 1.0f;
        darkToolbar.Alpha = 0.0f;
        toolbarFrameLayout.SetBackgroundColor(backgroundColor);
        toolbarFrameLayout.Elevation = (int)Resources.DisplayMetrics.DpToPx(4);
      });
      recyclerView.AddOnScrollListener(recyclerScrollListener);
      // Two-column grid. SpanCountProvider returns each position's span: the header and the
      // suggestions row take both columns, item boxes take one when two fit per row and both
      // otherwise.
      RecyclerGridLayoutManager layoutManager = new RecyclerGridLayoutManager(Activity, 1) {
        SpanCount = 2,
        ItemPrefetchEnabled = true,
        PrefetchPageFactor = 1.0,
        PrefetchHandler = (IEnumerable<int> positions) => {
          PrefetchContentItems(positions);
        },
        ScrollStateHandler = () => {
          ExecuteLoadingActions();
        },
        SpanCountProvider = (int position) => {
          if (position == 0) {
            return 2;
          }
          int itemCount = viewModel.Collection.ContentItems.Count() + 1;
          if (viewModel.Tenant.Features.Contains(Feature.Suggestions)) {
            itemCount += 1;
            if (position == itemCount - 1) {
              return 2;
            }
          }
          if (GetItemsPerRow() == 2) {
            return 1;
          }
          return 2;
        }
      };
      recyclerView.SetLayoutManager(layoutManager);
      // Zero rows until the collection is loaded, so no callback reads a missing collection.
      int initialItemCount = 0;
      if (viewModel.IsInitialized) {
        initialItemCount = GetItemCount();
      }
      adapter = new RecyclerViewAdapter(initialItemCount) {
        ViewResourceProvider = (int position) => {
          return GetContentItemViewResource(position);
        },
        InitializationProvider = (RecyclerViewHolder viewHolder, int viewResource) => {
          InitializeContentItem(viewHolder, viewResource);
        },
        BindingProvider = (RecyclerViewHolder viewHolder, int position) => {
          BindContentItem(viewHolder, position);
        },
        UnbindingProvider = (RecyclerViewHolder viewHolder) => {
          UnbindContentItem(viewHolder);
        },
        ClickedHandler = (RecyclerViewHolder viewHolder) => {
          ContentItemClicked(viewHolder);
        },
        LongClickedHandler = (RecyclerViewHolder viewHolder) => {
          return ContentItemLongClicked(viewHolder);
        }
      };
      recyclerView.SetAdapter(adapter);
      // Keeps a single outer decoration on the list.
      if (recyclerView.ItemDecorationCount > 0) {
        recyclerView.RemoveItemDecorationAt(0);
      }
      recyclerView.AddItemDecoration(new SpaceItemDecoration {
        CenterHorizontally = true,
        HorizontalSpaceProvider = (int position) => {
          if (position == 0) {
            return 0;
          }
          int itemCount = viewModel.Collection.ContentItems.Count() + 1;
          if (viewModel.Tenant.Features.Contains(Feature.Suggestions)) {
            itemCount += 1;
            if (position == itemCount - 1) {
              return 0;
            }
          }
          return 2 * horizontalFragmentPadding;
        },
        VerticalSpaceProvider = (int position) => {
          if (position == 0) {
            return verticalRowPadding;
          }
          int itemCount = viewModel.Collection.ContentItems.Count() + 1;
          if (viewModel.Tenant.Features.Contains(Feature.Suggestions)) {
            itemCount += 1;
            if (position == itemCount - 1) {
              return 0;
            }
          } else {
            int lastItemStart = (GetNumberOfRows() - 1) * GetItemsPerRow();
            if (position - 1 >= lastItemStart) {
              return 0;
            }
          }
          return verticalRowPadding;
        }
      });
      recyclerView.SetItemAnimator(null);

      // Applies the initial toolbar look before any scroll happens.
      recyclerScrollListener.Handler();

      if (viewModel.IsInitialized) {
        ((TextView)serviceUnavailableButton).SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
      }

      return view;
    }

    /// <summary>
    /// Detaches handlers, the scroll listener, the layout manager and the adapter, disposes the
    /// view wrappers and nulls each field so the next OnCreateView starts fresh; the navigation
    /// service frees view resources after the base call.
    /// </summary>
    public override void OnDestroyView()
    {
      if (serviceUnavailableButton != null) {
        serviceUnavailableButton.Click -= RefreshClicked;
        serviceUnavailableButton.Dispose();
        serviceUnavailableButton = null;
      }
      if (serviceUnavailableTextView != null) {
        serviceUnavailableTextView.Dispose();
        serviceUnavailableTextView = null;
      }
      if (serviceUnavailableLinearLayout != null) {
        serviceUnavailableLinearLayout.Dispose();
        serviceUnavailableLinearLayout = null;
      }
      if (recyclerView != null) {
        if (recyclerScrollListener != null) {
          recyclerView.RemoveOnScrollListener(recyclerScrollListener);
          recyclerScrollListener.Dispose();
          recyclerScrollListener = null;
        }
        recyclerView.GetLayoutManager()?.Dispose();
        recyclerView.SetLayoutManager(null);
        recyclerView.SetAdapter(null);
        recyclerView.Dispose();
        recyclerView = null;
      }
      if (adapter != null) {
        adapter.Dispose();
        adapter = null;
      }
      if (loadingView != null) {
        loadingView.Dispose();
        loadingView = null;
      }
      if (darkToolbar != null) {
        darkToolbar.MenuItemClick -= MenuItemClicked;
        darkToolbar.NavigationClick -= CloseClicked;
        darkToolbar.Dispose();
        darkToolbar = null;
      }
      if (toolbar != null) {
        toolbar.MenuItemClick -= MenuItemClicked;
        toolbar.NavigationClick -= CloseClicked;
        toolbar.Dispose();
        toolbar = null;
      }
      if (toolbarFrameLayout != null) {
        toolbarFrameLayout.Dispose();
        toolbarFrameLayout = null;
      }
      base.OnDestroyView();
      navigationService.FreeViewResources();
    }

    /// <summary>
    /// Each resume reapplies the day/night bar and reports activity on a background task.
    /// </summary>
    public override void OnResume()
    {
      base.OnResume();

      navigationService.SetDayNightBar(this);
      Task.Run(async () => await vodService.Events.SendActivityAsync());

      // With data already loaded, the navigation service frees held view resources and the list is
      // rebuilt from the view model without a network call; otherwise the spinner shows and
      // loading starts.
      if (viewModel.IsInitialized) {
        navigationService.FreeAllViewResources();
        adapter.NotifyChanged(GetItemCount());
        serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;
        loadingView.SetIsLoading(false, false);
        recyclerScrollListener.Handler();
      } else {
        loadingView.SetIsLoading(true, false);
        Task.Run(async () => await LoadCollectionDetailsAsync());
      }
    }

    #endregion
  }
}
