/*
 * Fills one row of the movie detail page's outer list, choosing what to show by the Item kind
 * stored at that row's position. The header row copies fields of viewModel.Movie and the
 * fragment's busy flags (isStartingMovie, isTogglingWatchlist, isStartingDownload) into fixed
 * views and attaches click handlers. The bonus-video, award, suggestion and participant rows each
 * build a fresh horizontal RecyclerViewAdapter, record it in innerAdapters under the outer
 * position, and restore that row's scroll offset from viewModel.SavedInnerLayoutManagerStates. The
 * footer row shows or hides one labelled block per metadata field and can hold a vertical list of
 * further links. Holders are recycled, so every branch sets each view's text, visibility and
 * handlers again rather than trusting what an earlier bind left behind.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Button;
using Google.Android.Material.Dialog;
using Google.Android.Material.Tabs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Web;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services.Downloads;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.BonusVideos;
using PrileFen.App.Common.Services.Vod.Persons;
using PrileFen.App.Common.Services.Vod.Videos;

namespace PrileFen.App.Android.Common.Fragments.Details
{
    public partial class MovieFragment : Fragment, IFragmentResultListener, IActivityResultCallback
    {
        /// <summary>
        /// Binds the outer row at position into viewHolder. The holder's layout must match the Item
        /// kind found at that position, because each branch looks up view ids that only that row's
        /// layout contains. Item kinds without a case fall out of the switch and leave the holder
        /// untouched.
        /// </summary>
        private void BindContentItem(RecyclerViewHolder viewHolder, int position)
        {
            // ElementAt walks items to the index, so position must lie between 0 and the item
            // count minus one, or an ArgumentOutOfRangeException is thrown.
            var item = items.ElementAt(position);
            switch (item)
            {
                case Item.Header:
                    // The list's current width is kept so the background image is requested at the
                    // size it will be drawn (see the LoadImage call at the end of this case).
                    var viewWidth = recyclerView.Width;
                    // The header height is 80% of the list's height, clamped to 400–800 dp
                    // converted to pixels. At density 2.0 the bounds are 800 px and 1600 px. A
                    // 1000 px list gives 800 px (the lower bound). A 1500 px list gives 1200 px. A
                    // 2400 px list gives 1920 px, which is capped to 1600 px.
                    var viewHeight = (int)Math.Min(Math.Max(recyclerView.Height * 0.8, Resources.DisplayMetrics.DpToPx(400.0)), Resources.DisplayMetrics.DpToPx(800.0));

                    var imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view_background);
                    // The background view gets the clamped height directly, so the header keeps
                    // that height whatever the image's own aspect ratio is.
                    imageView.LayoutParameters = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, viewHeight);

                    var titleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    titleTextView.Text = viewModel.Movie.Title;

                    var metadataSummaryTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_metadata_summary);
                    // Null or whitespace-only summaries hide the view, but the text is still
                    // assigned so a recycled holder never keeps a previous movie's summary.
                    metadataSummaryTextView.Visibility = string.IsNullOrWhiteSpace(viewModel.Movie.MetadataSummary) ? ViewStates.Gone : ViewStates.Visible;
                    metadataSummaryTextView.Text = viewModel.Movie.MetadataSummary;

                    var synopsisTextView = viewHolder.GetView<DarkMoreTextView>(Resource.Id.dark_more_text_view_synopsis);
                    synopsisTextView.Visibility = string.IsNullOrWhiteSpace(viewModel.Movie.Synopsis) ? ViewStates.Gone : ViewStates.Visible;
                    // The synopsis is flattened to one paragraph. Each newline becomes a space,
                    // and the pattern then collapses any run of two or more spaces into one. For
                    // example, "A\n\nB" becomes "A  B" and then "A B". A null synopsis is turned
                    // into an empty string first, and the view is already hidden in that case.
                    synopsisTextView.Text = Regex.Replace((viewModel.Movie.Synopsis ?? String.Empty).Replace('\n', ' '), "[ ]([ ])+", " ");
                    // An event handler is removed before it is added, so a holder bound many times
                    // keeps exactly one subscription. Removing a handler that was never attached
                    // does nothing.
                    synopsisTextView.MoreClicked -= SynopsisClicked;
                    synopsisTextView.MoreClicked += SynopsisClicked;

                    var estimatedRuntimeTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_estimated_runtime);
                    // Runtime must hold a value here; reading Value on an empty nullable throws
                    // InvalidOperationException.
                    estimatedRuntimeTextView.Text = localizationService.GetEstimatedRuntime(viewModel.Movie.Runtime!.Value);

                    var resolutionFrameLayout = viewHolder.GetView<FrameLayout>(Resource.Id.frame_layout_resolution);
                    // The resolution badge is hidden when Resolution is null, and its text is set
                    // to null on the next line so no stale value remains.
                    resolutionFrameLayout.Visibility = viewModel.Movie.Resolution.HasValue ? ViewStates.Visible : ViewStates.Gone;

                    var resolutionTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_resolution);
                    resolutionTextView.Text = viewModel.Movie.Resolution.HasValue ? localizationService.GetResolution(viewModel.Movie.Resolution.Value) : null;

                    var ageRatingFrameLayout = viewHolder.GetView<FrameLayout>(Resource.Id.frame_layout_age_rating);
                    ageRatingFrameLayout.Visibility = viewModel.Movie.PrimaryAgeRating != null ? ViewStates.Visible : ViewStates.Gone;

                    var ageRatingTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_age_rating);
                    ageRatingTextView.Text = viewModel.Movie.PrimaryAgeRating?.Name;

                    var ageRecommendationView = viewHolder.GetView<AgeRecommendationView>(Resource.Id.age_recommendation_view);
                    var ageRecommendationTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_age_recommendation);
                    // An age recommendation of null or 0 passes -1 to the recommendation view and
                    // clears its label. Any other number, for example 12, is passed through as it
                    // is and shown as "12".
                    if (viewModel.Movie.AgeRecommendation == null || viewModel.Movie.AgeRecommendation == 0)
                    {
                        ageRecommendationView.Age = -1;
                        ageRecommendationTextView.Text = null;
                    }
                    else
                    {
                        ageRecommendationView.Age = viewModel.Movie.AgeRecommendation.Value;
                        ageRecommendationTextView.Text = $"{viewModel.Movie.AgeRecommendation.Value}";
                    }

                    var loadingViewPlay = viewHolder.GetView<LoadingView>(Resource.Id.loading_view_play);
                    // The spinner follows isStartingMovie, which the fragment sets while playback
                    // is starting. The Play button below is disabled for the same time, so a
                    // second tap cannot start playback twice.
                    loadingViewPlay.SetIsLoading(isStartingMovie, true);

                    var playButton = viewHolder.GetView<MaterialButton>(Resource.Id.button_play);
                    // IsActive must have a value. Play is enabled only for an active movie that is
                    // not already starting.
                    playButton.Enabled = viewModel.Movie.IsActive!.Value && !isStartingMovie;
                    playButton.Click -= PlayClicked;
                    playButton.Click += PlayClicked;

                    var playCaptionTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_play_caption);
                    playCaptionTextView.Text = viewModel.Movie.ActiveInformation;
                    playCaptionTextView.Visibility = string.IsNullOrWhiteSpace(viewModel.Movie.ActiveInformation) ? ViewStates.Gone : ViewStates.Visible;

                    var loadingViewWatchlist = viewHolder.GetView<LoadingView>(Resource.Id.loading_view_watchlist);
                    loadingViewWatchlist.SetIsLoading(isTogglingWatchlist, true);

                    var watchlistButton = viewHolder.GetView<MaterialButton>(Resource.Id.button_watchlist);
                    // The watchlist button stays disabled while a toggle is running. Its icon on
                    // the next lines reflects the view model's current IsOnWatchlist.
                    watchlistButton.Enabled = !isTogglingWatchlist;
                    if (viewModel.IsOnWatchlist)
                        watchlistButton.SetIconResource(Resource.Drawable.icon_on_watchlist);
                    else
                        watchlistButton.SetIconResource(Resource.Drawable.icon_not_on_watchlist);
                    watchlistButton.Click -= WatchlistClicked;
                    watchlistButton.Click += WatchlistClicked;

                    var loadingViewDownload = viewHolder.GetView<LoadingView>(Resource.Id.loading_view_download);
                    loadingViewDownload.SetIsLoading(isStartingDownload, true);
                    // For inactive movies the download spinner is hidden completely, matching the
                    // Play button, which is disabled for them.
                    loadingViewDownload.Visibility = viewModel.Movie.IsActive!.Value ? ViewStates.Visible : ViewStates.Gone;

                    var downloadButton = viewHolder.GetView<MaterialButton>(Resource.Id.button_download);
                    // The button is disabled only while a download is being started. Its icon and
                    // label come from the first matching branch below.
                    downloadButton.Enabled = !isStartingDownload;
                    // The download state picks the label. Downloaded shows the localized
                    // "downloaded" text. Downloading and Paused show the progress as a rounded
                    // percentage. No download, or any other state, shows the plain download label.
                    if (viewModel.Download != null && viewModel.Download.State == DownloadState.Downloaded)
                    {
                        downloadButton.SetIconResource(Resource.Drawable.icon_downloaded);
                        downloadButton.Text = localizationService.Get($"Views:Video:DownloadedButton");
                    }
                    else if (viewModel.Download != null && viewModel.Download.State == DownloadState.Downloading)
                    {
                        downloadButton.SetIconResource(Resource.Drawable.icon_downloading);
                        // Progress must hold a value and is treated as a fraction. 0.456 becomes
                        // 45.6 and is shown as "46%". Math.Round uses round-half-to-even, so 0.125
                        // gives 12.5 and is shown as "12%".
                        downloadButton.Text = $"{Math.Round(viewModel.Download.Progress!.Value * 100)}%";
                    }
                    else if (viewModel.Download != null && viewModel.Download.State == DownloadState.Paused)
                    {
                        downloadButton.SetIconResource(Resource.Drawable.icon_download_paused);
                        downloadButton.Text = $"{Math.Round(viewModel.Download.Progress!.Value * 100)}%";
                    }
                    else
                    {
                        downloadButton.SetIconResource(Resource.Drawable.icon_download);
                        downloadButton.Text = localizationService.Get($"Views:Video:DownloadButton");
                    }

                    downloadButton.Click -= DownloadClicked;
                    downloadButton.Click += DownloadClicked;

                    var primaryParticipantLinearLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_primary_participants);
                    var primaryParticipantTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_primary_participants_title);
                    var primaryParticipantsTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_primary_participants);
                    // The primary participants block shows only when the list is non-null and
                    // non-empty. Names are joined with ", ", and the title is the localized
                    // participant kind, or null when no kind is set.
                    if (viewModel.Movie.PrimaryParticipants != null && viewModel.Movie.PrimaryParticipants.Any())
                    {
                        primaryParticipantsTextView.Text = String.Join(", ", viewModel.Movie.PrimaryParticipants?.Select(p => p.Name));
                        primaryParticipantTitleTextView.Text = viewModel.Movie.PrimaryParticipantsKind == null
                            ? null
                            : localizationService.GetParticipantKind(viewModel.Movie.PrimaryParticipantsKind.Value, null);
                        primaryParticipantLinearLayout.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        primaryParticipantLinearLayout.Visibility = ViewStates.Gone;
                    }

                    // Same rules as the primary block, applied to the secondary participants and
                    // their kind.
                    var secondaryParticipantLinearLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_secondary_participants);
                    var secondaryParticipantTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_secondary_participants_title);
                    var secondaryParticipantsTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_secondary_participants);
                    if (viewModel.Movie.SecondaryParticipants != null && viewModel.Movie.SecondaryParticipants.Any())
                    {
                        secondaryParticipantsTextView.Text = String.Join(", ", viewModel.Movie.SecondaryParticipants?.Select(p => p.Name));
                        secondaryParticipantTitleTextView.Text = viewModel.Movie.SecondaryParticipantsKind == null
                            ? null
                            : localizationService.GetParticipantKind(viewModel.Movie.SecondaryParticipantsKind.Value, null);
                        secondaryParticipantLinearLayout.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        secondaryParticipantLinearLayout.Visibility = ViewStates.Gone;
                    }

                    // The background image falls back to the thumbnail when no background is set.
                    // The focal point coordinates become null when either the image or its focal
                    // point is missing.
                    var imageProvider = viewModel.Movie.BackgroundImage ?? viewModel.Movie.ThumbnailImage;
                    // The loader is given the row's width and the clamped height computed above,
                    // so the image is decoded for the exact area it fills.
                    imagingService.LoadImage(imageProvider, viewWidth, viewHeight, this, imageView, imageProvider?.FocalPoint?.X, imageProvider?.FocalPoint?.Y, true);
                    break;

                case Item.BonusVideos:
                    var tvBonusVideosHeader = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    // The header text depends on what the row contains. Bonus videos plus an
                    // active trailer get the combined header. Bonus videos alone get the bonus
                    // header. With no bonus videos the trailer header is used.
                    if (viewModel.Movie.BonusVideos.Any() && viewModel.Movie.HasTrailer.Value && viewModel.Movie.IsTrailerActive.Value)
                        tvBonusVideosHeader.Text = localizationService.Get("Views:Movie:TrailerAndBonusVideosHeader");
                    else if (viewModel.Movie.BonusVideos.Any())
                        tvBonusVideosHeader.Text = localizationService.Get("Views:Movie:BonusVideosHeader");
                    else
                        tvBonusVideosHeader.Text = localizationService.Get("Views:Movie:TrailerHeader");

                    var bonusVideosRecyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
                    // The inner list's height comes from GetBonusVideoItemHeight, so every
                    // carousel of this kind has the same height.
                    bonusVideosRecyclerView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, GetBonusVideoItemHeight());
                    var bonusVideosRecyclerLayoutManager = bonusVideosRecyclerView.GetLayoutManager() as RecyclerLinearLayoutManager;
                    // The sub-item count is the number of bonus videos plus one slot when a
                    // trailer exists and is active. For example, 3 bonus videos with an active
                    // trailer give 4 thumbnails. The spacing rule below treats sub-position 0 as
                    // that trailer slot.
                    var bonusVideosRecyclerViewAdapter = new RecyclerViewAdapter(viewModel.Movie.BonusVideos.Count() + (viewModel.Movie.HasTrailer.Value && viewModel.Movie.IsTrailerActive.Value ? 1 : 0))
                    {
                        ViewResourceProvider = subPosition => Resource.Layout.view_thumbnail,
                        InitializationProvider = (viewHolder, viewResource) => InitializeBonusVideo(viewHolder),
                        BindingProvider = (viewHolder, subPosition) => BindBonusVideo(viewHolder, subPosition),
                        UnbindingProvider = viewHolder => UnbindBonusVideo(viewHolder),
                        ClickedHandler = viewHolder => BonusVideoClicked(viewHolder),
                    };
                    // A new adapter is created on every bind, so the carousel always reflects the
                    // current movie rather than a recycled holder's old data.
                    bonusVideosRecyclerView.SetAdapter(bonusVideosRecyclerViewAdapter);
                    // The adapter is recorded under the outer position, replacing whatever was
                    // stored there for an earlier bind of that row.
                    innerAdapters[position] = bonusVideosRecyclerViewAdapter;
                    SpaceItemDecoration bonusVideosItemDecoration;
                    // A recycled holder keeps decorations from earlier binds. The first decoration
                    // is reused so that spacing is not added a second time on each rebind; it is
                    // expected to be a SpaceItemDecoration.
                    if (bonusVideosRecyclerView.ItemDecorationCount > 0)
                    {
                        bonusVideosItemDecoration = bonusVideosRecyclerView.GetItemDecorationAt(0) as SpaceItemDecoration;
                    }
                    else
                    {
                        bonusVideosItemDecoration = new SpaceItemDecoration();
                        bonusVideosRecyclerView.AddItemDecoration(bonusVideosItemDecoration);
                    }
                    // The gap after each thumbnail is chosen here. The trailer slot gets three
                    // times the usual spacing, the last item gets none, and all others get the
                    // usual spacing. With a trailer and 2 bonus videos (3 items): position 0 gets
                    // 3s, position 1 gets s, position 2 gets 0. Without a trailer, 2 bonus videos
                    // give s then 0.
                    bonusVideosItemDecoration.HorizontalSpaceProvider = subPosition =>
                        subPosition == 0 && viewModel.Movie.HasTrailer.Value && viewModel.Movie.IsTrailerActive.Value
                            ? 3 * GetInterItemSpacing()
                            : subPosition == viewModel.Movie.BonusVideos.Count() + (viewModel.Movie.HasTrailer.Value && viewModel.Movie.IsTrailerActive.Value ? 1 : 0) - 1
                                ? 0
                                : GetInterItemSpacing();
                    // The saved scroll state for this outer position is restored if one exists.
                    // Otherwise the list scrolls back to the start, so a recycled holder does not
                    // keep another row's offset.
                    if (viewModel.SavedInnerLayoutManagerStates.ContainsKey(position))
                        bonusVideosRecyclerLayoutManager.OnRestoreInstanceState(viewModel.SavedInnerLayoutManagerStates[position]);
                    else
                        bonusVideosRecyclerLayoutManager.ScrollToPosition(0);
                    break;

                case Item.Awards:
                    var awardRecyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
                    // Awards use their own item height, and each award uses the view_award layout.
                    awardRecyclerView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, GetAwardItemHeight());
                    var awardRecyclerLayoutManager = awardRecyclerView.GetLayoutManager() as RecyclerLinearLayoutManager;
                    // The award carousel has one entry per award. Its click handler ignores which
                    // award was tapped and calls AwardClicked.
                    var awardRecyclerViewAdapter = new RecyclerViewAdapter(viewModel.Movie.Awards.Count())
                    {
                        ViewResourceProvider = subPosition => Resource.Layout.view_award,
                        InitializationProvider = (viewHolder, viewResource) => InitializeAward(viewHolder),
                        BindingProvider = (viewHolder, subPosition) => BindAward(viewHolder, subPosition),
                        ClickedHandler = viewHolder => AwardClicked(),
                    };
                    awardRecyclerView.SetAdapter(awardRecyclerViewAdapter);
                    innerAdapters[position] = awardRecyclerViewAdapter;
                    SpaceItemDecoration awardItemDecoration;
                    if (awardRecyclerView.ItemDecorationCount > 0)
                    {
                        // The existing decoration is reused, as in the bonus-video row, so spacing
                        // does not accumulate across rebinds.
                        awardItemDecoration = awardRecyclerView.GetItemDecorationAt(0) as SpaceItemDecoration;
                    }
                    else
                    {
                        awardItemDecoration = new SpaceItemDecoration();
                        awardRecyclerView.AddItemDecoration(awardItemDecoration);
                    }
                    // Every award except the last gets the usual gap after it. With 4 awards,
                    // positions 0–2 get spacing and position 3 gets 0. With no awards, the
                    // comparison value is -1, so no position matches.
                    awardItemDecoration.HorizontalSpaceProvider = subPosition => subPosition == viewModel.Movie.Awards.Count() - 1 ? 0 : GetInterItemSpacing();
                    // The scroll position is restored or reset per outer position, as in the
                    // bonus-video row.
                    if (viewModel.SavedInnerLayoutManagerStates.ContainsKey(position))
                        awardRecyclerLayoutManager.OnRestoreInstanceState(viewModel.SavedInnerLayoutManagerStates[position]);
                    else
                        awardRecyclerLayoutManager.ScrollToPosition(0);
                    break;

                case Item.Suggestions:
                    var suggestionsRecyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
                    suggestionsRecyclerView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, GetSuggestionItemHeight());
                    var suggestionsRecyclerLayoutManager = suggestionsRecyclerView.GetLayoutManager() as RecyclerLinearLayoutManager;
                    // The suggestion count is read once from Suggestions.Count at bind time. This
                    // carousel also wires a long-click handler, which the other carousels do not.
                    var suggestionsRecyclerViewAdapter = new RecyclerViewAdapter(viewModel.Movie.Suggestions.Count)
                    {
                        ViewResourceProvider = subPosition => Resource.Layout.view_thumbnail,
                        InitializationProvider = (viewHolder, viewResource) => InitializeSuggestion(viewHolder),
                        BindingProvider = (viewHolder, subPosition) => BindSuggestion(viewHolder, subPosition),
                        UnbindingProvider = viewHolder => UnbindSuggestion(viewHolder),
                        ClickedHandler = viewHolder => SuggestionClicked(viewHolder),
                        LongClickedHandler = viewHolder => SuggestionLongClicked(viewHolder),
                    };
                    suggestionsRecyclerView.SetAdapter(suggestionsRecyclerViewAdapter);
                    innerAdapters[position] = suggestionsRecyclerViewAdapter;
                    SpaceItemDecoration suggestionsItemDecoration;
                    if (suggestionsRecyclerView.ItemDecorationCount > 0)
                    {
                        suggestionsItemDecoration = suggestionsRecyclerView.GetItemDecorationAt(0) as SpaceItemDecoration;
                    }
                    else
                    {
                        suggestionsItemDecoration = new SpaceItemDecoration();
                        suggestionsRecyclerView.AddItemDecoration(suggestionsItemDecoration);
                    }
                    // The last suggestion gets no trailing gap. The provider recomputes Count each
                    // time it is called, so it follows the collection's current size.
                    suggestionsItemDecoration.HorizontalSpaceProvider = subPosition => subPosition == viewModel.Movie.Suggestions.Count - 1 ? 0 : GetInterItemSpacing();
                    // The suggestions list's scroll offset is restored when saved for this
                    // position. Otherwise it starts at the first suggestion.
                    if (viewModel.SavedInnerLayoutManagerStates.ContainsKey(position))
                    {
                        suggestionsRecyclerLayoutManager.OnRestoreInstanceState(viewModel.SavedInnerLayoutManagerStates[position]);
                    }
                    else
                    {
                        suggestionsRecyclerLayoutManager.ScrollToPosition(0);
                    }
                    // The fragment's RangeLoaded handler is detached and re-attached, so the
                    // Suggestions collection holds a single subscription however often this row is
                    // rebound.
                    viewModel.Movie.Suggestions.RangeLoaded -= SuggestionsRangeLoaded;
                    viewModel.Movie.Suggestions.RangeLoaded += SuggestionsRangeLoaded;
                    break;

                case Item.Participants:
                    var participantRecyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
                    // Participants are shown as avatars at the avatar item height, using
                    // view_avatar for each entry.
                    participantRecyclerView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, GetAvatarItemHeight());
                    var participantRecyclerLayoutManager = participantRecyclerView.GetLayoutManager() as RecyclerLinearLayoutManager;
                    // There is one avatar per participant, and clicks are forwarded with the
                    // tapped holder so the handler can resolve which participant it was.
                    var participantRecyclerViewAdapter = new RecyclerViewAdapter(viewModel.Movie.Participants.Count())
                    {
                        ViewResourceProvider = subPosition => Resource.Layout.view_avatar,
                        InitializationProvider = (viewHolder, viewResource) => InitializeParticipant(viewHolder),
                        BindingProvider = (viewHolder, subPosition) => BindParticipant(viewHolder, subPosition),
                        ClickedHandler = viewHolder => ParticipantClicked(viewHolder),
                    };
                    participantRecyclerView.SetAdapter(participantRecyclerViewAdapter);
                    innerAdapters[position] = participantRecyclerViewAdapter;
                    // The existing decoration is reused, as in the other carousels, so rebinding
                    // does not double the gaps.
                    SpaceItemDecoration participantItemDecoration;
                    if (participantRecyclerView.ItemDecorationCount > 0)
                    {
                        participantItemDecoration = participantRecyclerView.GetItemDecorationAt(0) as SpaceItemDecoration;
                    }
                    else
                    {
                        participantItemDecoration = new SpaceItemDecoration();
                        participantRecyclerView.AddItemDecoration(participantItemDecoration);
                    }
                    // Every avatar but the last gets the usual gap after it. With 5 participants,
                    // position 4 gets 0.
                    participantItemDecoration.HorizontalSpaceProvider = subPosition => subPosition == viewModel.Movie.Participants.Count() - 1 ? 0 : GetInterItemSpacing();
                    // The participant carousel's scroll offset is restored from the view model
                    // when one is saved. Otherwise the carousel scrolls to the start.
                    if (viewModel.SavedInnerLayoutManagerStates.ContainsKey(position))
                        participantRecyclerLayoutManager.OnRestoreInstanceState(viewModel.SavedInnerLayoutManagerStates[position]);
                    else
                        participantRecyclerLayoutManager.ScrollToPosition(0);
                    break;

                // In the footer each metadata block is a labelled row that is shown only when its
                // value is present. Labels come from localization keys and values come straight
                // from viewModel.Movie.
                case Item.Footer:
                    var formatLinearLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_format);
                    // A whitespace-only format hides the block, but its label and value are still
                    // assigned.
                    formatLinearLayout.Visibility = !string.IsNullOrWhiteSpace(viewModel.Movie.Format) ? ViewStates.Visible : ViewStates.Gone;
                    var formatTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_format_title);
                    formatTitleTextView.Text = localizationService.Get("Views:Video:FormatLabel");
                    var formatTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_format);
                    formatTextView.Text = viewModel.Movie.Format;

                    var originalTitleLinearLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_original_title);
                    originalTitleLinearLayout.Visibility = !string.IsNullOrWhiteSpace(viewModel.Movie.OriginalTitle) ? ViewStates.Visible : ViewStates.Gone;
                    var originalTitleTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_original_title_title);
                    originalTitleTitleTextView.Text = localizationService.Get("Views:Video:OriginalTitleLabel");
                    var originalTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_original_title);
                    originalTitleTextView.Text = viewModel.Movie.OriginalTitle;

                    var originalLanguagesLinearLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_original_languages);
                    // Language lists are joined with ", ". For example, two entries "English" and
                    // "French" display as "English, French".
                    if (viewModel.Movie.OriginalLanguages != null && viewModel.Movie.OriginalLanguages.Any())
                    {
                        originalLanguagesLinearLayout.Visibility = ViewStates.Visible;
                        var originalLanguagesTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_original_languages_title);
                        originalLanguagesTitleTextView.Text = localizationService.Get("Views:Video:OriginalLanguagesLabel");
                        var originalLanguagesTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_original_languages);
                        originalLanguagesTextView.Text = String.Join(", ", viewModel.Movie.OriginalLanguages);
                    }
                    else
                    {
                        originalLanguagesLinearLayout.Visibility = ViewStates.Gone;
                    }

                    var furtherTitlesLinearLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_further_titles);
                    if (viewModel.Movie.FurtherTitles != null && viewModel.Movie.FurtherTitles.Any())
                    {
                        furtherTitlesLinearLayout.Visibility = ViewStates.Visible;
                        var furtherTitlesTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_further_titles_title);
                        furtherTitlesTitleTextView.Text = localizationService.Get("Views:Video:FurtherTitlesLabel");
                        var furtherTitlesTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_further_titles);
                        // Further titles are joined with newlines instead of commas, so each title
                        // gets its own line.
                        furtherTitlesTextView.Text = string.Join("\n", viewModel.Movie.FurtherTitles);
                    }
                    else
                    {
                        furtherTitlesLinearLayout.Visibility = ViewStates.Gone;
                    }

                    var audioLanguagesLinearLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_audio_languages);
                    if (viewModel.Movie.AudioLanguages != null && viewModel.Movie.AudioLanguages.Any())
                    {
                        audioLanguagesLinearLayout.Visibility = ViewStates.Visible;
                        var audioLanguagesTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_audio_languages_title);
                        audioLanguagesTitleTextView.Text = localizationService.Get("Views:Video:AudioLanguagesLabel");
                        var audioLanguagesTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_audio_languages);
                        audioLanguagesTextView.Text = String.Join(", ", viewModel.Movie.AudioLanguages);
                    }
                    else
                    {
                        audioLanguagesLinearLayout.Visibility = ViewStates.Gone;
                    }

                    var audioDescriptionLanguagesLinearLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_audio_description_languages);
                    if (viewModel.Movie.AudioDescriptionLanguages != null && viewModel.Movie.AudioDescriptionLanguages.Any())
                    {
                        audioDescriptionLanguagesLinearLayout.Visibility = ViewStates.Visible;
                        var audioDescriptionLanguagesTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_audio_description_languages_title);
                        audioDescriptionLanguagesTitleTextView.Text = localizationService.Get("Views:Video:AudioDescriptionLanguagesLabel");
                        var audioDescriptionLanguagesTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_audio_description_languages);
                        audioDescriptionLanguagesTextView.Text = String.Join(", ", viewModel.Movie.AudioDescriptionLanguages);
                    }
                    else
                    {
                        audioDescriptionLanguagesLinearLayout.Visibility = ViewStates.Gone;
                    }

                    var ageRatingsLinearLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_age_ratings);
                    if (viewModel.Movie.AgeRatings != null && viewModel.Movie.AgeRatings.Any())
                    {
                        ageRatingsLinearLayout.Visibility = ViewStates.Visible;
                        var ageRatingsTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_age_ratings_title);
                        ageRatingsTitleTextView.Text = localizationService.Get("Views:Video:AgeRatingsLabel");
                        var ageRatingsTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_age_ratings);
                        // Each age rating becomes one entry. The name is shown alone when it has
                        // no content warnings; otherwise the warnings value is appended in
                        // parentheses after the name. The entries are then joined with ", ".
                        var ageRatingTexts = new List<string>();
                        foreach (var ageRating in viewModel.Movie.AgeRatings)
                        {
                            if (ageRating.ContentWarnings == null || !ageRating.ContentWarnings.Any())
                                ageRatingTexts.Add(ageRating.Name);
                            else
                                ageRatingTexts.Add(ageRating.Name + " (" + ageRating.ContentWarnings + ")");
                        }
                        ageRatingsTextView.Text = String.Join(", ", ageRatingTexts);
                    }
                    else
                    {
                        ageRatingsLinearLayout.Visibility = ViewStates.Gone;
                    }

                    var subtitleLanguagesLinearLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_subtitle_languages);
                    if (viewModel.Movie.SubtitleLanguages != null && viewModel.Movie.SubtitleLanguages.Any())
                    {
                        subtitleLanguagesLinearLayout.Visibility = ViewStates.Visible;
                        var subtitleLanguagesTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle_languages_title);
                        subtitleLanguagesTitleTextView.Text = localizationService.Get("Views:Video:SubtitleLanguagesLabel");
                        var subtitleLanguagesTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle_languages);
                        subtitleLanguagesTextView.Text = string.Join(", ", viewModel.Movie.SubtitleLanguages);
                    }
                    else
                    {
                        subtitleLanguagesLinearLayout.Visibility = ViewStates.Gone;
                    }

                    var closedCaptionLanguagesLinearLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_closed_caption_languages);
                    if (viewModel.Movie.ClosedCaptionLanguages != null && viewModel.Movie.ClosedCaptionLanguages.Any())
                    {
                        closedCaptionLanguagesLinearLayout.Visibility = ViewStates.Visible;
                        var closedCaptionLanguagesTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_closed_caption_languages_title);
                        closedCaptionLanguagesTitleTextView.Text = localizationService.Get("Views:Video:ClosedCaptionLanguagesLabel");
                        var closedCaptionLanguagesTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_closed_caption_languages);
                        closedCaptionLanguagesTextView.Text = string.Join(", ", viewModel.Movie.ClosedCaptionLanguages);
                    }
                    else
                    {
                        closedCaptionLanguagesLinearLayout.Visibility = ViewStates.Gone;
                    }

                    var ageRecommendationLinearLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_age_recommendation);
                    // This block shows whenever AgeRecommendation is non-null, including 0, unlike
                    // the header, which treats 0 like null. Its title is the tenant's
                    // AgeRecommendationProvider text, and the value is formatted by
                    // GetStartingAge.
                    ageRecommendationLinearLayout.Visibility = viewModel.Movie.AgeRecommendation != null ? ViewStates.Visible : ViewStates.Gone;
                    var ageRecommendationTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_age_recommendation_title);
                    ageRecommendationTitleTextView.Text = viewModel.Tenant.AgeRecommendationProvider;
                    var startingAgeTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_age_recommendation);
                    startingAgeTextView.Text = viewModel.Movie.AgeRecommendation == null ? null : localizationService.GetStartingAge(viewModel.Movie.AgeRecommendation.Value);

                    var ratingsLinearLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_ratings);
                    if (viewModel.Movie.Ratings != null && viewModel.Movie.Ratings.Any())
                    {
                        ratingsLinearLayout.Visibility = ViewStates.Visible;
                        var ratingsTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_ratings_title);
                        ratingsTitleTextView.Text = localizationService.Get("Views:Video:RatingsLabel");
                        var ratingsTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_ratings);
                        // Ratings are listed one per line, each converted to text by string.Join.
                        ratingsTextView.Text = string.Join("\n", viewModel.Movie.Ratings);
                    }
                    else
                    {
                        ratingsLinearLayout.Visibility = ViewStates.Gone;
                    }

                    var furtherLinksLinearLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_further_links);
                    // Further links are shown as a vertical list inside the footer. Its adapter is
                    // recorded under the footer's outer position, and there is no scroll-state
                    // restore for it.
                    if (viewModel.Movie.FurtherLinks != null && viewModel.Movie.FurtherLinks.Any())
                    {
                        furtherLinksLinearLayout.Visibility = ViewStates.Visible;
                        var furtherLinksTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_further_links_title);
                        furtherLinksTitleTextView.Text = localizationService.Get("Views:Video:FurtherLinksLabel");
                        var furtherLinksRecyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view_further_links);
                        var furtherLinksRecyclerLayoutManager = furtherLinksRecyclerView.GetLayoutManager() as RecyclerLinearLayoutManager;
                        // There is one entry per further link, laid out with
                        // view_vertical_further_link. Taps pass the holder to FurtherLinkClicked.
                        var furtherLinksRecyclerViewAdapter = new RecyclerViewAdapter(viewModel.Movie.FurtherLinks.Count())
                        {
                            ViewResourceProvider = subPosition => Resource.Layout.view_vertical_further_link,
                            InitializationProvider = (viewHolder, viewResource) => InitializeFurtherLink(viewHolder),
                            BindingProvider = (viewHolder, subPosition) => BindFurtherLink(viewHolder, subPosition),
                            ClickedHandler = viewHolder => FurtherLinkClicked(viewHolder),
                        };
                        furtherLinksRecyclerView.SetAdapter(furtherLinksRecyclerViewAdapter);
                        innerAdapters[position] = furtherLinksRecyclerViewAdapter;
                        SpaceItemDecoration furtherLinksItemDecoration;
                        // The first existing decoration is reused, so rebinding the footer does
                        // not stack vertical gaps.
                        if (furtherLinksRecyclerView.ItemDecorationCount > 0)
                        {
                            furtherLinksItemDecoration = furtherLinksRecyclerView.GetItemDecorationAt(0) as SpaceItemDecoration;
                        }
                        else
                        {
                            furtherLinksItemDecoration = new SpaceItemDecoration();
                            furtherLinksRecyclerView.AddItemDecoration(furtherLinksItemDecoration);
                        }
                        // Every link except the last gets a 6 dp gap below it, converted to pixels
                        // and truncated by the int cast. At density 2.625, 6 dp is 15.75 px, which
                        // becomes 15. With 3 links, positions 0 and 1 get the gap and position 2
                        // gets 0.
                        furtherLinksItemDecoration.VerticalSpaceProvider = subPosition => subPosition == viewModel.Movie.FurtherLinks.Count() - 1 ? 0 : (int)Resources.DisplayMetrics.DpToPx(6.0);
                    }
                    else
                    {
                        furtherLinksLinearLayout.Visibility = ViewStates.Gone;
                    }
                    break;
            }
        }
    }
}
