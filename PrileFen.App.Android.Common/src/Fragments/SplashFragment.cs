/*
 * Shows a splash screen whose background color and logo are looked up by resource name at runtime,
 * then routes to the main or welcome screen depending on authentication. OnCreate resolves the
 * services. OnResume sets a dark bar, checks authentication off the UI thread, waits a further 500
 * ms, and posts the navigation to the view only if the fragment is still resumed.
 */
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Common.Services.Vod;
using Bundle = Android.OS.Bundle;
using View = Android.Views.View;

namespace PrileFen.App.Android.Common.Fragments;

public class SplashFragment : Fragment
{
    private  VodService         vodService;
    private  NavigationService  navigationService;

    public override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // Resolve services
        vodService         = this.GetService<VodService>();
        navigationService  = this.GetService<NavigationService>();
    }

    public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        // Inflate layout
        var view = inflater.Inflate(Resource.Layout.fragment_splash, container, false);

        // Styling
        var backgroundColor = Activity!.Resources!.GetIdentifier("splash_background", "color", Activity.PackageName);
        // The color id is looked up by name in the running package instead of through a compiled
        // Resource constant. GetIdentifier returns 0 when no such resource exists.
        view!.SetBackgroundResource(backgroundColor);

        var logoResource = view.FindViewById<ImageView>(Resource.Id.image_view_logo);
        var resourceId   = Activity.Resources!.GetIdentifier("splash_logo", "drawable", Activity.PackageName);
        logoResource.SetImageResource(resourceId);

        return view;
    }

    public override void OnResume()
    {
        base.OnResume();

        // Set bar style
        navigationService.SetDarkBar(this);

        // Verify authentication
        Task.Run(async () =>
        {
            var isAuthenticated = await vodService.Authentication.IsAuthenticatedAsync();

            // Because this delay follows the authentication check, the splash stays at least 500
            // ms longer than the check takes.
            await Task.Delay(500);

            // View could be null, due to async
            View?.Post(
                () =>
                {
                    // If the fragment has paused or its view is gone, navigation is skipped. No
                    // retry is made until the next resume starts a new check.
                    if (!IsResumed)
                    {
                        return;
                    }

                    if (isAuthenticated)
                    {
                        AndroidX.Navigation.Navigation.FindNavController(Activity!, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_splash_to_main);
                    }
                    else
                    {
                        AndroidX.Navigation.Navigation.FindNavController(Activity!, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_splash_to_welcome);
                    }

                }
            );
        });
    }
}
