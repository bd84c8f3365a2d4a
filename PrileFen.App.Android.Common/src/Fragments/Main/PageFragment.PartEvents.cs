/*
 * Manages the rows of the page's outer list, where each row is one page part that may hold its own
 * inner horizontal list. When a row is recycled, UnbindPagePart undoes that row's setup: it
 * detaches handlers, stores the inner scroll state in the view model, and releases images or
 * video. PrefetchPageParts loads parts ahead of display, and then the inner items of parts that
 * are already loaded. The header and action-button click handlers climb from the clicked view to
 * the outer row to find its page part, then open a custom tab or navigate. The innerAdapters and
 * innerScrollListeners dictionaries and the view model's saved states are all keyed by the outer
 * BindingAdapterPosition. The content-item helpers pick each inner item's layout and register that
 * layout's subviews.
 */
using System;
using System.Collections.Generic;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Android.Common.ViewModels.Main;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Pages;
using AndroidX.Browser.CustomTabs;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Button;
using AndroidX.Navigation;
using Navigation = AndroidX.Navigation.Navigation;
using PrileFen.App.Android.Common.Services;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace PrileFen.App.Android.Common.Fragments.Main {
    public partial class PageFragment : Fragment {
        /// <summary>
        /// Reverses the per-row setup for a recycled outer row, branching on the row's layout id.
        /// Every lookup uses BindingAdapterPosition, so the holder must still report the position
        /// it was bound at. A view type that matches no branch is left untouched.
        /// </summary>
        private void UnbindPagePart(PrileFen.App.Android.Common.Recycling.RecyclerViewHolder viewHolder) {
            // Plain and snap content rows share one teardown because both carry a header, a scroll
            // listener and a content list.
            if (viewHolder.ItemViewType == PrileFen.App.Android.Common.Resource.Layout.view_page_part_content || viewHolder.ItemViewType == PrileFen.App.Android.Common.Resource.Layout.view_page_part_snap_content) {
                // Drops this row's inner adapter from the per-position map so the fragment no
                // longer references it after the row is recycled.
                if (innerAdapters.ContainsKey(viewHolder.BindingAdapterPosition)) {
                    innerAdapters.Remove(viewHolder.BindingAdapterPosition);
                }
                // Unsubscribing here keeps a re-bound holder from calling HeaderClicked twice for
                // one tap.
                viewHolder.GetView<View>(PrileFen.App.Android.Common.Resource.Id.view_selection).Click -= HeaderClicked;
                RecyclerView innerRecyclerView = viewHolder.GetView<RecyclerView>(PrileFen.App.Android.Common.Resource.Id.recycler_view);
                // The listener is taken off the inner recycler view before it is disposed, so the
                // list no longer calls an object that has been released. It is then removed from
                // the map so a later bind at this position can register a fresh one.
                if (innerScrollListeners.ContainsKey(viewHolder.BindingAdapterPosition)) {
                    innerRecyclerView.RemoveOnScrollListener(innerScrollListeners[viewHolder.BindingAdapterPosition]);
                    innerScrollListeners[viewHolder.BindingAdapterPosition].Dispose();
                    innerScrollListeners.Remove(viewHolder.BindingAdapterPosition);
                }
                // Saves the inner list's scroll position before its adapter is swapped away. It is
                // stored under the outer position, so a later bind of the same part can restore
                // it, and any state saved earlier for that position is overwritten.
                viewModel.SavedInnerLayoutManagerStates[viewHolder.BindingAdapterPosition] = innerRecyclerView.GetLayoutManager().OnSaveInstanceState();
                // Swapping in an empty adapter lets the old inner adapter go. Passing true also
                // removes and recycles the inner item views that are currently attached.
                innerRecyclerView.SwapAdapter(new RecyclerViewAdapter(0), true);
                // Guards against a part list that is missing or has shrunk. With Count 5, position
                // 4 passes because 5 - 1 >= 4, but position 5 is skipped.
                if (viewModel.PageParts != null && viewModel.PageParts.Count - 1 >= viewHolder.BindingAdapterPosition) {
                    if (viewModel.PageParts[viewHolder.BindingAdapterPosition] is ContentPagePart contentPagePart) {
                        // Stops the part's item collection from calling back into this fragment
                        // for a row that is no longer shown.
                        contentPagePart.ContentItems.RangeLoaded -= ContentItemsRangeLoaded;
                    }
                }
            } else if (viewHolder.ItemViewType == PrileFen.App.Android.Common.Resource.Layout.view_page_part_watchlist) {
                if (innerAdapters.ContainsKey(viewHolder.BindingAdapterPosition)) {
                    innerAdapters.Remove(viewHolder.BindingAdapterPosition);
                }
                RecyclerView innerRecyclerView = viewHolder.GetView<RecyclerView>(PrileFen.App.Android.Common.Resource.Id.recycler_view);
                viewModel.SavedInnerLayoutManagerStates[viewHolder.BindingAdapterPosition] = innerRecyclerView.GetLayoutManager().OnSaveInstanceState();
                innerRecyclerView.SwapAdapter(new RecyclerViewAdapter(0), true);
                if (viewModel.PageParts != null && viewModel.PageParts.Count - 1 >= viewHolder.BindingAdapterPosition) {
                    if (viewModel.PageParts[viewHolder.BindingAdapterPosition] is WatchlistPagePart watchlistPagePart) {
                        watchlistPagePart.ContentItems.RangeLoaded -= WatchlistContentItemsRangeLoaded;
                    }
                }
            } else if (viewHolder.ItemViewType == PrileFen.App.Android.Common.Resource.Layout.view_page_part_continue_watching) {
                if (innerAdapters.ContainsKey(viewHolder.BindingAdapterPosition)) {
                    innerAdapters.Remove(viewHolder.BindingAdapterPosition);
                }
                RecyclerView innerRecyclerView = viewHolder.GetView<RecyclerView>(PrileFen.App.Android.Common.Resource.Id.recycler_view);
                viewModel.SavedInnerLayoutManagerStates[viewHolder.BindingAdapterPosition] = innerRecyclerView.GetLayoutManager().OnSaveInstanceState();
                innerRecyclerView.SwapAdapter(new RecyclerViewAdapter(0), true);
                if (viewModel.PageParts != null && viewModel.PageParts.Count - 1 >= viewHolder.BindingAdapterPosition) {
                    if (viewModel.PageParts[viewHolder.BindingAdapterPosition] is ContinueWatchingPagePart continueWatchingPagePart) {
                        continueWatchingPagePart.ContentItems.RangeLoaded -= ContinueWatchingContentItemsRangeLoaded;
                    }
                }
            } else if (viewHolder.ItemViewType == PrileFen.App.Android.Common.Resource.Layout.view_page_part_info_box) {
                ImageView imageViewLogo = viewHolder.GetView<ImageView>(PrileFen.App.Android.Common.Resource.Id.image_view_logo);
                MaterialButton buttonAction = viewHolder.GetView<MaterialButton>(PrileFen.App.Android.Common.Resource.Id.button_action);
                buttonAction.Click -= ActionButtonClicked;
                imagingService.UnloadImage(this, imageViewLogo);
            } else if (viewHolder.ItemViewType == PrileFen.App.Android.Common.Resource.Layout.view_page_part_banner) {
                ImageView imageView = viewHolder.GetView<ImageView>(PrileFen.App.Android.Common.Resource.Id.image_view);
                ImageView imageViewOverlay = viewHolder.GetView<ImageView>(PrileFen.App.Android.Common.Resource.Id.image_view_overlay);
                imagingService.UnloadImage(this, imageView);
                imagingService.UnloadImage(this, imageViewOverlay);
            } else if (viewHolder.ItemViewType == PrileFen.App.Android.Common.Resource.Layout.view_page_part_video) {
                VideoPlayerView videoPlayerView = viewHolder.GetView<VideoPlayerView>(PrileFen.App.Android.Common.Resource.Id.video_player_view);
                MaterialButton buttonAction = viewHolder.GetView<MaterialButton>(PrileFen.App.Android.Common.Resource.Id.button_action);
                buttonAction.Click -= ActionButtonClicked;
                videoPlayerView.ClearUri();
            } else if (viewHolder.ItemViewType == PrileFen.App.Android.Common.Resource.Layout.view_page_part_genres) {
                if (innerAdapters.ContainsKey(viewHolder.BindingAdapterPosition)) {
                    innerAdapters.Remove(viewHolder.BindingAdapterPosition);
                }
                RecyclerView innerRecyclerView = viewHolder.GetView<RecyclerView>(PrileFen.App.Android.Common.Resource.Id.recycler_view);
                viewModel.SavedInnerLayoutManagerStates[viewHolder.BindingAdapterPosition] = innerRecyclerView.GetLayoutManager().OnSaveInstanceState();
                innerRecyclerView.SwapAdapter(new RecyclerViewAdapter(0), true);
                if (viewModel.PageParts != null && viewModel.PageParts.Count - 1 >= viewHolder.BindingAdapterPosition) {
                    if (viewModel.PageParts[viewHolder.BindingAdapterPosition] is GenresPagePart genresPagePart) {
                        genresPagePart.Genres.RangeLoaded -= GenresRangeLoaded;
                    }
                }
            }
        }

        /// <summary>
        /// A null entry in PageParts means that part is not loaded yet, so that position only
        /// triggers a part load. A part that is already loaded gets a queued action that loads each
        /// of its inner items, from index 0 to Count - 1. Banner, info box and video parts have no
        /// inner collection and need nothing more.
        /// </summary>
        private void PrefetchPageParts(IEnumerable<int> positions) {
            foreach (int position in positions) {
                if (viewModel.PageParts[position] == null) {
                    viewModel.PageParts.Load(position);
                } else {
                    PagePart pagePart = viewModel.PageParts[position];
                    if (pagePart is ContentPagePart contentPagePart) {
                        // Count is read when the queued action runs, not when it is queued. For
                        // example, a Count of 4 at that moment calls Load for indexes 0 through 3.
                        QueueLoadingAction(() => { foreach (int index in Enumerable.Range(0, contentPagePart.ContentItems.Count)) contentPagePart.ContentItems.Load(index); });
                    } else if (pagePart is WatchlistPagePart watchlistPagePart) {
                        QueueLoadingAction(() => { foreach (int index in Enumerable.Range(0, watchlistPagePart.ContentItems.Count)) watchlistPagePart.ContentItems.Load(index); });
                    } else if (pagePart is ContinueWatchingPagePart continueWatchingPagePart) {
                        QueueLoadingAction(() => { foreach (int index in Enumerable.Range(0, continueWatchingPagePart.ContentItems.Count)) continueWatchingPagePart.ContentItems.Load(index); });
                    } else if (pagePart is GenresPagePart genresPagePart) {
                        QueueLoadingAction(() => { foreach (int index in Enumerable.Range(0, genresPagePart.Genres.Count)) genresPagePart.Genres.Load(index); });
                    }
                }
            }
        }

        /// <summary>
        /// Only banner parts react to a row tap, and a banner with no target does nothing. A URL
        /// target opens in a custom tab, and any other target is handed to the navigation service
        /// to resolve an action id and its arguments.
        /// </summary>
        private void PagePartClicked(RecyclerViewHolder viewHolder) {
            if (viewModel.PageParts[viewHolder.BindingAdapterPosition] is BannerPagePart bannerPagePart) {
                if (bannerPagePart.Target == null) {
                    return;
                }
                if (bannerPagePart.Target is UrlTarget urlTarget) {
                    // Tints the custom tab's toolbar with the tenant's highlight color, which is
                    // converted to an Android color and then to its packed int value.
                    CustomTabColorSchemeParams customTabColorSchemeParams = new CustomTabColorSchemeParams.Builder()
                        .SetToolbarColor((int)viewModel.Tenant.HighlightColor.ToColor())
                        .Build();
                    CustomTabsIntent customTabsIntent = new CustomTabsIntent.Builder()
                        .SetDefaultColorSchemeParams(customTabColorSchemeParams)
                        .Build();
                    // The URL string is parsed into an Android Uri and opened with the hosting
                    // activity as the context.
                    customTabsIntent.LaunchUrl(Activity, global::Android.Net.Uri.Parse(urlTarget.Url));
                } else {
                    // The action id and the bundle both come from the same target, so the
                    // navigation service decides both the destination and its arguments.
                    // Navigation goes through the root nav host, not a nested one.
                    Navigation.FindNavController(Activity, PrileFen.App.Android.Common.Resource.Id.nav_host_fragment_root).TryNavigate(navigationService.GetActionId(bannerPagePart.Target), navigationService.GetBundle(bannerPagePart.Target));
                }
            }
        }

        /// <summary>
        /// Starts at the header's parent and climbs until it reaches a view whose parent is a
        /// RecyclerView. That view is the outer row's item view, and the row's holder is then
        /// looked up in the outer recyclerView.
        /// </summary>
        private void HeaderClicked(object sender, EventArgs e) {
            IViewParent viewParent = (sender as View).Parent;
            while (viewParent.Parent != null) {
                if (viewParent.Parent is RecyclerView) {
                    RecyclerView.ViewHolder viewHolder = recyclerView.GetChildViewHolder(viewParent as View);
                    // A row that is not a content part has no header destination, so the search
                    // ends without navigating.
                    if (viewModel.PageParts[viewHolder.BindingAdapterPosition] is not ContentPagePart contentPagePart) {
                        break;
                    }
                    // Filter support wins over description support when a part offers both. If it
                    // offers neither, no branch breaks, and the loop keeps climbing without
                    // navigating.
                    if (contentPagePart.SupportsFilter) {
                        ContentFilter contentFilter = contentPagePart.GetFilter();
                        Bundle args = new Bundle();
                        // Both branches open the same content-items destination under the key
                        // Title. They differ only in the second argument, either Filter or
                        // ContentDescription.
                        args.SetValue("Title", contentPagePart.Title);
                        args.SetValue("Filter", contentFilter);
                        Navigation.FindNavController(Activity, PrileFen.App.Android.Common.Resource.Id.nav_host_fragment_root).TryNavigate(PrileFen.App.Android.Common.Resource.Id.action_any_to_content_items, args);
                        break;
                    } else if (contentPagePart.SupportsDescription) {
                        ContentDescription contentDescription = contentPagePart.GetDescription();
                        Bundle args = new Bundle();
                        args.SetValue("Title", contentPagePart.Title);
                        args.SetValue("ContentDescription", contentDescription);
                        Navigation.FindNavController(Activity, PrileFen.App.Android.Common.Resource.Id.nav_host_fragment_root).TryNavigate(PrileFen.App.Android.Common.Resource.Id.action_any_to_content_items, args);
                        break;
                    }
                }
                viewParent = viewParent.Parent;
            }
        }

        /// <summary>
        /// Uses the same parent climb as HeaderClicked, starting from the clicked button, to find
        /// the outer row. Info box and video rows each navigate and stop. Any other part type lets
        /// the loop keep climbing.
        /// </summary>
        private void ActionButtonClicked(object sender, EventArgs e) {
            IViewParent viewParent = (sender as Button).Parent;
            while (viewParent.Parent != null) {
                if (viewParent.Parent is RecyclerView) {
                    RecyclerView.ViewHolder viewHolder = recyclerView.GetChildViewHolder(viewParent as View);
                    if (viewModel.PageParts[viewHolder.BindingAdapterPosition] is InfoBoxPagePart infoBoxPagePart) {
                        // An info box opens a URL target in a custom tab. Any other target
                        // navigates, and the call-to-action title is passed into the bundle.
                        if (infoBoxPagePart.CallToActionTarget is UrlTarget urlTarget) {
                            CustomTabColorSchemeParams customTabColorSchemeParams = new CustomTabColorSchemeParams.Builder()
                                .SetToolbarColor((int)viewModel.Tenant.HighlightColor.ToColor())
                                .Build();
                            CustomTabsIntent customTabsIntent = new CustomTabsIntent.Builder()
                                .SetDefaultColorSchemeParams(customTabColorSchemeParams)
                                .Build();
                            customTabsIntent.LaunchUrl(Activity, global::Android.Net.Uri.Parse(urlTarget.Url));
                        } else {
                            Navigation.FindNavController(Activity, PrileFen.App.Android.Common.Resource.Id.nav_host_fragment_root).TryNavigate(navigationService.GetActionId(infoBoxPagePart.CallToActionTarget), navigationService.GetBundle(infoBoxPagePart.CallToActionTarget, infoBoxPagePart.CallToActionTitle));
                        }
                        break;
                    } else if (viewModel.PageParts[viewHolder.BindingAdapterPosition] is VideoPagePart videoPagePart) {
                        // A video part uses its show-more target in the same way, but passes the
                        // part's own title into the bundle.
                        if (videoPagePart.ShowMoreTarget is UrlTarget urlTarget) {
                            CustomTabColorSchemeParams customTabColorSchemeParams = new CustomTabColorSchemeParams.Builder()
                                .SetToolbarColor((int)viewModel.Tenant.HighlightColor.ToColor())
                                .Build();
                            CustomTabsIntent customTabsIntent = new CustomTabsIntent.Builder()
                                .SetDefaultColorSchemeParams(customTabColorSchemeParams)
                                .Build();
                            customTabsIntent.LaunchUrl(Activity, global::Android.Net.Uri.Parse(urlTarget.Url));
                        } else {
                            Navigation.FindNavController(Activity, PrileFen.App.Android.Common.Resource.Id.nav_host_fragment_root).TryNavigate(navigationService.GetActionId(videoPagePart.ShowMoreTarget), navigationService.GetBundle(videoPagePart.ShowMoreTarget, videoPagePart.Title));
                        }
                        break;
                    }
                }
                viewParent = viewParent.Parent;
            }
        }

        /// <summary>
        /// Picks the inner item layout for a content section's display mode. Slider and small slider
        /// share one layout, and the thumbnail and cover modes use the thumbnail. An unknown mode
        /// throws a bad request service exception, so new display modes have to be added here.
        /// </summary>
        private int GetContentItemViewResource(ContentPagePart contentPagePart, int position) {
            switch (contentPagePart.DisplayMode) {
                case ContentPagePartDisplayMode.Slider:
                case ContentPagePartDisplayMode.SmallSlider:
                    return PrileFen.App.Android.Common.Resource.Layout.view_slider;
                case ContentPagePartDisplayMode.SmoothSlider:
                    return PrileFen.App.Android.Common.Resource.Layout.view_smooth_slider;
                case ContentPagePartDisplayMode.Thumbnail:
                case ContentPagePartDisplayMode.PortraitCover:
                case ContentPagePartDisplayMode.LandscapeCover:
                case ContentPagePartDisplayMode.TeaserThumbnail:
                    return PrileFen.App.Android.Common.Resource.Layout.view_thumbnail;
                case ContentPagePartDisplayMode.ImageBox:
                    // Image box mode puts one thumbnail at the start of each group of three:
                    // positions 0, 3 and 6 get a thumbnail, and 1, 2, 4 and 5 get a bottom summary
                    // box.
                    if (position % 3 == 0) {
                        return PrileFen.App.Android.Common.Resource.Layout.view_thumbnail;
                    } else {
                        return PrileFen.App.Android.Common.Resource.Layout.view_bottom_summary_box;
                    }
                default:
                    throw new ServiceException(ServiceExceptionKind.Validation, "Display mode not supported.");
            }
        }

        /// <summary>
        /// Registers the subviews of a newly created inner item holder by layout id, so that bind
        /// code can later fetch them through GetView. The ids are the ones returned by
        /// GetContentItemViewResource. Any other layout id registers nothing.
        /// </summary>
        private void InitializeContentItem(RecyclerViewHolder viewHolder, int viewResource) {
            if (viewResource == PrileFen.App.Android.Common.Resource.Layout.view_slider) {
                viewHolder.RegisterView<CardView>(PrileFen.App.Android.Common.Resource.Id.card_view);
                viewHolder.RegisterView<TextView>(PrileFen.App.Android.Common.Resource.Id.text_view_title);
                viewHolder.RegisterView<TextView>(PrileFen.App.Android.Common.Resource.Id.text_view_subtitle);
                viewHolder.RegisterView<FrameLayout>(PrileFen.App.Android.Common.Resource.Id.frame_layout_icon);
                viewHolder.RegisterView<ImageView>(PrileFen.App.Android.Common.Resource.Id.image_view_icon_play_triangle);
                viewHolder.RegisterView<LinearLayout>(PrileFen.App.Android.Common.Resource.Id.linear_layout_gradient);
                viewHolder.RegisterView<ImageView>(PrileFen.App.Android.Common.Resource.Id.image_view);
                viewHolder.RegisterView<VideoPlayerView>(PrileFen.App.Android.Common.Resource.Id.video_player_view);
                viewHolder.RegisterView<View>(PrileFen.App.Android.Common.Resource.Id.view_video_player_gradient);
                // Configures the action loading overlay to show its progress indicator with no
                // delay, over a darkened background, and using the small indicator. Every branch
                // applies these same three settings.
                LoadingView loadingViewAction = viewHolder.RegisterView<LoadingView>(PrileFen.App.Android.Common.Resource.Id.loading_view_action);
                loadingViewAction.ProgressIndicatorDelay = TimeSpan.Zero;
                loadingViewAction.DarkenBackground = true;
                loadingViewAction.IsSmallProgressIndicator = true;
            } else if (viewResource == PrileFen.App.Android.Common.Resource.Layout.view_smooth_slider) {
                viewHolder.RegisterView<CardView>(PrileFen.App.Android.Common.Resource.Id.card_view);
                viewHolder.RegisterView<TextView>(PrileFen.App.Android.Common.Resource.Id.text_view_title);
                viewHolder.RegisterView<TextView>(PrileFen.App.Android.Common.Resource.Id.text_view_subtitle);
                viewHolder.RegisterView<TextView>(PrileFen.App.Android.Common.Resource.Id.text_view_estimated_runtime);
                viewHolder.RegisterView<FrameLayout>(PrileFen.App.Android.Common.Resource.Id.frame_layout_icon);
                viewHolder.RegisterView<ImageView>(PrileFen.App.Android.Common.Resource.Id.image_view_icon_play_triangle);
                viewHolder.RegisterView<FrameLayout>(PrileFen.App.Android.Common.Resource.Id.frame_layout_gradient);
                viewHolder.RegisterView<LinearLayout>(PrileFen.App.Android.Common.Resource.Id.linear_layout_gradient);
                viewHolder.RegisterView<ImageView>(PrileFen.App.Android.Common.Resource.Id.image_view);
                viewHolder.RegisterView<VideoPlayerView>(PrileFen.App.Android.Common.Resource.Id.video_player_view);
                viewHolder.RegisterView<View>(PrileFen.App.Android.Common.Resource.Id.view_video_player_gradient);
                LoadingView loadingViewAction = viewHolder.RegisterView<LoadingView>(PrileFen.App.Android.Common.Resource.Id.loading_view_action);
                loadingViewAction.ProgressIndicatorDelay = TimeSpan.Zero;
                loadingViewAction.DarkenBackground = true;
                loadingViewAction.IsSmallProgressIndicator = true;
            } else if (viewResource == PrileFen.App.Android.Common.Resource.Layout.view_thumbnail) {
                viewHolder.RegisterView<TextView>(PrileFen.App.Android.Common.Resource.Id.text_view_header);
                viewHolder.RegisterView<TextView>(PrileFen.App.Android.Common.Resource.Id.text_view_outer_title);
                viewHolder.RegisterView<TextView>(PrileFen.App.Android.Common.Resource.Id.text_view_title);
                viewHolder.RegisterView<TextView>(PrileFen.App.Android.Common.Resource.Id.text_view_subtitle);
                viewHolder.RegisterView<TextView>(PrileFen.App.Android.Common.Resource.Id.text_view_indicator_title);
                viewHolder.RegisterView<TextView>(PrileFen.App.Android.Common.Resource.Id.text_view_indicator_subtitle);
                viewHolder.RegisterView<FrameLayout>(PrileFen.App.Android.Common.Resource.Id.frame_layout_indicator);
                viewHolder.RegisterView<LinearLayout>(PrileFen.App.Android.Common.Resource.Id.linear_layout_gradient);
                viewHolder.RegisterView<ImageView>(PrileFen.App.Android.Common.Resource.Id.image_view);
                viewHolder.RegisterView<ImageView>(PrileFen.App.Android.Common.Resource.Id.image_view_overlay);
                LoadingView loadingViewAction = viewHolder.RegisterView<LoadingView>(PrileFen.App.Android.Common.Resource.Id.loading_view_action);
                loadingViewAction.ProgressIndicatorDelay = TimeSpan.Zero;
                loadingViewAction.DarkenBackground = true;
                loadingViewAction.IsSmallProgressIndicator = true;
            } else if (viewResource == PrileFen.App.Android.Common.Resource.Layout.view_bottom_summary_box) {
                viewHolder.RegisterView<TextView>(PrileFen.App.Android.Common.Resource.Id.text_view_title);
                viewHolder.RegisterView<TextView>(PrileFen.App.Android.Common.Resource.Id.text_view_subtitle);
                viewHolder.RegisterView<TextView>(PrileFen.App.Android.Common.Resource.Id.text_view_summary);
                viewHolder.RegisterView<TextView>(PrileFen.App.Android.Common.Resource.Id.text_view_indicator_title);
                viewHolder.RegisterView<TextView>(PrileFen.App.Android.Common.Resource.Id.text_view_indicator_subtitle);
                viewHolder.RegisterView<FrameLayout>(PrileFen.App.Android.Common.Resource.Id.frame_layout_indicator);
                viewHolder.RegisterView<ImageView>(PrileFen.App.Android.Common.Resource.Id.image_view);
                LoadingView loadingViewAction = viewHolder.RegisterView<LoadingView>(PrileFen.App.Android.Common.Resource.Id.loading_view_action);
                loadingViewAction.ProgressIndicatorDelay = TimeSpan.Zero;
                loadingViewAction.DarkenBackground = true;
                loadingViewAction.IsSmallProgressIndicator = true;
            }
        }
    }
}
