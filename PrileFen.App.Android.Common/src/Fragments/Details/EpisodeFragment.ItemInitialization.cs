/*
 * Prepares view holders for the episode details list before any episode data is bound. Given a
 * holder and the layout resource it was inflated from, one if/else branch per layout registers the
 * child views the holder will expose and applies setup that reads only tenant settings, localized
 * strings and the list's width. Tints and captions come from the tenant highlight colour and the
 * localization service. Rows come out stacked or side by side depending on whether the list is
 * narrower than 720 dp. The fields localizationService, viewModel and recyclerView, and the
 * fragment's Activity and Resources, must already be set, since they are dereferenced behind
 * null-forgiving operators.
 */
using System;
using System.Linq;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using AndroidX.RecyclerView.Widget;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels;
using PrileFen.App.Android.Common.ViewModels.Details;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using Google.Android.Material.Button;
using _Microsoft.Android.Resource.Designer;

namespace PrileFen.App.Android.Common.Fragments.Details
{
    public partial class EpisodeFragment : Fragment, IFragmentResultListener, IActivityResultCallback
    {
        /// <summary>
        /// Matches viewResource against each layout id in turn and runs the first branch that
        /// matches. An id that matches none registers nothing and returns without error, so a new
        /// row layout needs its own branch here.
        /// </summary>
        private void InitializeContentItem(RecyclerViewHolder viewHolder, int viewResource)
        {
            // Header row: artwork, title, runtime, badges, synopsis and the play, watchlist and
            // download buttons. Many views are only registered here and get their content later
            // from the holder.
            if (viewResource == Resource.Layout.view_video_header)
            {
                viewHolder.RegisterView<ImageView>(Resource.Id.image_view_background);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_estimated_runtime);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_resolution);
                viewHolder.RegisterView<FrameLayout>(Resource.Id.frame_layout_resolution);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_age_rating);
                viewHolder.RegisterView<FrameLayout>(Resource.Id.frame_layout_age_rating);
                viewHolder.RegisterView<AgeRecommendationView>(Resource.Id.age_recommendation_view);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_age_recommendation);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_play_caption);
                // The subtitle view is forced visible at setup, whatever visibility the layout
                // file gives it.
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_subtitle).Visibility = global::Android.Views.ViewStates.Visible;
                var linearLayoutTopColumns = viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_top_columns);
                var linearLayoutBottomColumns = viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_bottom_columns);
                var linearLayoutAdditional = viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_additional);
                var viewDivider = viewHolder.RegisterView<global::Android.Views.View>(Resource.Id.view_divider);
                var textViewMetadataSummary = viewHolder.RegisterView<TextView>(Resource.Id.text_view_metadata_summary);
                var darkMoreTextViewSynopsis = viewHolder.RegisterView<DarkMoreTextView>(Resource.Id.dark_more_text_view_synopsis);
                // The null-forgiving operator does nothing at runtime, so a null
                // localizationService ends in a NullReferenceException here rather than a skipped
                // label.
                darkMoreTextViewSynopsis.MoreButtonText = localizationService!.Get("Views:Main:EllipsisLabel");
                // The tenant highlight colour is converted once per use. The same colour tints the
                // synopsis more button, all three loading indicators and the three action buttons.
                darkMoreTextViewSynopsis.MoreButtonTint = viewModel!.Tenant.HighlightColor.ToColor();
                var loadingViewPlay = viewHolder.RegisterView<LoadingView>(Resource.Id.loading_view_play);
                // The play, watchlist and download loading views get the same three settings: zero
                // delay, small indicator and highlight tint. Keep the three blocks in step when
                // changing one.
                loadingViewPlay.ProgressIndicatorDelay = TimeSpan.Zero;
                loadingViewPlay.IsSmallProgressIndicator = true;
                loadingViewPlay.ProgressIndicatorTint = viewModel.Tenant.HighlightColor.ToColor();
                var buttonPlay = viewHolder.RegisterView<MaterialButton>(Resource.Id.button_play);
                buttonPlay.Text = localizationService.Get("Views:Episode:PlayButton");
                var loadingViewWatchlist = viewHolder.RegisterView<LoadingView>(Resource.Id.loading_view_watchlist);
                loadingViewWatchlist.ProgressIndicatorDelay = TimeSpan.Zero;
                loadingViewWatchlist.IsSmallProgressIndicator = true;
                loadingViewWatchlist.ProgressIndicatorTint = viewModel.Tenant.HighlightColor.ToColor();
                // Gone, not Invisible, so without the Watchlist feature this loading view takes no
                // space in the row. Visibility is chosen once, from the tenant's feature list at
                // the time the holder is set up.
                loadingViewWatchlist.Visibility = viewModel.Tenant.Features.Contains(Feature.Watchlist) ? global::Android.Views.ViewStates.Visible : global::Android.Views.ViewStates.Gone;
                var buttonWatchlist = viewHolder.RegisterView<MaterialButton>(Resource.Id.button_watchlist);
                buttonWatchlist.Text = localizationService.Get("Views:Video:WatchlistButton");
                var loadingViewDownload = viewHolder.RegisterView<LoadingView>(Resource.Id.loading_view_download);
                loadingViewDownload.ProgressIndicatorDelay = TimeSpan.Zero;
                loadingViewDownload.IsSmallProgressIndicator = true;
                loadingViewDownload.ProgressIndicatorTint = viewModel.Tenant.HighlightColor.ToColor();
                // Unlike play and watchlist, the download button gets no caption here.
                var buttonDownload = viewHolder.RegisterView<MaterialButton>(Resource.Id.button_download);
                // Primary and secondary participant sections each have a container, a title and a
                // value view. All six are only registered here.
                viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_primary_participants);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_primary_participants_title);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_primary_participants);
                viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_secondary_participants);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_secondary_participants_title);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_secondary_participants);
                // Each action button's background tint list combines the tenant highlight colour
                // with the button_background_disabled colour, so a disabled button can show a
                // different background. The same list is built separately for all three buttons.
                buttonPlay.SupportBackgroundTintList = viewModel.Tenant.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
                buttonDownload.SupportBackgroundTintList = viewModel.Tenant.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
                buttonWatchlist.SupportBackgroundTintList = viewModel.Tenant.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
                // The list's current pixel width is compared with 720 dp converted to pixels. At
                // density 2.0 the threshold is 1440 px, so a 1080 px wide list takes the narrow
                // branch. A list that has not been laid out yet reports width 0 and also takes the
                // narrow branch.
                if (recyclerView!.Width < Resources!.DisplayMetrics!.DpToPx(720))
                {
                    // Narrow layout: both column groups stack vertically, and the divider and the
                    // additional section are removed from the layout. The metadata summary uses
                    // the primary night text colour.
                    linearLayoutTopColumns.Orientation = global::Android.Widget.Orientation.Vertical;
                    linearLayoutBottomColumns.Orientation = global::Android.Widget.Orientation.Vertical;
                    viewDivider.Visibility = global::Android.Views.ViewStates.Gone;
                    linearLayoutAdditional.Visibility = global::Android.Views.ViewStates.Gone;
                    textViewMetadataSummary.SetTextColor(this.GetColor(Resource.Color.text_primary_night));
                }
                else
                {
                    // Wide layout: the columns sit side by side, the divider and the additional
                    // section are shown, and the summary uses the dimmer tertiary night colour.
                    linearLayoutTopColumns.Orientation = global::Android.Widget.Orientation.Horizontal;
                    linearLayoutBottomColumns.Orientation = global::Android.Widget.Orientation.Horizontal;
                    viewDivider.Visibility = global::Android.Views.ViewStates.Visible;
                    linearLayoutAdditional.Visibility = global::Android.Views.ViewStates.Visible;
                    textViewMetadataSummary.SetTextColor(this.GetColor(Resource.Color.text_tertiary_night));
                }
            }
            else if (viewResource == Resource.Layout.view_episodes)
            {
                // Episodes row: a selection control made of container, marker, title and image,
                // above a horizontal list.
                viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_selection);
                viewHolder.RegisterView<global::Android.Views.View>(Resource.Id.view_selection);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
                viewHolder.RegisterView<ImageView>(Resource.Id.image_view_selection);
                var recyclerViewSelection = viewHolder.RegisterView<RecyclerView>(Resource.Id.recycler_view);
                // HasFixedSize tells RecyclerView that changes to the adapter's items do not
                // change the list's own size, so it can skip a full relayout. Passing null as the
                // item animator turns off the add, remove and change animations.
                recyclerViewSelection.HasFixedSize = true;
                recyclerViewSelection.SetItemAnimator(null);
                // A horizontal layout manager with item prefetch turned off. Activity! assumes the
                // fragment is attached, otherwise this throws. The bonus, awards, suggestions and
                // participants rows below repeat this same recycler setup.
                var recyclerViewSelectionLayoutManager = new RecyclerLinearLayoutManager(Activity!, LinearLayoutManager.Horizontal)
                {
                    ItemPrefetchEnabled = false
                };
                recyclerViewSelection.SetLayoutManager(recyclerViewSelectionLayoutManager);
            }
            else if (viewResource == Resource.Layout.view_bonus_videos)
            {
                // Bonus videos is the only horizontal row whose title text is not set here.
                // Awards, suggestions and participants get a fixed localized header in their
                // branches.
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
                var recyclerViewBonusVideos = viewHolder.RegisterView<RecyclerView>(Resource.Id.recycler_view);
                recyclerViewBonusVideos.HasFixedSize = true;
                recyclerViewBonusVideos.SetItemAnimator(null);
                var recyclerViewBonusVideosLayoutManager = new RecyclerLinearLayoutManager(Activity!, LinearLayoutManager.Horizontal)
                {
                    ItemPrefetchEnabled = false
                };
                recyclerViewBonusVideos.SetLayoutManager(recyclerViewBonusVideosLayoutManager);
            }
            else if (viewResource == Resource.Layout.view_video_awards)
            {
                // The awards header text is fixed at setup from the localization key, so it never
                // depends on the bound item.
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_title).Text = localizationService!.Get("Views:Video:AwardsHeader");
                var recyclerViewAwards = viewHolder.RegisterView<RecyclerView>(Resource.Id.recycler_view);
                recyclerViewAwards.HasFixedSize = true;
                recyclerViewAwards.SetItemAnimator(null);
                var recyclerViewAwardsLayoutManager = new RecyclerLinearLayoutManager(Activity!, LinearLayoutManager.Horizontal)
                {
                    ItemPrefetchEnabled = false
                };
                recyclerViewAwards.SetLayoutManager(recyclerViewAwardsLayoutManager);
            }
            else if (viewResource == Resource.Layout.view_video_suggestions)
            {
                // Suggestions row: the localized header plus a horizontal list configured like the
                // others.
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_title).Text = localizationService!.Get("Views:Video:SuggestionsHeader");
                var recyclerViewSuggestions = viewHolder.RegisterView<RecyclerView>(Resource.Id.recycler_view);
                recyclerViewSuggestions.HasFixedSize = true;
                recyclerViewSuggestions.SetItemAnimator(null);
                var recyclerViewSuggestionsLayoutManager = new RecyclerLinearLayoutManager(Activity!, LinearLayoutManager.Horizontal)
                {
                    ItemPrefetchEnabled = false
                };
                recyclerViewSuggestions.SetLayoutManager(recyclerViewSuggestionsLayoutManager);
            }
            else if (viewResource == Resource.Layout.view_video_participants)
            {
                // Participants row: the header uses an Episode-scoped localization key, while the
                // awards, suggestions and footer headers use Video-scoped keys.
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_title).Text = localizationService!.Get("Views:Episode:ParticipantsHeader");
                var recyclerViewParticipants = viewHolder.RegisterView<RecyclerView>(Resource.Id.recycler_view);
                recyclerViewParticipants.HasFixedSize = true;
                recyclerViewParticipants.SetItemAnimator(null);
                var recyclerViewParticipantsLayoutManager = new RecyclerLinearLayoutManager(Activity!, LinearLayoutManager.Horizontal)
                {
                    ItemPrefetchEnabled = false
                };
                recyclerViewParticipants.SetLayoutManager(recyclerViewParticipantsLayoutManager);
            }
            else if (viewResource == Resource.Layout.view_video_footer)
            {
                // Footer row: an information header followed by metadata rows and a list of
                // further links.
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_title).Text = localizationService!.Get("Views:Video:InformationHeader");
                var linearLayoutColumns = viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_columns);
                // Uses the same 720 dp threshold and the same recyclerView width as the header, so
                // the header and footer switch between stacked and side-by-side columns at the
                // same list width.
                if (recyclerView!.Width < Resources!.DisplayMetrics!.DpToPx(720))
                {
                    linearLayoutColumns.Orientation = global::Android.Widget.Orientation.Vertical;
                }
                else
                {
                    linearLayoutColumns.Orientation = global::Android.Widget.Orientation.Horizontal;
                }
                // Each metadata entry registers a container, a title view and a value view:
                // format, original title, original and audio languages, audio description, age
                // ratings, subtitles, captions and age recommendation.
                viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_format);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_format_title);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_format);
                viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_original_title);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_original_title_title);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_original_title);
                viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_original_languages);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_original_languages_title);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_original_languages);
                viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_further_titles);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_further_titles_title);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_further_titles);
                viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_audio_languages);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_audio_languages_title);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_audio_languages);
                viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_audio_description_languages);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_audio_description_languages_title);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_audio_description_languages);
                viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_age_ratings);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_age_ratings_title);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_age_ratings);
                viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_subtitle_languages);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_subtitle_languages_title);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_subtitle_languages);
                viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_closed_caption_languages);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_closed_caption_languages_title);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_closed_caption_languages);
                viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_age_recommendation);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_age_recommendation_title);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_age_recommendation);
                // The further links entry has a container and a title, but its values go into a
                // nested list instead of a text view.
                viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_further_links);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_further_links_title);
                // Unlike the horizontal rows, this list is vertical and is not marked fixed-size.
                // Only its item animator is removed before it gets its vertical layout manager,
                // with prefetch again disabled.
                var recyclerViewFurtherLinks = viewHolder.RegisterView<RecyclerView>(Resource.Id.recycler_view_further_links);
                recyclerViewFurtherLinks.SetItemAnimator(null);
                var recyclerViewFurtherLinksLayoutManager = new RecyclerLinearLayoutManager(Activity!, LinearLayoutManager.Vertical)
                {
                    ItemPrefetchEnabled = false
                };
                recyclerViewFurtherLinks.SetLayoutManager(recyclerViewFurtherLinksLayoutManager);
            }
        }
    }
}
