/*
 * A fragment where the user types a code that the VOD authentication service checks to verify a
 * device. OnCreate resolves the services and the view model. OnCreateView inflates the layout and
 * wires the handlers. OnResume loads the tenant when the view model is not yet initialized. Each
 * keystroke copies the code into the view model and toggles the verify button. Verification and
 * tenant loading run on thread-pool tasks and come back to the UI thread through View.Post.
 * OnDestroyView unhooks and disposes the views and nulls their fields, so posted callbacks check
 * state before touching them.
 */
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using Google.Android.Material.AppBar;
using Google.Android.Material.Button;
using Google.Android.Material.Dialog;
using Google.Android.Material.Snackbar;
using Google.Android.Material.TextField;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Profile;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Authentication;
using System;
using System.Threading.Tasks;
using AndroidX.Navigation.Fragment;

namespace PrileFen.App.Android.Common.Fragments.Profile
{
    public class VerifyDeviceFragment : Fragment
    {
        private VodService vodService;
        private LocalizationService localizationService;
        private NavigationService navigationService;
        private MaterialToolbar toolbar;
        private LoadingView loadingView;
        private TextView informationTextView;
        private TextInputLayout userCodeTextInputLayout;
        private TextInputEditText userCodeTextInputEditText;
        /// <summary>
        /// This small indicator beside the verify button gets a zero ProgressIndicatorDelay, while
        /// the page-wide loadingView gets 1.5 seconds.
        /// </summary>
        private LoadingView verifyLoadingView;
        private MaterialButton verifyButton;
        /// <summary>
        /// Set once in OnCreate, so it outlives each view and keeps UserCode, Tenant and
        /// IsInitialized when the view is rebuilt.
        /// </summary>
        private VerifyDeviceViewModel viewModel;

        private void CloseClicked(object sender, EventArgs e)
        {
            NavHostFragment.FindNavController(this).NavigateUp();
        }

        /// <summary>
        /// Runs on every text change, so the button follows the trimmed content: "ab" enables it,
        /// while "" or "   " disables it.
        /// </summary>
        private void UserCodeChanged(object sender, EventArgs e)
        {
            this.viewModel.UserCode = this.userCodeTextInputEditText.Text;
            this.verifyButton.Enabled = this.CanVerifyDevice();
        }

        /// <summary>
        /// The keyboard is hidden for any editor action, but only Send or ImeNull goes on to submit
        /// the code.
        /// </summary>
        private void EditorActionExecuted(object sender, TextView.EditorActionEventArgs e)
        {
            var inputMethodManager = this.Activity.GetSystemService(global::Android.Content.Context.InputMethodService) as InputMethodManager;
            inputMethodManager.HideSoftInputFromWindow(this.View.WindowToken, HideSoftInputFlags.None);
            if (e.ActionId == ImeAction.Send || e.ActionId == ImeAction.ImeNull)
            {
                this.VerifyClicked(sender, e);
            }
        }

        /// <summary>
        /// The guard is repeated here because the editor action can reach this method whatever
        /// state the button is in.
        /// </summary>
        private void VerifyClicked(object sender, EventArgs e)
        {
            if (!this.CanVerifyDevice())
            {
                return;
            }
            // The field and the button stay disabled until VerifyDeviceAsync posts its result, so
            // a second request cannot start while one is running.
            this.userCodeTextInputEditText.Enabled = false;
            this.verifyButton.Enabled = false;
            this.verifyLoadingView.SetIsLoading(true, true);
            // The request runs off the UI thread. Every view change it makes goes back through
            // View.Post.
            Task.Run(async () =>
            {
                await this.VerifyDeviceAsync();
            });
        }

        private Boolean CanVerifyDevice()
        {
            return !String.IsNullOrWhiteSpace(this.viewModel.UserCode);
        }

        /// <summary>
        /// This runs on a thread-pool thread, so it touches no view directly. It reads the code
        /// from the view model, not from the EditText.
        /// </summary>
        private async Task VerifyDeviceAsync()
        {
            try
            {
                // Any result other than DeviceVerificationResult.Success takes the failure-dialog
                // branch below.
                var result = await this.vodService.Authentication.VerifyDeviceAsync(this.viewModel.UserCode);
                this.View?.Post(() =>
                {
                    // This skips the update once the view is torn down, because OnDestroyView
                    // disposes and nulls the fields used below.
                    if (this.verifyButton == null)
                    {
                        return;
                    }
                    // Clearing the text fires TextChanged. UserCodeChanged then updates the view
                    // model's code and the button state as well.
                    this.userCodeTextInputEditText.Text = null;
                    this.userCodeTextInputEditText.Enabled = true;
                    this.verifyButton.Enabled = false;
                    this.verifyLoadingView.SetIsLoading(false, true);
                    if (result == DeviceVerificationResult.Success)
                    {
                        // On success the stored code is also cleared, so a rebuilt view starts
                        // with an empty field.
                        this.viewModel.UserCode = null;
                        var snackbar = Snackbar.Make(this.verifyButton, this.localizationService.Get("Views:Dialog:DeviceVerified:Message"), Snackbar.LengthLong);
                        snackbar.SetTextColor((Int32)this.GetColor(PrileFen.App.Android.Common.Resource.Color.text_primary_night));
                        snackbar.SetBackgroundTint((Int32)this.GetColor(PrileFen.App.Android.Common.Resource.Color.text_positive));
                        snackbar.Show();
                    }
                    else
                    {
                        // The chain shows the dialog and then fetches its positive button, so this
                        // variable holds that button, not the dialog.
                        var dialog = new MaterialAlertDialogBuilder(this.Activity)
                            .SetTitle(this.localizationService.Get("Views:Dialog:DeviceVerificationFailed:Title"))
                            .SetMessage(this.localizationService.Get("Views:Dialog:DeviceVerificationFailed:Message"))
                            .SetPositiveButton(this.localizationService.Get("Views:Dialog:DeviceVerificationFailed:OkButton"), (s, e) => { })
                            .Show().GetButton((Int32)DialogButtonType.Positive);
                        // Colours the OK button text with the tenant's highlight colour, taken
                        // from the tenant stored by LoadTenantAsync.
                        dialog.SetTextColor(this.viewModel.Tenant.HighlightColor.ToColor());
                    }
                });
            }
            catch (ServiceException e)
            {
                this.View?.Post(() =>
                {
                    // The service error is only shown while the fragment is resumed. A paused
                    // fragment gets neither the alert nor the reset below.
                    if (!this.IsResumed)
                    {
                        return;
                    }
                    this.navigationService.ShowAlert(this, this.viewModel.Tenant.HighlightColor, e);
                    this.userCodeTextInputEditText.Text = null;
                    this.userCodeTextInputEditText.Enabled = true;
                    this.verifyButton.Enabled = false;
                    this.verifyLoadingView.SetIsLoading(false, true);
                });
            }
        }

        /// <summary>
        /// Runs before OnCreateView, which relies on localizationService and viewModel being set
        /// here.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.vodService = this.GetService<VodService>();
            this.localizationService = this.GetService<LocalizationService>();
            this.navigationService = this.GetService<NavigationService>();
            this.viewModel = this.GetViewModel<VerifyDeviceViewModel>();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment's container attaches the returned view
            // itself.
            var view = inflater.Inflate(Resource.Layout.fragment_verify_device, container, false);
            this.loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view);
            this.loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);

            this.toolbar = view.FindViewById<MaterialToolbar>(Resource.Id.toolbar);
            this.toolbar.Title = this.localizationService.Get("Views:VerifyDevice:TabHeader");
            this.toolbar.NavigationClick += this.CloseClicked;

            this.informationTextView = view.FindViewById<TextView>(Resource.Id.text_view_information);
            this.informationTextView.Text = this.localizationService.Get("Views:VerifyDevice:InformationLabel");

            this.userCodeTextInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_user_code);
            this.userCodeTextInputLayout.Hint = this.localizationService.Get("Views:VerifyDevice:UserCodePlaceholder");
            this.userCodeTextInputEditText = view.FindViewById<TextInputEditText>(Resource.Id.text_input_edit_text_user_code);
            // The saved code is assigned before TextChanged is subscribed, so UserCodeChanged does
            // not run during setup.
            this.userCodeTextInputEditText.Text = this.viewModel.UserCode;
            this.userCodeTextInputEditText.Enabled = true;
            this.userCodeTextInputEditText.TextChanged += this.UserCodeChanged;
            this.userCodeTextInputEditText.EditorAction += this.EditorActionExecuted;

            this.verifyLoadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view_verify);
            this.verifyLoadingView.ProgressIndicatorDelay = TimeSpan.Zero;
            this.verifyLoadingView.IsSmallProgressIndicator = true;
            this.verifyLoadingView.SetIsLoading(false, false);

            this.verifyButton = view.FindViewById<MaterialButton>(Resource.Id.button_verify);
            this.verifyButton.Text = this.localizationService.Get("Views:VerifyDevice:VerifyButton");
            // The starting state comes from the restored code, so a rebuilt view with a saved code
            // has the button enabled at once.
            this.verifyButton.Enabled = this.CanVerifyDevice();
            this.verifyButton.Click += this.VerifyClicked;
            // The tenant tint is applied here only if the tenant is already loaded. Otherwise the
            // posted callback in LoadTenantAsync applies it.
            if (this.viewModel.IsInitialized)
            {
                this.verifyButton.SupportBackgroundTintList = this.viewModel.Tenant.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
            }

            return view;
        }

        /// <summary>
        /// Handlers are removed before each Dispose, and every field is set to null. The null check
        /// on verifyButton in VerifyDeviceAsync's posted callback depends on that nulling.
        /// </summary>
        public override void OnDestroyView()
        {
            if (this.verifyButton != null)
            {
                this.verifyButton.Click -= this.VerifyClicked;
                this.verifyButton.Dispose();
                this.verifyButton = null;
            }
            if (this.verifyLoadingView != null)
            {
                this.verifyLoadingView.Dispose();
                this.verifyLoadingView = null;
            }
            if (this.userCodeTextInputEditText != null)
            {
                this.userCodeTextInputEditText.EditorAction -= this.EditorActionExecuted;
                this.userCodeTextInputEditText.TextChanged -= this.UserCodeChanged;
                this.userCodeTextInputEditText.Dispose();
                this.userCodeTextInputEditText = null;
            }
            if (this.userCodeTextInputLayout != null)
            {
                this.userCodeTextInputLayout.Dispose();
                this.userCodeTextInputLayout = null;
            }
            if (this.informationTextView != null)
            {
                this.informationTextView.Dispose();
                this.informationTextView = null;
            }
            if (this.toolbar != null)
            {
                this.toolbar.NavigationClick -= this.CloseClicked;
                this.toolbar.Dispose();
                this.toolbar = null;
            }
            if (this.loadingView != null)
            {
                this.loadingView.Dispose();
                this.loadingView = null;
            }
            base.OnDestroyView();
            this.navigationService.FreeViewResources();
        }

        /// <summary>
        /// Sends the activity event without awaiting it, then hides the keyboard, which OnPause
        /// also does.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            _ = Task.Run(async () =>
            {
                await this.vodService.Events.SendActivityAsync();
            });
            var inputMethodManager = this.Activity.GetSystemService(global::Android.Content.Context.InputMethodService) as InputMethodManager;
            inputMethodManager.HideSoftInputFromWindow(this.View.WindowToken, HideSoftInputFlags.None);
            // If the tenant is already loaded, the page loader is hidden straight away. Otherwise
            // it is shown and the tenant is loaded in the background.
            if (this.viewModel.IsInitialized)
            {
                this.navigationService.FreeAllViewResources();
                this.loadingView.SetIsLoading(false, false);
            }
            else
            {
                this.loadingView.SetIsLoading(true, false);
                Task.Run(async () =>
                {
                    await this.LoadTenantAsync();
                });
            }
        }

        public override void OnPause()
        {
            base.OnPause();
            var inputMethodManager = this.Activity.GetSystemService(global::Android.Content.Context.InputMethodService) as InputMethodManager;
            inputMethodManager.HideSoftInputFromWindow(this.View.WindowToken, HideSoftInputFlags.None);
        }

        /// <summary>
        /// Stores the tenant on every call. The one-time UI update is posted only on the call that
        /// first sets IsInitialized.
        /// </summary>
        private async Task LoadTenantAsync()
        {
            try
            {
                this.viewModel.Tenant = await this.vodService.GetTenantAsync();
                // IsInitialized is set on the background thread before the post. If the post is
                // then skipped because the fragment is not resumed, the next OnResume sees the
                // flag and hides the loader itself.
                if (!this.viewModel.IsInitialized)
                {
                    this.viewModel.IsInitialized = true;
                    this.View?.Post(() =>
                    {
                        if (!this.IsResumed)
                        {
                            return;
                        }
                        this.verifyButton.SupportBackgroundTintList = this.viewModel.Tenant.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
                        this.loadingView.SetIsLoading(false, true);
                    });
                }
            }
            catch (ServiceException e)
            {
                this.View?.Post(() =>
                {
                    if (!this.IsResumed)
                    {
                        return;
                    }
                    // Tenant may still be null when the first load fails, hence the
                    // null-conditional colour. LoadTenantAsync is passed to ShowAlert along with
                    // the error.
                    this.navigationService.ShowAlert(this, this.viewModel.Tenant?.HighlightColor, e, this.LoadTenantAsync);
                });
            }
        }
    }
}
