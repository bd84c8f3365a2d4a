/*
 * Lets a user change their password. Three text fields feed a view model, and the save button is
 * enabled only while all three are filled and the new and confirmation values match. Saving, by
 * the button or the keyboard action, locks the form and sends the update on a background task. The
 * outcome is posted back to the view thread: success clears the form and shows a snackbar, and any
 * other result unlocks it and shows a dialog. On resume the tenant is fetched until the view model
 * is marked initialized; it colors the button and ends the full-screen loading state. Service
 * errors become alerts, and a failed tenant load offers a retry.
 */
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation.Fragment;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Profile;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Authentication;
using Google.Android.Material.AppBar;
using Google.Android.Material.Button;
using Google.Android.Material.Dialog;
using Google.Android.Material.Snackbar;
using Google.Android.Material.TextField;
using System;
using System.Threading.Tasks;

namespace PrileFen.App.Android.Common.Fragments.Profile
{
    /// <summary>
    /// The view fields are only valid between OnCreateView and OnDestroyView, which unsubscribes,
    /// disposes and nulls them.
    /// </summary>
    public class UpdatePasswordFragment : Fragment
    {
        VodService vodService;
        LocalizationService localizationService;
        NavigationService navigationService;
        MaterialToolbar toolbar;
        /// <summary>
        /// Full-screen loading overlay, shown until the first successful tenant load.
        /// </summary>
        LoadingView loadingView;
        TextView informationTextView;
        TextInputLayout oldPasswordTextInputLayout;
        TextInputEditText oldPasswordTextInputEditText;
        TextInputLayout newPasswordTextInputLayout;
        TextInputEditText newPasswordTextInputEditText;
        TextInputLayout confirmPasswordTextInputLayout;
        TextInputEditText confirmPasswordTextInputEditText;
        /// <summary>
        /// Small indicator beside the save button, shown while the update request runs.
        /// </summary>
        LoadingView updatePasswordLoadingView;
        MaterialButton updatePasswordButton;
        /// <summary>
        /// Holds the entered values, the tenant and the initialization flag, and is obtained in
        /// OnCreate. OnCreateView reads its values back into the fields when the view is rebuilt.
        /// </summary>
        UpdatePasswordViewModel viewModel;

        /// <summary>
        /// The toolbar's navigation button leaves the screen by navigating up the navigation graph.
        /// </summary>
        void CloseClicked(object sender, EventArgs e)
        {
            NavHostFragment.FindNavController(this).NavigateUp();
        }

        /// <summary>
        /// Each text handler copies its field into the view model before re-checking, so
        /// CanUpdatePassword always sees the latest text.
        /// </summary>
        void OldPasswordChanged(object sender, EventArgs e)
        {
            viewModel.PasswordUpdate.OldPassword = oldPasswordTextInputEditText.Text;
            updatePasswordButton.Enabled = CanUpdatePassword();
        }

        void NewPasswordChanged(object sender, EventArgs e)
        {
            viewModel.PasswordUpdate.NewPassword = newPasswordTextInputEditText.Text;
            updatePasswordButton.Enabled = CanUpdatePassword();
        }

        void ConfirmPasswordChanged(object sender, EventArgs e)
        {
            // The confirmation lives on the view model rather than on PasswordUpdate, so only the
            // old and new passwords are sent to the service.
            viewModel.ConfirmPassword = confirmPasswordTextInputEditText.Text;
            updatePasswordButton.Enabled = CanUpdatePassword();
        }

        /// <summary>
        /// Any keyboard action from the confirmation field hides the keyboard. Only Go or
        /// Unspecified also submits; other actions such as Next or Done do nothing more.
        /// </summary>
        void EditorActionExecuted(object sender, TextView.EditorActionEventArgs e)
        {
            (Activity.GetSystemService(Context.InputMethodService) as global::Android.Views.InputMethods.InputMethodManager).HideSoftInputFromWindow(View.WindowToken, 0);

            if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Go || e.ActionId == global::Android.Views.InputMethods.ImeAction.Unspecified)
            {
                UpdatePasswordClicked(sender, e);
            }
        }

        /// <summary>
        /// The keyboard path reaches this method regardless of the button's Enabled state, so
        /// validation is repeated here before anything is locked.
        /// </summary>
        void UpdatePasswordClicked(object sender, EventArgs e)
        {
            if (!CanUpdatePassword())
            {
                return;
            }

            // Locking the fields stops edits from changing the view model while the request is
            // reading it.
            oldPasswordTextInputEditText.Enabled = false;
            newPasswordTextInputEditText.Enabled = false;
            confirmPasswordTextInputEditText.Enabled = false;
            updatePasswordButton.Enabled = false;
            updatePasswordLoadingView.SetIsLoading(true, true);

            // The request runs off the UI thread. UpdatePasswordAsync posts every UI change back
            // through View.Post.
            Task.Run(async () => await UpdatePasswordAsync());
        }

        /// <summary>
        /// Whitespace-only entries count as empty. The match check is ordinal and case-sensitive:
        /// with old "a", new "Pass1" and confirmation "pass1", the first three checks pass and the
        /// result is false at the comparison.
        /// </summary>
        bool CanUpdatePassword()
        {
            if (string.IsNullOrWhiteSpace(viewModel.PasswordUpdate.OldPassword))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(viewModel.PasswordUpdate.NewPassword))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(viewModel.ConfirmPassword))
            {
                return false;
            }

            if (viewModel.PasswordUpdate.NewPassword != viewModel.ConfirmPassword)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends the update and applies the outcome on the view thread. Success and any other
        /// returned result take separate branches, and a ServiceException takes a third path.
        /// </summary>
        async Task UpdatePasswordAsync()
        {
            try
            {
                // Only Success is treated as success. Every other result falls to the
                // invalid-old-password branch.
                var result = await vodService.Authentication.UpdatePasswordAsync(viewModel.PasswordUpdate);

                // View is null once the view is destroyed, so the result is then dropped; the
                // View check also skips updates when the view is destroyed before the post runs.
                View?.Post(() =>
                {
                    if (View == null)
                    {
                        return;
                    }

                    if (result == PasswordUpdateResult.Success)
                    {
                        // Clearing the text fires the TextChanged handlers, which write the empty
                        // text back into the view model and re-check the button. The view model is
                        // reset just below anyway.
                        oldPasswordTextInputEditText.Text = null;
                        newPasswordTextInputEditText.Text = null;
                        confirmPasswordTextInputEditText.Text = null;

                        oldPasswordTextInputEditText.Enabled = true;
                        newPasswordTextInputEditText.Enabled = true;
                        confirmPasswordTextInputEditText.Enabled = true;
                        // The button stays disabled because all three fields are now empty.
                        updatePasswordButton.Enabled = false;
                        updatePasswordLoadingView.SetIsLoading(false, true);

                        // A fresh PasswordUpdate and a null confirmation keep the submitted
                        // passwords out of the view model after success.
                        viewModel.PasswordUpdate = new PasswordUpdate();
                        viewModel.ConfirmPassword = null;

                        // The confirmation snackbar is anchored to the save button and uses the
                        // positive-color background.
                        var snackbar = Snackbar.Make(updatePasswordButton, localizationService.Get("Views:Dialog:PasswordUpdated:Message"), Snackbar.LengthLong);
                        snackbar.SetTextColor((int)this.GetColor(Resource.Color.text_primary_night));
                        snackbar.SetBackgroundTint((int)this.GetColor(Resource.Color.text_positive));
                        snackbar.Show();
                    }
                    else
                    {
                        // For any non-success result the form is unlocked with the entered text
                        // kept, so the user can correct the old password and retry.
                        oldPasswordTextInputEditText.Enabled = true;
                        newPasswordTextInputEditText.Enabled = true;
                        confirmPasswordTextInputEditText.Enabled = true;
                        updatePasswordButton.Enabled = true;
                        updatePasswordLoadingView.SetIsLoading(false, true);

                        // The positive button's handler is empty; pressing it only dismisses the
                        // dialog.
                        var dialog = new MaterialAlertDialogBuilder(Activity)
                            .SetTitle(localizationService.Get("Views:Dialog:OldPasswordInvalid:Title"))
                            .SetMessage(localizationService.Get("Views:Dialog:OldPasswordInvalid:Message"))
                            .SetPositiveButton(localizationService.Get("Views:Dialog:OldPasswordInvalid:OkButton"), (s, e) =>
                            {
                            })
                            .Show();
                        // The button is tinted with the tenant highlight color, which depends on
                        // viewModel.Tenant having been set by LoadTenantAsync.
                        dialog.GetButton((int)DialogButtonType.Positive).SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
                    }
                });
            }
            catch (ServiceException e)
            {
                // The alert and the unlock are skipped unless the fragment is resumed, so the
                // alert only appears on a visible screen.
                View?.Post(() =>
                {
                    if (!IsResumed)
                    {
                        return;
                    }

                    navigationService.ShowAlert(this, viewModel.Tenant.HighlightColor, e);

                    oldPasswordTextInputEditText.Enabled = true;
                    newPasswordTextInputEditText.Enabled = true;
                    confirmPasswordTextInputEditText.Enabled = true;
                    updatePasswordButton.Enabled = true;
                    updatePasswordLoadingView.SetIsLoading(false, true);
                });
            }
        }

        /// <summary>
        /// Stores the tenant on every successful call, but runs the one-time UI setup only while
        /// IsInitialized is false.
        /// </summary>
        async Task LoadTenantAsync()
        {
            try
            {
                var tenant = await vodService.GetTenantAsync();

                viewModel.Tenant = tenant;

                if (!viewModel.IsInitialized)
                {
                    // The flag is set on the background thread before posting, so a later call
                    // will not post the setup again.
                    viewModel.IsInitialized = true;

                    View?.Post(() =>
                    {
                        if (!IsResumed)
                        {
                            return;
                        }

                        // The button background uses the tenant highlight when enabled and the
                        // disabled resource color otherwise.
                        updatePasswordButton.SupportBackgroundTintList = viewModel.Tenant.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));

                        loadingView.SetIsLoading(false, true);
                    });
                }
            }
            catch (ServiceException e)
            {
                View?.Post(() =>
                {
                    if (!IsResumed)
                    {
                        return;
                    }

                    // LoadTenantAsync is passed as the retry action for the alert. Tenant may
                    // still be null on a first load, hence the null-conditional.
                    navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, e, LoadTenantAsync);
                });
            }
        }

        /// <summary>
        /// Services and the view model are resolved here because OnCreateView uses them right away.
        /// </summary>
        public override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            vodService = this.GetService<VodService>();
            localizationService = this.GetService<LocalizationService>();
            navigationService = this.GetService<NavigationService>();
            viewModel = this.GetViewModel<UpdatePasswordViewModel>();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager attaches the returned view
            // itself.
            var view = inflater.Inflate(Resource.Layout.fragment_update_password, container, false);

            loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view)!;
            loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);

            toolbar = view.FindViewById<MaterialToolbar>(Resource.Id.toolbar)!;
            toolbar.Title = localizationService.Get("Views:UpdatePassword:TabHeader");
            toolbar.NavigationClick += CloseClicked;

            oldPasswordTextInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_old_password)!;
            oldPasswordTextInputLayout.Hint = localizationService.Get("Views:UpdatePassword:OldPasswordLabel");

            oldPasswordTextInputEditText = view.FindViewById<TextInputEditText>(Resource.Id.text_input_edit_text_old_password)!;
            // Text is restored before TextChanged is subscribed, so restoring does not run the
            // handler.
            oldPasswordTextInputEditText.Text = viewModel.PasswordUpdate.OldPassword;
            oldPasswordTextInputEditText.Enabled = true;
            oldPasswordTextInputEditText.TextChanged += OldPasswordChanged;

            newPasswordTextInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_new_password)!;
            newPasswordTextInputLayout.Hint = localizationService.Get("Views:UpdatePassword:NewPasswordLabel");

            newPasswordTextInputEditText = view.FindViewById<TextInputEditText>(Resource.Id.text_input_edit_text_new_password)!;
            newPasswordTextInputEditText.Text = viewModel.PasswordUpdate.NewPassword;
            newPasswordTextInputEditText.Enabled = true;
            newPasswordTextInputEditText.TextChanged += NewPasswordChanged;

            confirmPasswordTextInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_confirm_password)!;
            confirmPasswordTextInputLayout.Hint = localizationService.Get("Views:UpdatePassword:ConfirmPasswordLabel");

            confirmPasswordTextInputEditText = view.FindViewById<TextInputEditText>(Resource.Id.text_input_edit_text_confirm_password)!;
            confirmPasswordTextInputEditText.Text = viewModel.ConfirmPassword;
            confirmPasswordTextInputEditText.Enabled = true;
            confirmPasswordTextInputEditText.TextChanged += ConfirmPasswordChanged;
            confirmPasswordTextInputEditText.EditorAction += EditorActionExecuted;

            updatePasswordLoadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view_update_password)!;
            // Unlike the full-screen overlay, the save indicator has no delay and uses the small
            // progress style.
            updatePasswordLoadingView.ProgressIndicatorDelay = TimeSpan.Zero;
            updatePasswordLoadingView.IsSmallProgressIndicator = true;
            // Starts hidden without animation, since no request is running when the view is built.
            updatePasswordLoadingView.SetIsLoading(false, false);

            updatePasswordButton = view.FindViewById<MaterialButton>(Resource.Id.button_update_password)!;
            updatePasswordButton.Text = localizationService.Get("Views:UpdatePassword:SaveButton");
            // The initial enabled state follows the values restored from the view model.
            updatePasswordButton.Enabled = CanUpdatePassword();
            updatePasswordButton.Click += UpdatePasswordClicked;

            // When the view is rebuilt after initialization, OnResume skips LoadTenantAsync, so
            // the tenant tint is applied here instead.
            if (viewModel.IsInitialized)
            {
                updatePasswordButton.SupportBackgroundTintList = viewModel.Tenant.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
            }

            return view;
        }

        /// <summary>
        /// Handlers are detached before each view is disposed, and the field is nulled. Callbacks
        /// posted later check View or IsResumed before touching these fields.
        /// </summary>
        public override void OnDestroyView()
        {
            if (updatePasswordButton != null)
            {
                updatePasswordButton.Click -= UpdatePasswordClicked;
                updatePasswordButton.Dispose();
                updatePasswordButton = null;
            }

            if (updatePasswordLoadingView != null)
            {
                updatePasswordLoadingView.Dispose();
                updatePasswordLoadingView = null;
            }

            if (confirmPasswordTextInputEditText != null)
            {
                confirmPasswordTextInputEditText.EditorAction -= EditorActionExecuted;
                confirmPasswordTextInputEditText.TextChanged -= ConfirmPasswordChanged;
                confirmPasswordTextInputEditText.Dispose();
                confirmPasswordTextInputEditText = null;
            }

            if (confirmPasswordTextInputLayout != null)
            {
                confirmPasswordTextInputLayout.Dispose();
                confirmPasswordTextInputLayout = null;
            }

            if (newPasswordTextInputEditText != null)
            {
                newPasswordTextInputEditText.TextChanged -= NewPasswordChanged;
                newPasswordTextInputEditText.Dispose();
                newPasswordTextInputEditText = null;
            }

            if (newPasswordTextInputLayout != null)
            {
                newPasswordTextInputLayout.Dispose();
                newPasswordTextInputLayout = null;
            }

            if (oldPasswordTextInputEditText != null)
            {
                oldPasswordTextInputEditText.TextChanged -= OldPasswordChanged;
                oldPasswordTextInputEditText.Dispose();
                oldPasswordTextInputEditText = null;
            }

            if (oldPasswordTextInputLayout != null)
            {
                oldPasswordTextInputLayout.Dispose();
                oldPasswordTextInputLayout = null;
            }

            if (informationTextView != null)
            {
                informationTextView.Dispose();
                informationTextView = null;
            }

            if (toolbar != null)
            {
                toolbar.NavigationClick -= CloseClicked;
                toolbar.Dispose();
                toolbar = null;
            }

            if (loadingView != null)
            {
                loadingView.Dispose();
                loadingView = null;
            }

            base.OnDestroyView();

            // Runs after the base teardown, once every view reference held here has been released.
            navigationService.FreeViewResources();

        }
        public override void OnResume()
        {
            base.OnResume();

            // The activity event is sent on a background task and is not awaited.
            Task.Run(async () => await vodService.Events.SendActivityAsync());

            (Activity.GetSystemService(Context.InputMethodService) as global::Android.Views.InputMethods.InputMethodManager).HideSoftInputFromWindow(View.WindowToken, 0);

            // If the view model is already initialized, the overlay is hidden without animation.
            // Otherwise it is shown and the tenant is loaded, and LoadTenantAsync hides it on
            // success.
            if (viewModel.IsInitialized)
            {
                navigationService.FreeAllViewResources();

                loadingView.SetIsLoading(false, false);
            }
            else
            {
                loadingView.SetIsLoading(true, false);

                Task.Run(async () => await LoadTenantAsync());
            }
        }

        /// <summary>
        /// Hides the soft keyboard when the screen loses focus, so it does not stay open over the
        /// next screen.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();

            (Activity.GetSystemService(Context.InputMethodService) as global::Android.Views.InputMethods.InputMethodManager).HideSoftInputFromWindow(View.WindowToken, 0);
        }
    }
}
