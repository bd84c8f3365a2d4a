/*
 * Manages the page fragment's view lifecycle. OnCreateView builds a loading view, a
 * service-unavailable panel, swipe-to-refresh and a vertical RecyclerView whose layout manager,
 * scroll listener, adapter and spacing decoration all route back to page-part methods of this
 * class. OnResume either reuses page parts initialized within the last hour or shows loading and
 * starts LoadPageAsync in the background. ShowPageParts and ShowServiceUnavailable then switch
 * between the list and the error panel, and do nothing unless the fragment is resumed.
 * OnDestroyView unhooks the handlers, disposes the views and helpers built in OnCreateView and
 * sets those fields to null.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Activity;
using AndroidX.Fragment.App;
using AndroidX.Navigation;
using Navigation = AndroidX.Navigation.Navigation;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Recycling;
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

namespace PrileFen.App.Android.Common.Fragments.Main;

public partial class PageFragment : Fragment
{
    /// <summary>
    /// Scroll listeners for inner lists of watchlist and continue-watching parts, keyed by adapter
    /// position; the outer scroll listener calls a part's Handler only while that part's view is
    /// attached.
    /// </summary>
    private readonly IDictionary<int, RecyclerScrollListener> innerScrollListeners = new Dictionary<int, RecyclerScrollListener>();
    private readonly IDictionary<int, RecyclerViewAdapter> innerAdapters = new Dictionary<int, RecyclerViewAdapter>();
    private readonly double watchlistAspectRatio = 16.0 / 9.0;
    private readonly double continueWatchingAspectRatio = 16.0 / 9.0;
    private readonly double videoAspectRatio = 16.0 / 9.0;
    /// <summary>
    /// Deferred actions; the layout manager's ScrollStateHandler calls ExecuteLoadingActions, which
    /// is where these are consumed.
    /// </summary>
    private readonly Stack<Action> loadingActions = new Stack<Action>();

    public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        // attachToRoot is false because the fragment returns the view and the framework adds it to
        // the container.
        var view = inflater.Inflate(Resource.Layout.fragment_page, container, false)!;
        loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view)!;
        loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);

        serviceUnavailableLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_service_unavailable)!;
        // Stays hidden until ShowServiceUnavailable shows it; ShowPageParts and the reuse path in
        // OnResume hide it again.
        serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;

        serviceUnavailableTextView = view.FindViewById<TextView>(Resource.Id.text_view_service_unavailable)!;
        serviceUnavailableTextView.Text = localizationService.Get("Views:Main:ServiceUnavailable:Title");

        serviceUnavailableButton = view.FindViewById<MaterialButton>(Resource.Id.button_service_unavailable)!;
        serviceUnavailableButton.Text = localizationService.Get("Views:Main:ServiceUnavailable:Button");
        // The button and the swipe gesture both trigger a refresh; both handlers are detached in
        // OnDestroyView.
        serviceUnavailableButton.Click += RefreshClicked;

        swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipe_refresh_layout)!;
        swipeRefreshLayout.Refresh += RefreshSwiped;

        recycledViewPool = new RecyclerView.RecycledViewPool();

        recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view)!;
        // Tells RecyclerView that adapter changes do not alter its own size, which avoids full
        // relayouts on each NotifyChanged.
        recyclerView.HasFixedSize = true;

        // PrefetchHandler passes the positions chosen for prefetching to PrefetchPageParts, and
        // ScrollStateHandler runs the queued loading actions when the scroll state changes.
        var layoutManager = new RecyclerLinearLayoutManager(Activity!, RecyclerView.Vertical)
        {
            ItemPrefetchEnabled = true,
            PrefetchPageFactor = 0.25,
            PrefetchHandler = (IEnumerable<int> positions) => { PrefetchPageParts(positions); },
            ScrollStateHandler = () => { ExecuteLoadingActions(); }
        };
        recyclerView.SetLayoutManager(layoutManager);

        // Runs on every scroll callback and walks all page parts. For example, with positions 2 to
        // 4 visible, a video at 3 plays and a video at 5 stops. Watchlist and continue-watching
        // parts with an attached view get their inner listener's Handler called.
        recyclerScrollListener = new RecyclerScrollListener(() =>
        {
            var firstVisibleItemPosition = layoutManager.FindFirstVisibleItemPosition();
            var lastVisibleItemPosition = layoutManager.FindLastVisibleItemPosition();

            for (var i = 0; i < viewModel!.PageParts.Count; i++)
            {
                switch (viewModel.PageParts[i])
                {
                    case VideoPagePart:
                    {
                        var childView = layoutManager.FindViewByPosition(i);
                        // A part that is not laid out has no view, so there is nothing to play or
                        // stop.
                        if (childView is null) continue;

                        var videoPlayerView = childView.FindViewById<VideoPlayerView>(Resource.Id.video_player_view);
                        if (videoPlayerView is null) continue;

                        // The range is inclusive, and the RecyclerView visible-position queries
                        // also count partly visible items, so a video that is only half on screen
                        // still plays.
                        if (i >= firstVisibleItemPosition && i <= lastVisibleItemPosition)
                        {
                            videoPlayerView.Play();
                        }
                        else
                        {
                            videoPlayerView.Stop();
                        }

                        break;
                    }
                    case WatchlistPagePart or ContinueWatchingPagePart:
                    {
                        var childView = layoutManager.FindViewByPosition(i);
                        if (childView is not null)
                        {
                            if (innerScrollListeners.ContainsKey(i))
                            {
                                innerScrollListeners[i].Handler();
                            }
                        }

                        break;
                    }
                }
            }
        });
        recyclerView.AddOnScrollListener(recyclerScrollListener);

        // Starts with the current part count. The providers send view-type lookup, holder setup,
        // binding, unbinding and clicks to this class's page-part methods.
        adapter = new RecyclerViewAdapter(viewModel!.PageParts.Count)
        {
            ViewResourceProvider = position => GetPagePartViewResource(position),
            InitializationProvider = (viewHolder, viewResource) => { InitializePagePart(viewHolder, viewResource); },
            BindingProvider = (viewHolder, position) => { BindPagePart(viewHolder, position); },
            UnbindingProvider = UnbindPagePart,
            ClickedHandler = PagePartClicked,
        };
        recyclerView.SetAdapter(adapter);

        // Keeps a single spacing decoration by removing the one at index 0 before adding a new
        // one.
        if (recyclerView.ItemDecorationCount > 0)
        {
            recyclerView.RemoveItemDecorationAt(0);
        }

        // No gap after the last part or after a heading. For example, with 5 parts, position 4
        // gets 0, a heading at 1 gets 0, and the rest get verticalRowPadding.
        recyclerView.AddItemDecoration(new SpaceItemDecoration
        {
            VerticalSpaceProvider = position =>
                position == viewModel!.PageParts.Count - 1 || viewModel.PageParts[position] is HeadingPagePart ? 0 : verticalRowPadding
        });

        // With no item animator, NotifyChanged redraws rows without change animations.
        recyclerView.SetItemAnimator(null);

        // The tenant colour is applied only after the view model has been initialized once.
        if (viewModel!.LastInitializedDateTime.HasValue)
        {
            serviceUnavailableButton.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
        }

        return view;
    }

    public override void OnDestroyView()
    {
        // The RangeLoaded handler is attached in OnResume only when the view model is initialized,
        // so it is detached under the same condition.
        if (viewModel!.LastInitializedDateTime.HasValue)
        {
            viewModel.PageParts.RangeLoaded -= PagePartsRangeLoaded;
        }

        if (serviceUnavailableButton is not null)
        {
            serviceUnavailableButton.Click -= RefreshClicked;
            serviceUnavailableButton.Dispose();
            serviceUnavailableButton = null;
        }
        
        if (serviceUnavailableTextView is not null)
        {
            serviceUnavailableTextView.Dispose();
            serviceUnavailableTextView = null;
        }
        
        if (serviceUnavailableLinearLayout is not null)
        {
            serviceUnavailableLinearLayout.Dispose();
            serviceUnavailableLinearLayout = null;
        }

        if (recycledViewPool is not null)
        {
            recycledViewPool.Dispose();
            recycledViewPool = null;
        }

        // The scroll listener, layout manager and adapter are detached before the RecyclerView
        // itself is disposed.
        if (recyclerView is not null)
        {
            if (recyclerScrollListener is not null)
            {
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

        if (swipeRefreshLayout is not null)
        {
            swipeRefreshLayout.Refresh -= RefreshSwiped;
            swipeRefreshLayout.Dispose();
            swipeRefreshLayout = null;
        }

        // Disposed after SetAdapter(null) above has released it from the RecyclerView.
        if (adapter is not null)
        {
            adapter.Dispose();
            adapter = null;
        }

        if (loadingView is not null)
        {
            loadingView.Dispose();
            loadingView = null;
        }

        base.OnDestroyView();

        // Runs after the base teardown so the navigation service can free its view resources once
        // this fragment's views are gone.
        navigationService.FreeViewResources();
    }

    public override void OnResume()
    {
        base.OnResume();

        // A new callback is added on each resume and removed in OnPause, so at most one is
        // registered. A back press posts "SwitchToHomeRequested" and pops back to fragment_main,
        // keeping that destination on the stack.
        if (viewModel!.IsCustomBackNavigation)
        {
            backPressedCallback = new BackPressedCallback(true, () =>
            {
                Activity!.SupportFragmentManager.SetFragmentResult("SwitchToHomeRequested", new Bundle());
                Navigation.FindNavController(Activity!, Resource.Id.nav_host_fragment_root).PopBackStack(Resource.Id.fragment_main, false);
            });
            Activity!.OnBackPressedDispatcher.AddCallback(backPressedCallback);
        }

        navigationService.SetDayNightBar(this);

        // The activity event is sent on the thread pool so that resuming does not wait for it.
        Task.Run(async () =>
        {
            await vodService.Events.SendActivityAsync();
        });

        if (viewModel.LastInitializedDateTime.HasValue)
        {
            // Reuses data initialized less than an hour ago. For example, data initialized 30
            // minutes ago is reused, while data from 2 hours ago is loaded again.
            if (viewModel.LastInitializedDateTime.Value > DateTime.UtcNow.AddHours(-1))
            {
                navigationService.FreeAllViewResources();
                // Removing before adding keeps the handler attached only once across repeated
                // resumes.
                viewModel.PageParts.RangeLoaded -= PagePartsRangeLoaded;
                viewModel.PageParts.RangeLoaded += PagePartsRangeLoaded;
                adapter!.NotifyChanged(viewModel.PageParts.Count);
                serviceUnavailableLinearLayout!.Visibility = ViewStates.Gone;
                swipeRefreshLayout!.Refreshing = false;
                loadingView!.SetIsLoading(false, false);
                // Called directly so videos start or stop for the current visible range without
                // waiting for a scroll.
                recyclerScrollListener!.Handler();
                return;
            }
        }

        loadingView!.SetIsLoading(true, false);
        // The load runs off the UI thread; the loading view stays in its loading state until it is
        // changed again.
        Task.Run(async () => await LoadPageAsync());
    }

    public override void OnPause()
    {
        base.OnPause();

        if (backPressedCallback is not null)
        {
            backPressedCallback.Remove();
            backPressedCallback = null;
        }
    }

    private void ShowPageParts()
    {
        // A load can finish after the fragment has paused. Returning leaves the UI as it is, and
        // the next OnResume reuses the data or reloads.
        if (!IsResumed)
        {
            return;
        }

        serviceUnavailableButton!.SetTextColor(viewModel!.Tenant.HighlightColor.ToColor());
        adapter!.NotifyChanged(viewModel.PageParts.Count);
        serviceUnavailableLinearLayout!.Visibility = ViewStates.Gone;
        swipeRefreshLayout!.Refreshing = false;
        loadingView!.SetIsLoading(false, true);
        recyclerScrollListener!.Handler();

        // The first-run check applies only to the tenant's landing page and only when the integer
        // resource first_run_version_code is above 0.
        if (viewModel.IdOrUriId == viewModel.Tenant.LandingPageId)
        {
            var firstRunVersionCodeResourceId = Activity!.Resources!.GetIdentifier("first_run_version_code", "integer", Activity.PackageName);
            var firstRunVersionCode = Activity!.Resources!.GetInteger(firstRunVersionCodeResourceId);
            if (firstRunVersionCode > 0)
            {
                Task.Run(async () =>
                {
                    // When nothing is stored, -1 is used, so any positive resource value counts as
                    // new. For example, resource 3 with stored 2 saves 3 and navigates; on a later
                    // show, 3 equals 3 and nothing happens.
                    var acceptedFirstRunVersionCode = -1;
                    if (await storageService.HasValueAsync("AcceptedFirstRunVersionCode"))
                    {
                        acceptedFirstRunVersionCode = await storageService.GetValueAsync<int>("AcceptedFirstRunVersionCode");
                    }

                    if (firstRunVersionCode != acceptedFirstRunVersionCode)
                    {
                        // The value is saved before navigating, so the first-run screen is
                        // requested once per version code even if the posted navigation is later
                        // skipped.
                        await storageService.SetValueAsync<int>("AcceptedFirstRunVersionCode", firstRunVersionCode);

                        var view = this.View;
                        if (view is not null)
                        {
                            // Posted back to the UI thread because this runs inside Task.Run, and
                            // IsResumed is checked again because time has passed since the outer
                            // check.
                            view.Post(() =>
                            {
                                if (!IsResumed)
                                {
                                    return;
                                }

                                Navigation.FindNavController(Activity!, Resource.Id.nav_host_fragment_root)
                                    .TryNavigate(Resource.Id.action_main_to_first_run);
                            });
                        }
                    }
                });
            }
        }
    }

    private void NavigateToFirstRun()
    {
        // Navigation is attempted only while the fragment is resumed.
        if (!IsResumed)
        {
            return;
        }

        Navigation.FindNavController(Activity!, Resource.Id.nav_host_fragment_root)
            .TryNavigate(Resource.Id.action_main_to_first_run);
    }

    private void ShowServiceUnavailable()
    {
        if (!IsResumed)
        {
            return;
        }

        // The tenant may be null here, so the button keeps its colour when no tenant is known.
        if (viewModel!.Tenant is not null)
        {
            serviceUnavailableButton!.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
        }
        // A count of zero empties the list, so only the service-unavailable panel shows.
        adapter!.NotifyChanged(0);
        serviceUnavailableLinearLayout!.Visibility = ViewStates.Visible;
        swipeRefreshLayout!.Refreshing = false;
        loadingView!.SetIsLoading(false, true);
    }

    private async Task ReloadPageAsync()
    {
        // Reloading goes through the same LoadPageAsync path as the first load.
        await LoadPageAsync();
    }
}
