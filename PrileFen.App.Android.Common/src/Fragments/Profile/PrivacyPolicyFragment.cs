/*
 * Shows a privacy policy as a list of heading-and-content paragraphs separated by divider rows,
 * with data fetched from the VOD service. OnCreate resolves the services and the view model, and
 * OnCreateView builds the toolbar, loading view and recycler. The recycler's adapter calls back
 * into GetItemViewResource, InitializeItem and BindItem. OnResume either redraws from data already
 * in the view model or starts LoadPrivacyPolicyAsync on a background task, which fills the view
 * model and posts UI updates back to the view. OnDestroyView disposes and clears the view fields,
 * while the loaded data stays in the view model for a later view.
 */
using Android.Runtime;
using AndroidX.Fragment.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using Google.Android.Material.AppBar;
using Android.Text.Method;
using AndroidX.RecyclerView.Widget;
using PrileFen.App.Android.Common.ViewModels.Profile;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.Recycling;
using AndroidX.Navigation.Fragment;
using AndroidX.AppCompat.Widget;
using PrileFen.App.Common.Services;

namespace PrileFen.App.Android.Common.Fragments.Profile
{
    public class PrivacyPolicyFragment : Fragment
    {
        private VodService vodService = default!;
        private LocalizationService localizationService = default!;
        private NavigationService navigationService = default!;

        private MaterialToolbar toolbar = default!;
        private LoadingView loadingView = default!;
        private RecyclerView recyclerView = default!;
        private RecyclerViewAdapter adapter = default!;
        private PrivacyPolicyViewModel viewModel = default!;

        private void CloseClicked(object? sender, EventArgs e)
        {
            NavHostFragment.FindNavController(this).NavigateUp();
        }

        /// <summary>
        /// Even rows are paragraphs and odd rows are dividers, so N paragraphs give 2N-1 rows. For
        /// example, 3 paragraphs give paragraphs at rows 0, 2 and 4 and dividers at rows 1 and 3.
        /// </summary>
        private int GetItemViewResource(int position)
        {
            return position % 2 == 0 ? Resource.Layout.view_paragraph : Resource.Layout.view_list_item_divider;
        }

        /// <summary>
        /// Divider rows need no setup. Paragraph holders register both text views and make links in
        /// the content clickable, tinted with the tenant highlight color. This reads
        /// viewModel.Tenant, which is safe because the row count stays 0 until the tenant has been
        /// loaded.
        /// </summary>
        private void InitializeItem(RecyclerViewHolder viewHolder, int viewResource)
        {
            if (viewResource == Resource.Layout.view_paragraph)
            {
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_heading);
                var textView = viewHolder.RegisterView<TextView>(Resource.Id.text_view_content);

                textView.SetLinkTextColor(viewModel.Tenant.HighlightColor.ToColor());
                textView.MovementMethod = LinkMovementMethod.Instance;
            }
        }

        private void BindItem(RecyclerViewHolder viewHolder, int position)
        {
            if (position % 2 == 0)
            {
                var headingTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_heading);
                var contentTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_content);
                // Halving the row gives the paragraph index, so row 4 binds paragraph 2.
                var paragraph = viewModel.PrivacyPolicy.ElementAt(position / 2);

                headingTextView.Text = paragraph.Heading;
                // The content is converted to formatted text using the tenant domain.
                contentTextView.TextFormatted = paragraph.Content.ToTextFormatted(viewModel.Tenant.Domain);
            }
        }

        /// <summary>
        /// Runs on a thread-pool task, so all UI work goes through View.Post. Each posted action
        /// checks IsResumed, since the fragment may have paused or lost its view in the meantime.
        /// </summary>
        private async Task LoadPrivacyPolicyAsync()
        {
            try
            {
                // The tenant is loaded first because binding needs both the tenant and the policy.
                viewModel.Tenant = await vodService.GetTenantAsync();
                viewModel.PrivacyPolicy = await vodService.GetPrivacyPolicyAsync();

                if (!viewModel.IsInitialized)
                {
                    // The flag is set before the post. If the posted update is skipped because the
                    // fragment is not resumed, the next OnResume sees the flag and refreshes the
                    // rows itself.
                    viewModel.IsInitialized = true;
                    View?.Post(() =>
                    {
                        if (!IsResumed) return;

                        // Zero paragraphs give a count of 0 rather than -1.
                        adapter.NotifyChanged(viewModel.PrivacyPolicy.Count() > 0 ? viewModel.PrivacyPolicy.Count() * 2 - 1 : 0);
                        loadingView.SetIsLoading(false, true);
                    });
                }
            }
            catch (ServiceException e)
            {
                // Only ServiceException is handled here. The tint may be null if GetTenantAsync
                // itself failed, and dismissing the alert leaves the screen.
                View?.Post(() =>
                {
                    if (!IsResumed) return;
                    navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, e, () =>
                    {
                        View?.Post(() =>
                        {
                            if (!IsResumed) return;
                            NavHostFragment.FindNavController(this).NavigateUp();
                        });
                    });
                });
            }
        }

        public override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            vodService = this.GetService<VodService>();
            localizationService = this.GetService<LocalizationService>();
            navigationService = this.GetService<NavigationService>();
            viewModel = this.GetViewModel<PrivacyPolicyViewModel>();
        }

        public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_privacy_policy, container, false)!;

            toolbar = view.FindViewById<MaterialToolbar>(Resource.Id.toolbar)!;
            toolbar.Title = localizationService.Get("Views:PrivacyPolicy:TabHeader");
            toolbar.NavigationClick += CloseClicked;

            loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view)!;
            // The progress indicator waits 1.5 seconds before it appears.
            loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);

            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view)!;
            recyclerView.HasFixedSize = true;

            // A single-column grid with prefetch turned off.
            var layoutManager = new RecyclerGridLayoutManager(Activity!, 1) { ItemPrefetchEnabled = false };
            recyclerView.SetLayoutManager(layoutManager);

            // The initial count comes from data the view model already holds, so a view recreated
            // after loading shows the rows immediately.
            adapter = new RecyclerViewAdapter(viewModel.PrivacyPolicy.Count() > 0 ? viewModel.PrivacyPolicy.Count() * 2 - 1 : 0)
            {
                ViewResourceProvider = position => GetItemViewResource(position),
                InitializationProvider = (viewHolder, viewResource) => InitializeItem(viewHolder, viewResource),
                BindingProvider = (viewHolder, position) => BindItem(viewHolder, position)
            };
            recyclerView.SetAdapter(adapter);
            recyclerView.SetItemAnimator(null);

            return view;
        }

        public override void OnDestroyView()
        {
            // The layout manager and adapter are detached before the recycler is disposed. Each
            // field is nulled so that a repeated call skips it.
            if (recyclerView is not null)
            {
                recyclerView.GetLayoutManager()?.Dispose();
                recyclerView.SetLayoutManager(null);
                recyclerView.SetAdapter(null);
                recyclerView.Dispose();
                recyclerView = null!;
            }

            if (adapter is not null)
            {
                adapter.Dispose();
                adapter = null!;
            }

            if (loadingView is not null)
            {
                loadingView.Dispose();
                loadingView = null!;
            }

            if (toolbar is not null)
            {
                // The handler is removed before the toolbar is disposed, so no delegate is left
                // attached to a released view.
                toolbar.NavigationClick -= CloseClicked;
                toolbar.Dispose();
                toolbar = null!;
            }

            base.OnDestroyView();
            navigationService.FreeViewResources();
        }

        public override void OnResume()
        {
            base.OnResume();

            // An activity event is sent on every resume without being awaited, so its outcome does
            // not affect this screen.
            Task.Run(async () => await vodService.Events.SendActivityAsync());

            // Once data is loaded, a resume refreshes the row count and hides the loading view;
            // otherwise it shows it and starts the load in the background.
            if (viewModel.IsInitialized)
            {
                navigationService.FreeAllViewResources();
                adapter.NotifyChanged(viewModel.PrivacyPolicy.Count() > 0 ? viewModel.PrivacyPolicy.Count() * 2 - 1 : 0);
                loadingView.SetIsLoading(false);
            }
            else
            {
                loadingView.SetIsLoading(true);
                // Not awaited, so OnResume returns right away while the loading view stays shown.
                Task.Run(async () => await LoadPrivacyPolicyAsync());
            }
        }
    }
}
