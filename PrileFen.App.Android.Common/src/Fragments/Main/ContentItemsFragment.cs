/*
 * Shows a grid of video-on-demand content items backed by a lazily paged list kept in a view
 * model, and lets the user open, play or change the watchlist state of an item. On resume the
 * fragment either rebinds an already initialized view model or starts LoadContentItemsAsync on a
 * pool thread. That method fetches the tenant and the list, swaps the list into the view model,
 * subscribes to its RangeLoaded event and posts UI updates back through the view. Missing items
 * found while binding or prefetching are loaded through a stack of loading actions, which is
 * drained only while the grid is not settling. A filter screen reports back through a fragment
 * result keyed by the view model's instance id, which resets the list and reloads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.AppBar;
using Google.Android.Material.BottomSheet;
using Android.Gms.Cast.Framework;
using Google.Android.Material.Button;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Main;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Resources;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Collections;
using PrileFen.App.Common.Services.Vod.Pages;
using PrileFen.App.Common.Services.Vod.Persons;
using PrileFen.App.Common.Services.Vod.Seasons;
using PrileFen.App.Common.Services.Vod.Series;
using PrileFen.App.Common.Services.Vod.Videos;
using Google.Android.Material.Chip;

namespace PrileFen.App.Android.Common.Fragments.Main
{
    /// <summary>
    /// Implements IFragmentResultListener so that OnFragmentResult receives the filter result
    /// registered in OnCreate. The item list, tenant, filter and load state live in the view model,
    /// which can already be initialized when a new view is created; in that case the existing state
    /// is reused rather than loaded again.
    /// </summary>
    public class ContentItemsFragment : Fragment, IFragmentResultListener
    {
        /// <summary>
        /// Width-to-height ratio of a thumbnail image. GetItemHeight divides the item width by it,
        /// so an item 320 px wide gets 180 px of image before the title line is added.
        /// </summary>
        private readonly double aspectRatio = 16.0 / 9;

        /// <summary>
        /// Assigned in OnCreate; null! only silences nullability checks, so no member may use these
        /// services before OnCreate has run.
        /// </summary>
        private VodService vodService = null!;
        private LocalizationService localizationService = null!;
        private ImagingService imagingService = null!;
        private NavigationService navigationService = null!;

        /// <summary>
        /// View references are set in OnCreateView and disposed and nulled in OnDestroyView; code
        /// posted to the view checks IsResumed before using them with the null-forgiving operator.
        /// </summary>
        private MaterialToolbar? toolbar;
        private LoadingView? loadingView;
        private LinearLayout? serviceUnavailableLinearLayout;
        private TextView? serviceUnavailableTextView;
        private MaterialButton? serviceUnavailableButton;
        private TextView? emptyTextView;
        private RecyclerView? recyclerView;
        private RecyclerViewAdapter? adapter;

        /// <summary>
        /// 20 dp converted to pixels in OnCreate; used for the RecyclerView's padding and as the
        /// margin on each side in GetRowWidth.
        /// </summary>
        private int horizontalFragmentPadding;

        private ContentItemsViewModel viewModel = null!;

        /// <summary>
        /// Pending Load calls for unloaded positions. Being a stack, the most recently queued
        /// request runs first. Each action reads viewModel.ContentItems when it runs, not when it
        /// is queued, which is why OnFragmentResult clears the stack before swapping in a new list.
        /// </summary>
        private readonly Stack<Action> loadingActions = new();

        /// <summary>
        /// Chooses the watchlist call by the item's runtime type: a movie by its own id, an episode
        /// or a season by the id of its parent series, a series by its id and a collection by its
        /// id. Other item types make no service call.
        /// </summary>
        private async Task AddToWatchlistAsync(IContentItem contentItem)
        {
            try
            {
                if (contentItem is Movie)
                {
                    await vodService.Watchlist
                        .AddMovieToWatchlistAsync(contentItem.Id);
                }

                if (contentItem is Episode episode)
                {
                    // Adding an episode puts its whole series on the watchlist, reached through
                    // Season.Series.
                    await vodService.Watchlist
                        .AddSeriesToWatchlistAsync(episode.Season.Series.Id);
                }

                if (contentItem is Season season)
                {
                    await vodService.Watchlist
                        .AddSeriesToWatchlistAsync(season.Series.Id);
                }

                if (contentItem is PrileFen.App.Common.Services.Vod.Series.Series series)
                {
                    await vodService.Watchlist
                        .AddSeriesToWatchlistAsync(series.Id);
                }

                if (contentItem is Collection collection)
                {
                    await vodService.Watchlist
                        .AddCollectionToWatchlistAsync(collection.Id);
                }

                // The service calls run on a pool thread through Task.Run, so the item flags and
                // the adapter may only be touched after posting back to the main thread. The
                // flags are reset even if the view is already gone, because the item outlives it.
                new Handler(Looper.MainLooper!).Post(() =>
                {
                    // The watchlist flag changes only after the service call returned without
                    // throwing; the busy flag set in ContentItemLongClicked is cleared in both
                    // outcomes.
                    contentItem.IsOnWatchlist = true;
                    contentItem.IsChangingState = false;

                    if (!IsResumed)
                    {
                        return;
                    }

                    // The range starts and ends at the item's index, so only that one thumbnail is
                    // rebound; the index is looked up when the posted code runs, using the list
                    // currently held by the view model.
                    adapter!.NotifyChanged(
                        viewModel.ContentItems.Count,
                        new PrileFen.App.Common.Services.Range(
                            viewModel.ContentItems.IndexOf(contentItem),
                            viewModel.ContentItems.IndexOf(contentItem)));
                });
            }
            catch
            {
                // Any failure leaves IsOnWatchlist as it was and only clears the busy flag, so the
                // thumbnail's spinner stops and the previous state stays visible.
                new Handler(Looper.MainLooper!).Post(() =>
                {
                    contentItem.IsChangingState = false;

                    if (!IsResumed)
                    {
                        return;
                    }

                    adapter!.NotifyChanged(
                        viewModel.ContentItems.Count,
                        new PrileFen.App.Common.Services.Range(
                            viewModel.ContentItems.IndexOf(contentItem),
                            viewModel.ContentItems.IndexOf(contentItem)));
                });
            }
        }

        /// <summary>
        /// Mirror of AddToWatchlistAsync using the remove calls and the same type-to-id mapping, so
        /// removing an episode or a season removes its series from the watchlist.
        /// </summary>
        private async Task RemoveFromWatchlistAsync(IContentItem contentItem)
        {
            try
            {
                if (contentItem is Movie)
                {
                    await vodService.Watchlist
                        .RemoveMovieFromWatchlistAsync(contentItem.Id);
                }

                if (contentItem is Episode episode)
                {
                    await vodService.Watchlist
                        .RemoveSeriesFromWatchlistAsync(episode.Season.Series.Id);
                }

                if (contentItem is Season season)
                {
                    await vodService.Watchlist
                        .RemoveSeriesFromWatchlistAsync(season.Series.Id);
                }

                if (contentItem is PrileFen.App.Common.Services.Vod.Series.Series series)
                {
                    await vodService.Watchlist
                        .RemoveSeriesFromWatchlistAsync(series.Id);
                }

                if (contentItem is Collection collection)
                {
                    await vodService.Watchlist
                        .RemoveCollectionFromWatchlistAsync(collection.Id);
                }

                // Posted to the main looper as in the add path; IsOnWatchlist becomes false only
                // after the remove call completed.
                new Handler(Looper.MainLooper!).Post(() =>
                {
                    contentItem.IsOnWatchlist = false;
                    contentItem.IsChangingState = false;

                    if (!IsResumed)
                    {
                        return;
                    }

                    adapter!.NotifyChanged(
                        viewModel.ContentItems.Count,
                        new PrileFen.App.Common.Services.Range(
                            viewModel.ContentItems.IndexOf(contentItem),
                            viewModel.ContentItems.IndexOf(contentItem)));
                });
            }
            catch
            {
                // On failure only the busy flag is cleared, so the item keeps showing as on the
                // watchlist.
                new Handler(Looper.MainLooper!).Post(() =>
                {
                    contentItem.IsChangingState = false;

                    if (!IsResumed)
                    {
                        return;
                    }

                    adapter!.NotifyChanged(
                        viewModel.ContentItems.Count,
                        new PrileFen.App.Common.Services.Range(
                            viewModel.ContentItems.IndexOf(contentItem),
                            viewModel.ContentItems.IndexOf(contentItem)));
                });
            }
        }

        /// <summary>
        /// Pushes the action and tries to drain at once. If the grid is settling, the action stays
        /// on the stack until the layout manager's ScrollStateHandler calls ExecuteLoadingActions
        /// again.
        /// </summary>
        private void QueueLoadingAction(Action action)
        {
            loadingActions.Push(action);
            ExecuteLoadingActions();
        }

        private void ExecuteLoadingActions()
        {
            // While a scroll is settling, nothing runs; every queued load waits and all of them
            // run together on a later call made while the grid is not settling.
            if (recyclerView!.ScrollState == RecyclerView.ScrollStateSettling)
            {
                return;
            }

            // Runs until the stack is empty, newest action first.
            while (loadingActions.TryPop(out var action))
            {
                action();
            }
        }

        /// <summary>
        /// Resolves the services and the view model from the fragment arguments once per fragment
        /// instance, before any view exists, so both outlive view recreation.
        /// </summary>
        public override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            vodService = this.GetService<VodService>();
            localizationService = this.GetService<LocalizationService>();
            imagingService = this.GetService<ImagingService>();
            navigationService = this.GetService<NavigationService>();

            viewModel = this.GetViewModel<ContentItemsViewModel>(Arguments!);

            // Example: 20 dp at a density of 3 gives 60 px; the cast drops any fractional pixel.
            horizontalFragmentPadding =
                (int)Resources!.DisplayMetrics!.DpToPx(20);

            // The key joins the view model's instance id with "-FilterChanged"; the same instance
            // id is passed as ListenerInstanceId to the filter screen in MenuItemClicked, and
            // OnDestroy clears the listener under the same key.
            Activity!.SupportFragmentManager.SetFragmentResultListener(
                viewModel.InstanceId + "-FilterChanged",
                this,
                this);
        }

        /// <summary>
        /// Builds the toolbar, the state views and the grid from the current view-model state. If
        /// the view model is already initialized the tenant colors are applied here; on a first
        /// load LoadContentItemsAsync applies them once the tenant has been fetched.
        /// </summary>
        public override View? OnCreateView(
            LayoutInflater inflater,
            ViewGroup? container,
            Bundle? savedInstanceState)
        {
            var view = inflater.Inflate(
                Resource.Layout.fragment_content_items,
                container,
                false);

            toolbar = view!.FindViewById<MaterialToolbar>(Resource.Id.toolbar)!;
            toolbar.Title = viewModel.Title;
            toolbar.SetNavigationIcon(
                Resource.Drawable.abc_ic_ab_back_material);
            toolbar.NavigationClick += CloseClicked;
            toolbar.InflateMenu(Resource.Menu.menu_content_items);
            toolbar.Menu!.FindItem(
                Resource.Id.item_filter)!
                .SetTitle(localizationService.Get("Views:ContentFilter:TabHeader"));
            // Enabled only while the view model holds a filter; it is set again after loading,
            // because GetContentAsync can supply a filter that did not exist when the view was
            // built.
            toolbar.Menu!.FindItem(
                Resource.Id.item_filter)!
                .SetEnabled(viewModel.Filter != null);

            CastButtonFactory.SetUpMediaRouteButton(
                Context!,
                toolbar.Menu,
                Resource.Id.item_cast);

            toolbar.MenuItemClick += MenuItemClicked;

            loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view)!;
            loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);

            emptyTextView = view.FindViewById<TextView>(Resource.Id.text_view_empty)!;
            emptyTextView.Text = localizationService.Get("Views:ContentItems:EmptyLabel");
            // Shown only for an initialized, empty list. Before initialization an empty list means
            // nothing has been loaded yet, so the label stays hidden.
            emptyTextView.Visibility =
                viewModel.IsInitialized &&
                !viewModel.ContentItems.Any() ?
                    ViewStates.Visible : ViewStates.Gone;

            serviceUnavailableLinearLayout = view.FindViewById<LinearLayout>(
                Resource.Id.linear_layout_service_unavailable)!;
            // Starts hidden; the ServiceUnavailable catch in LoadContentItemsAsync is the only
            // place that shows it, and the next successful first load hides it again.
            serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;

            serviceUnavailableTextView = view.FindViewById<TextView>(
                Resource.Id.text_view_service_unavailable)!;
            serviceUnavailableTextView.Text =
                localizationService.Get("Views:Main:ServiceUnavailable:Title");

            serviceUnavailableButton = view.FindViewById<MaterialButton>(
                Resource.Id.button_service_unavailable)!;
            serviceUnavailableButton.Text =
                localizationService.Get("Views:Main:ServiceUnavailable:Button");
            // The retry button runs RefreshClicked, which resets initialization and loads again.
            serviceUnavailableButton.Click += RefreshClicked;

            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view)!;
            // Tells the RecyclerView that adapter changes do not change its own size, so item
            // count updates do not force it to measure itself again.
            recyclerView.HasFixedSize = true;

            // The span count of 1 is a starting value; LayoutChildrenHandler replaces it with
            // GetItemsPerRow on each layout pass, once the grid width is known.
            var layoutManager = new RecyclerGridLayoutManager(Activity!, 1)
            {
                ItemPrefetchEnabled = true,
                PrefetchPageFactor = 1,
                PrefetchHandler = (positions) =>
                {
                    // Prefetch positions go through the same loading-action stack as bindings, so
                    // they are also held back while the grid settles.
                    PrefetchContentItems(positions);
                },
                ScrollStateHandler = () =>
                {
                    // Gives ExecuteLoadingActions another chance to drain loads that were held
                    // back while the grid was settling.
                    ExecuteLoadingActions();
                }
            };

            recyclerView.SetLayoutManager(layoutManager);

            // The adapter only knows the item count; BindContentItem reads the item for a position
            // straight from viewModel.ContentItems, and NotifyChanged calls pass the new count
            // whenever the list changes.
            adapter = new RecyclerViewAdapter(viewModel.ContentItems.Count)
            {
                ViewResourceProvider = _ => Resource.Layout.view_thumbnail,
                InitializationProvider = (viewHolder, viewResource) =>
                {
                    InitializeContentItem(viewHolder);
                },
                BindingProvider = (viewHolder, position) =>
                {
                    BindContentItem(viewHolder, position);
                },
                UnbindingProvider = (viewHolder) =>
                {
                    UnbindContentItem(viewHolder);
                },
                ClickedHandler = (viewHolder) =>
                {
                    ContentItemClicked(viewHolder);
                },
                LongClickedHandler = (viewHolder) =>
                {
                    // A false result from ContentItemLongClicked leaves the long press unhandled,
                    // so no sheet is shown.
                    return ContentItemLongClicked(viewHolder);
                }
            };

            recyclerView.SetAdapter(adapter);
            recyclerView.AddItemDecoration(new SpaceItemDecoration
            {
                VerticalSpaceProvider = position =>
                {
                    // Only items above the last row get spacing below them. Example: 10 items at 3
                    // per row make 4 rows, so positions below (4 − 1) × 3 = 9, that is 0 to 8, get
                    // the spacing and position 9 in the last row gets 0.
                    return position < (GetNumberOfRows() - 1) * GetItemsPerRow() ?
                        (int)GetInterItemSpacing() : 0;
                }
            });
            // Without an item animator, rebinding a thumbnail through NotifyChanged swaps its
            // content with no change animation.
            recyclerView.SetItemAnimator(null);

            layoutManager.LayoutChildrenHandler = () =>
            {
                // Recomputed on every layout because the spacing depends on the width. The right
                // padding is one inter-item spacing smaller; for example, with 60 px padding and
                // 30 px spacing the right side gets 30 px.
                recyclerView.SetPadding(
                    horizontalFragmentPadding,
                    horizontalFragmentPadding,
                    horizontalFragmentPadding - (int)GetInterItemSpacing(),
                    horizontalFragmentPadding);

                layoutManager.SpanCount = GetItemsPerRow();
            };

            // A recreated view over an already loaded view model gets the tenant colors right
            // away, because OnResume will not call LoadContentItemsAsync for it.
            if (viewModel.IsInitialized)
            {
                AndroidX.Core.View.MenuItemCompat.SetIconTintList(
                    toolbar.Menu!.FindItem(Resource.Id.item_filter),
                    viewModel.Tenant!.HighlightColor.ToDisabledColorStateList(
                        this.GetColor(Resource.Color.button_text_disabled)));
                serviceUnavailableButton.SetTextColor(
                    viewModel.Tenant!.HighlightColor.ToColor());
            }

            return view;
        }

        private int GetRowWidth()
        {
            // Example: a 1080 px grid with 60 px padding on each side leaves a row width of 960
            // px.
            return recyclerView!.Width - 2 * horizontalFragmentPadding;
        }

        private int GetInterItemSpacing()
        {
            // Spacing is 10 dp below a grid width of 480 dp and 15 dp from there on; the cast
            // truncates, so 10 dp at density 2.625 gives 26 px.
            if (recyclerView!.Width <
                Resources!.DisplayMetrics!.DpToPx(480))
            {
                return (int)Resources!.DisplayMetrics!.DpToPx(10);
            }

            return (int)Resources!.DisplayMetrics!.DpToPx(15);
        }

        private int GetItemsPerRow()
        {
            // Narrow grids fit as many 140 dp columns as possible, at least 1; adding one spacing
            // to the row width accounts for n columns needing only n − 1 gaps. Example at density
            // 3 with a 1080 px grid: (960 + 30) / (420 + 30) = 2.2, floored to 2 columns.
            if (recyclerView!.Width <
                Resources!.DisplayMetrics!.DpToPx(480))
            {
                return (int)Math.Max(
                    1,
                    Math.Floor(
                        ((GetRowWidth() + GetInterItemSpacing()) /
                         (Resources!.DisplayMetrics!.DpToPx(140) +
                          GetInterItemSpacing()))));
            }
            // From 480 dp on, the column count is fixed by width band: 2 below 720 dp, 3 below 960
            // dp, 4 below 1200 dp, otherwise 5.
            if (recyclerView!.Width <
                Resources!.DisplayMetrics!.DpToPx(720))
            {
                return 2;
            }
            if (recyclerView.Width <
                Resources!.DisplayMetrics!.DpToPx(960))
            {
                return 3;
            }
            if (recyclerView.Width <
                Resources!.DisplayMetrics!.DpToPx(1200))
            {
                return 4;
            }
            return 5;
        }

        private int GetRowInterItemSpacings()
        {
            // The total gap width of one row: n columns have n − 1 gaps, so 3 columns with 30 px
            // spacing give 60 px.
            return (int)GetInterItemSpacing() * (GetItemsPerRow() - 1);
        }

        private int GetRowItemsWidth()
        {
            return GetRowWidth() - GetRowInterItemSpacings();
        }

        private int GetItemWidth()
        {
            // The remaining width is split evenly and integer division drops leftover pixels;
            // example: (960 − 30) / 2 = 465 px per item.
            return GetRowItemsWidth() / GetItemsPerRow();
        }

        private int GetItemHeight()
        {
            // Image height from the aspect ratio plus the text height for size 14 that holds the
            // outer title; example: 465 / (16 / 9) ≈ 261.6 px plus the text height, truncated by
            // the cast.
            return (int)(
                GetItemWidth() / aspectRatio +
                Resources!.DisplayMetrics!.GetTextHeight(14));
        }

        private int GetNumberOfRows()
        {
            // Multiplying by 1d forces floating-point division so partial rows round up; 10 items
            // at 3 per row give ceil(3.33) = 4 rows.
            return
                (int)Math.Ceiling(1d * viewModel.ContentItems.Count / GetItemsPerRow());
        }

        /// <summary>
        /// Runs once for each created view holder and registers the views that BindContentItem and
        /// UnbindContentItem later fetch with GetView. The outer title is always visible, and the
        /// per-item loading view is small, darkened and has no delay, so the busy spinner of a
        /// watchlist change appears at once.
        /// </summary>
        private void InitializeContentItem(RecyclerViewHolder viewHolder)
        {
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_indicator_title);
            viewHolder.RegisterView<TextView>(
                Resource.Id.text_view_indicator_subtitle);
            viewHolder.RegisterView<FrameLayout>(Resource.Id.frame_layout_indicator);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_outer_title)
                .Visibility = ViewStates.Visible;
            viewHolder.RegisterView<ImageView>(Resource.Id.image_view);

            var loadingView = viewHolder.RegisterView<LoadingView>(
                Resource.Id.loading_view_action);
            loadingView.ProgressIndicatorDelay = TimeSpan.Zero;
            loadingView.DarkenBackground = true;
            loadingView.IsSmallProgressIndicator = true;
        }

        private void BindContentItem(RecyclerViewHolder viewHolder, int position)
        {
            // Null means the position's page has not been loaded yet.
            var contentItem = viewModel.ContentItems[position];

            if (contentItem == null)
            {
                // The load is queued, and the placeholder below is drawn meanwhile; when the range
                // arrives, ContentItemsRangeLoaded notifies the adapter and this position is bound
                // again with the real item.
                QueueLoadingAction(() => viewModel.ContentItems.Load(position));
            }

            var itemWidth = GetItemWidth();
            var itemHeight = GetItemHeight();

            // Set on every bind because the item size depends on the current width and column
            // count.
            viewHolder.ItemView.LayoutParameters =
                new RecyclerView.LayoutParams(itemWidth, itemHeight);

            var textViewOuterTitle = viewHolder.GetView<TextView>(
                Resource.Id.text_view_outer_title);
            var textViewIndicatorTitle = viewHolder.GetView<TextView>(
                Resource.Id.text_view_indicator_title);
            var textViewIndicatorSubtitle = viewHolder.GetView<TextView>(
                Resource.Id.text_view_indicator_subtitle);
            var frameLayoutIndicator = viewHolder.GetView<FrameLayout>(
                Resource.Id.frame_layout_indicator);
            var imageView = viewHolder.GetView<ImageView>(
                Resource.Id.image_view);
            var loadingView = viewHolder.GetView<LoadingView>(
                Resource.Id.loading_view_action);

            if (contentItem == null)
            {
                frameLayoutIndicator.Visibility = ViewStates.Gone;
                textViewIndicatorTitle.Text = null;
                textViewIndicatorSubtitle.Text = null;
                textViewOuterTitle.Text = " ";
                loadingView.SetIsLoading(false, false);
                // A recycled holder may still show an image from its earlier position, so it is
                // unloaded for the placeholder.
                imagingService.UnloadImage(this, imageView);

                return;
            }

            // The indicator frame is shown only for a symbol indicator; a text indicator fills the
            // two text views instead and any other indicator clears them.
            frameLayoutIndicator.Visibility =
                contentItem.Indicator is SymbolIndicator ?
                    ViewStates.Visible : ViewStates.Gone;

            if (contentItem.Indicator is TextIndicator textIndicator)
            {
                textViewIndicatorTitle.Visibility =
                    !string.IsNullOrWhiteSpace(textIndicator.Title) ?
                        ViewStates.Visible : ViewStates.Gone;
                textViewIndicatorTitle.Text = textIndicator.Title;
                textViewIndicatorSubtitle.Visibility =
                    !string.IsNullOrWhiteSpace(textIndicator.Subtitle) ?
                        ViewStates.Visible : ViewStates.Gone;
                textViewIndicatorSubtitle.Text = textIndicator.Subtitle;
            }
            else
            {
                textViewIndicatorTitle.Visibility = ViewStates.Gone;
                textViewIndicatorTitle.Text = null;
                textViewIndicatorSubtitle.Visibility = ViewStates.Gone;
                textViewIndicatorSubtitle.Text = null;
            }

            textViewOuterTitle.Text = contentItem.ShortTitle;

            // IsChangingState is nullable; null counts as not changing.
            loadingView.SetIsLoading(
                contentItem.IsChangingState.HasValue ?
                    contentItem.IsChangingState.Value : false, true);

            // The image is requested at the exact pixel size computed for this bind.
            imagingService.LoadImage(
                contentItem.ThumbnailImage,
                itemWidth,
                itemHeight,
                this,
                imageView,
                true);
        }

        /// <summary>
        /// Releases the image of a holder that is being unbound, so recycled holders do not keep
        /// images of earlier items.
        /// </summary>
        private void UnbindContentItem(RecyclerViewHolder viewHolder)
        {
            var imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);

            imagingService.UnloadImage(this, imageView);
        }

        /// <summary>
        /// Only positions whose items are still null are queued. The foreach variable is fresh on
        /// each pass, so each queued lambda loads its own position.
        /// </summary>
        private void PrefetchContentItems(IEnumerable<int> positions)
        {
            foreach (var position in positions)
            {
                var item = viewModel.ContentItems[position];

                if (item == null)
                {
                    QueueLoadingAction(() => viewModel.ContentItems.Load(position));
                }
            }
        }

        private void ContentItemClicked(RecyclerViewHolder viewHolder)
        {
            // BindingAdapterPosition gives the holder's current position; taps on placeholders are
            // ignored.
            var contentItem = viewModel.ContentItems[viewHolder.BindingAdapterPosition];

            if (contentItem == null)
            {
                return;
            }

            // Navigates on the root nav host with the action id and arguments that the navigation
            // service derives from the item.
            AndroidX.Navigation.Navigation.FindNavController(
                Activity!,
                Resource.Id.nav_host_fragment_root)
                .TryNavigate(
                    navigationService.GetActionId(contentItem),
                    navigationService.GetBundle(contentItem));
        }

        /// <summary>
        /// Opens a context bottom sheet and returns true only when it is shown. It declines for
        /// unloaded items, for items with a watchlist change still running and for persons.
        /// </summary>
        private bool ContentItemLongClicked(RecyclerViewHolder viewHolder)
        {
            var contentItem = viewModel.ContentItems[viewHolder.BindingAdapterPosition];

            if (contentItem == null)
            {
                return false;
            }

            if (contentItem.IsChangingState.HasValue &&
                contentItem.IsChangingState.Value)
            {
                return false;
            }

            if (contentItem is Person)
            {
                return false;
            }

            var dialog = new BottomSheetDialog(Context!);

            // Opens the sheet fully expanded rather than in its peek state.
            dialog.Behavior.State = BottomSheetBehavior.StateExpanded;

            var view = LayoutInflater.Inflate(
                Resource.Layout.view_context_bottom_sheet,
                null);

            var linearLayoutPlay = view.FindViewById<LinearLayout>(
                Resource.Id.linear_layout_play);

            // Play is offered only for movies, series, seasons and episodes. Its arguments differ
            // from Show details only by the true passed to GetBundle.
            if (contentItem is Movie ||
                contentItem is PrileFen.App.Common.Services.Vod.Series.Series ||
                contentItem is Season ||
                contentItem is Episode)
            {
                linearLayoutPlay.Visibility = ViewStates.Visible;
                linearLayoutPlay.Click += (s, e) =>
                {
                    dialog.Dismiss();

                    AndroidX.Navigation.Navigation.FindNavController(
                        Activity!,
                        Resource.Id.nav_host_fragment_root)
                        .TryNavigate(
                            navigationService.GetActionId(contentItem),
                            navigationService.GetBundle(contentItem, true));
                };
                view.FindViewById<TextView>(
                    Resource.Id.text_view_play)!
                    .Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:PlayButton");
            }

            var linearLayoutShowDetails = view.FindViewById<LinearLayout>(
                Resource.Id.linear_layout_show_details)!;
            linearLayoutShowDetails.Visibility = ViewStates.Visible;
            linearLayoutShowDetails.Click += (s, e) =>
            {
                dialog.Dismiss();

                AndroidX.Navigation.Navigation.FindNavController(
                    Activity!,
                    Resource.Id.nav_host_fragment_root)
                    .TryNavigate(
                        navigationService.GetActionId(contentItem),
                        navigationService.GetBundle(contentItem));
            };
            view.FindViewById<TextView>(Resource.Id.text_view_show_details)!
                .Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:ShowDetailsButton");

            // Add and Remove are exclusive: which one is made visible depends on IsOnWatchlist.
            if (contentItem.CanChangeWatchlistState.Value)
            {
                var linearLayoutAddToWatchlist = view.FindViewById<LinearLayout>(
                    Resource.Id.linear_layout_add_to_watchlist);

                if (!contentItem.IsOnWatchlist!.Value)
                {
                    linearLayoutAddToWatchlist.Visibility = ViewStates.Visible;
                    linearLayoutAddToWatchlist.Click += (s, e) =>
                    {
                        dialog.Dismiss();

                        // The item is marked busy and rebound before the service call, so its
                        // spinner shows and further long presses are refused until the posted
                        // result clears the flag.
                        contentItem.IsChangingState = true;
                        adapter!.NotifyChanged(
                            viewModel.ContentItems.Count,
                            new PrileFen.App.Common.Services.Range(
                                viewModel.ContentItems.IndexOf(contentItem),
                                viewModel.ContentItems.IndexOf(contentItem)));

                        // The task is not awaited; AddToWatchlistAsync catches its own errors and
                        // reports the outcome by posting to the main looper.
                        Task.Run(
                            async () => await AddToWatchlistAsync(contentItem));
                    };
                    view.FindViewById<TextView>(Resource.Id.text_view_add_to_watchlist)!
                        .Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:AddToWatchlistButton");
                }

                var linearLayoutRemoveFromWatchlist = view.FindViewById<LinearLayout>(
                    Resource.Id.linear_layout_remove_from_watchlist);

                if (contentItem.IsOnWatchlist!.Value)
                {
                    linearLayoutRemoveFromWatchlist.Visibility = ViewStates.Visible;
                    linearLayoutRemoveFromWatchlist.Click += (s, e) =>
                    {
                        dialog.Dismiss();

                        contentItem.IsChangingState = true;
                        adapter!.NotifyChanged(
                            viewModel.ContentItems.Count,
                            new PrileFen.App.Common.Services.Range(
                                viewModel.ContentItems.IndexOf(contentItem),
                                viewModel.ContentItems.IndexOf(contentItem)));

                        // As with adding, the task is not awaited and RemoveFromWatchlistAsync
                        // posts the outcome itself.
                        Task.Run(
                            async () => await RemoveFromWatchlistAsync(contentItem));
                    };
                    view.FindViewById<TextView>(Resource.Id.text_view_remove_from_watchlist)!
                        .Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:RemoveFromWatchlistButton");
                }
            }

            dialog.SetContentView(view);
            dialog.Show();

            return true;
        }

        /// <summary>
        /// Posts the refresh through the view; when the view is gone nothing is posted, and when
        /// the fragment is not resumed the posted code does nothing. Only the loaded range is
        /// rebound, using the list's current count.
        /// </summary>
        private void ContentItemsRangeLoaded(object? sender, PrileFen.App.Common.Services.Range e)
        {
            View?.Post(() =>
            {
                if (!IsResumed)
                {
                    return;
                }

                adapter!.NotifyChanged(viewModel.ContentItems.Count, e);
            });
        }

        private void CloseClicked(object? sender, EventArgs e)
        {
            AndroidX.Navigation.Navigation.FindNavController(
                Activity!, Resource.Id.nav_host_fragment_root)
                .NavigateUp();
        }

        private void MenuItemClicked(
            object? sender,
            AndroidX.AppCompat.Widget.Toolbar.MenuItemClickEventArgs e)
        {
            // Opens the filter screen with the current filter and this view model's instance id;
            // the chosen filter comes back through OnFragmentResult.
            if (e.Item.ItemId == Resource.Id.item_filter)
            {
                if (viewModel.Filter != null)
                {
                    var extras = new Bundle();
                    extras.SetValue("ListenerInstanceId", viewModel.InstanceId);
                    extras.SetValue("Filter", viewModel.Filter);
                    AndroidX.Navigation.Navigation.FindNavController(
                        Activity!,
                        Resource.Id.nav_host_fragment_root)
                        .TryNavigate(
                            Resource.Id.action_content_items_to_content_filter_root,
                            extras);
                }
            }
        }

        private void RefreshClicked(object? sender, EventArgs e)
        {
            // Clearing the flag makes LoadContentItemsAsync take its first-load branch again,
            // which updates the UI and hides the service-unavailable panel.
            viewModel.IsInitialized = false;

            loadingView!.SetIsLoading(true);

            Task.Run(async () => await LoadContentItemsAsync());
        }

        /// <summary>
        /// Fetches the tenant only if none is cached, then picks the source: an existing filter
        /// uses FilterAsync, a content description uses GetContentAsync, which may also supply a
        /// filter, and otherwise the list is empty. The RangeLoaded handler moves from the old list
        /// to the new one, and UI work is posted to the view.
        /// </summary>
        private async Task LoadContentItemsAsync()
        {
            try
            {
                viewModel.Tenant ??= await vodService.GetTenantAsync();

                // Detached before the list is replaced, so the old list no longer calls back into
                // this fragment.
                viewModel.ContentItems.RangeLoaded -= ContentItemsRangeLoaded;

                if (viewModel.Filter != null)
                {
                    viewModel.ContentItems = await vodService.Pages.FilterAsync(
                        viewModel.Filter);
                }
                else if (viewModel.ContentDescription != null)
                {
                    var content = await vodService.Pages.GetContentAsync(
                        viewModel.ContentDescription);

                    viewModel.ContentItems = content.ContentItems;

                    // Once a filter is stored, later loads of this view model take the FilterAsync
                    // branch instead of reading the content description again.
                    if (content.SupportsFilter)
                    {
                        viewModel.Filter = content.GetFilter();
                    }
                }
                else
                {
                    viewModel.ContentItems = new LazyList<IContentItem>();
                }

                viewModel.ContentItems.RangeLoaded += ContentItemsRangeLoaded;

                // The flag is set before posting, and the UI update below runs only when the view
                // model was not initialized before this load.
                if (!viewModel.IsInitialized)
                {
                    viewModel.IsInitialized = true;

                    View?.Post(() =>
                    {
                        if (!IsResumed)
                        {
                            return;
                        }

                        AndroidX.Core.View.MenuItemCompat.SetIconTintList(
                            toolbar!.Menu!.FindItem(Resource.Id.item_filter),
                            viewModel.Tenant!.HighlightColor.ToDisabledColorStateList(
                                this.GetColor(Resource.Color.button_text_disabled)));
                        serviceUnavailableButton!.SetTextColor(
                            viewModel.Tenant!.HighlightColor.ToColor());
                        // A full refresh with the new count, since the new list can differ in
                        // length from the old one.
                        adapter!.NotifyChanged(viewModel.ContentItems.Count);
                        toolbar!.Menu!.FindItem(
                            Resource.Id.item_filter)!
                            .SetEnabled(viewModel.Filter != null);
                        serviceUnavailableLinearLayout!.Visibility =
                            ViewStates.Gone;
                        emptyTextView!.Visibility =
                            viewModel.ContentItems.Any() ?
                                ViewStates.Gone : ViewStates.Visible;
                        loadingView!.SetIsLoading(false, true);
                    });
                }
            }
            catch (ServiceException e) when (
                e.Kind == PrileFen.App.Common.Services.ServiceExceptionKind.ServiceUnavailable)
            {
                // The empty list leaves the grid blank behind the panel. IsInitialized stays false
                // here, so the next OnResume loads again.
                viewModel.ContentItems = new LazyList<IContentItem>();

                View?.Post(() =>
                {
                    if (!IsResumed)
                    {
                        return;
                    }

                    // The tenant may be null when GetTenantAsync itself failed.
                    if (viewModel.Tenant != null)
                    {
                        serviceUnavailableButton!.SetTextColor(
                            viewModel.Tenant!.HighlightColor.ToColor());
                    }
                    adapter!.NotifyChanged(viewModel.ContentItems.Count);
                    serviceUnavailableLinearLayout!.Visibility =
                        ViewStates.Visible;
                    emptyTextView!.Visibility = ViewStates.Gone;
                    loadingView!.SetIsLoading(false, true);
                });
            }
            catch (ServiceException e)
            {
                // Any other service error shows an alert whose retry callback calls
                // LoadContentItemsAsync again.
                View?.Post(() =>
                {
                    if (!IsResumed)
                    {
                        return;
                    }

                    navigationService.ShowAlert(
                        this,
                        viewModel.Tenant?.HighlightColor,
                        e,
                        () => LoadContentItemsAsync());
                });
            }
        }

        /// <summary>
        /// Detaches every handler that was attached to these views, disposes the view wrappers and
        /// nulls the fields. The RangeLoaded handler is removed only while initialized;
        /// OnFragmentResult has already removed it when it cleared the flag.
        /// </summary>
        public override void OnDestroyView()
        {
            if (viewModel.IsInitialized)
            {
                viewModel.ContentItems.RangeLoaded -= ContentItemsRangeLoaded;
            }

            if (serviceUnavailableButton != null)
            {
                serviceUnavailableButton.Click -= RefreshClicked;
                serviceUnavailableButton.Dispose();
                serviceUnavailableButton = null;
            }

            if (serviceUnavailableTextView != null)
            {
                serviceUnavailableTextView!.Dispose();
                serviceUnavailableTextView = null;
            }

            if (serviceUnavailableLinearLayout != null)
            {
                serviceUnavailableLinearLayout!.Dispose();
                serviceUnavailableLinearLayout = null;
            }

            if (emptyTextView != null)
            {
                emptyTextView!.Dispose();
                emptyTextView = null;
            }

            if (recyclerView != null)
            {
                // The layout manager is disposed and detached, and the adapter detached, before
                // the RecyclerView itself is disposed.
                recyclerView.GetLayoutManager()?.Dispose();
                recyclerView.SetLayoutManager(null);
                recyclerView.SetAdapter(null);
                recyclerView.Dispose();
                recyclerView = null;
            }

            if (adapter != null)
            {
                adapter.Dispose();
                adapter = null;
            }

            if (loadingView != null)
            {
                loadingView!.Dispose();
                loadingView = null;
            }

            if (toolbar != null)
            {
                toolbar.MenuItemClick -= MenuItemClicked;
                toolbar.NavigationClick -= CloseClicked;
                toolbar.Dispose();
                toolbar = null;
            }

            base.OnDestroyView();

            navigationService.FreeViewResources();
        }

        /// <summary>
        /// On every resume the bar is set and an activity event is sent in the background. An
        /// initialized view model is rebound as it is; otherwise the loading view is shown and a
        /// load starts.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            navigationService.SetDayNightBar(this);
            Task.Run(async () => await vodService.Events.SendActivityAsync());

            if (viewModel.IsInitialized)
            {
                navigationService.FreeAllViewResources();

                // The same view model can be resumed many times without the view being destroyed,
                // so the handler is removed first to keep exactly one subscription, or
                // ContentItemsRangeLoaded would run more than once per page.
                viewModel.ContentItems.RangeLoaded -= ContentItemsRangeLoaded;
                viewModel.ContentItems.RangeLoaded += ContentItemsRangeLoaded;
                // The adapter is refreshed with the full count, so every visible thumbnail is
                // bound again from the current list.
                adapter!.NotifyChanged(viewModel.ContentItems.Count);

                toolbar!.Menu!.FindItem(Resource.Id.item_filter)!
                    .SetEnabled(viewModel.Filter != null);
                serviceUnavailableLinearLayout!.Visibility = ViewStates.Gone;
                emptyTextView!.Visibility =
                    viewModel.ContentItems.Any() ?
                        ViewStates.Gone : ViewStates.Visible;
                loadingView!.SetIsLoading(false);
            }
            else
            {
                loadingView!.SetIsLoading(true);

                Task.Run(async () => await LoadContentItemsAsync());
            }
        }

        public override void OnDestroy()
        {
            // Removes the listener registered in OnCreate under the same key.
            Activity!.SupportFragmentManager.ClearFragmentResultListener(
                viewModel.InstanceId + "-FilterChanged");

            base.OnDestroy();
        }

        /// <summary>
        /// Order matters: queued loads are cleared and the handler is detached before the list is
        /// replaced, so neither old actions nor old list events reach the new list. Clearing
        /// IsInitialized makes the next load take its first-load branch, and the adapter shows the
        /// new empty list while the loading view covers it.
        /// </summary>
        public void OnFragmentResult(string requestKey, Bundle bundle)
        {
            if (requestKey == viewModel.InstanceId + "-FilterChanged")
            {
                loadingActions.Clear();
                viewModel.IsInitialized = false;
                viewModel.ContentItems.RangeLoaded -= ContentItemsRangeLoaded;
                viewModel.ContentItems = new LazyList<IContentItem>();
                viewModel.Filter =
                    bundle.GetValue<ContentFilter>("Filter")!;
                adapter!.NotifyChanged(viewModel.ContentItems.Count);
                loadingView!.SetIsLoading(true);
                Task.Run(async () => await LoadContentItemsAsync());
            }
        }
    }
}
