/*
 * Binds one row of the page's outer list, picking the layout work by the runtime type of the page
 * part at that position. Content, watchlist, continue-watching and genre parts each get a nested
 * horizontal list: a fresh RecyclerViewAdapter whose callbacks capture that part, a reused spacing
 * decoration, a prefetch hook, restored or reset scroll state, and a RangeLoaded subscription.
 * Info box, banner, video and heading parts are sized and filled directly from the part's data and
 * the list's current width in dp. The new adapter is stored in innerAdapters under the outer
 * position. A successful bind then calls PageParts.Load for the next two positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.Core.Widget;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Models;
using PrileFen.App.Common.Services.Vod.Pages;
using Google.Android.Material.Button;
using TabLayout = Google.Android.Material.Tabs.TabLayout;

namespace PrileFen.App.Android.Common.Fragments.Main
{
    public partial class PageFragment : Fragment
    {
        /// <summary>
        /// Called once per outer row bind with the holder and its outer position. The holder may be
        /// recycled, so every branch sets visibility, text, layout and handlers again rather than
        /// relying on earlier values.
        /// </summary>
        private void BindPagePart(RecyclerViewHolder viewHolder, int position)
        {
            // A null entry matches none of the type tests below, since "is" is false for null, and
            // so falls through to the final else branch.
            var pagePart = viewModel.PageParts[position];

            // Parts load on another thread, so this one may have arrived after the holder's layout
            // was chosen. The range notification that follows binds it again with its own layout.
            if (viewHolder.ItemViewType != GetPagePartViewResource(position))
            {
                return;
            }

            // Content parts support different layouts, chosen per position by
            // GetPagePartViewResource, so the view lookups below must exist in each of them.
            if (pagePart is ContentPagePart contentPagePart)
            {
                var textViewTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                var textViewSubtitle = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle);
                var textViewSelection = viewHolder.GetView<TextView>(Resource.Id.text_view_selection);
                var imageViewSelection = viewHolder.GetView<ImageView>(Resource.Id.image_view_selection);
                var frameLayoutSelection = viewHolder.GetView<FrameLayout>(Resource.Id.frame_layout_selection);
                var viewSelection = viewHolder.GetView<View>(Resource.Id.view_selection);

                // The filter and description branches set up the header selector identically. A
                // part that supports both takes the filter branch. Taps on viewSelection go to
                // HeaderClicked in either case.
                if (contentPagePart.SupportsFilter)
                {
                    textViewSelection.Text = localizationService.Get("Views:ContentItems:TabHeader");
                    textViewSelection.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());

                    textViewSelection.Visibility = ViewStates.Visible;
                    ImageViewCompat.SetImageTintList(imageViewSelection, viewModel.Tenant.HighlightColor.ToColorStateList());
                    imageViewSelection.Visibility = ViewStates.Visible;

                    viewSelection.Visibility = ViewStates.Visible;
                    // Removing before adding keeps exactly one HeaderClicked subscription on a
                    // recycled view, however often it is rebound.
                    viewSelection.Click -= HeaderClicked;
                    viewSelection.Click += HeaderClicked;
                }
                else if (contentPagePart.SupportsDescription)
                {
                    textViewSelection.Text = localizationService.Get("Views:ContentItems:TabHeader");
                    textViewSelection.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());

                    textViewSelection.Visibility = ViewStates.Visible;
                    ImageViewCompat.SetImageTintList(imageViewSelection, viewModel.Tenant.HighlightColor.ToColorStateList());
                    imageViewSelection.Visibility = ViewStates.Visible;

                    viewSelection.Visibility = ViewStates.Visible;
                    viewSelection.Click -= HeaderClicked;
                    viewSelection.Click += HeaderClicked;
                }
                else
                {
                    // Without filter or description the selector label, icon and tap area are
                    // hidden. The Click subscription from an earlier bind stays, but the view is
                    // gone and cannot be tapped.
                    textViewSelection.Visibility = ViewStates.Gone;
                    imageViewSelection.Visibility = ViewStates.Gone;
                    viewSelection.Visibility = ViewStates.Gone;
                }
                
                var recyclerView = viewHolder.GetView<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.recycler_view);

                // The inner list's height comes from GetItemHeight for this part, so rows of
                // different parts can differ in height even when they share a layout.
                recyclerView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, GetItemHeight(contentPagePart));

                // The header frame shows when either text is non-blank. For example, a blank title
                // with subtitle "New" keeps the frame, hides the title and shows the subtitle.
                frameLayoutSelection.Visibility = !string.IsNullOrWhiteSpace(contentPagePart.Title) || !string.IsNullOrWhiteSpace(contentPagePart.Subtitle) ? ViewStates.Visible : ViewStates.Gone;

                textViewTitle.Visibility = !string.IsNullOrWhiteSpace(contentPagePart.Title) ? ViewStates.Visible : ViewStates.Gone;
                textViewTitle.Text = contentPagePart.Title;

                textViewSubtitle.Visibility = !string.IsNullOrWhiteSpace(contentPagePart.Subtitle) ? ViewStates.Visible : ViewStates.Gone;
                textViewSubtitle.Text = contentPagePart.Subtitle;

                // The layout manager is expected to be RecyclerLinearLayoutManager. Its
                // PrefetchHandler is replaced on every bind so that prefetch requests go to the
                // part now bound, not to one from an earlier bind.
                var layoutManager = recyclerView.GetLayoutManager() as RecyclerLinearLayoutManager;

                layoutManager.PrefetchHandler = indexes => PrefetchContentItems(contentPagePart, indexes);

                // A new adapter is built on each bind, sized to ContentItems.Count at this moment.
                // Every callback captures contentPagePart, so inner rows resolve against this part
                // only.
                var innerAdapter = new RecyclerViewAdapter(contentPagePart.ContentItems.Count)
                {
                    ViewResourceProvider = subPosition => GetContentItemViewResource(contentPagePart, subPosition),
                    InitializationProvider = (subViewHolder, subViewResource) => InitializeContentItem(subViewHolder, subViewResource),
                    BindingProvider = (subViewHolder, subPosition) => BindContentItem(contentPagePart, subViewHolder, subPosition),
                    UnbindingProvider = UnbindContentItem,
                    ClickedHandler = subViewHolder => ContentItemClicked(contentPagePart, subViewHolder),
                    LongClickedHandler = subViewHolder => ContentItemLongClicked(contentPagePart, subViewHolder),
                };

                recyclerView.SetAdapter(innerAdapter);

                // Stores the adapter under the outer position, replacing any adapter an earlier
                // bind left for that position.
                innerAdapters[position] = innerAdapter;

                // Only the view_page_part_content layout gets the spacing decoration. Other
                // layouts a content part may use get none.
                if (viewHolder.ItemViewType == Resource.Layout.view_page_part_content)
                {
                    SpaceItemDecoration contentPagePartSpaceItemDecoration = null;

                    // A recycled inner list already holds the decoration from an earlier bind, so
                    // it is reused at index 0. Adding a new one each time would stack the spacing.
                    if (recyclerView.ItemDecorationCount > 0)
                    {
                        contentPagePartSpaceItemDecoration = recyclerView.GetItemDecorationAt(0) as SpaceItemDecoration;
                    }
                    else
                    {
                        contentPagePartSpaceItemDecoration = new SpaceItemDecoration();
                        recyclerView.AddItemDecoration(contentPagePartSpaceItemDecoration);
                    }

                    // Horizontal rows get a fixed spacing. Vertical rows alternate 5 dp after even
                    // and 10 dp after odd positions, so the positions run 0: 5, 1: 10, 2: 5.
                    // Unknown directions throw.
                    contentPagePartSpaceItemDecoration.HorizontalSpaceProvider = subPosition => contentPagePart.Direction switch
                    {
                        ContentPagePartDirection.Horizontal => (int)Context.DpToPx(10),
                        ContentPagePartDirection.Vertical => subPosition % 2 == 0 ? (int)Context.DpToPx(5) : (int)Context.DpToPx(10),
                        _ => throw new ArgumentException(),
                    };
                }

                // Saved inner scroll state is keyed by outer position. Without a saved entry the
                // list is scrolled to the start, so a recycled holder does not keep the previous
                // row's offset.
                if (viewModel.SavedInnerLayoutManagerStates.ContainsKey(position))
                {
                    layoutManager.OnRestoreInstanceState(viewModel.SavedInnerLayoutManagerStates[position]);
                }
                else
                {
                    layoutManager.ScrollToPosition(0);
                }

                // The same remove-then-add pattern keeps one ContentItemsRangeLoaded subscription
                // on this part's collection across rebinds.
                contentPagePart.ContentItems.RangeLoaded -= ContentItemsRangeLoaded;
                contentPagePart.ContentItems.RangeLoaded += ContentItemsRangeLoaded;
            }
            else if (pagePart is WatchlistPagePart watchlistPagePart)
            {
                var recyclerView = viewHolder.GetView<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.recycler_view);

                recyclerView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, GetWatchlistItemHeight());

                var layoutManager = recyclerView.GetLayoutManager() as RecyclerLinearLayoutManager;

                layoutManager.PrefetchHandler = indexes => PrefetchWatchlistContentItems(watchlistPagePart, indexes);

                var innerAdapter = new RecyclerViewAdapter(watchlistPagePart.ContentItems.Count)
                {
                    ViewResourceProvider = subPosition => Resource.Layout.view_thumbnail,
                    InitializationProvider = (subViewHolder, subViewResource) => InitializeWatchlistContentItem(subViewHolder),
                    BindingProvider = (subViewHolder, subPosition) => BindWatchlistContentItem(watchlistPagePart, subViewHolder, subPosition),
                    UnbindingProvider = UnbindWatchlistContentItem,
                    ClickedHandler = subViewHolder => WatchlistContentItemClicked(watchlistPagePart, subViewHolder),
                    LongClickedHandler = subViewHolder => WatchlistContentItemLongClicked(watchlistPagePart, subViewHolder),
                };

                recyclerView.SetAdapter(innerAdapter);

                innerAdapters[position] = innerAdapter;

                SpaceItemDecoration contentPagePartSpaceItemDecoration = null;

                // Reuses the decoration at index 0 on a recycled holder. Only the first bind of a
                // view adds one.
                if (recyclerView.ItemDecorationCount > 0)
                {
                    contentPagePartSpaceItemDecoration = recyclerView.GetItemDecorationAt(0) as SpaceItemDecoration;
                }
                else
                {
                    contentPagePartSpaceItemDecoration = new SpaceItemDecoration();
                    recyclerView.AddItemDecoration(contentPagePartSpaceItemDecoration);
                }

                contentPagePartSpaceItemDecoration.HorizontalSpaceProvider = subPosition => (int)Context.DpToPx(10);

                if (viewModel.SavedInnerLayoutManagerStates.ContainsKey(position))
                {
                    layoutManager.OnRestoreInstanceState(viewModel.SavedInnerLayoutManagerStates[position]);
                }
                else
                {
                    layoutManager.ScrollToPosition(0);
                }

                watchlistPagePart.ContentItems.RangeLoaded -= WatchlistContentItemsRangeLoaded;
                watchlistPagePart.ContentItems.RangeLoaded += WatchlistContentItemsRangeLoaded;
            }
            else if (pagePart is ContinueWatchingPagePart continueWatchingPagePart)
            {
                var recyclerView = viewHolder.GetView<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.recycler_view);

                recyclerView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, GetContinueWatchingItemHeight());

                var layoutManager = recyclerView.GetLayoutManager() as RecyclerLinearLayoutManager;

                layoutManager.PrefetchHandler = indexes => PrefetchContinueWatchingContentItems(continueWatchingPagePart, indexes);

                var innerAdapter = new RecyclerViewAdapter(continueWatchingPagePart.ContentItems.Count)
                {
                    ViewResourceProvider = subPosition => Resource.Layout.view_thumbnail,
                    InitializationProvider = (subViewHolder, subViewResource) => InitializeContinueWatchingContentItem(subViewHolder),
                    BindingProvider = (subViewHolder, subPosition) => BindContinueWatchingContentItem(continueWatchingPagePart, subViewHolder, subPosition),
                    UnbindingProvider = UnbindContinueWatchingContentItem,
                    ClickedHandler = subViewHolder => ContinueWatchingContentItemClicked(continueWatchingPagePart, subViewHolder),
                    LongClickedHandler = subViewHolder => ContinueWatchingContentItemLongClicked(continueWatchingPagePart, subViewHolder),
                };

                recyclerView.SetAdapter(innerAdapter);

                innerAdapters[position] = innerAdapter;

                SpaceItemDecoration contentPagePartSpaceItemDecoration = null;

                if (recyclerView.ItemDecorationCount > 0)
                {
                    contentPagePartSpaceItemDecoration = recyclerView.GetItemDecorationAt(0) as SpaceItemDecoration;
                }
                else
                {
                    contentPagePartSpaceItemDecoration = new SpaceItemDecoration();
                    recyclerView.AddItemDecoration(contentPagePartSpaceItemDecoration);
                }

                contentPagePartSpaceItemDecoration.HorizontalSpaceProvider = subPosition => (int)Context.DpToPx(10);

                if (viewModel.SavedInnerLayoutManagerStates.ContainsKey(position))
                {
                    layoutManager.OnRestoreInstanceState(viewModel.SavedInnerLayoutManagerStates[position]);
                }
                else
                {
                    layoutManager.ScrollToPosition(0);
                }

                continueWatchingPagePart.ContentItems.RangeLoaded -= ContinueWatchingContentItemsRangeLoaded;
                continueWatchingPagePart.ContentItems.RangeLoaded += ContinueWatchingContentItemsRangeLoaded;
            }
            else if (pagePart is InfoBoxPagePart infoBoxPagePart)
            {
                var linearLayoutContainer = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_container);
                var imageViewLogo = viewHolder.GetView<ImageView>(Resource.Id.image_view_logo);
                var textViewContent = viewHolder.GetView<TextView>(Resource.Id.text_view_content);
                var buttonAction = viewHolder.GetView<MaterialButton>(Resource.Id.button_action);

                // Blank content clears the text as well as hiding it, so a recycled view shows no
                // earlier info box text. Otherwise the content goes through ToTextFormatted with
                // the tenant domain.
                if (string.IsNullOrWhiteSpace(infoBoxPagePart.Content))
                {
                    textViewContent.Text = null;
                    textViewContent.Visibility = ViewStates.Gone;
                }
                else
                {
                    textViewContent.TextFormatted = infoBoxPagePart.Content.ToTextFormatted(viewModel.Tenant.Domain);
                    textViewContent.Visibility = ViewStates.Visible;
                }

                // Below 900 dp the container spans the full width. From 900 dp up it is 860 dp
                // wide and placed by Alignment. For example, Center on a 1000 dp list leaves 70 dp
                // on each side.
                if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(900))
                {
                    linearLayoutContainer.LayoutParameters = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.WrapContent);
                }
                else
                {
                    var layoutParameters = new FrameLayout.LayoutParams((int)Resources.DisplayMetrics.DpToPx(860), FrameLayout.LayoutParams.WrapContent);

                    // An Alignment value not listed here leaves the new params' default gravity in
                    // place.
                    switch (infoBoxPagePart.Alignment)
                    {
                        case HorizontalTextAlignment.Left:
                            layoutParameters.Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
                            break;

                        case HorizontalTextAlignment.Center:
                            layoutParameters.Gravity = GravityFlags.Center;
                            break;

                        case HorizontalTextAlignment.Right:
                            layoutParameters.Gravity = GravityFlags.Right | GravityFlags.CenterVertical;
                            break;
                    }

                    linearLayoutContainer.LayoutParameters = layoutParameters;
                }

                // The button shows only when there is a CallToActionTarget, but its title is
                // assigned either way. ActionButtonClicked is hooked with the same remove-then-add
                // step as the other handlers.
                buttonAction.Visibility = infoBoxPagePart.CallToActionTarget != null ? ViewStates.Visible : ViewStates.Gone;
                buttonAction.Text = infoBoxPagePart.CallToActionTitle;
                buttonAction.Click -= ActionButtonClicked;
                buttonAction.Click += ActionButtonClicked;

                SvgImage logoImagePagePart = null;

                // In night mode the light logo is chosen, otherwise the dark one. Each variant may
                // be null, which hides the image below.
                if ((Resources.Configuration.UiMode & UiMode.NightMask) == UiMode.NightYes)
                {
                    logoImagePagePart = infoBoxPagePart.LightLogo;
                }
                else
                {
                    logoImagePagePart = infoBoxPagePart.DarkLogo;
                }

                if (logoImagePagePart != null)
                {
                    // Below 720 dp the logo is hidden even when one is set, leaving the text the
                    // full width.
                    if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(720))
                    {
                        imageViewLogo.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        imageViewLogo.Visibility = ViewStates.Visible;

                        // Traced: at density 2 with GetRowWidth() of 1600 px, Min(1720, 1600) is
                        // 1600, a quarter is 400, and DpToPx(400) gives an 800 px square request.
                        var logoSize = (int)Resources.DisplayMetrics.DpToPx(Math.Min(Resources.DisplayMetrics.DpToPx(860), GetRowWidth()) * 0.25);

                        imagingService.LoadImage(logoImagePagePart, logoSize, logoSize, this, imageViewLogo, true);
                    }
                }
                else
                {
                    imageViewLogo.Visibility = ViewStates.Gone;
                }

            }
            else if (pagePart is BannerPagePart bannerPagePart)
            {
                var frameLayout = viewHolder.GetView<FrameLayout>(Resource.Id.frame_layout);
                var imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
                var imageViewOverlay = viewHolder.GetView<ImageView>(Resource.Id.image_view_overlay);
                var linearLayoutGradient = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_gradient);
                var textViewTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                var textViewSubtitle = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle);

                // The frame takes taps only when the banner has a target.
                frameLayout.Clickable = bannerPagePart.Target != null;

                imageViewOverlay.Visibility = bannerPagePart.LargeBannerImage.OverlayImage == null ? ViewStates.Gone : ViewStates.Visible;

                // The item height is the row width divided by the chosen aspect ratio. With
                // GetRowWidth() of 1080 and a ratio of 3, the height is 1080 * (1 / 3.0) = 360 px.
                // Both images are requested at that same size.
                if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(720))
                {
                    viewHolder.ItemView.LayoutParameters = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, (int)(GetRowWidth() * (1 / (double)bannerPagePart.SmallBannerImageAspectRatio)));

                    imagingService.LoadImage(bannerPagePart.SmallBannerImage, GetRowWidth(), (int)(GetRowWidth() * (1 / (double)bannerPagePart.SmallBannerImageAspectRatio)), this, imageView, true);
                    imagingService.LoadImage(bannerPagePart.SmallBannerImage.OverlayImage, GetRowWidth(), (int)(GetRowWidth() * (1 / (double)bannerPagePart.SmallBannerImageAspectRatio)), this, imageViewOverlay, true);
                }
                else if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(1200))
                {
                    viewHolder.ItemView.LayoutParameters = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, (int)(GetRowWidth() * (1 / (double)bannerPagePart.MediumBannerImageAspectRatio)));

                    imagingService.LoadImage(bannerPagePart.MediumBannerImage, GetRowWidth(), (int)(GetRowWidth() * (1 / (double)bannerPagePart.MediumBannerImageAspectRatio)), this, imageView, true);
                    imagingService.LoadImage(bannerPagePart.MediumBannerImage.OverlayImage, GetRowWidth(), (int)(GetRowWidth() * (1 / (double)bannerPagePart.MediumBannerImageAspectRatio)), this, imageViewOverlay, true);
                }
                else
                {
                    viewHolder.ItemView.LayoutParameters = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, (int)(GetRowWidth() * (1 / (double)bannerPagePart.LargeBannerImageAspectRatio)));

                    imagingService.LoadImage(bannerPagePart.LargeBannerImage, GetRowWidth(), (int)(GetRowWidth() * (1 / (double)bannerPagePart.LargeBannerImageAspectRatio)), this, imageView, true);
                    imagingService.LoadImage(bannerPagePart.LargeBannerImage.OverlayImage, GetRowWidth(), (int)(GetRowWidth() * (1 / (double)bannerPagePart.LargeBannerImageAspectRatio)), this, imageViewOverlay, true);
                }

                // The text panel shows when either title or content is non-blank. Each text view
                // is hidden on its own when its text is blank.
                if (!string.IsNullOrWhiteSpace(bannerPagePart.Title) || !string.IsNullOrWhiteSpace(bannerPagePart.Content))
                {
                    linearLayoutGradient.Visibility = ViewStates.Visible;

                    textViewTitle.Visibility = !string.IsNullOrWhiteSpace(bannerPagePart.Title) ? ViewStates.Visible : ViewStates.Gone;
                    textViewSubtitle.Visibility = !string.IsNullOrWhiteSpace(bannerPagePart.Content) ? ViewStates.Visible : ViewStates.Gone;

                    textViewTitle.Text = null;
                    textViewSubtitle.Text = null;

                    // With a null horizontal alignment, the text alignment left on these recycled
                    // views by an earlier bind stays as it was.
                    if (bannerPagePart.HorizontalContentAlignment != null)
                    {
                        switch (bannerPagePart.HorizontalContentAlignment)
                        {
                            case HorizontalTextAlignment.Left:
                                textViewTitle.TextAlignment = TextAlignment.TextStart;
                                textViewSubtitle.TextAlignment = TextAlignment.TextStart;
                                break;

                            case HorizontalTextAlignment.Center:
                                textViewTitle.TextAlignment = TextAlignment.Center;
                                textViewSubtitle.TextAlignment = TextAlignment.Center;
                                break;

                            case HorizontalTextAlignment.Right:
                                textViewTitle.TextAlignment = TextAlignment.TextEnd;
                                textViewSubtitle.TextAlignment = TextAlignment.TextEnd;
                                break;
                        }
                    }

                    textViewTitle.Text = bannerPagePart.Title;
                    textViewSubtitle.Text = bannerPagePart.Content;

                    // The panel spans the width and wraps its height, so its position comes only
                    // from the gravity set below.
                    var frameLayoutParams = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.WrapContent);

                    // Top uses the inverted gradient and Bottom the regular one, so the dark side
                    // sits behind the text. Center clears the background. A null value keeps the
                    // default gravity but leaves whatever background an earlier bind set.
                    if (bannerPagePart.VerticalContentAlignment != null)
                    {
                        switch (bannerPagePart.VerticalContentAlignment)
                        {
                            case VerticalTextAlignment.Top:
                                frameLayoutParams.Gravity = GravityFlags.Top;
                                linearLayoutGradient.Background = Context.GetDrawable(Resource.Drawable.vertical_gradient_inverted_dark);
                                break;

                            case VerticalTextAlignment.Center:
                                frameLayoutParams.Gravity = GravityFlags.CenterVertical;
                                linearLayoutGradient.Background = null;
                                break;

                            case VerticalTextAlignment.Bottom:
                                frameLayoutParams.Gravity = GravityFlags.Bottom;
                                linearLayoutGradient.Background = Context.GetDrawable(Resource.Drawable.vertical_gradient_dark);
                                break;
                        }

                    }

                    linearLayoutGradient.LayoutParameters = frameLayoutParams;
                }
                else
                {
                    linearLayoutGradient.Visibility = ViewStates.Gone;
                }
            }
            else if (pagePart is VideoPagePart videoPagePart)
            {
                var linearLayoutContainer = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_container);
                var linearLayoutText = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_text);
                var viewSeparator = viewHolder.GetView<View>(Resource.Id.view_separator);
                var videoPlayerView = viewHolder.GetView<VideoPlayerView>(Resource.Id.video_player_view);
                var textViewTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                var textViewSubtitle = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle);
                var buttonAction = viewHolder.GetView<MaterialButton>(Resource.Id.button_action);

                // The button is hooked on every bind, whether or not it ends up visible.
                // Visibility follows ShowMoreTarget further down.
                buttonAction.Click -= ActionButtonClicked;
                buttonAction.Click += ActionButtonClicked;

                // When stacked, the player takes the full row width. For example, 1080 px with a
                // ratio of 1.5 gives a 720 px tall player, followed by a 10 dp separator above the
                // text.
                if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(700))
                {
                    linearLayoutContainer.Orientation = global::Android.Widget.Orientation.Vertical;
                    videoPlayerView.LayoutParameters = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, (int)(GetRowWidth() / videoAspectRatio));
                    linearLayoutText.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    viewSeparator.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, (int)Resources.DisplayMetrics.DpToPx(10));
                }
                else
                {
                    linearLayoutContainer.Orientation = global::Android.Widget.Orientation.Horizontal;
                    // Side by side, the player and the text each take half the row minus 10 dp.
                    // With 1600 px at density 2 that is 800 - 20 = 780 px. The separator's weight
                    // of 1 takes the remaining width between them.
                    var width = (int)(GetRowWidth() / 2.0 - Resources.DisplayMetrics.DpToPx(10));
                    videoPlayerView.LayoutParameters = new FrameLayout.LayoutParams(width, (int)(width / videoAspectRatio));
                    linearLayoutText.LayoutParameters = new LinearLayout.LayoutParams(width, LinearLayout.LayoutParams.WrapContent);
                    viewSeparator.LayoutParameters = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.MatchParent) { Weight = 1 };
                }

                textViewTitle.Visibility = string.IsNullOrWhiteSpace(videoPagePart.Title) ? ViewStates.Gone : ViewStates.Visible;
                textViewTitle.Text = videoPagePart.Title;

                textViewSubtitle.Visibility = string.IsNullOrWhiteSpace(videoPagePart.Content) ? ViewStates.Gone : ViewStates.Visible;
                textViewSubtitle.Text = videoPagePart.Content;

                buttonAction.Visibility = videoPagePart.ShowMoreTarget != null ? ViewStates.Visible : ViewStates.Gone;
                // The button label is always the localized "more" text. Only its visibility
                // depends on the part.
                buttonAction.Text = localizationService.Get("Views:Page:MoreButton");

                // The part's Uri is handed to the player on each bind, so a recycled player
                // switches to this part's video.
                videoPlayerView.SetUri(videoPagePart.Uri, true);
            }
            else if (pagePart is HeadingPagePart headingPagePart)
            {
                // The text is cleared before size, typeface and alignment change and set again at
                // the end. A HeadingSize or alignment outside the listed cases keeps the values
                // from an earlier bind.
                var textViewHeading = viewHolder.GetView<TextView>(Resource.Id.text_view_heading);
                textViewHeading.Text = null;

                switch (headingPagePart.HeadingSize)
                {
                    case HeadingSize.Large:
                        // The TextSize setter takes scaled pixels, so headings follow the user's
                        // font size setting. Large and Medium are medium weight, and Small is regular.
                        textViewHeading.TextSize = 30;
                        textViewHeading.Typeface = Typeface.Create("sans-serif-medium", TypefaceStyle.Normal);
                        break;

                    case HeadingSize.Medium:
                        textViewHeading.TextSize = 20;
                        textViewHeading.Typeface = Typeface.Create("sans-serif-medium", TypefaceStyle.Normal);
                        break;

                    case HeadingSize.Small:
                        textViewHeading.TextSize = 14;
                        textViewHeading.Typeface = Typeface.Create("sans-serif", TypefaceStyle.Normal);
                        break;
                }

                switch (headingPagePart.HeadingTextAlignment)
                {
                    case HorizontalTextAlignment.Left:
                        textViewHeading.TextAlignment = TextAlignment.TextStart;
                        break;

                    case HorizontalTextAlignment.Center:
                        textViewHeading.TextAlignment = TextAlignment.Center;
                        break;

                    case HorizontalTextAlignment.Right:
                        textViewHeading.TextAlignment = TextAlignment.TextEnd;
                        break;
                }

                textViewHeading.Text = headingPagePart.Heading;
            }
            else if (pagePart is GenresPagePart genresPagePart)
            {
                var recyclerView = viewHolder.GetView<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.recycler_view);

                viewHolder.ItemView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, GetAvatarItemHeight());

                var layoutManager = recyclerView.GetLayoutManager() as RecyclerLinearLayoutManager;

                layoutManager.PrefetchHandler = indexes => PrefetchGenres(genresPagePart, indexes);

                var innerAdapter = new RecyclerViewAdapter(genresPagePart.Genres.Count)
                {
                    ViewResourceProvider = subPosition => Resource.Layout.view_avatar,
                    InitializationProvider = (subViewHolder, subViewResource) => InitializeGenre(subViewHolder),
                    BindingProvider = (subViewHolder, subPosition) => BindGenre(genresPagePart, subViewHolder, subPosition),
                    UnbindingProvider = UnbindGenre,
                    ClickedHandler = subViewHolder => GenreClicked(genresPagePart, subViewHolder)
                };

                recyclerView.SetAdapter(innerAdapter);

                innerAdapters[position] = innerAdapter;

                SpaceItemDecoration contentPagePartSpaceItemDecoration = null;

                if (recyclerView.ItemDecorationCount > 0)
                {
                    contentPagePartSpaceItemDecoration = recyclerView.GetItemDecorationAt(0) as SpaceItemDecoration;
                }
                else
                {
                    contentPagePartSpaceItemDecoration = new SpaceItemDecoration();
                    recyclerView.AddItemDecoration(contentPagePartSpaceItemDecoration);
                }

                contentPagePartSpaceItemDecoration.HorizontalSpaceProvider = subPosition => (int)Context.DpToPx(10);

                // Same per-position restore or reset of inner scroll state as the other nested
                // rows.
                if (viewModel.SavedInnerLayoutManagerStates.ContainsKey(position))
                {
                    layoutManager.OnRestoreInstanceState(viewModel.SavedInnerLayoutManagerStates[position]);
                }
                else
                {
                    layoutManager.ScrollToPosition(0);
                }

                // Keeps a single GenresRangeLoaded subscription on this part's genres across
                // rebinds.
                genresPagePart.Genres.RangeLoaded -= GenresRangeLoaded;
                genresPagePart.Genres.RangeLoaded += GenresRangeLoaded;
            }
            else
            {
                // A part of an unknown type, or null, asks for its own position to be loaded and
                // returns. It then skips the look-ahead loads below.
                viewModel.PageParts.Load(position);
                return;
            }

            // After a successful bind, the next two positions are requested. Scrolling down one
            // row at a time therefore keeps two parts ahead in request.
            viewModel.PageParts.Load(position + 1);
            viewModel.PageParts.Load(position + 2);
        }
    }
}
