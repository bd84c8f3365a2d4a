/*
 * Shows the app settings screen as one vertical list of rows built from a fixed set of kinds:
 * section headers, dividers, and two-line rows that show a setting's name and its current value.
 * LoadItems turns the view model into an ordered row list. The adapter then calls back into this
 * fragment through four delegates to pick each row's layout, register its views, bind its text and
 * handle taps. On the first resume the settings are loaded in the background from the VOD,
 * downloads and storage services into the view model, and only then is the list built and the
 * loading view hidden. Tapping a setting row opens a single-choice dialog that updates the view
 * model, saves the choice in the background and refreshes that one row.
 */
using Android.Runtime;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation.Fragment;
using AndroidX.RecyclerView.Widget;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Downloads;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.ViewModels.Profile;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Storage;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Watchlist;
using Google.Android.Material.AppBar;
using Google.Android.Material.Dialog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AndroidX.AppCompat.App;
using PrileFen.App.Common.Services.Vod.VideoPurchases;
using PrileFen.App.Common.Services.Vod.VideoRentals;
using Android.Text.Format;
using System.Runtime.CompilerServices;

namespace PrileFen.App.Android.Common.Fragments.Profile
{
    public class AppSettingsFragment : Fragment
    {
        /// <summary>
        /// Services are resolved once in OnCreate, so they are already set when OnCreateView,
        /// binding and the dialogs use them.
        /// </summary>
        VodService vodService;
        LocalizationService localizationService;
        IStorageService storageService;
        NavigationService navigationService;
        DownloadsService downloadsService;

        /// <summary>
        /// The toolbar's close handler is attached in OnCreateView and detached in OnDestroyView,
        /// so the released view does not keep a handler pointing back at this fragment.
        /// </summary>
        MaterialToolbar toolbar;

        /// <summary>
        /// The loading view, recycler view and adapter belong to the current view only;
        /// OnDestroyView disposes each one and sets it to null.
        /// </summary>
        LoadingView loadingView;
        RecyclerView recyclerView;
        RecyclerViewAdapter adapter;

        /// <summary>
        /// Holds the loaded tenant, the download settings, the edited copy of those settings, the
        /// sort preferences and the IsInitialized flag that OnResume uses to choose between reusing
        /// the data and loading it.
        /// </summary>
        AppSettingsViewModel viewModel;

        /// <summary>
        /// Ordered row kinds, where the index in this sequence is the adapter position used by
        /// GetItemViewResource, BindItem and ItemClicked. Only LoadItems assigns it.
        /// </summary>
        IEnumerable<Item> items;

        /// <summary>
        /// LoadItems may add Divider several times but adds every other kind at most once. That is
        /// why ItemClicked can find a row's position with IndexOf on its kind.
        /// </summary>
        enum Item
        {
            Divider,
            GeneralHeader,
            DayNightMode,
            DownloadsHeader,
            CellularDownloads,
            DownloadStorage,
            DownloadVideoQuality,
            WatchlistHeader,
            WatchlistSortOrder,
            VideoPurchaseHeader,
            VideoPurchaseSortOrder,
            VideoRentalHeader,
            VideoRentalSortOrder,
            IncludeExpiredRentals,
        }

        void CloseClicked(object sender, EventArgs e)
        {
            // Close
            NavHostFragment.FindNavController(this)
                .NavigateUp();
        }

        /// <summary>
        /// Maps a position to one of three layouts, and this must stay in step with InitializeItem
        /// and BindItem, which assume the views of that layout. For example, with items
        /// [GeneralHeader, DayNightMode, Divider], position 1 gives the two-line layout. A kind
        /// that is not listed here throws.
        /// </summary>
        int GetItemViewResource(int position)
        {
            switch (items.ElementAt(position))
            {
                case Item.Divider:
                    return Resource.Layout.view_list_item_divider;

                case Item.GeneralHeader:
                case Item.DownloadsHeader:
                case Item.WatchlistHeader:
                case Item.VideoPurchaseHeader:
                case Item.VideoRentalHeader:
                    return Resource.Layout.view_list_item_header;

                case Item.DayNightMode:
                case Item.CellularDownloads:
                case Item.DownloadStorage:
                case Item.DownloadVideoQuality:
                case Item.WatchlistSortOrder:
                case Item.VideoPurchaseSortOrder:
                case Item.VideoRentalSortOrder:
                case Item.IncludeExpiredRentals:
                    return Resource.Layout.view_list_item_two_line;

                default:
                    throw new NotSupportedException("This kind of item is not supported.");
            }
        }

        /// <summary>
        /// Called with the layout chosen by GetItemViewResource. It registers the text views that
        /// BindItem later fetches by id. Divider rows register nothing, because BindItem has no
        /// case for them.
        /// </summary>
        void InitializeItem(RecyclerViewHolder viewHolder, int viewResource)
        {
            if (viewResource == Resource.Layout.view_list_item_header)
            {
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_header);
            }
            else if (viewResource == Resource.Layout.view_list_item_two_line)
            {
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_subtitle);
            }
        }

        /// <summary>
        /// Fills a row's texts from the localization service and the view model. Headers set one
        /// text, and setting rows set a title plus a subtitle that names the current value. Divider
        /// rows match no case and are left as inflated.
        /// </summary>
        void BindItem(RecyclerViewHolder viewHolder, int position)
        {
            switch (items.ElementAt(position))
            {
                case Item.GeneralHeader:
                    var generalHeader = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    generalHeader.Text = localizationService.Get("Views:AppSettings:GeneralHeader");
                    break;
                case Item.DayNightMode:
                    var dayNightModeTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    dayNightModeTitle.Text = localizationService.Get("Views:AppSettings:DayNightModeLabel");

                    var dayNightModeSubtitle = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle);
                    // The mode is read from the navigation service rather than the view model: Yes
                    // shows Night, No shows Day, and any other value, including follow-system,
                    // shows SystemDefault.
                    var dayNightMode = this.navigationService.GetDayNightMode();
                    if (dayNightMode == AndroidX.AppCompat.App.AppCompatDelegate.ModeNightYes)
                    {
                        dayNightModeSubtitle.Text = localizationService.Get("Views:AppSettings:DayNightMode:Night");
                    }
                    else if (dayNightMode == AndroidX.AppCompat.App.AppCompatDelegate.ModeNightNo)
                    {
                        dayNightModeSubtitle.Text = localizationService.Get("Views:AppSettings:DayNightMode:Day");
                    }
                    else
                    {
                        dayNightModeSubtitle.Text = localizationService.Get("Views:AppSettings:DayNightMode:SystemDefault");
                    }
                    break;
                case Item.DownloadsHeader:
                    var downloadsHeader = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    downloadsHeader.Text = localizationService.Get("Views:Downloads:TabHeader");
                    break;
                case Item.CellularDownloads:
                    var cellularDownloadsTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    cellularDownloadsTitle.Text = localizationService.Get("Views:AppSettings:CellularLabel");

                    var cellularDownloadsSubtitle = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle);
                    // Reads the edited DownloadSettingsUpdate rather than the loaded
                    // DownloadSettings, so a choice made in the dialog shows as soon as the row is
                    // refreshed, before the background save finishes.
                    if (viewModel.DownloadSettingsUpdate.AreCellularDownloadsEnabled)
                    {
                        cellularDownloadsSubtitle.Text = localizationService.Get("Views:AppSettings:CellularDownloadsEnabledLabel");
                    }
                    else
                    {
                        cellularDownloadsSubtitle.Text = localizationService.Get("Views:AppSettings:CellularDownloadsDisabledLabel");
                    }
                    break;
                case Item.DownloadStorage:
                    var downloadStorageTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    downloadStorageTitle.Text = localizationService.Get("Views:AppSettings:DownloadStorageLabel");

                    // The free space figures come from the loaded DownloadSettings snapshot. A
                    // null FreeExternalStorage is formatted as 0, and the text reads as the
                    // storage label followed by the formatted size and the free label in
                    // parentheses, the same text the storage dialog shows for that option.
                    var downloadQualitySubtitle = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle);
                    if (viewModel.DownloadSettingsUpdate.IsExternalStorageUsed)
                    {
                        downloadQualitySubtitle.Text = $"{localizationService.Get("Views:AppSettings:ExternalDownloadStorageLabel")} ({Formatter.FormatFileSize(this.Context, viewModel.DownloadSettings.FreeExternalStorage ?? 0)} {localizationService.Get("Views:AppSettings:FreeStorageLabel")})";
                    }
                    else
                    {
                        downloadQualitySubtitle.Text = $"{localizationService.Get("Views:AppSettings:InternalDownloadStorageLabel")} ({Formatter.FormatFileSize(this.Context, viewModel.DownloadSettings.FreeInternalStorage)} {localizationService.Get("Views:AppSettings:FreeStorageLabel")})";
                    }
                    break;
                case Item.DownloadVideoQuality:
                    var downloadVideoQualityTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    downloadVideoQualityTitle.Text = localizationService.Get("Views:AppSettings:DownloadQualityLabel");

                    var downloadVideoQualitySubtitle = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle);
                    // The key is built from the enum name; for example, VideoQuality.Medium gives
                    // "Views:AppSettings:VideoQuality:Medium", the same key the quality dialog
                    // uses for that option.
                    downloadVideoQualitySubtitle.Text = localizationService.Get($"Views:AppSettings:VideoQuality:{this.viewModel.DownloadSettingsUpdate.VideoQuality}");
                    break;
                case Item.WatchlistHeader:
                    var watchlistHeader = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    watchlistHeader.Text = localizationService.Get("Views:Watchlist:TabHeader");
                    break;
                case Item.WatchlistSortOrder:
                    var watchlistSortOrderTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    watchlistSortOrderTitle.Text = localizationService.Get("Views:Watchlist:SortOrderLabel");

                    var watchlistSortOrderSubtitle = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle);
                    if (viewModel.WatchlistSortOrder == WatchlistSortOrder.Title)
                    {
                        watchlistSortOrderSubtitle.Text = localizationService.Get("Views:Watchlist:SortOrderOptions:Title");
                    }
                    else if (viewModel.WatchlistSortOrder == WatchlistSortOrder.RecentlyAdded)
                    {
                        watchlistSortOrderSubtitle.Text = localizationService.Get("Views:Watchlist:SortOrderOptions:RecentlyAdded");
                    }
                    break;
                case Item.VideoPurchaseHeader:
                    var videoPurchaseHeader = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    videoPurchaseHeader.Text = localizationService.Get("Views:VideoPurchases:TabHeader");
                    break;
                case Item.VideoPurchaseSortOrder:
                    var videoPurchaseSortOrderTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    videoPurchaseSortOrderTitle.Text = localizationService.Get("Views:VideoPurchases:SortOrderLabel");

                    var videoPurchaseSortOrderSubtitle = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle);
                    if (viewModel.VideoPurchaseSortOrder == VideoPurchaseSortOrder.Title)
                    {
                        videoPurchaseSortOrderSubtitle.Text = localizationService.Get("Views:VideoPurchases:SortOrderOptions:Title");
                    }
                    else if (viewModel.VideoPurchaseSortOrder == VideoPurchaseSortOrder.PurchaseDate)
                    {
                        videoPurchaseSortOrderSubtitle.Text = localizationService.Get("Views:VideoPurchases:SortOrderOptions:PurchaseDate");
                    }
                    break;
                case Item.VideoRentalHeader:
                    var videoRentalHeader = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    videoRentalHeader.Text = localizationService.Get("Views:VideoRentals:TabHeader");
                    break;
                case Item.VideoRentalSortOrder:
                    var videoRentalSortOrderTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    videoRentalSortOrderTitle.Text = localizationService.Get("Views:VideoRentals:SortOrderLabel");

                    var videoRentalSortOrderSubtitle = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle);
                    if (viewModel.VideoRentalSortOrder == VideoRentalSortOrder.Title)
                    {
                        videoRentalSortOrderSubtitle.Text = localizationService.Get("Views:VideoRentals:SortOrderOptions:Title");
                    }
                    else if (viewModel.VideoRentalSortOrder == VideoRentalSortOrder.RentalDate)
                    {
                        videoRentalSortOrderSubtitle.Text = localizationService.Get("Views:VideoRentals:SortOrderOptions:RentalDate");
                    }
                    break;
                case Item.IncludeExpiredRentals:
                    var includeExpiredRentalsTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    includeExpiredRentalsTitle.Text = localizationService.Get("Views:VideoRentals:IncludeExpiredRentalsLabel");

                    var includeExpiredRentalsSubtitle = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle);
                    if (viewModel.IncludeExpiredRentals)
                    {
                        includeExpiredRentalsSubtitle.Text = localizationService.Get("Views:VideoRentals:IncludeExpiredRentalsOptions:True");
                    }
                    else
                    {
                        includeExpiredRentalsSubtitle.Text = localizationService.Get("Views:VideoRentals:IncludeExpiredRentalsOptions:False");
                    }
                    break;
            }
        }

        /// <summary>
        /// Looks up the tapped row's kind by its current adapter position. Headers and dividers
        /// match no case, so tapping them opens nothing. Each setting case opens a dialog whose
        /// handler updates the view model, saves the value in the background, refreshes only that
        /// row and then closes the dialog.
        /// </summary>
        void ItemClicked(RecyclerViewHolder viewHolder)
        {
            var item = items.ElementAt(viewHolder.BindingAdapterPosition);

            // Declared before the builder so that each choice handler can close over it. The
            // handler only runs after the user picks an option, and by then Show() has returned
            // the dialog and it has been assigned.
            AlertDialog? dialog = null;

            // The option that is checked when the dialog opens. It is set here for the day/night
            // and quality dialogs; the others compute theirs inline.
            int selectedIndex = 0;
            switch (item)
            {
                case Item.DayNightMode:
                    var dayNightMode = this.navigationService.GetDayNightMode();
                    if (dayNightMode == AndroidX.AppCompat.App.AppCompatDelegate.ModeNightYes)
                    {
                        selectedIndex = 0;
                    }
                    else if (dayNightMode == AndroidX.AppCompat.App.AppCompatDelegate.ModeNightNo)
                    {
                        selectedIndex = 1;
                    }
                    else
                    {
                        selectedIndex = 2;
                    }

                    // Options are listed as Night, Day, SystemDefault so that indices 0, 1 and 2
                    // match both selectedIndex above and the handler below.
                    dialog = new MaterialAlertDialogBuilder(this.Activity!)
                        .SetTitle(localizationService.Get("Views:AppSettings:DayNightModeLabel"))
                        .SetSingleChoiceItems(new List<string>
                        {
                            localizationService.Get("Views:AppSettings:DayNightMode:Night"),
                            localizationService.Get("Views:AppSettings:DayNightMode:Day"),
                            localizationService.Get("Views:AppSettings:DayNightMode:SystemDefault"),
                        }.ToArray(), selectedIndex, (s, e) =>
                        {
                            if (e.Which == 0)
                            {
                                this.navigationService.SetDayNightMode(AndroidX.AppCompat.App.AppCompatDelegate.ModeNightYes);
                            }
                            else if (e.Which == 1)
                            {
                                this.navigationService.SetDayNightMode(AndroidX.AppCompat.App.AppCompatDelegate.ModeNightNo);
                            }
                            else
                            {
                                // Any index other than 0 or 1 is taken as following the system
                                // setting.
                                this.navigationService.SetDayNightMode(AppCompatDelegate.ModeNightFollowSystem);
                            }
                            // Refreshes just this row, passing its position as both ends of the
                            // range. For example, in [GeneralHeader, DayNightMode, Divider, ...]
                            // that position is 1. IndexOf is reliable here because this kind
                            // appears once.
                            adapter.NotifyChanged(items.Count(), new PrileFen.App.Common.Services.Range(items.ToList().IndexOf(Item.DayNightMode), items.ToList().IndexOf(Item.DayNightMode)));
                            dialog!.Dismiss();
                        }).Show();
                    break;
                case Item.CellularDownloads:
                    // Option 0 is Enabled and option 1 is Disabled, so the checked index is 1 when
                    // cellular downloads are currently off.
                    dialog = new MaterialAlertDialogBuilder(this.Activity!)
                        .SetTitle(localizationService.Get("Views:AppSettings:CellularLabel"))
                        .SetSingleChoiceItems(new List<string>
                        {
                            localizationService.Get("Views:AppSettings:CellularDownloadsEnabledLabel"),
                            localizationService.Get("Views:AppSettings:CellularDownloadsDisabledLabel"),
                        }.ToArray(), !viewModel.DownloadSettingsUpdate.AreCellularDownloadsEnabled ? 1 : 0, (s, e) =>
                        {
                            // Only the edited copy is changed, and the whole copy is sent to the
                            // downloads service. Other fields edited earlier in this session go
                            // along with it.
                            viewModel.DownloadSettingsUpdate.AreCellularDownloadsEnabled = e.Which == 0;

                            // The save runs on a thread-pool task and is not awaited, so the row
                            // refresh and the dismissal below happen at once, using the view model
                            // value rather than the saved one.
                            Task.Run(async () =>
                            {
                                await downloadsService.UpdateDownloadSettingsAsync(viewModel.DownloadSettingsUpdate);
                            });
                            adapter.NotifyChanged(items.Count(), new PrileFen.App.Common.Services.Range(items.ToList().IndexOf(Item.CellularDownloads), items.ToList().IndexOf(Item.CellularDownloads)));
                            dialog!.Dismiss();
                        }).Show();
                    break;
                case Item.DownloadStorage:
                    // Option 0 is external storage and option 1 is internal. Each shows the free
                    // space taken from the loaded DownloadSettings, in the same format BindItem
                    // uses.
                    dialog = new MaterialAlertDialogBuilder(this.Activity!)
                        .SetTitle(localizationService.Get("Views:AppSettings:DownloadStorageLabel"))
                        .SetSingleChoiceItems(new List<string>
                        {
                            $"{localizationService.Get("Views:AppSettings:ExternalDownloadStorageLabel")} ({Formatter.FormatFileSize(this.Context, viewModel.DownloadSettings.FreeExternalStorage ?? 0)} {localizationService.Get("Views:AppSettings:FreeStorageLabel")})",
                            $"{localizationService.Get("Views:AppSettings:InternalDownloadStorageLabel")} ({Formatter.FormatFileSize(this.Context, viewModel.DownloadSettings.FreeInternalStorage)} {localizationService.Get("Views:AppSettings:FreeStorageLabel")})",
                        }.ToArray(), !viewModel.DownloadSettingsUpdate.IsExternalStorageUsed ? 1 : 0, (s, e) =>
                        {
                            // Choosing index 0 selects external storage; any other index selects
                            // internal storage.
                            viewModel.DownloadSettingsUpdate.IsExternalStorageUsed = e.Which == 0;

                            Task.Run(async () =>
                            {
                                await downloadsService.UpdateDownloadSettingsAsync(viewModel.DownloadSettingsUpdate);
                            });
                            adapter.NotifyChanged(items.Count(), new PrileFen.App.Common.Services.Range(items.ToList().IndexOf(Item.DownloadStorage), items.ToList().IndexOf(Item.DownloadStorage)));
                            dialog!.Dismiss();
                        }).Show();
                    break;
                case Item.DownloadVideoQuality:
                    // High, Medium and Low map to 0, 1 and 2, matching the option order below. Any
                    // other quality leaves the checked index at 0.
                    switch (viewModel.DownloadSettingsUpdate.VideoQuality)
                    {
                        case VideoQuality.High:
                            selectedIndex = 0;
                            break;
                        case VideoQuality.Medium:
                            selectedIndex = 1;
                            break;
                        case VideoQuality.Low:
                            selectedIndex = 2;
                            break;
                    }

                    dialog = new MaterialAlertDialogBuilder(this.Activity!)
                        .SetTitle(localizationService.Get("Views:AppSettings:DownloadQualityLabel"))
                        .SetSingleChoiceItems(new List<string>
                        {
                            localizationService.Get("Views:AppSettings:VideoQuality:High"),
                            localizationService.Get("Views:AppSettings:VideoQuality:Medium"),
                            localizationService.Get("Views:AppSettings:VideoQuality:Low"),
                        }.ToArray(), selectedIndex, (s, e) =>
                        {
                            // Uses the same index order as the option list, so index 1 sets
                            // Medium.
                            switch (e.Which)
                            {
                                case 0:
                                    viewModel.DownloadSettingsUpdate.VideoQuality = VideoQuality.High;
                                    break;
                                case 1:
                                    viewModel.DownloadSettingsUpdate.VideoQuality = VideoQuality.Medium;
                                    break;
                                case 2:
                                    viewModel.DownloadSettingsUpdate.VideoQuality = VideoQuality.Low;
                                    break;
                            }

                            Task.Run(async () =>
                            {
                                await downloadsService.UpdateDownloadSettingsAsync(viewModel.DownloadSettingsUpdate);
                            });
                            adapter.NotifyChanged(items.Count(), new PrileFen.App.Common.Services.Range(items.ToList().IndexOf(Item.DownloadVideoQuality), items.ToList().IndexOf(Item.DownloadVideoQuality)));
                            dialog!.Dismiss();
                        }).Show();
                    break;
                case Item.WatchlistSortOrder:
                    dialog = new MaterialAlertDialogBuilder(this.Activity!)
                        .SetTitle(localizationService.Get("Views:Watchlist:SortOrderLabel"))
                        .SetSingleChoiceItems(new List<string>
                        {
                            localizationService.Get("Views:Watchlist:SortOrderOptions:Title"),
                            localizationService.Get("Views:Watchlist:SortOrderOptions:RecentlyAdded"),
                        }.ToArray(), viewModel.WatchlistSortOrder == WatchlistSortOrder.Title ? 0 : 1, (s, e) =>
                        {
                            // Index 0 stands for Title and any other index for
                            // RecentlyAdded. The value is stored as an int under the same key
                            // that LoadAppSettingsAsync reads back.
                            viewModel.WatchlistSortOrder = e.Which == 0 ? WatchlistSortOrder.Title : WatchlistSortOrder.RecentlyAdded;

                            Task.Run(async () =>
                            {
                                // The enum is stored as its int value; LoadAppSettingsAsync casts
                                // it back from the same key on the next load.
                                await storageService.SetValueAsync<int>("WatchlistSortOrder", (int)viewModel.WatchlistSortOrder);
                            });
                            adapter.NotifyChanged(items.Count(), new PrileFen.App.Common.Services.Range(items.ToList().IndexOf(Item.WatchlistSortOrder), items.ToList().IndexOf(Item.WatchlistSortOrder)));
                            dialog!.Dismiss();
                        }).Show();
                    break;
                case Item.VideoPurchaseSortOrder:
                    dialog = new MaterialAlertDialogBuilder(this.Activity!)
                        .SetTitle(localizationService.Get("Views:VideoPurchases:SortOrderLabel"))
                        .SetSingleChoiceItems(new List<string>
                        {
                            localizationService.Get("Views:VideoPurchases:SortOrderOptions:Title"),
                            localizationService.Get("Views:VideoPurchases:SortOrderOptions:PurchaseDate"),
                        }.ToArray(), viewModel.VideoPurchaseSortOrder == VideoPurchaseSortOrder.Title ? 0 : 1, (s, e) =>
                        {
                            // Same two-way mapping as the watchlist: index 0 is
                            // Title and any other index is PurchaseDate.
                            viewModel.VideoPurchaseSortOrder = e.Which == 0 ? VideoPurchaseSortOrder.Title : VideoPurchaseSortOrder.PurchaseDate;

                            Task.Run(async () =>
                            {
                                // Saved under the key that LoadAppSettingsAsync reads, as the
                                // enum's int value.
                                await storageService.SetValueAsync<int>("VideoPurchaseSortOrder", (int)viewModel.VideoPurchaseSortOrder);
                            });
                            adapter.NotifyChanged(items.Count(), new PrileFen.App.Common.Services.Range(items.ToList().IndexOf(Item.VideoPurchaseSortOrder), items.ToList().IndexOf(Item.VideoPurchaseSortOrder)));
                            dialog!.Dismiss();
                        }).Show();
                    break;
                case Item.VideoRentalSortOrder:
                    dialog = new MaterialAlertDialogBuilder(this.Activity!)
                        .SetTitle(localizationService.Get("Views:VideoRentals:SortOrderLabel"))
                        .SetSingleChoiceItems(new List<string>
                        {
                            localizationService.Get("Views:VideoRentals:SortOrderOptions:Title"),
                            localizationService.Get("Views:VideoRentals:SortOrderOptions:RentalDate"),
                        }.ToArray(), viewModel.VideoRentalSortOrder == VideoRentalSortOrder.Title ? 0 : 1, (s, e) =>
                        {
                            // Index 0 is Title and any other index is
                            // RentalDate.
                            viewModel.VideoRentalSortOrder = e.Which == 0 ? VideoRentalSortOrder.Title : VideoRentalSortOrder.RentalDate;

                            Task.Run(async () =>
                            {
                                // Saved under the key that LoadAppSettingsAsync reads, as the
                                // enum's int value.
                                await storageService.SetValueAsync<int>("VideoRentalSortOrder", (int)viewModel.VideoRentalSortOrder);
                            });
                            adapter.NotifyChanged(items.Count(), new PrileFen.App.Common.Services.Range(items.ToList().IndexOf(Item.VideoRentalSortOrder), items.ToList().IndexOf(Item.VideoRentalSortOrder)));
                            dialog!.Dismiss();
                        }).Show();
                    break;
                // Here the order is False then True, the reverse of the other on/off dialog. The
                // checked index is 1 when expired rentals are included, and the handler sets true
                // only for index 1.
                case Item.IncludeExpiredRentals:
                    dialog = new MaterialAlertDialogBuilder(this.Activity!)
                        .SetTitle(localizationService.Get("Views:VideoRentals:IncludeExpiredRentalsLabel"))
                        .SetSingleChoiceItems(new List<string>
                        {
                            localizationService.Get("Views:VideoRentals:IncludeExpiredRentalsOptions:False"),
                            localizationService.Get("Views:VideoRentals:IncludeExpiredRentalsOptions:True"),
                        }.ToArray(), viewModel.IncludeExpiredRentals ? 1 : 0, (s, e) =>
                        {
                            viewModel.IncludeExpiredRentals = e.Which == 1;

                            Task.Run(async () =>
                            {
                                // Stored as a bool, unlike the sort orders, which are stored as
                                // ints.
                                await storageService.SetValueAsync<bool>("IncludeExpiredRentals", viewModel.IncludeExpiredRentals);
                            });
                            adapter.NotifyChanged(items.Count(), new PrileFen.App.Common.Services.Range(items.ToList().IndexOf(Item.IncludeExpiredRentals), items.ToList().IndexOf(Item.IncludeExpiredRentals)));
                            dialog!.Dismiss();
                        }).Show();
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the row list from the view model. Optional rows appear only when the download
        /// settings allow them or the tenant has the matching feature. For example, a tenant with
        /// only Watchlist, cellular allowed and no external storage gives [GeneralHeader,
        /// DayNightMode, Divider, DownloadsHeader, CellularDownloads, DownloadVideoQuality,
        /// Divider, WatchlistHeader, WatchlistSortOrder], which is nine rows.
        /// </summary>
        void LoadItems()
        {
            var items = new List<Item>();

            // Before loading has succeeded, DownloadSettings and Tenant may not be set yet, so the
            // list stays empty and the adapter starts with zero rows.
            if (!viewModel.IsInitialized)
            {
                this.items = items;
                return;
            }

            items.Add(Item.GeneralHeader);
            items.Add(Item.DayNightMode);
            items.Add(Item.Divider);

            items.Add(Item.DownloadsHeader);
            // Each download row is added only when the loaded DownloadSettings reports that it can
            // be used. The quality row below is always present.
            if (viewModel.DownloadSettings.CanEnableCellularDownloads)
            {
                items.Add(Item.CellularDownloads);
            }
            if (viewModel.DownloadSettings.CanUseExternalStorage)
            {
                items.Add(Item.DownloadStorage);
            }
            items.Add(Item.DownloadVideoQuality);

            // Each feature section starts with its own divider, which separates it from the
            // section above.
            if (viewModel.Tenant.Features.Contains(Feature.Watchlist))
            {
                items.Add(Item.Divider);

                items.Add(Item.WatchlistHeader);
                items.Add(Item.WatchlistSortOrder);
            }

            if (viewModel.Tenant.Features.Contains(Feature.Purchases))
            {
                items.Add(Item.Divider);

                items.Add(Item.VideoPurchaseHeader);
                items.Add(Item.VideoPurchaseSortOrder);
            }

            if (viewModel.Tenant.Features.Contains(Feature.Rentals))
            {
                items.Add(Item.Divider);

                items.Add(Item.VideoRentalHeader);
                items.Add(Item.VideoRentalSortOrder);
                items.Add(Item.IncludeExpiredRentals);
            }

            this.items = items;
        }

        /// <summary>
        /// Fetches the tenant (only when none is stored yet, so a retry does not fetch it again),
        /// then the download settings, then the stored sort and rental preferences. A
        /// ServiceException posts an alert that retries this method, and the loading view stays
        /// visible. Only a run that completes without that exception marks the view model as
        /// initialized and builds the list.
        /// </summary>
        async Task LoadAppSettingsAsync()
        {
            try
            {
                if (viewModel.Tenant is null)
                {
                    this.viewModel.Tenant = await vodService.GetTenantAsync();
                }
                this.viewModel.DownloadSettings = await downloadsService.GetDownloadSettingsAsync();
                // The update object starts as a copy of the current download settings. The dialogs
                // edit this copy, and the whole copy is what gets sent to the downloads service.
                this.viewModel.DownloadSettingsUpdate = new DownloadSettingsUpdate
                {
                    AreCellularDownloadsEnabled = this.viewModel.DownloadSettings.AreCellularDownloadsEnabled,
                    IsExternalStorageUsed = this.viewModel.DownloadSettings.IsExternalStorageUsed,
                    VideoQuality = this.viewModel.DownloadSettings.VideoQuality,
                };

                // Each stored value is read only if its key exists, so a missing key keeps
                // whatever value the view model already holds.
                if (await this.storageService.HasValueAsync("WatchlistSortOrder"))
                {
                    this.viewModel.WatchlistSortOrder = (WatchlistSortOrder)await this.storageService.GetValueAsync<int>("WatchlistSortOrder");
                }
                if (await this.storageService.HasValueAsync("VideoPurchaseSortOrder"))
                {
                    this.viewModel.VideoPurchaseSortOrder = (VideoPurchaseSortOrder)await this.storageService.GetValueAsync<int>("VideoPurchaseSortOrder");
                }
                if (await this.storageService.HasValueAsync("VideoRentalSortOrder"))
                {
                    this.viewModel.VideoRentalSortOrder = (VideoRentalSortOrder)await this.storageService.GetValueAsync<int>("VideoRentalSortOrder");
                }
                if (await this.storageService.HasValueAsync("IncludeExpiredRentals"))
                {
                    this.viewModel.IncludeExpiredRentals = await this.storageService.GetValueAsync<bool>("IncludeExpiredRentals");
                }
            }
            catch (ServiceException e)
            {
                // Posting moves the alert onto the view's UI thread. If the view is gone, View is
                // null and nothing is posted. If the fragment is no longer resumed when the post
                // runs, the alert is skipped.
                View?.Post(() =>
                {
                    if (!this.IsResumed)
                    {
                        // Do nothing
                        return;
                    }

                    // Show alert message
                    navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, e, LoadAppSettingsAsync);
                });
                return;
            }

            // This runs only after loading succeeded, so the list is built and the loading view
            // hidden once the settings are available.
            if (!viewModel.IsInitialized)
            {
                // The flag is set before the post. If the fragment is not resumed when the post
                // runs, the list is not built here, but the next OnResume sees the flag and
                // rebuilds the items itself.
                viewModel.IsInitialized = true;
                View?.Post(() =>
                {
                    if (!this.IsResumed)
                    {
                        // Do nothing
                        return;
                    }

                    LoadItems();
                    // The adapter was created with the empty list's count of 0, so it is now given
                    // the new row count.
                    adapter.NotifyChanged(items.Count());
                    loadingView.SetIsLoading(false, animated: true);
                });
            }
        }

        #region View Lifecycle

        /// <summary>
        /// Services and the view model are resolved here, before OnCreateView, which needs the
        /// localization service and the item list.
        /// </summary>
        public override void OnCreate(global::Android.OS.Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.vodService = this.GetService<VodService>();
            this.storageService = this.GetService<IStorageService>();
            this.localizationService = this.GetService<LocalizationService>();
            this.navigationService = this.GetService<NavigationService>();
            this.downloadsService = this.GetService<DownloadsService>();

            this.viewModel = this.GetViewModel<AppSettingsViewModel>();
        }

        public override global::Android.Views.View? OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup? container, global::Android.OS.Bundle? savedInstanceState)
        {
            // The rows are built before the adapter is created, so its starting count matches
            // items. If the view model is already initialized, for example when the view is
            // created again, the full list is used from the start; otherwise the list is empty.
            LoadItems();

            var view = inflater.Inflate(Resource.Layout.fragment_app_settings, container, false)!;

            this.loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view)!;
            this.loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(0.5);

            // Setup toolbar
            this.toolbar = view.FindViewById<MaterialToolbar>(Resource.Id.toolbar)!;
            this.toolbar.Title = localizationService.Get("Views:AppSettings:TabHeader");
            this.toolbar.NavigationClick += CloseClicked;

            // Setup recycler view
            this.recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view)!;
            // Row updates do not change the RecyclerView's own size, which lets it skip a full
            // layout pass on item changes.
            this.recyclerView.HasFixedSize = true;

            var layoutManager = new RecyclerLinearLayoutManager(Activity!, RecyclerView.Vertical)
            {
                ItemPrefetchEnabled = false,
            };
            this.recyclerView.SetLayoutManager(layoutManager);

            // The adapter keeps no row data of its own. It is given a count and calls back into
            // this fragment for layout, view registration, binding and taps, so after items
            // changes its count must be updated through NotifyChanged.
            this.adapter = new RecyclerViewAdapter(items.Count())
            {
                ViewResourceProvider = (position) => GetItemViewResource(position),
                InitializationProvider = (viewHolder, viewResource) => InitializeItem(viewHolder, viewResource),
                BindingProvider = (viewHolder, position) => BindItem(viewHolder, position),
                ClickedHandler = (viewHolder) => ItemClicked(viewHolder),
            };
            this.recyclerView.SetAdapter(adapter);

            // With no item animator, the single-row refreshes triggered by the dialogs redraw in
            // place without a change animation.
            this.recyclerView.SetItemAnimator(null);

            return view;
        }

        /// <summary>
        /// Releases everything tied to the current view. The layout manager and adapter are
        /// detached from the RecyclerView before it is disposed. The toolbar handler is removed,
        /// and each field is set to null so a later call skips it. The navigation service frees its
        /// view resources after the base class has run.
        /// </summary>
        public override void OnDestroyView()
        {
            if (this.recyclerView != null)
            {
                this.recyclerView.GetLayoutManager()?.Dispose();
                this.recyclerView.SetLayoutManager(null);
                this.recyclerView.SetAdapter(null);
                this.recyclerView.Dispose();
                this.recyclerView = null;
            }
            if (this.adapter != null)
            {
                this.adapter.Dispose();
                this.adapter = null;
            }
            if (this.toolbar != null)
            {
                this.toolbar.NavigationClick -= CloseClicked;
                this.toolbar.Dispose();
                this.toolbar = null;
            }
            if (this.loadingView != null)
            {
                this.loadingView.Dispose();
                this.loadingView = null;
            }

            base.OnDestroyView();

            navigationService.FreeViewResources();
        }

        /// <summary>
        /// Reports activity in the background on every resume. If the settings are already loaded,
        /// the rows are rebuilt from the view model and the loading view is hidden at once;
        /// otherwise the loading view is shown and the first load starts.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            // Send activity
            Task.Run(async () =>
            {
                await vodService.Events.SendActivityAsync();
            });

            // IsInitialized is set only by LoadAppSettingsAsync after a load that hit no
            // ServiceException, so a failed load leads here again to another attempt on the next
            // resume.
            if (viewModel.IsInitialized)
            {
                // Free view resources
                navigationService.FreeAllViewResources();

                // Update and apply items
                LoadItems();

                // Remove progress indicator, without animation
                this.loadingView.SetIsLoading(false, animated: false);
            }
            else
            {
                // Show progress indicator, without animation
                this.loadingView.SetIsLoading(true, animated: false);

                // Load app settings
                Task.Run(async () =>
                {
                    // Not awaited, so OnResume returns at once. Success and failure are both
                    // reported back through the posts inside LoadAppSettingsAsync.
                    await LoadAppSettingsAsync();
                });
            }
        }

        #endregion
    }
}
