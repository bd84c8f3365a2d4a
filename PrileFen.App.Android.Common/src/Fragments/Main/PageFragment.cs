/*
 * Sets up and sizes the rows of a page shown in a vertical RecyclerView, where each page part gets
 * its own layout and most parts hold a nested horizontal list. Column counts, item widths and item
 * heights come from the outer list's current Width minus the fragment padding, with dp thresholds
 * picking the number of columns. GetPagePartViewResource turns a page part into a layout id that
 * serves as the view type. InitializePagePart uses that same id to register child views and
 * configure nested lists once per view holder. Watchlist and continue watching changes run as
 * fire-and-forget tasks that report service errors as alerts. Deferred loading work waits in
 * loadingActions until the list is no longer settling.
 */
using Android.Media;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Bumptech.Glide;
using PrileFen.App.Android.Common;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Main;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Storage;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Pages;
using Google.Android.Material.Button;
using Google.Android.Material.Snackbar;
using System;
using System.Threading.Tasks;
using static AndroidX.RecyclerView.Widget.RecyclerView;

namespace PrileFen.App.Android.Common.Fragments.Main;

public partial class PageFragment : Fragment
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
    private SwipeRefreshLayout swipeRefreshLayout;
    /// <summary>
    /// The page's outer list. Its Width drives every column count, item width and item height
    /// below, and its scroll state decides when loading actions may run.
    /// </summary>
    private RecyclerView recyclerView;
    /// <summary>
    /// Given to the nested content and genres lists so their item views can be reused across rows.
    /// The watchlist and continue watching lists are not given this pool.
    /// </summary>
    private RecycledViewPool recycledViewPool;
    private RecyclerScrollListener recyclerScrollListener;
    private RecyclerViewAdapter adapter;
    /// <summary>
    /// Horizontal padding in px on each side of the page. It is subtracted twice from the row width
    /// and also used to pad snapping rows.
    /// </summary>
    private int horizontalFragmentPadding;
    private int verticalRowPadding;
    private PageViewModel viewModel;
    private BackPressedCallback backPressedCallback;

    /// <summary>
    /// Errors are shown as an alert and not rethrown, so callers can fire and forget this task. The
    /// same pattern applies to the two removal methods below.
    /// </summary>
    private async Task AddToWatchlistAsync(PagePart pagePart, IContentItem contentItem)
    {
        // Awaits the helper that takes the content item first. Only ServiceException is caught, so
        // any other exception faults the returned task.
        try { await UpdateWatchlistAsync(contentItem, pagePart); }
        catch (ServiceException exception)
        {
            // Posting to the fragment's View runs the alert on the UI thread after the await. If
            // the view is gone, View is null and no alert is shown. A null Tenant passes a null
            // highlight color.
            View?.Post(() => navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, exception));
        }
    }

    private async Task RemoveFromWatchlistAsync(PagePart pagePart, IContentItem contentItem)
    {
        // The arguments go content item first, which binds a different overload rather than this
        // method's own signature, so this is not a call to itself.
        try { await RemoveFromWatchlistAsync(contentItem, pagePart); }
        catch (ServiceException exception)
        {
            View?.Post(() => navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, exception));
        }
    }

    private async Task RemoveFromContinueWatchingAsync(PagePart pagePart, IContentItem contentItem)
    {
        try { await UpdateContinueWatchingStateAsync(contentItem, pagePart); }
        catch (ServiceException exception)
        {
            View?.Post(() => navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, exception));
        }
    }

    /// <summary>
    /// Queues an action and tries to run the queue at once; while the list is settling, the action
    /// waits for a later ExecuteLoadingActions call. Push and TryPop make the order last in, first
    /// out, so the newest action runs first.
    /// </summary>
    private void QueueLoadingAction(Action action)
    {
        loadingActions.Push(action);

        ExecuteLoadingActions();
    }

    /// <summary>
    /// Drains every queued action on the calling thread, newest first. An action that queues more
    /// work during the loop is drained in the same pass.
    /// </summary>
    private void ExecuteLoadingActions()
    {
        // perform outstanding actions only if scroll state is not settling to eliminate stuttering
        if (recyclerView.ScrollState is RecyclerView.ScrollStateSettling) return;

        while (loadingActions.TryPop(out var action)) action();
    }

    /// <summary>
    /// For example, a 1080 px list with 48 px fragment padding leaves 1080 - 96 = 984 px for items
    /// and gaps.
    /// </summary>
    private int GetRowWidth() => recyclerView.Width - (2 * horizontalFragmentPadding);

    /// <summary>
    /// Returns px: 10 dp when the list is narrower than 480 dp, otherwise 15 dp. At density 2 that
    /// is 20 px or 30 px.
    /// </summary>
    private int GetInterItemSpacing()
    {
        // small inter item spacing if horizontal space is less than 480 dp (e.g. phone)
        return recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(480) ? (int)Resources!.DisplayMetrics!.DpToPx(10) : (int)Resources!.DisplayMetrics!.DpToPx(15);
    }

    /// <summary>
    /// Fractional results such as 1.5 leave room for part of the next item. The gap count floors
    /// this value, so 1.5 items get no gap and 2.5 get one. A new display mode must also be handled
    /// in GetAspectRatio, GetItemHeight and GetPagePartViewResource.
    /// </summary>
    private double GetItemsPerRow(ContentPagePart contentPagePart)
    {
        switch (contentPagePart.DisplayMode)
        {
            case ContentPagePartDisplayMode.Slider:
            case ContentPagePartDisplayMode.SmoothSlider:
            case ContentPagePartDisplayMode.ImageBox:
                // one item per row
                return 1;
            case ContentPagePartDisplayMode.Thumbnail:
            case ContentPagePartDisplayMode.TeaserThumbnail:
                // responsive columns by display width (e.g. (1) 2, 3, 4, 5)
                if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(480)) return Math.Max(1, Math.Floor((double)(GetRowWidth() + GetInterItemSpacing()) / (Resources!.DisplayMetrics!.DpToPx(140) + GetInterItemSpacing()))); // width (< 480 dp) / width (140 dp) + half space
                if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(720)) return 2;
                if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(960)) return 3;
                if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(1200)) return 4;
                return 5;
            case ContentPagePartDisplayMode.PortraitCover:
                // responsive columns by display width (e.g. (1) 2, 3, 4, 5, 6)
                if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(480)) return Math.Max(1, Math.Floor((double)(GetRowWidth() + GetInterItemSpacing()) / (Resources!.DisplayMetrics!.DpToPx(100) + GetInterItemSpacing()))); // width (< 480 dp) / width (100 dp) + half space
                if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(720)) return 3;
                if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(960)) return 4;
                if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(1200)) return 5;
                return 6;
            case ContentPagePartDisplayMode.LandscapeCover:
                // responsive columns by display width (e.g. 1.5, 2, 3)
                if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(720)) return Math.Min(1.5, contentPagePart.ContentItems.Count);
                if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(960)) return Math.Min(2, contentPagePart.ContentItems.Count);
                return Math.Min(3, contentPagePart.ContentItems.Count);
            case ContentPagePartDisplayMode.SmallSlider:
                // responsive columns by display width (e.g. 1.5, 2.5, 3.5, 4.5)
                if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(720)) return 1.5;
                if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(960)) return 2.5;
                if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(1200)) return 3.5;
                return 4.5;
            // Unknown modes throw here, while GetPagePartViewResource maps them to the plain
            // content layout.
            default: throw new ServiceException(ServiceExceptionKind.Validation, "Display mode not supported.");
        }
    }

    /// <summary>
    /// Uses the same thresholds and 140 dp fit rule as thumbnail rows. It takes no page part
    /// because the count depends on the width alone.
    /// </summary>
    private double GetWatchlistItemsPerRow()
    {
        // responsive watchlist columns by display width (e.g. (1) 2, 3, 4, 5)
        if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(480)) return Math.Max(1, Math.Floor((double)(GetRowWidth() + GetInterItemSpacing()) / (Resources!.DisplayMetrics!.DpToPx(140) + GetInterItemSpacing()))); // width (< 480 dp) / width (140 dp) + half space
        if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(720)) return 2;
        if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(960)) return 3;
        if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(1200)) return 4;
        return 5;
    }

    /// <summary>
    /// Gives the same results as GetWatchlistItemsPerRow, but it is a separate method, so changing
    /// one leaves the other as it is.
    /// </summary>
    private double GetContinueWatchingItemsPerRow()
    {
        // responsive continue watching columns by display width (e.g. (1) 2, 3, 4, 5)
        if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(480)) return Math.Max(1, Math.Floor((double)(GetRowWidth() + GetInterItemSpacing()) / (Resources!.DisplayMetrics!.DpToPx(140) + GetInterItemSpacing()))); // width (< 480 dp) / width (140 dp) + half space
        if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(720)) return 2;
        if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(960)) return 3;
        if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(1200)) return 4;
        return 5;
    }

    /// <summary>
    /// Returns an int, so avatar rows never show a partial item. Items are 90 dp below a 720 dp
    /// list width and 110 dp from 720 dp up. At density 2, a 1300 px row with 20 px gaps gives
    /// (1300 + 20) / (180 + 20) = 6.6, so 6 columns.
    /// </summary>
    private int GetAvatarItemsPerRow()
    {
        // responsive avatar columns by display width
        if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(720)) return (int)Math.Max(1, Math.Floor((double)(GetRowWidth() + GetInterItemSpacing()) / (Resources!.DisplayMetrics!.DpToPx(90) + GetInterItemSpacing()))); // width (< 720 dp) / width (90 dp) + half space
        return (int)Math.Max(1, Math.Floor((double)(GetRowWidth() + GetInterItemSpacing()) / (Resources!.DisplayMetrics!.DpToPx(110) + GetInterItemSpacing()))); // width (>= 720 dp) / width (110 dp) + half space
    }

    /// <summary>
    /// Counts gaps only between whole items, floor(items per row) - 1. For example, 3 items give 2
    /// gaps and 1.5 items give none.
    /// </summary>
    private int GetRowInterItemSpacings(ContentPagePart contentPagePart) => GetInterItemSpacing() * ((int)Math.Floor(GetItemsPerRow(contentPagePart)) - 1);

    private int GetRowItemsWidth(ContentPagePart contentPagePart) => GetRowWidth() - GetRowInterItemSpacings(contentPagePart);

    /// <summary>
    /// For example, a SmallSlider row 1000 px wide with 15 px spacing and 2.5 items per row has 985 px
    /// left after 1 gap, giving (int)(985 / 2.5) = 394 px per item.
    /// </summary>
    private int GetItemWidth(ContentPagePart contentPagePart) => (int)(GetRowItemsWidth(contentPagePart) / GetItemsPerRow(contentPagePart));

    /// <summary>
    /// The watchlist and continue watching widths below follow the same steps as GetItemWidth:
    /// count the gaps, subtract them from the row width, then divide by items per row.
    /// </summary>
    private int GetWatchlistRowInterItemSpacings() => GetInterItemSpacing() * ((int)Math.Floor(GetWatchlistItemsPerRow()) - 1);

    private int GetWatchlistRowItemsWidth() => GetRowWidth() - GetWatchlistRowInterItemSpacings();

    private int GetWatchlistItemWidth() => (int)(GetWatchlistRowItemsWidth() / GetWatchlistItemsPerRow());

    private int GetContinueWatchingRowInterItemSpacings() => GetInterItemSpacing() * ((int)Math.Floor(GetContinueWatchingItemsPerRow()) - 1);

    private int GetContinueWatchingRowItemsWidth() => GetRowWidth() - GetContinueWatchingRowInterItemSpacings();

    private int GetContinueWatchingItemWidth() => (int)(GetContinueWatchingRowItemsWidth() / GetContinueWatchingItemsPerRow());

    /// <summary>
    /// Uses integer division throughout, so any leftover pixels stay unused. For example, a 1300 px
    /// row with 20 px gaps and 6 columns gives (1300 - 100) / 6 = 200 px.
    /// </summary>
    private int GetAvatarItemWidth() => (GetRowWidth() - (GetInterItemSpacing() * (GetAvatarItemsPerRow() - 1))) / GetAvatarItemsPerRow();

    /// <summary>
    /// Adds 4 dp and the height of one line of 14 size text to the avatar width.
    /// </summary>
    private int GetAvatarItemHeight() => (int)(GetAvatarItemWidth() + Resources!.DisplayMetrics!.DpToPx(4) + Resources!.DisplayMetrics!.GetTextHeight(14));

    /// <summary>
    /// The ratio is width divided by height, so a larger value gives a flatter item. Sliders at
    /// 10:3 are wide strips, and PortraitCover at 0.7 is taller than it is wide.
    /// </summary>
    private double GetAspectRatio(ContentPagePart contentPagePart)
    {
        switch (contentPagePart.DisplayMode)
        {
            case ContentPagePartDisplayMode.Slider:
            case ContentPagePartDisplayMode.SmoothSlider:
                return 10.0 / 3.0; // 10:3
            case ContentPagePartDisplayMode.ImageBox:
                return 20.0 / 3.0; // 20:3
            case ContentPagePartDisplayMode.Thumbnail:
            case ContentPagePartDisplayMode.LandscapeCover:
            case ContentPagePartDisplayMode.TeaserThumbnail:
                return 16.0 / 9.0; // 320 / 180 = 16 / 9
            case ContentPagePartDisplayMode.PortraitCover:
                return 70.0 / 100.0; // 70 / 100
            case ContentPagePartDisplayMode.SmallSlider:
                return 1.0; // 1:1
            default: throw new ServiceException(ServiceExceptionKind.Validation, "Display mode not supported.");
        }
    }

    /// <summary>
    /// Slider heights have a minimum, so on narrow screens a slider can be taller than its aspect
    /// ratio implies. For example, 300 px wide at 10:3 gives 90 px, which is raised to 260 dp.
    /// </summary>
    private int GetItemHeight(ContentPagePart contentPagePart)
    {
        // item height is computed by item width and aspect ratio
        int height = (int)(GetItemWidth(contentPagePart) / GetAspectRatio(contentPagePart));
        switch (contentPagePart.DisplayMode)
        {
            case ContentPagePartDisplayMode.Slider:
            case ContentPagePartDisplayMode.SmoothSlider:
                return (int)Math.Max(Resources!.DisplayMetrics!.DpToPx(260), height); // at least 260 dp
            case ContentPagePartDisplayMode.ImageBox:
                // At 20:3, an image box 900 px wide would be 135 px tall, so the 180 dp floor
                // lifts it, e.g. to 360 px at density 2.
                return (int)Math.Max(Resources!.DisplayMetrics!.DpToPx(180), height); // at least 180 dp
            case ContentPagePartDisplayMode.Thumbnail:
            case ContentPagePartDisplayMode.SmallSlider:
            case ContentPagePartDisplayMode.PortraitCover:
            case ContentPagePartDisplayMode.LandscapeCover:
                return height;
            // For example, a 320 px wide teaser thumbnail is 180 px tall at 16:9, then the text
            // height is added.
            case ContentPagePartDisplayMode.TeaserThumbnail:
                // Teaser thumbnails reserve one line of 14 size text below the image for the caption.
                return height + (int)Resources!.DisplayMetrics!.GetTextHeight(14); // item height + text height
            default: throw new ServiceException(ServiceExceptionKind.Validation, "Display mode not supported.");
        }
    }

    /// <summary>
    /// Width comes from GetWatchlistItemWidth and the ratio from the watchlistAspectRatio field.
    /// One line of 14 size text is always added below.
    /// </summary>
    private int GetWatchlistItemHeight()
    {
        // watchlist / continue watching consists of 1 row only, item height is computed by item width and aspect ratio
        int height = (int)(GetWatchlistItemWidth() / watchlistAspectRatio);
        return height + (int)Resources!.DisplayMetrics!.GetTextHeight(14); // item height + text height
    }

    /// <summary>
    /// Same steps as the watchlist height, using the continue watching width and
    /// continueWatchingAspectRatio.
    /// </summary>
    private int GetContinueWatchingItemHeight()
    {
        // watchlist / continue watching consists of 1 row only, item height is computed by item width and aspect ratio
        int height = (int)(GetContinueWatchingItemWidth() / continueWatchingAspectRatio);
        return height + (int)Resources!.DisplayMetrics!.GetTextHeight(14); // item height + text height
    }

    /// <summary>
    /// The view type returned here is the layout id, and InitializePagePart branches on that same
    /// id, so the two methods must agree. Slider and image box modes map to the snap layout, which is what gives
    /// them paging behaviour.
    /// </summary>
    private int GetPagePartViewResource(int position)
    {
        // Matches on the part's runtime type. Only content parts are examined further, by their
        // display mode.
        switch (viewModel.PageParts[position])
        {
            // The three paging modes share the snap layout, which InitializePagePart fits with a
            // PagerSnapHelper. All other modes, including unknown ones, share the plain content
            // layout.
            case ContentPagePart: return ((ContentPagePart)viewModel.PageParts[position]).DisplayMode switch
            {
                ContentPagePartDisplayMode.Slider => Resource.Layout.view_page_part_snap_content,
                ContentPagePartDisplayMode.SmoothSlider => Resource.Layout.view_page_part_snap_content,
                ContentPagePartDisplayMode.ImageBox => Resource.Layout.view_page_part_snap_content,
                ContentPagePartDisplayMode.Thumbnail => Resource.Layout.view_page_part_content,
                ContentPagePartDisplayMode.SmallSlider => Resource.Layout.view_page_part_content,
                ContentPagePartDisplayMode.TeaserThumbnail => Resource.Layout.view_page_part_content,
                ContentPagePartDisplayMode.PortraitCover => Resource.Layout.view_page_part_content,
                ContentPagePartDisplayMode.LandscapeCover => Resource.Layout.view_page_part_content,
                _ => Resource.Layout.view_page_part_content,
            };
            case WatchlistPagePart: return Resource.Layout.view_page_part_watchlist;
            case ContinueWatchingPagePart: return Resource.Layout.view_page_part_continue_watching;
            case InfoBoxPagePart: return Resource.Layout.view_page_part_info_box;
            case BannerPagePart: return Resource.Layout.view_page_part_banner;
            case VideoPagePart: return Resource.Layout.view_page_part_video;
            case HeadingPagePart: return Resource.Layout.view_page_part_heading;
            case GenresPagePart: return Resource.Layout.view_page_part_genres;
            // InitializePagePart has no branch for the blank layout, so such holders get no
            // registered views.
            default: return Resource.Layout.view_page_part_blank; // stay safe
        }
    }

    /// <summary>
    /// Runs once per view holder, with the layout id from GetPagePartViewResource. It registers
    /// child views for later lookup and configures nested lists; apart from the tenant highlight
    /// color, no part data is read here.
    /// </summary>
    private void InitializePagePart(RecyclerViewHolder viewHolder, int viewResource)
    {
        if (viewResource == Resource.Layout.view_page_part_content || viewResource == Resource.Layout.view_page_part_snap_content)
        {
            // registrations
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_subtitle);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_selection);
            viewHolder.RegisterView<ImageView>(Resource.Id.image_view_selection);
            viewHolder.RegisterView<FrameLayout>(Resource.Id.frame_layout_selection);
            viewHolder.RegisterView<View>(Resource.Id.view_selection);
            // This local shadows the recyclerView field, so the settings here apply to the nested
            // horizontal list and not to the page's list.
            var recyclerView = viewHolder.RegisterView<RecyclerView>(Resource.Id.recycler_view);
            // Sharing the fragment's pool lets item views of the same view type move between
            // content rows and genre rows.
            recyclerView.SetRecycledViewPool(recycledViewPool);
            // Fixed size and no item animator mean adapter changes don't resize the row and run no
            // change animations.
            recyclerView.HasFixedSize = true;
            recyclerView.SetItemAnimator(null); // disable animation
            // Prefetch lets the nested list prepare upcoming items while the outer list scrolls.
            var layoutManager = new RecyclerLinearLayoutManager(Activity!, (int)Orientation.Horizontal) { ItemPrefetchEnabled = true };
            recyclerView.SetLayoutManager(layoutManager);

            // adjust padding and snapping
            if (viewResource == Resource.Layout.view_page_part_snap_content)
            {
                // PagerSnapHelper stops each swipe on one item, which suits sliders shown one per
                // row.
                new PagerSnapHelper().AttachToRecyclerView(recyclerView); // center item after swipe
                // Each side pad is the fragment padding less half the spacing, using integer
                // division, e.g. 48 - 15 / 2 = 41 px. The decoration then returns the full inter
                // item spacing for every position.
                recyclerView.SetPadding(horizontalFragmentPadding - (GetInterItemSpacing() / 2), 0, horizontalFragmentPadding - (GetInterItemSpacing() / 2), 0); // left top right bottom (horizontal - half inter item spacing)
                recyclerView.AddItemDecoration(new SpaceItemDecoration { CenterHorizontally = true, HorizontalSpaceProvider = (subPosition) => GetInterItemSpacing() }); // centering needs space item decoration
            }
        }
        else if (viewResource == Resource.Layout.view_page_part_watchlist)
        {
            // The header text doesn't depend on the part, so it is set once when the holder is
            // created.
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title).Text = localizationService.Get("Views:Page:WatchlistHeader");
            var recyclerView = viewHolder.RegisterView<RecyclerView>(Resource.Id.recycler_view);
            // Unlike content rows, this nested list keeps its own view pool and has no snap
            // helper.
            recyclerView.HasFixedSize = true;
            recyclerView.SetItemAnimator(null); // disable animation
            var layoutManager = new RecyclerLinearLayoutManager(Activity!, (int)Orientation.Horizontal) { ItemPrefetchEnabled = true };
            recyclerView.SetLayoutManager(layoutManager);
        }
        else if (viewResource == Resource.Layout.view_page_part_continue_watching)
        {
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title).Text = localizationService.Get("Views:Page:ContinueWatchingHeader");
            var recyclerView = viewHolder.RegisterView<RecyclerView>(Resource.Id.recycler_view);
            recyclerView.HasFixedSize = true;
            recyclerView.SetItemAnimator(null); // disable animation
            var layoutManager = new RecyclerLinearLayoutManager(Activity!, (int)Orientation.Horizontal) { ItemPrefetchEnabled = true };
            recyclerView.SetLayoutManager(layoutManager);
        }
        else if (viewResource == Resource.Layout.view_page_part_info_box)
        {
            viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_container);
            viewHolder.RegisterView<ImageView>(Resource.Id.image_view_logo);
            var textViewContent = viewHolder.RegisterView<TextView>(Resource.Id.text_view_content);
            // Tenant is dereferenced without a null check here and in the video branch. It must
            // therefore be set before an info box or video part gets a view holder.
            textViewContent.SetLinkTextColor(viewModel.Tenant.HighlightColor.ToColor()); // highlight color
            // LinkMovementMethod makes links in the content text respond to taps.
            textViewContent.MovementMethod = LinkMovementMethod.Instance; // allow hyperlinks
            var buttonAction = viewHolder.RegisterView<MaterialButton>(Resource.Id.button_action);
            buttonAction.SupportBackgroundTintList = viewModel.Tenant.HighlightColor.ToColorStateList(); // highlight color
        }
        else if (viewResource == Resource.Layout.view_page_part_banner)
        {
            // Banner views are only registered here; no size or color is applied when the holder
            // is created.
            viewHolder.RegisterView<FrameLayout>(Resource.Id.frame_layout);
            viewHolder.RegisterView<ImageView>(Resource.Id.image_view);
            viewHolder.RegisterView<ImageView>(Resource.Id.image_view_overlay);
            viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_gradient);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_subtitle);
        }
        else if (viewResource == Resource.Layout.view_page_part_video)
        {
            viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_container);
            viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_text);
            viewHolder.RegisterView<View>(Resource.Id.view_separator);
            // The video player view is registered like any other view; no player setup happens
            // here.
            viewHolder.RegisterView<VideoPlayerView>(Resource.Id.video_player_view);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_subtitle);
            var buttonAction = viewHolder.RegisterView<MaterialButton>(Resource.Id.button_action);
            buttonAction.SupportBackgroundTintList = viewModel.Tenant.HighlightColor.ToColorStateList(); // highlight color
        }
        else if (viewResource == Resource.Layout.view_page_part_heading)
        {
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_heading);
        }
        else if (viewResource == Resource.Layout.view_page_part_genres)
        {
            // Genre rows share the fragment's view pool like content rows, but get no snapping or
            // padding changes.
            var recyclerView = viewHolder.RegisterView<RecyclerView>(Resource.Id.recycler_view);
            recyclerView.SetRecycledViewPool(recycledViewPool);
            recyclerView.HasFixedSize = true;
            recyclerView.SetItemAnimator(null); // disable animation
            var layoutManager = new RecyclerLinearLayoutManager(Activity!, (int)Orientation.Horizontal) { ItemPrefetchEnabled = true };
            recyclerView.SetLayoutManager(layoutManager);
        }
    }
}
