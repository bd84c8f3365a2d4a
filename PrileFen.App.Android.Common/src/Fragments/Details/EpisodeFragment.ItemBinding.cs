/*
 * Fills one row of the episode details list with data from the view model, choosing what to bind
 * by the kind of item stored at that row's position. The header row gets the artwork, text, badges
 * and the play, watchlist and download buttons, which reflect the fragment's isStartingEpisode,
 * isTogglingWatchlist and isStartingDownload flags. The episodes, bonus videos, awards,
 * suggestions and participants rows each get a fresh horizontal inner adapter, which is kept in
 * innerAdapters under the outer position. Their scroll offset is restored from
 * viewModel.SavedInnerLayoutManagerStates under that same key. The footer lists metadata rows and,
 * when present, a vertical list of further links. Event handlers are always removed before being
 * added, so a recycled holder that is bound many times keeps exactly one subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using AndroidX.RecyclerView.Widget;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Downloads;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Details;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.BonusVideos;
using PrileFen.App.Common.Services.Vod.Seasons;
using PrileFen.App.Common.Services.Vod.Videos;
using Google.Android.Material.Button;
using Resource = _Microsoft.Android.Resource.Designer.Resource;

namespace PrileFen.App.Android.Common.Fragments.Details
{
    public partial class EpisodeFragment : Fragment, IFragmentResultListener, AndroidX.Activity.Result.IActivityResultCallback
    {
        /// <summary>
        /// Called once for each outer row position that is bound. ElementAt walks items to that
        /// index and throws ArgumentOutOfRangeException if the position is past the end, so items
        /// must already match the outer adapter's count. An item kind that matches none of the
        /// branches leaves the holder untouched.
        /// </summary>
        private void BindContentItem(RecyclerViewHolder viewHolder, int position) {
			// Retrieve the item state
			Item item = items.ElementAt(position);

			// Bind the item
			if (item == Item.Header)
			{
				// Determine the image size
				int imageWidth = recyclerView.Width;
				// Clamps 80% of the list height to between 400dp and 800dp in pixels. For example,
				// at density 2 with a 2500 px list, 0.8 × 2500 = 2000, which is raised to at least
				// 800 and then capped at 1600. The cast to int drops any fraction.
				int imageHeight = (int)Math.Min(Math.Max(recyclerView.Height * 0.8, Resources.DisplayMetrics.DpToPx(400)), Resources.DisplayMetrics.DpToPx(800));

				// Bind the background image
				ImageView backgroundImageView = viewHolder.GetView<ImageView>(Resource.Id.image_view_background);
				// The layout parameters are replaced on every bind so that a recycled header picks
				// up the current list height. The same height is passed to LoadImage below, so the
				// image request matches the view it fills.
				backgroundImageView.LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, imageHeight);

				// Bind the subtitle
				viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle).Text = viewModel.Episode.TitleAndEpisodeNumberTitleAndSeason;

				// Bind the title
				viewHolder.GetView<TextView>(Resource.Id.text_view_title).Text = viewModel.Episode.Season.Series.Title;

				// Bind the secondary title
				TextView textViewMetadataSummary = viewHolder.GetView<TextView>(Resource.Id.text_view_metadata_summary);
				// Gone rather than Invisible, so an empty summary leaves no blank gap in the
				// header.
				textViewMetadataSummary.Visibility = !string.IsNullOrWhiteSpace(viewModel.Episode.MetadataSummary) ? ViewStates.Visible : ViewStates.Gone;
				textViewMetadataSummary.Text = viewModel.Episode.MetadataSummary;

				// Bind the synopsis
				DarkMoreTextView synopsisView = viewHolder.GetView<DarkMoreTextView>(Resource.Id.dark_more_text_view_synopsis);
				// GetSynopsis is called here and again on the next line, so both the visibility
				// and the text depend on it returning the same value.
				synopsisView.Visibility = !string.IsNullOrWhiteSpace(GetSynopsis()) ? ViewStates.Visible : ViewStates.Gone;
				// Newlines become spaces, and then any run of two or more plain spaces is
				// collapsed to one. For example, "a\n\nb" becomes "a  b" and then "a b". Tabs are
				// left as they are. A null synopsis yields an empty string rather than null.
				synopsisView.Text = Regex.Replace((GetSynopsis() ?? string.Empty).Replace('\n', ' '), @"[ ]([ ])+", " ");
				// Removing first keeps one handler per view across repeated binds. Without it,
				// each rebind would add another SynopsisClicked, and one tap would fire it several
				// times. Removing a handler that is not attached does nothing.
				synopsisView.MoreClicked -= SynopsisClicked;
				synopsisView.MoreClicked += SynopsisClicked;

				// Bind the estimated runtime
				TextView runtimeView = viewHolder.GetView<TextView>(Resource.Id.text_view_estimated_runtime);
				// With no runtime the text is cleared, which keeps a recycled holder from showing
				// the previous episode's value.
				runtimeView.Text = viewModel.Episode.Runtime.HasValue ? localizationService.GetEstimatedRuntime(viewModel.Episode.Runtime.Value) : null;

				// Bind the resolution
				FrameLayout resolutionFrameLayout = viewHolder.GetView<FrameLayout>(Resource.Id.frame_layout_resolution);
				// The resolution badge is shown only when the episode has a resolution, and its
				// text is cleared otherwise.
				resolutionFrameLayout.Visibility = viewModel.Episode.Resolution != null ? ViewStates.Visible : ViewStates.Gone;
				TextView resolutionView = viewHolder.GetView<TextView>(Resource.Id.text_view_resolution);
				resolutionView.Text = viewModel.Episode.Resolution != null ? localizationService.GetResolution(viewModel.Episode.Resolution.Value) : null;

				// Bind the age rating
				FrameLayout ageRatingFrameLayout = viewHolder.GetView<FrameLayout>(Resource.Id.frame_layout_age_rating);
				ageRatingFrameLayout.Visibility = viewModel.Episode.Season.PrimaryAgeRating != null ? ViewStates.Visible : ViewStates.Gone;
				// The rating name is read with ?., so a missing primary rating clears the text
				// while the frame above hides.
				viewHolder.GetView<TextView>(Resource.Id.text_view_age_rating).Text = viewModel.Episode.Season.PrimaryAgeRating?.Name;

				// Bind the age recommendation
				AgeRecommendationView ageRecommendationView = viewHolder.GetView<AgeRecommendationView>(Resource.Id.age_recommendation_view);
				TextView ageRecommendationTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_age_recommendation);

				// A recommendation of 0 is handled like a missing one. Both set the view's age to
				// -1 and clear the label. The footer below checks only for null, so there a 0
				// still shows.
				if (viewModel.Episode.Season.AgeRecommendation == null || viewModel.Episode.Season.AgeRecommendation == 0)
				{
					ageRecommendationView.Age = -1;
					ageRecommendationTextView.Text = null;
				}
				else
				{
					ageRecommendationView.Age = viewModel.Episode.Season.AgeRecommendation.Value;
					ageRecommendationTextView.Text = viewModel.Episode.Season.AgeRecommendation.Value.ToString();
				}

				// Bind the play button
				viewHolder.GetView<LoadingView>(Resource.Id.loading_view_play).SetIsLoading(isStartingEpisode, true);
				View playButton = viewHolder.GetView<MaterialButton>(Resource.Id.button_play);
				// The button is enabled only while the episode is active and no start is in
				// progress. Once the flag is cleared, a later rebind enables it again.
				playButton.Enabled = viewModel.Episode.IsActive.Value && !isStartingEpisode;
				playButton.Click -= PlayClicked;
				playButton.Click += PlayClicked;

				// Bind the play info label
				TextView playCaptionTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_play_caption);
				playCaptionTextView.Text = viewModel.Episode.ActiveInformation;
				// The caption collapses when ActiveInformation is null, empty or whitespace.
				playCaptionTextView.Visibility = string.IsNullOrWhiteSpace(viewModel.Episode.ActiveInformation) ? ViewStates.Gone : ViewStates.Visible;

				// Bind the watchlist button
				viewHolder.GetView<LoadingView>(Resource.Id.loading_view_watchlist).SetIsLoading(isTogglingWatchlist, true);
				MaterialButton watchlistButton = viewHolder.GetView<MaterialButton>(Resource.Id.button_watchlist);
				// Only the enabled state follows isTogglingWatchlist. The icon comes from
				// viewModel.IsOnWatchlist, so the view model must already hold the new watchlist
				// state before the row is rebound.
				watchlistButton.Enabled = !isTogglingWatchlist;

				if (viewModel.IsOnWatchlist) {
					watchlistButton.SetIconResource(Resource.Drawable.icon_on_watchlist);
				} else {
					watchlistButton.SetIconResource(Resource.Drawable.icon_not_on_watchlist);
				}

				watchlistButton.Click -= WatchlistClicked;
				watchlistButton.Click += WatchlistClicked;

				// Bind the download button
				LoadingView downloadLoadingView = viewHolder.GetView<LoadingView>(Resource.Id.loading_view_download);
				downloadLoadingView.SetIsLoading(isStartingDownload, true);
				// For an inactive episode the whole download loading view is hidden. The button's
				// enabled state, icon and text are still set below regardless.
				downloadLoadingView.Visibility = viewModel.Episode.IsActive.Value ? ViewStates.Visible : ViewStates.Gone;

				MaterialButton downloadButton = viewHolder.GetView<MaterialButton>(Resource.Id.button_download);
				downloadButton.Enabled = !isStartingDownload;

				// The checks run in order: Downloaded, then Downloading, then Paused. No download,
				// or any other state, falls through to the plain download button.
				if (viewModel.Download != null && viewModel.Download.State == DownloadState.Downloaded) {
					downloadButton.SetIconResource(Resource.Drawable.icon_downloaded);
					downloadButton.Text = localizationService.Get("Views:Video:DownloadedButton");
				}
				else if (viewModel.Download != null && viewModel.Download.State == DownloadState.Downloading) {
					downloadButton.SetIconResource(Resource.Drawable.icon_downloading);
					// Progress is a fraction that is scaled to percent and rounded with
					// Math.Round's default to-even rule. For example, 0.456 shows "46%" and 0.125
					// shows "12%". Progress must have a value whenever the state is Downloading or
					// Paused.
					downloadButton.Text = $"{Math.Round(viewModel.Download.Progress.Value * 100)}%";
				}
				else if (viewModel.Download != null && viewModel.Download.State == DownloadState.Paused) {
					downloadButton.SetIconResource(Resource.Drawable.icon_download_paused);
					downloadButton.Text = $"{Math.Round(viewModel.Download.Progress.Value * 100)}%";
				}
				else {
					downloadButton.SetIconResource(Resource.Drawable.icon_download);
					downloadButton.Text = localizationService.Get("Views:Video:DownloadButton");
				}

				downloadButton.Click -= DownloadClicked;
				downloadButton.Click += DownloadClicked;

				// Bind the primary participants
				LinearLayout primaryParticipantsLinearLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_primary_participants);
				TextView primaryParticipantsTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_primary_participants_title);
				TextView primaryParticipantsTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_primary_participants);

				// The block is hidden when the list is null or empty. Otherwise the names are
				// joined as "A, B, C". The heading is cleared when no participant kind is set.
				if (viewModel.Episode.PrimaryParticipants != null && viewModel.Episode.PrimaryParticipants.Any()) {
					primaryParticipantsTextView.Text = string.Join(", ", viewModel.Episode.PrimaryParticipants?.Select(p => p.Name));
					primaryParticipantsTitleTextView.Text = viewModel.Episode.PrimaryParticipantsKind == null ? null : localizationService.GetParticipantKind(viewModel.Episode.PrimaryParticipantsKind.Value, null);
					primaryParticipantsLinearLayout.Visibility = ViewStates.Visible;
				} else {
					primaryParticipantsLinearLayout.Visibility = ViewStates.Gone;
				}

				// Bind the secondary participants
				LinearLayout secondaryParticipantsLinearLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_secondary_participants);
				TextView secondaryParticipantsTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_secondary_participants_title);
				TextView secondaryParticipantsTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_secondary_participants);

				// This mirrors the primary block, using the secondary participants and their kind.
				if (viewModel.Episode.SecondaryParticipants != null && viewModel.Episode.SecondaryParticipants.Any()) {
					secondaryParticipantsTextView.Text = string.Join(", ", viewModel.Episode.SecondaryParticipants?.Select(p => p.Name));
					secondaryParticipantsTitleTextView.Text = viewModel.Episode.SecondaryParticipantsKind == null ? null : localizationService.GetParticipantKind(viewModel.Episode.SecondaryParticipantsKind.Value, null);
					secondaryParticipantsLinearLayout.Visibility = ViewStates.Visible;
				} else {
					secondaryParticipantsLinearLayout.Visibility = ViewStates.Gone;
				}

				// Bind the background image
				JpegImage backgroundImage = viewModel.Episode.BackgroundImage ?? viewModel.Episode.ThumbnailImage;
				// The thumbnail is used when there is no background image. The focal point
				// coordinates are optional and passed through as null when absent. The width is
				// the list width read at the start of the header branch.
				imagingService.LoadImage(backgroundImage, imageWidth, imageHeight, this, backgroundImageView, backgroundImage?.FocalPoint?.X, backgroundImage?.FocalPoint?.Y, true);
			}
			else if (item == Item.Episodes)
			{
				// Bind the selection area
				View selectionLinearLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_selection);
				View selectionView = viewHolder.GetView<View>(Resource.Id.view_selection);
				TextView selectionTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
				// The label always shows the selected season, whether or not switching seasons is
				// possible.
				selectionTextView.Text = viewModel.SelectedSeason.TitleOrSeasonNumberTitle;
				ImageView selectionImageView = viewHolder.GetView<ImageView>(Resource.Id.image_view_selection);

				// With fewer than two seasons, or none known, the selector looks like plain text:
				// the indicator and arrow are hidden and the primary text colour is used.
				// Otherwise the label and arrow are tinted with the tenant's highlight colour.
				if (viewModel.Seasons == null || viewModel.Seasons.Count() < 2) {
					selectionView.Visibility = ViewStates.Gone;
					selectionTextView.SetTextColor(this.GetColor(Resource.Color.text_primary));
					selectionImageView.Visibility = ViewStates.Gone;
				}
				else {
					selectionView.Visibility = ViewStates.Visible;
					selectionTextView.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
					ImageViewCompat.SetImageTintList(selectionImageView, viewModel.Tenant.HighlightColor.ToColorStateList());
					selectionImageView.Visibility = ViewStates.Visible;
				}

				// Bind the list of episodes
				RecyclerView recyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
				// The row height comes from GetEpisodeItemHeight and is set on every bind, so a
				// recycled holder is resized for the current content.
				recyclerView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, GetEpisodeItemHeight());
				RecyclerLinearLayoutManager layoutManager = recyclerView.GetLayoutManager() as RecyclerLinearLayoutManager;
				// A new adapter is built on every bind. Its item count is fixed now, at 0 when the
				// selected season's episodes are null. If the episode list changes later, the row
				// needs another bind to pick up the new count.
				var innerAdapter = new RecyclerViewAdapter(viewModel.EpisodesOfSelectedSeason == null ? 0 : viewModel.EpisodesOfSelectedSeason.Count()) {
					ViewResourceProvider =
						(int subPosition) => {
							return Resource.Layout.view_bottom_summary_box;
						},
					InitializationProvider =
						(RecyclerViewHolder viewHolder, int viewResource) => {
							InitializeEpisode(viewHolder);
						},
					BindingProvider =
						(RecyclerViewHolder viewHolder, int subPosition) => {
							BindEpisode(viewHolder, subPosition);
						},
					UnbindingProvider =
						(RecyclerViewHolder viewHolder) => {
							UnbindEpisode(viewHolder);
						},
					ClickedHandler =
						(RecyclerViewHolder viewHolder) => {
							EpisodeClicked(viewHolder);
						},
				};
				recyclerView.SetAdapter(innerAdapter);
				// This replaces whatever adapter was stored for this outer position before.
				innerAdapters[position] = innerAdapter;
				SpaceItemDecoration spaceItemDecoration;

				// A recycled holder keeps the decoration it was given the first time. Reusing it
				// stops the spacing from stacking up with each bind. This relies on index 0 being
				// the SpaceItemDecoration added here.
				if (recyclerView.ItemDecorationCount > 0) {
					spaceItemDecoration = recyclerView.GetItemDecorationAt(0) as SpaceItemDecoration;
				}
				else {
					spaceItemDecoration = new SpaceItemDecoration();
					recyclerView.AddItemDecoration(spaceItemDecoration);
				}

				// The provider runs at layout time and reads the view model then. Every item
				// except the last gets inter-item spacing. For example, with 5 episodes, positions
				// 0 to 3 get the spacing and position 4 gets 0. With null episodes the last index
				// is -1, so no position matches.
				spaceItemDecoration.HorizontalSpaceProvider = (int subPosition) => {
					bool isLast = subPosition == (viewModel.EpisodesOfSelectedSeason == null ? 0 : viewModel.EpisodesOfSelectedSeason.Count())- 1;
					return isLast ? 0 : GetInterItemSpacing();
				};

				// The saved state is keyed by outer position. Without a saved state the list
				// scrolls to 0, so a recycled holder does not keep the scroll offset of another
				// row.
				if (viewModel.SavedInnerLayoutManagerStates.ContainsKey(position)) {
					layoutManager.OnRestoreInstanceState(viewModel.SavedInnerLayoutManagerStates[position]);
				}
				else {
					layoutManager.ScrollToPosition(0);
				}

				// The click handler is attached even when there is only one season. Only the
				// visual cue differs between the two cases.
				selectionLinearLayout.Click -= SeasonClicked;
				selectionLinearLayout.Click += SeasonClicked;
			}
			else if (item == Item.BonusVideos)
			{
				// Bind the title
				TextView headerTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);

				// Bonus videos plus an active trailer give the combined heading, and bonus videos
				// alone give the bonus heading. Every other case, including a trailer alone, gets
				// the trailer heading. The trailer test combines the episode's season HasTrailer
				// with the selected season's IsTrailerActive.
				if (viewModel.SelectedSeason.BonusVideos.Any() && (viewModel.Episode.Season.HasTrailer.Value && viewModel.SelectedSeason.IsTrailerActive.Value)) {
					headerTextView.Text = localizationService.Get("Views:Episode:TrailerAndBonusVideosHeader");
				}
				else if (viewModel.SelectedSeason.BonusVideos.Any()) {
					headerTextView.Text = localizationService.Get("Views:Episode:BonusVideosHeader");
				}
				else {
					headerTextView.Text = localizationService.Get("Views:Episode:TrailerHeader");
				}

				// Bind the list of thumbnails
				RecyclerView recyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
				recyclerView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, GetBonusVideoItemHeight());
				RecyclerLinearLayoutManager layoutManager = recyclerView.GetLayoutManager() as RecyclerLinearLayoutManager;
				// One extra slot is counted when that trailer test holds. For example, 3 bonus
				// videos with the trailer give 4 items.
				var innerAdapter = new RecyclerViewAdapter(viewModel.SelectedSeason.BonusVideos.Count() + (viewModel.Episode.Season.HasTrailer.Value && viewModel.SelectedSeason.IsTrailerActive.Value ? 1 : 0)) {
					ViewResourceProvider =
						(int subPosition) => {
							return Resource.Layout.view_thumbnail;
						},
					InitializationProvider =
						(RecyclerViewHolder viewHolder, int viewResource) => {
							InitializeBonusVideo(viewHolder);
						},
					BindingProvider =
						(RecyclerViewHolder viewHolder, int subPosition) => {
							BindBonusVideo(viewHolder, subPosition);
						},
					UnbindingProvider =
						(RecyclerViewHolder viewHolder) => {
							UnbindBonusVideo(viewHolder);
						},
					ClickedHandler =
						(RecyclerViewHolder viewHolder) => {
							BonusVideoClicked(viewHolder);
						},
				};
				recyclerView.SetAdapter(innerAdapter);
				innerAdapters[position] = innerAdapter;
				SpaceItemDecoration spaceItemDecoration;

				if (recyclerView.ItemDecorationCount > 0) {
					spaceItemDecoration = recyclerView.GetItemDecorationAt(0) as SpaceItemDecoration;
				}
				else {
					spaceItemDecoration = new SpaceItemDecoration();
					recyclerView.AddItemDecoration(spaceItemDecoration);
				}

				spaceItemDecoration.HorizontalSpaceProvider = (int subPosition) => {
					// When the trailer counts, subPosition 0 gets three times the normal spacing.
					// Other items get single spacing and the last gets 0. With spacing 16, 3 bonus
					// videos and the trailer, the gaps are 48, 16, 16 and 0. With only the
					// trailer, this first check returns 48 even for the sole item.
					if (subPosition == 0 && (viewModel.Episode.Season.HasTrailer.Value && viewModel.SelectedSeason.IsTrailerActive.Value)) {
						return 3 * GetInterItemSpacing();
					}

					// The end index repeats the count used to size the adapter, so the two stay in
					// step as long as both read the same view model state.
					var isLast = subPosition == viewModel.SelectedSeason.BonusVideos.Count() + ((viewModel.Episode.Season.HasTrailer.Value && viewModel.SelectedSeason.IsTrailerActive.Value) ? 1 : 0) - 1;
					return isLast ? 0 : GetInterItemSpacing();
				};

				if (viewModel.SavedInnerLayoutManagerStates.ContainsKey(position)) {
					layoutManager.OnRestoreInstanceState(viewModel.SavedInnerLayoutManagerStates[position]);
				}
				else {
					layoutManager.ScrollToPosition(0);
				}
			}
			else if (item == Item.Awards)
			{
				// Bind the list of awards
				RecyclerView recyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
				recyclerView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, GetAwardItemHeight());
				RecyclerLinearLayoutManager layoutManager = recyclerView.GetLayoutManager() as RecyclerLinearLayoutManager;
				// The award count comes from the series, not the season. Every award click goes to
				// the same handler, with no holder passed.
				var innerAdapter = new RecyclerViewAdapter(viewModel.Episode.Season.Series.Awards.Count()) {
					ViewResourceProvider =
						(int subPosition) => {
							return Resource.Layout.view_award;
						},
					InitializationProvider =
						(RecyclerViewHolder viewHolder, int viewResource) => {
							InitializeAward(viewHolder);
						},
					BindingProvider =
						(RecyclerViewHolder viewHolder, int subPosition) => {
							BindAward(viewHolder, subPosition);
						},
					ClickedHandler =
						(RecyclerViewHolder viewHolder) => {
							AwardClicked();
						},
				};
				recyclerView.SetAdapter(innerAdapter);
				innerAdapters[position] = innerAdapter;
				SpaceItemDecoration spaceItemDecoration;

				if (recyclerView.ItemDecorationCount > 0) {
					spaceItemDecoration = recyclerView.GetItemDecorationAt(0) as SpaceItemDecoration;
				}
				else {
					spaceItemDecoration = new SpaceItemDecoration();
					recyclerView.AddItemDecoration(spaceItemDecoration);
				}

				// Every award except the last is followed by inter-item spacing.
				spaceItemDecoration.HorizontalSpaceProvider = (int subPosition) => {
					var isLast = subPosition == viewModel.Episode.Season.Series.Awards.Count() - 1;
					return isLast ? 0 : GetInterItemSpacing();
				};

				if (viewModel.SavedInnerLayoutManagerStates.ContainsKey(position)) {
					layoutManager.OnRestoreInstanceState(viewModel.SavedInnerLayoutManagerStates[position]);
				}
				else {
					layoutManager.ScrollToPosition(0);
				}
			}
			else if (item == Item.Suggestions)
			{
				// Bind the list of thumbnails
				RecyclerView recyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
				recyclerView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, GetSuggestionItemHeight());
				RecyclerLinearLayoutManager layoutManager = recyclerView.GetLayoutManager() as RecyclerLinearLayoutManager;
				// Suggestions exposes Count directly and raises RangeLoaded, so it can fill in
				// ranges after the adapter has been sized.
				var innerAdapter = new RecyclerViewAdapter(viewModel.Episode.Suggestions.Count) {
					ViewResourceProvider =
						(int subPosition) => {
							return Resource.Layout.view_thumbnail;
						},
					InitializationProvider =
						(RecyclerViewHolder viewHolder, int viewResource) => {
							InitializeSuggestion(viewHolder);
						},
					BindingProvider =
						(RecyclerViewHolder viewHolder, int subPosition) => {
							BindSuggestion(viewHolder, subPosition);
						},
					UnbindingProvider =
						(RecyclerViewHolder viewHolder) => {
							UnbindSuggestion(viewHolder);
						},
					ClickedHandler =
						(RecyclerViewHolder viewHolder) => {
							SuggestionClicked(viewHolder);
						},
					LongClickedHandler =
						(RecyclerViewHolder viewHolder) => {
							// The long-click result from SuggestionLongClicked is passed back to
							// the adapter unchanged.
							return SuggestionLongClicked(viewHolder);
						}
				};
				recyclerView.SetAdapter(innerAdapter);
				innerAdapters[position] = innerAdapter;
				SpaceItemDecoration spaceItemDecoration;

				if (recyclerView.ItemDecorationCount > 0) {
					spaceItemDecoration = recyclerView.GetItemDecorationAt(0) as SpaceItemDecoration;
				}
				else {
					spaceItemDecoration = new SpaceItemDecoration();
					recyclerView.AddItemDecoration(spaceItemDecoration);
				}

				spaceItemDecoration.HorizontalSpaceProvider = (int subPosition) => {
					// Count is read at layout time, so the zero gap follows the last suggestion
					// the list holds when spacing is measured.
					var isLast = subPosition == viewModel.Episode.Suggestions.Count - 1;
					return isLast ? 0 : GetInterItemSpacing();
				};

				if (viewModel.SavedInnerLayoutManagerStates.ContainsKey(position)) {
					layoutManager.OnRestoreInstanceState(viewModel.SavedInnerLayoutManagerStates[position]);
				}
				else {
					layoutManager.ScrollToPosition(0);
				}

				// This is the same remove-then-add pattern, so repeated binds of this row leave a
				// single RangeLoaded subscription on the suggestions list.
				viewModel.Episode.Suggestions.RangeLoaded -= SuggestionsRangeLoaded;
				viewModel.Episode.Suggestions.RangeLoaded += SuggestionsRangeLoaded;
			}
			else if (item == Item.Participants)
			{
				// Bind the list of participants
				RecyclerView recyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
				// Participant avatars use their own item height, from GetAvatarItemHeight.
				recyclerView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, GetAvatarItemHeight());
				RecyclerLinearLayoutManager layoutManager = recyclerView.GetLayoutManager() as RecyclerLinearLayoutManager;
				var innerAdapter = new RecyclerViewAdapter(viewModel.Episode.Participants.Count()) {
					ViewResourceProvider =
						(int subPosition) => {
							return Resource.Layout.view_avatar;
						},
					InitializationProvider =
						(RecyclerViewHolder viewHolder, int viewResource) => {
							InitializeParticipant(viewHolder);
						},
					BindingProvider =
						(RecyclerViewHolder viewHolder, int subPosition) => {
							BindParticipant(viewHolder, subPosition);
						},
					ClickedHandler =
						(RecyclerViewHolder viewHolder) => {
							ParticipantClicked(viewHolder);
						}
				};
				recyclerView.SetAdapter(innerAdapter);
				innerAdapters[position] = innerAdapter;
				SpaceItemDecoration spaceItemDecoration;

				if (recyclerView.ItemDecorationCount > 0) {
					spaceItemDecoration = recyclerView.GetItemDecorationAt(0) as SpaceItemDecoration;
				}
				else {
					spaceItemDecoration = new SpaceItemDecoration();
					recyclerView.AddItemDecoration(spaceItemDecoration);
				}

				// Every avatar except the last is followed by inter-item spacing.
				spaceItemDecoration.HorizontalSpaceProvider = (int subPosition) => {
					var isLast = subPosition == viewModel.Episode.Participants.Count() - 1;
					return isLast ? 0 : GetInterItemSpacing();
				};

				if (viewModel.SavedInnerLayoutManagerStates.ContainsKey(position)) {
					layoutManager.OnRestoreInstanceState(viewModel.SavedInnerLayoutManagerStates[position]);
				}
				else {
					layoutManager.ScrollToPosition(0);
				}
			}
			else if (item == Item.Footer)
			{
				// Bind the format label
				LinearLayout formatFrameLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_format);
				// The format row hides when the format is blank. Its caption text is still set, so
				// it is ready if a later bind shows the row.
				formatFrameLayout.Visibility = !string.IsNullOrWhiteSpace(viewModel.Episode.Format) ? ViewStates.Visible : ViewStates.Gone;
				TextView formatTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_format_title);
				formatTextView.Text = localizationService.Get("Views:Video:FormatLabel");
				// The same variable is reused for the value view after its caption has been set.
				formatTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_format);
				formatTextView.Text = viewModel.Episode.Format;

				// Bind the original title label
				LinearLayout originalTitleFrameLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_original_title);
				// The original title row follows the same pattern as the format row: it hides when
				// the title is blank, and its caption is set either way.
				originalTitleFrameLayout.Visibility = !string.IsNullOrWhiteSpace(viewModel.Episode.Season.Series.OriginalTitle) ? ViewStates.Visible : ViewStates.Gone;
				TextView originalTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_original_title_title);
				originalTitleTextView.Text = localizationService.Get("Views:Video:OriginalTitleLabel");
				originalTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_original_title);
				originalTitleTextView.Text = viewModel.Episode.Season.Series.OriginalTitle;

				// Bind the original languages label
				LinearLayout originalLanguagesFrameLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_original_languages);

				// Language lists are null-checked before Any, and are shown as a comma-separated
				// line.
				if (viewModel.Episode.Season.Series.OriginalLanguages != null && viewModel.Episode.Season.Series.OriginalLanguages.Any()) {
					originalLanguagesFrameLayout.Visibility = ViewStates.Visible;
					TextView originalLanguagesTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_original_languages_title);
					originalLanguagesTextView.Text = localizationService.Get("Views:Video:OriginalLanguagesLabel");
					originalLanguagesTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_original_languages);
					originalLanguagesTextView.Text = string.Join(", ", viewModel.Episode.Season.Series.OriginalLanguages);
				} else {
					originalLanguagesFrameLayout.Visibility = ViewStates.Gone;
				}

				// Bind the further titles label
				LinearLayout furtherTitlesFrameLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_further_titles);

				if (viewModel.Episode.Season.Series.FurtherTitles != null && viewModel.Episode.Season.Series.FurtherTitles.Any()) {
					furtherTitlesFrameLayout.Visibility = ViewStates.Visible;
					TextView furtherTitlesTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_further_titles_title);
					furtherTitlesTextView.Text = localizationService.Get("Views:Video:FurtherTitlesLabel");
					furtherTitlesTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_further_titles);
					// Further titles are joined with newlines, so each title appears on its own
					// line.
					furtherTitlesTextView.Text = string.Join("\n", viewModel.Episode.Season.Series.FurtherTitles);
				} else {
					furtherTitlesFrameLayout.Visibility = ViewStates.Gone;
				}

				// Bind the audio languages label
				LinearLayout audioLanguagesFrameLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_audio_languages);

				if (viewModel.Episode.AudioLanguages != null && viewModel.Episode.AudioLanguages.Any()) {
					audioLanguagesFrameLayout.Visibility = ViewStates.Visible;
					TextView audioLanguagesTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_audio_languages_title);
					audioLanguagesTextView.Text = localizationService.Get("Views:Video:AudioLanguagesLabel");
					audioLanguagesTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_audio_languages);
					audioLanguagesTextView.Text = string.Join(", ", viewModel.Episode.AudioLanguages);
				} else {
					audioLanguagesFrameLayout.Visibility = ViewStates.Gone;
				}

				// Bind the audio description languages label
				LinearLayout audioDescriptionLanguagesFrameLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_audio_description_languages);

				if (viewModel.Episode.AudioDescriptionLanguages != null && viewModel.Episode.AudioDescriptionLanguages.Any()) {
					audioDescriptionLanguagesFrameLayout.Visibility = ViewStates.Visible;
					TextView audioDescriptionLanguagesTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_audio_description_languages_title);
					audioDescriptionLanguagesTextView.Text = localizationService.Get("Views:Video:AudioDescriptionLanguagesLabel");
					audioDescriptionLanguagesTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_audio_description_languages);
					audioDescriptionLanguagesTextView.Text = string.Join(", ", viewModel.Episode.AudioDescriptionLanguages);
				} else {
					audioDescriptionLanguagesFrameLayout.Visibility = ViewStates.Gone;
				}

				// Bind the age ratings label
				LinearLayout ageRatingsFrameLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_age_ratings);

				if (viewModel.Episode.Season.AgeRatings != null && viewModel.Episode.Season.AgeRatings.Any()) {
					ageRatingsFrameLayout.Visibility = ViewStates.Visible;
					TextView ageRatingsTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_age_ratings_title);
					ageRatingsTextView.Text = localizationService.Get("Views:Video:AgeRatingsLabel");
					ageRatingsTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_age_ratings);
					var lines = new List<string>();
					// ToList takes a snapshot of the ratings before the loop runs.
					foreach (var ageRating in viewModel.Episode.Season.AgeRatings.ToList()) {
						// A rating with no content warnings shows just its name. Otherwise the
						// warnings follow the name in parentheses. The entries are then joined
						// with commas.
						if (ageRating.ContentWarnings == null || !ageRating.ContentWarnings.Any()) {
							lines.Add(ageRating.Name);
						}
						else {
							lines.Add(ageRating.Name + " (" + ageRating.ContentWarnings + ")");
						}
					}
					ageRatingsTextView.Text = string.Join(", ", lines);
				} else {
					ageRatingsFrameLayout.Visibility = ViewStates.Gone;
				}

				// Bind the subtitle languages label
				LinearLayout subtitleLanguagesFrameLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_subtitle_languages);

				// Subtitle languages use the same null-or-empty check and comma join as the other
				// language rows.
				if (viewModel.Episode.SubtitleLanguages != null && viewModel.Episode.SubtitleLanguages.Any()) {
					subtitleLanguagesFrameLayout.Visibility = ViewStates.Visible;
					TextView subtitleLanguagesTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle_languages_title);
					subtitleLanguagesTextView.Text = localizationService.Get("Views:Video:SubtitleLanguagesLabel");
					subtitleLanguagesTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle_languages);
					subtitleLanguagesTextView.Text = string.Join(", ", viewModel.Episode.SubtitleLanguages);
				} else {
					subtitleLanguagesFrameLayout.Visibility = ViewStates.Gone;
				}

				// Bind the closed caption languages label
				LinearLayout closedCaptionLanguagesFrameLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_closed_caption_languages);

				// Closed caption languages follow the same pattern as the subtitle languages.
				if (viewModel.Episode.ClosedCaptionLanguages != null && viewModel.Episode.ClosedCaptionLanguages.Any()) {
					closedCaptionLanguagesFrameLayout.Visibility = ViewStates.Visible;
					TextView closedCaptionLanguagesTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_closed_caption_languages_title);
					closedCaptionLanguagesTextView.Text = localizationService.Get("Views:Video:ClosedCaptionLanguagesLabel");
					closedCaptionLanguagesTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_closed_caption_languages);
					closedCaptionLanguagesTextView.Text = string.Join(", ", viewModel.Episode.ClosedCaptionLanguages);
				} else {
					closedCaptionLanguagesFrameLayout.Visibility = ViewStates.Gone;
				}

				// Bind the age recommendation provider
				LinearLayout ageRecommendationFrameLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_age_recommendation);
				// Unlike the header, this row shows for any non-null recommendation, including 0,
				// and formats it with GetStartingAge.
				ageRecommendationFrameLayout.Visibility = viewModel.Episode.Season.AgeRecommendation != null ? ViewStates.Visible : ViewStates.Gone;
				TextView ageRecommendationTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_age_recommendation_title);
				// The heading is the tenant's provider name as given, not a localized label.
				ageRecommendationTitleTextView.Text = viewModel.Tenant.AgeRecommendationProvider;
				TextView ageRecommendationTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_age_recommendation);
				ageRecommendationTextView.Text = viewModel.Episode.Season.AgeRecommendation != null ? localizationService.GetStartingAge(viewModel.Episode.Season.AgeRecommendation.Value) : null;

				// Bind the further links
				LinearLayout linkFrameLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_further_links);

				// The links list is built only when links exist. In that case
				// innerAdapters[position] holds the links adapter. No scroll state is restored for
				// this vertical list.
				if (viewModel.Episode.FurtherLinks != null && viewModel.Episode.FurtherLinks.Any()) {
					linkFrameLayout.Visibility = ViewStates.Visible;
					TextView linkTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_further_links_title);
					linkTitleTextView.Text = localizationService.Get("Views:Video:FurtherLinksLabel");
					RecyclerView furtherLinksRecyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view_further_links);
					var innerAdapter = new RecyclerViewAdapter(viewModel.Episode.FurtherLinks.Count()) {
						ViewResourceProvider =
							(int subPosition) => {
								return Resource.Layout.view_vertical_further_link;
							},
						InitializationProvider =
							(RecyclerViewHolder viewHolder, int viewResource) => {
								InitializeFurtherLink(viewHolder);
							},
						BindingProvider =
							(RecyclerViewHolder viewHolder, int subPosition) => {
								BindFurtherLink(viewHolder, subPosition);
							},
						ClickedHandler =
							(RecyclerViewHolder viewHolder) => {
								FurtherLinkClicked(viewHolder);
							},
					};
					furtherLinksRecyclerView.SetAdapter(innerAdapter);
					innerAdapters[position] = innerAdapter;
					SpaceItemDecoration spaceItemDecoration;

					if (furtherLinksRecyclerView.ItemDecorationCount > 0) {
						spaceItemDecoration = furtherLinksRecyclerView.GetItemDecorationAt(0) as SpaceItemDecoration;
					}
					else {
						spaceItemDecoration = new SpaceItemDecoration();
						furtherLinksRecyclerView.AddItemDecoration(spaceItemDecoration);
					}

					spaceItemDecoration.VerticalSpaceProvider = (int subPosition) => {
						bool isLast = subPosition == viewModel.Episode.FurtherLinks.Count() - 1;
						// Each link except the last is followed by a 6dp gap, converted for the
						// display density and truncated. For example, at density 3 the gap is 18
						// px.
						return isLast ? 0 : (int)Resources.DisplayMetrics.DpToPx(6);
					};
				} else {
					linkFrameLayout.Visibility = ViewStates.Gone;
				}
			}
		}
    }
}
