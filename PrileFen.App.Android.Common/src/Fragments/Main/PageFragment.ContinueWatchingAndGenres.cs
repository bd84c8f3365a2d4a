/*
 * Binds the continue-watching and genre rows that sit inside this page's nested lists, and handles
 * taps, long presses, collection load events, refresh requests and fragment creation. Items load
 * lazily: a bind or prefetch that finds a null slot queues a load and shows a placeholder. When a
 * collection reports a loaded range, the matching handler finds the page part that owns the
 * collection, posts to the UI thread and notifies that part's inner adapter, which is keyed by the
 * part's index in viewModel.PageParts. OnCreate resolves the services and view model that every
 * other method here uses, so it must run before any binding.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation;
using Navigation = AndroidX.Navigation.Navigation;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.ViewModels.Main;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Storage;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Genres;
using PrileFen.App.Common.Services.Vod.Pages;
using PrileFen.App.Android.Common.Views;
using Google.Android.Material.BottomSheet;
using Range = PrileFen.App.Common.Services.Range;

namespace PrileFen.App.Android.Common.Fragments.Main
{
    public partial class PageFragment : Fragment
    {
        /// <summary>
        /// Fills a recycled continue-watching cell. Views are looked up once the cell size has been
        /// applied; a null item means the slot is not loaded yet, and the method then resets the
        /// cell to a placeholder instead of leaving the previous item's content in it.
        /// </summary>
        private void BindContinueWatchingContentItem(ContinueWatchingPagePart continueWatchingPagePart, RecyclerViewHolder viewHolder, int position)
        {
            IContentItem? contentItem = continueWatchingPagePart.ContentItems[position];
            if (contentItem is null)
            {
                // The load is queued rather than run inline. The lambda captures this position, so
                // each unloaded slot that is bound queues its own request.
                QueueLoadingAction(() => continueWatchingPagePart.ContentItems.Load(position));
            }

            int width = GetContinueWatchingItemWidth();
            int height = GetContinueWatchingItemHeight();

            // Layout parameters are set on every bind because a recycled holder may last have been
            // sized for another row type.
            viewHolder.ItemView.LayoutParameters = new RecyclerView.LayoutParams(width, height);

            TextView textViewHeader = viewHolder.GetView<TextView>(Resource.Id.text_view_header)!;
            TextView textViewOuterTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_outer_title)!;
            TextView textViewTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_title)!;
            TextView textViewSubtitle = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle)!;
            TextView textViewIndicatorTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_title)!;
            TextView textViewIndicatorSubtitle = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_subtitle)!;
            FrameLayout frameLayoutIndicator = viewHolder.GetView<FrameLayout>(Resource.Id.frame_layout_indicator)!;
            LinearLayout linearLayoutGradient = viewHolder.GetView<LinearLayout>(Resource.Id.linear_layout_gradient)!;
            ImageView imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view)!;
            ImageView imageViewOverlay = viewHolder.GetView<ImageView>(Resource.Id.image_view_overlay)!;
            ProgressBar progressBar = viewHolder.GetView<ProgressBar>(Resource.Id.progress_bar)!;
            LoadingView loadingViewAction = viewHolder.GetView<LoadingView>(Resource.Id.loading_view_action)!;

            // The placeholder clears texts, hides the gradient, indicator and progress bar, and
            // unloads both images so the recycled holder shows nothing stale; the outer title
            // stays visible with a single space.
            if (contentItem is null)
            {
                linearLayoutGradient.Visibility = ViewStates.Gone;
                frameLayoutIndicator.Visibility = ViewStates.Gone;
                textViewHeader.Text = null;
                textViewTitle.Text = null;
                textViewSubtitle.Text = null;
                textViewIndicatorTitle.Text = null;
                textViewIndicatorSubtitle.Text = null;
                textViewOuterTitle.Visibility = ViewStates.Visible;
                textViewOuterTitle.Text = " ";
                progressBar.Visibility = ViewStates.Gone;
                loadingViewAction.SetIsLoading(false, false);
                imagingService.UnloadImage(this, imageView);
                imagingService.UnloadImage(this, imageViewOverlay);

                return;
            }

            // The indicator frame is shown only for a SymbolIndicator; a TextIndicator is drawn
            // through the two indicator text views instead.
            frameLayoutIndicator.Visibility = contentItem.Indicator is SymbolIndicator ? ViewStates.Visible : ViewStates.Gone;

            if (contentItem.Indicator is TextIndicator textIndicator)
            {
                // Each indicator line is hidden when its text is null or blank, so a title "New"
                // with a blank subtitle shows only the title line.
                textViewIndicatorTitle.Visibility = !string.IsNullOrWhiteSpace(textIndicator.Title) ? ViewStates.Visible : ViewStates.Gone;
                textViewIndicatorTitle.Text = textIndicator.Title;
                textViewIndicatorSubtitle.Visibility = !string.IsNullOrWhiteSpace(textIndicator.Subtitle) ? ViewStates.Visible : ViewStates.Gone;
                textViewIndicatorSubtitle.Text = textIndicator.Subtitle;
            }
            else
            {
                // Any other indicator type, or none, clears and hides both indicator lines so text
                // from an earlier binding does not remain.
                textViewIndicatorTitle.Visibility = ViewStates.Gone;
                textViewIndicatorTitle.Text = null;
                textViewIndicatorSubtitle.Visibility = ViewStates.Gone;
                textViewIndicatorSubtitle.Text = null;
            }

            progressBar.Visibility = contentItem.PlaybackProgress is not null ? ViewStates.Visible : ViewStates.Gone;
            // PlaybackProgress is scaled by 100 and truncated to an integer: 0.42 gives 42, 0.999
            // gives 99. Without progress the bar is hidden and set to 0.
            progressBar.Progress = contentItem.PlaybackProgress is not null ? (int)(contentItem.PlaybackProgress.Value * 100) : 0;

            // This row type always uses the outer title for ShortTitle and hides the header, inner
            // title, subtitle, gradient and overlay.
            linearLayoutGradient.Visibility = ViewStates.Gone;
            textViewHeader.Visibility = ViewStates.Gone;
            textViewHeader.Text = null;
            textViewOuterTitle.Visibility = ViewStates.Visible;
            textViewOuterTitle.Text = contentItem.ShortTitle;
            textViewTitle.Visibility = ViewStates.Gone;
            textViewTitle.Text = null;
            textViewSubtitle.Visibility = ViewStates.Gone;
            textViewSubtitle.Text = null;
            imageViewOverlay.Visibility = ViewStates.Gone;

            // A null IsChangingState counts as false. The context menu below sets it to true while
            // a watchlist or continue-watching change is pending, which turns this loading
            // indicator on.
            loadingViewAction.SetIsLoading(contentItem.IsChangingState ?? default, true);

            // The thumbnail is requested at the cell's own width and height.
            imagingService.LoadImage(contentItem.ThumbnailImage, width, height, this, imageView, true);
        }

        /// <summary>
        /// Releases the images of a holder that is being recycled, so a slow load cannot land in a
        /// view that has been reused.
        /// </summary>
        private void UnbindContinueWatchingContentItem(RecyclerViewHolder viewHolder)
        {
            ImageView imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view)!;
            ImageView imageViewOverlay = viewHolder.GetView<ImageView>(Resource.Id.image_view_overlay)!;

            imagingService.UnloadImage(this, imageView);
            imagingService.UnloadImage(this, imageViewOverlay);
        }

        /// <summary>
        /// Queues loads ahead of scrolling, but only for positions still null; loaded positions are
        /// skipped.
        /// </summary>
        private void PrefetchContinueWatchingContentItems(ContinueWatchingPagePart continueWatchingPagePart, IEnumerable<int> positions)
        {
            foreach (int position in positions)
            {
                IContentItem? contentItem = continueWatchingPagePart.ContentItems[position];
                if (contentItem is null)
                {
                    QueueLoadingAction(() => continueWatchingPagePart.ContentItems.Load(position));
                }
            }
        }

        /// <summary>
        /// The current BindingAdapterPosition is read at click time, so the item is looked up where
        /// the holder sits now. A tap on an unloaded placeholder is ignored.
        /// </summary>
        private void ContinueWatchingContentItemClicked(ContinueWatchingPagePart continueWatchingPagePart, RecyclerViewHolder viewHolder)
        {
            int position = viewHolder.BindingAdapterPosition;

            IContentItem? contentItem = continueWatchingPagePart.ContentItems[position];
            if (contentItem is null)
            {
                return;
            }

            // Navigates with the same bundle flag as the menu's Play entry; Show details uses the
            // overload without it.
            Navigation
                .FindNavController(Activity!, Resource.Id.nav_host_fragment_root)!
                .TryNavigate(navigationService.GetActionId(contentItem), navigationService.GetBundle(contentItem, true));
        }

        /// <summary>
        /// Opens a bottom-sheet menu for one item. It returns false, leaving the long press
        /// unconsumed, when the item is not loaded or a change is already pending; this keeps a
        /// second change from starting on the same item.
        /// </summary>
        private bool ContinueWatchingContentItemLongClicked(ContinueWatchingPagePart continueWatchingPagePart, RecyclerViewHolder viewHolder)
        {
            int position = viewHolder.BindingAdapterPosition;

            IContentItem? contentItem = continueWatchingPagePart.ContentItems[position];
            if (contentItem is null)
            {
                return false;
            }

            if ((contentItem.IsChangingState ?? default) == true)
            {
                return false;
            }

            var dialog = new BottomSheetDialog(Context!);
            // Starting expanded shows every entry without the user having to drag the sheet up.
            dialog.Behavior.State = BottomSheetBehavior.StateExpanded;

            var view = LayoutInflater.Inflate(Resource.Layout.view_context_bottom_sheet, null)!;

            var linearLayoutPlay = view
                .FindViewById<LinearLayout>(Resource.Id.linear_layout_play)!;
            linearLayoutPlay.Visibility = ViewStates.Visible;
            // Each handler captures the contentItem from the long press and dismisses the dialog
            // before acting.
            linearLayoutPlay.Click += delegate
            {
                dialog.Dismiss();

                Navigation
                    .FindNavController(Activity!, Resource.Id.nav_host_fragment_root)!
                    .TryNavigate(
                        navigationService.GetActionId(contentItem),
                        navigationService.GetBundle(contentItem, true));
            };

            view
                .FindViewById<TextView>(Resource.Id.text_view_play)!
                .Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:PlayButton");

            var linearLayoutShowDetails = view
                .FindViewById<LinearLayout>(Resource.Id.linear_layout_show_details)!;
            linearLayoutShowDetails.Visibility = ViewStates.Visible;
            linearLayoutShowDetails.Click += delegate
            {
                dialog.Dismiss();

                Navigation
                    .FindNavController(Activity!, Resource.Id.nav_host_fragment_root)!
                    .TryNavigate(
                        navigationService.GetActionId(contentItem),
                        navigationService.GetBundle(contentItem));
            };

            view
                .FindViewById<TextView>(Resource.Id.text_view_show_details)!
                .Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:ShowDetailsButton");

            // CanChangeWatchlistState and IsOnWatchlist are read with .Value, which throws on
            // null, so a loaded item needs both set. The watchlist section only appears when
            // changes are allowed.
            if (contentItem.CanChangeWatchlistState!.Value)
            {
                var linearLayoutAddToWatchlist = view
                    .FindViewById<LinearLayout>(Resource.Id.linear_layout_add_to_watchlist)!;
                // Add and remove are mutually exclusive: only one of the two entries is made
                // visible, depending on IsOnWatchlist.
                if (!contentItem.IsOnWatchlist!.Value)
                {
                    linearLayoutAddToWatchlist.Visibility = ViewStates.Visible;
                    linearLayoutAddToWatchlist.Click += delegate
                    {
                        dialog.Dismiss();

                        // The item is marked as changing first, and only its own cell is redrawn:
                        // an item at index 3 gives Range(3, 3) on the inner adapter found through
                        // the part's page index. The rebind then shows the loading indicator
                        // before the background work starts.
                        contentItem.IsChangingState = true;
                        innerAdapters[viewModel.PageParts.IndexOf(continueWatchingPagePart)]
                            .NotifyChanged(
                                continueWatchingPagePart.ContentItems.Count,
                                new Range(
                                    continueWatchingPagePart.ContentItems.IndexOf(contentItem),
                                    continueWatchingPagePart.ContentItems.IndexOf(contentItem)));

                        // The watchlist change runs on a thread-pool task so the click handler
                        // returns at once.
                        Task.Run(async () => { await AddToWatchlistAsync(continueWatchingPagePart, contentItem); });
                    };

                    view
                        .FindViewById<TextView>(Resource.Id.text_view_add_to_watchlist)!
                        .Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:AddToWatchlistButton");
                }

                var linearLayoutRemoveFromWatchlist = view
                    .FindViewById<LinearLayout>(Resource.Id.linear_layout_remove_from_watchlist)!;
                if (contentItem.IsOnWatchlist!.Value)
                {
                    linearLayoutRemoveFromWatchlist.Visibility = ViewStates.Visible;
                    linearLayoutRemoveFromWatchlist.Click += delegate
                    {
                        dialog.Dismiss();

                        // Same pattern as the add entry: mark the item changing, redraw its single
                        // cell, then run the removal in the background.
                        contentItem.IsChangingState = true;
                        innerAdapters[viewModel.PageParts.IndexOf(continueWatchingPagePart)]
                            .NotifyChanged(
                                continueWatchingPagePart.ContentItems.Count,
                                new Range(
                                    continueWatchingPagePart.ContentItems.IndexOf(contentItem),
                                    continueWatchingPagePart.ContentItems.IndexOf(contentItem)));

                        Task.Run(async () => { await RemoveFromWatchlistAsync(continueWatchingPagePart, contentItem); });
                    };

                    view
                        .FindViewById<TextView>(Resource.Id.text_view_remove_from_watchlist)!
                        .Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:RemoveFromWatchlistButton");
                }
            }

            // Removing from continue watching is offered for every loaded item, whatever its
            // watchlist state.
            var linearLayoutRemoveFromContinueWatching = view
                .FindViewById<LinearLayout>(Resource.Id.linear_layout_remove_from_continue_watching)!;
            linearLayoutRemoveFromContinueWatching.Visibility = ViewStates.Visible;
            linearLayoutRemoveFromContinueWatching.Click += delegate
            {
                dialog.Dismiss();

                // The item is flagged and redrawn before the task starts, so the long-press guard
                // above blocks a second menu while the removal runs.
                contentItem.IsChangingState = true;
                innerAdapters[viewModel.PageParts.IndexOf(continueWatchingPagePart)]
                    .NotifyChanged(
                        continueWatchingPagePart.ContentItems.Count,
                        new Range(
                            continueWatchingPagePart.ContentItems.IndexOf(contentItem),
                            continueWatchingPagePart.ContentItems.IndexOf(contentItem)));

                Task.Run(async () => { await RemoveFromContinueWatchingAsync(continueWatchingPagePart, contentItem); });
            };

            view
                .FindViewById<TextView>(Resource.Id.text_view_remove_from_continue_watching)!
                .Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:RemoveFromContinueWatchingButton");

            // The content view is attached only after every entry has been configured. Returning
            // true consumes the long press.
            dialog.SetContentView(view);
            dialog.Show();

            return true;
        }

        /// <summary>
        /// Registers the two views that BindGenre and UnbindGenre later fetch by id from the
        /// holder.
        /// </summary>
        private void InitializeGenre(RecyclerViewHolder viewHolder)
        {
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
            viewHolder.RegisterView<ImageView>(Resource.Id.view_icon);
        }

        /// <summary>
        /// Genre cells use the avatar size. A null genre queues its load and clears the title and
        /// icon, in the same way as the continue-watching cells.
        /// </summary>
        private void BindGenre(GenresPagePart genresPagePart, RecyclerViewHolder viewHolder, int position)
        {
            Genre? genre = genresPagePart.Genres[position];
            if (genre is null)
            {
                QueueLoadingAction(() => genresPagePart.Genres.Load(position));
            }

            int width = GetAvatarItemWidth();
            int height = GetAvatarItemHeight();

            viewHolder.ItemView.LayoutParameters = new RecyclerView.LayoutParams(width, height);

            TextView textViewTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_title)!;
            ImageView imageViewIcon = viewHolder.GetView<ImageView>(Resource.Id.view_icon)!;

            if (genre is null)
            {
                textViewTitle.Text = null;
                imagingService.UnloadImage(this, imageViewIcon);

                return;
            }

            textViewTitle.Text = genre.Name;

            // The icon is requested square at half the cell width, so a 200 px cell asks for 100
            // by 100; the cell height plays no part.
            imagingService.LoadImage(genre.LogoImage, width * 0.5, width * 0.5, this, imageViewIcon, true);
        }

        private void UnbindGenre(RecyclerViewHolder viewHolder)
        {
            // Only the icon holds an image in a genre cell, so it is the only view released here.
            ImageView imageViewOverlay = viewHolder.GetView<ImageView>(Resource.Id.view_icon)!;

            imagingService.UnloadImage(this, imageViewOverlay);
        }

        /// <summary>
        /// Queues loads only for genre slots that are still null.
        /// </summary>
        private void PrefetchGenres(GenresPagePart genresPagePart, IEnumerable<int> positions)
        {
            foreach (int position in positions)
            {
                Genre? genre = genresPagePart.Genres[position];
                if (genre is null)
                {
                    QueueLoadingAction(() => genresPagePart.Genres.Load(position));
                }
            }
        }

        /// <summary>
        /// An unloaded genre is ignored. A loaded one opens the content-items destination, titled
        /// with the genre name and described by the part's description for that genre id.
        /// </summary>
        private void GenreClicked(GenresPagePart genresPagePart, RecyclerViewHolder viewHolder)
        {
            int position = viewHolder.BindingAdapterPosition;

            Genre? genre = genresPagePart.Genres[position];
            if (genre is null)
            {
                return;
            }

            var bundle = new Bundle();
            bundle.SetValue("Title", genre.Name);
            bundle.SetValue("ContentDescription", genresPagePart.GetDescription(genre.Id));

            Navigation
                .FindNavController(Activity!, Resource.Id.nav_host_fragment_root)!
                .TryNavigate(Resource.Id.action_any_to_content_items, bundle);
        }

        /// <summary>
        /// The sender is the collection that finished loading. The content part that holds that
        /// same instance is found and its page index is computed before posting. If no part
        /// matches, for example after a refresh replaced the parts, the event is dropped.
        /// </summary>
        private void ContentItemsRangeLoaded(object sender, Range e)
        {
            ContentPagePart? contentPagePart = viewModel.PageParts.OfType<ContentPagePart>().FirstOrDefault(p => p.ContentItems == sender);
            if (contentPagePart is null)
            {
                return;
            }

            int position = viewModel.PageParts.IndexOf(contentPagePart);
            // Adapter notifications are posted onto the view's UI thread. No update is made if the
            // view is gone (View is null) or the fragment is not resumed.
            View?.Post(() =>
            {
                if (!IsResumed)
                {
                    return;
                }

                // An inner adapter may not exist yet for this index if its row was never bound;
                // then there is nothing to notify.
                if (innerAdapters.ContainsKey(position))
                {
                    innerAdapters[position].NotifyChanged(contentPagePart.ContentItems.Count, e);
                }
            });
        }

        private void WatchlistContentItemsRangeLoaded(object sender, Range e)
        {
            // Same lookup as ContentItemsRangeLoaded, but over watchlist parts.
            WatchlistPagePart? watchlistPagePart = viewModel.PageParts.OfType<WatchlistPagePart>().FirstOrDefault(p => p.ContentItems == sender);
            if (watchlistPagePart is null)
            {
                return;
            }

            int position = viewModel.PageParts.IndexOf(watchlistPagePart);
            View?.Post(() =>
            {
                if (!IsResumed)
                {
                    return;
                }

                if (innerAdapters.ContainsKey(position))
                {
                    innerAdapters[position].NotifyChanged(watchlistPagePart.ContentItems.Count, e);
                }
            });
        }

        private void ContinueWatchingContentItemsRangeLoaded(object sender, Range e)
        {
            // Redraws continue-watching cells after a load. This includes the rows whose
            // IsChangingState was set from the context menu.
            ContinueWatchingPagePart? continueWatchingPagePart = viewModel.PageParts.OfType<ContinueWatchingPagePart>().FirstOrDefault(p => p.ContentItems == sender);
            if (continueWatchingPagePart is null)
            {
                return;
            }

            int position = viewModel.PageParts.IndexOf(continueWatchingPagePart);
            View?.Post(() =>
            {
                if (!IsResumed)
                {
                    return;
                }

                if (innerAdapters.ContainsKey(position))
                {
                    innerAdapters[position].NotifyChanged(continueWatchingPagePart.ContentItems.Count, e);
                }
            });
        }

        private void GenresRangeLoaded(object sender, Range e)
        {
            // Genre parts are matched on their Genres collection rather than ContentItems.
            GenresPagePart? genresPagePart = viewModel.PageParts.OfType<GenresPagePart>().FirstOrDefault(p => p.Genres == sender);
            if (genresPagePart is null)
            {
                return;
            }

            int position = viewModel.PageParts.IndexOf(genresPagePart);
            View?.Post(() =>
            {
                if (!IsResumed)
                {
                    return;
                }

                if (innerAdapters.ContainsKey(position))
                {
                    innerAdapters[position].NotifyChanged(genresPagePart.Genres.Count, e);
                }
            });
        }

        /// <summary>
        /// Page parts feed the outer adapter, so no part lookup is needed. The outer list is
        /// notified with the current part count and the loaded range.
        /// </summary>
        private void PagePartsRangeLoaded(object sender, Range e)
        {
            View?.Post(() =>
            {
                if (!IsResumed)
                {
                    return;
                }

                adapter.NotifyChanged(viewModel.PageParts.Count, e);
            });
        }

        /// <summary>
        /// A button refresh first shows the full-page loading view; LoadPageAsync then runs off the
        /// UI thread.
        /// </summary>
        private void RefreshClicked(object sender, EventArgs e)
        {
            loadingView.SetIsLoading(true, false);
            Task.Run(async () => { await LoadPageAsync(); });
        }

        /// <summary>
        /// A swipe refresh starts the same load without turning on the full-page loading view.
        /// </summary>
        private void RefreshSwiped(object sender, EventArgs e)
        {
            Task.Run(async () => { await LoadPageAsync(); });
        }

        /// <summary>
        /// Resolves the services and the view model from the fragment arguments. Every bind, click
        /// and refresh path reads these fields.
        /// </summary>
        public override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            vodService = this.GetService<VodService>();
            localizationService = this.GetService<LocalizationService>();
            imagingService = this.GetService<ImagingService>();
            navigationService = this.GetService<NavigationService>();
            storageService = this.GetService<IStorageService>();

            viewModel = this.GetViewModel<PageViewModel>(Arguments);

            // Paddings are converted from 20 and 30 dp to pixels, and the cast to int drops any
            // fractional pixel.
            horizontalFragmentPadding = (int)Resources.DisplayMetrics!.DpToPx(20);
            verticalRowPadding = (int)Resources.DisplayMetrics!.DpToPx(30);
        }
    }
}
