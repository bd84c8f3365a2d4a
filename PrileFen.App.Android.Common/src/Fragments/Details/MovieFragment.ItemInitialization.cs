/*
 * Prepares a movie-detail list row from its layout resource id: it registers the row's child views
 * on the RecyclerViewHolder and applies setup that does not depend on the bound item. That setup
 * covers localized captions, tenant highlight tints, nested list layout managers and a column
 * arrangement chosen from the list's width. The header, the four carousel sections and the footer
 * each have their own branch, and any other layout id leaves the holder untouched. The method
 * reads the fragment's localizationService, viewModel.Tenant, Activity and recyclerView field, so
 * all of them must be available before rows are created.
 */
using System;
using System.Linq;
using AndroidX.AppCompat.Widget;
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
using AndroidX.Activity.Result;
using AndroidX.Fragment.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace PrileFen.App.Android.Common.Fragments.Details;

public partial class MovieFragment : Fragment, IFragmentResultListener, IActivityResultCallback
{
    /// <summary>
    /// Chooses a branch by comparing viewResource against each layout id in turn. Within a branch,
    /// the views whose setup does not depend on the item get their text, tint or orientation right
    /// after they are registered.
    /// </summary>
    private void InitializeContentItem(RecyclerViewHolder viewHolder, int viewResource)
    {
        // The header row registers many views without configuring them. Only the synopsis, the
        // three loading views, the three buttons and the width-dependent containers are set up
        // here.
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
            // These references are kept because the width check at the end of this branch changes
            // their orientation, visibility or text colour.
            LinearLayout topColumnsLinearLayout = viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_top_columns);
            LinearLayout bottomColumnsLinearLayout = viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_bottom_columns);
            LinearLayout additionalLinearLayout = viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_additional);
            View view = viewHolder.RegisterView<View>(Resource.Id.view_divider);
            TextView textView = viewHolder.RegisterView<TextView>(Resource.Id.text_view_metadata_summary);
            DarkMoreTextView darkMoreTextView = viewHolder.RegisterView<DarkMoreTextView>(Resource.Id.dark_more_text_view_synopsis);
            // The synopsis view gets the localized ellipsis label and the tenant highlight colour
            // for its expand button.
            darkMoreTextView.MoreButtonText = localizationService.Get("Views:Main:EllipsisLabel");
            darkMoreTextView.MoreButtonTint = viewModel.Tenant.HighlightColor.ToColor();
            LoadingView loadingView = viewHolder.RegisterView<LoadingView>(Resource.Id.loading_view_play);
            // Each button's loading view is set up the same way: zero indicator delay, the small
            // indicator and the highlight tint.
            loadingView.ProgressIndicatorDelay = TimeSpan.Zero;
            loadingView.IsSmallProgressIndicator = true;
            loadingView.ProgressIndicatorTint = viewModel.Tenant.HighlightColor.ToColor();
            Google.Android.Material.Button.MaterialButton materialButton = viewHolder.RegisterView<Google.Android.Material.Button.MaterialButton>(Resource.Id.button_play);
            materialButton.Text = localizationService.Get("Views:Movie:PlayButton");
            LoadingView loadingView2 = viewHolder.RegisterView<LoadingView>(Resource.Id.loading_view_watchlist);
            loadingView2.ProgressIndicatorDelay = TimeSpan.Zero;
            loadingView2.IsSmallProgressIndicator = true;
            loadingView2.ProgressIndicatorTint = viewModel.Tenant.HighlightColor.ToColor();
            // Gone, rather than Invisible, makes the watchlist loading view take no layout space
            // when the tenant lacks the Watchlist feature. This method sets no visibility on the
            // watchlist button itself.
            loadingView2.Visibility = ((!viewModel.Tenant.Features.Contains(Feature.Watchlist)) ? ViewStates.Gone : ViewStates.Visible);
            Google.Android.Material.Button.MaterialButton materialButton2 = viewHolder.RegisterView<Google.Android.Material.Button.MaterialButton>(Resource.Id.button_watchlist);
            materialButton2.Text = localizationService.Get("Views:Video:WatchlistButton");
            LoadingView loadingView3 = viewHolder.RegisterView<LoadingView>(Resource.Id.loading_view_download);
            loadingView3.ProgressIndicatorDelay = TimeSpan.Zero;
            loadingView3.IsSmallProgressIndicator = true;
            loadingView3.ProgressIndicatorTint = viewModel.Tenant.HighlightColor.ToColor();
            // Unlike the play and watchlist buttons, the download button gets no text in this
            // method.
            Google.Android.Material.Button.MaterialButton materialButton3 = viewHolder.RegisterView<Google.Android.Material.Button.MaterialButton>(Resource.Id.button_download);
            viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_primary_participants);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_primary_participants_title);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_primary_participants);
            viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_secondary_participants);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_secondary_participants_title);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_secondary_participants);
            // All three buttons share one tint list, built from the tenant highlight colour plus
            // the disabled background colour. Each assignment stands alone, so their order does
            // not matter.
            materialButton.SupportBackgroundTintList = viewModel.Tenant.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
            materialButton3.SupportBackgroundTintList = viewModel.Tenant.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
            materialButton2.SupportBackgroundTintList = viewModel.Tenant.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
            // Compares against the fragment's recyclerView field, not a row view, converting 720
            // dp to pixels first. For example, at a density of 2.0 the threshold is 1440 px. A
            // width of 0, as before the list is laid out, also takes the narrow path.
            if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(720.0))
            {
                // In the narrow layout the top and bottom columns stack vertically, the divider
                // and additional section are hidden, and the metadata summary uses the primary
                // night text colour.
                topColumnsLinearLayout.Orientation = Orientation.Vertical;
                bottomColumnsLinearLayout.Orientation = Orientation.Vertical;
                view.Visibility = ViewStates.Gone;
                additionalLinearLayout.Visibility = ViewStates.Gone;
                textView.SetTextColor(this.GetColor(Resource.Color.text_primary_night));
            }
            else
            {
                // In the wide layout the columns sit side by side, the divider and additional
                // section are shown, and the summary uses the tertiary night text colour.
                topColumnsLinearLayout.Orientation = Orientation.Horizontal;
                bottomColumnsLinearLayout.Orientation = Orientation.Horizontal;
                view.Visibility = ViewStates.Visible;
                additionalLinearLayout.Visibility = ViewStates.Visible;
                textView.SetTextColor(this.GetColor(Resource.Color.text_tertiary_night));
            }
        }
        else if (viewResource == Resource.Layout.view_bonus_videos)
        {
            // The bonus-videos title is only registered here. The other carousel sections get
            // their localized header text during setup.
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
            // This local recyclerView hides the fragment field of the same name inside this
            // branch. The header and footer width checks still read the field.
            RecyclerView recyclerView = viewHolder.RegisterView<RecyclerView>(Resource.Id.recycler_view);
            // HasFixedSize is set to true, and a null item animator turns off RecyclerView's
            // default item change animations for this nested list.
            recyclerView.HasFixedSize = true;
            recyclerView.SetItemAnimator(null);
            // The value 0 matches LinearLayoutManager's horizontal constant. Item prefetch is
            // turned off for the nested carousel.
            RecyclerLinearLayoutManager layoutManager = new RecyclerLinearLayoutManager(Activity!, 0)
            {
                ItemPrefetchEnabled = false
            };
            recyclerView.SetLayoutManager(layoutManager);
        }
        else if (viewResource == Resource.Layout.view_video_awards)
        {
            // Awards section: same nested-list setup as the bonus videos, with a localized header.
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title).Text = localizationService.Get("Views:Video:AwardsHeader");
            RecyclerView recyclerView = viewHolder.RegisterView<RecyclerView>(Resource.Id.recycler_view);
            recyclerView.HasFixedSize = true;
            recyclerView.SetItemAnimator(null);
            RecyclerLinearLayoutManager layoutManager = new RecyclerLinearLayoutManager(Activity!, 0)
            {
                ItemPrefetchEnabled = false
            };
            recyclerView.SetLayoutManager(layoutManager);
        }
        else if (viewResource == Resource.Layout.view_video_suggestions)
        {
            // Suggestions section: same nested-list setup, with a localized header.
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title).Text = localizationService.Get("Views:Video:SuggestionsHeader");
            RecyclerView recyclerView = viewHolder.RegisterView<RecyclerView>(Resource.Id.recycler_view);
            recyclerView.HasFixedSize = true;
            recyclerView.SetItemAnimator(null);
            RecyclerLinearLayoutManager layoutManager = new RecyclerLinearLayoutManager(Activity!, 0)
            {
                ItemPrefetchEnabled = false
            };
            recyclerView.SetLayoutManager(layoutManager);
        }
        else if (viewResource == Resource.Layout.view_video_participants)
        {
            // Participants section: same nested-list setup, with a localized header.
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title).Text = localizationService.Get("Views:Movie:ParticipantsHeader");
            RecyclerView recyclerView = viewHolder.RegisterView<RecyclerView>(Resource.Id.recycler_view);
            recyclerView.HasFixedSize = true;
            recyclerView.SetItemAnimator(null);
            RecyclerLinearLayoutManager layoutManager = new RecyclerLinearLayoutManager(Activity!, 0)
            {
                ItemPrefetchEnabled = false
            };
            recyclerView.SetLayoutManager(layoutManager);
        }
        else
        {
            // Layout ids that match none of the branches return here, so the holder gets no
            // registrations from this method.
            if (viewResource != Resource.Layout.view_video_footer)
            {
                return;
            }
            // The footer is the only section left at this point. Its title gets the localized
            // information header.
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title).Text = localizationService.Get("Views:Video:InformationHeader");
            LinearLayout linearLayout = viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_columns);
            // Same 720 dp threshold as the header, read from the fragment's recyclerView field.
            // Here only the column container's orientation changes.
            if (recyclerView.Width < Resources!.DisplayMetrics!.DpToPx(720.0))
            {
                linearLayout.Orientation = Orientation.Vertical;
            }
            else
            {
                linearLayout.Orientation = Orientation.Horizontal;
            }
            // Each footer field registers a LinearLayout container, a title TextView and a value
            // TextView. None of them gets text here.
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
            viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_ratings);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_ratings_title);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_ratings);
            viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_further_links);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_further_links_title);
            // Unlike the carousel sections, the further-links list does not set HasFixedSize. Its
            // item animator is still removed.
            RecyclerView furtherLinksRecyclerView = viewHolder.RegisterView<RecyclerView>(Resource.Id.recycler_view_further_links);
            furtherLinksRecyclerView.SetItemAnimator(null);
            // The value 1 matches LinearLayoutManager's vertical constant, so the links list
            // differs from the carousels, which pass 0. Prefetch is disabled here as well.
            RecyclerLinearLayoutManager layoutManager = new RecyclerLinearLayoutManager(Activity!, 1)
            {
                ItemPrefetchEnabled = false
            };
            furtherLinksRecyclerView.SetLayoutManager(layoutManager);
        }
    }
}
