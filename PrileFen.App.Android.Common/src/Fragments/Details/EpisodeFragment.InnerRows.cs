/*
 * Handles the rows inside the episode details list. It unbinds the outer rows and runs the
 * initialize, bind, unbind and click callbacks for the nested horizontal lists of awards,
 * episodes, bonus videos and suggestions. Outer rows that host a nested RecyclerView save that
 * list's layout manager state in the view model, keyed by adapter position, and drop their
 * innerAdapters entry. Inner items read all their data from viewModel, and each item view gets its
 * size from the matching Get…ItemWidth/Height helpers. Clicks open the awards text screen, reload
 * the fragment for another episode, or start a trailer or bonus video after an optional PIN
 * dialog. isStartingTrailer and startingBonusVideoId block a second start while one is pending.
 */
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.Navigation;
using Navigation = AndroidX.Navigation.Navigation;
using AndroidX.RecyclerView.Widget;
using Android.Widget;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.BonusVideos;
using PrileFen.App.Common.Services.Vod.Videos;
using Google.Android.Material.Button;
using Google.Android.Material.Dialog;
using Google.Android.Material.TextField;
using Java.Interop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using PrileFen.App.Android.Common.ViewModels.Details;

namespace PrileFen.App.Android.Common.Fragments.Details;

/// <summary>
/// A fragment for an episode or a film.
/// </summary>
public partial class EpisodeFragment : Fragment, IFragmentResultListener
{
    #region state management

    /// <summary>
    /// Undoes the binding of an outer row, chosen by its layout type. Rows holding a nested
    /// RecyclerView remove their inner adapter and save the nested scroll state. They then call
    /// SwapAdapter with removeAndRecycleExistingViews set to true, so the old inner item views are
    /// removed and recycled before the holder is reused.
    /// </summary>
    void UnbindContentItem(RecyclerViewHolder viewHolder)
    {
        if (viewHolder.ItemViewType == Resource.Layout.view_video_header)
        {
            var imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view_background);
            // The header's background image is released here so the imaging service no longer
            // targets a view that may be rebound to other content.
            imagingService.UnloadImage(this, imageView);
            // Each handler is detached with -= so that rebinding this holder does not stack a
            // second subscription of the same handler on the same button.
            viewHolder.GetView<DarkMoreTextView>(Resource.Id.dark_more_text_view_synopsis).MoreClicked -= SynopsisClicked;
            viewHolder.GetView<MaterialButton>(Resource.Id.button_play).Click -= PlayClicked;
            viewHolder.GetView<MaterialButton>(Resource.Id.button_watchlist).Click -= WatchlistClicked;
            viewHolder.GetView<MaterialButton>(Resource.Id.button_download).Click -= DownloadClicked;
        }
        else if (viewHolder.ItemViewType == Resource.Layout.view_episodes)
        {
            viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_selection).Click -= SeasonClicked;
            // Drops the inner adapter registered under this row's position, so later NotifyChanged
            // calls through innerAdapters cannot reach a detached list.
            if (innerAdapters.ContainsKey(viewHolder.BindingAdapterPosition))
            {
                innerAdapters.Remove(viewHolder.BindingAdapterPosition);
            }
            var recyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
            // The state must be read before the adapter swap below, which clears the nested list.
            // The same position key is overwritten on every unbind, so the latest scroll position
            // wins. The layout manager is assumed non-null.
            viewModel.SavedInnerLayoutManagerStates[viewHolder.BindingAdapterPosition] = recyclerView.GetLayoutManager()!.OnSaveInstanceState()!;
            recyclerView.SwapAdapter(new RecyclerViewAdapter(0), true);
        }
        else if (viewHolder.ItemViewType == Resource.Layout.view_bonus_videos)
        {
            if (innerAdapters.ContainsKey(viewHolder.BindingAdapterPosition))
            {
                innerAdapters.Remove(viewHolder.BindingAdapterPosition);
            }
            var recyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
            viewModel.SavedInnerLayoutManagerStates[viewHolder.BindingAdapterPosition] = recyclerView.GetLayoutManager()!.OnSaveInstanceState()!;
            recyclerView.SwapAdapter(new RecyclerViewAdapter(0), true);
        }
        else if (viewHolder.ItemViewType == Resource.Layout.view_video_awards)
        {
            if (innerAdapters.ContainsKey(viewHolder.BindingAdapterPosition))
            {
                innerAdapters.Remove(viewHolder.BindingAdapterPosition);
            }
            var recyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
            viewModel.SavedInnerLayoutManagerStates[viewHolder.BindingAdapterPosition] = recyclerView.GetLayoutManager()!.OnSaveInstanceState()!;
            recyclerView.SwapAdapter(new RecyclerViewAdapter(0), true);
        }
        else if (viewHolder.ItemViewType == Resource.Layout.view_video_suggestions)
        {
            if (innerAdapters.ContainsKey(viewHolder.BindingAdapterPosition))
            {
                innerAdapters.Remove(viewHolder.BindingAdapterPosition);
            }
            var recyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
            viewModel.SavedInnerLayoutManagerStates[viewHolder.BindingAdapterPosition] = recyclerView.GetLayoutManager()!.OnSaveInstanceState()!;
            recyclerView.SwapAdapter(new RecyclerViewAdapter(0), true);
            if (viewModel.Episode?.Suggestions != null) // handling case where nothing has been downloaded yet
            {
                // Unsubscribing stops suggestion pages that finish loading after this row is gone
                // from calling SuggestionsRangeLoaded for it.
                viewModel.Episode.Suggestions.RangeLoaded -= SuggestionsRangeLoaded;
            }
        }
        else if (viewHolder.ItemViewType == Resource.Layout.view_video_participants)
        {
            if (innerAdapters.ContainsKey(viewHolder.BindingAdapterPosition))
            {
                innerAdapters.Remove(viewHolder.BindingAdapterPosition);
            }
            var recyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
            viewModel.SavedInnerLayoutManagerStates[viewHolder.BindingAdapterPosition] = recyclerView.GetLayoutManager()!.OnSaveInstanceState()!;
            recyclerView.SwapAdapter(new RecyclerViewAdapter(0), true);
        }
        else if (viewHolder.ItemViewType == Resource.Layout.view_video_footer)
        {
            if (innerAdapters.ContainsKey(viewHolder.BindingAdapterPosition))
            {
                innerAdapters.Remove(viewHolder.BindingAdapterPosition);
            }
            // The footer uses a different recycler id and saves no layout state, so its link list
            // is not restored to a previous scroll position.
            var recyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view_further_links);
            recyclerView.SwapAdapter(new RecyclerViewAdapter(0), true);
        }
    }

    /// <summary>
    /// Called with outer positions about to be shown. Only the suggestions row triggers work, which
    /// is queued loading of the first suggestion range before the row is bound.
    /// </summary>
    void PrefetchContentItems(IEnumerable<int> positions)
    {
        foreach (var position in positions)
        {
            // ElementAt walks the items sequence, so every position must be below its count or an
            // ArgumentOutOfRangeException is thrown.
            if (items.ElementAt(position) == Item.Suggestions)
            {
                QueueLoadingAction(() => viewModel.Episode!.Suggestions!.Load(0));
            }
        }
    }

    #endregion

    #region awards

    void InitializeAward(RecyclerViewHolder viewHolder)
    {
        // Registering the view once per holder lets BindAward fetch it by id on every rebind.
        viewHolder.RegisterView<TextView>(Resource.Id.text_view);
    }

    void BindAward(RecyclerViewHolder viewHolder, int position)
    {
        // The inner position indexes the series' award strings directly. Episode, Season, Series
        // and Awards must all be loaded before this row is bound.
        var award = viewModel.Episode!.Season!.Series!.Awards!.ElementAt(position);

        var width = GetAwardItemWidth();
        var height = GetAwardItemHeight(); // the height of the awards section
        // Explicit layout params give every award the same fixed size, whatever its text length.
        viewHolder.ItemView.LayoutParameters = new RecyclerView.LayoutParams(width, height);

        var textView = viewHolder.GetView<TextView>(Resource.Id.text_view);
        textView.Text = award;
    }

    /// <summary>
    /// Shows all awards on one text screen, not just the tapped one. The title and the joined text
    /// are passed as Bundle values for the navigation target.
    /// </summary>
    void AwardClicked()
    {
        var bundle = new Bundle();
        bundle.SetValue("Title", localizationService.Get("Views:Video:AwardsHeader"));
        // Awards are separated by a blank line. For example, "A" and "B" become "A\n\nB".
        bundle.SetValue("Text", string.Join("\n\n", viewModel.Episode!.Season!.Series!.Awards!));

        Navigation
            .FindNavController(Activity!, Resource.Id.nav_host_fragment_root)
            .TryNavigate(Resource.Id.action_any_to_text, bundle);
    }

    #endregion

    #region episodes

    void InitializeEpisode(RecyclerViewHolder viewHolder)
    {
        viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
        viewHolder.RegisterView<TextView>(Resource.Id.text_view_subtitle);
        viewHolder.RegisterView<TextView>(Resource.Id.text_view_summary);
        viewHolder.RegisterView<ImageView>(Resource.Id.image_view);
        var progressBar = viewHolder.RegisterView<ProgressBar>(Resource.Id.progress_bar);
        // The tint is applied once at holder creation, because holders are reused and the tenant
        // colour does not change per episode.
        progressBar.ProgressTintList = viewModel.Tenant!.HighlightColor.ToColorStateList();
    }

    void BindEpisode(RecyclerViewHolder viewHolder, int position)
    {
        var width = GetEpisodeItemWidth();
        var height = GetEpisodeItemHeight();
        // Every episode card gets the same fixed size from the helper methods, not from its
        // content.
        viewHolder.ItemView.LayoutParameters = new RecyclerView.LayoutParams(width, height);

        var textViewTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
        var textViewSubtitle = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle);
        var textViewSummary = viewHolder.GetView<TextView>(Resource.Id.text_view_summary);
        var imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
        var progressBar = viewHolder.GetView<ProgressBar>(Resource.Id.progress_bar);
        if (viewModel.EpisodesOfSelectedSeason == null) // days into troubleshooting and suddenly 19.5.24 17:52 it stops working; afterwards 20.5.24 19:02 it works w/o issues anymore :(
        {
            // Returning here leaves the views showing whatever this holder displayed last.
            return;
        }
        var episode = viewModel.EpisodesOfSelectedSeason.ElementAt(position);

        textViewTitle.Text = episode.TitleOrEpisodeNumberTitle;
        // When Title is blank, TitleOrEpisodeNumberTitle is shown alone and the subtitle is
        // hidden. When a title exists, the subtitle carries EpisodeNumberTitle.
        textViewSubtitle.Text = !string.IsNullOrWhiteSpace(episode.Title) ? episode.EpisodeNumberTitle : null;
        textViewSubtitle.Visibility = !string.IsNullOrWhiteSpace(episode.Title) ? ViewStates.Visible : ViewStates.Gone;
        // Newlines become spaces, then any run of two or more spaces collapses to one. For
        // example, "A\n\nB" becomes "A  B" and then "A B". A null summary yields an empty string.
        textViewSummary.Text = Regex.Replace((episode.Summary ?? string.Empty).Replace('\n', ' '), "[ ]([ ])+", " ");
        // Visibility is decided on the raw Summary, so a summary made only of whitespace or
        // newlines is hidden.
        textViewSummary.Visibility = !string.IsNullOrWhiteSpace(episode.Summary) ? ViewStates.Visible : ViewStates.Gone;

        progressBar.Visibility = episode.PlaybackProgress == null ? ViewStates.Gone : ViewStates.Visible;
        // Progress is scaled by 100 and truncated. For example, 0.375 becomes 37. Without playback
        // progress the bar is hidden and reset to 0, so a reused holder does not show stale
        // progress.
        progressBar.Progress = episode.PlaybackProgress == null ? 0 : (int)(episode.PlaybackProgress.Value * 100);

        // The thumbnail is requested at the image view's current size. Focal point coordinates are
        // passed when present and null otherwise.
        imagingService.LoadImage(episode.ThumbnailImage, imageView.Width, imageView.Height, this, imageView, episode.ThumbnailImage?.FocalPoint?.X, episode.ThumbnailImage?.FocalPoint?.Y, true);
    }

    void UnbindEpisode(RecyclerViewHolder viewHolder)
    {
        var imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
        // Releasing the thumbnail on unbind keeps a slow image load from landing in a holder that
        // now shows another episode.
        imagingService.UnloadImage(this, imageView);
    }

    /// <summary>
    /// Switches the fragment in place to the tapped episode instead of navigating to a new one.
    /// </summary>
    void EpisodeClicked(RecyclerViewHolder viewHolder)
    {
        // IMPORTANT calling "LoadFragment" for the current fragment (when e.g. changing season) will cancel pending requests! if this will ever be changed make sure to navigate properly (like done when darkenbackgroundtouch)!
        if (viewModel.EpisodesOfSelectedSeason == null) // days into troubleshooting and suddenly 19.5.24 17:52 it stops working; afterwards 20.5.24 19:02 it works w/o issues anymore :(
        {
            return;
        }
        // BindingAdapterPosition maps the tapped holder to the matching episode of the selected
        // season.
        var episode = viewModel.EpisodesOfSelectedSeason.ElementAt(viewHolder.BindingAdapterPosition);

        viewModel.IsInitialized = false;

        // All episode-specific view model state is cleared, and only the episode id is kept. This
        // way LoadEpisodeDetailsAsync starts from the episode, not from a series or season id.
        viewModel.Download = null;
        viewModel.Episode = null;
        viewModel.SeriesIdOrUriId = null;
        viewModel.SeasonIdOrUriId = null;
        viewModel.EpisodeIdOrUriId = episode.Id;
        // A fresh dictionary keeps the nested scroll positions of the previous episode from being
        // restored into the new one's rows.
        viewModel.SavedInnerLayoutManagerStates = new Dictionary<int, IParcelable>();

        viewModel.IsOnWatchlist = false;
        viewModel.HasRentalStarted = null;

        // The loading overlay is shown before the items are rebuilt, so the emptied list is
        // covered until the details arrive.
        loadingView.SetIsLoading(true, true);

        LoadItems();
        // LoadItems rebuilds the outer row list for the cleared view model, and the adapter is
        // told the new row count.
        adapter.NotifyChanged(items.Count());

        // Details load on a thread-pool task, so the UI thread stays free. The task is not
        // awaited.
        Task.Run(async () =>
        {
            await LoadEpisodeDetailsAsync();
        });
    }

    #endregion

    #region bonusvideos

    void InitializeBonusVideo(RecyclerViewHolder viewHolder)
    {
        viewHolder.RegisterView<ImageView>(Resource.Id.image_view);
        viewHolder.RegisterView<ImageView>(Resource.Id.image_view_icon_play);
        viewHolder.RegisterView<TextView>(Resource.Id.text_view_outer_title).Visibility = ViewStates.Visible;
        // The overlay shows its spinner at once on a darkened thumbnail, with a small indicator,
        // to mark a video that is starting.
        var loadingView = viewHolder.RegisterView<LoadingView>(Resource.Id.loading_view_action);
        loadingView.ProgressIndicatorDelay = TimeSpan.Zero;
        loadingView.DarkenBackground = true;
        loadingView.IsSmallProgressIndicator = true;
    }

    void BindBonusVideo(RecyclerViewHolder viewHolder, int position)
    {
        var width = GetBonusVideoItemWidth();
        var height = GetBonusVideoItemHeight(); // the height of the highlighted carousel
        viewHolder.ItemView.LayoutParameters = new RecyclerView.LayoutParams(width, height);

        var textViewOuterTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_outer_title);
        var imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
        var imageViewPlay = viewHolder.GetView<ImageView>(Resource.Id.image_view_icon_play);
        var loadingView = viewHolder.GetView<LoadingView>(Resource.Id.loading_view_action);

        // When the season has an active trailer, the trailer occupies inner position 0, and bonus
        // videos follow from position 1.
        if (viewModel.Episode!.Season!.HasTrailer!.Value && viewModel.SelectedSeason!.IsTrailerActive!.Value)
        {
            if (position == 0)
            {
                textViewOuterTitle.Text = localizationService.Get("Views:Episode:TrailerTitle");
                imageViewPlay.Visibility = ViewStates.Visible;
                // The trailer's overlay follows isStartingTrailer, so it spins while
                // StartTrailerAsync is pending.
                loadingView.SetIsLoading(isStartingTrailer, true);
                imagingService.LoadImage(viewModel.SelectedSeason.ThumbnailImage, width, height, this, imageView, true);
                return;
            }
            else
            {
                // This shifts past the trailer slot. For example, inner position 3 shows bonus
                // video index 2.
                position--;
            }
        }

        var bonusVideo = viewModel.SelectedSeason!.BonusVideos!.ElementAt(position);
        textViewOuterTitle.Text = bonusVideo.Title;
        imageViewPlay.Visibility = ViewStates.Gone;
        // Only the bonus video whose id equals startingBonusVideoId shows the loading overlay.
        // Every other card clears it.
        loadingView.SetIsLoading(startingBonusVideoId == bonusVideo.Id, true);
        imagingService.LoadImage(bonusVideo.ThumbnailImage, width, height, this, imageView, true);
    }

    void UnbindBonusVideo(RecyclerViewHolder viewHolder)
    {
        var imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
        imagingService.UnloadImage(this, imageView);
    }

    /// <summary>
    /// Starts the trailer or a bonus video for the tapped card. The index mapping matches
    /// BindBonusVideo, with the trailer at position 0 when it is active.
    /// </summary>
    void BonusVideoClicked(RecyclerViewHolder viewHolder)
    {
        // IMPORTANT sense mode for bonus videos is not supported!

        var position = viewHolder.BindingAdapterPosition;

        if (viewModel.Episode!.Season!.HasTrailer!.Value && viewModel.SelectedSeason!.IsTrailerActive!.Value)
        {
            if (position == 0)
            {
                // Ignores taps while a trailer start is already pending.
                if (isStartingTrailer)
                {
                    return;
                }

                // The PIN is cleared first, so a value from an earlier start is not reused when
                // this start needs none or the dialog is cancelled.
                viewModel.Pin = null;

                if (viewModel.SelectedSeason.IsTrailerPinRequired!.Value)
                {
                    TextInputEditText? textInputEditText = null;
                    // The positive button stores the PIN, marks the trailer as starting, refreshes
                    // the trailer card and starts playback. Cancel does nothing, so no start
                    // happens.
                    var dialog = new MaterialAlertDialogBuilder(Activity!)
                        .SetTitle(localizationService.Get("Views:Dialog:PinRequired:Title"))
                        .SetMessage(localizationService.Get("Views:Dialog:PinRequired:Message"))
                        .SetView(Resource.Layout.view_pin)
                        .SetPositiveButton(localizationService.Get("Views:Dialog:PinRequired:OkButton"), (s, e) =>
                        {
                            PrileFen.App.Android.Common.Services.CompatibilityExtensions.HideVirtualKeyboard(Activity!);
                            viewModel.Pin = textInputEditText!.Text!;
                            isStartingTrailer = true;
                            // The inner bonus video adapter is found by the outer row index of
                            // Item.BonusVideos. The count includes the trailer, and only range
                            // 0..0 is refreshed.
                            innerAdapters[items.ToList().IndexOf(Item.BonusVideos)]
                                .NotifyChanged(viewModel.SelectedSeason!.BonusVideos!.Count() + 1, new PrileFen.App.Common.Services.Range(0, 0)); // the trailer is the first video, so update it immediately
                            // StartTrailerAsync runs on a thread-pool task and is not awaited.
                            Task.Run(async () => await StartTrailerAsync(null));
                        })
                        .SetNegativeButton(localizationService.Get("Views:Dialog:PinRequired:CancelButton"), (s, e) => { })
                        .Show();
                    ((TextView)dialog.GetButton((int)DialogButtonType.Positive)!).SetTextColor(viewModel.Tenant!.HighlightColor.ToColor());
                    // The dialog's views are looked up only after Show, when the PIN layout has
                    // been inflated. The positive-button lambda reads textInputEditText later, at
                    // click time.
                    dialog.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_pin)!.Hint = localizationService.Get("Views:Dialog:PinRequired:Placeholder");
                    textInputEditText = dialog.FindViewById<TextInputEditText>(Resource.Id.text_input_edit_text_pin);
                    // The OK button is enabled only for non-blank text exactly four characters
                    // long. For example, "123" disables it and "1234" enables it.
                    textInputEditText!.TextChanged += (sender, e) => ((Button)dialog.GetButton((int)DialogButtonType.Positive)!).Enabled = !string.IsNullOrWhiteSpace(textInputEditText.Text) && textInputEditText.Text.Length == 4;
                }
                else
                {
                    isStartingTrailer = true;
                    innerAdapters[items.ToList().IndexOf(Item.BonusVideos)]
                        .NotifyChanged(viewModel.SelectedSeason.BonusVideos!.Count() + 1, new PrileFen.App.Common.Services.Range(0, 0)); // the trailer is the first video, so update it immediately
                    Task.Run(async () => await StartTrailerAsync(null));
                }
                return;
            }
            else
            {
                // This maps the adapter position to the bonus video index, the same way
                // BindBonusVideo does.
                position = position - 1;
            }
        }

        // a bonus video has been clicked before
        if (startingBonusVideoId != null)
        {
            // Only one bonus video can be starting at a time, and taps on any bonus video are
            // ignored until startingBonusVideoId is cleared.
            return;
        }

        var bonusVideo = viewModel.SelectedSeason!.BonusVideos!.ElementAt(position);

        viewModel.Pin = null;

        if (bonusVideo.IsPinRequired) // the PIN is needed to rent a video or to determinate if the user is allowed to see it at all
        {
            TextInputEditText? textInputEditText = null;
            var dialog = new MaterialAlertDialogBuilder(Activity!)
                .SetTitle(localizationService.Get("Views:Dialog:PinRequired:Title"))
                .SetMessage(localizationService.Get("Views:Dialog:PinRequired:Message"))
                .SetView(Resource.Layout.view_pin)
                .SetPositiveButton(localizationService.Get("Views:Dialog:PinRequired:OkButton"), (s, e) =>
                {
                    PrileFen.App.Android.Common.Services.CompatibilityExtensions.HideVirtualKeyboard(Activity!);
                    viewModel.Pin = textInputEditText!.Text!;
                    // The id is set before the refresh, so the rebind shows the overlay on this
                    // video's card.
                    startingBonusVideoId = bonusVideo.Id;
                    // The total count adds 1 when the trailer slot exists. Only the single range
                    // at position is refreshed, not the whole list.
                    innerAdapters[items.ToList().IndexOf(Item.BonusVideos)]
                        .NotifyChanged(viewModel.SelectedSeason!.BonusVideos!.Count() + ((viewModel.Episode!.Season!.HasTrailer!.Value && viewModel.SelectedSeason!.IsTrailerActive!.Value) ? 1 : 0), new PrileFen.App.Common.Services.Range(position, position)); // only update the current bonus video instead of updating all bonus videos
                    Task.Run(async () => await StartBonusVideoAsync(bonusVideo));
                })
                .SetNegativeButton(localizationService.Get("Views:Dialog:PinRequired:CancelButton"), (s, e) => { })
                .Show();
            ((TextView)dialog.GetButton((int)DialogButtonType.Positive)!).SetTextColor(viewModel.Tenant!.HighlightColor.ToColor());
            dialog.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_pin)!.Hint = localizationService.Get("Views:Dialog:PinRequired:Placeholder");
            textInputEditText = dialog.FindViewById<TextInputEditText>(Resource.Id.text_input_edit_text_pin);
            textInputEditText!.TextChanged += (sender, e) => ((Button)dialog.GetButton((int)DialogButtonType.Positive)!).Enabled = !string.IsNullOrWhiteSpace(textInputEditText.Text) && textInputEditText.Text.Length == 4;
        }
        else
        {
            // Without a PIN the start begins at once, with the same id marking, card refresh and
            // background start as the dialog path.
            startingBonusVideoId = bonusVideo.Id;
            innerAdapters[items.ToList().IndexOf(Item.BonusVideos)]
                .NotifyChanged(viewModel.SelectedSeason!.BonusVideos!.Count() + ((viewModel.Episode.Season.HasTrailer!.Value && viewModel.SelectedSeason!.IsTrailerActive!.Value) ? 1 : 0), new PrileFen.App.Common.Services.Range(position, position)); // only update the current bonus video instead of updating all bonus videos
            Task.Run(async () => await StartBonusVideoAsync(bonusVideo));
        }
    }

    #endregion

    #region suggestions

    void InitializeSuggestion(RecyclerViewHolder viewHolder)
    {
        viewHolder.RegisterView<TextView>(Resource.Id.text_view_indicator_title);
        viewHolder.RegisterView<TextView>(Resource.Id.text_view_indicator_subtitle);
        viewHolder.RegisterView<FrameLayout>(Resource.Id.frame_layout_indicator);
        viewHolder.RegisterView<ImageView>(Resource.Id.image_view);
        // Configured like the bonus video overlay: an immediate, small spinner over a darkened
        // image while a suggestion changes state.
        var loadingView = viewHolder.RegisterView<LoadingView>(Resource.Id.loading_view_action);
        loadingView.ProgressIndicatorDelay = TimeSpan.Zero;
        loadingView.DarkenBackground = true;
        loadingView.IsSmallProgressIndicator = true;
        viewHolder.RegisterView<TextView>(Resource.Id.text_view_outer_title).Visibility = ViewStates.Visible;
    }

    void BindSuggestion(RecyclerViewHolder viewHolder, int position)
    {
        // The indexer returns null for suggestions whose range has not been loaded yet.
        var suggestion = viewModel.Episode!.Suggestions![position];

        if (suggestion == null) // dynamic items loading
        {
            // Binding an unloaded slot queues a load starting at that position. The card shows a
            // placeholder until SuggestionsRangeLoaded refreshes it.
            QueueLoadingAction(() => viewModel.Episode!.Suggestions!.Load(position));
        }

        var width = GetSuggestionItemWidth();
        var height = GetSuggestionItemHeight();
        viewHolder.ItemView.LayoutParameters = new RecyclerView.LayoutParams(width, height);

        var textViewOuterTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_outer_title);
        var textViewIndicatorTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_title);
        var textViewIndicatorSubtitle = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_subtitle);
        var frameLayoutIndicator = viewHolder.GetView<FrameLayout>(Resource.Id.frame_layout_indicator);
        var imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
        var loadingViewAction = viewHolder.GetView<LoadingView>(Resource.Id.loading_view_action);

        if (suggestion == null)
        {
            frameLayoutIndicator.Visibility = ViewStates.Gone;
            textViewIndicatorTitle.Text = null;
            textViewIndicatorSubtitle.Text = null;
            textViewOuterTitle.Text = " "; // just for preserving the space, not empty otherwise neighbors are not loaded properly at the horizontally and vertically unbound RecyclerView
            // A placeholder clears the indicator, the overlay and any image left over from the
            // holder's previous suggestion.
            loadingViewAction.SetIsLoading(false, false);
            imagingService.UnloadImage(this, imageView);
            return;
        }

        // The indicator frame is shown only for a SymbolIndicator. A TextIndicator uses the two
        // text views instead.
        frameLayoutIndicator.Visibility = suggestion.Indicator is SymbolIndicator ? ViewStates.Visible : ViewStates.Gone;

        if (suggestion.Indicator is TextIndicator textIndicator)
        {
            // Each text line is hidden when blank, so a title without a subtitle takes no extra
            // space.
            textViewIndicatorTitle.Visibility = !string.IsNullOrWhiteSpace(textIndicator.Title) ? ViewStates.Visible : ViewStates.Gone;
            textViewIndicatorTitle.Text = textIndicator.Title;
            textViewIndicatorSubtitle.Visibility = !string.IsNullOrWhiteSpace(textIndicator.Subtitle) ? ViewStates.Visible : ViewStates.Gone;
            textViewIndicatorSubtitle.Text = textIndicator.Subtitle;
        }
        else
        {
            textViewIndicatorTitle.Visibility = ViewStates.Gone;
            textViewIndicatorTitle.Text = null;
            textViewIndicatorSubtitle.Visibility = ViewStates.Gone;
            textViewIndicatorSubtitle.Text = null;
        }

        textViewOuterTitle.Text = suggestion.ShortTitle;

        // A null IsChangingState is treated as false, which hides the overlay.
        loadingViewAction.SetIsLoading(suggestion.IsChangingState ?? false, true);

        // The thumbnail is requested at the card's fixed width and height computed above.
        imagingService.LoadImage(suggestion.ThumbnailImage, width, height, this, imageView, true);
    }

    #endregion
}
