/*
 * Shows an imprint page as a vertical RecyclerView of section headers, one-line texts and
 * dividers, built from tenant and imprint data held in a view model. OnResume either rebuilds the
 * rows straight from an already initialized view model or shows the loading view and starts
 * LoadImprintAsync on a background task. That task fetches the data, marks the view model
 * initialized and posts back to the view to build the rows and refresh the adapter. LoadItems
 * turns the imprint into an ordered list of row kinds, and the adapter resolves each position
 * against that list through GetItemViewResource, InitializeItem and BindItem, so the list must be
 * rebuilt before every NotifyChanged. A ServiceException while loading shows an alert whose
 * callback navigates back up.
 */
using Android.OS;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation.Fragment;
using AndroidX.RecyclerView.Widget;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Profile;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using Google.Android.Material.AppBar;

namespace PrileFen.App.Android.Common.Fragments.Profile
{
    public class ImprintFragment : Fragment
    {
        private VodService vodService;
        private LocalizationService localizationService;
        private NavigationService navigationService;
        private MaterialToolbar toolbar;
        private Views.LoadingView loadingView;
        private RecyclerView recyclerView;
        private RecyclerViewAdapter adapter;
        /// <summary>
        /// Holds Tenant, Imprint and IsInitialized outside the view; IsInitialized decides in
        /// OnResume whether data is fetched or the list is only rebuilt.
        /// </summary>
        private ImprintViewModel viewModel;
        /// <summary>
        /// Ordered row kinds, indexed by adapter position; Divider and SupportEmailAddress can
        /// occur several times, and the list stays empty until the view model is initialized.
        /// </summary>
        private IEnumerable<Item> items;

        /// <summary>
        /// Row kinds rather than data; the text for each kind is looked up from the view model at
        /// bind time.
        /// </summary>
        private enum Item
        {
            Divider,
            AddressHeader,
            Address,
            EmailAddress,
            Website,
            AdditionalInformation,
            SupportHeader,
            SupportEmailAddress,
            EditorHeader,
            EditorEmailAddress,
            PressHeader,
            PressEmailAddress,
            LicensingHeader,
            LicensingEmailAddress,
            LegalInformationHeader,
            LegalInformation,
            DisclaimerHeader,
            Disclaimer,
            TmdbAttribution
        }

        /// <summary>
        /// Toolbar navigation handler, subscribed in OnCreateView and removed again in
        /// OnDestroyView.
        /// </summary>
        private void CloseClicked(object sender, EventArgs e)
        {
            NavHostFragment.FindNavController(this).NavigateUp();
        }

        /// <summary>
        /// Maps a position to its layout through the row kind; TmdbAttribution deliberately shares
        /// the header layout, so BindItem must read text_view_header for it.
        /// </summary>
        private int GetItemViewResource(int position)
        {
            switch (items.ElementAt(position))
            {
                case Item.Divider: return Resource.Layout.view_list_item_divider;
                case Item.AddressHeader:
                case Item.SupportHeader:
                case Item.EditorHeader:
                case Item.PressHeader:
                case Item.LicensingHeader:
                case Item.LegalInformationHeader:
                case Item.DisclaimerHeader:
                case Item.TmdbAttribution:
                    return Resource.Layout.view_list_item_header;
                case Item.Address:
                case Item.EmailAddress:
                case Item.Website:
                case Item.AdditionalInformation:
                case Item.SupportEmailAddress:
                case Item.EditorEmailAddress:
                case Item.PressEmailAddress:
                case Item.LicensingEmailAddress:
                case Item.LegalInformation:
                case Item.Disclaimer:
                    return Resource.Layout.view_list_item_one_line;
                // Every declared row kind is matched above, so this is reached only for a value
                // outside the enum.
                default: throw new NotSupportedException("This kind of item is not supported.");
            }
        }

        /// <summary>
        /// Runs when a view holder is created for a layout and registers its text view so BindItem
        /// can fetch it with GetView; dividers register nothing.
        /// </summary>
        private void InitializeItem(RecyclerViewHolder viewHolder, int viewResource)
        {
            if (viewResource == Resource.Layout.view_list_item_header)
            {
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_header);
            }
            else if (viewResource == Resource.Layout.view_list_item_one_line)
            {
                // Rows are only created once items is non-empty, which LoadItems allows only after
                // IsInitialized, and that is set after Tenant is loaded, so Tenant is available
                // here.
                var textResource = viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
                textResource.SetLinkTextColor(viewModel.Tenant.HighlightColor.ToColor());
                // LinkMovementMethod makes the anchors built in BindItem tappable, and the link
                // color follows the tenant highlight color.
                textResource.MovementMethod = LinkMovementMethod.Instance;
            }
        }

        /// <summary>
        /// Holders are recycled between rows sharing a layout, so every case sets its max lines
        /// again; for example a header holder reused for TmdbAttribution must lose the one-line
        /// limit and get it back when reused for a plain header.
        /// </summary>
        private void BindItem(RecyclerViewHolder viewHolder, int position)
        {
            var item = items.ElementAt(position);
            switch (item)
            {
                case Item.AddressHeader:
                    var addressHeaderTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    addressHeaderTextView.SetMaxLines(1);
                    addressHeaderTextView.Text = localizationService.Get("Views:Imprint:AddressLabel");
                    break;
                case Item.Address:
                    var addressTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    addressTextView.SetMaxLines(int.MaxValue);
                    addressTextView.Text = viewModel.Imprint.Address;
                    break;
                case Item.EmailAddress:
                    var emailAddressTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    emailAddressTextView.SetMaxLines(1);
                    // The address is wrapped in a mailto anchor and turned into formatted text
                    // with the tenant domain so it shows as a link.
                    emailAddressTextView.TextFormatted = $@"<a href=""mailto:{viewModel.Imprint.EmailAddress}"">{viewModel.Imprint.EmailAddress}</a>".ToTextFormatted(viewModel.Tenant.Domain);
                    break;
                case Item.Website:
                    var websiteTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    websiteTextView.SetMaxLines(1);
                    websiteTextView.TextFormatted = $@"<a href=""https://{viewModel.Imprint.Website}"">{viewModel.Imprint.Website}</a>".ToTextFormatted(viewModel.Tenant.Domain);
                    break;
                case Item.AdditionalInformation:
                    var additionalInformationTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    additionalInformationTextView.SetMaxLines(int.MaxValue);
                    additionalInformationTextView.Text = viewModel.Imprint.AdditionalInformation;
                    break;
                case Item.SupportHeader:
                    var supportHeaderTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    supportHeaderTextView.SetMaxLines(1);
                    supportHeaderTextView.Text = localizationService.Get("Views:Imprint:SupportEmailAddressesLabel");
                    break;
                case Item.SupportEmailAddress:
                    // Offset of this row inside the support block: holder position minus the index
                    // of the first support row. With the address block at 0–3 and a divider at 4,
                    // SupportHeader sits at 5 and the first support row at 6, so a holder at
                    // position 8 picks the third address. This relies on LoadItems adding the
                    // support rows contiguously.
                    var supportEmailAddressIndex = viewHolder.BindingAdapterPosition - items.ToList().IndexOf(Item.SupportEmailAddress);
                    var supportEmailAddressTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    supportEmailAddressTextView.SetMaxLines(1);
                    supportEmailAddressTextView.TextFormatted = $@"<a href=""mailto:{viewModel.Imprint.SupportEmailAddresses.ElementAt(supportEmailAddressIndex)}"">{viewModel.Imprint.SupportEmailAddresses.ElementAt(supportEmailAddressIndex)}</a>".ToTextFormatted(viewModel.Tenant.Domain);
                    break;
                case Item.EditorHeader:
                    var editorHeaderTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    editorHeaderTextView.SetMaxLines(1);
                    editorHeaderTextView.Text = localizationService.Get("Views:Imprint:EditorEmailAddressLabel");
                    break;
                case Item.EditorEmailAddress:
                    var editorEmailAddressTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    editorEmailAddressTextView.SetMaxLines(1);
                    editorEmailAddressTextView.TextFormatted = $@"<a href=""mailto:{viewModel.Imprint.EditorEmailAddress}"">{viewModel.Imprint.EditorEmailAddress}</a>".ToTextFormatted(viewModel.Tenant.Domain);
                    break;
                case Item.PressHeader:
                    var pressHeaderTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    pressHeaderTextView.SetMaxLines(1);
                    pressHeaderTextView.Text = localizationService.Get("Views:Imprint:PressEmailAddressLabel");
                    break;
                case Item.PressEmailAddress:
                    var pressEmailAddressTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    pressEmailAddressTextView.SetMaxLines(1);
                    pressEmailAddressTextView.TextFormatted = $@"<a href=""mailto:{viewModel.Imprint.PressEmailAddress}"">{viewModel.Imprint.PressEmailAddress}</a>".ToTextFormatted(viewModel.Tenant.Domain);
                    break;
                case Item.LicensingHeader:
                    var licensingHeaderTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    licensingHeaderTextView.SetMaxLines(1);
                    licensingHeaderTextView.Text = localizationService.Get("Views:Imprint:LicensingEmailAddressLabel");
                    break;
                case Item.LicensingEmailAddress:
                    var licensingEmailAddressTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    licensingEmailAddressTextView.SetMaxLines(1);
                    licensingEmailAddressTextView.TextFormatted = $@"<a href=""mailto:{viewModel.Imprint.LicensingEmailAddress}"">{viewModel.Imprint.LicensingEmailAddress}</a>".ToTextFormatted(viewModel.Tenant.Domain);
                    break;
                case Item.LegalInformationHeader:
                    var legalInformationHeaderTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    legalInformationHeaderTextView.SetMaxLines(1);
                    legalInformationHeaderTextView.Text = localizationService.Get("Views:Imprint:LegalInformationLabel");
                    break;
                case Item.LegalInformation:
                    var legalInformationTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    legalInformationTextView.SetMaxLines(int.MaxValue);
                    legalInformationTextView.Text = viewModel.Imprint.LegalInformation;
                    break;
                case Item.DisclaimerHeader:
                    var disclaimerHeaderTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    disclaimerHeaderTextView.SetMaxLines(1);
                    disclaimerHeaderTextView.Text = localizationService.Get("Views:Imprint:DisclaimerLabel");
                    break;
                case Item.Disclaimer:
                    var disclaimerTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    disclaimerTextView.SetMaxLines(int.MaxValue);
                    // Converted as formatted text rather than set as plain text, so markup in the
                    // disclaimer renders and its links work.
                    disclaimerTextView.TextFormatted = viewModel.Imprint.Disclaimer.ToTextFormatted(viewModel.Tenant.Domain);
                    break;
                case Item.TmdbAttribution:
                    // Uses the header text view because GetItemViewResource gives this kind the
                    // header layout, with no line limit.
                    var tmdbAttributionTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    tmdbAttributionTextView.SetMaxLines(int.MaxValue);
                    tmdbAttributionTextView.Text = localizationService.Get("Views:Imprint:TmdbAttributionLabel");
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the row list from the view model. Before initialization it stores an empty list
        /// so the adapter shows nothing. Otherwise the order is fixed: address block, support
        /// header with one row per support address, optional editor, press, licensing and legal
        /// blocks each closed by a divider, then the disclaimer and an optional attribution. With
        /// two support addresses and no optional fields this yields 11 rows.
        /// </summary>
        private void LoadItems()
        {
            // Local list shadows the field; the field is replaced only once the list is complete.
            var items = new List<Item>();
            if (!viewModel.IsInitialized)
            {
                this.items = items;
                return;
            }
            items.Add(Item.AddressHeader);
            items.Add(Item.Address);
            items.Add(Item.EmailAddress);
            items.Add(Item.Website);
            // Optional text fields are skipped when null, empty or whitespace, here and in the
            // blocks below.
            if (!string.IsNullOrWhiteSpace(viewModel.Imprint.AdditionalInformation))
            {
                items.Add(Item.AdditionalInformation);
            }
            items.Add(Item.Divider);
            // The support header is always added, even when there are no support addresses.
            items.Add(Item.SupportHeader);
            // Each support address becomes the same row kind; BindItem finds the actual address
            // from the row's offset in this run.
            items.AddRange(viewModel.Imprint.SupportEmailAddresses.Select(x => Item.SupportEmailAddress));
            items.Add(Item.Divider);
            if (!string.IsNullOrWhiteSpace(viewModel.Imprint.EditorEmailAddress))
            {
                items.Add(Item.EditorHeader);
                items.Add(Item.EditorEmailAddress);
                items.Add(Item.Divider);
            }
            if (!string.IsNullOrWhiteSpace(viewModel.Imprint.PressEmailAddress))
            {
                items.Add(Item.PressHeader);
                items.Add(Item.PressEmailAddress);
                items.Add(Item.Divider);
            }
            if (!string.IsNullOrWhiteSpace(viewModel.Imprint.LicensingEmailAddress))
            {
                items.Add(Item.LicensingHeader);
                items.Add(Item.LicensingEmailAddress);
                items.Add(Item.Divider);
            }
            if (!string.IsNullOrWhiteSpace(viewModel.Imprint.LegalInformation))
            {
                items.Add(Item.LegalInformationHeader);
                items.Add(Item.LegalInformation);
                items.Add(Item.Divider);
            }
            items.Add(Item.DisclaimerHeader);
            items.Add(Item.Disclaimer);
            if (viewModel.Imprint.TmdbAttribution)
            {
                items.Add(Item.TmdbAttribution);
            }
            this.items = items;
        }

        /// <summary>
        /// Runs on a thread-pool task started by OnResume. Tenant is fetched before imprint, and
        /// both are stored on the view model before any UI work. All view work is posted to the
        /// fragment's view so it runs on the UI thread, and View?. drops it if the view is already
        /// gone.
        /// </summary>
        private async Task LoadImprintAsync()
        {
            try
            {
                viewModel.Tenant = await vodService.GetTenantAsync();
                viewModel.Imprint = await vodService.GetImprintAsync();
                // IsInitialized is set before posting, so if the fragment is no longer resumed
                // when the posted action runs, the next OnResume sees it and builds the list
                // without fetching again.
                if (!viewModel.IsInitialized)
                {
                    viewModel.IsInitialized = true;
                    void action()
                    {
                        // A fragment that is paused or stopped by the time the post runs does not
                        // touch its views; OnResume takes over later.
                        if (!IsResumed)
                        {
                            return;
                        }
                        // Items must be rebuilt before NotifyChanged, which is given the new row
                        // count.
                        LoadItems();
                        adapter.NotifyChanged(items.Count());
                        loadingView.SetIsLoading(false, true);
                    }
                    View?.Post(action);
                }
            }
            catch (ServiceException e)
            {
                void action()
                {
                    if (!IsResumed)
                    {
                        return;
                    }
                    // Tenant may still be null when GetTenantAsync itself failed, hence the
                    // null-conditional highlight color.
                    navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, e, new Action(() =>
                    {
                        // The alert callback posts again and re-checks IsResumed before navigating
                        // up, since the fragment may have left the resumed state while the alert
                        // was shown.
                        void action()
                        {
                            if (!IsResumed)
                            {
                                return;
                            }
                            NavHostFragment.FindNavController(this).NavigateUp();
                        }
                        View?.Post(action);
                    }));
                }
                View?.Post(action);
            }
        }

        /// <summary>
        /// Resolves services and the view model once per fragment instance, before OnCreateView and
        /// OnResume use them.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            vodService = this.GetService<VodService>();
            localizationService = this.GetService<LocalizationService>();
            navigationService = this.GetService<NavigationService>();
            viewModel = this.GetViewModel<ImprintViewModel>();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Called before the adapter is created so its initial count matches: zero on first
            // display, the full list when the view is recreated after initialization.
            LoadItems();
            var view = inflater.Inflate(Resource.Layout.fragment_imprint, container, false);
            loadingView = view.FindViewById<Views.LoadingView>(Resource.Id.loading_view);
            // The progress indicator only appears after 1.5 seconds of loading.
            loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5d);
            toolbar = view.FindViewById<MaterialToolbar>(Resource.Id.toolbar);
            toolbar.Title = localizationService.Get("Views:Imprint:TabHeader");
            toolbar.NavigationClick += CloseClicked;
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            recyclerView.HasFixedSize = true;
            // Prefetch is off, so holders are created and bound only for rows about to be shown.
            var layoutManager = new RecyclerLinearLayoutManager(Activity, RecyclerLinearLayoutManager.Vertical)
            {
                ItemPrefetchEnabled = false
            };
            recyclerView.SetLayoutManager(layoutManager);
            // The adapter holds just a count and calls back into this fragment for layout,
            // initialization and binding by position.
            adapter = new RecyclerViewAdapter(items.Count())
            {
                ViewResourceProvider = position => GetItemViewResource(position),
                InitializationProvider = (viewHolder, viewResource) => InitializeItem(viewHolder, viewResource),
                BindingProvider = (viewHolder, position) => BindItem(viewHolder, position)
            };
            recyclerView.SetAdapter(adapter);
            // Without an item animator, NotifyChanged redraws rows in place with no change
            // animations.
            recyclerView.SetItemAnimator(null);
            return view;
        }

        /// <summary>
        /// Tears down views in dependency order: layout manager and adapter are detached from the
        /// RecyclerView before it is disposed, and the click handler is removed before the toolbar
        /// is disposed. Fields are nulled so a later view creation starts fresh.
        /// </summary>
        public override void OnDestroyView()
        {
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
            if (toolbar != null)
            {
                toolbar.NavigationClick -= CloseClicked;
                toolbar.Dispose();
                toolbar = null;
            }
            if (loadingView != null)
            {
                loadingView.Dispose();
                loadingView = null;
            }
            base.OnDestroyView();
            // Runs after base.OnDestroyView, once this fragment's own views are released.
            navigationService.FreeViewResources();
        }

        public override void OnResume()
        {
            base.OnResume();
            // The activity event is sent in the background and not awaited, so OnResume does not
            // wait on it.
            _ = Task.Run(async () =>
            {
                await vodService.Events.SendActivityAsync();
            });
            // Once initialized, the cached view model is reused on every resume and the imprint is
            // not fetched again.
            if (viewModel.IsInitialized)
            {
                navigationService.FreeAllViewResources();
                LoadItems();
                adapter.NotifyChanged(items.Count());
                loadingView.SetIsLoading(false, false);
            }
            else
            {
                // Shows the loading state at once; LoadImprintAsync later clears it from the UI
                // thread.
                loadingView.SetIsLoading(true, false);
                _ = Task.Run(async () =>
                {
                    await LoadImprintAsync();
                });
            }
        }
    }
}
