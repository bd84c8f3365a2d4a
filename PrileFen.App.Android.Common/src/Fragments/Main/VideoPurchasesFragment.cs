/*
 * Shows the user's purchased videos in a grid whose column count and cell size follow the
 * RecyclerView's current width. Items are fetched lazily: a null entry in the view model's list
 * counts as not yet loaded, its load is queued, and the RangeLoaded event later redraws the cells
 * that arrived. Loads and watchlist changes run on the thread pool, and every UI update is posted
 * back to the main thread, where it is skipped unless the fragment is resumed. The view model
 * keeps the list, the tenant and the time of the last successful load, so a list loaded within the
 * past hour is reused when the view is rebuilt or resumed. A long press opens a bottom sheet to
 * play the video, open its details, or add it to or remove it from the watchlist.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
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
using PrileFen.App.Common.Services.Storage;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Videos;
using PrileFen.App.Common.Services.Vod.VideoPurchases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AndroidX.Fragment.App;
using Range = PrileFen.App.Common.Services.Range;

namespace PrileFen.App.Android.Common.Fragments.Main;

/// <summary>
/// Layout metrics are recomputed from recyclerView.Width on each call, so the grid adapts after
/// rotation or resizing without cached sizes going stale.
/// </summary>
public class VideoPurchasesFragment : Fragment
{
    private VodService vodService;
    private LocalizationService localizationService;
    private ImagingService imagingService;
    private NavigationService navigationService;
    private IStorageService storageService;
    private LoadingView loadingView;
    private LinearLayout serviceUnavailableLinearLayout;
    private TextView serviceUnavailableTextView;
    private Google.Android.Material.Button.MaterialButton serviceUnavailableButton;
    private TextView emptyTextView;
    private SwipeRefreshLayout swipeRefreshLayout;
    private RecyclerView recyclerView;
    private RecyclerViewAdapter adapter;
    /// <summary>
    /// Left, top and bottom inset of the grid in pixels, set once in OnCreate from 20 dp;
    /// GetRowWidth subtracts it on both sides.
    /// </summary>
    private int horizontalFragmentPadding;
    /// <summary>
    /// Outlives the view: OnDestroyView releases widgets but leaves the view model, which is what
    /// lets OnResume reuse recently loaded data.
    /// </summary>
    private VideoPurchasesViewModel viewModel;

    /// <summary>
    /// Width-to-height ratio of a thumbnail; GetItemHeight divides the item width by it.
    /// </summary>
    private readonly double aspectRatio = 16.0 / 9.0;

    /// <summary>
    /// Pending lazy loads. Because this is a stack, the most recently queued position is loaded
    /// first. Entries are not deduplicated, so a position bound several times during a fling can be
    /// queued several times.
    /// </summary>
    private readonly Stack<Action> loadingActions = new();

    /// <summary>
    /// Runs on the thread pool after the long-press menu has set IsChangingState and redrawn the
    /// cell. A movie is added by its own id; an episode adds its whole series, reached through its
    /// season.
    /// </summary>
    private async Task AddToWatchlistAsync(Video video)
    {
        try
        {
            if (video is Movie)
                await vodService.Watchlist.AddMovieToWatchlistAsync(video.Id);

            if (video is Episode episode)
                await vodService.Watchlist.AddSeriesToWatchlistAsync(episode.Season.Series.Id);

            // The service call finished off the UI thread, so the model change and the redraw are
            // posted to the main looper. The flags are updated even when the fragment is not
            // resumed; the next bind or OnResume's full redraw shows them.
            new Handler(Looper.MainLooper!).Post(() =>
            {
                video.IsOnWatchlist = true;
                video.IsChangingState = false;

                if (!IsResumed)
                    return;

                // Redraws just this item: the range starts and ends at the video's index in the
                // current list.
                adapter.NotifyChanged(
                    viewModel.VideoPurchases.Count,
                    new Range(viewModel.VideoPurchases.IndexOf(video), viewModel.VideoPurchases.IndexOf(video)));
            });
        }
        catch
        {
            // On any failure only the busy flag is cleared, so the cell drops its spinner and
            // keeps its previous watchlist state.
            new Handler(Looper.MainLooper!).Post(() =>
            {
                video.IsChangingState = false;

                if (!IsResumed)
                    return;

                adapter.NotifyChanged(
                    viewModel.VideoPurchases.Count,
                    new Range(viewModel.VideoPurchases.IndexOf(video), viewModel.VideoPurchases.IndexOf(video)));
            });
        }
    }

    /// <summary>
    /// Mirror of AddToWatchlistAsync: a movie is removed by its id and an episode removes its
    /// series. On success IsOnWatchlist becomes false; on failure only the busy flag is cleared.
    /// </summary>
    private async Task RemoveFromWatchlistAsync(Video video)
    {
        try
        {
            if (video is Movie)
                await vodService.Watchlist.RemoveMovieFromWatchlistAsync(video.Id);

            if (video is Episode episode)
                await vodService.Watchlist.RemoveSeriesFromWatchlistAsync(episode.Season.Series.Id);

            new Handler(Looper.MainLooper!).Post(() =>
            {
                video.IsOnWatchlist = false;
                video.IsChangingState = false;

                if (!IsResumed)
                    return;

                adapter.NotifyChanged(
                    viewModel.VideoPurchases.Count,
                    new Range(viewModel.VideoPurchases.IndexOf(video), viewModel.VideoPurchases.IndexOf(video)));
            });
        }
        catch
        {
            new Handler(Looper.MainLooper!).Post(() =>
            {
                video.IsChangingState = false;

                if (!IsResumed)
                    return;

                adapter.NotifyChanged(
                    viewModel.VideoPurchases.Count,
                    new Range(viewModel.VideoPurchases.IndexOf(video), viewModel.VideoPurchases.IndexOf(video)));
            });
        }
    }

    /// <summary>
    /// Every queued load first tries to run immediately; it stays on the stack only while a fling
    /// is settling.
    /// </summary>
    private void QueueLoadingAction(Action action)
    {
        loadingActions.Push(action);
        ExecuteLoadingActions();
    }

    /// <summary>
    /// While the list is settling after a fling, loads are held back so positions that only scroll
    /// past are not fetched. The layout manager's ScrollStateHandler calls this again when the
    /// scroll state changes, which drains the stack.
    /// </summary>
    private void ExecuteLoadingActions()
    {
        if (recyclerView.ScrollState == RecyclerView.ScrollStateSettling)
            return;

        while (loadingActions.TryPop(out var action))
            action();
    }

    private int GetRowWidth() => recyclerView.Width - 2 * horizontalFragmentPadding;

    /// <summary>
    /// Narrow layouts (under 480 dp) get 10 dp gaps between cells, wider ones 15 dp.
    /// </summary>
    private int GetInterItemSpacing()
    {
        if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(480))
            return (int)Resources.DisplayMetrics.DpToPx(10);

        return (int)Resources.DisplayMetrics.DpToPx(15);
    }

    /// <summary>
    /// Below 480 dp the count is as many 140 dp cells as fit, at least one. Example at density 1
    /// and width 400: row width 360, spacing 10, floor((360 + 10) / (140 + 10)) = 2. The row width
    /// gets one spacing added because a row of n cells has only n - 1 gaps. Wider screens use fixed
    /// counts: 2 below 720 dp, 3 below 960 dp, 4 below 1200 dp, otherwise 5.
    /// </summary>
    private int GetItemsPerRow()
    {
        if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(480))
            return (int)Math.Max(1, Math.Floor((double)(GetRowWidth() + GetInterItemSpacing()) / (Resources.DisplayMetrics.DpToPx(140) + GetInterItemSpacing())));

        if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(720))
            return 2;

        if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(960))
            return 3;

        if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(1200))
            return 4;

        return 5;
    }

    private int GetRowInterItemSpacings() => GetInterItemSpacing() * (GetItemsPerRow() - 1);

    private int GetRowItemsWidth() => GetRowWidth() - GetRowInterItemSpacings();

    /// <summary>
    /// Continuing the 400 px example: 2 cells share 360 - 10 = 350 px, so each is 175 px wide.
    /// Integer division drops any remainder.
    /// </summary>
    private int GetItemWidth() => GetRowItemsWidth() / GetItemsPerRow();

    /// <summary>
    /// Image height from the aspect ratio plus room for one line of 14-size title text; for a 175
    /// px cell the image part is 175 / (16/9) ≈ 98 px.
    /// </summary>
    private int GetItemHeight() => (int)(GetItemWidth() / aspectRatio + Resources.DisplayMetrics.GetTextHeight(14));

    /// <summary>
    /// Rounds up so a partial last row counts: 7 items at 3 per row gives 3 rows.
    /// </summary>
    private int GetNumberOfRows() => (int)Math.Ceiling(1.0 * viewModel.VideoPurchases.Count / GetItemsPerRow());

    /// <summary>
    /// Runs once per new view holder, so it registers the child views that BindVideo later fetches
    /// with GetView, and sets up the small per-cell progress overlay that shows without delay.
    /// </summary>
    private void InitializeVideo(RecyclerViewHolder viewHolder)
    {
        viewHolder.RegisterView<TextView>(_Microsoft.Android.Resource.Designer.Resource.Id.text_view_indicator_title);
        viewHolder.RegisterView<TextView>(_Microsoft.Android.Resource.Designer.Resource.Id.text_view_indicator_subtitle);
        viewHolder.RegisterView<FrameLayout>(_Microsoft.Android.Resource.Designer.Resource.Id.frame_layout_indicator);
        viewHolder.RegisterView<ImageView>(_Microsoft.Android.Resource.Designer.Resource.Id.image_view);

        var loadingViewAction = viewHolder.RegisterView<LoadingView>(_Microsoft.Android.Resource.Designer.Resource.Id.loading_view_action);
        loadingViewAction.ProgressIndicatorDelay = TimeSpan.Zero;
        loadingViewAction.DarkenBackground = true;
        loadingViewAction.IsSmallProgressIndicator = true;

        var textViewOuterTitle = viewHolder.RegisterView<TextView>(_Microsoft.Android.Resource.Designer.Resource.Id.text_view_outer_title);
        textViewOuterTitle.Visibility = ViewStates.Visible;
    }

    /// <summary>
    /// Called for every bind, including rebinds after NotifyChanged. The layout size is set each
    /// time because the column count can change between binds.
    /// </summary>
    private void BindVideo(RecyclerViewHolder viewHolder, int position)
    {
        var video = viewModel.VideoPurchases[position];

        // A null entry is an unloaded placeholder; its load is queued, and the cell below is
        // cleared so a recycled holder does not keep showing the previous video.
        if (video is null)
            QueueLoadingAction(() => viewModel.VideoPurchases.Load(position));

        var adapterWidth = GetItemWidth();
        var adapterHeight = GetItemHeight();

        viewHolder.ItemView.LayoutParameters = new RecyclerView.LayoutParams(adapterWidth, adapterHeight);
        var textViewOuterTitle = viewHolder.GetView<TextView>(_Microsoft.Android.Resource.Designer.Resource.Id.text_view_outer_title);
        var textViewIndicatorTitle = viewHolder.GetView<TextView>(_Microsoft.Android.Resource.Designer.Resource.Id.text_view_indicator_title);
        var textViewIndicatorSubtitle = viewHolder.GetView<TextView>(_Microsoft.Android.Resource.Designer.Resource.Id.text_view_indicator_subtitle);
        var frameLayoutIndicator = viewHolder.GetView<FrameLayout>(_Microsoft.Android.Resource.Designer.Resource.Id.frame_layout_indicator);
        var imageView = viewHolder.GetView<ImageView>(_Microsoft.Android.Resource.Designer.Resource.Id.image_view);
        var loadingViewAction = viewHolder.GetView<LoadingView>(_Microsoft.Android.Resource.Designer.Resource.Id.loading_view_action);

        if (video is null)
        {
            frameLayoutIndicator.Visibility = ViewStates.Gone;
            textViewIndicatorTitle.Text = null;
            textViewIndicatorSubtitle.Text = null;
            textViewOuterTitle.Text = " ";
            loadingViewAction.SetIsLoading(false);
            imagingService.UnloadImage(this, imageView);
            return;
        }

        // The frame is shown only for a symbol indicator. A text indicator shows its title and
        // subtitle separately, and each is hidden when blank or whitespace.
        frameLayoutIndicator.Visibility = video.Indicator is SymbolIndicator ? ViewStates.Visible : ViewStates.Gone;

        if (video.Indicator is TextIndicator textIndicator)
        {
            textViewIndicatorTitle.Visibility = !string.IsNullOrWhiteSpace(textIndicator.Title) ? ViewStates.Visible : ViewStates.Gone;
            textViewIndicatorTitle.Text = textIndicator.Title;
            textViewIndicatorSubtitle.Visibility = !string.IsNullOrWhiteSpace(textIndicator.Subtitle) ? ViewStates.Visible : ViewStates.Gone;
            textViewIndicatorSubtitle.Text = textIndicator.Subtitle;
        }
        else
        {
            textViewIndicatorTitle.Visibility = ViewStates.Gone;
            textViewIndicatorTitle.Text = null;
            textViewIndicatorSubtitle.Visibility = ViewStates.Gone;
            textViewIndicatorSubtitle.Text = null;
        }

        textViewOuterTitle.Text = video.ShortTitle;
        // The cell spinner follows IsChangingState, which the watchlist menu sets before its async
        // call and the watchlist methods clear afterwards; a null flag counts as not busy.
        loadingViewAction.SetIsLoading(video.IsChangingState ?? false, true);
        // The image is requested at the cell's exact pixel size, computed above for this bind.
        imagingService.LoadImage(video.ThumbnailImage, adapterWidth, adapterHeight, this, imageView, true);
    }

    /// <summary>
    /// Releases the thumbnail when the holder is recycled, so the image is not held on to by a view
    /// that is off screen.
    /// </summary>
    private void UnbindVideo(RecyclerViewHolder viewHolder)
    {
        var imageView = viewHolder.GetView<ImageView>(_Microsoft.Android.Resource.Designer.Resource.Id.image_view);
        imagingService.UnloadImage(this, imageView);
    }

    /// <summary>
    /// Invoked by the layout manager for positions about to scroll into view; only entries still
    /// null are queued, through the same fling-aware stack that BindVideo uses.
    /// </summary>
    private void PrefetchVideos(IEnumerable<int> positions)
    {
        foreach (var position in positions)
            if (viewModel.VideoPurchases[position] is null)
                QueueLoadingAction(() => viewModel.VideoPurchases.Load(position));
    }

    /// <summary>
    /// Taps on placeholders are ignored. Otherwise this navigates through the root nav host with
    /// the action and bundle that the navigation service derives from the video.
    /// </summary>
    private void VideoClicked(RecyclerViewHolder viewHolder)
    {
        var video = viewModel.VideoPurchases[viewHolder.BindingAdapterPosition];

        if (video is null)
            return;

        AndroidX.Navigation.Navigation.FindNavController(Activity, _Microsoft.Android.Resource.Designer.Resource.Id.nav_host_fragment_root)
            .TryNavigate(navigationService.GetActionId(video), navigationService.GetBundle(video));
    }

    /// <summary>
    /// Returns false for a placeholder or a video with a watchlist change in progress, so the long
    /// press is not consumed and no menu opens.
    /// </summary>
    private bool VideoLongClicked(RecyclerViewHolder viewHolder)
    {
        var video = viewModel.VideoPurchases[viewHolder.BindingAdapterPosition];

        if (video is null)
            return false;

        if (video.IsChangingState ?? false)
            return false;

        var dialog = new Google.Android.Material.BottomSheet.BottomSheetDialog(Context);
        dialog.Behavior.State = Google.Android.Material.BottomSheet.BottomSheetBehavior.StateExpanded;

        var bottomSheet = LayoutInflater.Inflate(_Microsoft.Android.Resource.Designer.Resource.Layout.view_context_bottom_sheet, null);

        var linearLayoutPlay = bottomSheet.FindViewById<LinearLayout>(_Microsoft.Android.Resource.Designer.Resource.Id.linear_layout_play);
        linearLayoutPlay.Visibility = ViewStates.Visible;
        // Play and Show details navigate to the same action; they differ only in the extra true
        // argument passed to GetBundle for Play.
        linearLayoutPlay.Click += (s, e) =>
        {
            dialog.Dismiss();

            AndroidX.Navigation.Navigation.FindNavController(Activity, _Microsoft.Android.Resource.Designer.Resource.Id.nav_host_fragment_root)
                .TryNavigate(navigationService.GetActionId(video), navigationService.GetBundle(video, true));
        };

        var textViewPlay = bottomSheet.FindViewById<TextView>(_Microsoft.Android.Resource.Designer.Resource.Id.text_view_play);
        textViewPlay.Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:PlayButton");

        var linearLayoutShowDetails = bottomSheet.FindViewById<LinearLayout>(_Microsoft.Android.Resource.Designer.Resource.Id.linear_layout_show_details);
        linearLayoutShowDetails.Visibility = ViewStates.Visible;
        linearLayoutShowDetails.Click += (s, e) =>
        {
            dialog.Dismiss();

            AndroidX.Navigation.Navigation.FindNavController(Activity, _Microsoft.Android.Resource.Designer.Resource.Id.nav_host_fragment_root)
                .TryNavigate(navigationService.GetActionId(video), navigationService.GetBundle(video));
        };

        var textViewShowDetails = bottomSheet.FindViewById<TextView>(_Microsoft.Android.Resource.Designer.Resource.Id.text_view_show_details);
        textViewShowDetails.Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:ShowDetailsButton");

        // Watchlist rows appear only when the video allows a change. Exactly one of Add and Remove
        // is shown, chosen by IsOnWatchlist.
        if (video.CanChangeWatchlistState.Value)
        {
            var linearLayoutAddToWatchlist = bottomSheet.FindViewById<LinearLayout>(_Microsoft.Android.Resource.Designer.Resource.Id.linear_layout_add_to_watchlist);
            if (!video.IsOnWatchlist.Value)
            {
                linearLayoutAddToWatchlist.Visibility = ViewStates.Visible;
                linearLayoutAddToWatchlist.Click += (s, e) =>
                {
                    dialog.Dismiss();

                    // Marks the item busy and redraws it first so its spinner shows at once; while
                    // busy, further long presses on it are refused.
                    video.IsChangingState = true;

                    adapter.NotifyChanged(
                        viewModel.VideoPurchases.Count,
                        new Range(viewModel.VideoPurchases.IndexOf(video), viewModel.VideoPurchases.IndexOf(video)));

                    // The request runs on the thread pool and is not awaited; AddToWatchlistAsync
                    // posts its own result back to the UI thread.
                    _ = Task.Run(async () => await AddToWatchlistAsync(video));
                };

                var textViewAddToWatchlist = bottomSheet.FindViewById<TextView>(_Microsoft.Android.Resource.Designer.Resource.Id.text_view_add_to_watchlist);
                textViewAddToWatchlist.Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:AddToWatchlistButton");
            }

            var linearLayoutRemoveFromWatchlist = bottomSheet.FindViewById<LinearLayout>(_Microsoft.Android.Resource.Designer.Resource.Id.linear_layout_remove_from_watchlist);
            if (video.IsOnWatchlist.Value)
            {
                linearLayoutRemoveFromWatchlist.Visibility = ViewStates.Visible;
                linearLayoutRemoveFromWatchlist.Click += (s, e) =>
                {
                    dialog.Dismiss();

                    video.IsChangingState = true;

                    adapter.NotifyChanged(
                        viewModel.VideoPurchases.Count,
                        new Range(viewModel.VideoPurchases.IndexOf(video), viewModel.VideoPurchases.IndexOf(video)));

                    _ = Task.Run(async () => await RemoveFromWatchlistAsync(video));
                };

                var textViewRemoveFromWatchlist = bottomSheet.FindViewById<TextView>(_Microsoft.Android.Resource.Designer.Resource.Id.text_view_remove_from_watchlist);
                textViewRemoveFromWatchlist.Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:RemoveFromWatchlistButton");
            }
        }

        dialog.SetContentView(bottomSheet);
        dialog.Show();

        return true;
    }

    /// <summary>
    /// Fired by the lazy list when a block of items has loaded. The range is passed straight to the
    /// adapter so only those cells rebind. Posting through View means nothing runs once the view is
    /// gone, and a paused fragment is skipped.
    /// </summary>
    private void VideoPurchasesRangeLoaded(object sender, Range e) => View?.Post(() =>
    {
        if (!IsResumed)
            return;

        adapter.NotifyChanged(viewModel.VideoPurchases.Count, e);
    });

    /// <summary>
    /// The retry button on the service-unavailable panel shows the full-screen loading view; a
    /// swipe refresh relies on the SwipeRefreshLayout spinner instead.
    /// </summary>
    private void RefreshClicked(object sender, EventArgs e)
    {
        loadingView.SetIsLoading(true);

        _ = Task.Run(async () => await LoadVideoPurchasesAsync());
    }

    private void RefreshSwiped(object sender, EventArgs e) => _ = Task.Run(async () => await LoadVideoPurchasesAsync());

    /// <summary>
    /// Runs off the UI thread. The tenant is fetched once and cached in the view model. The sort
    /// order comes from storage as an int and defaults to purchase date.
    /// </summary>
    private async Task LoadVideoPurchasesAsync()
    {
        try
        {
            viewModel.Tenant ??= await vodService.GetTenantAsync();

            var videoPurchasesSortOrder = VideoPurchaseSortOrder.PurchaseDate;
            if (await storageService.HasValueAsync("VideoPurchaseSortOrder"))
                videoPurchasesSortOrder = (VideoPurchaseSortOrder)await storageService.GetValueAsync<int>("VideoPurchaseSortOrder");

            // The handler moves from the old list to the new one, so exactly one list raises
            // RangeLoaded into this fragment.
            viewModel.VideoPurchases.RangeLoaded -= VideoPurchasesRangeLoaded;
            viewModel.VideoPurchases = await vodService.VideoPurchases.GetVideoPurchasesAsync(videoPurchasesSortOrder);
            viewModel.VideoPurchases.RangeLoaded += VideoPurchasesRangeLoaded;
            // Stamped only after a successful load; OnCreateView and OnResume compare it with the
            // current time to decide whether to reuse this list for up to one hour.
            viewModel.LastInitializedDateTime = DateTime.UtcNow;

            View?.Post(() =>
            {
                if (!IsResumed)
                    return;

                serviceUnavailableButton.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
                adapter.NotifyChanged(viewModel.VideoPurchases.Count);

                serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;
                emptyTextView.Visibility = viewModel.VideoPurchases.Any() ? ViewStates.Gone : ViewStates.Visible;

                swipeRefreshLayout.Refreshing = false;
                loadingView.SetIsLoading(false, true);
            });
        }
        catch (ServiceException exception) when (exception.Kind == ServiceExceptionKind.NotFound)
        {
            viewModel.VideoPurchases = new LazyList<Video>();

            View?.Post(() =>
            {
                if (!IsResumed)
                    return;

                // Tenant may still be null here if GetTenantAsync itself raised the NotFound
                // error.
                if (viewModel.Tenant is not null)
                    serviceUnavailableButton.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());

                adapter.NotifyChanged(viewModel.VideoPurchases.Count);

                serviceUnavailableLinearLayout.Visibility = ViewStates.Visible;
                emptyTextView.Visibility = ViewStates.Gone;

                swipeRefreshLayout.Refreshing = false;
                loadingView.SetIsLoading(false, true);
            });
        }
        catch (ServiceException exception)
        {
            View?.Post(() =>
            {
                if (!IsResumed)
                    return;

                navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, exception, LoadVideoPurchasesAsync);
            });
        }
    }

    /// <summary>
    /// Services and the view model are resolved once per fragment instance and kept across view
    /// rebuilds.
    /// </summary>
    public override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        vodService = this.GetService<VodService>();
        localizationService = this.GetService<LocalizationService>();
        imagingService = this.GetService<ImagingService>();
        navigationService = this.GetService<NavigationService>();
        storageService = this.GetService<IStorageService>();

        viewModel = this.GetViewModel<VideoPurchasesViewModel>();

        horizontalFragmentPadding = (int)Resources.DisplayMetrics.DpToPx(20);
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        var view = inflater.Inflate(_Microsoft.Android.Resource.Designer.Resource.Layout.fragment_video_purchases, container, false);

        loadingView = view.FindViewById<LoadingView>(_Microsoft.Android.Resource.Designer.Resource.Id.loading_view);
        loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);

        emptyTextView = view.FindViewById<TextView>(_Microsoft.Android.Resource.Designer.Resource.Id.text_view_empty);
        emptyTextView.Text = localizationService.Get("Views:VideoPurchases:EmptyLabel");
        // Before any data arrives the empty label stays hidden, so it does not flash while
        // loading. It shows right away only for a list loaded within the past hour that turned out
        // empty.
        emptyTextView.Visibility = viewModel.LastInitializedDateTime is not null
                                   && viewModel.LastInitializedDateTime.Value > DateTime.UtcNow.AddHours(-1)
                                   && !viewModel.VideoPurchases.Any()
            ? ViewStates.Visible
            : ViewStates.Gone;

        serviceUnavailableLinearLayout = view.FindViewById<LinearLayout>(_Microsoft.Android.Resource.Designer.Resource.Id.linear_layout_service_unavailable);
        serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;

        serviceUnavailableTextView = view.FindViewById<TextView>(_Microsoft.Android.Resource.Designer.Resource.Id.text_view_service_unavailable);
        serviceUnavailableTextView.Text = localizationService.Get("Views:Main:ServiceUnavailable:Title");

        serviceUnavailableButton = view.FindViewById<Google.Android.Material.Button.MaterialButton>(_Microsoft.Android.Resource.Designer.Resource.Id.button_service_unavailable);
        serviceUnavailableButton.Text = localizationService.Get("Views:Main:ServiceUnavailable:Button");
        serviceUnavailableButton.Click += RefreshClicked;

        swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(_Microsoft.Android.Resource.Designer.Resource.Id.swipe_refresh_layout);
        swipeRefreshLayout.Refresh += RefreshSwiped;

        recyclerView = view.FindViewById<RecyclerView>(_Microsoft.Android.Resource.Designer.Resource.Id.recycler_view);
        recyclerView.HasFixedSize = true;

        // Starts with one span; LayoutChildrenHandler sets the real column count on each layout
        // pass, once the width is known.
        var layoutManager = new RecyclerGridLayoutManager(Activity, 1)
        {
            ItemPrefetchEnabled = true,
            PrefetchPageFactor = 1.0,
            PrefetchHandler = (positions) => PrefetchVideos(positions),
            ScrollStateHandler = () => ExecuteLoadingActions()
        };

        recyclerView.SetLayoutManager(layoutManager);

        // The adapter is sized from the list held now; LoadVideoPurchasesAsync and OnResume later
        // call NotifyChanged with the new count.
        adapter = new RecyclerViewAdapter(viewModel.VideoPurchases.Count)
        {
            ViewResourceProvider = position => _Microsoft.Android.Resource.Designer.Resource.Layout.view_thumbnail,
            InitializationProvider = (viewHolder, viewResource) => InitializeVideo(viewHolder),
            BindingProvider = (viewHolder, position) => BindVideo(viewHolder, position),
            UnbindingProvider = viewHolder => UnbindVideo(viewHolder),
            ClickedHandler = (viewHolder) => VideoClicked(viewHolder),
            LongClickedHandler = (viewHolder) => VideoLongClicked(viewHolder),
        };

        recyclerView.SetAdapter(adapter);

        recyclerView.AddItemDecoration(new SpaceItemDecoration
        {
            VerticalSpaceProvider = position => position < (GetNumberOfRows() - 1) * GetItemsPerRow() ? GetInterItemSpacing() : 0
        });

        // With no item animator, the frequent single-item and range NotifyChanged calls rebind in
        // place without animating.
        recyclerView.SetItemAnimator(null);

        layoutManager.LayoutChildrenHandler = () =>
        {
            // The right padding is reduced by one inter-item spacing, and the span count is reset,
            // on every layout pass, so both follow width changes such as rotation.
            recyclerView.SetPadding(
                horizontalFragmentPadding,
                horizontalFragmentPadding,
                horizontalFragmentPadding - GetInterItemSpacing(),
                horizontalFragmentPadding);

            layoutManager.SpanCount = GetItemsPerRow();
        };

        // LastInitializedDateTime is set only after the tenant was stored, so Tenant is non-null
        // on this path.
        if (viewModel.LastInitializedDateTime is not null)
            serviceUnavailableButton.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());

        return view;
    }

    public override void OnDestroyView()
    {
        // The handler is attached only after a successful load or a fresh-data resume, both of
        // which set LastInitializedDateTime, so that stamp guards the detach.
        if (viewModel.LastInitializedDateTime is not null)
            viewModel.VideoPurchases.RangeLoaded -= VideoPurchasesRangeLoaded;

        if (serviceUnavailableButton is not null)
        {
            serviceUnavailableButton.Click -= RefreshClicked;
            serviceUnavailableButton.Dispose();
            serviceUnavailableButton = null;
        }

        serviceUnavailableTextView?.Dispose();
        serviceUnavailableTextView = null;

        serviceUnavailableLinearLayout?.Dispose();
        serviceUnavailableLinearLayout = null;

        emptyTextView?.Dispose();
        emptyTextView = null;

        // The layout manager is disposed before the adapter and manager are detached, so the
        // RecyclerView no longer references either when it is disposed itself.
        if (recyclerView is not null)
        {
            recyclerView.GetLayoutManager()?.Dispose();
            recyclerView.SetLayoutManager(null);
            recyclerView.SetAdapter(null);
            recyclerView.Dispose();
            recyclerView = null;
        }

        if (swipeRefreshLayout is not null)
        {
            swipeRefreshLayout.Refresh -= RefreshSwiped;
            swipeRefreshLayout.Dispose();
            swipeRefreshLayout = null;
        }

        adapter?.Dispose();
        adapter = null;

        loadingView?.Dispose();
        loadingView = null;

        base.OnDestroyView();

        navigationService.FreeViewResources();
    }

    /// <summary>
    /// The activity event is sent without being awaited on every resume, whether or not data is
    /// reloaded.
    /// </summary>
    public override void OnResume()
    {
        base.OnResume();

        navigationService.SetDayNightBar(this);

        _ = Task.Run(async () => await vodService.Events.SendActivityAsync());

        // Data loaded within the past hour is reused rather than fetched again. RangeLoaded is
        // removed before it is added so repeated resumes never subscribe twice, and the whole grid
        // is redrawn from the kept list.
        if (viewModel.LastInitializedDateTime is not null
            && viewModel.LastInitializedDateTime.Value > DateTime.UtcNow.AddHours(-1))
        {
            navigationService.FreeAllViewResources();

            viewModel.VideoPurchases.RangeLoaded -= VideoPurchasesRangeLoaded;
            viewModel.VideoPurchases.RangeLoaded += VideoPurchasesRangeLoaded;
            adapter.NotifyChanged(viewModel.VideoPurchases.Count);
            serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;
            emptyTextView.Visibility = viewModel.VideoPurchases.Any() ? ViewStates.Gone : ViewStates.Visible;
            swipeRefreshLayout.Refreshing = false;
            loadingView.SetIsLoading(false);
            return;
        }

        // Stale or never-loaded data shows the full-screen loading view and reloads on the thread
        // pool; LoadVideoPurchasesAsync hides the loading view again when it finishes.
        loadingView.SetIsLoading(true);
        _ = Task.Run(async () => await LoadVideoPurchasesAsync());
    }
}
