/*
 * Shows a title and text from TextViewModel in a dialog that is full screen on small windows and a
 * bounded floating window otherwise. IsFullscreen measures the current window in dp. OnCreate,
 * OnCreateDialog and OnCreateView each consult it to pick the style, the animation and the layout
 * size, so the three agree while the window size is unchanged. Closing navigates up through the
 * activity's root nav host. OnDestroyView unhooks and disposes views, then frees view resources.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.ViewModels;
using Google.Android.Material.AppBar;
using CoordinatorLayout = AndroidX.CoordinatorLayout.Widget.CoordinatorLayout;
using Dialog = Android.App.Dialog;
using View = Android.Views.View;

namespace PrileFen.App.Android.Common.Fragments;

[Register("PrileFen.App.Android.Common.Fragments.TextFragment")]
public class TextFragment : DialogFragment
{
    private NavigationService         navigationService;

    private MaterialToolbar           toolbar;
    private CoordinatorLayout         coordinatorLayout;
    private TextView                  textView;

    private TextViewModel             viewModel;

    private void CloseClicked(object? sender, EventArgs e)
    {
        // Navigation uses the nav host found on the activity by id, not one looked up from this
        // fragment.
        AndroidX.Navigation.Navigation.FindNavController(Activity!, Resource.Id.nav_host_fragment_root).NavigateUp();
    }

    /// <summary>
    /// Uses the current window bounds on API 30 and above, and the default display metrics before
    /// that, converting pixels to dp. The dialog is full screen when the width is below 600 dp or
    /// the height below 500 dp: a 411×891 dp phone goes full screen, while an 800×1280 dp tablet
    /// gets a floating dialog.
    /// </summary>
    private bool IsFullscreen()
    {
        double width;
        double height;

        if ((int)Build.VERSION.SdkInt >= 30)
        {
            width  = Resources.DisplayMetrics.PxToDp(this.GetCurrentWindowBoundsWidth());
            height = Resources.DisplayMetrics.PxToDp(this.GetCurrentWindowBoundsHeigh());
        }
        else
        {
            var displayMetrics = new DisplayMetrics();
            this.GetDefaultDisplayMetrics(displayMetrics);

            width  = Resources.DisplayMetrics.PxToDp(displayMetrics.WidthPixels);
            height = Resources.DisplayMetrics.PxToDp(displayMetrics.HeightPixels);
        }

        return width < 600 || height < 500;
    }

    public override Dialog OnCreateDialog(Bundle? savedInstanceState)
    {
        var dialog = base.OnCreateDialog(savedInstanceState);

        // Sets the full-screen animation style only for the full-screen layout and keeps the
        // theme's default otherwise.
        if (IsFullscreen())
        {
            // Applies the full-screen animations only in the full-screen case and leaves the
            // theme's default otherwise.
            dialog.Window.SetWindowAnimations(Resource.Style.FullscreenDialogAnimation);
        }

        return dialog;
    }

    public override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // Resolve services
        navigationService = this.GetService<NavigationService>();

        // Resolve view model
        viewModel = this.GetViewModel<TextViewModel>(Arguments!);

        // Styling
        if (IsFullscreen())
        {
            // SetStyle must run here, before the dialog is created, so the frameless full-screen
            // style or the normal dialog style takes effect.
            SetStyle(StyleNoFrame, Resource.Style.FullscreenDialog);
        }
        else
        {
            SetStyle(StyleNormal, Resource.Style.Dialog);
        }
    }

    public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        // Inflate layout
        var view = inflater.Inflate(Resource.Layout.fragment_text, container, false);

        // Resolve views
        toolbar           = view!.FindViewById<MaterialToolbar>(Resource.Id.toolbar);
        coordinatorLayout = view!.FindViewById<CoordinatorLayout>(Resource.Id.coordinator_layout);
        textView          = view!.FindViewById<TextView>(Resource.Id.text_view);

        // Initialize toolbar
        toolbar.Title            =  viewModel.Title;
        toolbar.NavigationClick += CloseClicked;

        // Initialize text
        textView.Text = viewModel.Text;

        // Initialize layout params
        if (!IsFullscreen())
        {
            // Unlike IsFullscreen, these sizes stay in pixels, because they are compared with
            // DpToPx values below.
            double width;
            double height;

            if ((int)Build.VERSION.SdkInt >= 30)
            {
                width  = this.GetCurrentWindowBoundsWidth();
                height = this.GetCurrentWindowBoundsHeigh();
            }
            else
            {
                var displayMetrics = new DisplayMetrics();
                this.GetDefaultDisplayMetrics(displayMetrics);

                width  = displayMetrics.WidthPixels;
                height = displayMetrics.HeightPixels;
            }

            // Width is the smaller of 600 dp in pixels and 90% of the window, and height the
            // smaller of 800 dp and 80% of the window. At density 2 with a 1600×2400 px window,
            // that gives min(1200, 1440) = 1200 by min(1600, 1920) = 1600.
            var dialogWidth  = (int)Math.Min(Resources.DisplayMetrics.DpToPx(600), width * 0.9);
            var dialogHeight = (int)Math.Min(Resources.DisplayMetrics.DpToPx(800), height * 0.8);

            coordinatorLayout.LayoutParameters = new FrameLayout.LayoutParams(dialogWidth, dialogHeight);
        }
        else
        {
            coordinatorLayout.LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        }

        // Done
        return view;
    }

    public override void OnDestroyView()
    {
        // Dispose views
        if (textView != null)
        {
            textView.Dispose();
            textView = null;
        }

        if (coordinatorLayout != null)
        {
            coordinatorLayout.Dispose();
            coordinatorLayout = null;
        }

        if (toolbar != null)
        {
            // The click handler is removed before the toolbar is disposed, so a disposed toolbar
            // cannot call back into this fragment.
            toolbar.NavigationClick -= CloseClicked;
            toolbar.Dispose();
            toolbar = null;
        }

        base.OnDestroyView();

        // Free resources
        navigationService.FreeViewResources();
    }
}
