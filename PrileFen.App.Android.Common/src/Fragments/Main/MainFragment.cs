/*
 * Runs the main screen: a toolbar, a bottom navigation bar and two tab strips (home and library)
 * above a child container, into which it swaps page, watchlist, purchases, rentals and downloads
 * fragments. On resume it either rebuilds everything from data already held in the view model, or
 * shows a loading view and fetches the tenant and its primary navigation through the VOD service
 * on a worker thread, then posts the UI setup back to the view. LoadMenus turns tenant features
 * into two ordered menus. Their order fixes the bottom-bar entries, the tab positions and the
 * indices that NavigateToMenuItems uses. NavigateToMenuItems detaches the current child, attaches
 * or adds the target by tag, commits synchronously and then calls UpdateMenuAppearance, which
 * brings checked items, selected tabs and toolbar actions in line with the child that is now
 * primary.
 */
using Android.Content;
using Android.Content.Res;
using Android.Gms.Cast.Framework;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Browser.CustomTabs;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Main;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using Google.Android.Material.AppBar;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Navigation;
using Google.Android.Material.Tabs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Navigation = AndroidX.Navigation.Navigation;

namespace PrileFen.App.Android.Common.Fragments.Main;

/// <summary>
/// Listens on the activity's fragment manager for three request keys, registered in OnCreate and
/// cleared in OnDestroy. Through them, other screens can force Downloads, Home or a menu refresh.
/// </summary>
public class MainFragment : Fragment, AndroidX.Fragment.App.IFragmentResultListener
{
    /// <summary>
    /// Service references fetched once in OnCreate. They outlive the view, unlike the view fields
    /// below.
    /// </summary>
    private VodService vodService;
    private LocalizationService localizationService;
    private ImagingService imagingService;
    private NavigationService navigationService;

    /// <summary>
    /// View references assigned in OnCreateView and disposed and set to null in OnDestroyView. They
    /// are only usable while a view exists.
    /// </summary>
    private LoadingView loadingView;
    private MaterialToolbar toolbar;
    private TabLayout homeTabLayout, libraryTabLayout;
    private BottomNavigationView bottomNavigationView;
    /// <summary>
    /// Kept so that the bitmap-backed drawable of the latest logo can be disposed together with the
    /// view.
    /// </summary>
    private BitmapDrawable logoDrawable;

    private MainViewModel viewModel;
    /// <summary>
    /// Ordered menus rebuilt by LoadMenus. The position of an item in libraryMenu equals its
    /// library tab position, and mainMenu.First() is the default destination.
    /// </summary>
    private IEnumerable<MainMenuItem> mainMenu;
    private IEnumerable<LibraryMenuItem> libraryMenu;

    /// <summary>
    /// Bottom-bar destinations. Each value's name also serves as a child fragment tag prefix or
    /// tag.
    /// </summary>
    public enum MainMenuItem
    {
        Home,
        Library,
        Downloads
    }

    /// <summary>
    /// Library sections in fixed display order. ToString() of each value is the tag of its child
    /// fragment, so at most one of each exists in the child manager.
    /// </summary>
    public enum LibraryMenuItem
    {
        Watchlist,
        VideoPurchases,
        VideoRentals
    }

    /// <summary>
    /// Parameterless public constructor, which Android needs to recreate the fragment after a
    /// configuration change or process restore.
    /// </summary>
    public MainFragment() { }

    /// <summary>
    /// Derives both menus from view model data. Before the tenant is loaded, both are empty lists,
    /// so the code that reads them must first check IsInitialized.
    /// </summary>
    private void LoadMenus()
    {
        if (!viewModel.IsInitialized)
        {
            this.mainMenu = new List<MainMenuItem>();
            this.libraryMenu = new List<LibraryMenuItem>();
            return;
        }
        List<MainMenuItem> mainMenu = new List<MainMenuItem>();
        List<LibraryMenuItem> libraryMenu = new List<LibraryMenuItem>();
        // Home appears if there is a landing page or at least one primary navigation entry;
        // otherwise it has nothing to show.
        if (viewModel.Tenant.LandingPageId != null || viewModel.Navigation.Any())
        {
            mainMenu.Add(MainMenuItem.Home);
        }
        // Library appears if any of the three features is enabled. Its sections are added in the
        // fixed order Watchlist, Purchases, Rentals. For example, a tenant with only Purchases and
        // Rentals gets [VideoPurchases, VideoRentals], so library tab 0 is purchases.
        if (viewModel.Tenant.Features.Contains(Feature.Watchlist) || viewModel.Tenant.Features.Contains(Feature.Purchases) || viewModel.Tenant.Features.Contains(Feature.Rentals))
        {
            mainMenu.Add(MainMenuItem.Library);
            if (viewModel.Tenant.Features.Contains(Feature.Watchlist))
            {
                libraryMenu.Add(LibraryMenuItem.Watchlist);
            }
            if (viewModel.Tenant.Features.Contains(Feature.Purchases))
            {
                libraryMenu.Add(LibraryMenuItem.VideoPurchases);
            }
            if (viewModel.Tenant.Features.Contains(Feature.Rentals))
            {
                libraryMenu.Add(LibraryMenuItem.VideoRentals);
            }
        }
        // Downloads is added whenever the tenant is loaded, so an initialized mainMenu is never
        // empty and mainMenu.First() always has a value.
        mainMenu.Add(MainMenuItem.Downloads);
        // The fields are replaced only after both lists are complete, so readers never see a
        // half-built menu.
        this.mainMenu = mainMenu;
        this.libraryMenu = libraryMenu;
    }

    /// <summary>
    /// Picks a branch by the type of the child that is currently primary. If there is none, or it
    /// is of another type, nothing changes.
    /// </summary>
    private void UpdateMenuAppearance()
    {
        if (ChildFragmentManager.PrimaryNavigationFragment is PageFragment pageFragment)
        {
            // Checks the bottom item only when it is not already checked, so that repeated
            // refreshes leave an already correct selection alone.
            if (!bottomNavigationView.Menu.FindItem(Resource.Id.item_home).IsChecked)
            {
                bottomNavigationView.Menu.FindItem(Resource.Id.item_home).SetChecked(true);
            }
            libraryTabLayout.Visibility = ViewStates.Gone;
            // Home tab count is the landing page (0 or 1) plus the navigation entries. This is the
            // same count used to build the home tabs, so the strip is shown only when it holds
            // more than one tab.
            int homeItemCount = 0;
            if (viewModel.IsInitialized)
            {
                homeItemCount += viewModel.Tenant.LandingPageId != null ? 1 : 0;
                homeItemCount += viewModel.Navigation.Count();
            }
            if (homeItemCount > 1)
            {
                homeTabLayout.Visibility = ViewStates.Visible;
                // Starts from the tenant highlight. A navigation entry with its own highlight
                // color overrides it when that entry's page is shown.
                global::Android.Graphics.Color color = viewModel.Tenant.HighlightColor.ToColor();
                // The landing page always takes tab 0 when present. It is recognised by comparing
                // the page's IdOrUriId argument with the tenant's landing page id.
                if (viewModel.Tenant.LandingPageId != null && pageFragment.Arguments.GetString("IdOrUriId") == viewModel.Tenant.LandingPageId)
                {
                    homeTabLayout.GetTabAt(0).Select();
                }
                else
                {
                    for (int i = 0; i < viewModel.Navigation.Count(); i++)
                    {
                        if (navigationService.IsTarget(viewModel.Navigation.ElementAt(i).Target, pageFragment.Arguments))
                        {
                            // Tab index is the navigation index plus one when a landing page takes
                            // tab 0. Example: a landing page plus three entries, with a match at i
                            // = 1, selects tab 2.
                            homeTabLayout.GetTabAt(i + (viewModel.Tenant.LandingPageId != null ? 1 : 0)).Select();
                            if (viewModel.Navigation.ElementAt(i).HighlightColor != null)
                            {
                                color = viewModel.Navigation.ElementAt(i).HighlightColor.ToColor();
                            }
                            break;
                        }
                    }
                }
                // Unselected tabs use the tertiary text color. The selected tab text and indicator
                // use the chosen highlight.
                homeTabLayout.SetTabTextColors(this.GetColor(Resource.Color.text_tertiary), color);
                homeTabLayout.SetSelectedTabIndicatorColor(color);
            }
            else
            {
                homeTabLayout.Visibility = ViewStates.Gone;
            }
            // Standard page state: no share or remove actions, with search, profile and cast
            // available.
            toolbar.Menu.FindItem(Resource.Id.item_share).SetVisible(false);
            toolbar.Menu.FindItem(Resource.Id.item_remove).SetVisible(false);
            toolbar.Menu.FindItem(Resource.Id.item_search).SetVisible(true);
            toolbar.Menu.FindItem(Resource.Id.item_profile).SetVisible(true);
            toolbar.Menu.FindItem(Resource.Id.item_cast).SetVisible(true);
            // The back arrow only belongs to watchlist selection mode, so it is cleared here and
            // the logo or title is restored.
            toolbar.NavigationIcon = null;
            LoadLogoImageIfNeeded();
        }
        else if (ChildFragmentManager.PrimaryNavigationFragment is WatchlistFragment watchlistFragment)
        {
            if (!bottomNavigationView.Menu.FindItem(Resource.Id.item_library).IsChecked)
            {
                bottomNavigationView.Menu.FindItem(Resource.Id.item_library).SetChecked(true);
            }
            homeTabLayout.Visibility = ViewStates.Gone;
            // With a single library section, the strip would hold one tab, so it is hidden.
            if (libraryMenu.Count() > 1)
            {
                libraryTabLayout.Visibility = ViewStates.Visible;
                // Tabs were built in libraryMenu order, so the item's index in that list is its
                // tab position.
                libraryTabLayout.GetTabAt(libraryMenu.ToList().IndexOf(LibraryMenuItem.Watchlist)).Select();
            }
            else
            {
                libraryTabLayout.Visibility = ViewStates.Gone;
            }
            // In selection mode, the toolbar becomes a selection bar. A back arrow cancels
            // selection through NavigationClicked, the title shows the localized count, and remove
            // is enabled only when at least one item is selected.
            if (watchlistFragment.IsSelecting)
            {
                toolbar.Menu.FindItem(Resource.Id.item_share).SetVisible(false);
                toolbar.Menu.FindItem(Resource.Id.item_remove).SetVisible(true);
                toolbar.Menu.FindItem(Resource.Id.item_remove).SetEnabled(watchlistFragment.SelectionCount > 0);
                toolbar.Menu.FindItem(Resource.Id.item_search).SetVisible(false);
                toolbar.Menu.FindItem(Resource.Id.item_profile).SetVisible(false);
                toolbar.Menu.FindItem(Resource.Id.item_cast).SetVisible(false);
                toolbar.SetNavigationIcon(Resource.Drawable.abc_ic_ab_back_material);
                // The logo is dropped so that the title text with the count is visible in place of
                // the branding.
                toolbar.Logo = null;
                toolbar.Title = localizationService.GetSelectionCount(watchlistFragment.SelectionCount);
            }
            else
            {
                // Share is offered only for the watchlist, and only outside selection mode.
                toolbar.Menu.FindItem(Resource.Id.item_share).SetVisible(true);
                toolbar.Menu.FindItem(Resource.Id.item_remove).SetVisible(false);
                toolbar.Menu.FindItem(Resource.Id.item_search).SetVisible(true);
                toolbar.Menu.FindItem(Resource.Id.item_profile).SetVisible(true);
                toolbar.Menu.FindItem(Resource.Id.item_cast).SetVisible(true);
                toolbar.NavigationIcon = null;
                // Restores the logo or the tenant name after selection mode replaced them with the
                // count title.
                LoadLogoImageIfNeeded();
            }
        }
        else if (ChildFragmentManager.PrimaryNavigationFragment is VideoPurchasesFragment || ChildFragmentManager.PrimaryNavigationFragment is VideoRentalsFragment)
        {
            if (!bottomNavigationView.Menu.FindItem(Resource.Id.item_library).IsChecked)
            {
                bottomNavigationView.Menu.FindItem(Resource.Id.item_library).SetChecked(true);
            }
            homeTabLayout.Visibility = ViewStates.Gone;
            if (libraryMenu.Count() > 1)
            {
                libraryTabLayout.Visibility = ViewStates.Visible;
                if (ChildFragmentManager.PrimaryNavigationFragment is VideoPurchasesFragment)
                {
                    libraryTabLayout.GetTabAt(libraryMenu.ToList().IndexOf(LibraryMenuItem.VideoPurchases)).Select();
                }
                else
                {
                    libraryTabLayout.GetTabAt(libraryMenu.ToList().IndexOf(LibraryMenuItem.VideoRentals)).Select();
                }
            }
            else
            {
                libraryTabLayout.Visibility = ViewStates.Gone;
            }
            toolbar.Menu.FindItem(Resource.Id.item_share).SetVisible(false);
            toolbar.Menu.FindItem(Resource.Id.item_remove).SetVisible(false);
            toolbar.Menu.FindItem(Resource.Id.item_search).SetVisible(true);
            toolbar.Menu.FindItem(Resource.Id.item_profile).SetVisible(true);
            toolbar.Menu.FindItem(Resource.Id.item_cast).SetVisible(true);
            toolbar.NavigationIcon = null;
            LoadLogoImageIfNeeded();
        }
        else if (ChildFragmentManager.PrimaryNavigationFragment is DownloadsFragment)
        {
            if (!bottomNavigationView.Menu.FindItem(Resource.Id.item_downloads).IsChecked)
            {
                bottomNavigationView.Menu.FindItem(Resource.Id.item_downloads).SetChecked(true);
            }
            homeTabLayout.Visibility = ViewStates.Gone;
            libraryTabLayout.Visibility = ViewStates.Gone;
            toolbar.Menu.FindItem(Resource.Id.item_share).SetVisible(false);
            toolbar.Menu.FindItem(Resource.Id.item_remove).SetVisible(false);
            toolbar.Menu.FindItem(Resource.Id.item_search).SetVisible(true);
            toolbar.Menu.FindItem(Resource.Id.item_profile).SetVisible(true);
            toolbar.Menu.FindItem(Resource.Id.item_cast).SetVisible(true);
            toolbar.NavigationIcon = null;
            LoadLogoImageIfNeeded();
        }
    }

    /// <summary>
    /// Switches the bottom destination while keeping the last home and library indices, so
    /// returning to Home or Library reopens the tab last shown there.
    /// </summary>
    private void NavigateToMainMenuItem(MainMenuItem mainMenuItem)
    {
        NavigateToMenuItems(mainMenuItem, viewModel.PreferredHomeMenuItemIndex, viewModel.PreferredLibraryMenuItemIndex);
    }

    /// <summary>
    /// Home tab position, counting the landing page as position 0 when present.
    /// </summary>
    private void NavigateToHomeMenuItem(int homeMenuItemIndex)
    {
        NavigateToMenuItems(MainMenuItem.Home, homeMenuItemIndex, viewModel.PreferredLibraryMenuItemIndex);
    }

    /// <summary>
    /// Converts a section to its tab index. An absent section gives -1, which NavigateToMenuItems
    /// treats as the first section.
    /// </summary>
    private void NavigateToLibraryMenuItem(LibraryMenuItem libraryMenuItem)
    {
        NavigateToMenuItems(MainMenuItem.Library, viewModel.PreferredHomeMenuItemIndex, libraryMenu.ToList().IndexOf(libraryMenuItem));
    }

    /// <summary>
    /// Shows one destination. An index of -1 means no preference and resolves to the first item.
    /// Each fragment switch uses CommitNow so that PrimaryNavigationFragment is already updated
    /// when UpdateMenuAppearance reads it at the end.
    /// </summary>
    private void NavigateToMenuItems(MainMenuItem mainMenuItem, int homeMenuItemIndex, int libraryMenuItemIndex)
    {
        switch (mainMenuItem)
        {
            case MainMenuItem.Home:
                {
                    int homeMenuItemIndex2;
                    // -1 comes from a view model with no stored preference; it maps to the first
                    // home tab.
                    if (homeMenuItemIndex == -1)
                    {
                        homeMenuItemIndex2 = 0;
                    }
                    else
                    {
                        homeMenuItemIndex2 = homeMenuItemIndex;
                    }
                    // Index 0 with a landing page means the landing page itself rather than a
                    // navigation entry.
                    if (homeMenuItemIndex2 == 0 && viewModel.Tenant.LandingPageId != null)
                    {
                        // The old child is detached, not removed, so it stays in the child manager
                        // with its state and can be reattached later by its tag.
                        FragmentTransaction transaction = ChildFragmentManager.BeginTransaction();
                        {
                            Fragment primaryNavigationFragment = ChildFragmentManager.PrimaryNavigationFragment;
                            if (primaryNavigationFragment != null)
                            {
                                transaction.Detach(primaryNavigationFragment);
                            }
                        }
                        // Tag such as "Home-0". Selecting the same home tab again reuses the
                        // fragment already created for it.
                        string tag = $"{MainMenuItem.Home}-{homeMenuItemIndex2}";
                        Fragment fragment = ChildFragmentManager.FindFragmentByTag(tag);
                        if (fragment == null)
                        {
                            fragment = new PageFragment();
                            Bundle arguments = new Bundle();
                            // The landing page fragment gets only its page id.
                            // UpdateMenuAppearance later matches this argument against
                            // LandingPageId.
                            arguments.SetValue<string>("IdOrUriId", viewModel.Tenant.LandingPageId);
                            fragment.Arguments = arguments;
                            transaction.Add(Resource.Id.nav_host_main, fragment, tag);
                        }
                        else
                        {
                            transaction.Attach(fragment);
                        }
                        // Marking it primary is what UpdateMenuAppearance, the toolbar handlers
                        // and the fragment result handler use to find the current child.
                        transaction.SetPrimaryNavigationFragment(fragment);
                        transaction.SetReorderingAllowed(true);
                        transaction.CommitNow();
                        // Stores the index as passed, including -1, not the resolved index, so a
                        // stored "no preference" stays that way.
                        viewModel.PreferredHomeMenuItemIndex = homeMenuItemIndex;
                        viewModel.PreferredLibraryMenuItemIndex = libraryMenuItemIndex;
                        UpdateMenuAppearance();
                    }
                    else
                    {
                        // Navigation index is the tab index minus one when a landing page takes
                        // tab 0. Example: with a landing page, tab 2 maps to Navigation[1]. A
                        // nonzero index with no landing page maps directly.
                        PrimaryNavigationItem item = viewModel.Navigation.ElementAt(homeMenuItemIndex2 - (viewModel.Tenant.LandingPageId != null ? 1 : 0));
                        if (item.Target is PageTarget pageTarget)
                        {
                            FragmentTransaction transaction = ChildFragmentManager.BeginTransaction();
                            {
                                Fragment primaryNavigationFragment = ChildFragmentManager.PrimaryNavigationFragment;
                                if (primaryNavigationFragment != null)
                                {
                                    transaction.Detach(primaryNavigationFragment);
                                }
                            }
                            string tag = $"{MainMenuItem.Home}-{homeMenuItemIndex2}";
                            Fragment fragment = ChildFragmentManager.FindFragmentByTag(tag);
                            if (fragment == null)
                            {
                                fragment = new PageFragment();
                                Bundle arguments = new Bundle();
                                arguments.SetValue<string>("IdOrUriId", pageTarget.IdOrUriId);
                                // Only pages opened from navigation entries get this flag; the
                                // landing page branch above leaves it unset.
                                arguments.PutBoolean("IsCustomBackNavigation", true);
                                fragment.Arguments = arguments;
                                transaction.Add(Resource.Id.nav_host_main, fragment, tag);
                            }
                            else
                            {
                                transaction.Attach(fragment);
                            }
                            transaction.SetPrimaryNavigationFragment(fragment);
                            transaction.SetReorderingAllowed(true);
                            transaction.CommitNow();
                            viewModel.PreferredHomeMenuItemIndex = homeMenuItemIndex;
                            viewModel.PreferredLibraryMenuItemIndex = libraryMenuItemIndex;
                            UpdateMenuAppearance();
                        }
                        else if (item.Target is UrlTarget urlTarget)
                        {
                            CustomTabColorSchemeParams colorScheme = new CustomTabColorSchemeParams.Builder()
                                .SetToolbarColor(viewModel.Tenant.HighlightColor.ToColor()).Build();
                            new CustomTabsIntent.Builder()
                                .SetDefaultColorSchemeParams(colorScheme).Build()
                                .LaunchUrl(Activity, global::Android.Net.Uri.Parse(urlTarget.Url));
                        }
                        else
                        {
                            // Any other target leaves the main screen through the root navigation
                            // host. The navigation service supplies the action id and arguments.
                            Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root)
                                .TryNavigate(navigationService.GetActionId(item.Target), navigationService.GetBundle(item.Target));
                        }
                    }
                }
                break;
            case MainMenuItem.Library:
                {
                    FragmentTransaction transaction = ChildFragmentManager.BeginTransaction();
                    {
                        Fragment primaryNavigationFragment = ChildFragmentManager.PrimaryNavigationFragment;
                        if (primaryNavigationFragment != null)
                        {
                            transaction.Detach(primaryNavigationFragment);
                        }
                    }
                    LibraryMenuItem libraryMenuItem2;
                    // -1 picks the first section. Library is only offered when libraryMenu has at
                    // least one entry, which First() needs because it throws on an empty sequence.
                    if (libraryMenuItemIndex == -1)
                    {
                        libraryMenuItem2 = libraryMenu.First();
                    }
                    else
                    {
                        libraryMenuItem2 = libraryMenu.ElementAt(libraryMenuItemIndex);
                    }
                    Fragment fragment;
                    switch (libraryMenuItem2)
                    {
                        case LibraryMenuItem.Watchlist:
                            {
                                // Looks up an existing watchlist fragment by tag, creating and
                                // adding one only on first visit.
                                fragment = ChildFragmentManager.FindFragmentByTag(LibraryMenuItem.Watchlist.ToString());
                                if (fragment == null)
                                {
                                    fragment = new WatchlistFragment();
                                    transaction.Add(Resource.Id.nav_host_main, fragment, LibraryMenuItem.Watchlist.ToString());
                                }
                                else
                                {
                                    transaction.Attach(fragment);
                                }
                                break;
                            }
                        case LibraryMenuItem.VideoPurchases:
                            {
                                fragment = ChildFragmentManager.FindFragmentByTag(LibraryMenuItem.VideoPurchases.ToString());
                                if (fragment == null)
                                {
                                    fragment = new VideoPurchasesFragment();
                                    transaction.Add(Resource.Id.nav_host_main, fragment, LibraryMenuItem.VideoPurchases.ToString());
                                }
                                else
                                {
                                    transaction.Attach(fragment);
                                }
                                break;
                            }
                        case LibraryMenuItem.VideoRentals:
                            {
                                fragment = ChildFragmentManager.FindFragmentByTag(LibraryMenuItem.VideoRentals.ToString());
                                if (fragment == null)
                                {
                                    fragment = new VideoRentalsFragment();
                                    transaction.Add(Resource.Id.nav_host_main, fragment, LibraryMenuItem.VideoRentals.ToString());
                                }
                                else
                                {
                                    transaction.Attach(fragment);
                                }
                                break;
                            }
                        // Every defined LibraryMenuItem value is handled above, so this only
                        // triggers for a value outside the enum.
                        default:
                            throw new ServiceException(ServiceExceptionKind.UnknownError);
                    }
                    transaction.SetPrimaryNavigationFragment(fragment);
                    transaction.SetReorderingAllowed(true);
                    transaction.CommitNow();
                    viewModel.PreferredHomeMenuItemIndex = homeMenuItemIndex;
                    viewModel.PreferredLibraryMenuItemIndex = libraryMenuItemIndex;
                    UpdateMenuAppearance();
                }
                break;
            case MainMenuItem.Downloads:
                {
                    FragmentTransaction transaction = ChildFragmentManager.BeginTransaction();
                    {
                        Fragment primaryNavigationFragment = ChildFragmentManager.PrimaryNavigationFragment;
                        if (primaryNavigationFragment != null)
                        {
                            transaction.Detach(primaryNavigationFragment);
                        }
                    }
                    // A single downloads fragment, tagged "Downloads", is created once and
                    // reattached afterwards.
                    Fragment fragment = ChildFragmentManager.FindFragmentByTag(MainMenuItem.Downloads.ToString());
                    if (fragment == null)
                    {
                        fragment = new DownloadsFragment();
                        transaction.Add(Resource.Id.nav_host_main, fragment, MainMenuItem.Downloads.ToString());
                    }
                    else
                    {
                        transaction.Attach(fragment);
                    }
                    transaction.SetPrimaryNavigationFragment(fragment);
                    transaction.SetReorderingAllowed(true);
                    transaction.CommitNow();
                    viewModel.PreferredHomeMenuItemIndex = homeMenuItemIndex;
                    viewModel.PreferredLibraryMenuItemIndex = libraryMenuItemIndex;
                    UpdateMenuAppearance();
                }
                break;
        }
    }

    /// <summary>
    /// Handles the toolbar actions. The cast item is not handled here, because the media route
    /// button set up in OnCreateView handles it.
    /// </summary>
    private void MenuItemClicked(object sender, Toolbar.MenuItemClickEventArgs e)
    {
        if (e.Item.ItemId == Resource.Id.item_share)
        {
            // Share is only ever visible with the watchlist primary; the type check also keeps a
            // stray click from navigating elsewhere.
            if (ChildFragmentManager.PrimaryNavigationFragment is WatchlistFragment)
            {
                Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root)
                    .TryNavigate(Resource.Id.action_main_to_share_watchlist);
            }
        }
        else if (e.Item.ItemId == Resource.Id.item_remove)
        {
            // Removal only applies to the watchlist's current selection.
            if (ChildFragmentManager.PrimaryNavigationFragment is WatchlistFragment watchlistFragment)
            {
                watchlistFragment.RemoveSelected();
            }
        }
        else if (e.Item.ItemId == Resource.Id.item_search)
        {
            Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root)
                .TryNavigate(Resource.Id.action_main_to_search);
        }
        else if (e.Item.ItemId == Resource.Id.item_profile)
        {
            Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root)
                .TryNavigate(Resource.Id.action_main_to_profile_root);
        }
    }

    /// <summary>
    /// The navigation icon is set only in watchlist selection mode, where tapping it leaves
    /// selection.
    /// </summary>
    private void NavigationClicked(object sender, EventArgs e)
    {
        if (ChildFragmentManager.PrimaryNavigationFragment is WatchlistFragment watchlistFragment)
        {
            watchlistFragment.CancelSelecting();
        }
    }

    private void HomeTabSelected(object sender, TabLayout.TabSelectedEventArgs e)
    {
        // Tab position already includes the landing page offset that NavigateToMenuItems
        // subtracts.
        NavigateToHomeMenuItem(e.Tab.Position);
    }

    private void LibraryTabSelected(object sender, TabLayout.TabSelectedEventArgs e)
    {
        // Library tab positions follow libraryMenu order, so the position indexes straight into
        // the list.
        NavigateToLibraryMenuItem(libraryMenu.ElementAt(e.Tab.Position));
    }

    /// <summary>
    /// Maps bottom-bar item ids to destinations. An item removed from the menu during setup can
    /// never arrive here.
    /// </summary>
    private void ItemSelected(object sender, NavigationBarView.ItemSelectedEventArgs e)
    {
        if (e.Item.ItemId == Resource.Id.item_home)
        {
            NavigateToMainMenuItem(MainMenuItem.Home);
        }
        else if (e.Item.ItemId == Resource.Id.item_library)
        {
            NavigateToMainMenuItem(MainMenuItem.Library);
        }
        if (e.Item.ItemId == Resource.Id.item_downloads)
        {
            NavigateToMainMenuItem(MainMenuItem.Downloads);
        }
    }

    /// <summary>
    /// Reloads the logo only when the toolbar does not already show what it should, so that
    /// repeated appearance updates avoid reloading the image. In night mode the light logos are
    /// used, otherwise the dark ones, with the secondary variant preferred.
    /// </summary>
    private void LoadLogoImageIfNeeded()
    {
        SvgImage image;
        int uiMode = (int)Resources.Configuration.UiMode & (int)UiMode.NightMask;
        if (uiMode == (int)UiMode.NightYes)
        {
            image = viewModel.Tenant.SecondaryLightLogo ?? viewModel.Tenant.PrimaryLightLogo;
        }
        else
        {
            image = viewModel.Tenant.SecondaryDarkLogo ?? viewModel.Tenant.PrimaryDarkLogo;
        }
        // Reload when a logo exists but the toolbar has none, or when there is no logo and the
        // title is not the display name. Example: leaving watchlist selection mode with Logo null
        // and the count title triggers a reload either way.
        if (image != null && toolbar.Logo == null ||
            image == null && toolbar.Title != (viewModel.Tenant.SecondaryDisplayName ?? viewModel.Tenant.PrimaryDisplayName))
        {
            LoadLogoImage();
        }
    }

    /// <summary>
    /// Loads the logo into a box of 168 by 56 dp, converted to pixels for the current display. If
    /// there is no logo image, it shows the tenant name as text.
    /// </summary>
    private void LoadLogoImage()
    {
        double width = Resources.DisplayMetrics.DpToPx(168);
        double height = Resources.DisplayMetrics.DpToPx(56);
        // Masks out the night bits of the UI mode, so that other configuration flags don't affect
        // the choice.
        int uiMode = (int)Resources.Configuration.UiMode & (int)UiMode.NightMask;
        SvgImage image = null;
        if (uiMode == (int)UiMode.NightYes)
        {
            image = viewModel.Tenant.SecondaryLightLogo ?? viewModel.Tenant.PrimaryLightLogo;
        }
        else
        {
            image = viewModel.Tenant.SecondaryDarkLogo ?? viewModel.Tenant.PrimaryDarkLogo;
        }
        if (image != null)
        {
            // The callback can arrive after the fragment paused or its view was destroyed. It
            // returns early unless resumed, because OnDestroyView sets toolbar to null.
            imagingService.LoadImage(image, width, height, this, bitmap =>
            {
                if (!IsResumed) return;
                // Kept in a field so OnDestroyView can dispose the drawable along with the view.
                logoDrawable = new BitmapDrawable(Resources, bitmap);
                toolbar.Logo = logoDrawable;
                // Title is cleared so that only the logo is shown.
                toolbar.Title = null;
            });
        }
        else
        {
            // Without a logo image, the toolbar shows text instead, preferring the secondary
            // display name.
            toolbar.Logo = null;
            toolbar.Title = viewModel.Tenant.SecondaryDisplayName ?? viewModel.Tenant.PrimaryDisplayName;
        }
    }

    /// <summary>
    /// Runs on the thread pool when started from OnResume. It fetches the tenant, then the
    /// navigation, and posts all view work to the UI thread. If View is null, nothing is posted and
    /// IsInitialized stays false, so the next OnResume starts another load.
    /// </summary>
    private async Task LoadTenantAsync()
    {
        try
        {
            Tenant tenant = await vodService.GetTenantAsync();
            // Data is stored before IsInitialized is set, and that flag is only set inside the
            // posted block, once the UI is built from this data.
            viewModel.Tenant = tenant;
            PrileFen.App.Common.Services.Vod.Navigation navigation = await vodService.GetNavigationAsync();
            viewModel.Navigation = navigation.Primary;
            if (!viewModel.IsInitialized)
            {
                View?.Post(() =>
                {
                    // Checked again on the UI thread: the fragment may have paused meanwhile, and
                    // overlapping loads from repeated resumes must initialize only once.
                    if (!IsResumed || viewModel.IsInitialized) return;
                    viewModel.IsInitialized = true;
                    LoadMenus();
                    LoadLogoImage();
                    // Profile stays disabled from OnCreateView until tenant data exists.
                    toolbar.Menu.FindItem(Resource.Id.item_profile).SetEnabled(true);
                    MenuItemCompat.SetIconTintList(toolbar.Menu.FindItem(Resource.Id.item_profile), viewModel.Tenant.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_text_disabled)));
                    bottomNavigationView.ItemIconTintList = viewModel.Tenant.HighlightColor.ToCheckedColorStateList(this.GetColor(Resource.Color.text_tertiary));
                    bottomNavigationView.ItemTextColor = viewModel.Tenant.HighlightColor.ToCheckedColorStateList(this.GetColor(Resource.Color.text_tertiary));
                    // Repeats OnCreateView's initialized setup, because that setup was skipped
                    // while the view was built without tenant data.
                    int homeItemCount = viewModel.Tenant.LandingPageId != null ? 1 : 0;
                    homeItemCount += viewModel.Navigation.Count();
                    if (mainMenu.Contains(MainMenuItem.Home))
                    {
                        IMenuItem item = bottomNavigationView.Menu.FindItem(Resource.Id.item_home);
                        // Home label: several home tabs give the generic header; a lone landing
                        // page gives its header; otherwise the title of the single navigation
                        // entry.
                        if (homeItemCount > 1)
                        {
                            item.SetTitle(localizationService.Get("Views:Home:TabHeader"));
                        }
                        else if (viewModel.Tenant.LandingPageId != null)
                        {
                            item.SetTitle(localizationService.Get("Views:LandingPage:TabHeader"));
                        }
                        else
                        {
                            item.SetTitle(viewModel.Navigation.ElementAt(0).Title);
                        }
                    }
                    else
                    {
                        // Destinations the tenant lacks are removed from the bar entirely, not
                        // just hidden.
                        bottomNavigationView.Menu.RemoveItem(Resource.Id.item_home);
                    }
                    if (mainMenu.Contains(MainMenuItem.Library))
                    {
                        IMenuItem item = bottomNavigationView.Menu.FindItem(Resource.Id.item_library);
                        // Library label: several sections give the generic header; otherwise the
                        // header of the single section present.
                        if (libraryMenu.Count() > 1)
                        {
                            item.SetTitle(localizationService.Get("Views:Library:TabHeader"));
                        }
                        else if (libraryMenu.ElementAt(0) == LibraryMenuItem.Watchlist)
                        {
                            item.SetTitle(localizationService.Get("Views:Watchlist:TabHeader"));
                        }
                        else if (libraryMenu.ElementAt(0) == LibraryMenuItem.VideoPurchases)
                        {
                            item.SetTitle(localizationService.Get("Views:VideoPurchases:TabHeader"));
                        }
                        else if (libraryMenu.ElementAt(0) == LibraryMenuItem.VideoRentals)
                        {
                            item.SetTitle(localizationService.Get("Views:VideoRentals:TabHeader"));
                        }
                    }
                    else
                    {
                        bottomNavigationView.Menu.RemoveItem(Resource.Id.item_library);
                    }
                    bottomNavigationView.Menu.FindItem(Resource.Id.item_downloads).SetTitle(localizationService.Get("Views:Downloads:TabHeader"));
                    // Clears any tabs before rebuilding, so a strip is never left with duplicate
                    // tabs.
                    homeTabLayout.RemoveAllTabs();
                    if (homeItemCount > 1)
                    {
                        for (int homeItemIndex = 0; homeItemIndex < homeItemCount; homeItemIndex++)
                        {
                            TabLayout.Tab tab = homeTabLayout.NewTab();
                            if (homeItemIndex == 0 && viewModel.Tenant.LandingPageId != null)
                            {
                                tab.SetText(localizationService.Get("Views:LandingPage:TabHeader"));
                            }
                            else
                            {
                                // Navigation index is the tab index minus one when a landing page
                                // takes tab 0, matching the mapping in NavigateToMenuItems.
                                tab.SetText(viewModel.Navigation.ElementAt(homeItemIndex - (viewModel.Tenant.LandingPageId != null ? 1 : 0)).Title);
                            }
                            homeTabLayout.AddTab(tab);
                        }
                    }
                    libraryTabLayout.RemoveAllTabs();
                    if (libraryMenu.Count() > 1)
                    {
                        // Library tabs use the tenant highlight only, unlike home tabs, which can
                        // take a per-entry color.
                        libraryTabLayout.SetTabTextColors(this.GetColor(Resource.Color.text_tertiary), viewModel.Tenant.HighlightColor.ToColor());
                        libraryTabLayout.SetSelectedTabIndicatorColor(viewModel.Tenant.HighlightColor.ToColor());
                        foreach (LibraryMenuItem libraryMenuItem in libraryMenu)
                        {
                            TabLayout.Tab tab = libraryTabLayout.NewTab();
                            if (libraryMenuItem == LibraryMenuItem.Watchlist)
                            {
                                tab.SetText(localizationService.Get("Views:Watchlist:TabHeader"));
                            }
                            else if (libraryMenuItem == LibraryMenuItem.VideoPurchases)
                            {
                                tab.SetText(localizationService.Get("Views:VideoPurchases:TabHeader"));
                            }
                            else if (libraryMenuItem == LibraryMenuItem.VideoRentals)
                            {
                                tab.SetText(localizationService.Get("Views:VideoRentals:TabHeader"));
                            }
                            libraryTabLayout.AddTab(tab);
                        }
                    }
                    // Handlers are attached only after the tabs are filled, so adding tabs (which
                    // can select the first one) does not trigger navigation.
                    homeTabLayout.TabSelected += HomeTabSelected;
                    libraryTabLayout.TabSelected += LibraryTabSelected;
                    bottomNavigationView.ItemSelected += ItemSelected;
                    // A switch to Downloads requested before initialization was stored by
                    // OnFragmentResult. It is consumed here, in place of the default destination.
                    if (viewModel.SwitchToDownloads)
                    {
                        viewModel.SwitchToDownloads = false;
                        NavigateToMainMenuItem(MainMenuItem.Downloads);
                        loadingView.SetIsLoading(false, true);
                    }
                    else
                    {
                        // A restored child is kept and only the chrome is refreshed; otherwise the
                        // first main destination is opened.
                        if (ChildFragmentManager.PrimaryNavigationFragment == null)
                        {
                            NavigateToMainMenuItem(mainMenu.First());
                        }
                        else
                        {
                            UpdateMenuAppearance();
                        }
                        loadingView.SetIsLoading(false, true);
                    }
                });
            }
        }
        catch (ServiceException e)
        {
            View?.Post(() =>
            {
                if (!IsResumed) return;
                navigationService.ShowAlert(this, null, e, LoadTenantAsync);
            });
        }
    }

    /// <summary>
    /// Services and the view model are obtained before any view exists. The view model carries the
    /// flags and indices that must survive view recreation.
    /// </summary>
    public override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        vodService = this.GetService<VodService>();
        localizationService = this.GetService<LocalizationService>();
        imagingService = this.GetService<ImagingService>();
        navigationService = this.GetService<NavigationService>();

        viewModel = this.GetViewModel<MainViewModel>();

        // Listeners are registered on the activity's manager, with this fragment as lifecycle
        // owner, so sibling screens can post these keys. OnDestroy clears them again.
        Activity.SupportFragmentManager.SetFragmentResultListener("SwitchToDownloadsRequested", this, this);
        Activity.SupportFragmentManager.SetFragmentResultListener("UpdateMenuRequested", this, this);
        Activity.SupportFragmentManager.SetFragmentResultListener("SwitchToHomeRequested", this, this);
    }

    /// <summary>
    /// Builds the view from the view model's state. When not initialized, titles, tabs and handlers
    /// are left unset until LoadTenantAsync's posted block supplies them.
    /// </summary>
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        // Menus must exist before the bottom bar and tab strips below read them.
        LoadMenus();

        View view = inflater.Inflate(Resource.Layout.fragment_main, container, false);

        loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view);
        // Initialized: the delay is TimeSpan.MaxValue. Not initialized: the delay is zero.
        loadingView.ProgressIndicatorDelay = viewModel.IsInitialized ? TimeSpan.MaxValue : TimeSpan.Zero;

        toolbar = view.FindViewById<MaterialToolbar>(Resource.Id.toolbar);
        toolbar.InflateMenu(Resource.Menu.menu_main_top);
        // Toolbar action titles are localized at runtime and replace whatever the menu resource
        // supplies.
        toolbar.Menu.FindItem(Resource.Id.item_remove).SetTitle(localizationService.Get("Views:Main:RemoveButton"));
        toolbar.Menu.FindItem(Resource.Id.item_share).SetTitle(localizationService.Get("Views:Main:ShareButton"));
        toolbar.Menu.FindItem(Resource.Id.item_search).SetTitle(localizationService.Get("Views:Search:TabHeader"));
        toolbar.Menu.FindItem(Resource.Id.item_profile).SetTitle(localizationService.Get("Views:Profile:TabHeader"));
        toolbar.Menu.FindItem(Resource.Id.item_profile).SetEnabled(viewModel.IsInitialized);
        // Binds the cast menu item to the media route button, which handles its own clicks.
        CastButtonFactory.SetUpMediaRouteButton(Context, toolbar.Menu, Resource.Id.item_cast);
        toolbar.MenuItemClick += MenuItemClicked;
        toolbar.NavigationClick += NavigationClicked;
        // Remove icon is tinted with the negative-button colors.
        MenuItemCompat.SetIconTintList(toolbar.Menu.FindItem(Resource.Id.item_remove), this.GetColorStateList(Resource.Color.button_negative));
        if (viewModel.IsInitialized)
        {
            // Profile tint uses the tenant highlight, with a disabled state for the period before
            // initialization.
            MenuItemCompat.SetIconTintList(toolbar.Menu.FindItem(Resource.Id.item_profile), viewModel.Tenant.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_text_disabled)));
        }

        // Bottom bar colors and titles depend on tenant data, so they are set only when it is
        // present.
        bottomNavigationView = view.FindViewById<BottomNavigationView>(Resource.Id.bottom_navigation_view);
        if (viewModel.IsInitialized)
        {
            bottomNavigationView.ItemIconTintList = viewModel.Tenant.HighlightColor.ToCheckedColorStateList(this.GetColor(Resource.Color.text_tertiary));
            bottomNavigationView.ItemTextColor = viewModel.Tenant.HighlightColor.ToCheckedColorStateList(this.GetColor(Resource.Color.text_tertiary));
            int homeItemCount = viewModel.Tenant.LandingPageId != null ? 1 : 0;
            homeItemCount += viewModel.Navigation.Count();
            // Same labelling rules as in LoadTenantAsync: drop the Home entry if it is absent,
            // otherwise pick the generic, landing page or single-entry title.
            if (mainMenu.Contains(MainMenuItem.Home))
            {
                IMenuItem item = bottomNavigationView.Menu.FindItem(Resource.Id.item_home);
                if (homeItemCount > 1)
                {
                    item.SetTitle(localizationService.Get("Views:Home:TabHeader"));
                }
                else if (viewModel.Tenant.LandingPageId != null)
                {
                    item.SetTitle(localizationService.Get("Views:LandingPage:TabHeader"));
                }
                else
                {
                    item.SetTitle(viewModel.Navigation.ElementAt(0).Title);
                }
            }
            else
            {
                bottomNavigationView.Menu.RemoveItem(Resource.Id.item_home);
            }
            // Library entry is removed when no library feature is enabled, otherwise titled by the
            // number of sections.
            if (mainMenu.Contains(MainMenuItem.Library))
            {
                IMenuItem item = bottomNavigationView.Menu.FindItem(Resource.Id.item_library);
                if (libraryMenu.Count() > 1)
                {
                    item.SetTitle(localizationService.Get("Views:Library:TabHeader"));
                }
                else if (libraryMenu.ElementAt(0) == LibraryMenuItem.Watchlist)
                {
                    item.SetTitle(localizationService.Get("Views:Watchlist:TabHeader"));
                }
                else if (libraryMenu.ElementAt(0) == LibraryMenuItem.VideoPurchases)
                {
                    item.SetTitle(localizationService.Get("Views:VideoPurchases:TabHeader"));
                }
                else if (libraryMenu.ElementAt(0) == LibraryMenuItem.VideoRentals)
                {
                    item.SetTitle(localizationService.Get("Views:VideoRentals:TabHeader"));
                }
            }
            else
            {
                bottomNavigationView.Menu.RemoveItem(Resource.Id.item_library);
            }
            bottomNavigationView.Menu.FindItem(Resource.Id.item_downloads).SetTitle(localizationService.Get("Views:Downloads:TabHeader"));
        }

        homeTabLayout = view.FindViewById<TabLayout>(Resource.Id.tab_layout_home);
        // Clears any tabs before rebuilding, so a strip is never left with duplicate tabs.
        homeTabLayout.RemoveAllTabs();
        if (viewModel.IsInitialized)
        {
            int homeItemCount = viewModel.Tenant.LandingPageId != null ? 1 : 0;
            homeItemCount += viewModel.Navigation.Count();
            if (homeItemCount > 1)
            {
                for (int homeItemIndex = 0; homeItemIndex < homeItemCount; homeItemIndex++)
                {
                    TabLayout.Tab tab = homeTabLayout.NewTab();
                    // With a landing page, tab 0 is the landing page and later tabs shift
                    // navigation indices by one.
                    if (homeItemIndex == 0 && viewModel.Tenant.LandingPageId != null)
                    {
                        tab.SetText(localizationService.Get("Views:LandingPage:TabHeader"));
                    }
                    else
                    {
                        tab.SetText(viewModel.Navigation.ElementAt(homeItemIndex - (viewModel.Tenant.LandingPageId != null ? 1 : 0)).Title);
                    }
                    homeTabLayout.AddTab(tab);
                }
            }
        }

        libraryTabLayout = view.FindViewById<TabLayout>(Resource.Id.tab_layout_library);
        libraryTabLayout.RemoveAllTabs();
        // Library tabs are built only for two or more sections, in libraryMenu order, matching the
        // index lookups in UpdateMenuAppearance.
        if (viewModel.IsInitialized && libraryMenu.Count() > 1)
        {
            libraryTabLayout.SetTabTextColors(this.GetColor(Resource.Color.text_tertiary), viewModel.Tenant.HighlightColor.ToColor());
            libraryTabLayout.SetSelectedTabIndicatorColor(viewModel.Tenant.HighlightColor.ToColor());
            foreach (LibraryMenuItem libraryMenuItem in libraryMenu)
            {
                TabLayout.Tab tab = libraryTabLayout.NewTab();
                if (libraryMenuItem == LibraryMenuItem.Watchlist)
                {
                    tab.SetText(localizationService.Get("Views:Watchlist:TabHeader"));
                }
                else if (libraryMenuItem == LibraryMenuItem.VideoPurchases)
                {
                    tab.SetText(localizationService.Get("Views:VideoPurchases:TabHeader"));
                }
                else if (libraryMenuItem == LibraryMenuItem.VideoRentals)
                {
                    tab.SetText(localizationService.Get("Views:VideoRentals:TabHeader"));
                }
                libraryTabLayout.AddTab(tab);
            }
        }

        // Handlers attach only with data present, and after the tabs are populated, so building
        // tabs does not navigate.
        if (viewModel.IsInitialized)
        {
            homeTabLayout.TabSelected += HomeTabSelected;
            libraryTabLayout.TabSelected += LibraryTabSelected;
            bottomNavigationView.ItemSelected += ItemSelected;
        }
        return view;
    }

    /// <summary>
    /// Each handler is detached before its view wrapper is disposed, and the field is set to null.
    /// Callbacks that check these fields, or are gated on IsResumed, therefore do not touch
    /// disposed views.
    /// </summary>
    public override void OnDestroyView()
    {
        if (libraryTabLayout != null)
        {
            libraryTabLayout.TabSelected -= LibraryTabSelected;
            libraryTabLayout.Dispose();
            libraryTabLayout = null;
        }
        if (homeTabLayout != null)
        {
            homeTabLayout.TabSelected -= HomeTabSelected;
            homeTabLayout.Dispose();
            homeTabLayout = null;
        }
        if (toolbar != null)
        {
            toolbar.MenuItemClick -= MenuItemClicked;
            toolbar.NavigationClick -= NavigationClicked;
            toolbar.Dispose();
            toolbar = null;
        }
        if (bottomNavigationView != null)
        {
            bottomNavigationView.ItemSelected -= ItemSelected;
            bottomNavigationView.Dispose();
            bottomNavigationView = null;
        }
        if (loadingView != null)
        {
            loadingView.Dispose();
            loadingView = null;
        }
        if (logoDrawable != null)
        {
            logoDrawable.Dispose();
            logoDrawable = null;
        }
        // The base teardown runs before the navigation service releases its view resources.
        base.OnDestroyView();
        navigationService.FreeViewResources();
    }

    /// <summary>
    /// Runs each time the fragment becomes visible. A launching intent is handled at most once, and
    /// then either the cached data is reused or the tenant load starts.
    /// </summary>
    public override void OnResume()
    {
        base.OnResume();
        navigationService.SetDayNightBar(this);
        // HasEvaluatedIntent lives in the view model, so view recreation does not reprocess the
        // same launch link.
        if (!viewModel.HasEvaluatedIntent)
        {
            viewModel.HasEvaluatedIntent = true;
            // Only an ACTION_VIEW intent with a data URI is considered; its path is resolved to a
            // target.
            if (Activity.Intent != null && Activity.Intent.Action != null && Activity.Intent.Action == Intent.ActionView && Activity.Intent.Data != null)
            {
                Target target = vodService.GetTarget(Activity.Intent.Data.Path!);
                if (target != null)
                {
                    // A page target without an id falls through to normal startup. Any other
                    // resolved target navigates away and returns early, skipping menu setup on
                    // this resume.
                    if (target is not PageTarget pageTarget || pageTarget.IdOrUriId != null)
                    {
                        loadingView.SetIsLoading(true, false);
                        Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root)
                            .TryNavigate(navigationService.GetActionId(target), navigationService.GetBundle(target));
                        return;
                    }
                }
            }
        }
        if (viewModel.IsInitialized)
        {
            // Releases view resources held by the navigation service before the menus and child
            // are rebuilt.
            navigationService.FreeAllViewResources();

            // Menus and logo are rebuilt from the cached view model on every resume, for example
            // after the day or night mode changes.
            LoadMenus();
            LoadLogoImage();
            if (ChildFragmentManager.PrimaryNavigationFragment == null)
            {
                NavigateToMainMenuItem(mainMenu.First());
            }
            else
            {
                UpdateMenuAppearance();
            }
            // Hides the loading view with false as the second argument, whereas LoadTenantAsync's
            // setup path passes true.
            loadingView.SetIsLoading(false, false);
        }
        else
        {
            // Shows loading and starts the fetch on the thread pool without awaiting it;
            // LoadTenantAsync posts its results back to the view.
            loadingView.SetIsLoading(true, false);
            Task.Run(async () => await LoadTenantAsync());
        }
    }

    /// <summary>
    /// Clears the three result listeners registered in OnCreate from the activity's fragment
    /// manager.
    /// </summary>
    public override void OnDestroy()
    {
        Activity.SupportFragmentManager.ClearFragmentResultListener("SwitchToDownloadsRequested");
        Activity.SupportFragmentManager.ClearFragmentResultListener("UpdateMenuRequested");
        Activity.SupportFragmentManager.ClearFragmentResultListener("SwitchToHomeRequested");
        base.OnDestroy();
    }

    /// <summary>
    /// Handles the three request keys; the bundle's contents are not read.
    /// </summary>
    public void OnFragmentResult(string requestKey, Bundle bundle)
    {
        if (requestKey == "SwitchToDownloadsRequested")
        {
            // The flag is set first: if data is not loaded yet, LoadTenantAsync's setup consumes
            // it; otherwise it is cleared and Downloads opens at once.
            viewModel.SwitchToDownloads = true;
            if (!viewModel.IsInitialized) return;
            viewModel.SwitchToDownloads = false;
            NavigateToMainMenuItem(MainMenuItem.Downloads);
        }
        else if (requestKey == "UpdateMenuRequested")
        {
            // Lets a child refresh the toolbar, for example after the watchlist selection changes.
            UpdateMenuAppearance();
        }
        else if (requestKey == "SwitchToHomeRequested")
        {
            // Index 0 is the landing page when one exists, otherwise the first navigation entry.
            NavigateToHomeMenuItem(0);
        }
    }
}
