/*
 * Binds one entry of a content page part to a recycled list holder, and the holder's layout type
 * picks the filling: slider, smooth slider, thumbnail-style tile or bottom summary box. Each bind
 * first sizes the holder from the part. An entry that is not loaded yet queues a load for its
 * position and clears the tile to a placeholder state. Non-null entries get their text,
 * indicators, loading view state and media. The two slider layouts choose between an inline video
 * player and a still image by comparing the video's width at the tile height with the list width,
 * and all images go through the shared imaging service.
 */
using System;
using System.Text.RegularExpressions;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Main;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Pages;
using static Android.Views.ViewGroup;

namespace PrileFen.App.Android.Common.Fragments.Main;

public partial class PageFragment : Fragment
{
    /// <summary>
    /// Fills the holder for the entry at position. The holder's item view type, a layout resource
    /// id, decides which views are looked up, and every branch returns early after clearing its
    /// views when the entry is still null.
    /// </summary>
    private void BindContentItem(ContentPagePart contentPagePart, RecyclerViewHolder viewHolder, int position)
    {
        // The entry is null while the part's collection has not loaded that position yet.
        var item = contentPagePart.ContentItems[position];
        if (item == null)
        {
            // The load is only queued and binding goes on with the null entry, so this pass draws
            // the tile's placeholder state.
            QueueLoadingAction(() => contentPagePart.ContentItems.Load(position));
        }

        // Both sizes are computed from the part alone and not from the entry. The slider branches
        // reuse the height to size the video box, and the image loads reuse both.
        var itemWidth = GetItemWidth(contentPagePart);
        var itemHeight = GetItemHeight(contentPagePart);

        // Layout params are replaced on every bind, so a reused holder never keeps the size from
        // its earlier bind.
        viewHolder.ItemView.LayoutParameters = new RecyclerView.LayoutParams(itemWidth, itemHeight);

        // Slider layout: a card with title, teaser, optional play icon and either a video player
        // or an image, covered by a gradient.
        if (viewHolder.ItemViewType == Resource.Layout.view_slider)
        {
            var cardView = viewHolder.GetView<CardView>(Resource.Id.card_view);
            var textViewTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
            var textViewSubtitle = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle);
            var frameLayoutIcon = viewHolder.GetView<FrameLayout>(Resource.Id.frame_layout_icon);
            var imageViewIconPlayTriangle = viewHolder.GetView<ImageView>(Resource.Id.image_view_icon_play_triangle);
            var linearLayoutGradient = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_gradient);
            var imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
            var videoPlayerView = viewHolder.GetView<VideoPlayerView>(Resource.Id.video_player_view);
            var viewVideoPlayerGradient = viewHolder.GetView<View>(Resource.Id.view_video_player_gradient);
            var loadingViewAction = viewHolder.GetView<LoadingView>(Resource.Id.loading_view_action);

            // Placeholder state: placeholder background, all overlays, text and media hidden, and
            // the loading view switched off.
            if (item == null)
            {
                cardView.SetBackgroundColor(this.GetColor(Resource.Color.background_placeholder));
                linearLayoutGradient.Visibility = ViewStates.Gone;
                frameLayoutIcon.Visibility = ViewStates.Gone;
                textViewTitle.Text = null;
                textViewSubtitle.Text = null;
                loadingViewAction.SetIsLoading(false, false);
                imageView.Visibility = ViewStates.Gone;
                videoPlayerView.Visibility = ViewStates.Gone;
                viewVideoPlayerGradient.Visibility = ViewStates.Gone;
                // The image is unloaded so a reused holder does not keep showing the picture of
                // the entry it showed before.
                imagingService.UnloadImage(this, imageView);
                return;
            }

            // Only these two modes touch the icon. Any other display mode leaves the icon's
            // visibility as the previous bind left it.
            var displayMode = contentPagePart.DisplayMode;
            switch (displayMode)
            {
                case ContentPagePartDisplayMode.Slider:
                    // The play triangle takes the page's highlight color as its tint, so it
                    // matches the page's accent.
                    ImageViewCompat.SetImageTintList(imageViewIconPlayTriangle, viewModel.Page.HighlightColor.ToColorStateList());
                    frameLayoutIcon.Visibility = ViewStates.Visible;
                    break;
                case ContentPagePartDisplayMode.SmallSlider:
                    // Small sliders never show the play icon.
                    frameLayoutIcon.Visibility = ViewStates.Gone;
                    break;
            }

            // The gradient is shown again here because the placeholder path hides it.
            linearLayoutGradient.Visibility = ViewStates.Visible;
            textViewTitle.Text = item.ShortTitle;
            textViewSubtitle.Text = item.Teaser;
            // Only the subtitle is hidden when the teaser is null or blank; the title stays
            // visible even when empty.
            textViewSubtitle.Visibility = !string.IsNullOrWhiteSpace(item.Teaser) ? ViewStates.Visible : ViewStates.Gone;
            // A null state flag counts as not changing state, so the loading view is off unless
            // the entry reports true.
            loadingViewAction.SetIsLoading(item.IsChangingState ?? false, true);
            // The video box keeps the video aspect ratio at the full tile height. For example, a
            // height of 400 px and a ratio of 1.78 give a box 712 px wide, which fits a 1080 px
            // list.
            var mediaWidth = (int)(itemHeight * videoAspectRatio);
            // Video is used only for sliders that have a video URI and whose video box
            // is narrower than the list. A wider box falls back to the static image.
            if (contentPagePart.DisplayMode == ContentPagePartDisplayMode.Slider && item.VideoUri != null && mediaWidth < recyclerView.Width)
            {
                // The black card background sits behind the video so the area beside a narrower
                // video box reads as part of the player.
                cardView.SetBackgroundColor(this.GetColor(Resource.Color.black));
                // The black gradient goes with the black card, while the image path below uses the
                // dark gradient on the placeholder background.
                linearLayoutGradient.Background = Context!.GetDrawable(Resource.Drawable.vertical_gradient_black);
                imageView.Visibility = ViewStates.Gone;
                videoPlayerView.Visibility = ViewStates.Visible;
                viewVideoPlayerGradient.Visibility = ViewStates.Visible;
                // The player is pinned to the end edge at the computed width and fills the tile
                // height, leaving the start side free for the text.
                videoPlayerView.LayoutParameters = new FrameLayout.LayoutParams(mediaWidth, LayoutParams.MatchParent)
                {
                    Gravity = GravityFlags.End
                };
                // The side gradient is 200 dp wide. Without resources or display metrics its width
                // falls back to 0.
                viewVideoPlayerGradient.LayoutParameters = new FrameLayout.LayoutParams((int)(Resources?.DisplayMetrics?.DpToPx(200) ?? 0), LayoutParams.MatchParent)
                {
                    // With end gravity, this right margin puts the gradient's start edge on the
                    // video box's start edge, so it covers the first 200 dp of the video. For
                    // example, a 712 px box and a 525 px gradient give a margin of 187 px.
                    RightMargin = (int)(mediaWidth - (Resources?.DisplayMetrics?.DpToPx(200) ?? 0)),
                    Gravity = GravityFlags.End
                };
                // The entry's video URI is handed to the player at every bind that takes this
                // path.
                videoPlayerView.SetUri(item.VideoUri!, false);
            }
            else
            {
                // Image path: used for small sliders, entries without a video, or when the video
                // box would be as wide as the list or wider.
                cardView.SetBackgroundColor(this.GetColor(Resource.Color.background_placeholder));
                linearLayoutGradient.Background = Context!.GetDrawable(Resource.Drawable.vertical_gradient_dark);
                imageView.Visibility = ViewStates.Visible;
                videoPlayerView.Visibility = ViewStates.Gone;
                viewVideoPlayerGradient.Visibility = ViewStates.Gone;
                // The teaser image is preferred and the background image is the fallback. The
                // focal point coordinates pass through as null when the image or its focal point
                // is missing.
                var image = item.TeaserImage ?? item.BackgroundImage;
                imagingService.LoadImage(image, itemWidth, itemHeight, this, imageView, image?.FocalPoint?.X, image?.FocalPoint?.Y, true);
            }
        }
        // Smooth slider layout: like the slider, but with an estimated runtime line and a second
        // gradient container whose direction depends on the list width.
        if (viewHolder.ItemViewType == Resource.Layout.view_smooth_slider)
        {
            var cardView = viewHolder.GetView<CardView>(Resource.Id.card_view);
            var textViewTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
            var textViewSubtitle = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle);
            var textViewEstimatedRuntime = viewHolder.GetView<TextView>(Resource.Id.text_view_estimated_runtime);
            var frameLayoutIcon = viewHolder.GetView<FrameLayout>(Resource.Id.frame_layout_icon);
            var imageViewIconPlayTriangle = viewHolder.GetView<ImageView>(Resource.Id.image_view_icon_play_triangle);
            var frameLayoutGradient = viewHolder.GetView<FrameLayout>(Resource.Id.frame_layout_gradient);
            var linearLayoutGradient = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_gradient);
            var imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
            var videoPlayerView = viewHolder.GetView<VideoPlayerView>(Resource.Id.video_player_view);
            var viewVideoPlayerGradient = viewHolder.GetView<View>(Resource.Id.view_video_player_gradient);
            var loadingViewAction = viewHolder.GetView<LoadingView>(Resource.Id.loading_view_action);

            // Placeholder state, which also hides the frame gradient and clears the runtime text.
            if (item == null)
            {
                cardView.SetBackgroundColor(this.GetColor(Resource.Color.background_placeholder));
                frameLayoutGradient.Visibility = ViewStates.Gone;
                linearLayoutGradient.Visibility = ViewStates.Gone;
                frameLayoutIcon.Visibility = ViewStates.Gone;
                textViewTitle.Text = null;
                textViewSubtitle.Text = null;
                textViewEstimatedRuntime.Text = null;
                loadingViewAction.SetIsLoading(false, false);
                imageView.Visibility = ViewStates.Gone;
                videoPlayerView.Visibility = ViewStates.Gone;
                viewVideoPlayerGradient.Visibility = ViewStates.Gone;
                imagingService.UnloadImage(this, imageView);
                return;
            }
            
            // Unlike the slider layout, the smooth slider always shows the tinted play icon,
            // whatever the part's display mode.
            frameLayoutIcon.Visibility = ViewStates.Visible;
            ImageViewCompat.SetImageTintList(imageViewIconPlayTriangle, viewModel.Page.HighlightColor.ToColorStateList());
            frameLayoutGradient.Visibility = ViewStates.Visible;
            linearLayoutGradient.Visibility = ViewStates.Visible;
            textViewTitle.Text = item.ShortTitle;
            textViewSubtitle.Text = item.Teaser;
            textViewSubtitle.Visibility = !string.IsNullOrWhiteSpace(item.Teaser) ? ViewStates.Visible : ViewStates.Gone;
            // The runtime is formatted by the localization service only when present. Otherwise
            // the line is cleared and hidden.
            textViewEstimatedRuntime.Text = item.Runtime.HasValue ? localizationService.GetEstimatedRuntime(item.Runtime.Value) : null;
            textViewEstimatedRuntime.Visibility = item.Runtime.HasValue ? ViewStates.Visible : ViewStates.Gone;
            loadingViewAction.SetIsLoading(item.IsChangingState ?? false, true);
            var mediaWidth = (int)(itemHeight * videoAspectRatio);
            // There is no display mode check here, so any smooth slider entry with a video URI
            // plays video when the box is narrower than the list.
            if (item.VideoUri != null && mediaWidth < recyclerView.Width)
            {
                cardView.SetBackgroundColor(this.GetColor(Resource.Color.black));
                // Lists narrower than 500 dp get a vertical gradient in the linear layout; wider
                // lists get a horizontal gradient in the frame layout. The other container's
                // background is cleared so only one gradient shows. Without resources the
                // threshold is 0 and the horizontal gradient is used.
                if (recyclerView.Width < (Resources?.DisplayMetrics?.DpToPx(500) ?? 0))
                {
                    frameLayoutGradient.Background = null;
                    linearLayoutGradient.SetBackgroundResource(Resource.Drawable.vertical_gradient_black);
                }
                else
                {
                    frameLayoutGradient.SetBackgroundResource(Resource.Drawable.horizontal_gradient_black);
                    linearLayoutGradient.Background = null;
                }
                imageView.Visibility = ViewStates.Gone;
                videoPlayerView.Visibility = ViewStates.Visible;
                viewVideoPlayerGradient.Visibility = ViewStates.Visible;
                videoPlayerView.LayoutParameters = new FrameLayout.LayoutParams(mediaWidth, LayoutParams.MatchParent)
                {
                    Gravity = GravityFlags.End
                };
                // The same 200 dp gradient placement as the slider layout: its start edge meets
                // the video box's start edge.
                viewVideoPlayerGradient.LayoutParameters = new FrameLayout.LayoutParams((int)(Resources?.DisplayMetrics?.DpToPx(200) ?? 0), LayoutParams.MatchParent)
                {
                    RightMargin = (int)(mediaWidth - (Resources?.DisplayMetrics?.DpToPx(200) ?? 0)),
                    Gravity = GravityFlags.End
                };
                videoPlayerView.SetUri(item.VideoUri!, false);
            }
            else
            {
                // Image path: the same width rule picks the gradient, but in the dark versions
                // that match the placeholder background.
                cardView.SetBackgroundColor(this.GetColor(Resource.Color.background_placeholder));
                if (recyclerView.Width < (Resources?.DisplayMetrics?.DpToPx(500) ?? 0))
                {
                    frameLayoutGradient.Background = null;
                    linearLayoutGradient.SetBackgroundResource(Resource.Drawable.vertical_gradient_dark);
                }
                else
                {
                    frameLayoutGradient.SetBackgroundResource(Resource.Drawable.horizontal_gradient_dark);
                    linearLayoutGradient.Background = null;
                }
                imageView.Visibility = ViewStates.Visible;
                videoPlayerView.Visibility = ViewStates.Gone;
                viewVideoPlayerGradient.Visibility = ViewStates.Gone;
                // The same image choice as the slider layout: the teaser image, falling back to
                // the background image, cropped around its focal point if one is set.
                var image = item.TeaserImage ?? item.BackgroundImage;
                imagingService.LoadImage(image, itemWidth, itemHeight, this, imageView, image?.FocalPoint?.X, image?.FocalPoint?.Y, true);
            }
        }
        else if (viewHolder.ItemViewType == Resource.Layout.view_thumbnail)
        {
            var textViewHeader = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
            var textViewOuterTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_outer_title);
            var textViewTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
            var textViewSubtitle = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle);
            var textViewIndicatorTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_title);
            var textViewIndicatorSubtitle = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_subtitle);
            var frameLayoutIndicator = viewHolder.GetView<FrameLayout>(Resource.Id.frame_layout_indicator);
            var linearLayoutGradient = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_gradient);
            var imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
            var imageViewOverlay = viewHolder.GetView<ImageView>(Resource.Id.image_view_overlay);
            var loadingViewAction = viewHolder.GetView<LoadingView>(Resource.Id.loading_view_action);
            
            // Placeholder state. Which outer title state is used depends on the display mode
            // below.
            if (item == null)
            {
                linearLayoutGradient.Visibility = ViewStates.Gone;
                frameLayoutIndicator.Visibility = ViewStates.Gone;
                textViewHeader.Text = null;
                textViewTitle.Text = null;
                textViewSubtitle.Text = null;
                textViewIndicatorTitle.Text = null;
                textViewIndicatorSubtitle.Text = null;
                loadingViewAction.SetIsLoading(false, false);
                // Display modes not listed here leave the outer title as the previous bind set it.
                switch (contentPagePart.DisplayMode)
                {
                    case ContentPagePartDisplayMode.TeaserThumbnail:
                        textViewOuterTitle.Visibility = ViewStates.Visible;
                        // A single space, not null, keeps the outer title one line tall while the
                        // item loads. The teaser thumbnail row then keeps its height when the real
                        // title arrives.
                        textViewOuterTitle.Text = " ";
                        break;
                    case ContentPagePartDisplayMode.Thumbnail:
                    case ContentPagePartDisplayMode.PortraitCover:
                    case ContentPagePartDisplayMode.LandscapeCover:
                    case ContentPagePartDisplayMode.ImageBox:
                        textViewOuterTitle.Visibility = ViewStates.Gone;
                        textViewOuterTitle.Text = null;
                        break;
                }
                imagingService.UnloadImage(this, imageView);
                // The overlay view is unloaded as well, because landscape and portrait cover tiles
                // put an image in it that a reused holder would otherwise keep.
                imagingService.UnloadImage(this, imageViewOverlay);
                return;
            }

            // The indicator frame is shown only for a symbol indicator, and the text indicator
            // views are filled only for a text indicator.
            frameLayoutIndicator.Visibility = item.Indicator is SymbolIndicator ? ViewStates.Visible : ViewStates.Gone;
            if (item.Indicator is TextIndicator textIndicator)
            {
                // Each indicator line is hidden when its text is null or blank, so a text
                // indicator can show title only, subtitle only, both or neither.
                textViewIndicatorTitle.Visibility = !string.IsNullOrWhiteSpace(textIndicator.Title) ? ViewStates.Visible : ViewStates.Gone;
                textViewIndicatorTitle.Text = textIndicator.Title;
                textViewIndicatorSubtitle.Visibility = !string.IsNullOrWhiteSpace(textIndicator.Subtitle) ? ViewStates.Visible : ViewStates.Gone;
                textViewIndicatorSubtitle.Text = textIndicator.Subtitle;
            }
            else
            {
                // Any other indicator, or none, clears both indicator lines so a reused holder
                // shows no stale indicator text.
                textViewIndicatorTitle.Visibility = ViewStates.Gone;
                textViewIndicatorTitle.Text = null;
                textViewIndicatorSubtitle.Visibility = ViewStates.Gone;
                textViewIndicatorSubtitle.Text = null;
            }
            // A null state flag counts as false here as well.
            loadingViewAction.SetIsLoading(item.IsChangingState ?? false, true);
            switch (contentPagePart.DisplayMode)
            {
                // Teaser thumbnail tiles show only the title under the image and load the thumbnail
                // without a focal point.
                case ContentPagePartDisplayMode.TeaserThumbnail:
                    linearLayoutGradient.Visibility = ViewStates.Gone;
                    textViewHeader.Visibility = ViewStates.Gone;
                    textViewHeader.Text = null;
                    textViewOuterTitle.Visibility = ViewStates.Visible;
                    textViewOuterTitle.Text = item.ShortTitle;
                    textViewTitle.Visibility = ViewStates.Gone;
                    textViewTitle.Text = null;
                    textViewSubtitle.Visibility = ViewStates.Gone;
                    textViewSubtitle.Text = null;
                    imageViewOverlay.Visibility = ViewStates.Gone;
                    // This overload takes the sizes as doubles and no focal point coordinates.
                    imagingService.LoadImage(item.ThumbnailImage, (double)itemWidth, (double)itemHeight, this, imageView, true);
                    break;
                case ContentPagePartDisplayMode.Thumbnail:
                    // Thumbnails put the short title in the header over the gradient rather than
                    // under the image.
                    linearLayoutGradient.Visibility = ViewStates.Visible;
                    textViewHeader.Visibility = ViewStates.Visible;
                    textViewHeader.Text = item.ShortTitle;
                    textViewOuterTitle.Visibility = ViewStates.Gone;
                    textViewOuterTitle.Text = null;
                    textViewTitle.Visibility = ViewStates.Gone;
                    textViewTitle.Text = null;
                    // Thumbnails use the teaser as the subtitle, while image boxes below use
                    // the short metadata summary. Either is hidden when blank.
                    textViewSubtitle.Visibility = !string.IsNullOrWhiteSpace(item.Teaser) ? ViewStates.Visible : ViewStates.Gone;
                    textViewSubtitle.Text = item.Teaser;
                    imageViewOverlay.Visibility = ViewStates.Gone;
                    // Thumbnails and image boxes crop the thumbnail image around its focal point
                    // when one is set.
                    imagingService.LoadImage(item.ThumbnailImage, itemWidth, itemHeight, this, imageView, item.ThumbnailImage?.FocalPoint?.X, item.ThumbnailImage?.FocalPoint?.Y, true);
                    break;
                case ContentPagePartDisplayMode.ImageBox:
                    linearLayoutGradient.Visibility = ViewStates.Visible;
                    // Image boxes show the same header and gradient as thumbnails and differ only
                    // in the subtitle source.
                    textViewHeader.Visibility = ViewStates.Visible;
                    textViewHeader.Text = item.ShortTitle;
                    textViewOuterTitle.Visibility = ViewStates.Gone;
                    textViewOuterTitle.Text = null;
                    textViewTitle.Visibility = ViewStates.Gone;
                    textViewTitle.Text = null;
                    textViewSubtitle.Visibility = !string.IsNullOrWhiteSpace(item.ShortMetadataSummary) ? ViewStates.Visible : ViewStates.Gone;
                    textViewSubtitle.Text = item.ShortMetadataSummary;
                    imageViewOverlay.Visibility = ViewStates.Gone;
                    imagingService.LoadImage(item.ThumbnailImage, itemWidth, itemHeight, this, imageView, item.ThumbnailImage?.FocalPoint?.X, item.ThumbnailImage?.FocalPoint?.Y, true);
                    break;
                // Landscape cover tiles use the landscape cover and portrait cover tiles the portrait cover.
                // Each loads the cover's own overlay image into the overlay view, and all text is
                // hidden.
                case ContentPagePartDisplayMode.LandscapeCover:
                    linearLayoutGradient.Visibility = ViewStates.Gone;
                    textViewHeader.Visibility = ViewStates.Gone;
                    textViewHeader.Text = null;
                    textViewOuterTitle.Visibility = ViewStates.Gone;
                    textViewOuterTitle.Text = null;
                    textViewTitle.Visibility = ViewStates.Gone;
                    textViewTitle.Text = null;
                    textViewSubtitle.Visibility = ViewStates.Gone;
                    textViewSubtitle.Text = null;
                    // The overlay view is shown for covers only; every other mode hides it.
                    imageViewOverlay.Visibility = ViewStates.Visible;
                    imagingService.LoadImage(item.LandscapeCoverImage, (double)itemWidth, (double)itemHeight, this, imageView, true);
                    // The overlay comes from the cover image itself, so a null cover also gives a
                    // null overlay image.
                    imagingService.LoadImage(item.LandscapeCoverImage?.OverlayImage, (double)itemWidth, (double)itemHeight, this, imageViewOverlay, true);
                    break;
                case ContentPagePartDisplayMode.PortraitCover:
                    linearLayoutGradient.Visibility = ViewStates.Gone;
                    textViewHeader.Visibility = ViewStates.Gone;
                    textViewHeader.Text = null;
                    textViewOuterTitle.Visibility = ViewStates.Gone;
                    textViewOuterTitle.Text = null;
                    textViewTitle.Visibility = ViewStates.Gone;
                    textViewTitle.Text = null;
                    textViewSubtitle.Visibility = ViewStates.Gone;
                    textViewSubtitle.Text = null;
                    imageViewOverlay.Visibility = ViewStates.Visible;
                    imagingService.LoadImage(item.PortraitCoverImage, (double)itemWidth, (double)itemHeight, this, imageView, true);
                    // The portrait cover's overlay image goes into the overlay view at the same
                    // tile size as the cover.
                    imagingService.LoadImage(item.PortraitCoverImage?.OverlayImage, (double)itemWidth, (double)itemHeight, this, imageViewOverlay, true);
                    break;
            }
        }
        else if (viewHolder.ItemViewType == Resource.Layout.view_bottom_summary_box)
        {
            var textViewTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
            var textViewSubtitle = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle);
            var textViewSummary = viewHolder.GetView<TextView>(Resource.Id.text_view_summary);
            var textViewIndicatorTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_title);
            var textViewIndicatorSubtitle = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_subtitle);
            var frameLayoutIndicator = viewHolder.GetView<FrameLayout>(Resource.Id.frame_layout_indicator);
            var imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
            var loadingViewAction = viewHolder.GetView<LoadingView>(Resource.Id.loading_view_action);
            if (item == null)
            {
                // Only the texts are cleared here; visibilities keep whatever the previous bind
                // set.
                frameLayoutIndicator.Visibility = ViewStates.Gone;
                textViewTitle.Text = null;
                textViewSubtitle.Text = null;
                textViewSummary.Text = null;
                textViewIndicatorTitle.Text = null;
                textViewIndicatorSubtitle.Text = null;
                loadingViewAction.SetIsLoading(false, false);
                imagingService.UnloadImage(this, imageView);
                return;
            }
            
            // The same indicator rules as the thumbnail layout: the frame for symbol indicators,
            // the text lines only for text indicators.
            frameLayoutIndicator.Visibility = item.Indicator is SymbolIndicator ? ViewStates.Visible : ViewStates.Gone;
            if (item.Indicator is TextIndicator textIndicator)
            {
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
            textViewTitle.Text = item.ShortTitle;
            // The subtitle is the short metadata summary and is hidden when it is null or blank.
            textViewSubtitle.Text = item.ShortMetadataSummary;
            textViewSubtitle.Visibility = !string.IsNullOrWhiteSpace(item.ShortMetadataSummary) ? ViewStates.Visible : ViewStates.Gone;
            // Newlines become spaces and then any run of two or more spaces collapses to one. For
            // example, "One.\n\nTwo." becomes "One.  Two." and then "One. Two.". A null summary
            // becomes an empty string.
            textViewSummary.Text = Regex.Replace((item.Summary ?? string.Empty).Replace('\n', ' '), "[ ]([ ])+", " ");
            // Visibility is tested on the raw summary, so a summary of only whitespace or newlines
            // is hidden.
            textViewSummary.Visibility = !string.IsNullOrWhiteSpace(item.Summary) ? ViewStates.Visible : ViewStates.Gone;
            loadingViewAction.SetIsLoading(item.IsChangingState ?? false, true);
            // Unlike the other layouts, the image is requested at the image view's current
            // measured size rather than the tile size computed above.
            imagingService.LoadImage(item.ThumbnailImage, imageView.Width, imageView.Height, this, imageView, item.ThumbnailImage?.FocalPoint?.X, item.ThumbnailImage?.FocalPoint?.Y, true);
        }
    }
}
