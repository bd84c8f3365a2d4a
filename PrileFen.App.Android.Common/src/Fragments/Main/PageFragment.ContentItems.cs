/*
 * Handles the recycler callbacks for rows of content items on a page, for plain content parts and
 * for watchlist parts. Binding and prefetching queue a lazy load through QueueLoadingAction for
 * any slot that is still null, and unbinding hands image views back to the imaging service. A
 * click navigates to the item, and a long click opens a bottom sheet whose buttons navigate or
 * start a watchlist change. A watchlist change first sets IsChangingState, then notifies the
 * part's inner adapter (innerAdapters shares its indexes with viewModel.PageParts), then runs the
 * async update on a background task. The Initialize methods must register every view id that the
 * matching Bind method later reads with GetView.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation;
using Navigation = AndroidX.Navigation.Navigation;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Persons;
using PrileFen.App.Common.Services.Vod.Pages;
using PrileFen.App.Common.Services.Vod.Seasons;
using PrileFen.App.Common.Services.Vod.Series;
using PrileFen.App.Common.Services.Vod.Videos;
using SystemTimeSpan = System.TimeSpan;

namespace PrileFen.App.Android.Common.Fragments.Main
{
    public partial class PageFragment : Fragment
    {
        #region Special

        /// <summary>
        /// Picks the branch by ItemViewType, which holds the layout resource id of the row. Only
        /// the slider, smooth slider, thumbnail and bottom summary box layouts release images. Any
        /// other view type falls through and is left alone.
        /// </summary>
        private void UnbindContentItem(RecyclerViewHolder viewHolder)
        {
            if (viewHolder.ItemViewType == Resource.Layout.view_slider)
            {
                ImageView imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
                imagingService.UnloadImage(this, imageView);
            }
            else if (viewHolder.ItemViewType == Resource.Layout.view_smooth_slider)
            {
                ImageView imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
                imagingService.UnloadImage(this, imageView);
            }
            else if (viewHolder.ItemViewType == Resource.Layout.view_thumbnail)
            {
                ImageView imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
                // Thumbnail rows have a second image view for the overlay, so both images are
                // unloaded here.
                ImageView imageViewOverlay = viewHolder.GetView<ImageView>(Resource.Id.image_view_overlay);
                imagingService.UnloadImage(this, imageView);
                imagingService.UnloadImage(this, imageViewOverlay);
            }
            else if (viewHolder.ItemViewType == Resource.Layout.view_bottom_summary_box)
            {
                ImageView imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);

                imagingService.UnloadImage(this, imageView);
            }
        }

        /// <summary>
        /// Queues a load only for positions whose slot is still null, so items that are already
        /// loaded are skipped. Each lambda captures its own position, because a C# foreach variable
        /// is fresh on every iteration. For positions 4, 5 and 6 with only 5 loaded, two loads are
        /// queued, one for 4 and one for 6.
        /// </summary>
        private void PrefetchContentItems(ContentPagePart contentPagePart, IEnumerable<int> positions)
        {
            foreach (int position in positions)
            {
                if (contentPagePart.ContentItems[position] is null)
                {
                    QueueLoadingAction(() =>
                    {
                        contentPagePart.ContentItems.Load(position);
                    });
                }
            }
        }

        private void ContentItemClicked(ContentPagePart contentPagePart, RecyclerViewHolder viewHolder)
        {
            // The position is read when the click happens, so it matches the adapter's current
            // binding and not the position the row had when it was bound.
            int position = viewHolder.BindingAdapterPosition;
            IContentItem contentItem = contentPagePart.ContentItems[position];

            // A null item is a slot that has not loaded yet, and clicking it does nothing.
            if (contentItem is null)
                return;

            Navigation
                .FindNavController(Activity, Resource.Id.nav_host_fragment_root)
                .TryNavigate(navigationService.GetActionId(contentItem), navigationService.GetBundle(contentItem));
        }

        /// <summary>
        /// Returns false, which leaves the long click unconsumed, when the item is not loaded, when
        /// a watchlist change for it is still running, or when it is a Person. It returns true only
        /// after the context sheet has been shown.
        /// </summary>
        private bool ContentItemLongClicked(ContentPagePart contentPagePart, RecyclerViewHolder viewHolder)
        {
            // Get and check data.
            int position = viewHolder.BindingAdapterPosition;
            IContentItem contentItem = contentPagePart.ContentItems[position];

            if (contentItem is null)
                return false;

            // Together with the inner test, this stops only when IsChangingState is true. Both
            // null and false go on to open the menu.
            if (contentItem.IsChangingState != null)
                if (contentItem.IsChangingState == true)
                    return false;

            if (contentItem is Person)
                return false;

            // Initialize the dialog.
            Google.Android.Material.BottomSheet.BottomSheetDialog dialog = new Google.Android.Material.BottomSheet.BottomSheetDialog(Context);
            // Starts the sheet fully expanded so every visible action can be seen without
            // dragging.
            dialog.Behavior.State = Google.Android.Material.BottomSheet.BottomSheetBehavior.StateExpanded;

            // Set the dialogs content.
            View dialogView = LayoutInflater.Inflate(Resource.Layout.view_context_bottom_sheet, null);

            // Initialize "play" content.
            LinearLayout playLinearLayout = dialogView.FindViewById<LinearLayout>(Resource.Id.linear_layout_play);

            // Play appears only for these four item kinds. It uses the same action id as show
            // details, but it builds the bundle with the extra true argument.
            if (contentItem is Movie || contentItem is Series || contentItem is Season || contentItem is Episode)
            {
                playLinearLayout.Visibility = ViewStates.Visible;
                playLinearLayout.Click += (s, e) =>
                {
                    dialog.Dismiss();
                    Navigation
                        .FindNavController(Activity, Resource.Id.nav_host_fragment_root)
                        .TryNavigate(navigationService.GetActionId(contentItem), navigationService.GetBundle(contentItem, true));
                };

                TextView playTextView = dialogView.FindViewById<TextView>(Resource.Id.text_view_play);
                playTextView.Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:PlayButton");
            }

            // Initialize "show details" content.
            LinearLayout showDetailsLinearLayout = dialogView.FindViewById<LinearLayout>(Resource.Id.linear_layout_show_details);
            // Show details is always offered for the item kinds that get this far, and it
            // navigates exactly like a plain click does.
            showDetailsLinearLayout.Visibility = ViewStates.Visible;
            showDetailsLinearLayout.Click += (s, e) =>
            {
                dialog.Dismiss();
                Navigation
                    .FindNavController(Activity, Resource.Id.nav_host_fragment_root)
                    .TryNavigate(navigationService.GetActionId(contentItem), navigationService.GetBundle(contentItem));
            };

            TextView showDetailsTextView = dialogView.FindViewById<TextView>(Resource.Id.text_view_show_details);
            showDetailsTextView.Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:ShowDetailsButton");

            // Loaded items are expected to carry a value here, because .Value on an empty nullable
            // throws InvalidOperationException.
            if (contentItem.CanChangeWatchlistState.Value)
            {
                // Initialize "add to watchlist" content.
                LinearLayout addToWatchlistLinearLayout = dialogView.FindViewById<LinearLayout>(Resource.Id.linear_layout_add_to_watchlist);

                // Only one of the add and remove rows is made visible, depending on IsOnWatchlist.
                if (!contentItem.IsOnWatchlist.Value)
                {
                    addToWatchlistLinearLayout.Visibility = ViewStates.Visible;
                    addToWatchlistLinearLayout.Click += (s, e) =>
                    {
                        dialog.Dismiss();
                        // The flag is set before the adapter is notified, so the rebind can show
                        // the row's busy state. The same flag also makes later long clicks return
                        // false until the change finishes.
                        contentItem.IsChangingState = true;
                        // The inner adapter is found by the part's index in PageParts. The range
                        // starts and ends on the same index, so only this item is refreshed. For
                        // an item at index 3 in a part of 10 items, the call passes 10 and
                        // Range(3, 3).
                        innerAdapters[viewModel.PageParts.IndexOf(contentPagePart)].NotifyChanged(contentPagePart.ContentItems.Count, new App.Common.Services.Range(contentPagePart.ContentItems.IndexOf(contentItem), contentPagePart.ContentItems.IndexOf(contentItem)));
                        // The click handler returns at once, and the watchlist call runs on a
                        // thread pool thread.
                        Task.Run(async () =>
                        {
                            await AddToWatchlistAsync(contentPagePart, contentItem);
                        });
                    };

                    TextView addToWatchlistTextView = dialogView.FindViewById<TextView>(Resource.Id.text_view_add_to_watchlist);
                    addToWatchlistTextView.Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:AddToWatchlistButton");
                }

                // Initialize "remove from watchlist" content.
                LinearLayout removeFromWatchlistLinearLayout = dialogView.FindViewById<LinearLayout>(Resource.Id.linear_layout_remove_from_watchlist);

                if (contentItem.IsOnWatchlist.Value)
                {
                    removeFromWatchlistLinearLayout.Visibility = ViewStates.Visible;
                    removeFromWatchlistLinearLayout.Click += (s, e) =>
                    {
                        dialog.Dismiss();
                        contentItem.IsChangingState = true;
                        // Works the same way as the add case: mark the item busy, refresh its
                        // single slot, then run the removal off the UI thread.
                        innerAdapters[viewModel.PageParts.IndexOf(contentPagePart)].NotifyChanged(contentPagePart.ContentItems.Count, new App.Common.Services.Range(contentPagePart.ContentItems.IndexOf(contentItem), contentPagePart.ContentItems.IndexOf(contentItem)));
                        Task.Run(async () =>
                        {
                            await RemoveFromWatchlistAsync(contentPagePart, contentItem);
                        });
                    };

                    TextView removeFromWatchlistTextView = dialogView.FindViewById<TextView>(Resource.Id.text_view_remove_from_watchlist);
                    removeFromWatchlistTextView.Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:RemoveFromWatchlistButton");
                }
            }

            // Open the dialog.
            dialog.SetContentView(dialogView);
            // Views in the sheet that were not made visible keep whatever visibility the inflated
            // layout gives them.
            dialog.Show();

            return true;
        }

        /// <summary>
        /// Registers every view id that BindWatchlistContentItem and UnbindWatchlistContentItem
        /// read, so these ids must stay in step with the bind code.
        /// </summary>
        private void InitializeWatchlistContentItem(RecyclerViewHolder viewHolder)
        {
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_header);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_outer_title);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_subtitle);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_indicator_title);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_indicator_subtitle);
            viewHolder.RegisterView<FrameLayout>(Resource.Id.frame_layout_indicator);
            viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_gradient);
            viewHolder.RegisterView<ImageView>(Resource.Id.image_view);
            viewHolder.RegisterView<ImageView>(Resource.Id.image_view_overlay);

            LoadingView loadingView = viewHolder.RegisterView<LoadingView>(Resource.Id.loading_view_action);
            // With no delay the busy indicator shows at once. It is small and darkens the
            // thumbnail behind it.
            loadingView.ProgressIndicatorDelay = SystemTimeSpan.Zero;
            loadingView.DarkenBackground = true;
            loadingView.IsSmallProgressIndicator = true;
        }

        /// <summary>
        /// Holders are reused, so every view is set on each bind; otherwise text or images from the
        /// previous item would stay on screen. A null slot queues its load and then shows an empty
        /// placeholder.
        /// </summary>
        private void BindWatchlistContentItem(WatchlistPagePart watchlistPagePart, RecyclerViewHolder viewHolder, int position)
        {
            // Get and check data.
            IContentItem contentItem = watchlistPagePart.ContentItems[position];

            if (contentItem is null)
            {
                // The load is queued, and the method carries on to bind a placeholder for the
                // current call.
                QueueLoadingAction(() =>
                {
                    watchlistPagePart.ContentItems.Load(position);
                });
            }

            // Apply the layout.
            int width = GetWatchlistItemWidth();
            // The row is sized on each bind, and the same width and height are passed to LoadImage
            // further down.
            int height = GetWatchlistItemHeight();

            viewHolder.ItemView.LayoutParameters = new AndroidX.RecyclerView.Widget.RecyclerView.LayoutParams(width, height);

            // Bind the content item.
            TextView headerTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
            TextView outerTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_outer_title);
            TextView titleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
            TextView subtitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle);
            TextView indicatorTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_title);
            TextView indicatorSubtitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_subtitle);
            FrameLayout imageIndicatorFrameLayout = viewHolder.GetView<FrameLayout>(Resource.Id.frame_layout_indicator);
            LinearLayout gradientLinearLayout = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_gradient);
            ImageView imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
            ImageView imageViewOverlay = viewHolder.GetView<ImageView>(Resource.Id.image_view_overlay);
            LoadingView loadingView = viewHolder.GetView<LoadingView>(Resource.Id.loading_view_action);

            if (contentItem is null)
            {
                gradientLinearLayout.Visibility = ViewStates.Gone;
                imageIndicatorFrameLayout.Visibility = ViewStates.Gone;
                headerTextView.Text = null;
                titleTextView.Text = null;
                subtitleTextView.Text = null;
                indicatorTitleTextView.Text = null;
                indicatorSubtitleTextView.Text = null;
                outerTitleTextView.Visibility = ViewStates.Visible;
                // The outer title stays visible and holds a single space while the item is
                // missing, not null.
                outerTitleTextView.Text = " ";
                loadingView.SetIsLoading(false);
                // Clearing both images keeps the placeholder from showing a picture left by an
                // earlier binding of this holder.
                imagingService.UnloadImage(this, imageView);
                imagingService.UnloadImage(this, imageViewOverlay);

                return;
            }

            // The symbol frame is shown only for a SymbolIndicator; any other indicator or none
            // hides it.
            if (contentItem.Indicator is SymbolIndicator)
                imageIndicatorFrameLayout.Visibility = ViewStates.Visible;
            else
                imageIndicatorFrameLayout.Visibility = ViewStates.Gone;

            if (contentItem.Indicator is TextIndicator textIndicator)
            {
                // Each indicator line is hidden when its text is null, empty or only whitespace. A
                // text indicator can therefore show a title, a subtitle, both, or neither.
                indicatorTitleTextView.Visibility = string.IsNullOrWhiteSpace(textIndicator.Title) ? ViewStates.Gone : ViewStates.Visible;
                indicatorTitleTextView.Text = textIndicator.Title;
                indicatorSubtitleTextView.Visibility = string.IsNullOrWhiteSpace(textIndicator.Subtitle) ? ViewStates.Gone : ViewStates.Visible;
                indicatorSubtitleTextView.Text = textIndicator.Subtitle;
            }
            else
            {
                indicatorTitleTextView.Visibility = ViewStates.Gone;
                indicatorTitleTextView.Text = null;
                indicatorSubtitleTextView.Visibility = ViewStates.Gone;
                indicatorSubtitleTextView.Text = null;
            }

            // Watchlist rows always show only the outer title, set to ShortTitle. The gradient,
            // header, inner title, subtitle and overlay are always hidden.
            gradientLinearLayout.Visibility = ViewStates.Gone;

            headerTextView.Visibility = ViewStates.Gone;
            headerTextView.Text = null;

            outerTitleTextView.Visibility = ViewStates.Visible;
            outerTitleTextView.Text = contentItem.ShortTitle;

            titleTextView.Visibility = ViewStates.Gone;
            titleTextView.Text = null;

            subtitleTextView.Visibility = ViewStates.Gone;
            subtitleTextView.Text = null;

            imageViewOverlay.Visibility = ViewStates.Gone;

            // A null IsChangingState counts as not changing. While a watchlist change runs, the
            // row rebinds with the busy indicator on.
            loadingView.SetIsLoading(contentItem.IsChangingState ?? false, true);

            // The thumbnail is requested at the exact size given to the row's layout parameters.
            imagingService.LoadImage(contentItem.ThumbnailImage, width, height, this, imageView, true);
        }

        /// <summary>
        /// Watchlist rows always register the overlay image view, so both images can be released
        /// without checking the view type.
        /// </summary>
        private void UnbindWatchlistContentItem(RecyclerViewHolder viewHolder)
        {
            ImageView imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
            ImageView imageViewOverlay = viewHolder.GetView<ImageView>(Resource.Id.image_view_overlay);

            imagingService.UnloadImage(this, imageView);
            imagingService.UnloadImage(this, imageViewOverlay);
        }

        /// <summary>
        /// Does the same as PrefetchContentItems, but for a watchlist part: only null slots are
        /// queued, one load per position.
        /// </summary>
        private void PrefetchWatchlistContentItems(WatchlistPagePart watchlistPagePart, IEnumerable<int> positions)
        {
            foreach (int position in positions)
            {
                if (watchlistPagePart.ContentItems[position] is null)
                {
                    QueueLoadingAction(() =>
                    {
                        watchlistPagePart.ContentItems.Load(position);
                    });
                }
            }
        }

        /// <summary>
        /// The position is read at click time, an unloaded slot ignores the click, and a loaded
        /// item navigates with the default bundle.
        /// </summary>
        private void WatchlistContentItemClicked(WatchlistPagePart watchlistPagePart, RecyclerViewHolder viewHolder)
        {
            int position = viewHolder.BindingAdapterPosition;
            IContentItem contentItem = watchlistPagePart.ContentItems[position];

            if (contentItem is null)
                return;

            Navigation
                .FindNavController(Activity, Resource.Id.nav_host_fragment_root)
                .TryNavigate(navigationService.GetActionId(contentItem), navigationService.GetBundle(contentItem));
        }

        /// <summary>
        /// Differs from ContentItemLongClicked in three ways. There is no Person check, play is
        /// offered only for Movie and Series, and remove is always offered while add never is.
        /// </summary>
        private bool WatchlistContentItemLongClicked(WatchlistPagePart watchlistPagePart, RecyclerViewHolder viewHolder)
        {
            // Get and check data.
            int position = viewHolder.BindingAdapterPosition;
            IContentItem contentItem = watchlistPagePart.ContentItems[position];

            if (contentItem is null)
                return false;

            // Only a true IsChangingState blocks the menu, so a second removal cannot start while
            // the first is still running.
            if (contentItem.IsChangingState != null)
                if (contentItem.IsChangingState == true)
                    return false;

            // Initialize the dialog.
            Google.Android.Material.BottomSheet.BottomSheetDialog dialog = new Google.Android.Material.BottomSheet.BottomSheetDialog(Context);
            dialog.Behavior.State = Google.Android.Material.BottomSheet.BottomSheetBehavior.StateExpanded;

            // Set the dialogs content.
            View dialogView = LayoutInflater.Inflate(Resource.Layout.view_context_bottom_sheet, null);

            // Initialize "play" content.
            LinearLayout playLinearLayout = dialogView.FindViewById<LinearLayout>(Resource.Id.linear_layout_play);

            // Season and Episode items get no play entry in a watchlist menu, only show details
            // and remove.
            if (contentItem is Movie || contentItem is Series)
            {
                playLinearLayout.Visibility = ViewStates.Visible;
                playLinearLayout.Click += (s, e) =>
                {
                    dialog.Dismiss();
                    Navigation
                        .FindNavController(Activity, Resource.Id.nav_host_fragment_root)
                        .TryNavigate(navigationService.GetActionId(contentItem), navigationService.GetBundle(contentItem, true));
                };

                TextView playTextView = dialogView.FindViewById<TextView>(Resource.Id.text_view_play);
                playTextView.Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:PlayButton");
            }

            // Initialize "show details" content.
            LinearLayout showDetailsLinearLayout = dialogView.FindViewById<LinearLayout>(Resource.Id.linear_layout_show_details);
            showDetailsLinearLayout.Visibility = ViewStates.Visible;
            showDetailsLinearLayout.Click += (s, e) =>
            {
                dialog.Dismiss();
                Navigation
                    .FindNavController(Activity, Resource.Id.nav_host_fragment_root)
                    .TryNavigate(navigationService.GetActionId(contentItem), navigationService.GetBundle(contentItem));
            };

            TextView showDetailsTextView = dialogView.FindViewById<TextView>(Resource.Id.text_view_show_details);
            showDetailsTextView.Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:ShowDetailsButton");

            // Initialize "remove from watchlist" content.
            LinearLayout removeFromWatchlistLinearLayout = dialogView.FindViewById<LinearLayout>(Resource.Id.linear_layout_remove_from_watchlist);
            // Every item on a watchlist part is treated as already on the watchlist, so
            // CanChangeWatchlistState and IsOnWatchlist are not checked here.
            removeFromWatchlistLinearLayout.Visibility = ViewStates.Visible;
            removeFromWatchlistLinearLayout.Click += (s, e) =>
            {
                dialog.Dismiss();
                contentItem.IsChangingState = true;
                // As in the other menu, the part's adapter is found by its index in PageParts, and
                // only the item's own index is refreshed, for example Range(2, 2) for the third
                // item.
                innerAdapters[viewModel.PageParts.IndexOf(watchlistPagePart)].NotifyChanged(watchlistPagePart.ContentItems.Count, new App.Common.Services.Range(watchlistPagePart.ContentItems.IndexOf(contentItem), watchlistPagePart.ContentItems.IndexOf(contentItem)));
                Task.Run(async () =>
                {
                    await RemoveFromWatchlistAsync(watchlistPagePart, contentItem);
                });
            };

            TextView removeFromWatchlistTextView = dialogView.FindViewById<TextView>(Resource.Id.text_view_remove_from_watchlist);
            removeFromWatchlistTextView.Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:RemoveFromWatchlistButton");

            // Open the dialog.
            dialog.SetContentView(dialogView);
            dialog.Show();

            return true;
        }

        /// <summary>
        /// Registers the same views as the watchlist row, plus a progress bar. Any bind code for
        /// this layout can read these ids with GetView.
        /// </summary>
        private void InitializeContinueWatchingContentItem(RecyclerViewHolder viewHolder)
        {
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_header);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_outer_title);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_subtitle);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_indicator_title);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_indicator_subtitle);
            viewHolder.RegisterView<FrameLayout>(Resource.Id.frame_layout_indicator);
            viewHolder.RegisterView<LinearLayout>(Resource.Id.linear_layout_gradient);
            viewHolder.RegisterView<ImageView>(Resource.Id.image_view);
            viewHolder.RegisterView<ImageView>(Resource.Id.image_view_overlay);

            ProgressBar progressBar = viewHolder.RegisterView<ProgressBar>(Resource.Id.progress_bar);
            // The tint is set once, when the holder is created, from the tenant's highlight color.
            // Rebinding does not change it.
            progressBar.ProgressTintList = viewModel.Tenant.HighlightColor.ToColorStateList();

            LoadingView loadingView = viewHolder.RegisterView<LoadingView>(Resource.Id.loading_view_action);
            // The loading view uses the same settings as the watchlist row: no delay, a darkened
            // background and a small indicator.
            loadingView.ProgressIndicatorDelay = SystemTimeSpan.Zero;
            loadingView.DarkenBackground = true;
            loadingView.IsSmallProgressIndicator = true;
        }

        #endregion Special
    }
}
