/*
 * Handles the episode detail screen's list behaviour: binding, clicking and long-clicking
 * suggestion, participant and further-link rows, reacting to suggestion and download range loads,
 * building the ordered section list, starting playback with an optional PIN prompt, and switching
 * to the next episode when credits start. Section positions come from the items list built by
 * LoadItems, so adapters are updated by looking up an Item's index in that list. Background work
 * runs through Task.Run and returns to the UI through View.Post, which checks IsResumed before
 * touching adapters. OnCreate resolves the services and view model that every other handler here
 * relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.Browser.CustomTabs;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using AndroidX.Navigation;
using Navigation = AndroidX.Navigation.Navigation;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.BottomSheet;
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
using PrileFen.App.Android.Common.ViewModels.Details;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Seasons;
using PrileFen.App.Common.Services.Vod.Series;
using PrileFen.App.Common.Services.Vod.Videos;

namespace PrileFen.App.Android.Common.Fragments.Details;

public partial class EpisodeFragment : AndroidX.Fragment.App.Fragment, IFragmentResultListener, IActivityResultCallback
{
    /// <summary>
    /// Releases the image that the imaging service loaded into a recycled suggestion row, tied to
    /// this fragment.
    /// </summary>
    private void UnbindSuggestion(RecyclerViewHolder viewHolder)
    {
        var imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);

        imagingService.UnloadImage(this, imageView);
    }

    /// <summary>
    /// The row's BindingAdapterPosition indexes straight into the episode's Suggestions, and a null
    /// entry ends the click without navigating.
    /// </summary>
    private void SuggestionClicked(RecyclerViewHolder viewHolder)
    {
        var position = viewHolder.BindingAdapterPosition;
        var episode = (Episode)viewModel.Episode;
        var suggestion = episode.Suggestions[position];

        if (suggestion == null)
        {
            return;
        }

        // Navigation uses the root nav host found on the activity, and the action id and bundle
        // both come from the navigation service for this suggestion.
        var navController = Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root);

        navController.TryNavigate(navigationService.GetActionId(suggestion), navigationService.GetBundle(suggestion));
    }

    /// <summary>
    /// Returns false, so the long click is not consumed, when the entry is null or a watchlist
    /// change is already pending on it. A second change therefore cannot start while the first is
    /// still flagged.
    /// </summary>
    private bool SuggestionLongClicked(RecyclerViewHolder viewHolder)
    {
        var position = viewHolder.BindingAdapterPosition;
        var suggestion = ((Episode)viewModel.Episode).Suggestions[position];

        if (suggestion == null)
        {
            return false;
        }
        else if (suggestion.IsChangingState.HasValue && suggestion.IsChangingState.Value)
        {
            return false;
        }

        var dialog = new BottomSheetDialog(Context);

        dialog.Behavior.State = BottomSheetBehavior.StateExpanded;

        // Rows are made visible one by one below, depending on the item; a row not touched here
        // keeps whatever visibility the layout gives it.
        var view = LayoutInflater.Inflate(Resource.Layout.view_context_bottom_sheet, null);
        var linearLayoutPlay = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_play);

        // Play is offered only for these content types. It navigates to the same destination as
        // Show details but passes true to GetBundle.
        if (suggestion is Movie || suggestion is Series || suggestion is Season || suggestion is Episode)
        {
            linearLayoutPlay.Visibility = ViewStates.Visible;

            linearLayoutPlay.Click += delegate
            {
                dialog.Dismiss();

                var navController = Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root);

                navController.TryNavigate(navigationService.GetActionId(suggestion), navigationService.GetBundle(suggestion, true));
            };

            var textViewPlay = view.FindViewById<TextView>(Resource.Id.text_view_play);

            textViewPlay.Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:PlayButton");
        }

        var linearLayoutShowDetails = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_show_details);
        linearLayoutShowDetails.Visibility = ViewStates.Visible;

        linearLayoutShowDetails.Click += delegate
        {
            dialog.Dismiss();

            var navController = Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root);

            navController.TryNavigate(navigationService.GetActionId(suggestion), navigationService.GetBundle(suggestion));
        };

        var textViewShowDetails = view.FindViewById<TextView>(Resource.Id.text_view_show_details);

        textViewShowDetails.Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:ShowDetailsButton");

        // CanChangeWatchlistState and IsOnWatchlist are read with .Value, so they must hold values
        // here. Exactly one of the add and remove rows becomes visible, chosen by IsOnWatchlist.
        if (suggestion.CanChangeWatchlistState.Value)
        {
            var linearLayoutAddToWatchlist = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_add_to_watchlist);

            if (!suggestion.IsOnWatchlist.Value)
            {
                linearLayoutAddToWatchlist.Visibility = ViewStates.Visible;

                linearLayoutAddToWatchlist.Click += delegate
                {
                    dialog.Dismiss();

                    // The flag is set before the row refresh, so the redrawn row sees the pending
                    // state, and later long clicks on this item return false while it stays true.
                    suggestion.IsChangingState = true;

                    var suggestionIndex = ((Episode)viewModel.Episode).Suggestions.IndexOf(suggestion);

                    // Only this suggestion's row is refreshed. The Suggestions section's inner
                    // adapter is keyed by that section's position in items, and the range covers
                    // one index. Example: with items Header, Episodes, Suggestions, Footer the key
                    // is 2, and a suggestion at index 5 gives Range(5, 5).
                    innerAdapters[items.ToList().IndexOf(Item.Suggestions)].NotifyChanged(((Episode)viewModel.Episode).Suggestions.Count, new PrileFen.App.Common.Services.Range(suggestionIndex, suggestionIndex));

                    // The watchlist request runs off the UI thread; its outcome is handled inside
                    // AddToWatchlist, not here.
                    Task.Run(async () =>
                    {
                        await AddToWatchlist(suggestion);
                    });
                };

                var textViewAddToWatchlist = view.FindViewById<TextView>(Resource.Id.text_view_add_to_watchlist);

                textViewAddToWatchlist.Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:AddToWatchlistButton");
            }

            var linearLayoutRemoveFromWatchlist = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_remove_from_watchlist);

            if (suggestion.IsOnWatchlist.Value)
            {
                linearLayoutRemoveFromWatchlist.Visibility = ViewStates.Visible;

                linearLayoutRemoveFromWatchlist.Click += delegate
                {
                    dialog.Dismiss();

                    // Uses the same pending flag and single-row refresh as the add path, then runs
                    // the removal off the UI thread.
                    suggestion.IsChangingState = true;

                    var suggestionIndex = ((Episode)viewModel.Episode).Suggestions.IndexOf(suggestion);

                    innerAdapters[items.ToList().IndexOf(Item.Suggestions)].NotifyChanged(((Episode)viewModel.Episode).Suggestions.Count, new PrileFen.App.Common.Services.Range(suggestionIndex, suggestionIndex));

                    Task.Run(async () =>
                    {
                        await RemoveFromWatchlist(suggestion);
                    });
                };

                var textViewRemoveFromWatchlist = view.FindViewById<TextView>(Resource.Id.text_view_remove_from_watchlist);

                textViewRemoveFromWatchlist.Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:RemoveFromWatchlistButton");
            }
        }

        // The content is set after every click handler is wired. Each handler captures this dialog
        // and suggestion, so a sheet always acts on the item it was opened for.
        dialog.SetContentView(view);

        dialog.Show();

        return true;
    }

    /// <summary>
    /// Posting to the view's queue runs the adapter update on the UI thread. The update is dropped
    /// when the view is null or the fragment is not resumed.
    /// </summary>
    private void SuggestionsRangeLoaded(object sender, PrileFen.App.Common.Services.Range e)
    {
        View?.Post(() =>
        {
            if (!IsResumed)
            {
                return;
            }

            var index = items.ToList().IndexOf(Item.Suggestions);

            // ContainsKey guards against no inner adapter being registered yet at the Suggestions
            // section's index.
            if (innerAdapters.ContainsKey(index))
            {
                innerAdapters[index].NotifyChanged(((Episode)viewModel.Episode).Suggestions.Count, e);
            }
        });
    }

    /// <summary>
    /// Returns early before initialization, because Episode can be null then (HasStartedCredits
    /// clears it). Otherwise it refreshes this episode's download entry and redraws only the header
    /// row.
    /// </summary>
    private void DownloadsRangeLoaded(object sender, PrileFen.App.Common.Services.Range range)
    {
        if (!viewModel.IsInitialized)
        {
            return;
        }

        // FirstOrDefault leaves Download null when this episode has no download.
        viewModel.Download = downloadsService.Downloads.FirstOrDefault(d => d.ContentItemId == viewModel.Episode.Id);

        View?.Post(() =>
        {
            if (!IsResumed)
            {
                return;
            }

            // items is empty while uninitialized, and IndexOf would then give -1 for the header,
            // so the notify is skipped.
            if (items.Count() > 0)
            {
                var headerIndex = items.ToList().IndexOf(Item.Header);

                adapter.NotifyChanged(items.Count(), new PrileFen.App.Common.Services.Range(headerIndex, headerIndex));
            }
        });
    }

    /// <summary>
    /// Registers the views that BindParticipant later fetches with GetView, and makes the subtitle
    /// visible.
    /// </summary>
    private void InitializeParticipant(RecyclerViewHolder viewHolder)
    {
        viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
        viewHolder.RegisterView<TextView>(Resource.Id.text_view_monogram);

        var textViewDescription = viewHolder.RegisterView<TextView>(Resource.Id.text_view_subtitle);
        textViewDescription.Visibility = ViewStates.Visible;
    }

    /// <summary>
    /// Sizes the row to the avatar dimensions, then fills in the monogram, name and subtitle. The
    /// subtitle uses the participant's own description and falls back to a localized label from the
    /// participant kind and the person's gender when that description is null or whitespace.
    /// </summary>
    private void BindParticipant(RecyclerViewHolder viewHolder, int position)
    {
        var episode = (Episode)viewModel.Episode;
        var participant = episode.Participants.ElementAt(position);
        var itemWidth = GetAvatarItemWidth();
        var itemHeight = GetAvatarItemHeight();
        viewHolder.ItemView.LayoutParameters = new RecyclerView.LayoutParams(itemWidth, itemHeight);

        var textViewName = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
        var textViewDescription = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle);
        var textViewMonogram = viewHolder.GetView<TextView>(Resource.Id.text_view_monogram);
        textViewMonogram.Text = participant.Person.Monogram;

        textViewName.Text = participant.Person.Name;

        if (!string.IsNullOrWhiteSpace(participant.Description))
        {
            textViewDescription.Text = participant.Description;
        }
        else
        {
            textViewDescription.Text = localizationService.GetParticipantKind(participant.Kind, participant.Person.Gender);
        }
    }

    /// <summary>
    /// Participants always open the person screen through a fixed action id, unlike suggestions,
    /// whose action id depends on the item.
    /// </summary>
    private void ParticipantClicked(RecyclerViewHolder viewHolder)
    {
        var position = viewHolder.BindingAdapterPosition;
        var episode = (Episode)viewModel.Episode;
        var participant = episode.Participants.ElementAt(position);
        var navController = Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root);

        navController.TryNavigate(Resource.Id.action_any_to_person, navigationService.GetBundle(participant.Person));
    }

    /// <summary>
    /// The title is colored with the tenant highlight color once, at holder creation; binding then
    /// only sets the text.
    /// </summary>
    private void InitializeFurtherLink(RecyclerViewHolder viewHolder)
    {
        var textView = viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);

        textView.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
    }

    private void BindFurtherLink(RecyclerViewHolder viewHolder, int position)
    {
        var episode = (Episode)viewModel.Episode;
        var furtherLink = episode.FurtherLinks.ElementAt(position);
        var textView = viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);

        textView.Text = furtherLink.Title;
    }

    /// <summary>
    /// URL targets open in a Custom Tab whose toolbar uses the tenant highlight color. Any other
    /// target goes to the navigation service for an in-app destination, with null as the second
    /// bundle argument.
    /// </summary>
    private void FurtherLinkClicked(RecyclerViewHolder viewHolder)
    {
        var episode = (Episode)viewModel.Episode;
        var furtherLink = episode.FurtherLinks.ElementAt(viewHolder.BindingAdapterPosition);

        if (furtherLink.Target is UrlTarget urlTarget)
        {
            var color = viewModel.Tenant.HighlightColor.ToColor();
            var colorSchemeParams = new CustomTabColorSchemeParams.Builder().SetToolbarColor((int)color).Build();
            var customTabsIntentBuilder = new CustomTabsIntent.Builder();

            customTabsIntentBuilder.SetDefaultColorSchemeParams(colorSchemeParams);
            var customTabsIntent = customTabsIntentBuilder.Build();

            customTabsIntent.LaunchUrl(Activity, global::Android.Net.Uri.Parse(urlTarget.Url));
        }
        else
        {
            var navController = Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root);

            navController.TryNavigate(navigationService.GetActionId(furtherLink.Target), navigationService.GetBundle(furtherLink.Target, null));
        }
    }

    /// <summary>
    /// Shows the loading state with true, false, then reloads the episode details off the UI
    /// thread.
    /// </summary>
    private void RefreshClicked(object sender, EventArgs e)
    {
        loadingView.SetIsLoading(true, false);

        Task.Run(async () =>
        {
            await LoadEpisodeDetailsAsync();
        });
    }

    /// <summary>
    /// Asks for the next episode of the series when credits start, and nothing changes if there is
    /// none. Otherwise the view model is pointed at the next episode id with the old episode state
    /// cleared, the player is offered the next item, and the screen reloads.
    /// </summary>
    private void HasStartedCredits(object sender, EventArgs e)
    {
        Task.Run(async () =>
        {
            var videoLoaded = await vodService.Videos.GetNextEpisodeBySeriesAsync(viewModel.Episode.Season.Series.Id, viewModel.Episode.Id);

            if (videoLoaded == null)
            {
                return;
            }

            // IsInitialized goes false together with Episode becoming null, so
            // DownloadsRangeLoaded and LoadItems treat the screen as empty until the new details
            // load.
            viewModel.IsInitialized = false;
            viewModel.Download = null;
            viewModel.Episode = null;
            viewModel.SeriesIdOrUriId = null;
            viewModel.SeasonIdOrUriId = null;
            viewModel.EpisodeIdOrUriId = videoLoaded.Id;
            // A fresh dictionary discards the inner list layout states saved for the previous
            // episode's sections.
            viewModel.SavedInnerLayoutManagerStates = new Dictionary<int, IParcelable>();
            viewModel.IsOnWatchlist = false;
            viewModel.HasRentalStarted = null;

            videoPlaybackService.NotifyNextItemAvailable(localizationService.Get("Views:Playback:NextEpisodeButton"), localizationService.Get("Views:Playback:AcceptAutoPlayProposalButton"));

            View?.Post(() =>
            {
                if (!IsResumed)
                {
                    return;
                }

                // LoadItems now yields an empty list because IsInitialized is false, so the notify
                // clears every section before the reload.
                loadingView.SetIsLoading(true, true);

                LoadItems();

                adapter.NotifyChanged(items.Count());

                Task.Run(async () =>
                {
                    await LoadEpisodeDetailsAsync();
                });
            });
        });
    }

    /// <summary>
    /// An uninitialized view model gives an empty list. Otherwise Header, Episodes and Footer are
    /// always present, and the other sections depend on content or a tenant feature. Example: no
    /// awards, no bonus videos with an inactive trailer, a tenant with Suggestions and one
    /// participant give Header, Episodes, Suggestions, Participants, Footer.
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
        items.Add(Item.Episodes);

        if (viewModel.Episode.Season.Series.Awards.Any())
        {
            items.Add(Item.Awards);
        }

        // HasTrailer and IsTrailerActive are read only when there are no bonus videos, and then
        // they must hold values.
        if (viewModel.SelectedSeason.BonusVideos.Any() || (viewModel.SelectedSeason.HasTrailer.Value && viewModel.SelectedSeason.IsTrailerActive.Value))
        {
            items.Add(Item.BonusVideos);
        }

        if (viewModel.Tenant.Features.Contains(Feature.Suggestions))
        {
            items.Add(Item.Suggestions);
        }

        if (((Episode)viewModel.Episode).Participants.Any())
        {
            items.Add(Item.Participants);
        }

        items.Add(Item.Footer);

        // The field is assigned only once the list is complete, so readers never see a half-built
        // list.
        this.items = items;
    }

    /// <summary>
    /// Does nothing while a start is in progress or when the episode is inactive. When a PIN is
    /// required it returns after showing the dialog, and the start happens only when OK is pressed.
    /// </summary>
    private void StartEpisode(bool? fromLastPosition)
    {
        if (isStartingEpisode)
        {
            return;
        }

        if (!viewModel.Episode.IsActive.Value)
        {
            return;
        }

        // Clears any PIN from an earlier attempt, so a start without a PIN sends none.
        viewModel.Pin = null;

        if (viewModel.Episode.IsPinRequired.Value)
        {
            // Declared before the builder so the OK handler's closure can read the field that is
            // assigned after Show.
            TextInputEditText textInputEditText = null;

            var dialog = new MaterialAlertDialogBuilder(Activity)
                .SetTitle(localizationService.Get("Views:Dialog:PinRequired:Title"))
                .SetMessage(localizationService.Get("Views:Dialog:PinRequired:Message"))
                .SetView(Resource.Layout.view_pin)
                .SetPositiveButton(localizationService.Get("Views:Dialog:PinRequired:OkButton"), (s, e) =>
                {
                    viewModel.Pin = ((TextView)textInputEditText).Text;

                    isStartingEpisode = true;

                    var headerIndex = items.ToList().IndexOf(Item.Header);

                    adapter.NotifyChanged(items.Count(), new PrileFen.App.Common.Services.Range(headerIndex, headerIndex));

                    Task.Run(async () =>
                    {
                        await StartEpisodeAsync(fromLastPosition: fromLastPosition);
                    });

                    return;
                })
                .SetNegativeButton(localizationService.Get("Views:Dialog:PinRequired:CancelButton"), (s, e) =>
                {
                    return;
                })
                .Show();

            ((TextView)dialog.GetButton((int)DialogButtonType.Positive)).SetTextColor(viewModel.Tenant.HighlightColor.ToColor());

            // These lookups come after Show, once the dialog's custom view has been inflated.
            dialog.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_pin).Hint = localizationService.Get("Views:Dialog:PinRequired:Placeholder");

            textInputEditText = dialog.FindViewById<TextInputEditText>(Resource.Id.text_input_edit_text_pin);

            // Enables OK for exactly four characters of any kind, or exactly two letters. Example:
            // "1234" and "AB" enable it, while "A1" and "123" disable it. The check runs only on
            // text changes.
            void ValidatePin(object sender, TextChangedEventArgs e)
            {
                var value = e.Text;

                var isDefaultPinValid = value.Count() == 4;
                var isInitialsPinValid = value.Count() == 2 && value.All(c => char.IsLetter(c));

                dialog.GetButton((int)DialogButtonType.Positive).Enabled = isDefaultPinValid || isInitialsPinValid;
            }

            textInputEditText.TextChanged += ValidatePin;

            return;
        }

        // Set before the header refresh, so the redrawn header can reflect the start and repeat
        // calls return early.
        isStartingEpisode = true;

        var index = items.ToList().IndexOf(Item.Header);

        adapter.NotifyChanged(items.Count(), new PrileFen.App.Common.Services.Range(index, index));

        Task.Run(async () =>
        {
            await StartEpisodeAsync(fromLastPosition: fromLastPosition);
        });
    }

    /// <summary>
    /// Registers for a fragment result keyed by the view model's instance id plus "-SignedIn", so
    /// only results addressed to this instance arrive here.
    /// </summary>
    public override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        vodService = this.GetService<VodService>();
        localizationService = this.GetService<LocalizationService>();
        imagingService = this.GetService<ImagingService>();
        navigationService = this.GetService<NavigationService>();
        videoPlaybackService = this.GetService<VideoPlaybackService>();
        downloadsService = this.GetService<DownloadsService>();

        viewModel = this.GetViewModel<EpisodeViewModel>(Arguments);

        // Converts 20 dp and 30 dp to pixels for the screen density; for example, at density 3
        // they become 60 and 90.
        horizontalFragmentPadding = (int)Resources.DisplayMetrics.DpToPx(20);
        verticalRowPadding = (int)Resources.DisplayMetrics.DpToPx(30);

        Activity.SupportFragmentManager.SetFragmentResultListener($"{viewModel.InstanceId}-SignedIn", this, this);
    }
}
