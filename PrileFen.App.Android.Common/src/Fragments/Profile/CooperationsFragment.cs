/*
 * Shows a list of cooperation entries, each with a title, link-enabled formatted content and a
 * horizontal strip of logos picked by the current night mode. The outer list interleaves entry
 * rows with divider rows, so even positions map to entry position / 2 and odd positions are
 * dividers. Each entry row gets a fresh inner logo adapter on every bind, and all inner lists
 * share one recycled view pool. OnCreate resolves the services and the view model, OnCreateView
 * builds the views and the outer adapter, and OnResume either shows loaded data or starts a
 * background load that posts the refresh back to the view. OnDestroyView disposes what
 * OnCreateView created.
 */
using Android.Graphics;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation.Fragment;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using _Microsoft.Android.Resource.Designer;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Profile;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using Google.Android.Material.AppBar;
using Microsoft.Extensions.DependencyInjection;
using Exception = System.Exception;

namespace PrileFen.App.Android.Common.Fragments.Profile
{
    public class CooperationsFragment : Fragment
    {
        private VodService vodService = null!;
        private LocalizationService localizationService = null!;
        private ImagingService imagingService = null!;
        private NavigationService navigationService = null!;
        private MaterialToolbar? toolbar;
        private LoadingView? loadingView;
        private RecyclerView? recyclerView;
        private RecyclerView.RecycledViewPool? recycledViewPool;
        private RecyclerViewAdapter? adapter;
        private CooperationsViewModel viewModel = null!;

        #region Events

        private void CloseClicked(object? sender, EventArgs e)
        {
            NavHostFragment.FindNavController(this).NavigateUp();
        }

        #endregion Events

        #region Cooperations Handling

        /// <summary>
        /// Rows alternate between entries and dividers, so the parity of the position picks the
        /// layout; with 3 cooperations the 5 positions are entry, divider, entry, divider, entry.
        /// </summary>
        private int GetItemViewResource(int position)
        {
            return position % 2 == 0 ? Resource.Layout.view_cooperation : Resource.Layout.view_list_item_divider;
        }

        /// <summary>
        /// Runs when a new holder is created for a layout, so divider rows register nothing. It
        /// relies on Tenant being set before any entry row is created, since its highlight colour
        /// becomes the link colour.
        /// </summary>
        private void InitializeItem(RecyclerViewHolder viewHolder, int viewResource)
        {
            if (viewResource == Resource.Layout.view_cooperation)
            {
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
                TextView textView = viewHolder.RegisterView<TextView>(Resource.Id.text_view_content);
                textView.SetLinkTextColor(viewModel.Tenant!.HighlightColor.ToColor());
                textView.MovementMethod = global::Android.Text.Method.LinkMovementMethod.Instance;
                RecyclerView recyclerView = viewHolder.RegisterView<RecyclerView>(Resource.Id.recycler_view);
                // With one shared pool, logo holders recycled from one entry's strip can be reused
                // by another entry's strip.
                recyclerView.SetRecycledViewPool(recycledViewPool);
                recyclerView.SetItemAnimator(null);
                // The inner list scrolls horizontally with prefetching turned off, matching the
                // outer list.
                RecyclerLinearLayoutManager layoutManager = new(Activity!, RecyclerView.Horizontal) { ItemPrefetchEnabled = false };
                recyclerView.SetLayoutManager(layoutManager);
            }
        }

        /// <summary>
        /// Divider rows need no binding. For an entry row the data index is position / 2, so
        /// position 4 binds the third cooperation, and the content is formatted against the tenant
        /// domain.
        /// </summary>
        private void BindItem(RecyclerViewHolder viewHolder, int position)
        {
            if (position % 2 == 0)
            {
                TextView titleView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                TextView contentView = viewHolder.GetView<TextView>(Resource.Id.text_view_content);
                Cooperation cooperation = viewModel.Cooperations.ElementAt(position / 2);
                titleView.Text = cooperation.Title;
                contentView.TextFormatted = cooperation.Content.ToTextFormatted(viewModel.Tenant!.Domain);
                RecyclerView recyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
                int itemCount = 0;
                // In night mode the light logos are counted, otherwise the dark ones.
                // BindCooperationLogo makes the same test, so the inner item count and the list it
                // indexes into stay in step.
                if ((Resources!.Configuration!.UiMode & global::Android.Content.Res.UiMode.NightMask) == global::Android.Content.Res.UiMode.NightYes)
                {
                    itemCount = cooperation.LightLogos.Count();
                }
                else
                {
                    itemCount = cooperation.DarkLogos.Count();
                }
                // The inner adapter is rebuilt on each bind and captures this cooperation, so logo
                // binds always read the entry currently shown in the row.
                RecyclerViewAdapter adapter = new(itemCount)
                {
                    ViewResourceProvider = subPosition => Resource.Layout.view_cooperation_logo,
                    InitializationProvider = (viewHolder, viewResource) => InitializeCooperationLogo(viewHolder, viewResource),
                    BindingProvider = (viewHolder, subPosition) => BindCooperationLogo(cooperation, viewHolder, subPosition),
                    UnbindingProvider = viewHolder => UnbindCooperationLogo(viewHolder)
                };
                recyclerView.SetAdapter(adapter);
                SpaceItemDecoration decoration;
                // A recycled row keeps the decoration added on an earlier bind, so it is reused
                // rather than stacked on again. This assumes the first decoration is always a
                // SpaceItemDecoration.
                if (recyclerView.ItemDecorationCount > 0)
                {
                    decoration = (recyclerView.GetItemDecorationAt(0) as SpaceItemDecoration)!;
                }
                else
                {
                    decoration = new();
                    recyclerView.AddItemDecoration(decoration);
                }
                // 16 dp goes after every logo but the last. With 3 logos, indices 0 and 1 get the
                // space and index 2 gets 0. The lambda captures this bind's itemCount, so a reused
                // decoration picks up the new count.
                decoration.HorizontalSpaceProvider = index => index < itemCount - 1 ? ((int)Resources!.DisplayMetrics!.DpToPx(16d)) : 0;
                (((recyclerView.GetLayoutManager() as RecyclerLinearLayoutManager)))!.ScrollToPosition(0);
                // The strip is hidden when the entry has no logos for the current mode.
                recyclerView.Visibility = itemCount > 0 ? global::Android.Views.ViewStates.Visible : global::Android.Views.ViewStates.Gone;
            }
        }

        /// <summary>
        /// Parity of the binding position marks entry rows. Swapping in an empty adapter with the
        /// recycle flag set removes the current logo views, which passes them through the logo
        /// unbind path and into the shared pool.
        /// </summary>
        private void UnbindItem(RecyclerViewHolder viewHolder)
        {
            if (viewHolder.BindingAdapterPosition % 2 == 0)
            {
                viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view).SwapAdapter(new RecyclerViewAdapter(0), true);
            }
        }

        private void InitializeCooperationLogo(RecyclerViewHolder viewHolder, int viewResource)
        {
            viewHolder.RegisterView<ImageView>(Resource.Id.image_view);
        }

        /// <summary>
        /// The position indexes into whichever logo list the night-mode test selects, matching the
        /// count used in BindItem.
        /// </summary>
        private void BindCooperationLogo(Cooperation cooperation, RecyclerViewHolder viewHolder, int position)
        {
            SvgImage? image = null;
            if ((Resources!.Configuration!.UiMode & global::Android.Content.Res.UiMode.NightMask) == global::Android.Content.Res.UiMode.NightYes)
            {
                image = cooperation.LightLogos.ElementAt(position);
            }
            else
            {
                image = cooperation.DarkLogos.ElementAt(position);
            }
            ImageView imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
            // The view first takes the full width of the outer list and 100 dp of height, then the
            // callback resizes it to the loaded bitmap's dimensions.
            imageView.LayoutParameters = new global::Android.Widget.FrameLayout.LayoutParams(recyclerView!.Width, (int)Resources!.DisplayMetrics!.DpToPx(100d));
            imagingService.LoadImage(image, recyclerView!.Width, Resources!.DisplayMetrics!.DpToPx(100d), this, imageView, bitmap =>
            {
                imageView.LayoutParameters = new global::Android.Widget.FrameLayout.LayoutParams(bitmap.Width, bitmap.Height);
            }, true);
        }

        /// <summary>
        /// This pairs with LoadImage in BindCooperationLogo and releases the image held for this
        /// fragment and view.
        /// </summary>
        private void UnbindCooperationLogo(RecyclerViewHolder viewHolder)
        {
            ImageView imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
            imagingService.UnloadImage(this, imageView);
        }

        #endregion Cooperations Handling

        #region Fragment Implementation

        /// <summary>
        /// Services and the view model are resolved here, before OnCreateView and OnResume use
        /// them.
        /// </summary>
        public override void OnCreate(global::Android.OS.Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            vodService = this.GetService<VodService>();
            localizationService = this.GetService<LocalizationService>();
            navigationService = this.GetService<NavigationService>();
            imagingService = this.GetService<ImagingService>();
            viewModel = this.GetViewModel<CooperationsViewModel>();
        }

        public override global::Android.Views.View? OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup? container, global::Android.OS.Bundle? savedInstanceState)
        {
            global::Android.Views.View view = inflater.Inflate(Resource.Layout.fragment_cooperations, container, false)!;

            toolbar = view.FindViewById<MaterialToolbar>(Resource.Id.toolbar);
            // The title comes from a localization key, and navigation clicks leave the screen
            // through CloseClicked.
            toolbar!.Title = localizationService.Get("Views:Cooperations:TabHeader");
            toolbar!.NavigationClick += CloseClicked;

            loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view);
            // The loading view is given a 1.5 second progress indicator delay.
            loadingView!.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);

            recycledViewPool = new();

            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            recyclerView!.HasFixedSize = true;
            // A grid layout manager with a span count of 1 lays the rows out as a single column.
            RecyclerGridLayoutManager layoutManager = new(Activity!, 1) { ItemPrefetchEnabled = false };
            recyclerView!.SetLayoutManager(layoutManager);
            // n cooperations give 2n − 1 rows, n entries plus n − 1 dividers, so 4 give 7. Zero is
            // handled separately so the count is never −1.
            adapter = new(viewModel.Cooperations.Count() > 0 ? (viewModel.Cooperations.Count() * 2 - 1) : 0)
            {
                ViewResourceProvider = position => GetItemViewResource(position),
                InitializationProvider = (viewHolder, viewResource) => InitializeItem(viewHolder, viewResource),
                BindingProvider = (viewHolder, position) => BindItem(viewHolder, position),
                UnbindingProvider = viewHolder => UnbindItem(viewHolder)
            };
            recyclerView!.SetAdapter(adapter);
            recyclerView!.SetItemAnimator(null);

            return view;
        }

        /// <summary>
        /// The pool is released first. The layout manager and adapter are detached before the
        /// recycler view is disposed, and the toolbar handler is removed before the toolbar is
        /// disposed. Fields are nulled so later null checks see the view as gone.
        /// </summary>
        public override void OnDestroyView()
        {
            if (recycledViewPool != null)
            {
                recycledViewPool.Dispose();
                recycledViewPool = null;
            }
            if (recyclerView != null)
            {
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
                loadingView.Dispose();
                loadingView = null;
            }
            if (toolbar != null)
            {
                toolbar!.NavigationClick -= CloseClicked;
                toolbar.Dispose();
                toolbar = null;
            }

            base.OnDestroyView();
            // FreeViewResources on the navigation service runs only after base.OnDestroyView.
            navigationService.FreeViewResources();
        }

        /// <summary>
        /// Each resume sends an activity event without awaiting it, so resuming is not delayed by
        /// the network call.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            _ = Task.Run(async () =>
            {
                await vodService.Events.SendActivityAsync();
            });
            // If the data is already loaded, the loading view is turned off and
            // FreeAllViewResources is called. Otherwise the loading state is shown and the fetch
            // runs on the thread pool.
            if (viewModel.IsInitialized)
            {
                navigationService.FreeAllViewResources();
                loadingView!.SetIsLoading(false, false);
            }
            else
            {
                loadingView!.SetIsLoading(true, false);
                _ = Task.Run(async () =>
                {
                    await LoadCooperationsAsync();
                });
            }
        }

        #endregion Fragment Implementation

        #region Private Methods

        /// <summary>
        /// Runs off the UI thread and fetches the tenant before the cooperations, because entry
        /// rows read Tenant. UI work is posted through View, so nothing runs once the view is gone.
        /// Only ServiceException is handled here.
        /// </summary>
        private async Task LoadCooperationsAsync()
        {
            try
            {
                viewModel.Tenant = await vodService.GetTenantAsync();
                viewModel.Cooperations = await vodService.GetCooperationsAsync();
                // Re-checking the flag after both awaits means that, when two loads overlap, the
                // one finishing second normally skips a repeated refresh.
                if (!viewModel.IsInitialized)
                {
                    viewModel.IsInitialized = true;
                    View?.Post(() =>
                    {
                        // The list is always refreshed. The loading view is only hidden here if the
                        // fragment is still resumed. The flag stays set, so the next OnResume takes
                        // the already-loaded path.
                        adapter?.NotifyChanged(viewModel.Cooperations.Count() > 0 ? (viewModel.Cooperations.Count() * 2 - 1) : 0);
                        if (IsResumed)
                        {
                            loadingView!.SetIsLoading(false, true);
                        }
                    });
                }
            }
            catch (ServiceException e)
            {
                // The alert appears only if the fragment is still resumed. Its callback posts
                // again and checks the resumed state once more before navigating up, because the
                // fragment may have paused while the alert was open.
                View?.Post(() =>
                {
                    if (IsResumed)
                    {
                        navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, e, () =>
                        {
                            View?.Post(() =>
                            {
                                if (IsResumed)
                                {
                                    NavHostFragment.FindNavController(this).NavigateUp();
                                }
                            });
                        });
                    }
                });
            }
        }

        #endregion Private Methods
    }
}
