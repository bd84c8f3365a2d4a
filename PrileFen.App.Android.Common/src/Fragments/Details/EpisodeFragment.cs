/*
 * Shows one episode's detail page as a vertical RecyclerView whose rows are the ordered section
 * values in items (header, episodes, bonus videos, awards, suggestions, participants, footer),
 * each mapped to its own layout. Inner row item sizes are derived from the RecyclerView's current
 * width, so they are meaningful only after layout. Click handlers first check and set busy flags,
 * refresh the affected row through adapter.NotifyChanged so it rebinds with the new state, and
 * then start async work on a thread-pool task. Work queued through QueueLoadingAction goes on a
 * shared stack and runs only when the list is not settling.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Gms.Common.Apis;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Activity;
using AndroidX.Activity.Result;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation;
using Navigation = AndroidX.Navigation.Navigation;
using AndroidX.RecyclerView.Widget;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Downloads;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Playback;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Details;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Persons;
using PrileFen.App.Common.Services.Vod.Seasons;
using PrileFen.App.Common.Services.Vod.Series;
using PrileFen.App.Common.Services.Vod.Videos;
using Google.Android.Material.AppBar;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Button;
using Google.Android.Material.Chip;
using Google.Android.Material.Dialog;
using Google.Android.Material.TextField;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using CheckBox = Google.Android.Material.CheckBox.MaterialCheckBox;
using Color = Android.Graphics.Color;
using Fragment = AndroidX.Fragment.App.Fragment;
using Math = System.Math;
using Range = PrileFen.App.Common.Services.Range;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace PrileFen.App.Android.Common.Fragments.Details
{
    public partial class EpisodeFragment : Fragment, IFragmentResultListener, IActivityResultCallback
    {
        /// <summary>
        /// Registered in every constructor because AndroidX requires result launchers to be
        /// registered before the fragment is created; results come back to this fragment as the
        /// IActivityResultCallback.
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
        private EpisodeViewModel viewModel;
        /// <summary>
        /// These busy flags make repeated taps no-ops while an operation is in flight, and they are
        /// set before the owning row is refreshed so the rebind sees them.
        /// </summary>
        private bool isStartingEpisode = false;
        private bool isStartingTrailer = false;
        private string? startingBonusVideoId = null;
        private bool isTogglingWatchlist = false;
        private bool isSelectingSeason = false;
        private bool isStartingDownload = false;
        /// <summary>
        /// Adapter positions are indexes into this sequence; IndexOf on a section value locates
        /// that section's row for targeted refreshes.
        /// </summary>
        private IEnumerable<Item>? items;
        private readonly IDictionary<int, RecyclerViewAdapter> innerAdapters = new Dictionary<int, RecyclerViewAdapter>();
        /// <summary>
        /// Width-to-height ratio of bonus video and suggestion images; item height is width divided
        /// by this, plus a caption line.
        /// </summary>
        private readonly double bonusVideoAspectRatio = 16d / 9d;
        private readonly double suggestionAspectRatio = 16d / 9d;
        /// <summary>
        /// A stack, so queued actions run last-in first-out when drained.
        /// </summary>
        private readonly Stack<Action> loadingActions = new Stack<Action>();

        public EpisodeFragment()
        {
            this.activityResultLauncher = RegisterForActivityResult(new VideoPlayerActivityResultContract(), this);
        }

        public EpisodeFragment(int contentLayoutId) : base(contentLayoutId)
        {
            this.activityResultLauncher = RegisterForActivityResult(new VideoPlayerActivityResultContract(), this);
        }

        public EpisodeFragment(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            this.activityResultLauncher = RegisterForActivityResult(new VideoPlayerActivityResultContract(), this);
        }
        
        /// <summary>
        /// Pushes the action and tries to drain right away; if the list is settling, the action
        /// stays queued until a later ExecuteLoadingActions call.
        /// </summary>
        private void QueueLoadingAction(Action action)
        {
            loadingActions.Push(action);
            ExecuteLoadingActions();
        }

        private void ExecuteLoadingActions()
        {
            // While a fling is settling nothing runs, so adapter changes are held back during the
            // fling; queued actions are kept, not dropped.
            if (recyclerView.ScrollState == RecyclerView.ScrollStateSettling)
            {
                return;
            }

            // Drains the whole stack, newest first: if A and then B were queued during a fling, B
            // runs before A.
            while (loadingActions.TryPop(out var action)) 
            {
                action();
            }
        }

        /// <summary>
        /// For episode 1 of season 1, the series synopsis is prepended, separated by a blank line,
        /// when both texts are non-blank and the episode text does not already contain the series
        /// text. For example, series "S" and episode "E" give "S\n\nE". Otherwise the episode
        /// synopsis is returned and may be null.
        /// </summary>
        private string? GetSynopsis()
        {
            if (viewModel.Episode.EpisodeNumber == 1
                && viewModel.Episode.Season.SeasonNumber == 1
                && !string.IsNullOrWhiteSpace(viewModel.Episode.Synopsis) 
                && !string.IsNullOrWhiteSpace(viewModel.Episode.Season.Series.Synopsis) 
                && !viewModel.Episode.Synopsis.Contains(viewModel.Episode.Season.Series.Synopsis))
            {
                return (string?)viewModel.Episode.Season.Series.Synopsis + "\n\n" + viewModel.Episode.Synopsis;
            }

            return viewModel.Episode?.Synopsis;
        }

        private void CloseClicked(object? sender, EventArgs e)
        {
            // Goes up one level in the root navigation host rather than a nested one.
            Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root).NavigateUp();
        }

        private void MenuItemClicked(object? sender, Toolbar.MenuItemClickEventArgs e)
        {
            if (e.Item.ItemId == Resource.Id.item_share)
            {
                // Builds a plain-text ACTION_SEND share: the episode's web URI is the shared text
                // and the full video title is the title extra; the chooser gets no title.
                Intent intent = new Intent();
                intent.SetAction("android.intent.action.SEND");
                intent.PutExtra("android.intent.extra.TEXT", viewModel.Episode.WebClientUri);
                intent.PutExtra("android.intent.extra.TITLE", ((Video)viewModel.Episode).FullTitle);
                intent.SetType("text/plain");
                Intent shareIntent = Intent.CreateChooser(intent, (string?)null);
                Activity.StartActivity(shareIntent);
            }
        }

        private void SynopsisClicked(object? sender, EventArgs e)
        {
            Bundle bundle = new Bundle();
            // The text destination receives the episode title and the same combined synopsis that
            // GetSynopsis produces for display.
            bundle.SetValue<string>("Title", viewModel.Episode.Title!);
            bundle.SetValue<string>("Text", GetSynopsis()!);
            Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_any_to_text, bundle);
        }

        private void PlayClicked(object? sender, EventArgs e)
        {
            StartEpisode(default);
        }

        private void WatchlistClicked(object? sender, EventArgs e)
        {
            if (isTogglingWatchlist)
            {
                return;
            }

            isTogglingWatchlist = true;
            // A range whose start equals its end refreshes only the header row, where the
            // watchlist control sits; the first argument passes the current total item count.
            this.adapter.NotifyChanged(items!.Count(), new Range(items!.ToList().IndexOf(Item.Header), items!.ToList().IndexOf(Item.Header)));
            // Fire-and-forget: the task is not awaited, so anything thrown inside
            // ToggleWatchlistAsync is not observed by this handler.
            Task.Run(async () => 
            {
                await ToggleWatchlistAsync();
            });
        }

        private void SeasonClicked(object? sender, EventArgs e)
        {
            if (isSelectingSeason)
            {
                return;
            }

            // A picker is offered only when a season is selected and at least two seasons exist;
            // otherwise the tap does nothing and the flag stays false.
            if (viewModel.SelectedSeason == null || viewModel.Seasons == null || viewModel.Seasons.Count() < 2)
            {
                return;
            }

            isSelectingSeason = true;
            MaterialAlertDialogBuilder builder = new MaterialAlertDialogBuilder(Activity!);
            AlertDialog dialog = builder.SetTitle(localizationService.Get("Views:EpisodeSelection:ShortSeasonsHeader")!)
                .SetItems(viewModel.Seasons.Select(s => s.TitleOrSeasonNumberTitle).ToArray(), (EventHandler<DialogClickEventArgs>)((s, a) =>
                {
                    // Which is the tapped index, and it lines up with Seasons because the dialog's
                    // labels were built from the same sequence in the same order.
                    Season season = viewModel.Seasons.ElementAt(a.Which);

                    // Choosing the already-selected season changes nothing and triggers no reload.
                    if (season.Id == viewModel.SelectedSeason.Id)
                    {
                        return;
                    }

                    viewModel.SelectedSeason = season;
                    // Clearing the episode list before refreshing the episodes row makes it rebind
                    // with no episodes while the new season loads in the background.
                    viewModel.EpisodesOfSelectedSeason = null;
                    this.adapter.NotifyChanged(this.items!.Count(), new Range(items!.ToList().IndexOf(Item.Episodes), items!.ToList().IndexOf(Item.Episodes)));
                    
                    Task.Run(async () =>
                    {
                        await LoadEpisodesOfSelectedSeasonAsync();
                    });
                })).Show();

            // The flag is cleared on any dismissal, whether by picking a season or cancelling, so
            // the picker can be opened again.
            dialog.DismissEvent += (s, c) =>
            {
                isSelectingSeason = false;
            };
        }

        private void DownloadClicked(object? sender, EventArgs e)
        {
            if (isStartingDownload)
            {
                return;
            }

            // Any PIN entered on an earlier attempt is discarded so every new attempt has to ask
            // again.
            viewModel.Pin = null;

            // A finished download sends a "SwitchToDownloadsRequested" fragment result and pops
            // back to the main fragment, keeping it on the stack, instead of downloading again.
            if (viewModel.Download != null && viewModel.Download.State == DownloadState.Downloaded)
            {
                Activity!.SupportFragmentManager.SetFragmentResult("SwitchToDownloadsRequested", new Bundle());
                Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root).PopBackStack(Resource.Id.fragment_main, false);
                return;
            }

            // With no download or a failed one a new download starts. Only an explicit false for
            // HasRentalStarted asks for rental confirmation first; true or null go straight to
            // StartDownload.
            if (viewModel.Download == null || viewModel.Download.State == DownloadState.Failed)
            {
                if (viewModel.HasRentalStarted == false)
                {
                    StartRentalAndDownload();
                }
                else
                {
                    StartDownload();
                }

                return;
            }

            // Any other state gets a bottom sheet: Downloading offers pause, every other state
            // offers resume, and cancel is always offered.
            BottomSheetDialog dialog = new BottomSheetDialog(this.Context!);
            // Opens fully expanded so all the options are visible without dragging.
            dialog.Behavior.State = BottomSheetBehavior.StateExpanded;

            View view = LayoutInflater!.Inflate(Resource.Layout.view_download_bottom_sheet, null)!;

            if (viewModel.Download.State == DownloadState.Downloading)
            {
                View contextMenuPauseDownloadLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_pause_download)!;
                contextMenuPauseDownloadLinearLayout.Visibility = ViewStates.Visible;
                contextMenuPauseDownloadLinearLayout.Click += (s, a) =>
                {
                    dialog.Dismiss();
                    downloadsService.PauseDownload(viewModel.Download.Id);
                };

                view.FindViewById<TextView>(Resource.Id.text_view_pause_download)!.Text = localizationService.Get("Views:Dialog:DownloadContextMenu:PauseDownloadButton");
            }
            else
            {
                View contextMenuResumeDownloadLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_resume_download)!;
                contextMenuResumeDownloadLinearLayout.Visibility = ViewStates.Visible;
                contextMenuResumeDownloadLinearLayout.Click += (s, l) =>
                {
                    dialog.Dismiss();
                    downloadsService.ResumeDownload(viewModel.Download.Id);
                };

                view.FindViewById<TextView>(Resource.Id.text_view_resume_download)!.Text = localizationService.Get("Views:Dialog:DownloadContextMenu:ResumeDownloadButton");
            }

            View contextMenuCancelDownloadLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_cancel_download)!;
            contextMenuCancelDownloadLinearLayout.Visibility = ViewStates.Visible;
            contextMenuCancelDownloadLinearLayout.Click += (s, n) =>
            {
                dialog.Dismiss();
                downloadsService.CancelDownload(viewModel.Download.Id);
            };

            view.FindViewById<TextView>(Resource.Id.text_view_cancel_download)!.Text = localizationService.Get("Views:Dialog:DownloadContextMenu:CancelDownloadButton");

            dialog.SetContentView(view);
            dialog.Show();
        }

        /// <summary>
        /// Confirms that downloading starts the rental; OK continues to StartDownload, which may
        /// still ask for a PIN, and cancel does nothing.
        /// </summary>
        private void StartRentalAndDownload()
        {
            MaterialAlertDialogBuilder builder = new MaterialAlertDialogBuilder(Activity!);
            AlertDialog dialog = builder.SetTitle(localizationService.Get("Views:Dialog:DownloadStartsRental:Title")!)
                .SetMessage(localizationService.Get("Views:Dialog:DownloadStartsRental:Message")!)
                .SetPositiveButton(localizationService.Get("Views:Dialog:DownloadStartsRental:OkButton")!, (s, e) => 
                {
                    StartDownload();
                })
                .SetNegativeButton(localizationService.Get("Views:Dialog:DownloadStartsRental:CancelButton")!, (s, e) => { })
                .Show();

            // GetButton only returns the button after Show, so the tenant highlight colour is
            // applied here.
            dialog.GetButton((int)DialogButtonType.Positive)!.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
        }

        private void StartDownload()
        {
            // A video that requires a PIN collects it in a dialog first, and the download starts
            // from that dialog's OK button.
            if (((Video)viewModel.Episode).IsPinRequired!.Value)
            {
                // Declared here so the OK lambda can capture it; it is assigned after Show because
                // the dialog's inflated view exists only then.
                TextInputEditText textInputEditText = null;

                MaterialAlertDialogBuilder builder = new MaterialAlertDialogBuilder(Activity!);

                AlertDialog dialog = builder.SetTitle(localizationService.Get("Views:Dialog:PinRequired:Title")!)
                    .SetMessage(localizationService.Get("Views:Dialog:PinRequired:Message")!)
                    .SetView(Resource.Layout.view_pin)
                    .SetPositiveButton(localizationService.Get("Views:Dialog:PinRequired:OkButton"), (s, e) => 
                    {
                        // The entered PIN is stored on the view model before the download task
                        // starts, so StartDownloadAsync can read it from there.
                        viewModel.Pin = textInputEditText.Text;

                        isStartingDownload = true;
                        adapter.NotifyChanged(items!.Count(), new Range(items!.ToList().IndexOf(Item.Header), items!.ToList().IndexOf(Item.Header)));

                        Task.Run(async () =>
                        {
                            await StartDownloadAsync();
                        });
                    })
                    .SetNegativeButton(localizationService.Get("Views:Dialog:PinRequired:CancelButton"), (s, e) => { })
                    .Show();
                dialog.GetButton((int)DialogButtonType.Positive)!.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());

                dialog.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_pin)!.Hint = localizationService.Get("Views:Dialog:PinRequired:Placeholder");
                textInputEditText = dialog.FindViewById<TextInputEditText>(Resource.Id.text_input_edit_text_pin);
                // Re-evaluated on every edit, the OK button is enabled only while the field holds
                // non-whitespace text.
                textInputEditText.TextChanged += (s, e) =>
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
            }
            else
            {
                // Without a PIN, the flag is set and the header row is refreshed before the
                // background download starts.
                isStartingDownload = true;
                adapter.NotifyChanged(items!.Count(), new Range(items!.ToList().IndexOf(Item.Header), items!.ToList().IndexOf(Item.Header)));

                Task.Run(async () =>
                {
                    await StartDownloadAsync();
                });
            }
        }

        /// <summary>
        /// Usable row width is the list width minus the fragment padding on both sides; for
        /// example, 1080 px with 48 px padding gives 984 px.
        /// </summary>
        private int GetRowWidth()
        {
            return recyclerView.Width - 2 * horizontalFragmentPadding;
        }

        // we are using flexible spacing here if there is not enough space for items with their default spacing
        private int GetInterItemSpacing()
        {
            // The switch happens at 480 dp: narrower lists use 10 dp gaps and wider ones use 15 dp
            // gaps.
            if (recyclerView.Width < Activity!.Resources!.DisplayMetrics!.DpToPx(480))
            {
                return (int)Activity.Resources!.DisplayMetrics!.DpToPx(10);
            }

            return (int)Activity.Resources!.DisplayMetrics!.DpToPx(15);
        }

        private int GetAwardItemWidth()
        {
            return (int)Activity!.Resources!.DisplayMetrics!.DpToPx(300);
        }

        private int GetAwardItemHeight()
        {
            // Height covers 30 dp of fixed space plus three lines of size-12 text.
            return (int)(Activity!.Resources!.DisplayMetrics!.DpToPx(30) + Activity.Resources!.DisplayMetrics!.GetTextHeight(12) * 3);
        }

        /// <summary>
        /// Fractional counts size items so that part of the next item shows at the row's end: under
        /// 720 dp it is 1.5, under 960 dp 2.5, under 1200 dp 3.5, and 4.5 otherwise.
        /// </summary>
        private double GetEpisodeItemsPerRow()
        {
            if (recyclerView.Width < Activity!.Resources!.DisplayMetrics!.DpToPx(720))
            {
                return 1.5;
            }

            if (recyclerView.Width < Activity!.Resources!.DisplayMetrics!.DpToPx(960))
            {
                return 2.5;
            }

            if (recyclerView.Width < Activity!.Resources!.DisplayMetrics!.DpToPx(1200))
            {
                return 3.5;
            }

            return 4.5;
        }

        private int GetEpisodeRowInterItemSpacings()
        {
            // Gaps are counted only between whole items: floor(2.5) - 1 gives one gap, and 1.5
            // gives none.
            return GetInterItemSpacing() * ((int)Math.Floor(GetEpisodeItemsPerRow()) - 1);
        }

        private int GetEpisodeRowItemsWidth()
        {
            return GetRowWidth() - GetEpisodeRowInterItemSpacings();
        }

        private int GetEpisodeItemWidth()
        {
            // For example, with a 984 px row at 1.5 items there are no gaps, so the width is 984 /
            // 1.5 = 656 px; the height below equals the width, giving square items.
            return (int)(GetEpisodeRowItemsWidth() / GetEpisodeItemsPerRow());
        }

        private int GetEpisodeItemHeight()
        {
            return GetEpisodeItemWidth();
        }

        /// <summary>
        /// Uses the same width thresholds and fractional counts as the episode row.
        /// </summary>
        private double GetBonusVideoItemsPerRow()
        {
            if (recyclerView.Width < Activity!.Resources!.DisplayMetrics!.DpToPx(720))
            {
                return 1.5;
            }

            if (recyclerView.Width < Activity!.Resources!.DisplayMetrics!.DpToPx(960))
            {
                return 2.5;
            }

            if (recyclerView.Width < Activity!.Resources!.DisplayMetrics!.DpToPx(1200))
            {
                return 3.5;
            }

            return 4.5;
        }

        private int GetBonusVideoRowInterItemSpacings()
        {
            return GetInterItemSpacing() * ((int)Math.Floor(GetBonusVideoItemsPerRow()) - 1);
        }

        private int GetBonusVideoRowItemsWidth()
        {
            return GetRowWidth() - GetBonusVideoRowInterItemSpacings();
        }

        private int GetBonusVideoItemWidth()
        {
            return (int)(GetBonusVideoRowItemsWidth() / GetBonusVideoItemsPerRow());
        }

        private int GetBonusVideoItemHeight()
        {
            // Image height follows from the 16:9 ratio: 656 px wide gives 656 / 1.777… ≈ 369 px,
            // plus one line of size-14 text for the caption.
            return (int)((GetBonusVideoItemWidth() / bonusVideoAspectRatio) + Activity!.Resources!.DisplayMetrics!.GetTextHeight(14));
        }
        
        private int GetSuggestionItemsPerRow()
        {
            // Below 480 dp, the count is as many 140 dp items as fit with gaps, and at least 1.
            // One gap is added to the row width because n items need only n - 1 gaps. For example,
            // at density 1 a 368 px row with 10 px gaps gives floor(378 / 150) = 2.
            if (recyclerView.Width < Activity!.Resources!.DisplayMetrics!.DpToPx(480))
            {
                return (int)Math.Max(1, Math.Floor((GetRowWidth() + GetInterItemSpacing()) / (Activity!.Resources!.DisplayMetrics!.DpToPx(140) + GetInterItemSpacing())));
            }

            if (recyclerView.Width < Activity!.Resources!.DisplayMetrics!.DpToPx(720))
            {
                return 2;
            }

            if (recyclerView.Width < Activity!.Resources!.DisplayMetrics!.DpToPx(960))
            {
                return 3;
            }

            if (recyclerView.Width < Activity!.Resources!.DisplayMetrics!.DpToPx(1200))
            {
                return 4;
            }

            return 5;
        }

        private int GetSuggestionRowInterItemSpacings()
        {
            return GetInterItemSpacing() * (GetSuggestionItemsPerRow() - 1);
        }

        private int GetSuggestionRowItemsWidth()
        {
            return GetRowWidth() - GetSuggestionRowInterItemSpacings();
        }

        private int GetSuggestionItemWidth()
        {
            // Integer division, so any remainder pixels are left unused at the row's end.
            return GetSuggestionRowItemsWidth() / GetSuggestionItemsPerRow();
        }

        private int GetSuggestionItemHeight()
        {
            return (int)((GetSuggestionItemWidth() / suggestionAspectRatio) + Activity!.Resources!.DisplayMetrics!.GetTextHeight(14));
        }

        private int GetAvatarItemsPerRow()
        {
            // Avatars need at least 90 dp each below 720 dp and 110 dp each otherwise; the count
            // is computed the same way as for narrow suggestion rows, with a minimum of 1.
            if (recyclerView.Width < Activity!.Resources!.DisplayMetrics!.DpToPx(720))
            {
                return (int)Math.Max(1, Math.Floor((GetRowWidth() + GetInterItemSpacing()) / (Activity!.Resources!.DisplayMetrics!.DpToPx(90) + GetInterItemSpacing())));
            }
            else
            {
                return (int)Math.Max(1, Math.Floor((GetRowWidth() + GetInterItemSpacing()) / (Activity!.Resources!.DisplayMetrics!.DpToPx(110) + GetInterItemSpacing())));
            }
        }

        private int GetAvatarItemWidth()
        {
            // Width is what remains after the n - 1 gaps, split evenly between n avatars, with
            // integer truncation.
            return (GetRowWidth() - GetInterItemSpacing() * (GetAvatarItemsPerRow() - 1)) / GetAvatarItemsPerRow();
        }

        private int GetAvatarItemHeight()
        {
            // Height is a square image plus a 4 dp gap plus one line each of size-14 and size-12
            // text.
            return (int)(GetAvatarItemWidth() + Activity!.Resources!.DisplayMetrics!.DpToPx(4) + Activity!.Resources!.DisplayMetrics!.GetTextHeight(14) + Activity!.Resources!.DisplayMetrics!.GetTextHeight(12));
        }

        /// <summary>
        /// Chooses the row layout from the section value at that position in items; a value with no
        /// case throws NotSupportedException instead of returning a layout.
        /// </summary>
        private int GetContentItemViewResource(int position)
        {
            switch (items!.ElementAt(position))
            {
                case Item.Header:
                    return Resource.Layout.view_video_header;
                
                case Item.Episodes:
                    return Resource.Layout.view_episodes;

                case Item.BonusVideos:
                    return Resource.Layout.view_bonus_videos;

                case Item.Awards:
                    return Resource.Layout.view_video_awards;

                case Item.Suggestions:
                    return Resource.Layout.view_video_suggestions;

                case Item.Participants:
                    return Resource.Layout.view_video_participants;

                case Item.Footer:
                    return Resource.Layout.view_video_footer;

                default:
                    throw new NotSupportedException("This kind of item is not supported");
            }
        }
    }
}
