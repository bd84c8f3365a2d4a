/*
 * Shows the user's video rentals as a grid of thumbnails. The data is a lazily loaded list kept in
 * a view model that the fragment reuses across view creations. OnResume either redisplays rentals
 * loaded within the last hour or starts LoadVideoRentalsAsync on a worker thread. That method
 * reads the stored sort order and expired-rental preference, replaces the list and posts UI
 * updates back through View.Post, where each callback first checks IsResumed. Entries not yet
 * loaded are fetched on demand: binding and prefetch push Load calls onto a stack, which is
 * drained except while the grid is settling from a fling. A long press opens a bottom sheet to
 * play, show details or toggle the watchlist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Button;
using AndroidX.Fragment.App;
using AndroidX.Navigation;
using Navigation = AndroidX.Navigation.Navigation;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Main;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services.Storage;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Vod.Videos;
using PrileFen.App.Common.Services.Vod.VideoRentals;

namespace PrileFen.App.Android.Common.Fragments.Main
{
    public class VideoRentalsFragment : Fragment
    {
        /// <summary>
        /// Resolved once in OnCreate and used for the whole life of the fragment instance.
        /// </summary>
        private VodService vodService;
        private LocalizationService localizationService;
        private ImagingService imagingService;
        private NavigationService navigationService;
        private IStorageService storageService;

        /// <summary>
        /// View references are assigned in OnCreateView and disposed and nulled in OnDestroyView,
        /// so posted callbacks must check IsResumed before touching them.
        /// </summary>
        private LoadingView loadingView;
        private LinearLayout serviceUnavailableLinearLayout;
        private TextView serviceUnavailableTextView;
        private MaterialButton serviceUnavailableButton;
        private TextView emptyTextView;
        private SwipeRefreshLayout swipeRefreshLayout;
        private RecyclerView recyclerView;
        private RecyclerViewAdapter adapter;

        /// <summary>
        /// Thumbnail width-to-height ratio; an item's height is its width divided by this, plus
        /// room for one text line.
        /// </summary>
        private readonly double aspectRatio = 16d / 9d;
        /// <summary>
        /// Set to 20dp in OnCreate; used as the recycler's padding and subtracted twice from the
        /// recycler width to get the usable row width.
        /// </summary>
        private int horizontalFragmentPadding;

        /// <summary>
        /// Load requests collected while the grid is settling; as a stack, the most recently queued
        /// request runs first when drained.
        /// </summary>
        private readonly Stack<Action> loadingActions = new Stack<Action>();

        /// <summary>
        /// Holds Tenant, VideoRentals and LastInitializedDateTime between view creations, which
        /// lets OnResume and OnCreateView reuse earlier results instead of reloading.
        /// </summary>
        private VideoRentalsViewModel viewModel;

        /// <summary>
        /// Runs on a worker thread via Task.Run. A movie is added by its own Id, but an episode
        /// adds its whole series by the series Id. Any exception is swallowed, and both outcomes
        /// post to the main looper to clear IsChangingState so the item's loading overlay goes
        /// away. Only success sets IsOnWatchlist.
        /// </summary>
        private async Task AddToWatchlistAsync(Video video)
        {
            try
            {
                if (video is Movie)
                    await vodService.Watchlist.AddMovieToWatchlistAsync(video.Id);

                if (video is Episode)
                    await vodService.Watchlist.AddSeriesToWatchlistAsync(((Episode)video).Season.Series.Id);

                // The flags change even when the fragment is not resumed, so a later bind shows
                // the right state; the adapter is only notified while resumed because the views
                // may already be gone.
                new Handler(Looper.MainLooper!).Post(() =>
                {
                    video.IsOnWatchlist = true;
                    video.IsChangingState = false;

                    if (!IsResumed)
                        return;

                    // The range starts and ends at this video's index, so only its cell is
                    // rebound.
                    adapter.NotifyChanged(viewModel.VideoRentals.Count, new PrileFen.App.Common.Services.Range(viewModel.VideoRentals.IndexOf(video), viewModel.VideoRentals.IndexOf(video)));
                });
            }
            catch
            {
                // On failure IsOnWatchlist stays as it was, so the context menu offers the same
                // action again.
                new Handler(Looper.MainLooper!).Post(() =>
                {
                    video.IsChangingState = false;

                    if (!IsResumed)
                        return;

                    adapter.NotifyChanged(viewModel.VideoRentals.Count, new PrileFen.App.Common.Services.Range(viewModel.VideoRentals.IndexOf(video), viewModel.VideoRentals.IndexOf(video)));
                });
            }
        }

        /// <summary>
        /// Mirror of AddToWatchlistAsync: an episode removes its entire series, errors are
        /// swallowed, and only success flips IsOnWatchlist.
        /// </summary>
        private async Task RemoveFromWatchlistAsync(Video video)
        {
            try
            {
                if (video is Movie)
                    await vodService.Watchlist.RemoveMovieFromWatchlistAsync(video.Id);

                if (video is Episode)
                    await vodService.Watchlist.RemoveSeriesFromWatchlistAsync(((Episode)video).Season.Series.Id);

                new Handler(Looper.MainLooper!).Post(() =>
                {
                    video.IsOnWatchlist = false;
                    video.IsChangingState = false;

                    if (!IsResumed)
                        return;

                    adapter.NotifyChanged(viewModel.VideoRentals.Count, new PrileFen.App.Common.Services.Range(viewModel.VideoRentals.IndexOf(video), viewModel.VideoRentals.IndexOf(video)));
                });
            }
            catch
            {
                new Handler(Looper.MainLooper!).Post(() =>
                {
                    video.IsChangingState = false;

                    if (!IsResumed)
                        return;

                    adapter.NotifyChanged(viewModel.VideoRentals.Count, new PrileFen.App.Common.Services.Range(viewModel.VideoRentals.IndexOf(video), viewModel.VideoRentals.IndexOf(video)));
                });
            }
        }

        /// <summary>
        /// Pushes and then tries to drain at once, so outside a settling scroll the load runs
        /// synchronously inside the bind or prefetch call that queued it.
        /// </summary>
        private void QueueLoadingAction(Action action)
        {
            loadingActions.Push(action);

            ExecuteLoadingActions();
        }

        private void ExecuteLoadingActions()
        {
            // Loads are deferred while a fling decelerates. The layout manager's
            // ScrollStateHandler calls this method again, which then runs whatever accumulated.
            if (recyclerView.ScrollState == RecyclerView.ScrollStateSettling)
            {
                return;
            }

            // Drains in last-in, first-out order; the same position may appear more than once if
            // it was bound or prefetched repeatedly before draining.
            while (loadingActions.TryPop(out var action))
                action();
        }

        /// <summary>
        /// Recycler width minus the left and right fragment padding.
        /// </summary>
        private int GetRowWidth() => recyclerView.Width - (2 * horizontalFragmentPadding);
        /// <summary>
        /// Gap between items: 10dp on recyclers narrower than 480dp, otherwise 15dp.
        /// </summary>
        private int GetInterItemSpacing()
        {
            if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(480))
                return (int)Resources.DisplayMetrics.DpToPx(10);
            else
                return (int)Resources.DisplayMetrics.DpToPx(15);
        }
        /// <summary>
        /// Below 480dp the column count is how many 140dp items fit. Adding one spacing to the row
        /// width accounts for n items needing only n-1 gaps. Example at 1px per dp, width 400: row
        /// width 360, spacing 10, floor(370 / 150) = 2 columns. Math.Max keeps at least one. Wider
        /// recyclers use fixed counts of 2 to 5 at the 480, 720, 960 and 1200dp breakpoints.
        /// </summary>
        private int GetItemsPerRow()
        {
            if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(480))
                return Math.Max(1, (int)Math.Floor((GetRowWidth() + GetInterItemSpacing()) / (Resources.DisplayMetrics.DpToPx(140) + GetInterItemSpacing())));
            else if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(720))
                return 2;
            else if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(960))
                return 3;
            else if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(1200))
                return 4;
            else
                return 5;
        }
        /// <summary>
        /// Example continued: 2 columns give one 10px gap, so the items share 350px, each 175px
        /// wide (integer division). The height is 175 / (16/9) ≈ 98 plus GetTextHeight(14),
        /// truncated to int. With 5 rentals the grid has ceil(5 / 2) = 3 rows.
        /// </summary>
        private int GetRowInterItemSpacings() => GetInterItemSpacing() * (GetItemsPerRow() - 1);
        private int GetRowItemsWidth() => GetRowWidth() - GetRowInterItemSpacings();
        private int GetItemWidth() => GetRowItemsWidth() / GetItemsPerRow();
        private int GetItemHeight() => (int)((GetItemWidth() / aspectRatio) + Resources.DisplayMetrics.GetTextHeight(14));
        private int GetNumberOfRows() => (int)Math.Ceiling((1d * viewModel.VideoRentals.Count) / GetItemsPerRow());

        /// <summary>
        /// Runs once per created view holder: registers the child views so BindVideo can fetch them
        /// with GetView. The per-item overlay shows its small progress indicator with no delay over
        /// a darkened background.
        /// </summary>
        private void InitializeVideo(RecyclerViewHolder viewHolder)
        {
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_indicator_title);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_indicator_subtitle);
            viewHolder.RegisterView<FrameLayout>(Resource.Id.frame_layout_indicator);
            viewHolder.RegisterView<ImageView>(Resource.Id.image_view);
            var actionLoadingView = viewHolder.RegisterView<LoadingView>(Resource.Id.loading_view_action);
            actionLoadingView.ProgressIndicatorDelay = TimeSpan.Zero;
            actionLoadingView.DarkenBackground = true;
            actionLoadingView.IsSmallProgressIndicator = true;
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_outer_title).Visibility = ViewStates.Visible;
        }

        private void BindVideo(RecyclerViewHolder viewHolder, int position)
        {
            // A null entry means that position is not loaded yet; a load is queued, and binding
            // continues so the cell shows an empty placeholder meanwhile.
            var video = viewModel.VideoRentals[position];
            if (video is null)
            {
                QueueLoadingAction(() => viewModel.VideoRentals.Load(position));
            }

            var width = GetItemWidth();
            var height = GetItemHeight();

            // Layout parameters are set on every bind because the size depends on the recycler's
            // current width.
            viewHolder.ItemView.LayoutParameters = new RecyclerView.LayoutParams(width, height);

            var outerTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_outer_title);
            var indicatorTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_title);
            var indicatorSubtitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_subtitle);
            var indicatorFrameLayout = viewHolder.GetView<FrameLayout>(Resource.Id.frame_layout_indicator);
            var imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
            var loadingView = viewHolder.GetView<LoadingView>(Resource.Id.loading_view_action);

            // Clears indicator, title and image so a recycled holder does not keep showing the
            // previous video's content.
            if (video == null)
            {
                indicatorFrameLayout.Visibility = ViewStates.Gone;
                indicatorTitleTextView.Text = null;
                indicatorSubtitleTextView.Text = null;
                outerTitleTextView.Text = " ";
                loadingView.SetIsLoading(false, false);

                imagingService.UnloadImage(this, imageView);

                return;
            }

            // The indicator frame is visible only for a SymbolIndicator. The text fields are
            // filled only for a TextIndicator, and each is hidden when its text is blank or
            // whitespace.
            indicatorFrameLayout.Visibility = video.Indicator is SymbolIndicator ? ViewStates.Visible : ViewStates.Gone;
            if (video.Indicator is TextIndicator)
            {
                var indicator = (TextIndicator)video.Indicator;

                indicatorTitleTextView.Visibility = !string.IsNullOrWhiteSpace(indicator.Title) ? ViewStates.Visible : ViewStates.Gone;
                indicatorTitleTextView.Text = indicator.Title;
                indicatorSubtitleTextView.Visibility = !string.IsNullOrWhiteSpace(indicator.Subtitle) ? ViewStates.Visible : ViewStates.Gone;
                indicatorSubtitleTextView.Text = indicator.Subtitle;
            }
            else
            {
                indicatorTitleTextView.Visibility = ViewStates.Gone;
                indicatorTitleTextView.Text = null;
                indicatorSubtitleTextView.Visibility = ViewStates.Gone;
                indicatorSubtitleTextView.Text = null;
            }
            outerTitleTextView.Text = video.ShortTitle;
            // A null IsChangingState counts as false; the overlay stays on while a watchlist call
            // is pending.
            loadingView.SetIsLoading(video.IsChangingState ?? false, true);

            // The image is requested at the cell's exact pixel size.
            imagingService.LoadImage(video.ThumbnailImage, width, height, this, imageView, true);
        }

        /// <summary>
        /// Called when a holder is recycled; releases its image so the load or bitmap is not held
        /// for an off-screen cell.
        /// </summary>
        private void UnbindVideo(RecyclerViewHolder viewHolder)
        {
            var imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
            imagingService.UnloadImage(this, imageView);
        }

        /// <summary>
        /// Positions come from the layout manager's prefetch (page factor 1). Only positions still
        /// null are queued, so loaded ones cost nothing.
        /// </summary>
        private void PrefetchVideos(IEnumerable<int> positions)
        {
            foreach (var position in positions)
            {
                if (viewModel.VideoRentals[position] is null)
                {
                    QueueLoadingAction(() => viewModel.VideoRentals.Load(position));
                }
            }
        }

        /// <summary>
        /// Taps on placeholders are ignored; otherwise the navigation action and argument bundle
        /// are chosen by the navigation service for this video.
        /// </summary>
        private void VideoClicked(RecyclerViewHolder viewHolder)
        {
            var video = viewModel.VideoRentals[viewHolder.BindingAdapterPosition];
            if (video is null)
                return;

            Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root).TryNavigate(navigationService.GetActionId(video), navigationService.GetBundle(video));
        }

        /// <summary>
        /// Returning false leaves the long press unconsumed when the item is unloaded or a
        /// watchlist change is still pending, which also blocks a second toggle before the first
        /// completes.
        /// </summary>
        private bool VideoLongClicked(RecyclerViewHolder viewHolder)
        {
            var video = viewModel.VideoRentals[viewHolder.BindingAdapterPosition];
            if (video is null)
                return false;

            if ((video.IsChangingState ?? false))
                return false;

            var dialog = new BottomSheetDialog(Context);
            dialog.Behavior.State = BottomSheetBehavior.StateExpanded;

            var view = LayoutInflater.Inflate(Resource.Layout.view_context_bottom_sheet, null);

            var playLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_play);
            playLinearLayout.Visibility = ViewStates.Visible;
            playLinearLayout.Click += (s, e) =>
            {
                dialog.Dismiss();

                // Passing true to GetBundle is the only difference from "Show details", which
                // navigates with the same action and a default bundle.
                Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root).TryNavigate(navigationService.GetActionId(video), navigationService.GetBundle(video, true));
            };
            view.FindViewById<TextView>(Resource.Id.text_view_play).Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:PlayButton");

            var showDetailsLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_show_details);
            showDetailsLinearLayout.Visibility = ViewStates.Visible;
            showDetailsLinearLayout.Click += (s, e) =>
            {
                dialog.Dismiss();

                Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root).TryNavigate(navigationService.GetActionId(video), navigationService.GetBundle(video));
            };
            view.FindViewById<TextView>(Resource.Id.text_view_show_details).Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:ShowDetailsButton");

            // Watchlist entries appear only when the video allows changes, and exactly one of add
            // or remove is shown, chosen by IsOnWatchlist.
            if (video.CanChangeWatchlistState.Value)
            {
                var addToWatchlistLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_add_to_watchlist);
                if (!video.IsOnWatchlist.Value)
                {
                    addToWatchlistLinearLayout.Visibility = ViewStates.Visible;
                    addToWatchlistLinearLayout.Click += (s, e) =>
                    {
                        dialog.Dismiss();

                        // The state is flagged and the cell rebound before the background call
                        // starts, so the overlay appears immediately and further long presses are
                        // refused.
                        video.IsChangingState = true;

                        adapter.NotifyChanged(viewModel.VideoRentals.Count, new PrileFen.App.Common.Services.Range(viewModel.VideoRentals.IndexOf(video), viewModel.VideoRentals.IndexOf(video)));

                        Task.Run(async () => await AddToWatchlistAsync(video));
                    };
                    view.FindViewById<TextView>(Resource.Id.text_view_add_to_watchlist).Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:AddToWatchlistButton");
                }

                var removeFromWatchlistLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_remove_from_watchlist);
                if (video.IsOnWatchlist.Value)
                {
                    removeFromWatchlistLinearLayout.Visibility = ViewStates.Visible;
                    removeFromWatchlistLinearLayout.Click += (s, e) =>
                    {
                        dialog.Dismiss();

                        // Same sequence as adding: flag, rebind the single cell, then run the
                        // removal on a worker thread.
                        video.IsChangingState = true;

                        adapter.NotifyChanged(viewModel.VideoRentals.Count, new PrileFen.App.Common.Services.Range(viewModel.VideoRentals.IndexOf(video), viewModel.VideoRentals.IndexOf(video)));

                        Task.Run(async () => await RemoveFromWatchlistAsync(video));
                    };
                    view.FindViewById<TextView>(Resource.Id.text_view_remove_from_watchlist).Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:RemoveFromWatchlistButton");
                }
            }

            dialog.SetContentView(view);
            dialog.Show();

            return true;
        }

        /// <summary>
        /// Posted through the view so the adapter update runs on the UI thread; if the view no
        /// longer exists, View is null and the update is dropped.
        /// </summary>
        private void VideoRentalsRangeLoaded(object sender, PrileFen.App.Common.Services.Range e)
        {
            View?.Post(() =>
            {
                if (!IsResumed)
                    return;

                adapter.NotifyChanged(viewModel.VideoRentals.Count, e);
            });
        }

        /// <summary>
        /// The button shows the full-screen loading view, while a swipe relies on the swipe
        /// layout's own spinner.
        /// </summary>
        private void RefreshClicked(object sender, EventArgs e)
        {
            loadingView.SetIsLoading(true, false);

            Task.Run(async () => await LoadVideoRentalsAsync());
        }

        private void RefreshSwiped(object sender, EventArgs e)
        {
            Task.Run(async () => await LoadVideoRentalsAsync());
        }

        /// <summary>
        /// The tenant is fetched only once and then cached in the view model. Sort order defaults
        /// to rental date and expired rentals are included unless stored values say otherwise. The
        /// stored sort order is an int cast to the enum.
        /// </summary>
        private async Task LoadVideoRentalsAsync()
        {
            try
            {
                if (viewModel.Tenant == null)
                    viewModel.Tenant = await vodService.GetTenantAsync();

                var sortOrder = VideoRentalSortOrder.RentalDate;
                var includeExpiredRentals = true;

                if (await storageService.HasValueAsync("VideoRentalSortOrder"))
                    sortOrder = (VideoRentalSortOrder)await storageService.GetValueAsync<int>("VideoRentalSortOrder");

                if (await storageService.HasValueAsync("IncludeExpiredRentals"))
                    includeExpiredRentals = await storageService.GetValueAsync<bool>("IncludeExpiredRentals");

                // Detaching from the old list before replacing it stops its late range events from
                // reaching the fragment; the new list is attached right after. This step needs the
                // view model to provide a list before the first load.
                viewModel.VideoRentals.RangeLoaded -= VideoRentalsRangeLoaded;
                viewModel.VideoRentals = await vodService.VideoRentals.GetVideoRentalsAsync(sortOrder, includeExpiredRentals);
                viewModel.VideoRentals.RangeLoaded += VideoRentalsRangeLoaded;
                // UTC timestamp used by OnResume and OnCreateView to decide whether the data is
                // under an hour old.
                viewModel.LastInitializedDateTime = DateTime.UtcNow;

                View?.Post(() =>
                {
                    if (!IsResumed)
                        return;

                    // Only a successful load reaches this point, and it sets Tenant first, so the
                    // highlight colour is always available here.
                    serviceUnavailableButton.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());

                    adapter.NotifyChanged(viewModel.VideoRentals.Count);
                    serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;
                    emptyTextView.Visibility = viewModel.VideoRentals.Any() ? ViewStates.Gone : ViewStates.Visible;
                    swipeRefreshLayout.Refreshing = false;
                    loadingView.SetIsLoading(false, true);
                });
            }
            catch (ServiceException e) when (e.Kind == ServiceExceptionKind.ServiceUnavailable)
            {
                // When the service is unavailable, the list becomes an empty LazyList and the
                // unavailable panel replaces the empty-list label.
                viewModel.VideoRentals = new LazyList<Video>();

                View?.Post(() =>
                {
                    if (!IsResumed)
                        return;

                    // Tenant can still be null here if fetching the tenant was the call that
                    // failed.
                    if (viewModel.Tenant != null)
                    {
                        serviceUnavailableButton.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
                    }

                    adapter.NotifyChanged(viewModel.VideoRentals.Count);
                    serviceUnavailableLinearLayout.Visibility = ViewStates.Visible;
                    emptyTextView.Visibility = ViewStates.Gone;
                    swipeRefreshLayout.Refreshing = false;
                    loadingView.SetIsLoading(false, true);
                });
            }
            catch (ServiceException e)
            {
                // Any other service error leaves the current list in place and shows an alert
                // whose retry action reruns the whole load.
                View?.Post(() =>
                {
                    if (!IsResumed)
                        return;

                    navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, e, async () => await LoadVideoRentalsAsync());
                });
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            vodService = this.GetService<VodService>();
            localizationService = this.GetService<LocalizationService>();
            imagingService = this.GetService<ImagingService>();
            navigationService = this.GetService<NavigationService>();
            storageService = this.GetService<IStorageService>();

            viewModel = this.GetViewModel<VideoRentalsViewModel>();

            // Converted once here; later width and item-size calculations reuse this pixel value.
            horizontalFragmentPadding = (int)Resources.DisplayMetrics.DpToPx(20);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var playView = inflater.Inflate(Resource.Layout.fragment_video_rentals, container, false);

            loadingView = playView.FindViewById<LoadingView>(Resource.Id.loading_view);
            // The main progress indicator appears only after 1.5 seconds, unlike the per-item
            // overlays, which appear at once.
            loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);

            emptyTextView = playView.FindViewById<TextView>(Resource.Id.text_view_empty);
            emptyTextView.Text = localizationService.Get("Views:VideoRentals:EmptyLabel");
            // The empty label shows only when data is under an hour old and the list is empty.
            // Example: loaded 30 minutes ago with no rentals, visible; loaded 2 hours ago, hidden
            // until OnResume's reload decides.
            emptyTextView.Visibility = !viewModel.LastInitializedDateTime.HasValue || (viewModel.LastInitializedDateTime.Value <= DateTime.UtcNow.AddHours(-1) || viewModel.VideoRentals.Any()) ? ViewStates.Gone : ViewStates.Visible;

            serviceUnavailableLinearLayout = playView.FindViewById<LinearLayout>(Resource.Id.linear_layout_service_unavailable);
            serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;
            serviceUnavailableTextView = playView.FindViewById<TextView>(Resource.Id.text_view_service_unavailable);
            serviceUnavailableTextView.Text = localizationService.Get("Views:Main:ServiceUnavailable:Title");
            serviceUnavailableButton = playView.FindViewById<MaterialButton>(Resource.Id.button_service_unavailable);
            serviceUnavailableButton.Text = localizationService.Get("Views:Main:ServiceUnavailable:Button");
            serviceUnavailableButton.Click += RefreshClicked;

            swipeRefreshLayout = playView.FindViewById<SwipeRefreshLayout>(Resource.Id.swipe_refresh_layout);
            swipeRefreshLayout.Refresh += RefreshSwiped;

            recyclerView = playView.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            recyclerView.HasFixedSize = true;
            // Starts with one span; the real column count is set in LayoutChildrenHandler once the
            // recycler has a width.
            var layoutManager = new RecyclerGridLayoutManager(Activity, 1)
            {
                ItemPrefetchEnabled = true,
                PrefetchPageFactor = 1d,
                PrefetchHandler = positions => PrefetchVideos(positions),
                ScrollStateHandler = () => ExecuteLoadingActions()
            };
            recyclerView.SetLayoutManager(layoutManager);
            // Sized from the existing list, so a recreated view shows cached rentals before any
            // reload.
            adapter = new RecyclerViewAdapter(viewModel.VideoRentals.Count)
            {
                ViewResourceProvider = position => Resource.Layout.view_thumbnail,
                InitializationProvider = (viewHolder, viewResource) => InitializeVideo(viewHolder),
                BindingProvider = (viewHolder, position) => BindVideo(viewHolder, position),
                UnbindingProvider = viewHolder => UnbindVideo(viewHolder),
                ClickedHandler = viewHolder => VideoClicked(viewHolder),
                LongClickedHandler = viewHolder => VideoLongClicked(viewHolder)
            };
            recyclerView.SetAdapter(adapter);
            // Vertical space goes under every item except those in the last row. Example: 5 items,
            // 2 per row, 3 rows, so positions 0 to 3 get spacing and position 4 does not.
            recyclerView.AddItemDecoration(new SpaceItemDecoration()
            {
                VerticalSpaceProvider = position => position < (GetNumberOfRows() - 1) * GetItemsPerRow() ? GetInterItemSpacing() : 0
            });
            // With no item animator, rebinding a changed cell is not animated.
            recyclerView.SetItemAnimator(null);

            // Recomputed on each layout pass, so a change in recycler width updates the padding
            // and column count. The right padding is one inter-item spacing smaller than the other
            // sides.
            layoutManager.LayoutChildrenHandler = () =>
            {
                recyclerView.SetPadding(horizontalFragmentPadding, horizontalFragmentPadding, horizontalFragmentPadding - GetInterItemSpacing(), horizontalFragmentPadding);
                layoutManager.SpanCount = GetItemsPerRow();
            };

            // A set timestamp means an earlier load succeeded and set Tenant, so the button colour
            // can be restored without reloading.
            if (viewModel.LastInitializedDateTime.HasValue)
                serviceUnavailableButton.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());

            return playView;
        }

        public override void OnDestroyView()
        {
            // The handler is attached only after a successful load or in OnResume with a
            // timestamp, so there is nothing to detach otherwise.
            if (viewModel.LastInitializedDateTime.HasValue)
                viewModel.VideoRentals.RangeLoaded -= VideoRentalsRangeLoaded;

            if (serviceUnavailableButton != null)
            {
                serviceUnavailableButton.Click -= RefreshClicked;
                serviceUnavailableButton.Dispose();
                serviceUnavailableButton = null;
            }
            if (serviceUnavailableTextView != null)
            {
                serviceUnavailableTextView.Dispose();
                serviceUnavailableTextView = null;
            }
            if (serviceUnavailableLinearLayout != null)
            {
                serviceUnavailableLinearLayout.Dispose();
                serviceUnavailableLinearLayout = null;
            }
            if (emptyTextView != null)
            {
                emptyTextView.Dispose();
                emptyTextView = null;
            }
            if (recyclerView != null)
            {
                // The layout manager and adapter are detached before disposal so the recycler
                // holds no references to disposed objects.
                recyclerView.GetLayoutManager()?.Dispose();
                recyclerView.SetLayoutManager(null);
                recyclerView.SetAdapter(null);
                recyclerView.Dispose();
                recyclerView = null;
            }
            if (swipeRefreshLayout != null)
            {
                swipeRefreshLayout.Refresh -= RefreshSwiped;
                swipeRefreshLayout.Dispose();
                swipeRefreshLayout = null;
            }
            if (adapter != null)
            {
                adapter.Dispose();
                adapter = null;
            }
            if (loadingView != null)
            {
                loadingView.Dispose();
                loadingView = null;
            }

            base.OnDestroyView();

            // Called after the base teardown, once every view field has been released.
            navigationService.FreeViewResources();
        }

        public override void OnResume()
        {
            base.OnResume();

            navigationService.SetDayNightBar(this);

            // Activity is reported on every resume without waiting for the result.
            Task.Run(async () => await vodService.Events.SendActivityAsync());

            if (viewModel.LastInitializedDateTime.HasValue)
            {
                // Example: loaded at 10:00 UTC, resumed at 10:59, the cached list is shown;
                // resumed at 11:01, a full reload runs.
                if (viewModel.LastInitializedDateTime.Value > DateTime.UtcNow.AddHours(-1))
                {
                    navigationService.FreeAllViewResources();

                    // Removing before adding leaves exactly one subscription, whether or not the
                    // handler was already attached.
                    viewModel.VideoRentals.RangeLoaded -= VideoRentalsRangeLoaded;
                    viewModel.VideoRentals.RangeLoaded += VideoRentalsRangeLoaded;
                    adapter.NotifyChanged(viewModel.VideoRentals.Count);

                    serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;
                    emptyTextView.Visibility = viewModel.VideoRentals.Any() ? ViewStates.Gone : ViewStates.Visible;
                    swipeRefreshLayout.Refreshing = false;
                    loadingView.SetIsLoading(false, false);

                    return;
                }
            }

            // Stale or never-loaded data shows the loading view and reloads on a worker thread.
            loadingView.SetIsLoading(true, false);

            Task.Run(async () => await LoadVideoRentalsAsync());
        }
    }
}
