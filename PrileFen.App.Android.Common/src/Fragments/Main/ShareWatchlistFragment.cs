/*
 * Shows a dialog where the user can publish their watchlist as a public link, copy or share that
 * link, or end publishing. OnCreate picks a full-screen or floating style from the window size in
 * dp. OnCreateView inflates the layout, wires the handlers and sizes the root. OnResume starts the
 * first load through the VOD service if the view model is not yet initialized. Service calls run
 * on the thread pool and post their UI updates back to the view, and those callbacks check fields
 * that OnDestroyView sets to null. The tenant, the link and the initialized flag live in the view
 * model, so a rebuilt view is filled from it without reloading.
 */
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.Fragment.App;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Main;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services;
using Google.Android.Material.AppBar;
using Google.Android.Material.Button;
using Google.Android.Material.Snackbar;
using Google.Android.Material.TextField;
using System;
using System.Threading.Tasks;
using AndroidX.AppCompat.Widget;
using Android.Content;
using Android.Widget;
using static AndroidX.AppCompat.Widget.Toolbar;
using Android.App;
using Android.OS;
using _Microsoft.Android.Resource.Designer;
using AndroidX.Navigation;
using Navigation = AndroidX.Navigation.Navigation;
using PrileFen.App.Common.Services.Localization;

namespace PrileFen.App.Android.Common.Fragments.Main;

/// <summary>
/// Gives the Java peer of this fragment this fixed class name instead of a generated one.
/// </summary>
[Register("PrileFen.App.Android.Common.Fragments.Main.ShareWatchlistFragment")]
public class ShareWatchlistFragment : DialogFragment
{
    /// <summary>
    /// The services are resolved once in OnCreate and then used by the handlers and the background
    /// loads.
    /// </summary>
    private VodService                   vodService;
    private LocalizationService          localizationService;
    private NavigationService            navigationService;
    private LoadingView                  loadingView;
    private MaterialToolbar              toolbar;
    private CoordinatorLayout            coordinatorLayout;
    private TextView                     informationTextView;
    private FrameLayout                  copyFrameLayout;
    private View                         copyTargetView;
    private TextInputLayout              publicUriTextInputLayout;
    private TextInputEditText            publicUriTextInputEditText;
    /// <summary>
    /// This small loader sits next to the publish button while a toggle request is running.
    /// </summary>
    private LoadingView                  updatePublishingStateLoadingView;
    private MaterialButton               updatePublishingStateButton;
        private MaterialButton               shareButton;
    /// <summary>
    /// Holds Tenant, PublicUri and IsInitialized. Every layout branch treats a null PublicUri as
    /// the not-shared state.
    /// </summary>
    private ShareWatchlistViewModel      viewModel;


    //////////////////////
    // Events interface //
    //////////////////////

    #region events interface

    private void CloseClicked(object sender, EventArgs args)
    {
        // Closes the dialog by navigating up on the activity's root navigation controller, which
        // pops this destination.
        Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root).NavigateUp();
    }

    /// <summary>
    /// Full-screen mode applies when the window is narrower than 600 dp or shorter than 500 dp. For
    /// example, a 411 x 891 dp phone window goes full screen, while an 800 x 1280 dp tablet window
    /// gets a floating dialog.
    /// </summary>
    private bool IsFullscreen()
    {
        double width;
        double height;

        // From API 30 (R) the current window bounds are used, and older versions fall back to the
        // default display metrics. Both branches convert pixels to dp before the comparison.
        if ((int) Build.VERSION.SdkInt >= (int) BuildVersionCodes.R)
        {
            width  = Resources.DisplayMetrics.PxToDp((float) this.GetCurrentWindowBoundsWidth());
            height = Resources.DisplayMetrics.PxToDp((float) this.GetCurrentWindowBoundsHeigh());
        }
        else
        {
            DisplayMetrics displayMetrics = new DisplayMetrics();

            this.GetDefaultDisplayMetrics(displayMetrics);

            width  = Resources.DisplayMetrics.PxToDp(displayMetrics.WidthPixels);
            height = Resources.DisplayMetrics.PxToDp(displayMetrics.HeightPixels);
        }

        return (width < 600) || (height < 500);
    }

    /// <summary>
    /// Both buttons are disabled first, so a second tap can't start another toggle while one is
    /// running. UpdatePublishingStateAsync enables them again both on success and on a service
    /// error.
    /// </summary>
    private void UpdatePublishingStateClicked(object sender, EventArgs args)
    {
        this.shareButton.Enabled                  = false;
        this.updatePublishingStateButton.Enabled      = false;
        this.updatePublishingStateLoadingView.SetIsLoading(true, animated: true);

        // The request runs on the thread pool and its task is discarded. All UI changes come back
        // through View.Post.
        _ = Task.Run(async () => await this.UpdatePublishingStateAsync());
    }

    private async Task UpdatePublishingStateAsync()
    {
        try
        {
            // The argument is true when no link exists and false when one does, so the same button
            // either creates or ends sharing. The returned value replaces PublicUri and picks the
            // layout below.
            viewModel.PublicUri = await this.vodService.Watchlist.UpdatePublishingStateAsync(viewModel.PublicUri == null);

            // Posting moves the updates to the UI thread. If the view is already gone, View is
            // null and nothing is posted.
            this.View?.Post(() =>
            {
                // A posted callback can run after the view is destroyed; the view fields are null
                // then and nothing is touched.
                if (this.updatePublishingStateButton == null) return;

                // The same two layouts are built in LoadPublishingStateAsync and OnCreateView, and
                // the three copies should stay alike.
                if (viewModel.PublicUri == null)
                {
                    informationTextView!.Text = localizationService.Get("Views:ShareWatchlist:ShareInformationLabel");
                    publicUriTextInputEditText!.Text = null;
                    copyFrameLayout!.Visibility = ViewStates.Gone;
                    shareButton!.Visibility = ViewStates.Gone;
                    updatePublishingStateButton!.Text = localizationService.Get("Views:ShareWatchlist:CreateLinkButton");
                    updatePublishingStateButton!.SupportBackgroundTintList = viewModel.Tenant!.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
                }
                else
                {
                    informationTextView!.Text = localizationService.Get("Views:ShareWatchlist:SharedInformationLabel");
                    publicUriTextInputEditText!.Text = viewModel.PublicUri;
                    copyFrameLayout!.Visibility = ViewStates.Visible;
                    shareButton!.Visibility = ViewStates.Visible;
                    updatePublishingStateButton!.Text = localizationService.Get("Views:ShareWatchlist:EndSharingButton");
                    updatePublishingStateButton!.SupportBackgroundTintList = this.GetColorStateList(Resource.Color.button_negative);
                }

                shareButton!.Enabled = true;
                updatePublishingStateButton!.Enabled = true;
                updatePublishingStateLoadingView.SetIsLoading(false, animated: true);
            });
        }
        catch (ServiceException e)
        {
            // Only ServiceException is caught. The alert appears only while the fragment is
            // resumed, and the buttons are released there so the user can try again.
            this.View?.Post(() =>
            {
                if (!this.IsResumed) return;

                navigationService.ShowAlert(this, viewModel.Tenant!.HighlightColor, e);

                shareButton!.Enabled = true;
                updatePublishingStateButton!.Enabled = true;
                updatePublishingStateLoadingView.SetIsLoading(false, animated: true);
            });
        }
    }

    /// <summary>
    /// Sends the link as plain text through ACTION_SEND, wrapped in a system chooser with no title
    /// so the user picks the target app.
    /// </summary>
    private void ShareClicked(object sender, EventArgs args)
    {
        Intent sendIntent = new Intent();
        sendIntent.SetAction(Intent.ActionSend);
        sendIntent.PutExtra(Intent.ExtraText, viewModel.PublicUri);
        sendIntent.SetType("text/plain");
        Intent shareIntent = Intent.CreateChooser(sendIntent, null);
        Activity.StartActivity(shareIntent);
    }

    public void CopyClicked(object sender, EventArgs args)
    {
        // The clip's label and its text are both the link.
        var clipboard = (ClipboardManager) this.Context.GetSystemService(Context.ClipboardService);
        var clip      = ClipData.NewPlainText(viewModel.PublicUri, viewModel.PublicUri);
        clipboard.PrimaryClip = clip;

        // The snackbar is anchored to the copy field, and its text and background colors are the
        // screen's text and background colors swapped.
        Snackbar snackbar = Snackbar.Make(copyFrameLayout, localizationService.Get("Views:Dialog:Copied:Message"), Snackbar.LengthShort);
        snackbar.SetTextColor(this.GetColor(Resource.Color.background));
        snackbar.SetBackgroundTint(this.GetColor(Resource.Color.text_primary));
        snackbar.Show();
    }

    #endregion


    ///////////////////
    // Class methods //
    ///////////////////

    #region class methods

    private async Task LoadPublishingStateAsync()
    {
        try
        {
            // The tenant is fetched first because every layout branch needs its highlight color.
            // If either call throws, the catch below shows an alert with a retry action.
            viewModel.Tenant = await vodService.GetTenantAsync();
            viewModel.PublicUri = await vodService.Watchlist.GetPublicUriAsync();

            // The layout is filled only after the first successful load. The flag is set before
            // posting, so a view built later is restored from the view model in OnCreateView.
            if (!viewModel.IsInitialized)
            {
                viewModel.IsInitialized = true;

                this.View?.Post(() =>
                {
                    // OnDestroyView sets loadingView to null, so a callback that arrives after the
                    // view is destroyed does nothing.
                    if (this.loadingView == null) return;

                    if (viewModel.PublicUri == null)
                    {
                        informationTextView!.Text = localizationService.Get("Views:ShareWatchlist:ShareInformationLabel");
                        publicUriTextInputEditText!.Text = null;
                        copyFrameLayout!.Visibility = ViewStates.Gone;
                        shareButton!.Visibility = ViewStates.Gone;
                        updatePublishingStateButton!.Text = localizationService.Get("Views:ShareWatchlist:CreateLinkButton");
                        updatePublishingStateButton!.SupportBackgroundTintList = viewModel.Tenant!.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
                    }
                    else
                    {
                        informationTextView!.Text = localizationService.Get("Views:ShareWatchlist:SharedInformationLabel");
                        publicUriTextInputEditText!.Text = viewModel.PublicUri;
                        copyFrameLayout!.Visibility = ViewStates.Visible;
                        shareButton!.Visibility = ViewStates.Visible;
                        updatePublishingStateButton!.Text = localizationService.Get("Views:ShareWatchlist:EndSharingButton");
                        updatePublishingStateButton!.SupportBackgroundTintList = this.GetColorStateList(Resource.Color.button_negative);
                    }

                    // The share button gets the tenant color in both states.
                    shareButton!.SupportBackgroundTintList = viewModel.Tenant!.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));

                    // Ends the initial loading state that OnResume started.
                    loadingView.SetIsLoading(false, animated: true);
                });
            }
        }
        catch (ServiceException e)
        {
            this.View?.Post(() =>
            {
                if (!this.IsResumed) return;

                // Tenant may still be null if its own call failed, which is why the color uses a
                // null-conditional. The retry action runs the whole load again.
                navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, e, async () => await LoadPublishingStateAsync());
            });
        }
    }

    /// <summary>
    /// Keeps the default dialog and only adds the full-screen window animation, because the style
    /// was already chosen in OnCreate.
    /// </summary>
    public override Dialog OnCreateDialog(Bundle? savedInstanceState)
    {
        var dialog = base.OnCreateDialog(savedInstanceState);

        if (IsFullscreen())
        {
            // The animation is a style resource id on the window attributes, so the same dialog
            // gets the full-screen animation only in full-screen mode.
            dialog.Window!.SetWindowAnimations(Resource.Style.FullscreenDialogAnimation);
        }

        return dialog;
    }

    #endregion


    ///////////////////////////
    // Android Fragment view //
    ///////////////////////////

    #region Android Fragment view initialization

    public override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // Dependency injection
        this.vodService          = this.GetService<VodService>();
        this.localizationService = this.GetService<LocalizationService>();
        this.navigationService   = this.GetService<NavigationService>();
        // OnCreateView and OnResume read the view model's IsInitialized flag to decide between
        // restoring and loading.
        this.viewModel           = this.GetViewModel<ShareWatchlistViewModel>();

        // Define style
        if (IsFullscreen())
        {
            // SetStyle has to run before the dialog is created, which is why it is called here
            // rather than in OnCreateDialog. StyleNoFrame drops the dialog frame for full-screen
            // mode.
            this.SetStyle(StyleNoFrame, Resource.Style.FullscreenDialog);
        }
        else
        {
            this.SetStyle(StyleNormal, Resource.Style.Dialog);
        }
    }

    public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        var rootView = inflater.Inflate(Resource.Layout.fragment_share_watchlist, container, false)!;

        this.loadingView = rootView.FindViewById<LoadingView>(Resource.Id.loading_view)!;
        // The main loader gets a 1.5 second indicator delay, while the toggle loader below gets no
        // delay and a small indicator.
        this.loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);

        this.toolbar = rootView.FindViewById<MaterialToolbar>(Resource.Id.toolbar)!;
        this.toolbar.Title = localizationService.Get("Views:ShareWatchlist:TabHeader");
        this.toolbar.NavigationClick += this.CloseClicked;

        this.coordinatorLayout            = rootView.FindViewById<CoordinatorLayout>(Resource.Id.coordinator_layout)!;
        this.informationTextView          = rootView.FindViewById<TextView>(Resource.Id.text_view_information)!;
        this.copyFrameLayout              = rootView.FindViewById<FrameLayout>(Resource.Id.frame_layout_copy)!;
        this.copyTargetView               = rootView.FindViewById<View>(Resource.Id.view_copy_target)!;
        this.copyTargetView.Click        += this.CopyClicked;
        this.publicUriTextInputLayout     = rootView.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_public_uri)!;
        this.publicUriTextInputEditText   = rootView.FindViewById<TextInputEditText>(Resource.Id.text_input_edit_text_public_uri)!;
        this.shareButton                  = rootView.FindViewById<MaterialButton>(Resource.Id.button_share)!;
        this.shareButton.Text             = this.localizationService.Get("Views:ShareWatchlist:ShareLinkButton");
        this.shareButton.Click           += this.ShareClicked;
        this.updatePublishingStateLoadingView        = rootView.FindViewById<LoadingView>(Resource.Id.loading_view_update_publishing_state)!;
        this.updatePublishingStateLoadingView.ProgressIndicatorDelay = TimeSpan.Zero;
        this.updatePublishingStateLoadingView.IsSmallProgressIndicator = true;
        // The toggle loader starts hidden, without animation.
        this.updatePublishingStateLoadingView.SetIsLoading(false, false);
        this.updatePublishingStateButton              = rootView.FindViewById<MaterialButton>(Resource.Id.button_update_publishing_state)!;
        this.updatePublishingStateButton.Click       += this.UpdatePublishingStateClicked;

        // When the view is rebuilt after a completed load, the layout is restored from the view
        // model at once instead of waiting for another load.
        if (viewModel.IsInitialized)
        {
            if (viewModel.PublicUri == null)
            {
                informationTextView!.Text = localizationService.Get("Views:ShareWatchlist:ShareInformationLabel");
                publicUriTextInputEditText!.Text = null;
                copyFrameLayout!.Visibility = ViewStates.Gone;
                shareButton!.Visibility = ViewStates.Gone;
                updatePublishingStateButton!.Text = localizationService.Get("Views:ShareWatchlist:CreateLinkButton");
                updatePublishingStateButton!.SupportBackgroundTintList = viewModel.Tenant!.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
            }
            else
            {
                informationTextView!.Text = localizationService.Get("Views:ShareWatchlist:SharedInformationLabel");
                publicUriTextInputEditText!.Text = viewModel.PublicUri;
                copyFrameLayout!.Visibility = ViewStates.Visible;
                shareButton!.Visibility = ViewStates.Visible;
                updatePublishingStateButton!.Text = localizationService.Get("Views:ShareWatchlist:EndSharingButton");
                updatePublishingStateButton!.SupportBackgroundTintList = this.GetColorStateList(Resource.Color.button_negative);
            }

            shareButton!.SupportBackgroundTintList = viewModel.Tenant!.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
        }

        // A floating dialog is capped at min(600 dp, 90% of the window width) by min(800 dp, 80%
        // of the window height), all in pixels. For a 1600 x 2560 px window where 600 dp is 1200
        // px and 800 dp is 1600 px, the dialog is 1200 x 1600 px. On a narrower window the 90%
        // term wins.
        if (!IsFullscreen())
        {
            double width;
            double height;

            // Unlike in IsFullscreen, these sizes stay in pixels because they go straight into the
            // layout parameters.
            if ((int) Build.VERSION.SdkInt >= (int) BuildVersionCodes.R)
            {
                width  = this.GetCurrentWindowBoundsWidth();
                height = this.GetCurrentWindowBoundsHeigh();
            }
            else
            {
                DisplayMetrics displayMetrics = new DisplayMetrics();

                this.GetDefaultDisplayMetrics(displayMetrics);

                width  = displayMetrics.WidthPixels;
                height = displayMetrics.HeightPixels;
            }

            int dialogWidth  = (int) Math.Min(Resources.DisplayMetrics.DpToPx(600), width * 0.9);
            int dialogHeight = (int) Math.Min(Resources.DisplayMetrics.DpToPx(800), height * 0.8);

            coordinatorLayout.LayoutParameters = new FrameLayout.LayoutParams(dialogWidth, dialogHeight);
        }
        else
        {
            // In full-screen mode the content fills the whole dialog.
            coordinatorLayout.LayoutParameters = new FrameLayout.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.MatchParent
            );
        }

        return rootView;
    }

    #endregion


    ////////////////////////////
    // Android Fragment state //
    ////////////////////////////

    #region Android Fragment state

    public override void OnDestroyView()
    {
        // Free up resources: Event handlers
        if (this.shareButton != null)
        {
            // Each handler is removed before its view wrapper is disposed, and each field is then
            // set to null. The posted callbacks test updatePublishingStateButton and loadingView
            // for null to detect this.
            this.shareButton.Click -= this.ShareClicked;
            this.shareButton.Dispose();
            this.shareButton = null;
        }
        if (this.updatePublishingStateButton != null)
        {
            this.updatePublishingStateButton.Click -= this.UpdatePublishingStateClicked;
            this.updatePublishingStateButton.Dispose();
            this.updatePublishingStateButton = null;
        }

        // Free up resources: Views
        if (this.updatePublishingStateLoadingView != null)
        {
            this.updatePublishingStateLoadingView.Dispose();
            this.updatePublishingStateLoadingView = null;
        }
        if (this.publicUriTextInputEditText != null)
        {
            this.publicUriTextInputEditText.Dispose();
            this.publicUriTextInputEditText = null;
        }
        if (this.publicUriTextInputLayout != null)
        {
            this.publicUriTextInputLayout.Dispose();
            this.publicUriTextInputLayout = null;
        }
        if (this.copyTargetView != null)
        {
            this.copyTargetView.Click -= this.CopyClicked;
            this.copyTargetView.Dispose();
            this.copyTargetView = null;
        }
        if (this.copyFrameLayout != null)
        {
            this.copyFrameLayout.Dispose();
            this.copyFrameLayout = null;
        }
        if (this.informationTextView != null)
        {
            this.informationTextView.Dispose();
            this.informationTextView = null;
        }
        if (this.loadingView != null)
        {
            this.loadingView.Dispose();
            this.loadingView = null;
        }
        if (this.coordinatorLayout != null)
        {
            this.coordinatorLayout.Dispose();
            this.coordinatorLayout = null;
        }
        if (this.toolbar != null)
        {
            this.toolbar.NavigationClick -= this.CloseClicked;
            this.toolbar.Dispose();
            this.toolbar = null;
        }

        base.OnDestroyView();

        // The navigation service is told to free view resources only after the base teardown has
        // run.
        this.navigationService.FreeViewResources();
    }

    public override void OnResume()
    {
        base.OnResume();

        // Statistics
        _ = Task.Run(async () => await vodService.Events.SendActivityAsync());

        // If the state is already loaded, the loader is hidden without animation and the
        // navigation service frees all view resources. Otherwise the load starts in the background
        // and the loader is shown at once.
        if (viewModel.IsInitialized)
        {
            this.navigationService.FreeAllViewResources();
            loadingView.SetIsLoading(false, animated: false);
        }
        else
        {
            _ = Task.Run(async () => await this.LoadPublishingStateAsync());
            loadingView.SetIsLoading(true, animated: false);
        }
    }

    #endregion
}
