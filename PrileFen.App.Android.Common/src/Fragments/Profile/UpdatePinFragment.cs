/*
 * Lets a user set, change or remove the PIN and the starting age it applies from, then sends the
 * change through the VOD service. Saving a non-blank PIN, or tapping remove, first asks the user
 * to reauthenticate and navigates to sign-in with the view model's instance id; the sign-in result
 * arrives in OnFragmentResult under a key built from that id, and that result triggers the actual
 * update. Pending input, the loaded tenant and the IsInitialized and HasSignedIn flags live in the
 * view model, so they survive view recreation, while views are rebuilt in OnCreateView and
 * released in OnDestroyView. Service calls run on background tasks, and the view changes they
 * cause are posted back to the view and skipped once the view or fragment is gone.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation;
using AndroidX.Navigation.Fragment;
using Color = Android.Graphics.Color;
using Google.Android.Material.AppBar;
using Google.Android.Material.Button;
using Google.Android.Material.Dialog;
using Google.Android.Material.Snackbar;
using Google.Android.Material.TextField;
using SkiaSharp;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Authentication;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.ViewModels.Profile;
using TextView = Android.Widget.TextView;
using ViewGroup = Android.Views.ViewGroup;

namespace PrileFen.App.Android.Common.Fragments.Profile
{
    /// <summary>
    /// Implements IFragmentResultListener so the sign-in result for this instance is delivered to
    /// OnFragmentResult.
    /// </summary>
    public class UpdatePinFragment : Fragment, IFragmentResultListener
    {
        private VodService vodService;
        private LocalizationService localizationService;
        private NavigationService navigationService;

        private MaterialToolbar toolbar;
        private Views.LoadingView loadingView;

        private TextInputLayout pinTextInputLayout;
        private TextInputEditText pinTextInputEditText;

        private TextInputLayout pinStartingAgeTextInputLayout;
        private MaterialAutoCompleteTextView pinStartingAgeAutoCompleteTextView;

        private TextView informationTextView;

        private Views.LoadingView updatePinLoadingView;
        private MaterialButton updatePinButton;

        private Views.LoadingView removePinLoadingView;
        private MaterialButton removePinButton;

        /// <summary>
        /// Holds the pending PinUpdate, the tenant, the user profile and the flags; it outlives the
        /// views, so OnCreateView fills the fields from it.
        /// </summary>
        private UpdatePinViewModel viewModel;

        private void CloseClicked(object sender, EventArgs e)
        {
            NavHostFragment.FindNavController(this).NavigateUp();
        }

        private void PinChanged(object sender, EventArgs e)
        {
            // Each keystroke replaces the PinUpdate record with a copy, and save stays enabled
            // only while the text is non-blank.
            viewModel.PinUpdate = viewModel.PinUpdate with { NewPin = pinTextInputEditText.Text };

            updatePinButton.Enabled = CanUpdatePin();
        }

        private void PinStartingAgeSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // The list position equals the age, because the adapter lists ages 0 to
            // MaximumPinStartingAge in order; for example, position 4 stores age 4.
            viewModel.PinUpdate = viewModel.PinUpdate with { NewPinStartingAge = e.Position };
        }

        private void PinStartingAgeClicked(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Stores the same value as the selection handler, so either event updates the age.
            viewModel.PinUpdate = viewModel.PinUpdate with { NewPinStartingAge = e.Position };
        }

        private void EditorActionExecuted(object sender, TextView.EditorActionEventArgs e)
        {
            // Hide keyboard
            (Activity.GetSystemService(Context.InputMethodService) as InputMethodManager).HideSoftInputFromWindow(View.WindowToken, HideSoftInputFlags.None);

            // Only Go and ImeNull submit (ImeNull is what an Enter key press reports); any other
            // action just hides the keyboard.
            if (e.ActionId == ImeAction.Go || e.ActionId == ImeAction.ImeNull)
            {
                UpdatePinClicked(sender, e);
            }
        }

        private void UpdatePinClicked(object sender, EventArgs e)
        {
            // The keyboard path reaches this method without the button, so the enabled check is
            // repeated here.
            if (!CanUpdatePin())
            {
                return;
            }

            UpdatePin();
        }

        private void RemovePinClicked(object sender, EventArgs e)
        {
            // Removal is sent as an update with a null pin. UpdatePinAsync and the sign-in
            // handlers tell removal apart from an update by the empty NewPin. The field is
            // cleared first, as its change handler copies the (empty) text into NewPin.
            pinTextInputEditText.Text = null;
            viewModel.PinUpdate = viewModel.PinUpdate with { NewPin = null };

            // Keeps save from being pressed while removal is pending; the remove button stays
            // enabled until a sign-in result arrives.
            updatePinButton.Enabled = false;

            UpdatePin();
        }

        private bool CanUpdatePin()
        {
            // Whitespace-only input counts as empty, so "  " keeps save disabled; the length and
            // characters of the PIN are not checked here.
            if (String.IsNullOrWhiteSpace(viewModel.PinUpdate.NewPin))
            {
                return false;
            }

            return true;
        }

        private void UpdatePin()
        {
            // Nothing is sent from here; the dialog only leads to sign-in. Dismissing it leaves
            // PinUpdate and the fields as they were.
            new MaterialAlertDialogBuilder(Activity)
                .SetTitle(localizationService.Get("Views:Dialog:ReauthenticationNeededForPinUpdate:Title"))
                .SetMessage(localizationService.Get("Views:Dialog:ReauthenticationNeededForPinUpdate:Message"))
                .SetPositiveButton(localizationService.Get("Views:Dialog:ReauthenticationNeededForPinUpdate:OkButton"), (s, e) => View?.Post(() =>
                {
                    // Ignore late events after user navigated away
                    if (!IsResumed)
                    {
                        return;
                    }

                    // Reauthenticate to send PIN update
                    Bundle bundle = new Bundle();
                    // The same InstanceId forms the result key registered in OnCreate, which ties
                    // this instance's listener to the sign-in screen it opens.
                    bundle.SetValue("ListenerInstanceId", viewModel.InstanceId);
                    NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_update_pin_to_sign_in, bundle);
                }))
                .Show().GetButton((int)DialogButtonType.Positive).SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
        }

        /// <summary>
        /// Sends the pending PinUpdate, then resets the form on the UI thread after either success
        /// or a ServiceException. Callers disable the inputs and start the matching spinner before
        /// running this on a background task, and both branches undo that.
        /// </summary>
        private async Task UpdatePinAsync()
        {
            try
            {
                await vodService.Authentication.UpdatePinAsync(viewModel.PinUpdate);

                // Notify profile of the change
                Activity.SupportFragmentManager.SetFragmentResult("ProfileChanged", new Bundle());

                View?.Post(() =>
                {
                    // Ignore late events after user navigated away
                    if (View is null)
                    {
                        return;
                    }

                    // Reads the PinUpdate that was just sent, so it has to run before the reset
                    // below: a saved PIN shows the remove area, and a removal hides it.
                    removePinLoadingView.Visibility = !String.IsNullOrEmpty(viewModel.PinUpdate.NewPin) ? ViewStates.Visible : ViewStates.Gone;

                    // After a save the chosen age stays (age 12 stays 12); after a removal it
                    // reverts to viewModel.UserProfile.PinStartingAge, which this fragment never
                    // updates, or to 0 when that is null.
                    viewModel.PinUpdate = new PinUpdate { NewPinStartingAge = !String.IsNullOrEmpty(viewModel.PinUpdate.NewPin) ? viewModel.PinUpdate.NewPinStartingAge : (viewModel.UserProfile.PinStartingAge ?? 0) };

                    pinTextInputEditText.Text = null;
                    pinTextInputEditText.Enabled = true;

                    pinStartingAgeAutoCompleteTextView.Text = localizationService.GetStartingAge(viewModel.PinUpdate.NewPinStartingAge);
                    pinStartingAgeAutoCompleteTextView.Enabled = true;

                    updatePinButton.Enabled = false;
                    updatePinLoadingView.SetIsLoading(false, animated: true);

                    removePinButton.Enabled = true;
                    removePinLoadingView.SetIsLoading(false, animated: true);

                    // Show toast
                    var toast = Snackbar.Make(updatePinButton, localizationService.Get("Views:Dialog:PinUpdated:Message"), Snackbar.LengthLong);

                    toast.SetTextColor((int)this.GetColor(Resource.Color.text_primary_night));
                    toast.SetBackgroundTint((int)this.GetColor(Resource.Color.text_positive));
                    toast.Show();
                });
            }
            catch (ServiceException e)
            {
                View?.Post(() =>
                {
                    // Ignore late events after user navigated away
                    if (View is null)
                    {
                        return;
                    }

                    // No retry action is given, so after a failure the user has to enter the PIN
                    // and reauthenticate again.
                    navigationService.ShowAlert(this, viewModel.Tenant.HighlightColor, e);

                    // A failure discards the entered PIN and age and restores the profile's
                    // starting age; the remove area's visibility is left as it was.
                    viewModel.PinUpdate = new PinUpdate { NewPinStartingAge = (viewModel.UserProfile.PinStartingAge ?? 0) };

                    pinTextInputEditText.Text = null;
                    pinTextInputEditText.Enabled = true;

                    pinStartingAgeAutoCompleteTextView.Text = localizationService.GetStartingAge(viewModel.PinUpdate.NewPinStartingAge);
                    pinStartingAgeAutoCompleteTextView.Enabled = true;

                    updatePinButton.Enabled = false;
                    updatePinLoadingView.SetIsLoading(false, animated: true);

                    removePinButton.Enabled = true;
                    removePinLoadingView.SetIsLoading(false, animated: true);
                });
            }
        }

        /// <summary>
        /// Fetches the tenant on every call, but only a call that finds the view model
        /// uninitialized changes the UI. IsInitialized is set before posting, so OnResume and
        /// OnFragmentResult treat the state as restored from then on.
        /// </summary>
        private async Task LoadTenantAsync()
        {
            try
            {
                viewModel.Tenant = await vodService.GetTenantAsync();

                // View state already set from viewModel
                if (viewModel.IsInitialized)
                {
                    return;
                }

                viewModel.IsInitialized = true;

                View?.Post(() =>
                {
                    // Ignore late events after user navigated away
                    if (!IsResumed)
                    {
                        return;
                    }

                    ((AppCompatButton)updatePinButton).SupportBackgroundTintList = viewModel.Tenant.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
                    // Hides the full-screen loader that OnResume showed for the first load.
                    loadingView.SetIsLoading(false, animated: true);

                    // Launched from sign in fragment with success result
                    if (viewModel.HasSignedIn)
                    {
                        // Handles a sign-in result that arrived before initialization, when
                        // OnFragmentResult only set the flag; clearing it first keeps the update
                        // from being sent twice. The steps below mirror OnFragmentResult's
                        // initialized branch.
                        viewModel.HasSignedIn = false;

                        pinTextInputEditText.Enabled = false;

                        pinStartingAgeAutoCompleteTextView.Enabled = false;

                        updatePinButton.Enabled = false;
                        removePinButton.Enabled = false;

                        if (String.IsNullOrEmpty(viewModel.PinUpdate.NewPin))
                        {
                            removePinLoadingView.SetIsLoading(true, animated: false);
                        }
                        else
                        {
                            updatePinLoadingView.SetIsLoading(true, animated: false);
                        }

                        // Runs on the thread pool, which is why UpdatePinAsync posts its own view
                        // changes.
                        Task.Run(async () => await UpdatePinAsync());
                    }
                });
            }
            catch (ServiceException e)
            {
                View?.Post(() =>
                {
                    // Ignore late events after user navigated away
                    if (!IsResumed)
                    {
                        return;
                    }

                    // Tenant can still be null on this path, hence the null-conditional color;
                    // retry reruns the whole load.
                    navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, e, retryAction: async () => await LoadTenantAsync());
                });
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Resolve services per fragment for correct view resource disposal
            vodService = this.GetService<VodService>();
            localizationService = this.GetService<LocalizationService>();
            navigationService = this.GetService<NavigationService>();

            viewModel = this.GetViewModel<UpdatePinViewModel>(Arguments);
            // Only an uninitialized view model gets a fresh PinUpdate, seeded with the profile's
            // starting age (0 when unset), so restored input is not overwritten.
            if (!viewModel.IsInitialized)
            {
                viewModel.PinUpdate = new PinUpdate { NewPinStartingAge = (viewModel.UserProfile.PinStartingAge ?? 0) };
            }

            // Sign in result listeners
            Activity.SupportFragmentManager.SetFragmentResultListener($"{viewModel.InstanceId}-SignedIn", this, this);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var root = inflater.Inflate(Resource.Layout.fragment_update_pin, container, false);

            // Loading
            loadingView = root.FindViewById<Views.LoadingView>(Resource.Id.loading_view);
            loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5f);

            // Toolbar - don't set navigation icon color to prevent flashing on fragment navigation
            toolbar = root.FindViewById<MaterialToolbar>(Resource.Id.toolbar);
            toolbar.Title = localizationService.Get("Views:UpdatePin:TabHeader");
            toolbar.NavigationClick += CloseClicked;

            // PIN
            pinTextInputLayout = root.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_pin);
            pinTextInputLayout.Hint = localizationService.Get("Views:UpdatePin:NewPinLabel");

            pinTextInputEditText = root.FindViewById<TextInputEditText>(Resource.Id.text_input_edit_text_pin);
            // The text is restored before TextChanged is subscribed: PinChanged reads
            // updatePinButton, which is still null at this point.
            pinTextInputEditText.Text = viewModel.PinUpdate.NewPin;
            pinTextInputEditText.Enabled = true;
            pinTextInputEditText.TextChanged += PinChanged;
            pinTextInputEditText.EditorAction += EditorActionExecuted;

            // Starting age
            pinStartingAgeTextInputLayout = root.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_pin_starting_age);
            pinStartingAgeTextInputLayout.Hint = localizationService.Get("Views:UpdatePin:NewPinStartingAgeLabel");

            pinStartingAgeAutoCompleteTextView = root.FindViewById<MaterialAutoCompleteTextView>(Resource.Id.auto_complete_text_view_pin_starting_age);
            pinStartingAgeAutoCompleteTextView.Text = localizationService.GetStartingAge(viewModel.PinUpdate.NewPinStartingAge);
            pinStartingAgeAutoCompleteTextView.Enabled = true;
            pinStartingAgeAutoCompleteTextView.ItemSelected += PinStartingAgeSelected;
            pinStartingAgeAutoCompleteTextView.ItemClick += PinStartingAgeClicked;

            // Builds ages 0 through MaximumPinStartingAge inclusive, so a maximum of 18 gives 19
            // entries and a position equals its age. MaximumPinStartingAge must have a value.
            var suggestions = Enumerable.Range(0, viewModel.UserProfile.MaximumPinStartingAge.Value + 1).Select(x => (Java.Lang.Object)new Java.Lang.String(localizationService.GetStartingAge(x))).ToArray();
            pinStartingAgeAutoCompleteTextView.Adapter = new ArrayAdapter(Context, Resource.Layout.view_autocomplete_list_item, suggestions);

            // Information
            informationTextView = root.FindViewById<TextView>(Resource.Id.text_view_information);
            informationTextView.Text = localizationService.Get("Views:UpdatePin:InformationLabel");

            // Update PIN
            updatePinLoadingView = root.FindViewById<Views.LoadingView>(Resource.Id.loading_view_update_pin);
            updatePinLoadingView.ProgressIndicatorDelay = TimeSpan.Zero;
            updatePinLoadingView.IsSmallProgressIndicator = true;
            updatePinLoadingView.SetIsLoading(false, animated: false);

            updatePinButton = root.FindViewById<MaterialButton>(Resource.Id.button_update_pin);
            updatePinButton.Text = localizationService.Get("Views:UpdatePin:SaveButton");
            // True only when the restored NewPin is non-blank.
            updatePinButton.Enabled = CanUpdatePin();
            updatePinButton.Click += UpdatePinClicked;

            // Remove PIN
            removePinLoadingView = root.FindViewById<Views.LoadingView>(Resource.Id.loading_view_remove_pin);
            removePinLoadingView.ProgressIndicatorDelay = TimeSpan.Zero;
            removePinLoadingView.IsSmallProgressIndicator = true;
            removePinLoadingView.SetIsLoading(false, animated: false);

            // The remove area is shown only when the profile has a PIN set; UpdatePinAsync toggles
            // it after a successful save or removal.
            removePinLoadingView.Visibility = viewModel.UserProfile.IsPinSet.Value ? ViewStates.Visible : ViewStates.Gone;

            removePinButton = root.FindViewById<MaterialButton>(Resource.Id.button_remove_pin);
            removePinButton.Text = localizationService.Get("Views:UpdatePin:RemoveButton");
            removePinButton.Enabled = true;
            removePinButton.Click += RemovePinClicked;

            // Restore state
            if (viewModel.IsInitialized)
            {
                ((AppCompatButton)updatePinButton).SupportBackgroundTintList = viewModel.Tenant.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
            }

            return root;
        }

        /// <summary>
        /// Unsubscribes the handlers and disposes each view wrapper in the reverse order of
        /// creation, before base.OnDestroyView. The nulled fields are rebuilt by the next
        /// OnCreateView from the view model.
        /// </summary>
        public override void OnDestroyView()
        {
            // Detach views to avoid multiple listeners
            if (removePinButton != null)
            {
                removePinButton.Click -= RemovePinClicked;
                removePinButton.Dispose();
                removePinButton = null;
            }

            if (removePinLoadingView != null)
            {
                removePinLoadingView.Dispose();
                removePinLoadingView = null;
            }

            // Detach views to avoid multiple listeners
            if (updatePinButton != null)
            {
                updatePinButton.Click -= UpdatePinClicked;
                updatePinButton.Dispose();
                updatePinButton = null;
            }

            if (updatePinLoadingView != null)
            {
                updatePinLoadingView.Dispose();
                updatePinLoadingView = null;
            }

            if (informationTextView != null)
            {
                informationTextView.Dispose();
                informationTextView = null;
            }

            // Detach views to avoid multiple listeners
            if (pinStartingAgeAutoCompleteTextView != null)
            {
                pinStartingAgeAutoCompleteTextView.ItemSelected -= PinStartingAgeSelected;
                pinStartingAgeAutoCompleteTextView.ItemClick -= PinStartingAgeClicked;

                pinStartingAgeAutoCompleteTextView.Dispose();
                pinStartingAgeAutoCompleteTextView = null;
            }

            if (pinStartingAgeTextInputLayout != null)
            {
                pinStartingAgeTextInputLayout.Dispose();
                pinStartingAgeTextInputLayout = null;
            }

            // Detach views to avoid multiple listeners
            if (pinTextInputEditText != null)
            {
                pinTextInputEditText.EditorAction -= EditorActionExecuted;
                pinTextInputEditText.TextChanged -= PinChanged;
                pinTextInputEditText.Dispose();
                pinTextInputEditText = null;
            }

            if (pinTextInputLayout != null)
            {
                pinTextInputLayout.Dispose();
                pinTextInputLayout = null;
            }

            // Detach views to avoid multiple listeners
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

            // Base call after listener detaching to avoid unexpected event callback exceptions
            base.OnDestroyView();

            // Free all bitmaps as Android OutOfMemory exceptions are unhandled and can't be caught properly
            navigationService.FreeViewResources();
        }

        public override void OnResume()
        {
            base.OnResume();

            // Send activity event
            _ = Task.Run(async () => await vodService.Events.SendActivityAsync());

            // Hide keyboard
            (Activity.GetSystemService(Context.InputMethodService) as InputMethodManager).HideSoftInputFromWindow(View.WindowToken, HideSoftInputFlags.None);

            // View state set from viewModel
            if (viewModel.IsInitialized)
            {
                navigationService.FreeAllViewResources();
                loadingView.SetIsLoading(false, animated: false);
            }
            // Initial load
            else
            {
                loadingView.SetIsLoading(true, animated: false);

                // The loader stays visible until LoadTenantAsync's posted block hides it; on an
                // error it stays up behind the alert.
                Task.Run(async () => await LoadTenantAsync());
            }
        }

        public override void OnPause()
        {
            base.OnPause();

            // Hide keyboard
            (Activity.GetSystemService(Context.InputMethodService) as InputMethodManager).HideSoftInputFromWindow(View.WindowToken, HideSoftInputFlags.None);
        }

        public override void OnDestroy()
        {
            // Cleared here rather than in OnDestroyView, matching the registration in OnCreate, so
            // the listener survives view recreation and the trip to sign-in.
            Activity.SupportFragmentManager.ClearFragmentResultListener($"{viewModel.InstanceId}-SignedIn");

            base.OnDestroy();
        }

        /// <summary>
        /// The listener was registered with this fragment as lifecycle owner, so results are held
        /// until the fragment is started.
        /// </summary>
        public void OnFragmentResult(string requestKey, Bundle bundle)
        {
            if (requestKey == $"{viewModel.InstanceId}-SignedIn")
            {
                // Sign in result can arrive before OnResume and viewModel initialization
                viewModel.HasSignedIn = true;

                if (!viewModel.IsInitialized)
                {
                    return;
                }

                // Cleared so that a later LoadTenantAsync does not start a second update.
                viewModel.HasSignedIn = false;

                // The inputs and both buttons stay disabled until UpdatePinAsync's posted reset
                // enables them again, which blocks a second submission.
                pinTextInputEditText.Enabled = false;

                pinStartingAgeAutoCompleteTextView.Enabled = false;

                updatePinButton.Enabled = false;
                removePinButton.Enabled = false;

                // An empty NewPin means removal, so the spinner goes on the remove button;
                // otherwise it goes on save.
                if (String.IsNullOrEmpty(viewModel.PinUpdate.NewPin))
                {
                    removePinLoadingView.SetIsLoading(true, animated: false);
                }
                else
                {
                    updatePinLoadingView.SetIsLoading(true, animated: false);
                }

                Task.Run(async () => await UpdatePinAsync());
            }
        }
    }
}
