/*
 * Shows the downloads held by DownloadsService as a one- or two-column grid of summary cards,
 * letting the user play, pause, resume, cancel or remove each one. OnResume either refreshes the
 * list at once or, on first use, loads the tenant on a background task; LoadTenantAsync then
 * subscribes to the downloads collection's RangeLoaded event and posts ContentLoaded to the UI
 * thread. The RecyclerViewAdapter calls back into InitializeContentItem, BindContentItem,
 * UnbindContentItem and ContentItemClicked, and the card size comes from the chain of Get… layout
 * helpers, which all derive from the recycler's current width. OnDestroyView drops the event
 * handler and disposes the views, so any callback posted later checks View or IsResumed before
 * touching them.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Downloads;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Playback;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Main;
using PrileFen.App.Android.Common.Views;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Dialog;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using View = Android.Views.View;

namespace PrileFen.App.Android.Common.Fragments.Main
{
    // A fragment representing a list of Items.
    public class DownloadsFragment: Fragment
    {
        #region variables
        /// <summary>
        /// Services are looked up once in OnCreate and kept for the fragment's lifetime;
        /// OnCreateView already relies on localizationService and downloadsService being set.
        /// </summary>
        private VodService vodService;
        private LocalizationService localizationService;
        private ImagingService imagingService;
        private NavigationService navigationService;
        private VideoPlaybackService videoPlaybackService;
        private DownloadsService downloadsService;

        /// <summary>
        /// View references are assigned in OnCreateView, then disposed and set to null in
        /// OnDestroyView, so they are only valid between those two calls.
        /// </summary>
        private LoadingView loadingView;
        private TextView emptyTextView;
        private RecyclerView recyclerView;
        private RecyclerViewAdapter adapter;

        /// <summary>
        /// The pixel value of 20 dp, set in OnCreate. It is used as the recycler's padding, and
        /// doubled as both the horizontal gap between cards and the vertical gap between rows.
        /// </summary>
        private int horizontalFragmentPadding;

        /// <summary>
        /// Holds the tenant, whose highlight colour tints rows and dialogs, and the IsInitialized
        /// flag that decides whether OnResume refreshes directly or loads the tenant first.
        /// </summary>
        private DownloadsViewModel viewModel;

        #endregion

        #region gui events
        /// <summary>
        /// Handles the card's action button, which is shared by every card, so the row has to be
        /// recovered from the button's place in the view tree rather than from a captured position.
        /// </summary>
        private void ActionClicked(object sender, EventArgs e)
        {
            IViewParent currentViewParent = ((View)(sender as Google.Android.Material.Button.MaterialButton)).Parent;

            // Walks up from the button's parent until it reaches the view whose parent is the
            // RecyclerView, which is the card's root and the view that GetChildViewHolder accepts.
            // If no RecyclerView ancestor is found, the loop ends and nothing happens.
            while (currentViewParent.Parent != null)
            {
                if (currentViewParent.Parent is RecyclerView)
                {
                    RecyclerView.ViewHolder viewHolder = recyclerView.GetChildViewHolder((View)currentViewParent);
                    int position = viewHolder.BindingAdapterPosition;
                    // The entry can be null, for a slot the collection has not loaded yet, and
                    // such a row ignores the click.
                    Download download = downloadsService.Downloads[position];

                    if (download is null) return;

                    // An active or paused download opens a bottom sheet offering pause or resume,
                    // depending on state, plus cancel. Every other state leads to removal.
                    if (download.State == DownloadState.Downloading || download.State == DownloadState.Paused)
                    {
                        var dialog = new BottomSheetDialog(Context);
                        dialog.Behavior.State = BottomSheetBehavior.StateExpanded;

                        // The pause, resume and cancel rows are made visible one by one here, so
                        // the layout presumably starts with them hidden, and only the options that
                        // fit the current state appear.
                        View view = LayoutInflater.Inflate(Resource.Layout.view_download_bottom_sheet, null);

                        if (download.State == DownloadState.Downloading)
                        {
                            View pauseDownloadButton = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_pause_download);
                            pauseDownloadButton.Visibility = ViewStates.Visible;
                            // Each option dismisses the sheet before calling the service. The
                            // download captured here is the one read at click time, so the Id
                            // stays fixed even if the list changes while the sheet is open.
                            pauseDownloadButton.Click += (sender, e) =>
                            {
                                dialog.Dismiss();
                                downloadsService.PauseDownload(download.Id);
                            };

                            view.FindViewById<TextView>(Resource.Id.text_view_pause_download).Text = localizationService.Get("Views:Dialog:DownloadContextMenu:PauseDownloadButton");
                        }
                        else
                        {
                            View resumeDownloadButton = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_resume_download);
                            resumeDownloadButton.Visibility = ViewStates.Visible;
                            resumeDownloadButton.Click += (sender, e) =>
                            {
                                dialog.Dismiss();
                                downloadsService.ResumeDownload(download.Id);
                            };

                            view.FindViewById<TextView>(Resource.Id.text_view_resume_download).Text = localizationService.Get("Views:Dialog:DownloadContextMenu:ResumeDownloadButton");
                        }

                        View cancelDownloadButton = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_cancel_download);
                        cancelDownloadButton.Visibility = ViewStates.Visible;
                        cancelDownloadButton.Click += (sender, e) =>
                        {
                            dialog.Dismiss();
                            downloadsService.CancelDownload(download.Id);
                        };

                        view.FindViewById<TextView>(Resource.Id.text_view_cancel_download).Text = localizationService.Get("Views:Dialog:DownloadContextMenu:CancelDownloadButton");

                        dialog.SetContentView(view);
                        dialog.Show();
                    }
                    else
                    {
                        // Failed downloads and expired downloads are removed without asking. The
                        // expiry test uses <=, so a download expiring exactly now counts as
                        // expired, matching the "expired" label BindContentItem shows.
                        if (download.State == DownloadState.Failed)
                        {
                                downloadsService.RemoveDownload(download.Id);
                        }
                        else if (download.ExpirationDateTime.HasValue && download.ExpirationDateTime.Value <= DateTime.UtcNow)
                        {
                                downloadsService.RemoveDownload(download.Id);
                        }
                        else
                        {
                            // A valid completed download needs confirmation. The positive button
                            // is recoloured after Show, because GetButton only returns the button
                            // once the dialog exists, and it is tinted with the negative text
                            // colour to mark a destructive action.
                            new MaterialAlertDialogBuilder(Activity)
                                .SetTitle(localizationService.Get("Views:Dialog:RemoveDownload:Title"))
                                .SetMessage(localizationService.Get("Views:Dialog:RemoveDownload:Message"))
                                .SetPositiveButton(localizationService.Get("Views:Dialog:RemoveDownload:RemoveButton"), (sender, e) =>
                                {
                                    downloadsService.RemoveDownload(download.Id);
                                })
                                .SetNegativeButton(localizationService.Get("Views:Dialog:RemoveDownload:CancelButton"), (sender, e) =>
                                {
                                })
                                .Show()
                                .GetButton((int)DialogButtonType.Positive).SetTextColor(this.GetColor(Resource.Color.text_negative));
                        }
                    }

                    // Leaves once the card is handled, so the walk never continues past the
                    // RecyclerView.
                    return;
                }

                currentViewParent = currentViewParent.Parent;
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// The width available to cards is the recycler width minus the horizontal padding on both
        /// sides.
        /// </summary>
        private int GetRowWidth()
        {
            return recyclerView.Width - 2 * horizontalFragmentPadding;
        }

        private int GetItemsPerRow()
        {
            // Uses one column below 960 dp of recycler width and two at or above it. The count is
            // read again on every layout pass, so rotation or resizing changes it.
            if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(960)) return 1;
            return 2;
        }

        private int GetRowInterItemSpacings()
        {
            // Between n cards there are n − 1 gaps of 2 × padding each. One column therefore has
            // no gap, and two columns have a single 2 × padding gap.
            return 2 * horizontalFragmentPadding * (GetItemsPerRow() - 1);
        }

        private int GetRowItemsWidth()
        {
            return GetRowWidth() - GetRowInterItemSpacings();
        }

        private int GetItemWidth()
        {
            // Integer division drops any remainder. For example, with a 2000 px recycler, 40 px
            // padding and two columns, the row is 1920 px, the gap is 80 px, 1840 px are left for
            // cards, and each card is 920 px wide.
            return GetRowItemsWidth() / GetItemsPerRow();
        }

        private int GetItemHeight()
        {
            // Starts from a third of the card width, the same width the thumbnail gets in
            // BindContentItem. Below DpToPx(160) that value is used as is. Between 160 and 220 dp
            // it is scaled to 3/4. From 220 dp up it is scaled to 9/16. For example, if
            // DpToPx(160) is 320 px and DpToPx(220) is 440 px, a maxHeight of 400 px gives 400 / 4
            // × 3 = 300 px.
            int maxHeight = (int)(GetItemWidth() * 0.33);
            if (maxHeight < Resources.DisplayMetrics.DpToPx(160)) return maxHeight;
            if (maxHeight < Resources.DisplayMetrics.DpToPx(220)) return (int)((double)maxHeight / 4 * 3);
            return (int)((double)maxHeight / 16 * 9);
        }

        private int GetNumberOfRows()
        {
            // Ceiling division, so a partial last row counts: 5 downloads over 2 columns gives
            // ceil(2.5) = 3 rows. An empty list gives 0.
            return (int)Math.Ceiling(1.0 * downloadsService.Downloads.Count / GetItemsPerRow());
        }

        /// <summary>
        /// Runs once per new view holder and registers the child views that BindContentItem later
        /// fetches with GetView. The action button and subtitle are switched visible here once,
        /// because binding never hides them.
        /// </summary>
        private void InitializeContentItem(RecyclerViewHolder viewHolder)
        {
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_summary);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_indicator_title);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_indicator_subtitle);
            viewHolder.RegisterView<ImageView>(Resource.Id.image_view);

            viewHolder.RegisterView<Google.Android.Material.Button.MaterialButton>(Resource.Id.button_action).Visibility = ViewStates.Visible;
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_subtitle).Visibility = ViewStates.Visible;
        }

        private void BindContentItem(RecyclerViewHolder viewHolder, int position)
        {
            // Card size is recomputed on every bind, so recycled holders pick up any column or
            // width change since they were last bound.
            int itemWidth = GetItemWidth();
            int itemHeight = GetItemHeight();
            double maxHeight = itemHeight;

            viewHolder.ItemView.LayoutParameters = new RecyclerView.LayoutParams(itemWidth, itemHeight);

            Download download = downloadsService.Downloads[position];
            TextView titleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
            TextView subtitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle);
            TextView summaryTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_summary);
            TextView indicatorTitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_title);
            TextView indicatorSubtitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_subtitle);
            ImageView imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
            // The thumbnail takes a third of the card width and the full card height.
            imageView.LayoutParameters = new FrameLayout.LayoutParams((int)(GetItemWidth() * 0.33), ViewGroup.LayoutParams.MatchParent);
            Google.Android.Material.Button.MaterialButton actionButton = viewHolder.GetView<Google.Android.Material.Button.MaterialButton>(Resource.Id.button_action);

            // A null entry, for a slot not loaded yet, clears the texts and any image left from an
            // earlier binding of this recycled holder. The subtitle and action button keep their
            // previous content.
            if (download is null)
            {
                titleTextView.Text = null;
                summaryTextView.Text = null;
                summaryTextView.Visibility = ViewStates.Gone;
                indicatorTitleTextView.Visibility = ViewStates.Gone;
                indicatorTitleTextView.Text = null;
                indicatorSubtitleTextView.Visibility = ViewStates.Gone;
                indicatorSubtitleTextView.Text = null;
                imagingService.UnloadImage(this, imageView);
            }
            else
            {
                // The indicator area shows only the non-blank parts. When both parts are blank,
                // both are hidden and their text is cleared.
                if (!string.IsNullOrWhiteSpace(download.IndicatorTitle) || !string.IsNullOrWhiteSpace(download.IndicatorSubtitle))
                {
                    indicatorTitleTextView.Visibility = string.IsNullOrWhiteSpace(download.IndicatorTitle) ? ViewStates.Gone : ViewStates.Visible;
                    indicatorTitleTextView.Text = download.IndicatorTitle;
                    indicatorSubtitleTextView.Visibility = string.IsNullOrWhiteSpace(download.IndicatorSubtitle) ? ViewStates.Gone : ViewStates.Visible;
                    indicatorSubtitleTextView.Text = download.IndicatorSubtitle;
                }
                else
                {
                    indicatorTitleTextView.Visibility = ViewStates.Gone;
                    indicatorTitleTextView.Text = null;
                    indicatorSubtitleTextView.Visibility = ViewStates.Gone;
                    indicatorSubtitleTextView.Text = null;
                }

                titleTextView.Text = download.Title;

                // What is left of the card height after the 16- and 12-size text lines and 4 dp of
                // spacing becomes the summary's budget. A further 20 dp is taken off, and the
                // remainder is divided by the height of a 14-size line, truncated, to give the
                // line count. A card too short for that gives zero or fewer lines.
                maxHeight -= Resources.DisplayMetrics.GetTextHeight(16);
                maxHeight -= Resources.DisplayMetrics.GetTextHeight(12);
                maxHeight -= Resources.DisplayMetrics.DpToPx(4);

                summaryTextView.SetMaxLines((int)((maxHeight - Resources.DisplayMetrics.DpToPx(20)) / Resources.DisplayMetrics.GetTextHeight(14)));
                // Newlines become spaces, then every run of two or more spaces becomes one, so
                // "a\n\nb" turns into "a  b" and then "a b". Visibility is decided from the raw
                // Summary, so an all-whitespace summary is hidden.
                summaryTextView.Text = Regex.Replace((download.Summary ?? string.Empty).Replace('\n', ' '), @"[ ]([ ])+", " ");
                summaryTextView.Visibility = string.IsNullOrWhiteSpace(download.Summary) ? ViewStates.Gone : ViewStates.Visible;

                if (download.State == DownloadState.Downloading)
                {
                    // A null Progress shows as 0%. Progress is a fraction, so 0.456 shows as 46%.
                    // Math.Round rounds halves to even, so 0.125 shows as 12%.
                    subtitleTextView.Text = $"{Math.Round(download.Progress.GetValueOrDefault() * 100)}%";
                    subtitleTextView.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());

                    actionButton.SetIconResource(Resource.Drawable.icon_downloading);
                    actionButton.IconTint = viewModel.Tenant.HighlightColor.ToColorStateList();
                }
                else if (download.State == DownloadState.Paused)
                {
                    subtitleTextView.Text = $"{Math.Round(download.Progress.GetValueOrDefault() * 100)}%";
                    subtitleTextView.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());

                    actionButton.SetIconResource(Resource.Drawable.icon_download_paused);
                    actionButton.IconTint = viewModel.Tenant.HighlightColor.ToColorStateList();
                }
                else
                {
                    if (download.State == DownloadState.Failed)
                    {
                        subtitleTextView.Text = localizationService.Get("Views:Downloads:DownloadFailedLabel");
                        subtitleTextView.SetTextColor(this.GetColor(Resource.Color.text_negative));
                    }
                    else
                    {
                        // A completed download with no expiry is just "downloaded". A future
                        // expiry appends the time left, formatted by the localization service. A
                        // past or current expiry shows the expired label, consistent with the
                        // removal rule in ActionClicked.
                        if (!download.ExpirationDateTime.HasValue)
                        {
                            subtitleTextView.Text = localizationService.Get("Views:Downloads:DownloadedLabel");
                        }
                        else if (download.ExpirationDateTime.Value > DateTime.UtcNow)
                        {
                            subtitleTextView.Text = $"{localizationService.Get("Views:Downloads:DownloadedLabel")}, {localizationService.Get("Views:Downloads:ExpiresInLabel")} {localizationService.GetTimeSpan(download.ExpirationDateTime.Value - DateTime.UtcNow)}";
                        }
                        else
                        {
                            subtitleTextView.Text = localizationService.Get("Views:Downloads:DownloadExpiredLabel");
                        }

                        subtitleTextView.SetTextColor(this.GetColor(Resource.Color.text_tertiary));
                    }

                    // Failed and completed downloads both get the remove icon, matching the
                    // removal branch in ActionClicked.
                    actionButton.SetIconResource(Resource.Drawable.icon_remove);
                    actionButton.IconTint = global::Android.Content.Res.ColorStateList.ValueOf(this.GetColor(Resource.Color.text_negative));
                }

                // Removing before adding keeps exactly one handler on a recycled button, however
                // many times the holder is rebound.
                actionButton.Click -= ActionClicked;
                actionButton.Click += ActionClicked;

                imagingService.LoadImage(download.ThumbnailUri, imageView.Width, imageView.Height, this, imageView, true);
            }
        }

        /// <summary>
        /// Detaches the click handler and releases the image when a holder leaves its binding,
        /// undoing what BindContentItem attached.
        /// </summary>
        private void UnbindContentItem(RecyclerViewHolder viewHolder)
        {
            Google.Android.Material.Button.MaterialButton actionButton = viewHolder.GetView<Google.Android.Material.Button.MaterialButton>(Resource.Id.button_action);
            actionButton.Click -= ActionClicked;

            ImageView imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
            imagingService.UnloadImage(this, imageView);
        }

        /// <summary>
        /// Tapping a card, as opposed to its action button, opens the same pause, resume and cancel
        /// sheet for active downloads, plays completed ones, and explains failed ones. Completed
        /// but expired downloads, and any other state, do nothing.
        /// </summary>
        private void ContentItemClicked(RecyclerViewHolder viewHolder)
        {
            Download download = downloadsService.Downloads[viewHolder.BindingAdapterPosition];

            if (download is null) return;

            if (download.State == DownloadState.Downloading || download.State == DownloadState.Paused)
            {
                var dialog = new BottomSheetDialog(Context);
                dialog.Behavior.State = BottomSheetBehavior.StateExpanded;

                View view = LayoutInflater.Inflate(Resource.Layout.view_download_bottom_sheet, null);

                if (download.State == DownloadState.Downloading)
                {
                    View pauseDownloadButton = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_pause_download);
                    pauseDownloadButton.Visibility = ViewStates.Visible;
                    pauseDownloadButton.Click += (sender, e) =>
                    {
                        dialog.Dismiss();
                        downloadsService.PauseDownload(download.Id);
                    };

                    view.FindViewById<TextView>(Resource.Id.text_view_pause_download).Text = localizationService.Get("Views:Dialog:DownloadContextMenu:PauseDownloadButton");
                }
                else
                {
                    View resumeDownloadButton = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_resume_download);
                    resumeDownloadButton.Visibility = ViewStates.Visible;
                    resumeDownloadButton.Click += (sender, e) =>
                    {
                        dialog.Dismiss();
                        downloadsService.ResumeDownload(download.Id);
                    };

                    view.FindViewById<TextView>(Resource.Id.text_view_resume_download).Text = localizationService.Get("Views:Dialog:DownloadContextMenu:ResumeDownloadButton");
                }

                View cancelDownloadButton = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_cancel_download);
                cancelDownloadButton.Visibility = ViewStates.Visible;
                cancelDownloadButton.Click += (sender, e) =>
                {
                    dialog.Dismiss();
                    downloadsService.CancelDownload(download.Id);
                };

                view.FindViewById<TextView>(Resource.Id.text_view_cancel_download).Text = localizationService.Get("Views:Dialog:DownloadContextMenu:CancelDownloadButton");

                dialog.SetContentView(view);
                dialog.Show();
            }
            else if (download.State == DownloadState.Downloaded)
            {
                if (!download.ExpirationDateTime.HasValue || download.ExpirationDateTime.Value > DateTime.UtcNow)
                {
                    // With no saved position, playback starts from the beginning. Otherwise the
                    // user chooses: list item 0 resumes from StartPlaybackPosition, and any other
                    // choice starts from the beginning.
                    if (!download.StartPlaybackPosition.HasValue)
                    {
                        videoPlaybackService.StartPlayback(this, download);
                    }
                    else
                    {
                        new MaterialAlertDialogBuilder(Activity)
                           .SetTitle(localizationService.Get("Views:Dialog:PlaybackPosition:Title"))
                           .SetItems(new List<string>() { localizationService.Get("Views:Dialog:PlaybackPosition:FromLastPositionButton"), localizationService.Get("Views:Dialog:PlaybackPosition:FromStartButton") }.ToArray(), (sender, e) =>
                           {
                               if (e.Which == 0)
                               {
                                   videoPlaybackService.StartPlayback(this, download, download.StartPlaybackPosition);
                               }
                               else
                               {
                                   videoPlaybackService.StartPlayback(this, download);
                               }
                           })
                           .Show();
                    }
                }
            }
            else if (download.State == DownloadState.Failed)
            {
                new MaterialAlertDialogBuilder(Activity)
                     .SetTitle(localizationService.Get("Views:Dialog:DownloadFailed:Title"))
                     .SetMessage(localizationService.Get("Views:Dialog:DownloadFailed:Message"))
                     .SetPositiveButton(localizationService.Get("Views:Dialog:DownloadFailed:OkButton"), (sender, e) =>
                     {
                     })
                     .Show()
                     .GetButton((int)DialogButtonType.Positive).SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
            }
        }
        #endregion

        #region business events
        /// <summary>
        /// The event can arrive off the UI thread, so the work is posted to the view. View is null
        /// once the view is destroyed, and the IsResumed check skips updates while the fragment is
        /// paused; OnResume then does a full refresh.
        /// </summary>
        private void DownloadsRangeLoaded(object sender, PrileFen.App.Common.Services.Range e)
        {
            View?.Post(new Action(() =>
            {
                if (!IsResumed) return;

                emptyTextView.Visibility = downloadsService.Downloads.Count > 0 ? ViewStates.Gone : ViewStates.Visible;

                // Passes the new total together with the loaded range, so the adapter can update
                // just the affected positions.
                adapter.NotifyChanged(downloadsService.Downloads.Count, e);
            }));
        }
        #endregion

        /// <summary>
        /// Runs on a thread-pool task started from OnResume, or again from the alert's retry, so
        /// every UI change here goes through View.Post.
        /// </summary>
        private async Task LoadTenantAsync()
        {
            try
            {
                viewModel.Tenant = await vodService.GetTenantAsync();

                // Any earlier subscription is removed before adding, so one load or retry after
                // another leaves a single handler, which OnDestroyView removes.
                downloadsService.Downloads.RangeLoaded -= DownloadsRangeLoaded;
                downloadsService.Downloads.RangeLoaded += DownloadsRangeLoaded;

                // The flag is set before ContentLoaded is posted, so only the first successful
                // load reveals the list. Later retries or reloads only refresh the tenant and the
                // subscription.
                if (!viewModel.IsInitialized)
                {
                    viewModel.IsInitialized = true;

                    View?.Post(new Action(ContentLoaded));
                }
            }
            catch (ServiceException e)
            {
                // A ServiceException shows an alert whose action calls this method again. Tenant
                // may still be null here, hence the null-conditional colour. Exceptions of other
                // types are not caught.
                View?.Post(new Action(() =>
                {
                    if (!IsResumed) return;

                    navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, e, async () =>
                    {
                        await LoadTenantAsync();
                    });
                }));
            }
        }

        #region overriden methods
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            vodService = this.GetService<VodService>();
            localizationService = this.GetService<LocalizationService>();
            imagingService = this.GetService<ImagingService>();
            navigationService = this.GetService<NavigationService>();
            videoPlaybackService = this.GetService<VideoPlaybackService>();
            downloadsService = this.GetService<DownloadsService>();

            viewModel = this.GetViewModel<DownloadsViewModel>();

            // Stored as whole pixels, since every layout calculation above works in integers.
            horizontalFragmentPadding = (int)Resources.DisplayMetrics.DpToPx(20);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View contentView = inflater.Inflate(Resource.Layout.fragment_downloads, container, false);

            loadingView = contentView.FindViewById<LoadingView>(Resource.Id.loading_view);
            // The progress indicator only appears if loading lasts longer than 1.5 seconds.
            loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);

            emptyTextView = contentView.FindViewById<TextView>(Resource.Id.text_view_empty);
            emptyTextView.Text = localizationService.Get("Views:Downloads:EmptyLabel");
            // Visibility is set from the current count even before the tenant loads.
            // ContentLoaded, OnResume and DownloadsRangeLoaded reset it later.
            emptyTextView.Visibility = downloadsService.Downloads.Count == 0 ? ViewStates.Visible : ViewStates.Gone;

            recyclerView = contentView.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            recyclerView.HasFixedSize = true;
            // The span starts at 1 and is corrected by LayoutChildrenHandler on each layout.
            // Prefetching is off, so holders are only bound as they appear.
            RecyclerGridLayoutManager layoutManager = new RecyclerGridLayoutManager(this.Activity, 1) { ItemPrefetchEnabled = false };
            recyclerView.SetLayoutManager(layoutManager);

            // Rows are bound with the tenant's colour, so the list starts empty until the tenant
            // is loaded; ContentLoaded and OnResume then set the count.
            adapter = new RecyclerViewAdapter(viewModel.IsInitialized ? downloadsService.Downloads.Count : 0)
            {
                ViewResourceProvider = new Func<int, int>((position) =>
                {
                    // Every row uses the same layout, so the view type needs no position logic.
                    return Resource.Layout.view_right_summary_box;
                }),
                InitializationProvider = new Action<RecyclerViewHolder,int>((viewHolder, viewResource) =>
                {
                    InitializeContentItem(viewHolder);
                }),
                BindingProvider = new Action<RecyclerViewHolder, int>((viewHolder, position) =>
                {
                    BindContentItem(viewHolder, position);
                }),
                UnbindingProvider = new Action<RecyclerViewHolder>((viewHolder) =>
                {
                    UnbindContentItem(viewHolder);
                }),
                ClickedHandler = new Action<RecyclerViewHolder>((viewHolder) =>
                {
                    ContentItemClicked(viewHolder);
                })
            };

            recyclerView.SetAdapter(adapter);

            recyclerView.AddItemDecoration(new SpaceItemDecoration()
            {
                VerticalSpaceProvider = new Func<int, int>((position) =>
                {
                    // Every position before the last row gets a vertical gap of 2 × padding, and
                    // the last row gets none. For example, with 5 items in 2 columns there are 3
                    // rows, so positions 0 to 3 get the gap and position 4 does not.
                    return position < (GetNumberOfRows() - 1) * GetItemsPerRow() ? (2 * horizontalFragmentPadding) : 0;
                })
            });

            // No item animator is set, so count changes redraw rows directly without animation.
            recyclerView.SetItemAnimator(null);
            layoutManager.LayoutChildrenHandler = () =>
            {
                recyclerView.SetPadding(horizontalFragmentPadding, horizontalFragmentPadding, -horizontalFragmentPadding, horizontalFragmentPadding);
                // The span count follows GetItemsPerRow, which depends on the recycler's measured
                // width. Setting it during layout lets a width change switch between one and two
                // columns.
                layoutManager.SpanCount = GetItemsPerRow();
            };

            return contentView;
        }

        public override void OnDestroyView()
        {
            // The handler is removed first so range events cannot reach views that are about to be
            // disposed.
            downloadsService.Downloads.RangeLoaded -= DownloadsRangeLoaded;

            emptyTextView?.Dispose();
            emptyTextView = null;

            if (recyclerView is not null)
            {
                // The layout manager is disposed before being detached, and the adapter is
                // detached from the recycler before it is disposed, so neither is left attached to
                // a disposed partner.
                recyclerView.GetLayoutManager()?.Dispose();
                recyclerView.SetLayoutManager(null);
                recyclerView.SetAdapter(null);
                recyclerView?.Dispose();
                recyclerView = null;
            }

            adapter?.Dispose();
            adapter = null;

            loadingView?.Dispose();
            loadingView = null;

            // Navigation resources are freed only after the base class has finished tearing down
            // the view.
            base.OnDestroyView();

            navigationService.FreeViewResources();
        }

        public override void OnResume()
        {
            base.OnResume();

            // Runs on every resume, whatever the load state.
            navigationService.SetDayNightBar(this);

            // Fire-and-forget; the activity report is not awaited and does not delay showing the
            // list.
            Task.Run(async () =>
            {
                await vodService.Events.SendActivityAsync();
            });

            // Once the tenant has been loaded, resume only needs to resubscribe and refresh the
            // count. The handler was removed in OnDestroyView, and remove-then-add keeps a single
            // subscription. Otherwise the loading view is shown and the tenant is fetched in the
            // background.
            if (viewModel.IsInitialized)
            {
                navigationService.FreeAllViewResources();

                downloadsService.Downloads.RangeLoaded -= DownloadsRangeLoaded;
                downloadsService.Downloads.RangeLoaded += DownloadsRangeLoaded;

                emptyTextView.Visibility = downloadsService.Downloads.Count > 0 ? ViewStates.Gone : ViewStates.Visible;

                adapter.NotifyChanged(downloadsService.Downloads.Count);

                loadingView.SetIsLoading(false, false);
            }
            else
            {
                loadingView.SetIsLoading(true);

                Task.Run(async () =>
                {
                    await LoadTenantAsync();
                });
            }
        }

        /// <summary>
        /// Posted from LoadTenantAsync once the tenant first loads. If the fragment is no longer
        /// resumed, it returns, and OnResume later sees IsInitialized and refreshes the list
        /// itself.
        /// </summary>
        private void ContentLoaded()
        {
            if (!IsResumed) return;

            emptyTextView.Visibility = downloadsService.Downloads.Count > 0 ? ViewStates.Gone : ViewStates.Visible;

            adapter.NotifyChanged(downloadsService.Downloads.Count);

            loadingView.SetIsLoading(false, true);
        }
        #endregion
    }
}
