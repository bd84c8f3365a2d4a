/*
 * Builds and drives the movie details screen. OnCreate resolves services and the view model, and
 * OnCreateView builds two toolbars, an error layout and a recycler list whose outer rows come from
 * the items list that LoadItems produces. LoadMovieDetailsAsync awaits the data read and then, on
 * the UI thread, either rebuilds items and the adapter or shows the service-unavailable layout;
 * the refresh button runs the same path again. StartMovie sets the isStartingMovie flag, may first
 * ask for a PIN, and then hands off to StartMovieAsync. The suggestions and downloads range
 * handlers post their list updates to the view and drop them when the fragment is not resumed.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Color = Android.Graphics.Color;
using Android.Gms.Cast.Framework;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.Navigation;
using Navigation = AndroidX.Navigation.Navigation;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.AppBar;
using Google.Android.Material.Button;
using Google.Android.Material.Dialog;
using Google.Android.Material.TextField;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Downloads;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Playback;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Android.Common.ViewModels.Details;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Videos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PrileFen.App.Android.Common.Fragments.Details
{
    public partial class MovieFragment : Fragment, IFragmentResultListener
    {
        private void SuggestionsRangeLoaded(object sender, PrileFen.App.Common.Services.Range e)
        {
            // Posting defers the update to the view's UI thread. When View is null, because no
            // view exists yet or it is gone, the update is dropped.
            View?.Post(() =>
            {
                // A fragment that is not resumed gets no adapter notifications, so a paused screen
                // is never updated from here.
                if (!IsResumed)
                {
                    return;
                }

                // Inner adapters are looked up by outer row position. IndexOf gives -1 when items
                // holds no Suggestions row, for example when the tenant lacks the feature. No
                // update is made when no inner adapter is registered for that position.
                var position = items.ToList().IndexOf(Item.Suggestions);
                if (innerAdapters.ContainsKey(position))
                {
                    // Passes the current suggestion count together with the loaded range, so the
                    // inner adapter can size itself and update the affected entries.
                    innerAdapters[position].NotifyChanged(viewModel.Movie.Suggestions.Count, e);
                }
            });
        }

        private void DownloadsRangeLoaded(object sender, PrileFen.App.Common.Services.Range range)
        {
            // Movie.Id is read below, so nothing can be matched until the view model is
            // initialized.
            if (!viewModel.IsInitialized)
            {
                return;
            }

            // Gives null when no download belongs to this movie, and the first match when several
            // do. It runs on the calling thread, before the post.
            viewModel.Download = downloadsService.Downloads.FirstOrDefault(d => d.ContentItemId == viewModel.Movie.Id);

            View?.Post(() =>
            {
                if (!IsResumed)
                {
                    return;
                }

                // An empty items list means the screen was never initialized and has no header to
                // refresh. With Header at index 0, the range is (0, 0), so only that one row is
                // rebound.
                if (items.Count() > 0)
                {
                    adapter.NotifyChanged(items.Count(), new PrileFen.App.Common.Services.Range(items.ToList().IndexOf(Item.Header), items.ToList().IndexOf(Item.Header)));
                }
            });
        }

        private void InitializeParticipant(RecyclerViewHolder viewHolder)
        {
            // Registers the views that BindParticipant later fetches by id. The subtitle is made
            // visible here, at creation, because every participant cell fills it.
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_monogram);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_subtitle).Visibility = ViewStates.Visible;
        }

        private void BindParticipant(RecyclerViewHolder viewHolder, int position)
        {
            // The position indexes Participants directly, because this binder serves the inner
            // participant list.
            var participant = viewModel.Movie.Participants.ElementAt(position);

            var width = GetAvatarItemWidth();
            var height = GetAvatarItemHeight();
            // Each cell's layout parameters are replaced with the fixed avatar size, so all
            // participant cells are the same size.
            viewHolder.ItemView.LayoutParameters = new RecyclerView.LayoutParams(width, height);

            var titleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
            var subtitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle);

            viewHolder.GetView<TextView>(Resource.Id.text_view_monogram).Text = participant.Person.Monogram;
            titleTextView.Text = participant.Person.Name;

            // A non-blank Description takes precedence. Otherwise the subtitle falls back to a
            // localized role text built from the participant's kind and the person's gender.
            if (!string.IsNullOrWhiteSpace(participant.Description))
            {
                subtitleTextView.Text = participant.Description;
            }
            else
            {
                subtitleTextView.Text = localizationService.GetParticipantKind(participant.Kind, participant.Person.Gender);
            }
        }

        private void ParticipantClicked(RecyclerViewHolder viewHolder)
        {
            // BindingAdapterPosition is the holder's position in the inner adapter it is bound to,
            // so it indexes Participants the same way BindParticipant does.
            var position = viewHolder.BindingAdapterPosition;

            var participant = viewModel.Movie.Participants.ElementAt(position);

            Bundle bundle = navigationService.GetBundle(participant.Person);

            // Navigation goes through the root nav host. TryNavigate is used rather than Navigate.
            Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_any_to_person, bundle);
        }

        private void InitializeFurtherLink(RecyclerViewHolder viewHolder)
        {
            // The title color is set once, when the holder is created, so binds only change the
            // text.
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title).SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
        }

        private void BindFurtherLink(RecyclerViewHolder viewHolder, int position)
        {
            var link = viewModel.Movie.FurtherLinks.ElementAt(position);

            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title).Text = link.Title;
        }

        private void FurtherLinkClicked(RecyclerViewHolder viewHolder)
        {
            var position = viewHolder.BindingAdapterPosition;

            var link = viewModel.Movie.FurtherLinks.ElementAt(position);

            // URL targets open in a Custom Tab whose toolbar uses the tenant highlight color. The
            // return keeps them out of in-app navigation.
            var urlTarget = link.Target as UrlTarget;
            if (urlTarget != null)
            {
                var customTabsParams = new AndroidX.Browser.CustomTabs.CustomTabColorSchemeParams.Builder()
                    .SetToolbarColor(viewModel.Tenant.HighlightColor.ToColor())
                    .Build();

                var customTabsIntent = new AndroidX.Browser.CustomTabs.CustomTabsIntent.Builder()
                    .SetDefaultColorSchemeParams(customTabsParams)
                    .Build();

                customTabsIntent.LaunchUrl(Activity, global::Android.Net.Uri.Parse(urlTarget.Url));

                return;
            }

            // Any other target goes through the navigation service, which supplies both the bundle
            // and the action id for that target kind.
            Bundle bundle = navigationService.GetBundle(link.Target, null);

            Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root).TryNavigate(navigationService.GetActionId(link.Target), bundle);
        }

        private void RefreshClicked(object sender, EventArgs e)
        {
            // The loading view is shown before the work starts. It is hidden again only in the UI
            // step of LoadMovieDetailsAsync, and only if the fragment is resumed then.
            loadingView.SetIsLoading(true);

            // The load runs on the thread pool, so the click handler returns at once. Results come
            // back through RunOnUiThread.
            Task.Run(async () =>
            {
                await LoadMovieDetailsAsync();
            });
        }

        /// <summary>
        /// The list order here is the row order of the adapter. Example: a movie with awards, no
        /// bonus videos or trailer, the Suggestions feature and participants gives Header, Awards,
        /// Suggestions, Participants, Footer at positions 0 to 4. An uninitialized view model gives
        /// an empty list and so an adapter with zero rows.
        /// </summary>
        private void LoadItems()
        {
            var items = new List<Item>();

            if (!viewModel.IsInitialized)
            {
                this.items = items;

                return;
            }

            items.Add(Item.Header);

            if (viewModel.Movie.Awards.Any())
            {
                items.Add(Item.Awards);
            }

            // The bonus row appears for bonus videos, or for a trailer that exists and is active.
            // Both trailer flags are read with .Value, so they must hold values once the view
            // model is initialized.
            if (viewModel.Movie.BonusVideos.Any() || (viewModel.Movie.HasTrailer.Value && viewModel.Movie.IsTrailerActive.Value))
            {
                items.Add(Item.BonusVideos);
            }

            if (viewModel.Tenant.Features.Contains(Feature.Suggestions))
            {
                items.Add(Item.Suggestions);
            }

            if (viewModel.Movie.Participants.Any())
            {
                items.Add(Item.Participants);
            }

            // When initialized, Header is always first and Footer always last.
            items.Add(Item.Footer);

            this.items = items;
        }

        private async Task LoadMovieDetailsAsync()
        {
            try
            {
                // Pairing the read with a 100 ms delay makes the load take at least 100 ms.
                // WhenAll rethrows a failure of ReadDataAsync only after both tasks finish.
                await Task.WhenAll(ReadDataAsync(), Task.Delay(100));
            }
            catch (Exception)
            {
                // The failure leaves the movie unloaded; the UI step below reads IsInitialized to
                // pick the error layout.
            }

            // View changes must happen on the UI thread. If the fragment is not resumed by then,
            // nothing is updated and the loading view stays as it is.
            Activity.RunOnUiThread(() =>
            {
                if (!IsResumed)
                {
                    return;
                }

                // Items are rebuilt before the adapter is created, so the row count given to the
                // new adapter matches the list.
                LoadItems();

                if (!viewModel.IsInitialized)
                {
                    // On failure the toolbar frame and both titles are hidden, so only the error
                    // layout with its refresh button is shown.
                    toolbarFrameLayout.Visibility = ViewStates.Gone;
                    toolbar.Title = null;
                    darkToolbar.Title = null;

                    serviceUnavailableLinearLayout.Visibility = ViewStates.Visible;

                    loadingView.SetIsLoading(false);
                }
                else
                {
                    // The toolbar frame is made visible only when there is a title. Otherwise its
                    // visibility is left unchanged.
                    if (viewModel.Movie?.Title != null)
                    {
                        toolbarFrameLayout.Visibility = ViewStates.Visible;
                    }

                    toolbar.Title = viewModel.Movie.Title;
                    darkToolbar.Title = viewModel.Movie.Title;
                    serviceUnavailableButton.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());

                    serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;

                    // A new adapter is created because the row count is passed at construction. It
                    // uses the same providers as the one in OnCreateView.
                    adapter = new RecyclerViewAdapter(items.Count())
                    {
                        ViewResourceProvider = (position) =>
                        {
                            return GetContentItemViewResource(position);
                        },
                        InitializationProvider = (viewHolder, viewResource) =>
                        {
                            InitializeContentItem(viewHolder, viewResource);
                        },
                        BindingProvider = (viewHolder, position) =>
                        {
                            BindContentItem(viewHolder, position);
                        },
                        UnbindingProvider = (viewHolder) =>
                        {
                            UnbindContentItem(viewHolder);
                        },
                    };

                    recyclerView.SetAdapter(adapter);

                    // Applies the toolbar colors and alpha for the current scroll offset now that
                    // IsInitialized is true, without waiting for a scroll event.
                    recyclerScrollListener.Handler();

                    loadingView.SetIsLoading(false);

                    // "Play" from a context menu opens this screen with a request to start
                    // playback; it is cleared before use so it runs once.
                    if (viewModel.AutoPlayFromStart)
                    {
                        viewModel.AutoPlayFromStart = false;
                        StartMovie(false);
                    }

                    // If both flags are set and no PIN is needed, this second call returns at the
                    // isStartingMovie check, because the first call already set it.
                    if (viewModel.AutoPlayFromLastPosition)
                    {
                        viewModel.AutoPlayFromLastPosition = false;
                        StartMovie(true);
                    }
                }
            });
        }

        private void StartMovie(bool? fromLastPosition = null)
        {
            // Guards against repeated starts while one is already under way, for example a double
            // tap or auto-play together with a tap.
            if (isStartingMovie)
            {
                return;
            }

            if (!viewModel.Movie.IsActive.Value)
            {
                return;
            }

            // Clear any earlier PIN so a value from a previous start is never reused. It is set
            // again from the PIN dialog.
            viewModel.Pin = null;

            if (viewModel.Movie.IsPinRequired.Value)
            {
                // Declared before the builder so the OK callback can capture it. It is assigned
                // after Show, because the dialog's content views exist only once it is shown.
                TextInputEditText textInputEditText = null;

                var dialog = new MaterialAlertDialogBuilder(Activity)
                    .SetTitle(localizationService.Get("Views:Dialog:PinRequired:Title"))
                    .SetMessage(localizationService.Get("Views:Dialog:PinRequired:Message"))
                    .SetView(Resource.Layout.view_pin)
                    .SetPositiveButton(localizationService.Get("Views:Dialog:PinRequired:OkButton"), (sender, e) =>
                    {
                        // The PIN is read when OK is clicked, not while it is being typed.
                        viewModel.Pin = ((TextView)textInputEditText).Text;

                        isStartingMovie = true;

                        // The header row is rebound right after the flag is set, so it reflects
                        // the starting state.
                        adapter.NotifyChanged(items.Count(), new PrileFen.App.Common.Services.Range(items.ToList().IndexOf(Item.Header), items.ToList().IndexOf(Item.Header)));

                        // A rejected PIN comes back from the address request, which shows the
                        // invalid-PIN dialog.
                        Task.Run(async () => await StartMovieAsync(fromLastPosition: fromLastPosition));
                    })
                    .SetNegativeButton(localizationService.Get("Views:Dialog:PinRequired:CancelButton"), (sender, e) => { })
                    .Show();

                // Dialog buttons exist only after Show, so they are styled here rather than on the
                // builder.
                dialog.GetButton((int)DialogButtonType.Positive).SetTextColor(viewModel.Tenant.HighlightColor.ToColor());

                dialog.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_pin).Hint = localizationService.Get("Views:Dialog:PinRequired:Placeholder");
                textInputEditText = dialog.FindViewById<TextInputEditText>(Resource.Id.text_input_edit_text_pin);

                // OK is enabled or disabled on each edit, depending on whether the text holds a
                // non-whitespace character.
                textInputEditText.TextChanged += (sender, e) =>
                {
                    dialog.GetButton((int)DialogButtonType.Positive).Enabled = !string.IsNullOrWhiteSpace(((TextView)textInputEditText).Text);
                };
            }
            else
            {
                // Without a PIN, the flag is set and playback is started at once on the thread
                // pool.
                isStartingMovie = true;

                adapter.NotifyChanged(items.Count(), new PrileFen.App.Common.Services.Range(items.ToList().IndexOf(Item.Header), items.ToList().IndexOf(Item.Header)));

                Task.Run(async () => await StartMovieAsync(fromLastPosition: fromLastPosition));
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Services are resolved once for each fragment instance and kept in fields that the
            // handlers above use.
            vodService = Android.Common.Services.FragmentExtensions.GetService<VodService>(this);
            localizationService = Android.Common.Services.FragmentExtensions.GetService<LocalizationService>(this);
            imagingService = Android.Common.Services.FragmentExtensions.GetService<ImagingService>(this);
            navigationService = Android.Common.Services.FragmentExtensions.GetService<NavigationService>(this);
            videoPlaybackService = Android.Common.Services.FragmentExtensions.GetService<VideoPlaybackService>(this);
            downloadsService = Android.Common.Services.FragmentExtensions.GetService<DownloadsService>(this);

            // The view model is resolved from the fragment arguments, which determine the movie it
            // holds.
            viewModel = Android.Common.Services.FragmentExtensions.GetViewModel<MovieViewModel>(this, Arguments);

            // Converted once from dp to pixels: at density 2, 20 dp gives 40 px of side padding
            // and 30 dp gives 60 px between rows.
            horizontalFragmentPadding = (int)DisplayMetricsExtensions.DpToPx(Resources.DisplayMetrics, 20d);
            verticalRowPadding = (int)DisplayMetricsExtensions.DpToPx(Resources.DisplayMetrics, 30d);

            // Fragment results posted under this instance's id plus "-SignedIn" reach this
            // fragment through IFragmentResultListener, with the fragment as lifecycle owner.
            Activity.SupportFragmentManager.SetFragmentResultListener(viewModel.InstanceId + "-SignedIn", this, this);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Items are built first so the initial adapter count matches. An already initialized
            // view model fills the list at once; otherwise the list starts empty.
            LoadItems();

            var root = inflater.Inflate(Resource.Layout.fragment_movie, container, false);

            toolbarFrameLayout = root.FindViewById<FrameLayout>(Resource.Id.frame_layout_toolbar);

            // Two toolbars share the frame. The scroll listener cross-fades between this one and
            // the dark one by switching their alpha.
            toolbar = root.FindViewById<MaterialToolbar>(Resource.Id.toolbar);
            toolbar.Title = viewModel.Movie?.Title;
            toolbar.SetNavigationIcon(Resource.Drawable.abc_ic_ab_back_material);
            toolbar.NavigationClick += CloseClicked;
            toolbar.InflateMenu(Resource.Menu.menu_movie);
            toolbar.SetBackgroundColor(Color.Transparent);
            toolbar.MenuItemClick += MenuItemClicked;
            // Each toolbar menu gets its own cast route button, so casting stays available
            // whichever toolbar is visible.
            CastButtonFactory.SetUpMediaRouteButton(Context, toolbar.Menu, Resource.Id.item_cast);

            darkToolbar = root.FindViewById<MaterialToolbar>(Resource.Id.toolbar_dark);
            darkToolbar.Title = viewModel.Movie?.Title;
            darkToolbar.SetNavigationIcon(Resource.Drawable.abc_ic_ab_back_material);
            darkToolbar.NavigationClick += CloseClicked;
            darkToolbar.InflateMenu(Resource.Menu.menu_movie_dark);
            darkToolbar.SetBackgroundColor(Color.Transparent);
            darkToolbar.MenuItemClick += MenuItemClicked;
            CastButtonFactory.SetUpMediaRouteButton(Context, darkToolbar.Menu, Resource.Id.item_cast);

            // The dark toolbar's icons always use the night text color, whatever the current
            // theme.
            darkToolbar.SetNavigationIconTint(this.GetColor(Resource.Color.text_primary_night));
            darkToolbar.Menu.FindItem(Resource.Id.item_share).SetTitle(localizationService.Get("Views:Main:ShareButton"));
            MenuItemCompat.SetIconTintList(darkToolbar.Menu.FindItem(Resource.Id.item_share), ColorStateList.ValueOf(this.GetColor(Resource.Color.text_primary_night)));

            loadingView = root.FindViewById<LoadingView>(Resource.Id.loading_view);
            // The progress indicator is delayed 1.5 seconds, so a fast load shows no spinner.
            loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5d);

            serviceUnavailableLinearLayout = root.FindViewById<LinearLayout>(Resource.Id.linear_layout_service_unavailable);
            serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;

            serviceUnavailableTextView = root.FindViewById<TextView>(Resource.Id.text_view_service_unavailable);
            serviceUnavailableTextView.Text = localizationService.Get("Views:Main:ServiceUnavailable:Title");

            serviceUnavailableButton = root.FindViewById<MaterialButton>(Resource.Id.button_service_unavailable);
            serviceUnavailableButton.Text = localizationService.Get("Views:Main:ServiceUnavailable:Button");
            serviceUnavailableButton.Click += RefreshClicked;

            recyclerView = root.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            recyclerView.HasFixedSize = true;
            // The fade factor is the scroll offset divided by 60 dp. At density 3, 60 dp is 180
            // px; an offset of 90 px gives a factor of 0.5, a background alpha of 127 and an
            // elevation of 2 dp (6 px). Because 0.5 is not greater than 0.5, the dark toolbar
            // stays shown.
            recyclerScrollListener = new RecyclerScrollListener(() =>
            {
                var primaryTextColor = this.GetColor(Resource.Color.text_primary);
                var backgroundColor = this.GetColor(Resource.Color.background);

                if (viewModel.IsInitialized)
                {
                    var offset = recyclerView.ComputeVerticalScrollOffset();

                    if (offset < DisplayMetricsExtensions.DpToPx(Resources.DisplayMetrics, 60d))
                    {
                        var factor = (1d * offset) / DisplayMetricsExtensions.DpToPx(Resources.DisplayMetrics, 60d);
                        toolbarFrameLayout.SetBackgroundColor(Color.Argb((int)(factor * 255), (int)backgroundColor.R, (int)backgroundColor.G, (int)backgroundColor.B));
                        toolbarFrameLayout.Elevation = (int)DisplayMetricsExtensions.DpToPx(Resources.DisplayMetrics, factor * 4);
                        toolbar.SetTitleTextColor(Color.Argb((int)(factor * 255), (int)primaryTextColor.R, (int)primaryTextColor.G, (int)primaryTextColor.B));
                        darkToolbar.SetTitleTextColor(Color.Argb((int)(factor * 255), (int)primaryTextColor.R, (int)primaryTextColor.G, (int)primaryTextColor.B));
                        // Past halfway the light toolbar takes over completely; there is no
                        // partial alpha mix between the two.
                        if (factor > 0.5)
                        {
                            toolbar.Alpha = 1;
                            darkToolbar.Alpha = 0;
                        }
                        else
                        {
                            toolbar.Alpha = 0;
                            darkToolbar.Alpha = 1;
                        }

                        return;
                    }
                }

                // Reached when the offset is 60 dp or more, or when the screen is not initialized.
                // The background is opaque, elevation is 4 dp and only the light toolbar is shown.
                toolbar.SetTitleTextColor(primaryTextColor);
                toolbar.Alpha = 1;
                darkToolbar.Alpha = 0;
                toolbarFrameLayout.SetBackgroundColor(backgroundColor);
                toolbarFrameLayout.Elevation = (int)DisplayMetricsExtensions.DpToPx(Resources.DisplayMetrics, 4);
            });
            recyclerView.AddOnScrollListener(recyclerScrollListener);

            // Prefetches one page ahead through PrefetchContentItems. ExecuteLoadingActions runs
            // when the scroll state handler fires.
            var layoutManager = new RecyclerLinearLayoutManager(Activity, RecyclerView.Vertical)
            {
                ItemPrefetchEnabled = true,
                PrefetchPageFactor = 1,
                PrefetchHandler = (positions) =>
                {
                    PrefetchContentItems(positions);
                },
                ScrollStateHandler = () =>
                {
                    ExecuteLoadingActions();
                }
            };
            recyclerView.SetLayoutManager(layoutManager);

            // This adapter is replaced once LoadMovieDetailsAsync succeeds, because its row count
            // is fixed at construction.
            adapter = new RecyclerViewAdapter(items.Count())
            {
                ViewResourceProvider = (position) =>
                {
                    return GetContentItemViewResource(position);
                },
                InitializationProvider = (viewHolder, viewResource) =>
                {
                    InitializeContentItem(viewHolder, viewResource);
                },
                BindingProvider = (viewHolder, position) =>
                {
                    BindContentItem(viewHolder, position);
                },
                UnbindingProvider = (viewHolder) =>
                {
                    UnbindContentItem(viewHolder);
                },
            };

            recyclerView.SetAdapter(adapter);

            // Removes the decoration at index 0 first, so repeated setup does not stack spacing.
            if (recyclerView.ItemDecorationCount > 0)
            {
                recyclerView.RemoveItemDecorationAt(0);
            }
            // Each row except the last gets verticalRowPadding below it. Example: with 5 rows,
            // rows 0 to 3 get the padding and row 4 gets 0. items.Count() is read at layout time,
            // so it follows later rebuilds of the list.
            recyclerView.AddItemDecoration(new SpaceItemDecoration
            {
                VerticalSpaceProvider = (position) => (position != items.Count() - 1) ? verticalRowPadding : 0,
            });

            // With no item animator, header rebinds through NotifyChanged redraw in place, without
            // the default change fade.
            recyclerView.SetItemAnimator(null);

            recyclerScrollListener.Handler();

            if (viewModel.IsInitialized)
            {
                serviceUnavailableButton.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
            }

            // The download event is subscribed here. Its handler checks IsInitialized and
            // IsResumed itself.
            downloadsService.Downloads.RangeLoaded += DownloadsRangeLoaded;

            return root;
        }
    }
}
