/*
 * Shows a page inside its own nested navigation host under a toolbar that carries the view model's
 * title, a back arrow, a search item and a cast button. OnCreate resolves the navigation service
 * and the view model from the fragment arguments, and OnCreateView builds the toolbar from that
 * view model. OnResume moves the nested host off its blank start destination to the page.
 * OnDestroyView detaches the handlers and releases the views.
 */
using Android.Gms.Cast.Framework;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation;
using AndroidX.Navigation.Fragment;
using Google.Android.Material.AppBar;
using PrileFen.App.Android.Common;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.ViewModels.Main;

namespace PrileFen.App.Android.Common.Fragments.Main;

public class PageRootFragment : Fragment
{
    private NavigationService? navigationService;
    private MaterialToolbar? toolbar;
    private FragmentContainerView? fragmentContainerView;
    private PageRootViewModel? viewModel;

    private void MenuItemClicked(object? sender, Toolbar.MenuItemClickEventArgs e)
    {
        if (e.Item.ItemId == Resource.Id.item_search)
        {
            // Search goes through the activity-level root nav controller, not the nested page
            // host. Any other item id falls through with no action.
            Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root)
                .TryNavigate(Resource.Id.action_page_root_to_search);
            return;
        }
    }

    private void CloseClicked(object? sender, EventArgs e)
    {
        // NavigateUp on the root controller leaves this whole page rather than stepping back
        // inside the nested host.
        Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root).NavigateUp();
    }

    public override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        navigationService = this.GetService<NavigationService>();
        viewModel = this.GetViewModel<PageRootViewModel>(Arguments);
    }

    public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        var view = inflater.Inflate(Resource.Layout.fragment_page_root, container, false)!;

        fragmentContainerView = view.FindViewById<FragmentContainerView>(Resource.Id.nav_host_page_fragment_root);
        toolbar = view.FindViewById<MaterialToolbar>(Resource.Id.toolbar);

        // viewModel is set in OnCreate, which runs before OnCreateView, so it is not null here.
        toolbar!.Title = viewModel!.Title;
        toolbar.SetNavigationIcon(Resource.Drawable.abc_ic_ab_back_material);
        toolbar.NavigationClick += CloseClicked;
        toolbar.MenuItemClick += MenuItemClicked;
        toolbar.InflateMenu(Resource.Menu.menu_page_root);
        // This must follow InflateMenu, because item_cast only exists in the menu once the menu is
        // inflated.
        CastButtonFactory.SetUpMediaRouteButton(Context, toolbar.Menu, Resource.Id.item_cast);

        return view;
    }

    public override void OnDestroyView()
    {
        if (fragmentContainerView != null)
        {
            fragmentContainerView.Dispose();
            fragmentContainerView = null;
        }
        if (toolbar != null)
        {
            toolbar.MenuItemClick -= MenuItemClicked;
            toolbar.NavigationClick -= CloseClicked;
            toolbar.Dispose();
            toolbar = null;
        }

        base.OnDestroyView();
        navigationService!.FreeViewResources();
    }

    public override void OnResume()
    {
        base.OnResume();

        var nfh = ChildFragmentManager.FindFragmentById(Resource.Id.nav_host_page_fragment_root) as NavHostFragment;
        // The nested host navigates only while it still sits on fragment_blank. On a later resume
        // it has already moved to the page, so it keeps its back stack instead of pushing the page
        // again.
        if (nfh!.NavController.CurrentDestination!.Id == Resource.Id.fragment_blank)
        {
            var navArgs = new Bundle();
            navArgs.SetValue("IdOrUriId", viewModel!.IdOrUriId);
            nfh.NavController.TryNavigate(Resource.Id.action_blank_to_page, navArgs);
        }
    }
}
