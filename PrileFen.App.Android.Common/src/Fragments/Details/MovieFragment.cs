/*
 * Runs a movie details screen. The screen is a RecyclerView whose rows come from an ordered
 * sequence of row kinds: header, bonus videos, awards, suggestions, participants and footer.
 * Handlers cover closing, sharing, opening the synopsis, playing, toggling the watchlist and the
 * download flow. Work that touches the list goes through a stack of loading actions that drains
 * only when the list is not settling after a fling. Handlers that start slow work set a busy flag,
 * redraw only the header row, then continue on a background task. The remaining helpers turn the
 * list's current width and display density into row and item pixel sizes.
 */
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.Fragment.App;
using AndroidX.Navigation;
using Navigation = AndroidX.Navigation.Navigation;
using AndroidX.Navigation.Fragment;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Google.Android.Material.AppBar;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Button;
using Google.Android.Material.Dialog;
using Google.Android.Material.TextField;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Downloads;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Common.Services;
using PrileFen.App.Android.Common.Services.Playback;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Details;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Videos;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Range = PrileFen.App.Common.Services.Range;

namespace PrileFen.App.Android.Common.Fragments.Details
{
    public partial class MovieFragment : Fragment, IFragmentResultListener, IActivityResultCallback
    {
        /// <summary>
        /// Registered in every constructor so the launcher exists before the fragment is created,
        /// which AndroidX requires for activity-result registration; this fragment is the callback
        /// for the video player's result.
        /// </summary>
        private readonly ActivityResultLauncher activityResultLauncher;

        private VodService vodService;
        private LocalizationService localizationService;
        private ImagingService imagingService;
        private NavigationService navigationService;
        private VideoPlaybackService videoPlaybackService;
        private DownloadsService downloadsService;
        private LoadingView loadingView;
        private LinearLayout serviceUnavailableLinearLayout;
        private TextView serviceUnavailableTextView;
        private MaterialButton serviceUnavailableButton;
        private FrameLayout toolbarFrameLayout;
        private MaterialToolbar toolbar;
        private MaterialToolbar darkToolbar;
        private RecyclerView recyclerView;
        private RecyclerScrollListener recyclerScrollListener;
        private RecyclerViewAdapter adapter;

        private int horizontalFragmentPadding;
        private int verticalRowPadding;

        /// <summary>
        /// Adapters for nested lists, keyed by an integer; the field is readonly, so only its
        /// contents change.
        /// </summary>
        private readonly IDictionary<int, RecyclerViewAdapter> innerAdapters = new Dictionary<int, RecyclerViewAdapter>();
        /// <summary>
        /// Width over height for bonus video thumbnails: a 320 px wide item gets a 180 px image
        /// before the caption height is added in GetBonusVideoItemHeight.
        /// </summary>
        private readonly double bonusVideoAspectRatio = 16 / 9.0;
        private readonly double suggestionAspectRatio = 16 / 9.0;

        private MovieViewModel viewModel;

        /// <summary>
        /// Busy flags for work already in flight; the watchlist and download handlers return early
        /// while theirs is set, so a second tap cannot start the same work twice.
        /// </summary>
        private bool isStartingMovie;
        private bool isStartingTrailer;
        private string startingBonusVideoId;
        private bool isTogglingWatchlist;
        private bool isStartingDownload;

        /// <summary>
        /// Row kinds in display order; adapter positions are indexes into this sequence, and the
        /// header row's position is found with IndexOf.
        /// </summary>
        private IEnumerable<Item> items;

        /// <summary>
        /// Last in, first out: when the stack drains, the most recently queued action runs first.
        /// </summary>
        private readonly Stack<Action> loadingActions = new Stack<Action>();

        public MovieFragment()
        {
            activityResultLauncher = RegisterForActivityResult(new VideoPlayerActivityResultContract(), this);
        }

        public MovieFragment(int contentLayoutId)
            : base(contentLayoutId)
        {
            activityResultLauncher = RegisterForActivityResult(new VideoPlayerActivityResultContract(), this);
        }

        public MovieFragment(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            activityResultLauncher = RegisterForActivityResult(new VideoPlayerActivityResultContract(), this);
        }

        /// <summary>
        /// Pushes, then tries to drain at once; if the list is settling, the action stays on the
        /// stack until ExecuteLoadingActions is called again.
        /// </summary>
        private void QueueLoadingAction(Action action)
        {
            loadingActions.Push(action);
            ExecuteLoadingActions();
        }

        private void ExecuteLoadingActions()
        {
            // Actions wait only while a fling settles; idle and dragging states both drain the
            // stack.
            if (recyclerView.ScrollState != RecyclerView.ScrollStateSettling)
            {
                // Loops until TryPop fails, so an action pushed by another action during the drain
                // also runs in this pass.
                while (loadingActions.TryPop(out Action action))
                {
                    action.Invoke();
                }
            }
        }

        /// <summary>
        /// Navigates up through the activity's root nav host, not through a controller found from
        /// this fragment.
        /// </summary>
        private void CloseClicked(object sender, EventArgs e) => Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root).NavigateUp();

        private void MenuItemClicked(object sender, AndroidX.AppCompat.Widget.Toolbar.MenuItemClickEventArgs e)
        {
            // Only the share item is handled; any other menu item is ignored.
            if (e.Item.ItemId == Resource.Id.item_share)
            {
                // Shares the movie's web client URI as plain text, with the title as an extra.
                var sendIntent = new Intent()
                    .SetAction(Intent.ActionSend)
                    .PutExtra(Intent.ExtraText, viewModel.Movie.WebClientUri)
                    .PutExtra(Intent.ExtraTitle, viewModel.Movie.Title)
                    .SetType("text/plain");
                // A null chooser title leaves the system's default heading.
                var shareIntent = Intent.CreateChooser(sendIntent, (string)null);
                Activity!.StartActivity(shareIntent);
            }
        }

        private void SynopsisClicked(object sender, EventArgs e)
        {
            // The text destination receives the title and synopsis under the keys "Title" and
            // "Text".
            var bundle = new Bundle();
            bundle.SetValue("Title", viewModel.Movie.Title);
            bundle.SetValue("Text", viewModel.Movie.Synopsis);

            Navigation
                .FindNavController(Activity, Resource.Id.nav_host_fragment_root)
                .TryNavigate(Resource.Id.action_any_to_text, bundle);
        }

        private void PlayClicked(object sender, EventArgs e) => StartMovie();

        private void WatchlistClicked(object sender, EventArgs e)
        {
            // Taps while a toggle is running are dropped; the flag is set before the background
            // task starts.
            if (isTogglingWatchlist)
            {
                return;
            }

            isTogglingWatchlist = true;

            // Redraws only the header row so it can show the busy state: the range starts and ends
            // at the header's index, for example 0 to 0 when the header is first.
            adapter.NotifyChanged(
                items.Count(),
                new Range(
                    items.ToList().IndexOf(Item.Header),
                    items.ToList().IndexOf(Item.Header))
            );

            // Runs on a thread-pool task so the click handler returns at once; nothing here awaits
            // it.
            Task.Run(async () =>
            {
                await ToggleWatchlistAsync();
            });
        }

        private void DownloadClicked(object sender, EventArgs e)
        {
            if (isStartingDownload)
            {
                return;
            }

            // Clears any PIN left from an earlier attempt before this flow may ask for a new one.
            viewModel.Pin = null;

            // A finished download leads away from this screen: a fragment result asks for the
            // downloads view, and the back stack is popped to the main fragment, which itself
            // stays.
            if (viewModel.Download != null && viewModel.Download.State == DownloadState.Downloaded)
            {
                Activity!.SupportFragmentManager.SetFragmentResult("SwitchToDownloadsRequested", new Bundle());

                Navigation
                    .FindNavController(Activity, Resource.Id.nav_host_fragment_root)
                    .PopBackStack(Resource.Id.fragment_main, false);

                return;
            }

            // No download yet, or a failed one, starts a new download; when the rental has not
            // started, the user first confirms that downloading starts it.
            if (viewModel.Download == null || viewModel.Download.State == DownloadState.Failed)
            {
                if (viewModel.HasRentalStarted == false)
                {
                    StartRentalAndDownload();

                    return;
                }

                StartDownload();

                return;
            }

            // Every other state reaches this bottom sheet, opened fully expanded, with pause or
            // resume plus cancel.
            var dialog = new BottomSheetDialog(Context!);
            dialog.Behavior.State = BottomSheetBehavior.StateExpanded;

            var dialogView = LayoutInflater.Inflate(Resource.Layout.view_download_bottom_sheet, null);

            // Downloading offers pause; any other remaining state offers resume. The chosen option
            // is made visible here.
            if (viewModel.Download.State == DownloadState.Downloading)
            {
                var linearLayout = (View)dialogView.FindViewById<LinearLayout>(Resource.Id.linear_layout_pause_download)!;
                linearLayout.Visibility = ViewStates.Visible;
                // Each option dismisses the sheet first, then calls the downloads service with the
                // download's id.
                linearLayout.Click += delegate
                {
                    dialog.Dismiss();
                    downloadsService.PauseDownload(viewModel.Download.Id);
                };

                dialogView.FindViewById<TextView>(Resource.Id.text_view_pause_download)!.Text = localizationService.Get("Views:Dialog:DownloadContextMenu:PauseDownloadButton");
            }
            else
            {
                var linearLayout = (View)dialogView.FindViewById<LinearLayout>(Resource.Id.linear_layout_resume_download)!;
                linearLayout.Visibility = ViewStates.Visible;
                linearLayout.Click += delegate
                {
                    dialog.Dismiss();
                    downloadsService.ResumeDownload(viewModel.Download.Id);
                };

                dialogView.FindViewById<TextView>(Resource.Id.text_view_resume_download)!.Text = localizationService.Get("Views:Dialog:DownloadContextMenu:ResumeDownloadButton");
            }

            // Cancel is shown in every case that reaches the sheet.
            var linearLayout2 = (View)dialogView.FindViewById<LinearLayout>(Resource.Id.linear_layout_cancel_download)!;
            linearLayout2.Visibility = ViewStates.Visible;
            linearLayout2.Click += delegate
            {
                dialog.Dismiss();
                downloadsService.CancelDownload(viewModel.Download.Id);
            };

            dialogView.FindViewById<TextView>(Resource.Id.text_view_cancel_download)!.Text = localizationService.Get("Views:Dialog:DownloadContextMenu:CancelDownloadButton");

            dialog.SetContentView(dialogView);
            dialog.Show();
        }

        /// <summary>
        /// Only asks for confirmation: OK continues into StartDownload, which may still ask for a
        /// PIN, and Cancel does nothing.
        /// </summary>
        private void StartRentalAndDownload()
        {
            var dialog = new MaterialAlertDialogBuilder(Activity!)
                .SetTitle(localizationService.Get("Views:Dialog:DownloadStartsRental:Title")!)
                .SetMessage(localizationService.Get("Views:Dialog:DownloadStartsRental:Message")!)
                .SetPositiveButton(localizationService.Get("Views:Dialog:DownloadStartsRental:OkButton")!, (s, e) =>
                {
                    StartDownload();
                })
                .SetNegativeButton(localizationService.Get("Views:Dialog:DownloadStartsRental:CancelButton")!, (s, e) => { })
                .Show()!;

            // Show() returns the built dialog, so its positive button exists here and takes the
            // tenant's highlight color.
            dialog.GetButton((int)DialogButtonType.Positive)!.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
        }

        private void StartDownload()
        {
            // Read with .Value, so IsPinRequired must have a value before any download starts.
            if (viewModel.Movie.IsPinRequired!.Value)
            {
                // Declared before the builder so the OK lambda can read the field, which is looked
                // up only after Show() inflates the dialog's view.
                TextInputEditText textInputEditText = null;

                var dialog = new MaterialAlertDialogBuilder(Activity!)
                    .SetTitle(localizationService.Get("Views:Dialog:PinRequired:Title")!)
                    .SetMessage(localizationService.Get("Views:Dialog:PinRequired:Message")!)
                    .SetView(Resource.Layout.view_pin)
                    .SetPositiveButton(localizationService.Get("Views:Dialog:PinRequired:OkButton")!, (s, e) => {
                        viewModel.Pin = textInputEditText.Text;

                        // The busy flag and header redraw happen only once a PIN is confirmed;
                        // cancelling the dialog leaves the flag clear.
                        isStartingDownload = true;

                        this.adapter.NotifyChanged(
                            items.Count(),
                            new Range(items.ToList().IndexOf(Item.Header), items.ToList().IndexOf(Item.Header))
                        );

                        Task.Run(async () => {
                            await StartDownloadAsync();
                        });
                    })
                    .SetNegativeButton(localizationService.Get("Views:Dialog:PinRequired:CancelButton")!, (s, e) => { return; })
                    .Show()!;

                dialog.GetButton((int)DialogButtonType.Positive)!.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());

                dialog.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_pin)!.Hint = localizationService.Get("Views:Dialog:PinRequired:Placeholder")!;

                textInputEditText = dialog.FindViewById<TextInputEditText>(Resource.Id.text_input_edit_text_pin);
                // Enables OK only while the field holds non-whitespace text, so an empty or blank
                // PIN cannot be confirmed after editing.
                textInputEditText!.TextChanged += (s, e) =>
                {
                    if (string.IsNullOrWhiteSpace(textInputEditText.Text))
                    {
                        dialog.GetButton((int)DialogButtonType.Positive)!.Enabled = false;
                    }
                    else
                    {
                        dialog.GetButton((int)DialogButtonType.Positive)!.Enabled = true;
                    }
                };

                // In the PIN case the download continues from the dialog callback, not from here.
                return;
            }

            // Without a PIN, the same busy flag, header redraw and background start happen at
            // once.
            isStartingDownload = true;

            adapter.NotifyChanged(
                items.Count(),
                new Range(items.ToList().IndexOf(Item.Header), items.ToList().IndexOf(Item.Header))
            );

            Task.Run(async () => {
                await StartDownloadAsync();
            });
        }

        /// <summary>
        /// Width available to a row: list width minus the fragment padding on both sides, for
        /// example 1080 - 2 × 48 = 984 px.
        /// </summary>
        private int GetRowWidth() => recyclerView.Width - 2 * horizontalFragmentPadding;

        /// <summary>
        /// Gap between items: 10 dp on lists narrower than 480 dp and 15 dp otherwise, converted to
        /// pixels.
        /// </summary>
        private int GetInterItemSpacing() => recyclerView.Width < DisplayMetricsExtensions.DpToPx(Resources!.DisplayMetrics!, 480) ? (int)DisplayMetricsExtensions.DpToPx(Resources!.DisplayMetrics!, 10) : (int)DisplayMetricsExtensions.DpToPx(Resources!.DisplayMetrics!, 15);

        private int GetAwardItemWidth() => (int)DisplayMetricsExtensions.DpToPx(Resources!.DisplayMetrics!, 300);

        /// <summary>
        /// 30 dp plus three times the text height for size 12.
        /// </summary>
        private int GetAwardItemHeight() => (int)(DisplayMetricsExtensions.DpToPx(Resources!.DisplayMetrics!, 30) + DisplayMetricsExtensions.GetTextHeight(Resources!.DisplayMetrics!, 12) * 3);

        /// <summary>
        /// Returns fractional counts, so the last visible item is cut in half: 1.5 below 720 dp,
        /// 2.5 below 960 dp, 3.5 below 1200 dp, otherwise 4.5.
        /// </summary>
        private double GetBonusVideoItemsPerRow()
        {
            if (recyclerView.Width < DisplayMetricsExtensions.DpToPx(Resources!.DisplayMetrics!, 720))
            {
                return 1.5;
            }

            if (recyclerView.Width < DisplayMetricsExtensions.DpToPx(Resources!.DisplayMetrics!, 960d))
            {
                return 2.5;
            }

            if (recyclerView.Width < DisplayMetricsExtensions.DpToPx(Resources!.DisplayMetrics!, 1200))
            {
                return 3.5;
            }

            return 4.5;
        }

        /// <summary>
        /// Only whole items count for gaps: with 2.5 per row, the floor is 2, so one spacing is
        /// subtracted.
        /// </summary>
        private int GetBonusVideoRowInterItemSpacings() => GetInterItemSpacing() * ((int)Math.Floor(GetBonusVideoItemsPerRow()) - 1);

        private int GetBonusVideoRowItemsWidth() => GetRowWidth() - GetBonusVideoRowInterItemSpacings();

        /// <summary>
        /// Example: a 984 px row, 45 px spacing and 2.5 per row give (984 - 45) / 2.5 ≈ 375 px. The
        /// height is then 375 / (16 / 9) ≈ 211 px plus one caption line.
        /// </summary>
        private int GetBonusVideoItemWidth() => (int)(GetBonusVideoRowItemsWidth() / GetBonusVideoItemsPerRow());

        private int GetBonusVideoItemHeight() => (int)(GetBonusVideoItemWidth() / bonusVideoAspectRatio + DisplayMetricsExtensions.GetTextHeight(Resources!.DisplayMetrics!, 14));

        private int GetSuggestionItemsPerRow()
        {
            if (recyclerView.Width < DisplayMetricsExtensions.DpToPx(Resources!.DisplayMetrics!, 480))
            {
                // Below 480 dp, fits as many items of at least 140 dp as possible, never fewer
                // than one. One spacing is added to the row width because n items have n - 1 gaps.
                // At 3× density: floor((984 + 30) / (420 + 30)) = floor(2.25) = 2.
                return (int)Math.Max(1, Math.Floor((GetRowWidth() + GetInterItemSpacing()) / (DisplayMetricsExtensions.DpToPx(Resources!.DisplayMetrics!, 140) + GetInterItemSpacing())));
            }

            // Wider lists use fixed counts: 2 below 720 dp, 3 below 960 dp, 4 below 1200 dp,
            // otherwise 5.
            if (recyclerView.Width < DisplayMetricsExtensions.DpToPx(Resources!.DisplayMetrics!, 720))
            {
                return 2;
            }

            if (recyclerView.Width < DisplayMetricsExtensions.DpToPx(Resources!.DisplayMetrics!, 960))
            {
                return 3;
            }

            if (recyclerView.Width < DisplayMetricsExtensions.DpToPx(Resources!.DisplayMetrics!, 1200))
            {
                return 4;
            }

            return 5;
        }

        private int GetSuggestionRowInterItemSpacings() => GetInterItemSpacing() * (GetSuggestionItemsPerRow() - 1);

        private int GetSuggestionRowItemsWidth() => GetRowWidth() - GetSuggestionRowInterItemSpacings();

        /// <summary>
        /// Integer division drops leftover pixels, so the items can end a few pixels short of the
        /// row width.
        /// </summary>
        private int GetSuggestionItemWidth() => GetSuggestionRowItemsWidth() / GetSuggestionItemsPerRow();

        private int GetSuggestionItemHeight() => (int)(GetSuggestionItemWidth() / suggestionAspectRatio + DisplayMetricsExtensions.GetTextHeight(Resources!.DisplayMetrics!, 14));

        /// <summary>
        /// Uses the same fit-as-many rule as narrow suggestion rows, with a 90 dp minimum below 720
        /// dp and 110 dp from there up, and never returns fewer than one.
        /// </summary>
        private int GetAvatarItemsPerRow()
        {
            if (recyclerView.Width < DisplayMetricsExtensions.DpToPx(Resources!.DisplayMetrics!, 720))
            {
                return (int)Math.Max(1, Math.Floor((GetRowWidth() + GetInterItemSpacing()) / (DisplayMetricsExtensions.DpToPx(Resources!.DisplayMetrics!, 90) + GetInterItemSpacing())));
            }

            return (int)Math.Max(1, Math.Floor((GetRowWidth() + GetInterItemSpacing()) / (DisplayMetricsExtensions.DpToPx(Resources!.DisplayMetrics!, 110) + GetInterItemSpacing())));
        }

        /// <summary>
        /// Splits the row width minus all gaps evenly. The height adds 4 dp and two text lines to
        /// this width, so the image area is as tall as it is wide.
        /// </summary>
        private int GetAvatarItemWidth() => (GetRowWidth() - GetInterItemSpacing() * (GetAvatarItemsPerRow() - 1)) / GetAvatarItemsPerRow();

        private int GetAvatarItemHeight() => (int)(GetAvatarItemWidth() + DisplayMetricsExtensions.DpToPx(Resources!.DisplayMetrics!, 4) + DisplayMetricsExtensions.GetTextHeight(Resources!.DisplayMetrics!, 14) + DisplayMetricsExtensions.GetTextHeight(Resources!.DisplayMetrics!, 12));

        /// <summary>
        /// Maps an adapter position to its row layout through the items sequence; an Item value
        /// without a case throws NotSupportedException. ElementAt walks the sequence, so the
        /// position must be below its count.
        /// </summary>
        private int GetContentItemViewResource(int position) => items.ElementAt(position) switch
        {
            Item.Header => Resource.Layout.view_video_header,
            Item.BonusVideos => Resource.Layout.view_bonus_videos,
            Item.Awards => Resource.Layout.view_video_awards,
            Item.Suggestions => Resource.Layout.view_video_suggestions,
            Item.Participants => Resource.Layout.view_video_participants,
            Item.Footer => Resource.Layout.view_video_footer,
            _ => throw new NotSupportedException("This kind of item is not supported")
        };
    }
}
