/*
 * Lets the user change the account's user name, which for one account kind is an email address.
 * Typing updates the view model's pending name and revalidates the save button, and saving
 * disables the controls, runs the service call on a background task and posts the outcome back to
 * the UI thread. On the first resume the tenant is loaded in the background, which seeds the field
 * with the current name, tints the button and hides the full-screen loader. The view model's
 * IsInitialized flag makes later resumes and recreated views skip that load, and a successful save
 * sets a "ProfileChanged" fragment result on the activity's fragment manager.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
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
using Google.Android.Material.TextField;

namespace PrileFen.App.Android.Common.Fragments.Profile
{
    public class UpdateUserNameFragment : Fragment
    {
        // services

        private VodService vodService = null!;
        private LocalizationService localizationService = null!;
        private NavigationService navigationService = null!;

        // views

        private LoadingView? loadingView;
        /// <summary>
        /// Like loadingView above, these widgets exist only from OnCreateView to OnDestroyView,
        /// which detaches their handlers, disposes them and sets them back to null.
        /// </summary>
        private MaterialToolbar? toolbar;
        private TextView? informationTextView;
        private TextInputLayout? userNameTextInputLayout;
        private TextInputEditText? userNameTextInputEditText;
        private LoadingView? updateUserNameLoadingView;
        private MaterialButton? updateUserNameButton;

        // data

        private UpdateUserNameViewModel viewModel = null!;

        // events

        private void CloseClicked(object? sender, EventArgs e)
        {
            // Leaves the screen by navigating up without saving the text in the field.
            NavHostFragment.FindNavController(this).NavigateUp();
        }

        /// <summary>
        /// Fires on each text change, including the text set after the tenant loads, so the pending
        /// name and the button state follow whatever the field shows.
        /// </summary>
        private void UserNameChanged(object? sender, EventArgs e)
        {
            this.viewModel.UserNameUpdate.NewUserName = this.userNameTextInputEditText!.Text;
            if (this.viewModel.UserProfile.Account.Local.UserNameKind == UserNameKind.EmailAddress)
            {
                // An empty field clears the error and only a nonempty invalid address shows it, so
                // "" shows no message, yet the button stays disabled through CanUpdateUserName.
                if (!string.IsNullOrEmpty(this.viewModel.UserNameUpdate.NewUserName) && !UserNameUpdate.IsEmailAddressValid(this.viewModel.UserNameUpdate.NewUserName))
                {
                    this.userNameTextInputLayout!.Error = this.localizationService.Get("Views:Dialog:EmailAddressInvalid:Message");
                }
                else
                {
                    this.userNameTextInputLayout!.Error = null;
                }
            }
            // The error text and the button state are decided separately: names of other kinds
            // never show an error, but whitespace-only input still disables the button.
            this.updateUserNameButton!.Enabled = this.CanUpdateUserName();
        }

        /// <summary>
        /// Handles the keyboard's action key: the keyboard is hidden for every action, but only Go
        /// or Unspecified goes on to submit, so any other action just closes the keyboard.
        /// </summary>
        private void EditorActionExecuted(object? sender, TextView.EditorActionEventArgs e)
        {
            var inputMethodManager = this.Activity!.GetSystemService(global::Android.Content.Context.InputMethodService) as global::Android.Views.InputMethods.InputMethodManager;
            inputMethodManager!.HideSoftInputFromWindow(this.View!.WindowToken, global::Android.Views.InputMethods.HideSoftInputFlags.None);
            if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Go || e.ActionId == global::Android.Views.InputMethods.ImeAction.Unspecified)
            {
                this.UpdateUserNameClicked(sender, e);
            }
        }

        private void UpdateUserNameClicked(object? sender, EventArgs e)
        {
            // The editor action reaches here without going through the button, so validity is
            // checked again before sending.
            if (!this.CanUpdateUserName())
            {
                return;
            }
            // Input and button stay disabled while the request is in flight so it cannot be sent
            // twice; only the callbacks posted from UpdateUserNameAsync enable them again.
            this.userNameTextInputEditText!.Enabled = false;
            this.updateUserNameButton!.Enabled = false;
            this.updateUserNameLoadingView!.SetIsLoading(true, animated: true);
            // The request runs on a pool thread and its task is not awaited here.
            Task.Run(async () => await this.UpdateUserNameAsync());
        }

        // task handling

        private bool CanUpdateUserName()
        {
            // Null, empty and whitespace-only names fail for every kind, so "   " returns false.
            if (string.IsNullOrWhiteSpace(this.viewModel.UserNameUpdate.NewUserName))
            {
                return false;
            }
            // Only email-kind names get a format check; other kinds pass with any non-blank text.
            if (this.viewModel.UserProfile.Account.Local.UserNameKind == UserNameKind.EmailAddress && !UserNameUpdate.IsEmailAddressValid(this.viewModel.UserNameUpdate.NewUserName))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The service call runs off the UI thread, and each widget change is posted through
        /// View.Post to run on the UI thread; if View is already null when the post would happen,
        /// no UI update runs at all.
        /// </summary>
        private async Task UpdateUserNameAsync()
        {
            try
            {
                var result = await this.vodService.Authentication.UpdateUserNameAsync(this.viewModel.UserNameUpdate);
                if (result == UserNameUpdateResult.Success)
                {
                    // Set before the UI post, so listeners hear of a successful change even when
                    // the view is already gone; the bundle is empty and only the key carries
                    // meaning.
                    this.Activity!.SupportFragmentManager.SetFragmentResult("ProfileChanged", new Bundle());
                }
                this.View?.Post(() =>
                {
                    // Skips the UI update only once the view or activity is gone; a result that
                    // arrives while paused or stopped is still shown and the controls re-enabled.
                    if (this.View is null || this.Activity is null)

                    {
                        return;
                    }

                    // Every result other than Success is reported as the name already being in
                    // use.
                    if (result == UserNameUpdateResult.Success)
                    {
                        this.userNameTextInputEditText!.Enabled = true;
                        this.updateUserNameButton!.Enabled = true;
                        this.updateUserNameLoadingView!.SetIsLoading(false, animated: true);
                        // The message key ends with the UserNameKind value, so each kind gets its
                        // own text, for example a key ending in ":EmailAddress".
                        var snackbar = Google.Android.Material.Snackbar.Snackbar.Make(this.updateUserNameButton!, this.localizationService.Get($"Views:Dialog:UserNameUpdated:Message:{this.viewModel.UserProfile.Account.Local.UserNameKind}"), Google.Android.Material.Snackbar.Snackbar.LengthLong);
                        snackbar.SetTextColor(this.GetColor(Resource.Color.text_primary_night));
                        snackbar.SetBackgroundTint(this.GetColor(Resource.Color.text_positive));
                        snackbar.Show();
                    }
                    else
                    {
                        this.userNameTextInputEditText!.Enabled = true;
                        this.updateUserNameButton!.Enabled = true;
                        this.updateUserNameLoadingView!.SetIsLoading(false, animated: true);
                        var alertDialog = new Google.Android.Material.Dialog.MaterialAlertDialogBuilder(this.Activity!)
                        .SetTitle(this.localizationService.Get($"Views:Dialog:UserNameAlreadyInUse:Title:{this.viewModel.UserProfile.Account.Local.UserNameKind}"))
                        .SetMessage(this.localizationService.Get($"Views:Dialog:UserNameAlreadyInUse:Message:{this.viewModel.UserProfile.Account.Local.UserNameKind}"))
                        .SetPositiveButton(this.localizationService.Get("Views:Dialog:UserNameAlreadyInUse:OkButton"), (s, e) => { })
                        .Show();
                        // The positive button exists only after Show has built the dialog, so it
                        // is tinted with the tenant highlight color afterwards.
                        alertDialog.GetButton((int)global::Android.Content.DialogButtonType.Positive)!.SetTextColor(this.viewModel.Tenant.HighlightColor.ToColor());
                    }
                });
            }
            catch (ServiceException e)
            {
                // This path requires the fragment to be resumed, a stricter check than the result
                // path's; when it is not resumed, neither the alert nor the control reset runs.
                this.View?.Post(() =>
                {
                    if (!this.IsResumed)
                    {
                        return;
                    }
                    // No retry action is passed here, unlike the tenant load, so the user must
                    // press save again.
                    this.navigationService.ShowAlert(this, this.viewModel.Tenant.HighlightColor, e);
                    this.userNameTextInputEditText!.Enabled = true;
                    this.updateUserNameButton!.Enabled = true;
                    this.updateUserNameLoadingView!.SetIsLoading(false, animated: true);
                });
            }
        }

        /// <summary>
        /// Can run more than once, since the error alert passes it back as a retry action, and each
        /// run copies the account's current name into the pending update.
        /// </summary>
        private async Task LoadTenantAsync()
        {
            try
            {
                this.viewModel.Tenant = await this.vodService.GetTenantAsync();
                this.viewModel.UserNameUpdate.NewUserName = this.viewModel.UserProfile.Account.Local.UserName;
                // IsInitialized is set before posting, so later resumes and recreated views treat
                // the tenant as loaded and skip this UI setup.
                if (!this.viewModel.IsInitialized)
                {
                    this.viewModel.IsInitialized = true;
                    this.View?.Post(() =>
                    {
                        // update ui state

                        if (!this.IsResumed)
                        {
                            return;
                        }
                        // Setting the text fires UserNameChanged, which recomputes the button
                        // state for the loaded name.
                        this.userNameTextInputEditText!.Text = this.viewModel.UserNameUpdate.NewUserName;
                        // Builds the button tint from the tenant highlight color and the disabled
                        // background color.
                        this.updateUserNameButton!.SupportBackgroundTintList = this.viewModel.Tenant.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
                        this.loadingView!.SetIsLoading(false, animated: true);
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
                    // Tenant can still be null when the first load fails, hence the
                    // null-conditional highlight color; LoadTenantAsync is passed so the alert can
                    // start the load again.
                    this.navigationService.ShowAlert(this, this.viewModel.Tenant?.HighlightColor, e, this.LoadTenantAsync);
                });
            }
        }

        // fragment

        public override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Services and the view model are resolved here because OnCreateView reads
            // localizationService and the view model's UserProfile, Tenant and IsInitialized.
            this.vodService = this.GetService<VodService>();
            this.localizationService = this.GetService<LocalizationService>();
            this.navigationService = this.GetService<NavigationService>();
            this.viewModel = this.GetViewModel<UpdateUserNameViewModel>(this.Arguments);
        }

        public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_update_user_name, container, false)!;

            this.loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view)!;
            // The full-screen loader waits 1.5 seconds before showing its indicator, while the
            // save loader below uses a zero delay.
            this.loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);

            this.toolbar = view.FindViewById<MaterialToolbar>(Resource.Id.toolbar)!;
            this.toolbar.Title = this.localizationService.Get($"Views:UpdateUserName:TabHeader:{this.viewModel.UserProfile.Account.Local.UserNameKind}");
            this.toolbar.NavigationClick += this.CloseClicked;

            this.informationTextView = view.FindViewById<TextView>(Resource.Id.text_view_information)!;
            this.informationTextView.Text = this.localizationService.Get("Views:UpdateUserName:UserNameConfirmationInformationLabel");
            // The confirmation information is shown only when the user name is an email address.
            if (this.viewModel.UserProfile.Account.Local.UserNameKind == UserNameKind.EmailAddress)
            {
                this.informationTextView.Visibility = ViewStates.Visible;
            }
            else
            {
                this.informationTextView.Visibility = ViewStates.Gone;
            }

            this.userNameTextInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_user_name)!;
            this.userNameTextInputLayout.Hint = this.localizationService.Get($"Views:UpdateUserName:NewUserNameLabel:{this.viewModel.UserProfile.Account.Local.UserNameKind}");
            this.userNameTextInputEditText = view.FindViewById<TextInputEditText>(Resource.Id.text_input_edit_text_user_name)!;
            // This text is set before TextChanged is attached, so UserNameChanged does not fire;
            // the button state is computed explicitly further down instead.
            this.userNameTextInputEditText.Text = this.viewModel.UserNameUpdate.NewUserName;
            this.userNameTextInputEditText.Enabled = true;
            this.userNameTextInputEditText.TextChanged += this.UserNameChanged;
            this.userNameTextInputEditText.EditorAction += this.EditorActionExecuted;

            this.updateUserNameLoadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view_update_user_name)!;
            this.updateUserNameLoadingView.ProgressIndicatorDelay = TimeSpan.Zero;
            this.updateUserNameLoadingView.IsSmallProgressIndicator = true;
            this.updateUserNameLoadingView.SetIsLoading(false, animated: false);
            this.updateUserNameButton = view.FindViewById<MaterialButton>(Resource.Id.button_update_user_name)!;
            this.updateUserNameButton.Text = this.localizationService.Get("Views:UpdateUserName:SaveButton");
            this.updateUserNameButton.Enabled = this.CanUpdateUserName();
            this.updateUserNameButton.Click += this.UpdateUserNameClicked;
            // On a view recreated after the tenant loaded, the tint posted by LoadTenantAsync does
            // not run again, so it is applied here.
            if (this.viewModel.IsInitialized)
            {
                this.updateUserNameButton.SupportBackgroundTintList = this.viewModel.Tenant.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
            }
            return view;
        }

        public override void OnDestroyView()
        {
            // Each handler is detached before its widget is disposed, so the disposed wrappers no
            // longer point at this fragment's methods.
            if (this.updateUserNameButton is not null)
            {
                this.updateUserNameButton.Click -= this.UpdateUserNameClicked;
                this.updateUserNameButton.Dispose();
                this.updateUserNameButton = null;
            }
            if (this.updateUserNameLoadingView is not null)
            {
                this.updateUserNameLoadingView.Dispose();
                this.updateUserNameLoadingView = null;
            }
            if (this.userNameTextInputEditText is not null)
            {
                this.userNameTextInputEditText.EditorAction -= this.EditorActionExecuted;
                this.userNameTextInputEditText.TextChanged -= this.UserNameChanged;
                this.userNameTextInputEditText.Dispose();
                this.userNameTextInputEditText = null;
            }
            if (this.userNameTextInputLayout is not null)
            {
                this.userNameTextInputLayout.Dispose();
                this.userNameTextInputLayout = null;
            }
            if (this.informationTextView is not null)
            {
                this.informationTextView.Dispose();
                this.informationTextView = null;
            }
            if (this.toolbar is not null)
            {
                this.toolbar.NavigationClick -= this.CloseClicked;
                this.toolbar.Dispose();
                this.toolbar = null;
            }
            if (this.loadingView is not null)
            {
                this.loadingView.Dispose();
                this.loadingView = null;
            }

            // The base call runs after every widget is released, and the services are asked to
            // free view resources after that.
            base.OnDestroyView();

            // give services the chance to free unused view resources
            this.navigationService.FreeViewResources();
        }

        // activity handling

        public override void OnResume()
        {
            base.OnResume();

            // An activity event is sent on each resume without waiting for it or observing its
            // result.
            _ = Task.Run(async () => await this.vodService.Events.SendActivityAsync());

            // The keyboard is hidden on each resume and again on pause, so it never stays open
            // across these transitions.
            var inputMethodManager = this.Activity!.GetSystemService(global::Android.Content.Context.InputMethodService) as global::Android.Views.InputMethods.InputMethodManager;
            inputMethodManager!.HideSoftInputFromWindow(this.View!.WindowToken, global::Android.Views.InputMethods.HideSoftInputFlags.None);

            // load tenant

            if (this.viewModel.IsInitialized)
            {
                // free memory that is not required

                this.navigationService.FreeAllViewResources();

                // The tenant is already loaded, so the loader is hidden at once without animation.
                this.loadingView!.SetIsLoading(false, animated: false);
            }
            else
            {
                // The loader is shown without animation while LoadTenantAsync runs off the UI
                // thread and posts its own UI updates when done.
                this.loadingView!.SetIsLoading(true, animated: false);

                _ = Task.Run(async () => await this.LoadTenantAsync());
            }
        }

        public override void OnPause()
        {
            base.OnPause();
            // Uses View without a null check, relying on the view still existing while the
            // fragment pauses.
            var inputMethodManager = this.Activity!.GetSystemService(global::Android.Content.Context.InputMethodService) as global::Android.Views.InputMethods.InputMethodManager;
            inputMethodManager!.HideSoftInputFromWindow(this.View!.WindowToken, global::Android.Views.InputMethods.HideSoftInputFlags.None);
        }
    }
}
