/*
 * Lets the user edit their profile name, country and correspondence language, then saves the
 * changes through the VOD authentication service. Edits go into viewModel.UserProfileUpdate, which
 * is copied from viewModel.UserProfile only on the first tenant load; the IsInitialized flag lets
 * a rebuilt view skip that copy and show the pending edits instead. Tenant loading and saving run
 * on Task.Run, and their UI changes come back through View.Post, which drops them unless the
 * fragment is resumed. Country selection happens on another screen and returns as a fragment
 * result keyed by InstanceId plus "-CountrySelected". The listener for that key is registered in
 * OnCreate and cleared in OnDestroy.
 */
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.ViewModels.Profile;
using PrileFen.App.Android.Common.Views;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation.Fragment;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.AppBar;
using Google.Android.Material.Snackbar;
using Google.Android.Material.TextField;
using PrileFen.App.Common.Services.Vod.Geography;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod.Authentication;
using PrileFen.App.Common.Services;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PrileFen.App.Android.Common.Fragments.Profile
{
    public class UpdateProfileFragment : Fragment, IFragmentResultListener
    {
        /// <summary>
        /// Resolved in OnCreate, so they are set before any view or background callback uses them.
        /// </summary>
        private VodService vodService = null!;
        private LocalizationService localizationService = null!;
        private NavigationService navigationService = null!;

        /// <summary>
        /// Assigned in OnCreateView and set back to null in OnDestroyView, so code that runs after
        /// a background task checks IsResumed before using them.
        /// </summary>
        private LoadingView? loadingView = null;
        private MaterialToolbar? toolbar = null;
        private TextView? informationTextView = null;
        private TextInputLayout? nameTextInputLayout = null;
        private TextInputEditText? nameTextInputEditText = null;
        private LinearLayout? countryLinearLayout = null;
        private TextView? countryHeaderTextView = null;
        private TextView? countryTextView = null;
        private LinearLayout? correspondenceLanguageLinearLayout = null;
        private TextView? correspondenceLanguageHeaderTextView = null;
        private RecyclerView? correspondenceLanguageRecyclerView = null;
        private RecyclerViewAdapter? correspondenceLanguageAdapter = null;
        private LoadingView? updateProfileLoadingView = null;
        private Google.Android.Material.Button.MaterialButton? updateProfileButton = null;

        /// <summary>
        /// Obtained in OnCreate from Arguments; it carries the original profile and its allowed
        /// options, the pending update, the tenant, the InstanceId used in result keys, and the
        /// IsInitialized flag.
        /// </summary>
        private UpdateProfileViewModel viewModel = null!;
        /// <summary>
        /// Set to true from a Save click until a posted callback restores the form after success or
        /// a ServiceException; while it is true, language rows bind disabled and their clicks are
        /// ignored.
        /// </summary>
        private bool isUpdating = false;

        private void CloseClicked(object? sender, EventArgs e)
        {
            NavHostFragment.FindNavController(this).NavigateUp();
        }

        /// <summary>
        /// Copies the text into the pending update on every keystroke and re-checks the save
        /// button, so a blank name disables Save straight away.
        /// </summary>
        private void NameChanged(object? sender, EventArgs e)
        {
            viewModel.UserProfileUpdate.Name = nameTextInputEditText!.Text;
            updateProfileButton!.Enabled = CanUpdateProfile();
        }

        private void CountryClicked(object? sender, EventArgs e)
        {
            Bundle bundle = new Bundle();
            // The selector screen gets this id so it can post its result under InstanceId plus
            // "-CountrySelected", the key OnFragmentResult accepts.
            bundle.SetValue("ListenerInstanceId", viewModel.InstanceId);
            bundle.SetValue("AvailableCountries", viewModel.UserProfile.AvailableCountries);
            NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_update_profile_to_select_country, bundle);
        }

        /// <summary>
        /// Runs once per created row; it reads viewModel.Tenant without a null check, so the tenant
        /// must already be loaded when rows are first built.
        /// </summary>
        private void InitializeCorrespondenceLanguage(RecyclerViewHolder viewHolder)
        {
            Google.Android.Material.RadioButton.MaterialRadioButton radioButton = viewHolder.RegisterView<Google.Android.Material.RadioButton.MaterialRadioButton>(Resource.Id.radio_button);
            radioButton.ButtonTintList = viewModel.Tenant.HighlightColor.ToColorStateList();
        }

        /// <summary>
        /// A row is checked when its IsoCode matches the pending language's code, not when the
        /// object is the same. Example: with options [en, nl] and a pending nl, position 1 binds
        /// checked and position 0 binds unchecked.
        /// </summary>
        private void BindCorrespondenceLanguage(RecyclerViewHolder viewHolder, int position)
        {
            CorrespondenceLanguage correspondenceLanguage = viewModel.UserProfile.AvailableCorrespondenceLanguages.ElementAt(position);
            Google.Android.Material.RadioButton.MaterialRadioButton radioButton = viewHolder.GetView<Google.Android.Material.RadioButton.MaterialRadioButton>(Resource.Id.radio_button);
            radioButton.Text = correspondenceLanguage.Name;
            radioButton.Checked = correspondenceLanguage.IsoCode == viewModel.UserProfileUpdate.CorrespondenceLanguage.IsoCode;
            radioButton.Enabled = !isUpdating;
        }

        /// <summary>
        /// Ignores taps during a save, then records the tapped language and refreshes the adapter
        /// with the full count. Every row then rebinds through BindCorrespondenceLanguage, and that
        /// rebind unchecks the previous choice.
        /// </summary>
        private void CorrespondenceLanguageClicked(RecyclerViewHolder viewHolder)
        {
            if (isUpdating)
            {
                return;
            }

            // BindingAdapterPosition maps the holder back to its index in
            // AvailableCorrespondenceLanguages, the same index BindCorrespondenceLanguage used.
            CorrespondenceLanguage correspondenceLanguage = viewModel.UserProfile.AvailableCorrespondenceLanguages.ElementAt(viewHolder.BindingAdapterPosition);
            viewModel.UserProfileUpdate.CorrespondenceLanguage = correspondenceLanguage;
            correspondenceLanguageAdapter!.NotifyChanged(viewModel.UserProfile.AvailableCorrespondenceLanguages.Count());
        }
        
        /// <summary>
        /// Locks every input before the save starts so the pending update can't change while it is
        /// being sent.
        /// </summary>
        private void UpdateProfileClicked(object? sender, EventArgs e)
        {
            if (!CanUpdateProfile())
            {
                return;
            }

            isUpdating = true;
            nameTextInputEditText!.Enabled = false;
            countryTextView!.Clickable = false;
            countryTextView!.Focusable = false;
            // Rebinds the language rows so they pick up isUpdating and show as disabled.
            correspondenceLanguageAdapter!.NotifyChanged(viewModel.UserProfile.AvailableCorrespondenceLanguages.Count());
            updateProfileButton!.Enabled = false;
            // This loader was given a zero delay in OnCreateView, so the small indicator on the
            // save area appears at once.
            updateProfileLoadingView!.SetIsLoading(true, true);

            _ = Task.Run(async () =>
            {
                await UpdateProfileAsync();
            });
        }

        /// <summary>
        /// The only rule is that a changeable name must not be blank. For example, "  " makes this
        /// false. When CanChangeName is false, the name field is hidden and Save is always allowed.
        /// </summary>
        private bool CanUpdateProfile()
        {
            if (viewModel.UserProfile.CanChangeName!.Value && string.IsNullOrWhiteSpace(viewModel.UserProfileUpdate.Name))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs on a pool thread. UI work is posted back to the view's thread and is skipped if the
        /// view is gone or the fragment is not resumed.
        /// </summary>
        private async Task UpdateProfileAsync()
        {
            try
            {
                await vodService.Authentication.UpdateUserProfileAsync(viewModel.UserProfileUpdate);
                // Raised before the UI callback and whether or not the fragment is resumed, so
                // listeners for "ProfileChanged" hear about a save even after the user has left
                // this screen.
                Activity!.SupportFragmentManager.SetFragmentResult("ProfileChanged", new Bundle());
                View?.Post(() =>
                {
                    if (!IsResumed)
                    {
                        return;
                    }

                    // Undoes the locking done in UpdateProfileClicked, step for step, including a
                    // rebind so the language rows are enabled again.
                    isUpdating = false;
                    nameTextInputEditText!.Enabled = true;
                    countryTextView!.Clickable = true;
                    countryTextView!.Focusable = true;
                    correspondenceLanguageAdapter!.NotifyChanged(viewModel.UserProfile.AvailableCorrespondenceLanguages.Count());
                    updateProfileButton!.Enabled = true;
                    updateProfileLoadingView!.SetIsLoading(false, true);

                    // Anchored on the save button, with positive-tinted colours and a localized
                    // message.
                    Snackbar snackbar = Snackbar.Make(updateProfileButton!, localizationService.Get("Views:Dialog:ProfileUpdated:Message"), Snackbar.LengthLong);
                    snackbar.SetTextColor((int)this.GetColor(Resource.Color.text_primary_night));
                    snackbar.SetBackgroundTint((int)this.GetColor(Resource.Color.text_positive));
                    snackbar.Show();
                });
            }
            catch (ServiceException e)
            {
                View?.Post(() =>
                {
                    if (!IsResumed)
                    {
                        return;
                    }

                    // Shows the service error as an alert in the tenant colour; the form is then
                    // unlocked so the user can edit and retry.
                    navigationService.ShowAlert(this, viewModel.Tenant.HighlightColor, e);
                    isUpdating = false;
                    nameTextInputEditText!.Enabled = true;
                    countryTextView!.Clickable = true;
                    countryTextView!.Focusable = true;
                    correspondenceLanguageAdapter!.NotifyChanged(viewModel.UserProfile.AvailableCorrespondenceLanguages.Count());
                    updateProfileButton!.Enabled = true;
                    updateProfileLoadingView!.SetIsLoading(false, true);
                });
            }
        }

        /// <summary>
        /// Loads the tenant needed for colours and, on first use only, seeds the pending update
        /// from the current profile. The view model keeps IsInitialized, so reloads after the view
        /// is rebuilt keep the user's edits.
        /// </summary>
        private async Task LoadTenantAsync()
        {
            try
            {
                viewModel.Tenant = await vodService.GetTenantAsync();
                if (!viewModel.IsInitialized)
                {
                    viewModel.UserProfileUpdate.Name = viewModel.UserProfile.Name;
                    viewModel.UserProfileUpdate.CorrespondenceLanguage = viewModel.UserProfile.CorrespondenceLanguage;
                    viewModel.UserProfileUpdate.Country = viewModel.UserProfile.Country;
                }

                if (!viewModel.IsInitialized)
                {
                    // Set before the post runs, so OnResume and OnCreateView treat the data as
                    // ready even if this callback is later skipped because the fragment is not
                    // resumed.
                    viewModel.IsInitialized = true;
                    View?.Post(() =>
                    {
                        if (!IsResumed)
                        {
                            return;
                        }

                        nameTextInputEditText!.Text = viewModel.UserProfileUpdate.Name;
                        // Until now the adapter reported zero rows; this gives it the real count,
                        // so the rows are built only once the tenant colour exists.
                        correspondenceLanguageAdapter!.NotifyChanged(viewModel.UserProfile.AvailableCorrespondenceLanguages.Count());
                        countryTextView!.Text = viewModel.UserProfileUpdate.Country?.Name;
                        // The button tint needs the tenant colour, so it is applied here on first
                        // load and in OnCreateView on later rebuilds.
                        updateProfileButton!.SupportBackgroundTintList = viewModel.Tenant.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
                        loadingView!.SetIsLoading(false, true);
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

                    // The tenant may still be null here, hence the null-conditional colour.
                    // LoadTenantAsync is passed so the alert can run the load again.
                    navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, e, LoadTenantAsync);
                });
            }
        }

        /// <summary>
        /// Gets the services and the view model, then listens for the country result. The fragment
        /// itself is both the lifecycle owner and the listener, and the InstanceId in the key keeps
        /// separate instances from receiving each other's results.
        /// </summary>
        public override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            vodService = this.GetService<VodService>();
            localizationService = this.GetService<LocalizationService>();
            navigationService = this.GetService<NavigationService>();
            viewModel = this.GetViewModel<UpdateProfileViewModel>(Arguments);
            // Cleared with the same key in OnDestroy.
            Activity!.SupportFragmentManager.SetFragmentResultListener(viewModel.InstanceId + "-CountrySelected", this, this);
        }

        public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            // A rebuilt view starts unlocked, since the posted callback that would have unlocked
            // the old view may have been skipped.
            isUpdating = false;
            View view = inflater.Inflate(Resource.Layout.fragment_update_profile, container, false)!;
            loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view)!;
            // The full-screen loader waits 1.5 seconds before showing its indicator, so quick
            // tenant loads show no indicator.
            loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);
            toolbar = view.FindViewById<MaterialToolbar>(Resource.Id.toolbar)!;
            toolbar.Title = localizationService.Get("Views:UpdateProfile:TabHeader");
            toolbar.NavigationClick += CloseClicked;
            nameTextInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_name)!;
            // The name field is shown only when CanChangeName is true.
            nameTextInputLayout.Visibility = viewModel.UserProfile.CanChangeName!.Value ? ViewStates.Visible : ViewStates.Gone;
            nameTextInputLayout.Hint = localizationService.Get("Views:UpdateProfile:NameLabel");
            nameTextInputEditText = view.FindViewById<TextInputEditText>(Resource.Id.text_input_edit_text_name)!;
            nameTextInputEditText.Text = viewModel.UserProfileUpdate.Name;
            nameTextInputEditText.Enabled = true;
            nameTextInputEditText.TextChanged += NameChanged;
            countryLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_country)!;
            // The country row shows only when there is a real choice; with exactly one available
            // country it is Gone.
            countryLinearLayout.Visibility = viewModel.UserProfile.AvailableCountries.Count() > 1 ? ViewStates.Visible : ViewStates.Gone;
            countryHeaderTextView = view.FindViewById<TextView>(Resource.Id.text_view_country_header)!;
            countryHeaderTextView.Text = localizationService.Get("Views:UpdateProfile:CountryLabel");
            countryTextView = view.FindViewById<TextView>(Resource.Id.text_view_country)!;
            countryTextView.Text = viewModel.UserProfileUpdate.Country?.Name;
            countryTextView.Clickable = true;
            countryTextView.Focusable = true;
            countryTextView.Click += CountryClicked;
            correspondenceLanguageLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_correspondence_language)!;
            // Same rule as for countries: a single language leaves nothing to choose, so the
            // section is hidden.
            correspondenceLanguageLinearLayout.Visibility = viewModel.UserProfile.AvailableCorrespondenceLanguages.Count() > 1 ? ViewStates.Visible : ViewStates.Gone;
            correspondenceLanguageHeaderTextView = view.FindViewById<TextView>(Resource.Id.text_view_correspondence_language_header)!;
            correspondenceLanguageHeaderTextView.Text = localizationService.Get("Views:UpdateProfile:CorrespondenceLanguageLabel");
            correspondenceLanguageRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view_correspondence_language)!;
            correspondenceLanguageRecyclerView.HasFixedSize = false;
            RecyclerLinearLayoutManager layoutManager = new RecyclerLinearLayoutManager(Activity!, LinearLayoutManager.Vertical)
            {
                ItemPrefetchEnabled = false
            };
            correspondenceLanguageRecyclerView.SetLayoutManager(layoutManager);
            // Rows are tinted with the tenant's colour, so they appear once the tenant is loaded;
            // LoadTenantAsync then tells the adapter the count.
            correspondenceLanguageAdapter = new RecyclerViewAdapter(viewModel.IsInitialized ? viewModel.UserProfile.AvailableCorrespondenceLanguages.Count() : 0)
            {
                ViewResourceProvider = (position) => Resource.Layout.view_radio,
                InitializationProvider = (viewHolder, viewResource) => InitializeCorrespondenceLanguage(viewHolder),
                BindingProvider = (viewHolder, position) => BindCorrespondenceLanguage(viewHolder, position),
                ClickedHandler = (viewHolder) => CorrespondenceLanguageClicked(viewHolder)
            };
            correspondenceLanguageRecyclerView.SetAdapter(correspondenceLanguageAdapter);
            // Without an item animator, the rebind of all rows on each tap and each lock change
            // shows no change animation.
            correspondenceLanguageRecyclerView.SetItemAnimator(null);
            updateProfileLoadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view_update_profile)!;
            updateProfileLoadingView.ProgressIndicatorDelay = TimeSpan.Zero;
            updateProfileLoadingView.IsSmallProgressIndicator = true;
            updateProfileLoadingView.SetIsLoading(false, false);
            updateProfileButton = view.FindViewById<Google.Android.Material.Button.MaterialButton>(Resource.Id.button_update_profile)!;
            updateProfileButton.Text = localizationService.Get("Views:UpdateProfile:SaveButton");
            // Follows the same rule as NameChanged, applied to whatever name the view model holds
            // when the view is built.
            updateProfileButton.Enabled = CanUpdateProfile();
            updateProfileButton.Click += UpdateProfileClicked;

            // Only when the tenant is already known; otherwise LoadTenantAsync's post applies the
            // tint.
            if (viewModel.IsInitialized)
            {
                updateProfileButton.SupportBackgroundTintList = viewModel.Tenant.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
            }
            return view;
        }

        /// <summary>
        /// Unhooks each event before disposing its view so no handler runs against a released
        /// wrapper, then clears the field so posted callbacks see null views.
        /// </summary>
        public override void OnDestroyView()
        {
            if (updateProfileButton != null)
            {
                updateProfileButton.Click -= UpdateProfileClicked;
                updateProfileButton.Dispose();
                updateProfileButton = null;
            }
            if (updateProfileLoadingView != null)
            {
                updateProfileLoadingView.Dispose();
                updateProfileLoadingView = null;
            }
            if (correspondenceLanguageRecyclerView != null)
            {
                // The layout manager and adapter are detached from the RecyclerView before it is
                // disposed; the adapter itself is disposed separately just below.
                correspondenceLanguageRecyclerView.GetLayoutManager()?.Dispose();
                correspondenceLanguageRecyclerView.SetLayoutManager(null);
                correspondenceLanguageRecyclerView.SetAdapter(null);
                correspondenceLanguageRecyclerView.Dispose();
                correspondenceLanguageRecyclerView = null;
            }
            if (correspondenceLanguageAdapter != null)
            {
                correspondenceLanguageAdapter.Dispose();
                correspondenceLanguageAdapter = null;
            }
            if (correspondenceLanguageHeaderTextView != null)
            {
                correspondenceLanguageHeaderTextView.Dispose();
                correspondenceLanguageHeaderTextView = null;
            }
            if (correspondenceLanguageLinearLayout != null)
            {
                correspondenceLanguageLinearLayout.Dispose();
                correspondenceLanguageLinearLayout = null;
            }
            if (countryTextView != null)
            {
                countryTextView.Click -= CountryClicked;
                countryTextView.Dispose();
                countryTextView = null;
            }
            if (countryHeaderTextView != null)
            {
                countryHeaderTextView.Dispose();
                countryHeaderTextView = null;
            }
            if (countryLinearLayout != null)
            {
                countryLinearLayout.Dispose();
                countryLinearLayout = null;
            }
            if (nameTextInputEditText != null)
            {
                nameTextInputEditText.TextChanged -= NameChanged;
                nameTextInputEditText.Dispose();
                nameTextInputEditText = null;
            }
            if (nameTextInputLayout != null)
            {
                nameTextInputLayout.Dispose();
                nameTextInputLayout = null;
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
            // Called after the base teardown, once every view reference held here has been
            // released.
            navigationService.FreeViewResources();
        }

        /// <summary>
        /// Reports activity, hides the keyboard, and either shows the ready form or starts the
        /// first tenant load.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            // Fire-and-forget; nothing here waits for the activity report or looks at its outcome.
            _ = Task.Run(async () =>
            {
                await vodService.Events.SendActivityAsync();
            });

            if (Activity!.GetSystemService(Context.InputMethodService) is InputMethodManager inputMethodManager)
            {
                inputMethodManager.HideSoftInputFromWindow(View?.WindowToken, HideSoftInputFlags.None);
            }

            // When initialized, the data is already in the view model, so the loader is cleared
            // straight away and FreeAllViewResources is called.
            if (viewModel.IsInitialized)
            {
                navigationService.FreeAllViewResources();
                loadingView!.SetIsLoading(false, false);
            }
            else
            {
                // The loader is shown first; LoadTenantAsync's post hides it when the data
                // arrives.
                loadingView!.SetIsLoading(true, false);

                _ = Task.Run(async () =>
                {
                    await LoadTenantAsync();
                });
            }
        }

        public override void OnPause()
        {
            base.OnPause();

            // Hides the keyboard as the screen goes to the background so it doesn't stay open over
            // the next screen.
            if (Activity!.GetSystemService(Context.InputMethodService) is InputMethodManager inputMethodManager)
            {
                inputMethodManager.HideSoftInputFromWindow(View?.WindowToken, HideSoftInputFlags.None);
            }
        }

        public override void OnDestroy()
        {
            // Removes the listener added in OnCreate; the key must match that one exactly.
            Activity!.SupportFragmentManager.ClearFragmentResultListener(viewModel.InstanceId + "-CountrySelected");
            base.OnDestroy();
        }

        public void OnFragmentResult(string requestKey, Bundle bundle)
        {
            // Results under any other key are ignored.
            if (requestKey == viewModel.InstanceId + "-CountrySelected")
            {
                // The selector sends only the country id; the matching Country object is looked up
                // in AvailableCountries.
                string? countryId = bundle.GetValue<string>("CountryId");
                // The choice is stored even without a view, so it survives until the view is
                // rebuilt. OnCreateView reads it back into the country text. An id missing from
                // AvailableCountries leaves Country null.
                viewModel.UserProfileUpdate.Country = viewModel.UserProfile.AvailableCountries.FirstOrDefault(c => c.Id == countryId);

                // The result arrives when this screen starts again, after its view was rebuilt
                // and before it resumes, so the text is set whenever the view exists.
                if (countryTextView == null)
                {
                    return;
                }

                countryTextView!.Text = viewModel.UserProfileUpdate.Country?.Name;
            }
        }
    }
}
