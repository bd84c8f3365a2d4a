/*
 * Shows the landing screen with the tenant group's logo or the single tenant's logo, chosen by
 * VodService.CanSelectTenant. It colors the proceed button with the matching highlight color. The
 * first load runs on a background task and posts every UI change through View.Post, checking
 * IsResumed first. The view model keeps TenantGroup, Tenant and IsInitialized across view
 * recreation, so later resumes only reload the logo. Proceed opens tenant selection or the sign-in
 * root, passing the view model's InstanceId. A fragment-result listener keyed on
 * "{InstanceId}-SignedIn" is registered in OnCreate and cleared in OnDestroy, and it moves to the
 * main screen when that result arrives.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using System;
using System.Threading.Tasks;
using _Microsoft.Android.Resource.Designer;
using AndroidX.Navigation;
using Bumptech.Glide;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Playback;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Android.Common.ViewModels.Authentication;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Storage;
using PrileFen.App.Common.Services.Vod;
using Navigation = AndroidX.Navigation.Navigation;

namespace PrileFen.App.Android.Common.Fragments.Authentication;

public class WelcomeFragment : AndroidX.Fragment.App.Fragment, IFragmentResultListener
{
    private VodService? vodService;
    private LocalizationService? localizationService;
    private IStorageService? storageService;
    private ImagingService? imagingService;
    private NavigationService? navigationService;
    private VideoPlaybackService? videoPlaybackService;
    private LoadingView? loadingView;
    private ImageView? logoImageView;
    private Google.Android.Material.Button.MaterialButton? proceedButton;
    /// <summary>
    /// Holds the loaded TenantGroup or Tenant and the IsInitialized flag. These outlive the view,
    /// and OnCreateView, OnResume, ProceedClicked and OnFragmentResult all read them.
    /// </summary>
    private WelcomeViewModel? viewModel;

    /// <summary>
    /// TenantGroup is checked before Tenant. If neither has loaded yet, for example while loading
    /// is still running or after a ServiceException, the click does nothing. Both routes pass
    /// InstanceId so the opened screen can be tied back to this fragment's result listener.
    /// </summary>
    private void ProceedClicked(object? sender, EventArgs e)
    {
        // Create arguments
        var arguments = new Bundle();

        // Determine current state
        if (viewModel!.TenantGroup != null)
        {
            // Navigate to tenant picker fragment / sign in root fragment
            arguments.SetValue("ListenerInstanceId", viewModel.InstanceId);
            Navigation.FindNavController(Activity!, Resource.Id.nav_host_fragment_root)!.TryNavigate(Resource.Id.action_welcome_to_select_tenant_root, arguments);
        }
        else if (viewModel.Tenant != null)
        {
            // Navigate sign in root fragment
            arguments.SetValue("ListenerInstanceId", viewModel.InstanceId);
            Navigation.FindNavController(Activity!, Resource.Id.nav_host_fragment_root)!.TryNavigate(Resource.Id.action_welcome_to_sign_in_root, arguments);
        }
    }

    /// <summary>
    /// This runs off the UI thread when started from OnResume. Only the fetched data and the logo
    /// load are awaited here; everything touching views is posted through View, and is skipped when
    /// View is null. The logo is requested within a 600 x 200 dp box. Only ServiceException is
    /// caught.
    /// </summary>
    private async Task LoadTenantOrTenantGroupAsync()
    {
        // Resolve viewport size
        var viewportWidth = Resources.DisplayMetrics!.DpToPx(600);
        var viewportHeight = Resources.DisplayMetrics!.DpToPx(200);

        try
        {
            // Determine if tenant group can be selected
            if (vodService!.CanSelectTenant)
            {
                // Resolve tenant group
                viewModel!.TenantGroup = await vodService!.GetTenantGroupAsync();

                // Load image
                await imagingService!.LoadImageAsync(
                    viewModel!.TenantGroup!.LightLogo,
                    viewportWidth,
                    viewportHeight,
                    this,
                    logoImageView!);
            }
            else
            {
                // Resolve tenant
                viewModel!.Tenant = await vodService!.GetTenantAsync();

                // Load image
                await imagingService!.LoadImageAsync(
                    viewModel!.Tenant!.PrimaryLightLogo,
                    viewportWidth,
                    viewportHeight,
                    this,
                    logoImageView!);
            }

            // Check if view model is initialized
            if (!viewModel!.IsInitialized)
            {
                // Run on UI thread
                View?.Post(() =>
                {
                    // Check if resumed
                    if (!IsResumed)
                    {
                        // If the fragment paused before this post ran, IsInitialized stays false,
                        // so the next OnResume runs the whole load again.
                        return;
                    }

                    // Update flag
                    viewModel!.IsInitialized = true;

                    // Apply highlight color
                    if (viewModel!.TenantGroup != null)
                    {
                        proceedButton!.SetBackgroundColor(viewModel.TenantGroup.HighlightColor.ToColor());
                    }
                    // The tenant color is applied after the group color, so if both were set the
                    // tenant's color would be the one left on the button.
                    if (viewModel!.Tenant != null)
                    {
                        proceedButton!.SetBackgroundColor(viewModel.Tenant.HighlightColor.ToColor());
                    }
                    loadingView!.SetIsLoading(false, true);

                    // Resolve first run version code resource
                    var termsVersionCodeResourceKey = Activity!.Resources!.GetIdentifier("first_run_version_code", "integer", Activity!.PackageName);
                    // The version code is looked up by name in the host activity's package, so
                    // each app package can supply its own value. A value of 0 or less turns the
                    // first-run check off.
                    var firstRunVersionCode = Activity!.Resources!.GetInteger(termsVersionCodeResourceKey);

                    // Check if first run version code is valid
                    if (firstRunVersionCode > 0)
                    {
                        // Validate first run acceptance in background
                        Task.Run(async () =>
                        {
                            // Check if first run was accepted
                            var acceptedFirstRunVersionCode = -1;
                            // The starting value of -1 means nothing was stored. Because
                            // firstRunVersionCode is above 0 at this point, it always counts as a
                            // mismatch. For example, a resource value of 3 with a stored 2, or
                            // with nothing stored, leads to the first-run screen. A stored 3 does
                            // nothing.
                            if (await storageService!.HasValueAsync("AcceptedFirstRunVersionCode"))
                            {
                                acceptedFirstRunVersionCode = await storageService!.GetValueAsync<int>("AcceptedFirstRunVersionCode");
                            }

                            // Compare version code
                            if (firstRunVersionCode != acceptedFirstRunVersionCode)
                            {
                                // Run on UI thread
                                View?.Post(() =>
                                {
                                    // Check if resumed
                                    if (!IsResumed)
                                    {
                                        // When not resumed, neither the version write nor the
                                        // navigation happens, so the same comparison is made on a
                                        // later load. Otherwise the new version is stored, without
                                        // awaiting, before the first-run screen is opened.
                                        return;
                                    }

                                    // Save first run version code
                                    _ = storageService!.SetValueAsync<int>("AcceptedFirstRunVersionCode", firstRunVersionCode);

                                    // Navigate to first run fragment
                                    Navigation.FindNavController(Activity!, Resource.Id.nav_host_fragment_root)!.TryNavigate(Resource.Id.action_welcome_to_first_run);
                                });
                            }
                        });
                    }
                });
            }
        }
        catch (ServiceException exception)
        {
            // The load failure is shown as an alert only while the fragment is resumed. This
            // method itself is handed to ShowAlert as the callback.
            View?.Post(() =>
            {
                if (!IsResumed)
                {
                    return;
                }

                navigationService!.ShowAlert(
                    this,
                    null,
                    exception,
                    LoadTenantOrTenantGroupAsync);
            });
        }
    }

    /// <summary>
    /// The result listener is registered on the activity's fragment manager with this fragment as
    /// lifecycle owner, so results are delivered only while it is started. The key is prefixed with
    /// this view model's InstanceId, so results meant for another welcome instance never reach it.
    /// </summary>
    public override void OnCreate(Bundle? savedInstanceState)
    {
        // Pass call
        base.OnCreate(savedInstanceState);

        // Resolve services
        vodService = this.GetService<VodService>();
        localizationService = this.GetService<LocalizationService>();
        imagingService = this.GetService<ImagingService>();
        navigationService = this.GetService<NavigationService>();
        storageService = this.GetService<IStorageService>();
        videoPlaybackService = this.GetService<VideoPlaybackService>();

        // Resolve view models
        viewModel = this.GetViewModel<WelcomeViewModel>();

        // Listen for fragment results
        Activity!.SupportFragmentManager.SetFragmentResultListener($"{viewModel.InstanceId}-SignedIn", this, this);
    }

    /// <summary>
    /// The progress indicator delay is TimeSpan.Zero on the first visit, while tenant data is
    /// fetched, and TimeSpan.MaxValue once the view model is initialized. The background drawable
    /// and the title strings are resolved by name in the activity's package.
    /// </summary>
    public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        // Inflate layout
        var view = inflater.Inflate(
            Resource.Layout.fragment_welcome,
            container,
            false);

        // Resolve views
        loadingView = view!.FindViewById<LoadingView>(Resource.Id.loading_view)!;
        logoImageView = view.FindViewById<ImageView>(Resource.Id.image_view_logo)!;

        // Configure views
        loadingView!.ProgressIndicatorDelay = viewModel!.IsInitialized ? TimeSpan.MaxValue : TimeSpan.Zero;
        loadingView.ProgressIndicatorTint = this.GetColor(Resource.Color.loading_view_indicator_night);

        // Configure background
        var backgroundImageView = view.FindViewById<ImageView>(Resource.Id.image_view_background);
        // Glide loads the background with both its memory cache and its disk cache bypassed, so
        // the image is not kept between loads.
        var backgroundImageResource = Activity!.Resources!.GetIdentifier("welcome_screen", "drawable", Activity.PackageName);
        Glide
            .With(this)
            .Load(backgroundImageResource!)
            .SkipMemoryCache(true)
            .SetDiskCacheStrategy(Bumptech.Glide.Load.Engine.DiskCacheStrategy.None!)
            .CenterCrop()
            .Into(backgroundImageView!);

        // Configure title
        var titleTextView = view.FindViewById<TextView>(Resource.Id.text_view_title);
        var titleStringResource = Activity!.Resources!.GetIdentifier("screen_welcome_title", "string", Activity.PackageName);
        titleTextView!.Text = Activity!.Resources.GetString(titleStringResource);

        // Configure subtitle
        var subtitleTextView = view.FindViewById<TextView>(Resource.Id.text_view_subtitle);
        var subtitleStringResource = Activity!.Resources!.GetIdentifier("screen_welcome_subtitle", "string", Activity.PackageName);
        subtitleTextView!.Text = Activity!.Resources.GetString(subtitleStringResource);

        // Configure proceed button
        proceedButton = view.FindViewById<Google.Android.Material.Button.MaterialButton>(Resource.Id.button_proceed);
        proceedButton!.Text = localizationService!.Get("Views:Welcome:ProceedButton");
        proceedButton!.Click += ProceedClicked;
        
        // Check if view model is initialized and configure views
        if (viewModel!.IsInitialized)
        {
            // Set initial color
            if (viewModel!.TenantGroup != null)
            {
                // This restores the button color on a recreated view, because OnResume's
                // initialized branch reloads only the logo and not the colors.
                proceedButton!.SetBackgroundColor(viewModel.TenantGroup.HighlightColor.ToColor());
            }
            if (viewModel!.Tenant != null)
            {
                proceedButton!.SetBackgroundColor(viewModel.Tenant.HighlightColor.ToColor());
            }
        }

        // Return view
        return view;
    }

    /// <summary>
    /// The logo image is unloaded through the imaging service before its view is disposed, and the
    /// click handler is removed before the button is disposed. Every field is nulled so a later
    /// OnCreateView starts from fresh views.
    /// </summary>
    public override void OnDestroyView()
    {
        // Free view resources
        if (logoImageView != null)
        {
            imagingService!.UnloadImage(this, logoImageView!);
            logoImageView!.Dispose();
            logoImageView = null;
        }
        if (proceedButton != null)
        {
            proceedButton!.Click -= ProceedClicked;
            proceedButton!.Dispose();
            proceedButton = null;
        }
        if (loadingView != null)
        {
            loadingView!.Dispose();
            loadingView = null;
        }

        // Pass call
        base.OnDestroyView();

        // Free view resources
        navigationService!.FreeViewResources();
    }

    /// <summary>
    /// Playback stops, the bars are set dark and the spinner starts on every resume. An initialized
    /// view model reloads the logo from its cached TenantGroup or Tenant, chosen by the same
    /// CanSelectTenant test that decided which one was fetched. Otherwise the full load begins.
    /// </summary>
    public override void OnResume()
    {
        // Pass call
        base.OnResume();

        // Stop background playback
        videoPlaybackService!.StopPlayback(Activity!);

        // Set dark system bars
        navigationService!.SetDarkBar(this);

        // Start spinner
        loadingView!.SetIsLoading(true, false);

        // Check if view model is initialized
        if (viewModel!.IsInitialized)
        {
            // Free all memory resources (should be non-active during landing page)
            navigationService!.FreeAllViewResources();

            // Resolve viewport size
            var viewportWidth = Resources.DisplayMetrics!.DpToPx(600);
            var viewportHeight = Resources.DisplayMetrics!.DpToPx(200);

            // Determine if tenant group can be selected
            if (vodService!.CanSelectTenant)
            {
                // Load image
                imagingService!.LoadImage(
                    viewModel!.TenantGroup!.LightLogo,
                    viewportWidth,
                    viewportHeight,
                    this,
                    logoImageView!,
                    () =>
                    {
                        // Check if resumed
                        if (!IsResumed)
                        {
                            // A callback that fires after the fragment has paused leaves the
                            // spinner alone.
                            return;
                        }

                        // Stop spinner
                        loadingView!.SetIsLoading(false, true);
                    });
            }
            else
            {
                // Load image
                imagingService!.LoadImage(
                    viewModel!.Tenant!.PrimaryLightLogo,
                    viewportWidth,
                    viewportHeight,
                    this,
                    logoImageView!,
                    () =>
                    {
                        // Check if resumed
                        if (!IsResumed)
                        {
                            return;
                        }

                        // Stop spinner
                        loadingView!.SetIsLoading(false, true);
                    });
            }
        }
        else
        {
            // Load in background
            _ = Task.Run(async () =>
            {
                // Task.Run keeps the tenant fetch and its awaits off the UI thread. The task is
                // discarded, so this method does not wait for it.
                await LoadTenantOrTenantGroupAsync();
            });
        }
    }

    /// <summary>
    /// The listener is cleared with the same InstanceId-based key it was registered under in
    /// OnCreate.
    /// </summary>
    public override void OnDestroy()
    {
        // Stop listen for fragment results
        Activity!.SupportFragmentManager.ClearFragmentResultListener($"{viewModel!.InstanceId}-SignedIn");

        // Pass call
        base.OnDestroy();
    }

    /// <summary>
    /// The main-screen action is chosen by CanSelectTenant, which matches the root ProceedClicked
    /// opened. TenantGroup is fetched only when tenants can be selected, so that case used the
    /// tenant-selection root, and the other case used the sign-in root.
    /// </summary>
    public void OnFragmentResult(string requestKey, Bundle bundle)
    {
        // Check if user was signed in
        if (requestKey == $"{viewModel!.InstanceId}-SignedIn")
        {
            // Determine if tenant group can be selected
            if (vodService!.CanSelectTenant)
            {
                // Navigate to main screen
                Navigation.FindNavController(Activity!, Resource.Id.nav_host_fragment_root)!.TryNavigate(Resource.Id.action_select_tenant_root_to_main);
            }
            else
            {
                // Navigate to main screen
                Navigation.FindNavController(Activity!, Resource.Id.nav_host_fragment_root)!.TryNavigate(Resource.Id.action_sign_in_root_to_main);
            }
        }
    }
}
