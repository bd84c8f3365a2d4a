/*
 * A first-run dialog with three title, text and icon panels, whose resources are looked up by name
 * at runtime. The icons and close button are tinted with the highlight colour of the tenant group
 * when `CanSelectTenant` is true, and of the single tenant otherwise. `OnCreate` picks a
 * fullscreen or narrowed style from the window size, and `OnCreateView` builds and sizes the
 * views. `OnResume` starts loading on a background thread unless the view model is already
 * initialized. The view model keeps the loaded data and the `IsInitialized` flag, which lets a
 * newly built view take its tint directly from it. Both the toolbar navigation and the close
 * button navigate up.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.Core.Widget;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Authentication;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using Google.Android.Material.AppBar;
using Google.Android.Material.Button;
using Java.Util;

namespace PrileFen.App.Android.Common.Authentication.Fragments;

/// <summary>
/// Java class name under which Android knows this fragment; it differs from the C# namespace, so
/// changing one does not change the other.
/// </summary>
[global::Android.Runtime.Register("PrileFen.App.Android.Common.Fragments.Authentication.FirstRunFragment")]
public class FirstRunFragment : AndroidX.Fragment.App.DialogFragment
{
    private VodService vodService = null!;
    private LocalizationService localizationService = null!;
    private Services.Navigation.NavigationService navigationService = null!;

    private LoadingView loadingView = null!;
    private MaterialToolbar toolbar = null!;
    private CoordinatorLayout coordinatorLayout = null!;
    private MaterialButton closeButton = null!;
    private ImageView firstRunImageView1 = null!;
    private ImageView firstRunImageView2 = null!;
    private ImageView firstRunImageView3 = null!;

    /// <summary>
    /// Shared state between the lifecycle methods: `IsInitialized` decides whether `OnResume`
    /// loads, and `Tenant` or `TenantGroup` supplies the tint colour.
    /// </summary>
    private FirstRunViewModel viewModel = null!;


    /// <summary>
    /// Handler shared by the toolbar navigation click and the close button; it navigates up on the
    /// activity's root nav host.
    /// </summary>
    private void CloseClicked(object? sender, EventArgs e) {
        global::AndroidX.Navigation.Navigation.FindNavController(this.Activity!, Resource.Id.nav_host_fragment_root).NavigateUp();
    }

    // determines if we should show this dialog fullscreen, or narrowed
    private bool IsFullscreen() {
        // Compares in dp, where fullscreen means a width under 600 or a height under 500. For
        // example, a 411 by 891 dp phone is fullscreen, and a 1280 by 800 dp landscape tablet is
        // narrowed.
        double widthDp, heightDp;
        // API level 30: https://developer.android.com/reference/android/view/WindowManager#getCurrentWindowMetrics()
        if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.R) {
            // From API 30 the current window bounds are used; before that, the default display
            // metrics are used. In both cases pixels are converted to dp with the resources'
            // display metrics.
            widthDp = this.Resources.DisplayMetrics!.PxToDp(this.GetCurrentWindowBoundsWidth());
            heightDp = this.Resources.DisplayMetrics!.PxToDp(this.GetCurrentWindowBoundsHeigh());
        }
        else {
            var displayMetrics = new global::Android.Util.DisplayMetrics();
            this.GetDefaultDisplayMetrics(displayMetrics);
            widthDp = this.Resources.DisplayMetrics!.PxToDp(displayMetrics.WidthPixels);
            heightDp = this.Resources.DisplayMetrics!.PxToDp(displayMetrics.HeightPixels);
        }

        return widthDp < 600 || heightDp < 500;
    }

    /// <summary>
    /// Runs off the UI thread (it is started from `Task.Run`), so it stores the data in the view
    /// model and sends all view changes through `View.Post`. A posted update does nothing if the
    /// fragment is no longer resumed.
    /// </summary>
    private async Task LoadTenantOrTenantGroupAsync() {
        try {
            // Load the tenant or the tenant group
            if (this.vodService.CanSelectTenant) {
                // Get the tenant group
                var tenantGroup = await this.vodService.GetTenantGroupAsync();

                this.viewModel.TenantGroup = tenantGroup;
            }
            else {
                // Get the tenant
                var tenant = await this.vodService.GetTenantAsync();

                this.viewModel.Tenant = tenant;
            }

            // Set on the background thread before the post is queued. After that, `OnResume` and
            // `OnCreateView` take the already-initialized path instead of loading again.
            if (!this.viewModel.IsInitialized) {
                this.viewModel.IsInitialized = true;
                View?.Post(() => {
                    // When skipped here, the tint is not applied; the next `OnResume` sees
                    // `IsInitialized` and only hides the loading view.
                    if (!this.IsResumed) {
                        return;
                    }

                    if (this.vodService.CanSelectTenant) {
                        ImageViewCompat.SetImageTintList(this.firstRunImageView1, this.viewModel.TenantGroup!.HighlightColor.ToColorStateList());
                        ImageViewCompat.SetImageTintList(this.firstRunImageView2, this.viewModel.TenantGroup!.HighlightColor.ToColorStateList());
                        ImageViewCompat.SetImageTintList(this.firstRunImageView3, this.viewModel.TenantGroup!.HighlightColor.ToColorStateList());
                        this.closeButton.SetBackgroundColor(this.viewModel.TenantGroup!.HighlightColor.ToColor());
                    }
                    else {
                        ImageViewCompat.SetImageTintList(this.firstRunImageView1, this.viewModel.Tenant!.HighlightColor.ToColorStateList());
                        ImageViewCompat.SetImageTintList(this.firstRunImageView2, this.viewModel.Tenant!.HighlightColor.ToColorStateList());
                        ImageViewCompat.SetImageTintList(this.firstRunImageView3, this.viewModel.Tenant!.HighlightColor.ToColorStateList());
                        this.closeButton.SetBackgroundColor(this.viewModel.Tenant!.HighlightColor.ToColor());
                    }

                    this.loadingView.SetIsLoading(false, true);
                });
            }
        }
        catch (ServiceException e) {
            // Only `ServiceException` is handled. The alert receives this method itself, so
            // calling it from the alert loads again.
            View?.Post(() => {
                if (!this.IsResumed) {
                    return;
                }

                this.navigationService.ShowAlert(this, null, e, LoadTenantOrTenantGroupAsync);
            });
        }
    }

    public override Dialog OnCreateDialog(Bundle? savedInstanceState) {
        var dialog = base.OnCreateDialog(savedInstanceState);

        // determine if we should start animating again, since the animation style flag gets messed up on orientation change
        if (this.IsFullscreen()) {
            // Adds or clears the animation flag on each dialog creation, matching the result of
            // `IsFullscreen` for the current window size.
            dialog.Window!.Attributes!.WindowAnimations |= Resource.Style.FullscreenDialogAnimation;
        }
        else {
            dialog.Window!.Attributes!.WindowAnimations &= ~Resource.Style.FullscreenDialogAnimation;
        }

        return dialog;
    }

    /// <summary>
    /// Services and the view model are resolved before any view exists. The style is chosen here
    /// because `SetStyle` has to run before the dialog is created: no frame with `FullscreenDialog`
    /// when fullscreen, otherwise a normal frame with `Dialog`.
    /// </summary>
    public override void OnCreate(Bundle? savedInstanceState){
        base.OnCreate(savedInstanceState);

        this.vodService = this.GetService<VodService>();
        this.navigationService = this.GetService<Services.Navigation.NavigationService>();
        this.localizationService = this.GetService<LocalizationService>();
        this.viewModel = this.GetViewModel<FirstRunViewModel>();

        // determines the runtime style to use for this dialog
        if (this.IsFullscreen()) {
            this.SetStyle((int) AndroidX.Fragment.App.DialogFragment.StyleNoFrame, Resource.Style.FullscreenDialog);
        }
        else {
            this.SetStyle((int) AndroidX.Fragment.App.DialogFragment.StyleNormal, Resource.Style.Dialog);
        }
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState) {
        var view = inflater.Inflate(Resource.Layout.fragment_first_run, container, false)!;

        this.loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view)!;
        this.loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);
        this.toolbar = view.FindViewById<MaterialToolbar>(Resource.Id.toolbar)!;
        this.toolbar.NavigationClick += this.CloseClicked;
        this.coordinatorLayout = view.FindViewById<CoordinatorLayout>(Resource.Id.coordinator_layout)!;

        // Texts and icons are found by name with `GetIdentifier`, which returns 0 for a missing
        // name; `GetString(0)` then throws, so each named resource must exist in the app package.
        int titleResId = this.Activity.Resources.GetIdentifier("first_run_title", "string", this.Activity.PackageName);
        view.FindViewById<TextView>(Resource.Id.text_view_title)!.Text = this.Activity.Resources.GetString(titleResId);

        this.closeButton = view.FindViewById<MaterialButton>(Resource.Id.button_close)!;
        // Unlike the other texts, the button label comes from `LocalizationService` and not from
        // Android string resources.
        this.closeButton.Text = localizationService.Get("Views:FirstRun:ProceedButton");
        this.closeButton.Click += CloseClicked;

        int firstRunTitle1ResId = this.Activity.Resources.GetIdentifier("first_run_title_1", "string", this.Activity.PackageName);
        view.FindViewById<TextView>(Resource.Id.text_view_first_run_title_1)!.Text = this.Activity.Resources.GetString(firstRunTitle1ResId);
        int firstRunContent1ResId = this.Activity.Resources.GetIdentifier("first_run_content_1", "string", this.Activity.PackageName);
        view.FindViewById<TextView>(Resource.Id.text_view_first_run_content_1)!.Text = this.Activity.Resources.GetString(firstRunContent1ResId);

        this.firstRunImageView1 = view.FindViewById<ImageView>(Resource.Id.image_view_first_run_1)!;
        int firstRunDrawable1ResId = this.Activity.Resources.GetIdentifier("first_run_icon_1", "drawable", this.Activity.PackageName);
        this.firstRunImageView1.SetImageDrawable(this.Context.GetDrawable(firstRunDrawable1ResId));

        int firstRunTitle2ResId = this.Activity.Resources.GetIdentifier("first_run_title_2", "string", this.Activity.PackageName);
        view.FindViewById<TextView>(Resource.Id.text_view_first_run_title_2)!.Text = this.Activity.Resources.GetString(firstRunTitle2ResId);
        int firstRunContent2ResId = this.Activity.Resources.GetIdentifier("first_run_content_2", "string", this.Activity.PackageName);
        view.FindViewById<TextView>(Resource.Id.text_view_first_run_content_2)!.Text = this.Activity.Resources.GetString(firstRunContent2ResId);

        this.firstRunImageView2 = view.FindViewById<ImageView>(Resource.Id.image_view_first_run_2)!;
        int firstRunDrawable2ResId = this.Activity.Resources.GetIdentifier("first_run_icon_2", "drawable", this.Activity.PackageName);
        this.firstRunImageView2.SetImageDrawable(this.Context.GetDrawable(firstRunDrawable2ResId));

        int firstRunTitle3ResId = this.Activity.Resources.GetIdentifier("first_run_title_3", "string", this.Activity.PackageName);
        view.FindViewById<TextView>(Resource.Id.text_view_first_run_title_3)!.Text = this.Activity.Resources.GetString(firstRunTitle3ResId);
        int firstRunContent3ResId = this.Activity.Resources.GetIdentifier("first_run_content_3", "string", this.Activity.PackageName);
        view.FindViewById<TextView>(Resource.Id.text_view_first_run_content_3)!.Text = this.Activity.Resources.GetString(firstRunContent3ResId);

        this.firstRunImageView3 = view.FindViewById<ImageView>(Resource.Id.image_view_first_run_3)!;
        int firstRunDrawable3ResId = this.Activity.Resources.GetIdentifier("first_run_icon_3", "drawable", this.Activity.PackageName);
        this.firstRunImageView3.SetImageDrawable(this.Context.GetDrawable(firstRunDrawable3ResId));

        // On a view built again after loading, for example after rotation, the tint is reapplied
        // here, because `OnResume` will not load again.
        if (this.viewModel.IsInitialized) {
            if (this.vodService.CanSelectTenant) {
                ImageViewCompat.SetImageTintList(this.firstRunImageView1, this.viewModel.TenantGroup!.HighlightColor.ToColorStateList());
                ImageViewCompat.SetImageTintList(this.firstRunImageView2, this.viewModel.TenantGroup!.HighlightColor.ToColorStateList());
                ImageViewCompat.SetImageTintList(this.firstRunImageView3, this.viewModel.TenantGroup!.HighlightColor.ToColorStateList());
                this.closeButton.SetBackgroundColor(this.viewModel.TenantGroup!.HighlightColor.ToColor());
            }
            else {
                ImageViewCompat.SetImageTintList(this.firstRunImageView1, this.viewModel.Tenant!.HighlightColor.ToColorStateList());
                ImageViewCompat.SetImageTintList(this.firstRunImageView2, this.viewModel.Tenant!.HighlightColor.ToColorStateList());
                ImageViewCompat.SetImageTintList(this.firstRunImageView3, this.viewModel.Tenant!.HighlightColor.ToColorStateList());
                this.closeButton.SetBackgroundColor(this.viewModel.Tenant!.HighlightColor.ToColor());
            }
        }

        // Width is the smaller of 600 dp in pixels and 90% of the window width, and height the
        // smaller of 800 dp in pixels and 80% of the window height. For example, with a 1000 px
        // wide window and 600 dp equal to 1200 px, the width is 900 px.
        if (!this.IsFullscreen()) {
            double width, heigh;
            // API level 30: https://developer.android.com/reference/android/view/WindowManager#getCurrentWindowMetrics()
            if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.R) {
                width = this.GetCurrentWindowBoundsWidth();
                heigh = this.GetCurrentWindowBoundsHeigh();
            }
            else {
                var displayMetrics = new global::Android.Util.DisplayMetrics();
                this.GetDefaultDisplayMetrics(displayMetrics);
                width = displayMetrics.WidthPixels;
                heigh = displayMetrics.HeightPixels;
            }

            int dialogWidth = (int) Math.Min(this.Resources.DisplayMetrics!.DpToPx(600), width * 0.9);
            int dialogHeight = (int) Math.Min(this.Resources.DisplayMetrics!.DpToPx(800), heigh * 0.8);

            this.coordinatorLayout.LayoutParameters = new global::Android.Widget.FrameLayout.LayoutParams(dialogWidth, dialogHeight);
        }
        else {
            // Fullscreen layouts simply fill the parent in both directions.
            this.coordinatorLayout.LayoutParameters = new global::Android.Widget.FrameLayout.LayoutParams(
                global::Android.Widget.FrameLayout.LayoutParams.MatchParent,
                global::Android.Widget.FrameLayout.LayoutParams.MatchParent);
        }

        return view;
    }

    /// <summary>
    /// Each view's event handlers are detached before it is disposed, and the field is set to null.
    /// The null checks cover a view that was never created.
    /// </summary>
    public override void OnDestroyView() {
        if (this.closeButton is not null) {
            this.closeButton.Click -= this.CloseClicked;
            this.closeButton.Dispose();
            this.closeButton = null!;
        }

        if (this.loadingView is not null) {
            this.loadingView.Dispose();
            this.loadingView = null!;
        }

        if (this.coordinatorLayout is not null) {
            this.coordinatorLayout.Dispose();
            this.coordinatorLayout = null!;
        }

        if (this.toolbar is not null) {
            this.toolbar.NavigationClick -= this.CloseClicked;
            this.toolbar.Dispose();
            this.toolbar = null!;
        }

        base.OnDestroyView();

        // Called after the base teardown so navigation can free view resources once this
        // fragment's views are gone.
        this.navigationService.FreeViewResources();
    }

    /// <summary>
    /// `OnResume` runs on the UI thread, so the hide posted by the background load always runs
    /// after the show at the end of this method.
    /// </summary>
    public override void OnResume() {
        base.OnResume();

        // When data is already loaded, all view resources are freed and the loading view is hidden
        // without starting a new load.
        if (this.viewModel.IsInitialized) {
            this.navigationService.FreeAllViewResources();
            this.loadingView.SetIsLoading(false, false);

            return;
        }

        // Load the tenant or the tenant group in the background while the dialog is animating in
        Task.Run(async () => {
            await LoadTenantOrTenantGroupAsync();
        });

        this.loadingView.SetIsLoading(true, false);
    }
}
