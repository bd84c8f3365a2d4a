/*
 * Shows the watchlist as a grid of thumbnail tiles and lets the user refresh it, open an entry, or
 * multi-select entries and remove them. OnCreate resolves the services and the view model.
 * OnCreateView builds the views, the adapter and a grid layout manager whose column count and
 * padding are recomputed from the current width on each layout pass. OnResume either rebinds a
 * list loaded within the last hour or starts LoadWatchlistAsync on a background task. Entries
 * still missing when bound or prefetched are queued as loading actions, and work finished in the
 * background is posted back to the view and dropped if the fragment is no longer resumed. Each
 * selection change raises an "UpdateMenuRequested" fragment result so the host can update its
 * menu.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.ViewModels.Main;
using PrileFen.App.Android.Common.Views;
using Google.Android.Material.Button;
using Google.Android.Material.CheckBox;
using SwipeRefreshLayout = AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Storage;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Videos;
using PrileFen.App.Common.Services.Vod.Series;
using PrileFen.App.Common.Services.Vod.Collections;
using PrileFen.App.Common.Services.Vod.Watchlist;
using PrileFen.App.Common.Services;

namespace PrileFen.App.Android.Common.Fragments.Main;

public class WatchlistFragment : Fragment
{
    private VodService vodService;
    private LocalizationService localizationService;
    private ImagingService imagingService;
    private NavigationService navigationService;
    private IStorageService storageService;
    private LoadingView loadingView;
    private LinearLayout serviceUnavailableLinearLayout;
    private TextView serviceUnavailableTextView;
    private MaterialButton serviceUnavailableButton;
    private TextView emptyTextView;
    private SwipeRefreshLayout swipeRefreshLayout;
    private RecyclerView recyclerView;
    private RecyclerViewAdapter adapter;
    /// <summary>
    /// Width-to-height ratio of a tile's image (16/9). GetItemHeight divides the item width by it
    /// to get the image height.
    /// </summary>
    private readonly double aspectRatio = 1.7777777777777777;
    /// <summary>
    /// Pending loads, run last-in first-out, so the position queued most recently loads first.
    /// Actions stay here while the list is settling after a fling and are drained by
    /// ExecuteLoadingActions.
    /// </summary>
    private readonly System.Collections.Generic.Stack<Action> loadingActions = new System.Collections.Generic.Stack<Action>();
    /// <summary>
    /// Set to 20dp in OnCreate. It is used as the recycler's top, left and bottom padding, and it
    /// is subtracted twice in GetRowWidth.
    /// </summary>
    private int horizontalFragmentPadding;
    private WatchlistViewModel viewModel;

    /// <summary>
    /// Pushes the action and tries to drain the stack at once. If the drain is skipped because of a
    /// fling, the layout manager's ScrollStateHandler retries it on the next scroll-state change.
    /// </summary>
    private void QueueLoadingAction(Action action)
    {
        this.loadingActions.Push(action);

        this.ExecuteLoadingActions();
    }

    private void ExecuteLoadingActions()
    {
        // While a fling is settling, loads are deferred so that rows flying past do not each
        // trigger a fetch.
        if (this.recyclerView.ScrollState == RecyclerView.ScrollStateSettling)
            return;

        // Drains until empty, so actions pushed while earlier ones run are executed in the same
        // pass.
        while (this.loadingActions.TryPop(out Action action))
            action();
    }

    /// <summary>
    /// Usable width inside the horizontal padding. For example, a 1080px recycler with 60px padding
    /// (20dp at density 3) gives 960px.
    /// </summary>
    private int GetRowWidth()
    {
        return this.recyclerView.Width - (2 * this.horizontalFragmentPadding);
    }

    /// <summary>
    /// Gap between tiles: 10dp when the recycler is narrower than 480dp, otherwise 15dp.
    /// </summary>
    private int GetInterItemSpacing()
    {
        if (this.recyclerView.Width < this.Resources.DisplayMetrics.DpToPx(480))
            return (int)this.Resources.DisplayMetrics.DpToPx(10);

        return (int)this.Resources.DisplayMetrics.DpToPx(15);
    }

    /// <summary>
    /// Columns for the current width. Below 480dp it counts how many tiles of at least 140dp fit: n
    /// tiles need n*140dp plus (n-1) gaps, so one gap is added to both sides of the division. At
    /// density 3, width 960 and gap 30: (960+30)/(420+30)=2.2, which floors to 2. Math.Max keeps at
    /// least one column. Wider recyclers use fixed steps from 2 up to 5.
    /// </summary>
    private int GetItemsPerRow()
    {
        if (this.recyclerView.Width < this.Resources.DisplayMetrics.DpToPx(480))
            return (int)Math.Max(1, Math.Floor((1.0 * this.GetRowWidth() + this.GetInterItemSpacing()) / (this.Resources.DisplayMetrics.DpToPx(140) + this.GetInterItemSpacing())));

        if (this.recyclerView.Width < this.Resources.DisplayMetrics.DpToPx(720))
            return 2;

        if (this.recyclerView.Width < this.Resources.DisplayMetrics.DpToPx(960))
            return 3;

        if (this.recyclerView.Width < this.Resources.DisplayMetrics.DpToPx(1200))
            return 4;

        return 5;
    }

    /// <summary>
    /// Total width of the gaps between the tiles of one row. There are n-1 gaps for n tiles.
    /// </summary>
    private int GetRowInterItemSpacings()
    {
        return this.GetInterItemSpacing() * (this.GetItemsPerRow() - 1);
    }

    private int GetRowItemsWidth()
    {
        return this.GetRowWidth() - this.GetRowInterItemSpacings();
    }

    /// <summary>
    /// Integer division, so any leftover pixels are dropped. For example, (960-30)/2 gives 465px
    /// per tile.
    /// </summary>
    private int GetItemWidth()
    {
        return this.GetRowItemsWidth() / this.GetItemsPerRow();
    }

    private int GetItemHeight()
    {
        // Image height from the aspect ratio plus GetTextHeight(14) for the title line. For
        // example, 465/1.777… ≈ 261 plus that text height.
        return (int)((1.0 * this.GetItemWidth() / this.aspectRatio) + this.Resources.DisplayMetrics.GetTextHeight(14));
    }

    private int GetNumberOfRows()
    {
        // Rows rounded up, so a partly filled last row still counts. For example, 7 items at 3 per
        // row gives 3 rows. The spacing decoration uses this to find the last row.
        return (int)Math.Ceiling(1.0 * this.viewModel.Watchlist.Count / this.GetItemsPerRow());
    }

    /// <summary>
    /// Runs once when a view holder is created, not on each bind. It registers the views
    /// BindContentItem looks up by id. The checkbox tint reads Tenant, so Tenant must already be
    /// set when holders are created.
    /// </summary>
    private void InitializeContentItem(RecyclerViewHolder viewHolder)
    {
        viewHolder.RegisterView<TextView>(Resource.Id.text_view_indicator_title);
        viewHolder.RegisterView<TextView>(Resource.Id.text_view_indicator_subtitle);
        viewHolder.RegisterView<FrameLayout>(Resource.Id.frame_layout_indicator);
        viewHolder.RegisterView<ImageView>(Resource.Id.image_view);
        viewHolder.RegisterView<FrameLayout>(Resource.Id.frame_layout_selection);
        viewHolder.RegisterView<MaterialCheckBox>(Resource.Id.check_box).ButtonTintList = this.viewModel.Tenant.HighlightColor.ToColorStateList();
        viewHolder.RegisterView<TextView>(Resource.Id.text_view_outer_title).Visibility = ViewStates.Visible;
    }

    private void BindContentItem(RecyclerViewHolder viewHolder, int position)
    {
        // A null entry means that position is not loaded yet. Its load is queued, and the tile is
        // drawn as a blank placeholder below.
        IContentItem contentItem = this.viewModel.Watchlist[position];
        if (contentItem == null)
            this.QueueLoadingAction(() => this.viewModel.Watchlist.Load(position));
        
        int itemWidth = this.GetItemWidth();
        int itemHeight = this.GetItemHeight();
        // Size is reset on every bind because it depends on the recycler's current width, which
        // can change between binds.
        viewHolder.ItemView.LayoutParameters = new RecyclerView.LayoutParams(itemWidth, itemHeight);
        TextView outerTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_outer_title);
        TextView indicatorTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_title);
        TextView indicatorSubtitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_subtitle);
        FrameLayout indicatorFrameLayout = viewHolder.GetView<FrameLayout>(Resource.Id.frame_layout_indicator);
        ImageView imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
        FrameLayout selectionFrameLayout = viewHolder.GetView<FrameLayout>(Resource.Id.frame_layout_selection);
        MaterialCheckBox checkBox = viewHolder.GetView<MaterialCheckBox>(Resource.Id.check_box);
        selectionFrameLayout.Visibility = this.viewModel.IsSelecting ? ViewStates.Visible : ViewStates.Gone;
        // SelectedItems is null outside selection mode, so the check avoids dereferencing it then.
        checkBox.Checked = this.viewModel.SelectedItems != null && this.viewModel.SelectedItems.Contains(contentItem);
        // Placeholder: indicators are cleared, the title becomes a single space and the image is
        // unloaded, so a recycled holder shows nothing left over from its previous item.
        if (contentItem == null)
        {
            indicatorFrameLayout.Visibility = ViewStates.Gone;
            indicatorTitleTextView.Text = null;
            indicatorSubtitleTextView.Text = null;
            outerTitleTextView.Text = " ";
            this.imagingService.UnloadImage(this, imageView);
            return;
        }
        // The indicator frame is shown only for a SymbolIndicator. The title and subtitle below
        // are filled only for a TextIndicator, and each one is hidden when its text is null or
        // whitespace.
        indicatorFrameLayout.Visibility = contentItem.Indicator is SymbolIndicator ? ViewStates.Visible : ViewStates.Gone;
        if (contentItem.Indicator is TextIndicator indicator)
        {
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
        outerTitleTextView.Text = contentItem.ShortTitle;
        // Requests the thumbnail at the tile's exact pixel size.
        this.imagingService.LoadImage(contentItem.ThumbnailImage, itemWidth, itemHeight, this, imageView, true);
    }

    /// <summary>
    /// Called when a holder is recycled. Unloading here releases the image view before the holder
    /// is reused for another position.
    /// </summary>
    private void UnbindContentItem(RecyclerViewHolder viewHolder)
    {
        ImageView imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
        this.imagingService.UnloadImage(this, imageView);
    }

    /// <summary>
    /// Invoked by the layout manager's PrefetchHandler with positions about to appear. It queues
    /// loads only for entries that are still null. Each closure captures its own position, because
    /// foreach gives a fresh variable on each iteration.
    /// </summary>
    private void PrefetchContentItems(System.Collections.Generic.IEnumerable<int> positions)
    {
        foreach (int position in positions)
        {
            IContentItem contentItem = this.viewModel.Watchlist[position];
            if (contentItem == null)
                this.QueueLoadingAction(() => this.viewModel.Watchlist.Load(position));
        }
    }
    
    /// <summary>
    /// Tapping a tile that has not loaded does nothing. In selection mode a tap toggles the item's
    /// membership in SelectedItems and rebinds only that tile. Otherwise it navigates to the
    /// destination the navigation service picks for the item.
    /// </summary>
    private void ContentItemClicked(RecyclerViewHolder viewHolder)
    {
        IContentItem contentItem = this.viewModel.Watchlist[viewHolder.BindingAdapterPosition];
        if (contentItem == null)
            return;

        if (this.viewModel.IsSelecting)
        {
            if (this.viewModel.SelectedItems.Contains(contentItem))
                this.viewModel.SelectedItems.Remove(contentItem);
            else
                this.viewModel.SelectedItems.Add(contentItem);
            
            // The range starts and ends at the same index, so only this tile is rebound to update
            // its checkbox.
            this.adapter.NotifyChanged(this.viewModel.Watchlist.Count, new PrileFen.App.Common.Services.Range(this.viewModel.Watchlist.IndexOf(contentItem), this.viewModel.Watchlist.IndexOf(contentItem)));
            this.Activity.SupportFragmentManager.SetFragmentResult("UpdateMenuRequested", new Bundle());
            return;
        }

        AndroidX.Navigation.Navigation.FindNavController(this.Activity, Resource.Id.nav_host_fragment_root).TryNavigate(
            this.navigationService.GetActionId(contentItem), 
            this.navigationService.GetBundle(contentItem));
    }

    /// <summary>
    /// A long press on a loaded tile starts selection mode with that tile as the only selected item
    /// and returns true. It returns false, and changes nothing, for placeholders or when selection
    /// is already active.
    /// </summary>
    private bool ContentItemLongClicked(RecyclerViewHolder viewHolder)
    {
        IContentItem contentItem = this.viewModel.Watchlist[viewHolder.BindingAdapterPosition];
        if (contentItem == null)
            return false;
        

        if (this.viewModel.IsSelecting)
            return false;

        this.viewModel.SelectedItems = new System.Collections.Generic.List<IContentItem>();
        this.viewModel.SelectedItems.Add(contentItem);
        this.viewModel.IsSelecting = true;
        // Pull-to-refresh is turned off while selecting, so a reload cannot replace the list the
        // selected items were taken from. CancelSelecting and RemoveSelected turn it back on.
        this.swipeRefreshLayout.Enabled = false;
        // Rebinds every tile so the selection overlays appear across the grid.
        this.adapter.NotifyChanged(this.viewModel.Watchlist.Count);
        this.Activity.SupportFragmentManager.SetFragmentResult("UpdateMenuRequested", new Bundle());
        return true;
    }
    
    /// <summary>
    /// Handles a range of entries finishing loading. Work is posted to the view's queue and skipped
    /// if the fragment has no view or is no longer resumed. Only the loaded range is rebound, and
    /// the empty label is re-evaluated.
    /// </summary>
    private void WatchlistRangeLoaded(object sender, PrileFen.App.Common.Services.Range e)
    {
        this.View?.Post(() =>
        {
            if (!this.IsResumed)
                return;

            this.emptyTextView.Visibility = this.viewModel.Watchlist.Any() ? ViewStates.Gone : ViewStates.Visible;
            
            this.adapter.NotifyChanged(this.viewModel.Watchlist.Count, e);
        });
    }
    
    /// <summary>
    /// The button shows the loading view at once. A swipe relies on the SwipeRefreshLayout spinner,
    /// which LoadWatchlistAsync stops by setting Refreshing to false.
    /// </summary>
    private void RefreshClicked(object sender, EventArgs e)
    {
        this.loadingView.SetIsLoading(true, false);
        Task.Run(async () => await this.LoadWatchlistAsync());
    }

    private void RefreshSwiped(object sender, EventArgs e)
    {
        Task.Run(async () => await this.LoadWatchlistAsync());
    }

    /// <summary>
    /// The tenant is fetched only if it is not cached yet. The sort order comes from storage and
    /// defaults to Title. The list is replaced and the UI is updated through a post.
    /// PermissionDenied shows the service-unavailable panel over an empty list. Any other
    /// ServiceException shows an alert whose retry calls this method again.
    /// </summary>
    private async Task LoadWatchlistAsync()
    {
        try
        {
            if (this.viewModel.Tenant == null)
            {
                this.viewModel.Tenant = await this.vodService.GetTenantAsync();
            }
            
            WatchlistSortOrder watchlistSortOrder = WatchlistSortOrder.Title;
            if (await this.storageService.HasValueAsync("WatchlistSortOrder"))
                watchlistSortOrder = (WatchlistSortOrder)await this.storageService.GetValueAsync<int>("WatchlistSortOrder");

            // The handler moves from the old list to the new one, so only events from the current
            // list reach the fragment.
            this.viewModel.Watchlist.RangeLoaded -= this.WatchlistRangeLoaded;
            this.viewModel.Watchlist = await this.vodService.Watchlist.GetWatchlistAsync(watchlistSortOrder);
            this.viewModel.Watchlist.RangeLoaded += this.WatchlistRangeLoaded;
            
            // This timestamp marks a successful load. OnResume and OnCreateView treat a list as
            // fresh when it is less than one hour old. OnDestroyView uses it to know a RangeLoaded
            // subscription exists.
            this.viewModel.LastInitializedDateTime = DateTime.UtcNow;

            this.View?.Post(() =>
            {
                if (!this.IsResumed)
                    return;
                
                this.emptyTextView.Visibility = this.viewModel.Watchlist.Any() ? ViewStates.Gone : ViewStates.Visible;

                serviceUnavailableButton.SetTextColor(this.viewModel.Tenant.HighlightColor.ToColor());
                
                this.adapter.NotifyChanged(this.viewModel.Watchlist.Count);
                this.serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;
                this.swipeRefreshLayout.Refreshing = false;
                this.loadingView.SetIsLoading(false, true);
            });
        }
        catch (ServiceException e) when (e.Kind == ServiceExceptionKind.PermissionDenied)
        {
            // An empty list, so the adapter shows no tiles behind the unavailable panel.
            this.viewModel.Watchlist = new LazyList<IContentItem>();
            
            this.View?.Post(() =>
            {
                if (!this.IsResumed)
                    return;

                // Tenant can still be null here if GetTenantAsync itself raised the exception.
                if (this.viewModel.Tenant != null)
                    this.serviceUnavailableButton.SetTextColor(this.viewModel.Tenant.HighlightColor.ToColor());
                
                this.serviceUnavailableLinearLayout.Visibility = ViewStates.Visible;
                this.emptyTextView.Visibility = ViewStates.Gone;
                this.adapter.NotifyChanged(this.viewModel.Watchlist.Count);
                this.swipeRefreshLayout.Refreshing = false;
                this.loadingView.SetIsLoading(false, true);
            });
        }
        catch (ServiceException e)
        {
            this.View?.Post(() =>
            {
                if (!this.IsResumed)
                    return;
                
                // The alert's retry runs the whole load again, including the tenant lookup if
                // Tenant is still null.
                this.navigationService.ShowAlert(this, this.viewModel.Tenant?.HighlightColor, e, async () => await this.LoadWatchlistAsync());
            });
        }
    }

    public bool IsSelecting => this.viewModel.IsSelecting;

    /// <summary>
    /// Zero when no selection exists, because SelectedItems is null outside selection mode.
    /// </summary>
    public int SelectionCount => this.viewModel.SelectedItems != null ? this.viewModel.SelectedItems.Count : 0;

    /// <summary>
    /// Leaves selection mode. It clears the selected items, turns pull-to-refresh back on, rebinds
    /// all tiles to hide the overlays, and asks the host to update its menu.
    /// </summary>
    public void CancelSelecting()
    {
        this.viewModel.IsSelecting = false;
        this.viewModel.SelectedItems = null;
        this.swipeRefreshLayout.Enabled = true;
        this.adapter.NotifyChanged(this.viewModel.Watchlist.Count);
        this.Activity.SupportFragmentManager.SetFragmentResult("UpdateMenuRequested", new Bundle());
    }

    /// <summary>
    /// Removes the selected entries. The selection is copied before it is cleared, because the
    /// background task needs the items after the view model drops them. The task then reloads the
    /// whole list, which also hides the loading view.
    /// </summary>
    public void RemoveSelected()
    {
        // The delay is zeroed so the progress indicator appears immediately, then restored to the
        // 1.5s used elsewhere.
        this.loadingView.ProgressIndicatorDelay = TimeSpan.Zero;
        this.loadingView.SetIsLoading(true, false);
        this.loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);
        System.Collections.Generic.List<IContentItem> contentItems = this.viewModel.SelectedItems.ToList();
        this.viewModel.IsSelecting = false;
        this.viewModel.SelectedItems = null;
        this.swipeRefreshLayout.Enabled = true;
        this.Activity.SupportFragmentManager.SetFragmentResult("UpdateMenuRequested", new Bundle());

        Task.Run(async () =>
        {
            foreach (IContentItem contentItem in contentItems)
            {
                // The type is checked per item, and an item matching none of the three types is
                // skipped. A failed removal is swallowed so the remaining items are still
                // attempted.
                try
                {
                    if (contentItem is Movie)
                        await this.vodService.Watchlist.RemoveMovieFromWatchlistAsync(contentItem.Id);

                    if (contentItem is Series series)
                        await this.vodService.Watchlist.RemoveSeriesFromWatchlistAsync(series.Id);

                    if (contentItem is Collection collection)
                        await this.vodService.Watchlist.RemoveCollectionFromWatchlistAsync(collection.Id);
                }
                catch {}
            }

            await this.LoadWatchlistAsync();
        });
    }

    public override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        this.vodService = this.GetService<VodService>();
        this.localizationService = this.GetService<LocalizationService>();
        this.imagingService = this.GetService<ImagingService>();
        this.navigationService = this.GetService<NavigationService>();
        this.storageService = this.GetService<IStorageService>();
        this.viewModel = this.GetViewModel<WatchlistViewModel>();
        // Padding is converted from 20dp to pixels once. It is used for both the padding and the
        // row-width math.
        this.horizontalFragmentPadding = (int)this.Resources.DisplayMetrics.DpToPx(20);
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        View view = inflater.Inflate(Resource.Layout.fragment_watchlist, container, attachToRoot: false);
        this.loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view);
        this.loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);
        
        this.emptyTextView = view.FindViewById<TextView>(Resource.Id.text_view_empty);
        this.emptyTextView.Text = this.localizationService.Get("Views:Watchlist:EmptyLabel");
        // The empty label starts visible only when the cached list is under an hour old and has no
        // entries. Otherwise it waits for a load.
        this.emptyTextView.Visibility = this.viewModel.LastInitializedDateTime.HasValue && this.viewModel.LastInitializedDateTime.Value > DateTime.UtcNow.AddHours(-1) && !this.viewModel.Watchlist.Any() ? ViewStates.Visible : ViewStates.Gone;
            
        this.serviceUnavailableLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_service_unavailable);
        this.serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;
        this.serviceUnavailableTextView = view.FindViewById<TextView>(Resource.Id.text_view_service_unavailable);
        this.serviceUnavailableTextView.Text = this.localizationService.Get("Views:Main:ServiceUnavailable:Title");
        this.serviceUnavailableButton = view.FindViewById<MaterialButton>(Resource.Id.button_service_unavailable);
        this.serviceUnavailableButton.Text = this.localizationService.Get("Views:Main:ServiceUnavailable:Button");
        this.serviceUnavailableButton.Click += this.RefreshClicked;

        this.swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipe_refresh_layout);
        this.swipeRefreshLayout.Refresh += this.RefreshSwiped;
        this.swipeRefreshLayout.Enabled = true;
        this.recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
        this.recyclerView.HasFixedSize = true;
        // Starts with a single column. LayoutChildrenHandler sets the real column count on each
        // layout pass.
        RecyclerGridLayoutManager layoutManager = new RecyclerGridLayoutManager(this.Activity, 1)
        {
            ItemPrefetchEnabled = true,
            PrefetchPageFactor = 1,
            PrefetchHandler = positions =>
            {
                this.PrefetchContentItems(positions);
            },
            ScrollStateHandler = () =>
            {
                this.ExecuteLoadingActions();
            }
        };
        this.recyclerView.SetLayoutManager(layoutManager);
        // The adapter gets the item count now and is told the new count through NotifyChanged
        // after each load.
        this.adapter = new RecyclerViewAdapter(this.viewModel.Watchlist.Count)
        {
            ViewResourceProvider = position => Resource.Layout.view_thumbnail,
            InitializationProvider = (viewHolder, viewResource) => this.InitializeContentItem(viewHolder),
            BindingProvider = (viewHolder, position) => this.BindContentItem(viewHolder, position),
            UnbindingProvider = viewHolder => this.UnbindContentItem(viewHolder),
            ClickedHandler = viewHolder =>
            {
                this.ContentItemClicked(viewHolder);
            },
            LongClickedHandler = viewHolder => this.ContentItemLongClicked(viewHolder)
        };
        this.recyclerView.SetAdapter(this.adapter);
        // Vertical gap below every tile except those in the last row. For example, 7 items at 3
        // per row gives 3 rows, so positions 0–5 get the gap and position 6 does not.
        this.recyclerView.AddItemDecoration(new SpaceItemDecoration
        {
            VerticalSpaceProvider = position => position < (this.GetNumberOfRows() - 1) * this.GetItemsPerRow()  ? this.GetInterItemSpacing() : 0
        });
        // With no item animator, the frequent NotifyChanged rebinds swap content without change
        // animations.
        this.recyclerView.SetItemAnimator(null);
        // Runs on each layout pass. The right padding is one gap smaller, so the inner width is
        // the row width plus one gap. That splits into n columns, each one tile plus one gap wide,
        // and the gap after the last tile falls into the padding. For example, 960+30=990 gives
        // two 495px columns holding 465px tiles.
        layoutManager.LayoutChildrenHandler = () =>
        {
            this.recyclerView.SetPadding(
                this.horizontalFragmentPadding, 
                this.horizontalFragmentPadding, 
                this.horizontalFragmentPadding - this.GetInterItemSpacing(),
                this.horizontalFragmentPadding);

            layoutManager.SpanCount = this.GetItemsPerRow();
        };

        // The timestamp is set only after Tenant has been assigned in LoadWatchlistAsync, so
        // Tenant is non-null here.
        if (this.viewModel.LastInitializedDateTime.HasValue)
            this.serviceUnavailableButton.SetTextColor(this.viewModel.Tenant.HighlightColor.ToColor());
        
        return view;
    }

    /// <summary>
    /// Unsubscribes only when a load has succeeded, since the subscription is made just before the
    /// timestamp is set. Active selection is cancelled so it does not carry into the next view.
    /// Each view has its handlers removed, is disposed and has its field nulled. The recycler drops
    /// its layout manager and adapter before it is disposed.
    /// </summary>
    public override void OnDestroyView()
    {
        if (this.viewModel.LastInitializedDateTime.HasValue)
            this.viewModel.Watchlist.RangeLoaded -= this.WatchlistRangeLoaded;
        
        if (this.viewModel.IsSelecting)
            this.CancelSelecting();

        if (this.serviceUnavailableButton != null)
        {
            this.serviceUnavailableButton.Click -= this.RefreshClicked;
            this.serviceUnavailableButton.Dispose();
            this.serviceUnavailableButton = null;
        }
        if (this.serviceUnavailableTextView != null)
        {
            this.serviceUnavailableTextView.Dispose();
            this.serviceUnavailableTextView = null;
        }
        if (this.serviceUnavailableLinearLayout != null)
        {
            this.serviceUnavailableLinearLayout.Dispose();
            this.serviceUnavailableLinearLayout = null;
        }
        if (this.emptyTextView != null)
        {
            this.emptyTextView.Dispose();
            this.emptyTextView = null;
        }
        if (this.recyclerView != null)
        {
            this.recyclerView.GetLayoutManager()?.Dispose();
            this.recyclerView.SetLayoutManager(null);
            this.recyclerView.SetAdapter(null);
            this.recyclerView.Dispose();
            this.recyclerView = null;
        }
        if (this.swipeRefreshLayout != null)
        {
            this.swipeRefreshLayout.Refresh -= this.RefreshSwiped;
            this.swipeRefreshLayout.Dispose();
            this.swipeRefreshLayout = null;
        }
        if (this.adapter != null)
        {
            this.adapter.Dispose();
            this.adapter = null;
        }
        if (this.loadingView != null)
        {
            this.loadingView.Dispose();
            this.loadingView = null;
        }
        
        base.OnDestroyView();

        // Runs after base.OnDestroyView.
        this.navigationService.FreeViewResources();
    }

    /// <summary>
    /// Each resume sends an activity event in the background. A list under an hour old is rebound
    /// directly. Otherwise the loading view is shown and a full load starts.
    /// </summary>
    public override void OnResume()
    {
        base.OnResume();
        
        this.navigationService.SetDayNightBar(this);
        
        Task.Run(async () => await this.vodService.Events.SendActivityAsync());

        if (this.viewModel.LastInitializedDateTime.HasValue && this.viewModel.LastInitializedDateTime.Value > DateTime.UtcNow.AddHours(-1))
        {
            this.navigationService.FreeAllViewResources();
            // Removing before adding leaves exactly one subscription, whether or not one already
            // existed.
            this.viewModel.Watchlist.RangeLoaded -= this.WatchlistRangeLoaded;
            this.viewModel.Watchlist.RangeLoaded += this.WatchlistRangeLoaded;
            this.serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;
            this.emptyTextView.Visibility = this.viewModel.Watchlist.Any() ? ViewStates.Gone : ViewStates.Visible;
            this.adapter.NotifyChanged(this.viewModel.Watchlist.Count);
            this.swipeRefreshLayout.Refreshing = false;
            this.loadingView.SetIsLoading(false, false);
        }
        else
        {
            this.loadingView.SetIsLoading(true, false);
            Task.Run(async () => await this.LoadWatchlistAsync());
        }
    }
}
