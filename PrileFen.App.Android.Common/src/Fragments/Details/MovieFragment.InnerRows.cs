/*
 * Binds, unbinds and handles taps for the inner horizontal rows of the movie detail list: the
 * header, bonus videos (with an optional trailer cell in front), awards, suggestions, participants
 * and the footer. When a row is unbound, its inner adapter is dropped from innerAdapters, the
 * inner scroll state is saved in viewModel.SavedInnerLayoutManagerStates under the outer adapter
 * position, and an empty adapter is swapped in. Trailer, bonus video and suggestion cells show a
 * loading overlay driven by isStartingTrailer, startingBonusVideoId or suggestion.IsChangingState.
 * A tap sets that state, redraws the one affected cell through the row's inner adapter
 * NotifyChanged, and only then starts the async work on Task.Run. Suggestions load lazily through
 * QueueLoadingAction, either on prefetch or when a cell binds an unloaded entry.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Button;
using Google.Android.Material.Dialog;
using Google.Android.Material.TextField;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Details;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.BonusVideos;
using PrileFen.App.Common.Services.Vod.Seasons;
using PrileFen.App.Common.Services.Vod.Series;
using PrileFen.App.Common.Services.Vod.Videos;

namespace PrileFen.App.Android.Common.Fragments.Details
{
    public partial class MovieFragment : AndroidX.Fragment.App.Fragment, AndroidX.Fragment.App.IFragmentResultListener, AndroidX.Activity.Result.IActivityResultCallback
    {
        /// <summary>
        /// Releases what an outer row holds, chosen by its layout id. Rows with an inner
        /// RecyclerView lose their innerAdapters entry, keyed by the outer BindingAdapterPosition,
        /// and get an empty adapter swapped in.
        /// </summary>
        private void UnbindContentItem(RecyclerViewHolder viewHolder)
        {
            // The header only unloads its background image and detaches the four handlers from the
            // synopsis text and the play, watchlist and download buttons.
            if (viewHolder.ItemViewType == Resource.Layout.view_video_header)
            {
                var imageViewBackground = viewHolder.GetView<ImageView>(Resource.Id.image_view_background);
                imagingService.UnloadImage(this, imageViewBackground);

                viewHolder.GetView<Views.DarkMoreTextView>(Resource.Id.dark_more_text_view_synopsis).MoreClicked -= SynopsisClicked;
                viewHolder.GetView<MaterialButton>(Resource.Id.button_play).Click -= PlayClicked;
                viewHolder.GetView<MaterialButton>(Resource.Id.button_watchlist).Click -= WatchlistClicked;
                viewHolder.GetView<MaterialButton>(Resource.Id.button_download).Click -= DownloadClicked;
            }
            else if (viewHolder.ItemViewType == Resource.Layout.view_bonus_videos)
            {
                // The entry is keyed by outer position, so the same key identifies this row's
                // inner adapter wherever it is needed later.
                if (innerAdapters.ContainsKey(viewHolder.BindingAdapterPosition))
                {
                    innerAdapters.Remove(viewHolder.BindingAdapterPosition);
                }

                var recyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
                // The inner scroll state is saved under the outer position before the adapter is
                // swapped out, so the state is captured while the layout manager still has its
                // children.
                viewModel.SavedInnerLayoutManagerStates[viewHolder.BindingAdapterPosition] = recyclerView.GetLayoutManager().OnSaveInstanceState();
                // Passing true to SwapAdapter removes and recycles the existing inner views, so
                // each inner cell goes through its own unbind (for example UnbindBonusVideo) and
                // releases its image.
                recyclerView.SwapAdapter(new RecyclerViewAdapter(0), true);
            }
            else if (viewHolder.ItemViewType == Resource.Layout.view_video_awards)
            {
                if (innerAdapters.ContainsKey(viewHolder.BindingAdapterPosition))
                {
                    innerAdapters.Remove(viewHolder.BindingAdapterPosition);
                }

                var recyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
                viewModel.SavedInnerLayoutManagerStates[viewHolder.BindingAdapterPosition] = recyclerView.GetLayoutManager().OnSaveInstanceState();
                recyclerView.SwapAdapter(new RecyclerViewAdapter(0), true);
            }
            else if (viewHolder.ItemViewType == Resource.Layout.view_video_suggestions)
            {
                if (innerAdapters.ContainsKey(viewHolder.BindingAdapterPosition))
                {
                    innerAdapters.Remove(viewHolder.BindingAdapterPosition);
                }

                var recyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
                viewModel.SavedInnerLayoutManagerStates[viewHolder.BindingAdapterPosition] = recyclerView.GetLayoutManager().OnSaveInstanceState();
                recyclerView.SwapAdapter(new RecyclerViewAdapter(0), true);

                // The cast guards the case where Movie is not a Video; the RangeLoaded handler is
                // detached only when a suggestions list exists.
                if ((viewModel.Movie as Video)?.Suggestions is not null)
                {
                    (viewModel.Movie as Video).Suggestions.RangeLoaded -= SuggestionsRangeLoaded;
                }
            }
            else if (viewHolder.ItemViewType == Resource.Layout.view_video_participants)
            {
                if (innerAdapters.ContainsKey(viewHolder.BindingAdapterPosition))
                {
                    innerAdapters.Remove(viewHolder.BindingAdapterPosition);
                }

                var recyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
                viewModel.SavedInnerLayoutManagerStates[viewHolder.BindingAdapterPosition] = recyclerView.GetLayoutManager().OnSaveInstanceState();
                recyclerView.SwapAdapter(new RecyclerViewAdapter(0), true);
            }
            else if (viewHolder.ItemViewType == Resource.Layout.view_video_footer)
            {
                if (innerAdapters.ContainsKey(viewHolder.BindingAdapterPosition))
                {
                    innerAdapters.Remove(viewHolder.BindingAdapterPosition);
                }

                // The footer's further-links list saves no scroll state; it is only emptied.
                var recyclerViewFurtherLinks = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view_further_links);
                recyclerViewFurtherLinks.SwapAdapter(new RecyclerViewAdapter(0), true);
            }
        }

        /// <summary>
        /// Called with outer row positions. Only the suggestions row triggers work: it queues a
        /// load starting at index 0, so the first range can arrive before the row is bound.
        /// </summary>
        private void PrefetchContentItems(IEnumerable<int> positions)
        {
            foreach (int position in positions)
            {
                if (items.ElementAt(position) == Item.Suggestions)
                {
                    QueueLoadingAction(() => (viewModel.Movie as Video).Suggestions.Load(0));
                }
            }
        }

        /// <summary>
        /// Runs once per inner holder. It registers the views that BindBonusVideo looks up, makes
        /// the outer title visible, and sets the loading overlay to a small spinner over a darkened
        /// background with no delay.
        /// </summary>
        private void InitializeBonusVideo(RecyclerViewHolder viewHolder)
        {
            viewHolder.RegisterView<ImageView>(Resource.Id.image_view);
            viewHolder.RegisterView<ImageView>(Resource.Id.image_view_icon_play);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_outer_title).Visibility = ViewStates.Visible;

            var loadingViewAction = viewHolder.RegisterView<LoadingView>(Resource.Id.loading_view_action);
            loadingViewAction.ProgressIndicatorDelay = TimeSpan.Zero;
            loadingViewAction.DarkenBackground = true;
            loadingViewAction.IsSmallProgressIndicator = true;
        }

        /// <summary>
        /// Maps an inner position to the trailer or a bonus video. When a trailer exists and is
        /// active, it sits at position 0 and every bonus video moves up by one. For example, with 3
        /// bonus videos the row has 4 cells, and position 2 shows BonusVideos[1].
        /// </summary>
        private void BindBonusVideo(RecyclerViewHolder viewHolder, int position)
        {
            int itemWidth = GetBonusVideoItemWidth();
            int itemHeight = GetBonusVideoItemHeight();
            // The cell size comes from the bonus-video width and height helpers, and the same
            // numbers are passed to the image load below.
            viewHolder.ItemView.LayoutParameters = new RecyclerView.LayoutParams(itemWidth, itemHeight);

            var textViewOuterTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_outer_title);
            var imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
            var imageViewIconPlay = viewHolder.GetView<ImageView>(Resource.Id.image_view_icon_play);
            var loadingViewAction = viewHolder.GetView<LoadingView>(Resource.Id.loading_view_action);

            if (viewModel.Movie.HasTrailer.Value && viewModel.Movie.IsTrailerActive.Value)
            {
                if (position == 0)
                {
                    textViewOuterTitle.Text = localizationService.Get("Views:Movie:TrailerTitle");
                    imageViewIconPlay.Visibility = ViewStates.Visible;
                    // The trailer cell's spinner mirrors isStartingTrailer, which
                    // BonusVideoClicked sets before it starts the trailer.
                    loadingViewAction.SetIsLoading(isStartingTrailer, true);
                    imagingService.LoadImage(viewModel.Movie.ThumbnailImage, itemWidth, itemHeight, this, imageView, true);

                    return;
                }

                // Shifts past the trailer cell so the index matches BonusVideos.
                position--;
            }

            var bonusVideo = viewModel.Movie.BonusVideos.ElementAt(position);

            textViewOuterTitle.Text = bonusVideo.Title;
            imageViewIconPlay.Visibility = ViewStates.Gone;
            // Only the cell whose Id equals startingBonusVideoId shows the spinner; it is null
            // when no bonus video is starting.
            loadingViewAction.SetIsLoading(startingBonusVideoId == bonusVideo.Id, true);

            imagingService.LoadImage(bonusVideo.ThumbnailImage, itemWidth, itemHeight, this, imageView, true);
        }

        /// <summary>
        /// Releases the thumbnail so a recycled holder does not keep the previous bonus video's
        /// image.
        /// </summary>
        private void UnbindBonusVideo(RecyclerViewHolder viewHolder)
        {
            var imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
            imagingService.UnloadImage(this, imageView);
        }

        /// <summary>
        /// Handles a tap on the bonus-video row using the same trailer offset as BindBonusVideo.
        /// The tapped cell either starts the trailer or a bonus video, asking for a PIN first when
        /// one is required.
        /// </summary>
        private void BonusVideoClicked(RecyclerViewHolder viewHolder)
        {
            int position = viewHolder.BindingAdapterPosition;
            // The tapped cell, kept for the redraw; position is shifted past the trailer cell below.
            int cellPosition = position;

            if (viewModel.Movie.HasTrailer.Value && viewModel.Movie.IsTrailerActive.Value)
            {
                if (position == 0)
                {
                    // A second tap while the trailer is starting is ignored.
                    if (isStartingTrailer)
                    {
                        return;
                    }

                    // The PIN is cleared before every attempt, so an earlier entry is not carried
                    // into this start when no dialog is shown.
                    viewModel.Pin = null;

                    // With a required PIN, nothing starts until the dialog's OK button is tapped.
                    // Cancel does nothing, so isStartingTrailer stays false.
                    if (viewModel.Movie.IsTrailerPinRequired.Value)
                    {
                        var dialog = new MaterialAlertDialogBuilder(Activity)
                            .SetTitle(localizationService.Get("Views:Dialog:PinRequired:Title"))
                            .SetMessage(localizationService.Get("Views:Dialog:PinRequired:Message"))
                            .SetView(Resource.Layout.view_pin)
                            .SetPositiveButton(localizationService.Get("Views:Dialog:PinRequired:OkButton"), (EventHandler<DialogClickEventArgs>)((s, e) =>
                            {
                                isStartingTrailer = true;
                                // The item count is the bonus videos plus 1 for the trailer cell.
                                // Range (0, 0) redraws only the trailer cell, so its spinner
                                // appears right away.
                                innerAdapters[items.ToList().IndexOf(Item.BonusVideos)].NotifyChanged(viewModel.Movie.BonusVideos.Count() + 1, new PrileFen.App.Common.Services.Range(0, 0));

                                // Starts the trailer off the UI thread.
                                Task.Run(async () =>
                                {
                                    await StartTrailerAsync();
                                });
                            }))
                            .SetNegativeButton(localizationService.Get("Views:Dialog:PinRequired:CancelButton"), (object s, DialogClickEventArgs e) => { })
                            .Show();

                        (dialog.GetButton((int)DialogButtonType.Positive) as TextView).SetTextColor(viewModel.Tenant.HighlightColor.ToColor());

                        // The dialog views exist only after Show, which is why the hint and the
                        // text listener are set up here.
                        dialog.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_pin).Hint = localizationService.Get("Views:Dialog:PinRequired:Placeholder");
                        var textInputEditText = dialog.FindViewById<TextInputEditText>(Resource.Id.text_input_edit_text_pin);
                        (textInputEditText as EditText).TextChanged += (object s, global::Android.Text.TextChangedEventArgs e) =>
                        {
                            // viewModel.Pin follows every edit, so it holds the field's text when
                            // OK is tapped and the start reads it.
                            viewModel.Pin = textInputEditText.Text;
                        };
                    }
                    else
                    {
                        // Without a PIN, the trailer starts at once, following the same order: set
                        // the flag, redraw cell 0, then start off the UI thread.
                        isStartingTrailer = true;
                        innerAdapters[items.ToList().IndexOf(Item.BonusVideos)].NotifyChanged(viewModel.Movie.BonusVideos.Count() + 1, new PrileFen.App.Common.Services.Range(0, 0));

                        Task.Run(async () =>
                        {
                            await StartTrailerAsync();
                        });
                    }

                    return;
                }

                // From here on, position indexes BonusVideos, while cellPosition still points at
                // the tapped cell.
                position--;
            }

            // Only one bonus video can be starting at a time; any tap is ignored while
            // startingBonusVideoId is set. The trailer flag is not checked here.
            if (startingBonusVideoId is not null)
            {
                return;
            }

            // ElementAt uses the shifted index. For example, with an active trailer, tapping cell
            // 2 selects BonusVideos[1].
            var bonusVideo = viewModel.Movie.BonusVideos.ElementAt(position);

            viewModel.Pin = null;

            if (bonusVideo.IsPinRequired)
            {
                var dialog = new MaterialAlertDialogBuilder(Activity)
                    .SetTitle(localizationService.Get("Views:Dialog:PinRequired:Title"))
                    .SetMessage(localizationService.Get("Views:Dialog:PinRequired:Message"))
                    .SetView(Resource.Layout.view_pin)
                    .SetPositiveButton(localizationService.Get("Views:Dialog:PinRequired:OkButton"), (EventHandler<DialogClickEventArgs>)((s, e) =>
                    {
                        // Setting the id before the redraw makes BindBonusVideo show the spinner
                        // on this cell.
                        startingBonusVideoId = bonusVideo.Id;
                        var innerAdapter = innerAdapters[items.ToList().IndexOf(Item.BonusVideos)];
                        // The count adds 1 only when the trailer cell is present, matching
                        // BindBonusVideo's layout.
                        int innerItemCount = viewModel.Movie.BonusVideos.Count() + (viewModel.Movie.HasTrailer.Value && viewModel.Movie.IsTrailerActive.Value ? 1 : 0);
                        // The range uses the unshifted cellPosition. In the example above, the
                        // count is n+1 and the range is (2, 2).
                        innerAdapter.NotifyChanged(innerItemCount, new PrileFen.App.Common.Services.Range(cellPosition, cellPosition));

                        // Playback starts off the UI thread.
                        Task.Run(async () =>
                        {
                            await StartBonusVideoAsync();
                        });
                    }))
                    .SetNegativeButton(localizationService.Get("Views:Dialog:PinRequired:CancelButton"), (object s, DialogClickEventArgs e) => { })
                    .Show();

                (dialog.GetButton((int)DialogButtonType.Positive) as TextView).SetTextColor(viewModel.Tenant.HighlightColor.ToColor());

                dialog.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_pin).Hint = localizationService.Get("Views:Dialog:PinRequired:Placeholder");
                var textInputEditText = dialog.FindViewById<TextInputEditText>(Resource.Id.text_input_edit_text_pin);
                (textInputEditText as EditText).TextChanged += (object s, global::Android.Text.TextChangedEventArgs e) =>
                {
                    viewModel.Pin = textInputEditText.Text;
                };
            }
            else
            {
                // The path without a PIN works the same as the dialog's OK handler, just without
                // waiting for input.
                startingBonusVideoId = bonusVideo.Id;

                var innerAdapter = innerAdapters[items.ToList().IndexOf(Item.BonusVideos)];
                int innerItemCount = viewModel.Movie.BonusVideos.Count() + (viewModel.Movie.HasTrailer.Value && viewModel.Movie.IsTrailerActive.Value ? 1 : 0);
                innerAdapter.NotifyChanged(innerItemCount, new PrileFen.App.Common.Services.Range(cellPosition, cellPosition));

                Task.Run(async () =>
                {
                    await StartBonusVideoAsync();
                });
            }
        }

        /// <summary>
        /// Each award cell needs only its text view.
        /// </summary>
        private void InitializeAward(RecyclerViewHolder viewHolder)
        {
            viewHolder.RegisterView<TextView>(Resource.Id.text_view);
        }

        /// <summary>
        /// Sizes the cell with the award width and height helpers and shows the award string at
        /// that index.
        /// </summary>
        private void BindAward(RecyclerViewHolder viewHolder, int position)
        {
            string award = viewModel.Movie.Awards.ElementAt(position);

            int itemWidth = GetAwardItemWidth();
            int itemHeight = GetAwardItemHeight();
            viewHolder.ItemView.LayoutParameters = new RecyclerView.LayoutParams(itemWidth, itemHeight);

            var textViewOuterTitle = viewHolder.GetView<TextView>(Resource.Id.text_view);
            textViewOuterTitle.Text = award;
        }

        /// <summary>
        /// The handler ignores which cell was tapped. It opens the text screen with the awards
        /// header as title and all awards joined by blank lines, so ["A", "B"] becomes "A\n\nB".
        /// </summary>
        private void AwardClicked()
        {
            Bundle bundle = new Bundle();
            bundle.SetValue("Title", localizationService.Get("Views:Video:AwardsHeader"));
            bundle.SetValue("Text", String.Join("\n\n", viewModel.Movie.Awards));

            // TryNavigate is used instead of a plain navigate call on the root nav host.
            AndroidX.Navigation.Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root)
                .TryNavigate(Resource.Id.action_any_to_text, bundle);
        }

        /// <summary>
        /// Registers the views BindSuggestion reads and sets up the loading overlay the same way as
        /// the bonus-video cells.
        /// </summary>
        private void InitializeSuggestion(RecyclerViewHolder viewHolder)
        {
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_indicator_title);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_indicator_subtitle);
            viewHolder.RegisterView<FrameLayout>(Resource.Id.frame_layout_indicator);
            viewHolder.RegisterView<ImageView>(Resource.Id.image_view);

            var loadingViewAction = viewHolder.RegisterView<LoadingView>(Resource.Id.loading_view_action);
            loadingViewAction.ProgressIndicatorDelay = TimeSpan.Zero;
            loadingViewAction.DarkenBackground = true;
            loadingViewAction.IsSmallProgressIndicator = true;

            viewHolder.RegisterView<TextView>(Resource.Id.text_view_outer_title).Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// A null entry means that index has not loaded yet. It queues a load from that position
        /// and shows an empty placeholder cell.
        /// </summary>
        private void BindSuggestion(RecyclerViewHolder viewHolder, int position)
        {
            var suggestion = (viewModel.Movie as Video).Suggestions[position];

            if (suggestion is null)
            {
                QueueLoadingAction(() => (viewModel.Movie as Video).Suggestions.Load(position));
            }

            int itemWidth = GetSuggestionItemWidth();
            int itemHeight = GetSuggestionItemHeight();
            // The cell size comes from the suggestion helpers and is reused for the thumbnail
            // request.
            viewHolder.ItemView.LayoutParameters = new RecyclerView.LayoutParams(itemWidth, itemHeight);

            var textViewOuterTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_outer_title);
            var textViewIndicatorTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_title);
            var textViewIndicatorSubtitle = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_subtitle);
            var frameLayoutIndicator = viewHolder.GetView<FrameLayout>(Resource.Id.frame_layout_indicator);
            var imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
            var loadingViewAction = viewHolder.GetView<LoadingView>(Resource.Id.loading_view_action);

            // The placeholder hides the indicator, clears the texts, sets the outer title to a
            // single space, hides the spinner and unloads any image left from a recycled binding.
            if (suggestion is null)
            {
                frameLayoutIndicator.Visibility = ViewStates.Gone;
                textViewIndicatorTitle.Text = null;
                textViewIndicatorSubtitle.Text = null;
                textViewOuterTitle.Text = " ";
                loadingViewAction.SetIsLoading(false, false);
                imagingService.UnloadImage(this, imageView);
            }
            else
            {
                // The frame is shown only for a SymbolIndicator. A TextIndicator instead fills the
                // title and subtitle views, and each is hidden when blank.
                frameLayoutIndicator.Visibility = suggestion.Indicator is SymbolIndicator ? ViewStates.Visible : ViewStates.Gone;

                if (suggestion.Indicator is TextIndicator textIndicator)
                {
                    textViewIndicatorTitle.Visibility = !String.IsNullOrWhiteSpace(textIndicator.Title) ? ViewStates.Visible : ViewStates.Gone;
                    textViewIndicatorTitle.Text = textIndicator.Title;

                    textViewIndicatorSubtitle.Visibility = !String.IsNullOrWhiteSpace(textIndicator.Subtitle) ? ViewStates.Visible : ViewStates.Gone;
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
                // IsChangingState is nullable; null counts as not changing. It is set true while a
                // watchlist change is running.
                loadingViewAction.SetIsLoading(suggestion.IsChangingState ?? false, true);

                imagingService.LoadImage(suggestion.ThumbnailImage, itemWidth, itemHeight, this, imageView, true);
            }
        }

        /// <summary>
        /// Releases the thumbnail when the suggestion cell is recycled.
        /// </summary>
        private void UnbindSuggestion(RecyclerViewHolder viewHolder)
        {
            var imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
            imagingService.UnloadImage(this, imageView);
        }

        /// <summary>
        /// A tap on a suggestion that has not loaded does nothing. Otherwise, the navigation
        /// service supplies the destination action and its arguments for that item.
        /// </summary>
        private void SuggestionClicked(RecyclerViewHolder viewHolder)
        {
            int position = viewHolder.BindingAdapterPosition;
            var suggestion = (viewModel.Movie as Video).Suggestions[position];

            if (suggestion is null)
            {
                return;
            }

            AndroidX.Navigation.Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root)
                .TryNavigate(navigationService.GetActionId(suggestion), navigationService.GetBundle(suggestion));
        }

        /// <summary>
        /// Opens a context sheet for a loaded suggestion. It returns false without a sheet when the
        /// entry is still null or a watchlist change is running, so the long press is not consumed.
        /// It returns true once the sheet is shown.
        /// </summary>
        private bool SuggestionLongClicked(RecyclerViewHolder viewHolder)
        {
            int position = viewHolder.BindingAdapterPosition;
            var suggestion = (viewModel.Movie as Video).Suggestions[position];

            if (suggestion is null)
            {
                return false;
            }

            if (suggestion.IsChangingState ?? false)
            {
                return false;
            }

            var dialog = new BottomSheetDialog(Context);
            // The sheet opens fully expanded, not in its peek state.
            dialog.Behavior.State = BottomSheetBehavior.StateExpanded;

            // The layout is inflated without a parent because the dialog hosts it through
            // SetContentView.
            var view = LayoutInflater.Inflate(Resource.Layout.view_context_bottom_sheet, null);
            var linearLayoutPlay = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_play);

            // Play is offered only for Movie, Series, Season and Episode. It navigates like show
            // details, but asks the navigation service for its bundle with the extra true
            // argument.
            if (suggestion is Movie || suggestion is Series || suggestion is Season || suggestion is Episode)
            {
                linearLayoutPlay.Visibility = ViewStates.Visible;

                linearLayoutPlay.Click += (object s, EventArgs e) =>
                {
                    dialog.Dismiss();

                    AndroidX.Navigation.Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root)
                        .TryNavigate(navigationService.GetActionId(suggestion), navigationService.GetBundle(suggestion, true));
                };

                view.FindViewById<TextView>(Resource.Id.text_view_play).Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:PlayButton");
            }

            // Show details is offered for every loaded suggestion and matches a plain tap.
            var linearLayoutShowDetails = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_show_details);
            linearLayoutShowDetails.Visibility = ViewStates.Visible;

            linearLayoutShowDetails.Click += (object s, EventArgs e) =>
            {
                dialog.Dismiss();

                AndroidX.Navigation.Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root)
                    .TryNavigate(navigationService.GetActionId(suggestion), navigationService.GetBundle(suggestion));
            };

            view.FindViewById<TextView>(Resource.Id.text_view_show_details).Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:ShowDetailsButton");

            // Watchlist entries appear only when the item can change state. Add is shown when it
            // is not on the watchlist, remove when it is, so at most one of the two is visible.
            if (suggestion.CanChangeWatchlistState.Value)
            {
                var linearLayoutAddToWatchlist = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_add_to_watchlist);
                if (suggestion.IsOnWatchlist.Value == false)
                {
                    linearLayoutAddToWatchlist.Visibility = ViewStates.Visible;

                    linearLayoutAddToWatchlist.Click += (object s, EventArgs e) =>
                    {
                        dialog.Dismiss();

                        // Marking the item as changing and redrawing its single cell shows the
                        // spinner and blocks further long presses until the change finishes. The
                        // range is the item's own index from IndexOf, and the count is
                        // Suggestions.Count.
                        suggestion.IsChangingState = true;
                        innerAdapters[items.ToList().IndexOf(Item.Suggestions)].NotifyChanged((viewModel.Movie as Video).Suggestions.Count, new PrileFen.App.Common.Services.Range((viewModel.Movie as Video).Suggestions.IndexOf(suggestion), (viewModel.Movie as Video).Suggestions.IndexOf(suggestion)));

                        // The watchlist call runs off the UI thread after the redraw has been
                        // requested.
                        Task.Run(async () => await AddToWatchlistAsync(suggestion));
                    };

                    view.FindViewById<TextView>(Resource.Id.text_view_add_to_watchlist).Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:AddToWatchlistButton");
                }

                var linearLayoutRemoveFromWatchlist = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_remove_from_watchlist);
                if (suggestion.IsOnWatchlist.Value)
                {
                    linearLayoutRemoveFromWatchlist.Visibility = ViewStates.Visible;

                    linearLayoutRemoveFromWatchlist.Click += (object s, EventArgs e) =>
                    {
                        dialog.Dismiss();

                        // Removal follows the same order as adding: flag, redraw one cell, then
                        // the async call.
                        suggestion.IsChangingState = true;
                        innerAdapters[items.ToList().IndexOf(Item.Suggestions)].NotifyChanged((viewModel.Movie as Video).Suggestions.Count, new PrileFen.App.Common.Services.Range((viewModel.Movie as Video).Suggestions.IndexOf(suggestion), (viewModel.Movie as Video).Suggestions.IndexOf(suggestion)));

                        Task.Run(async () => await RemoveFromWatchlistAsync(suggestion));
                    };

                    view.FindViewById<TextView>(Resource.Id.text_view_remove_from_watchlist).Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:RemoveFromWatchlistButton");
                }
            }

            // The content is attached only after all visibility and click handlers are set, then
            // the sheet is shown.
            dialog.SetContentView(view);
            dialog.Show();

            return true;
        }
    }
}
