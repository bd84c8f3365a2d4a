/*
 * Shows a contact form that loads tenant and contact details, lets the user pick a recipient and
 * enter a name, email address and message, and sends the form through the VOD service. All form
 * input and loaded data live in the view model, and OnCreateView rebuilds every widget from it, so
 * a re-created view shows the same state. The text and radio handlers copy widget values into
 * viewModel.ContactForm and, for the text fields, recompute whether submit is allowed. Loading and
 * sending run on background tasks, and their widget updates are posted back through View.Post with
 * a check that the view or fragment is still usable. OnDestroyView detaches the handlers, disposes
 * each widget and clears its field.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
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
using Google.Android.Material.AppBar;
using Google.Android.Material.Button;
using Google.Android.Material.RadioButton;
using Google.Android.Material.Snackbar;
using Google.Android.Material.TextField;

namespace PrileFen.App.Android.Common.Fragments.Profile;

public class ContactFragment : Fragment
{
    /// <summary>
    /// Resolved once in OnCreate and used by every later lifecycle method and background task.
    /// </summary>
    VodService vodService;
    LocalizationService localizationService;
    NavigationService navigationService;

    /// <summary>
    /// Widget fields are assigned in OnCreateView and set to null in OnDestroyView, so code running
    /// after a background await must not touch them unless it has checked that View still exists.
    /// </summary>
    MaterialToolbar toolbar;
    LoadingView loadingView;

    TextView informationTextView;

    LinearLayout recipientLinearLayout;
    TextView recipientHeaderTextView;
    MaterialRadioButton tenantRadioButton;
    MaterialRadioButton tenantGroupRadioButton;

    TextInputLayout nameTextInputLayout;
    TextInputEditText nameTextInputEditText;

    TextInputLayout emailAddressTextInputLayout;
    TextInputEditText emailAddressTextInputEditText;

    TextInputLayout messageTextInputLayout;
    TextInputEditText messageTextInputEditText;
    LoadingView submitLoadingView;
    MaterialButton submitButton;

    /// <summary>
    /// Holds the form being edited, the loaded tenant and contact, and IsInitialized, which records
    /// whether the first load has finished; OnCreateView reads all of these back.
    /// </summary>
    ContactViewModel viewModel;

    void CloseClicked(object sender, EventArgs e)
    {
        NavHostFragment.FindNavController(this).NavigateUp();
    }

    /// <summary>
    /// Both radio buttons share this handler, and it reads only the tenant-group button, so the
    /// stored value is correct whichever button fired. Submit enablement is not recomputed because
    /// CanSubmitContactForm does not look at the recipient.
    /// </summary>
    void RecipientChanged(object sender, EventArgs e)
    {
        viewModel.ContactForm.SendToTenantGroup = tenantGroupRadioButton.Checked;
    }

    /// <summary>
    /// TextChanged fires on each edit, including the programmatic clearing after a successful send,
    /// which writes the empty text into the fresh form.
    /// </summary>
    void NameChanged(object sender, EventArgs e)
    {
        viewModel.ContactForm.Name = nameTextInputEditText.Text;
        submitButton.Enabled = CanSubmitContactForm();
    }

    void EmailAddressChanged(object sender, EventArgs e)
    {
        viewModel.ContactForm.EmailAddress = emailAddressTextInputEditText.Text;

        // Only a non-empty invalid address gets an inline error, so an empty field is not flagged
        // while typing; it still keeps submit disabled through CanSubmitContactForm.
        if (!string.IsNullOrEmpty(viewModel.ContactForm.EmailAddress) && !ContactForm.IsEmailAddressValid(viewModel.ContactForm.EmailAddress))
        {
            emailAddressTextInputLayout.Error = localizationService.Get("Views:Dialog:EmailAddressInvalid:Message");
        }
        else
        {
            emailAddressTextInputLayout.Error = null;
        }

        submitButton.Enabled = CanSubmitContactForm();
    }

    void MessageChanged(object sender, EventArgs e)
    {
        viewModel.ContactForm.Message = messageTextInputEditText.Text;
        submitButton.Enabled = CanSubmitContactForm();
    }

    void SubmitClicked(object sender, EventArgs e)
    {
        // The button may still be tappable while its enabled state is out of date, so validity is
        // checked again here.
        if (!CanSubmitContactForm())
        {
            return;
        }

        // Inputs are locked because the object being sent is viewModel.ContactForm itself, which
        // the change handlers would otherwise keep editing during the send.
        tenantRadioButton.Enabled = false;
        tenantGroupRadioButton.Enabled = false;
        nameTextInputEditText.Enabled = false;
        emailAddressTextInputEditText.Enabled = false;
        messageTextInputEditText.Enabled = false;
        submitButton.Enabled = false;
        submitLoadingView.SetIsLoading(true, true);

        // The send runs off the UI thread; every widget update after it is posted back to the view
        // and skipped once the view is gone, because the view may have been
        // destroyed meanwhile.
        Task.Run(async () => await SubmitContactFormAsync());
    }

    /// <summary>
    /// Returns true only when name, email address and message are all non-blank and the address
    /// passes ContactForm.IsEmailAddressValid. For example, Name "  " fails at the first check, and
    /// Name "A" with EmailAddress "x" fails the validity check.
    /// </summary>
    bool CanSubmitContactForm()
    {
        if (string.IsNullOrWhiteSpace(viewModel.ContactForm.Name))
        {
            return false;
        }
        if (string.IsNullOrWhiteSpace(viewModel.ContactForm.EmailAddress))
        {
            return false;
        }
        if (!ContactForm.IsEmailAddressValid(viewModel.ContactForm.EmailAddress))
        {
            return false;
        }
        if (string.IsNullOrWhiteSpace(viewModel.ContactForm.Message))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// On success the form is replaced and the widgets are reset; on a ServiceException the entered
    /// values are kept and the inputs unlocked so the user can retry. Both outcomes also stop the
    /// submit spinner.
    /// </summary>
    async Task SubmitContactFormAsync()
    {
        try
        {
            await vodService.SubmitContactFormAsync(viewModel.ContactForm);

            // The new form is created before the post so that the reset below takes its recipient
            // default from it.
            viewModel.ContactForm = new ContactForm();

            // The post is skipped when there is no view; the cleared form is still in the view
            // model, so the next OnCreateView shows empty fields.
            View?.Post(() =>
            {
                if (View is null)
                {
                    return;
                }

                var snackbar = Snackbar.Make(submitButton, localizationService.Get("Views:Dialog:ContactFormSubmitted:Message"), Snackbar.LengthLong);
                snackbar.SetTextColor((int)((Fragment)this).GetColor(Resource.Color.text_primary_night));
                snackbar.SetBackgroundTint((int)((Fragment)this).GetColor(Resource.Color.text_positive));
                snackbar.Show();

                tenantRadioButton.Checked = !viewModel.ContactForm.SendToTenantGroup;
                tenantRadioButton.Enabled = true;
                tenantGroupRadioButton.Checked = viewModel.ContactForm.SendToTenantGroup;
                tenantGroupRadioButton.Enabled = true;
                // Setting Text to null raises the TextChanged handlers, which copy the empty
                // values into the new form and recompute enablement before the explicit disable
                // below.
                nameTextInputEditText.Text = null;
                nameTextInputEditText.Enabled = true;
                emailAddressTextInputEditText.Text = null;
                emailAddressTextInputEditText.Enabled = true;
                messageTextInputEditText.Text = null;
                messageTextInputEditText.Enabled = true;
                // Set after the text resets so the button stays disabled for the empty form
                // whatever the handlers computed.
                submitButton.Enabled = false;
                submitLoadingView.SetIsLoading(false, true);
            });
        }
        catch (ServiceException e)
        {
            View?.Post(() =>
            {
                if (View is null)
                {
                    return;
                }

                // The alert uses the tenant's highlight colour and has no dismiss callback, so the
                // user stays on the form.
                navigationService.ShowAlert(this, viewModel.Tenant.HighlightColor, e);

                tenantRadioButton.Enabled = true;
                tenantGroupRadioButton.Enabled = true;
                nameTextInputEditText.Enabled = true;
                emailAddressTextInputEditText.Enabled = true;
                messageTextInputEditText.Enabled = true;
                submitButton.Enabled = true;
                submitLoadingView.SetIsLoading(false, true);
            });
        }
    }

    /// <summary>
    /// Fetches the tenant and then the contact one after the other, and stores both before the
    /// post. The styling and visibility below are applied only on the first successful load; later
    /// calls only refresh the stored data.
    /// </summary>
    async Task LoadContactAsync()
    {
        try
        {
            viewModel.Tenant = await vodService.GetTenantAsync();
            viewModel.Contact = await vodService.GetContactAsync();

            if (!viewModel.IsInitialized)
            {
                // Set before the post so a second load started by a quick resume does not repeat
                // the styling; if the post is skipped because the view is gone,
                // the next OnCreateView applies it from the view model.
                viewModel.IsInitialized = true;

                View?.Post(() =>
                {
                    if (View is null)
                    {
                        return;
                    }

                    // Uses the same tenant colour styling as the restore path in OnCreateView, so
                    // the two blocks must stay in step.
                    submitButton.SupportBackgroundTintList = viewModel.Tenant.HighlightColor.ToDisabledColorStateList(((Fragment)this).GetColor(Resource.Color.button_background_disabled));

                    tenantRadioButton.ButtonTintList = viewModel.Tenant.HighlightColor.ToColorStateList();

                    tenantGroupRadioButton.ButtonTintList = viewModel.Tenant.HighlightColor.ToColorStateList();

                    informationTextView.Text = viewModel.Contact?.Information;

                    if (!string.IsNullOrWhiteSpace(viewModel.Contact!.Information))
                    {
                        informationTextView.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        informationTextView.Visibility = ViewStates.Gone;
                    }

                    // The recipient choice is shown only when the contact allows sending to the
                    // tenant group; otherwise the form keeps its SendToTenantGroup value.
                    if (viewModel.Contact.CanSendToTenantGroup)
                    {
                        recipientLinearLayout.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        recipientLinearLayout.Visibility = ViewStates.Gone;
                    }

                    tenantRadioButton.Text = viewModel.Tenant!.PrimaryDisplayName;
                    tenantGroupRadioButton.Text = viewModel.Contact.TenantGroupDisplayName;

                    // Hides the page-level loading view that OnResume showed before starting this
                    // load.
                    loadingView.SetIsLoading(false, true);
                });
            }
        }
        catch (ServiceException e)
        {
            View?.Post(() =>
            {
                // Checks IsResumed rather than View, so no alert is shown while the fragment is
                // paused or stopped.
                if (!IsResumed)
                {
                    return;
                }

                // The tenant may be null here if GetTenantAsync was the call that failed.
                // Dismissing this alert leaves the screen through OnAlertDismissed.
                navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, e, OnAlertDismissed);
            });
        }
    }

    /// <summary>
    /// Closes the screen after a load error, posted to the view and skipped unless the fragment is
    /// resumed.
    /// </summary>
    void OnAlertDismissed()
    {
        View?.Post(() =>
        {
            if (!IsResumed)
            {
                return;
            }

            NavHostFragment.FindNavController(this).NavigateUp();
        });
    }

    #region Lifecyle

    /// <summary>
    /// Runs before OnCreateView, which needs localizationService and viewModel to be set.
    /// </summary>
    public override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        vodService = this.GetService<VodService>();
        localizationService = this.GetService<LocalizationService>();
        navigationService = this.GetService<NavigationService>();
        viewModel = this.GetViewModel<ContactViewModel>();
    }

    public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        // The layout is not attached here; the fragment framework attaches the returned view.
        var view = inflater.Inflate(Resource.Layout.fragment_contact, container, false)!;

        toolbar = view.FindViewById<MaterialToolbar>(Resource.Id.toolbar)!;
        toolbar.Title = localizationService.Get("Views:Contact:TabHeader");
        toolbar.NavigationClick += CloseClicked;

        loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view)!;
        // The page loader waits 1.5 seconds before showing its indicator, so fast loads do not
        // flash it; the submit loader below uses no delay.
        loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);

        informationTextView = view.FindViewById<TextView>(Resource.Id.text_view_information)!;
        // Contact is null until the first load finishes, and in that case the information text and
        // the recipient section stay hidden.
        informationTextView.Text = viewModel.Contact?.Information;
        if (viewModel.Contact is not null && !string.IsNullOrWhiteSpace(viewModel.Contact.Information))
        {
            informationTextView.Visibility = ViewStates.Visible;
        }
        else
        {
            informationTextView.Visibility = ViewStates.Gone;
        }

        recipientLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_recipient)!;
        if (viewModel.Contact is not null && viewModel.Contact.CanSendToTenantGroup)
        {
            recipientLinearLayout.Visibility = ViewStates.Visible;
        }
        else
        {
            recipientLinearLayout.Visibility = ViewStates.Gone;
        }

        recipientHeaderTextView = view.FindViewById<TextView>(Resource.Id.text_view_recipient_header)!;
        recipientHeaderTextView.Text = localizationService.Get("Views:Contact:RecipientLabel");

        tenantRadioButton = view.FindViewById<MaterialRadioButton>(Resource.Id.radio_button_tenant)!;
        // Checked states are restored before the handlers are attached, so restoring does not
        // write back into the form.
        tenantRadioButton.Checked = !viewModel.ContactForm.SendToTenantGroup;
        tenantRadioButton.Enabled = true;
        tenantRadioButton.CheckedChange += RecipientChanged;

        tenantGroupRadioButton = view.FindViewById<MaterialRadioButton>(Resource.Id.radio_button_tenant_group)!;
        tenantGroupRadioButton.Text = viewModel.Contact?.TenantGroupDisplayName;
        tenantGroupRadioButton.Checked = viewModel.ContactForm.SendToTenantGroup;
        tenantGroupRadioButton.Enabled = true;
        tenantGroupRadioButton.CheckedChange += RecipientChanged;

        nameTextInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_name)!;
        nameTextInputLayout.Hint = localizationService.Get("Views:Contact:NameLabel");

        nameTextInputEditText = view.FindViewById<TextInputEditText>(Resource.Id.text_input_edit_text_name)!;
        // Text is restored before TextChanged is attached, so restoring does not call NameChanged;
        // the same order is used for the other two fields.
        nameTextInputEditText.Text = viewModel.ContactForm.Name;
        nameTextInputEditText.Enabled = true;
        nameTextInputEditText.TextChanged += NameChanged;

        emailAddressTextInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_email_address)!;
        emailAddressTextInputLayout.Hint = localizationService.Get("Views:Contact:EmailAddressLabel");

        emailAddressTextInputEditText = view.FindViewById<TextInputEditText>(Resource.Id.text_input_edit_text_email_address)!;
        emailAddressTextInputEditText.Text = viewModel.ContactForm.EmailAddress;
        emailAddressTextInputEditText.Enabled = true;
        emailAddressTextInputEditText.TextChanged += EmailAddressChanged;

        messageTextInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_message)!;
        messageTextInputLayout.Hint = localizationService.Get("Views:Contact:MessageLabel");

        messageTextInputEditText = view.FindViewById<TextInputEditText>(Resource.Id.text_input_edit_text_message)!;
        messageTextInputEditText.Text = viewModel.ContactForm.Message;
        messageTextInputEditText.Enabled = true;
        messageTextInputEditText.TextChanged += MessageChanged;

        submitLoadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view_submit)!;
        submitLoadingView.ProgressIndicatorDelay = TimeSpan.Zero;
        submitLoadingView.IsSmallProgressIndicator = true;
        submitLoadingView.SetIsLoading(false, false);

        submitButton = view.FindViewById<MaterialButton>(Resource.Id.button_submit)!;
        submitButton.Text = localizationService.Get("Views:Contact:SubmitButton");
        // Computed from the restored form, so a re-created view with a complete form starts with
        // submit enabled.
        submitButton.Enabled = CanSubmitContactForm();
        submitButton.Click += SubmitClicked;

        // When the first load has already finished, LoadContactAsync will not post its styling
        // again, so a re-created view applies it here instead.
        if (viewModel.IsInitialized)
        {
            submitButton.SupportBackgroundTintList = viewModel.Tenant!.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));

            tenantRadioButton.Text = viewModel.Tenant!.PrimaryDisplayName;
            tenantRadioButton.ButtonTintList = viewModel.Tenant.HighlightColor.ToColorStateList();

            tenantGroupRadioButton.ButtonTintList = viewModel.Tenant.HighlightColor.ToColorStateList();
        }

        return view;
    }

    /// <summary>
    /// Each widget's handlers are detached before it is disposed, and the field is cleared so the
    /// released view can be collected. A send or load still running finds View null and skips its
    /// widget updates.
    /// </summary>
    public override void OnDestroyView()
    {
        if (submitButton is not null)
        {
            submitButton.Click -= SubmitClicked;
            submitButton.Dispose();
            submitButton = null!;
        }

        if (submitLoadingView is not null)
        {
            submitLoadingView.Dispose();
            submitLoadingView = null!;
        }

        if (messageTextInputEditText is not null)
        {
            messageTextInputEditText.TextChanged -= MessageChanged;
            messageTextInputEditText.Dispose();
            messageTextInputEditText = null!;
        }

        if (messageTextInputLayout is not null)
        {
            messageTextInputLayout.Dispose();
            messageTextInputLayout = null!;
        }

        if (emailAddressTextInputEditText is not null)
        {
            emailAddressTextInputEditText.TextChanged -= EmailAddressChanged;
            emailAddressTextInputEditText.Dispose();
            emailAddressTextInputEditText = null!;
        }

        if (emailAddressTextInputLayout is not null)
        {
            emailAddressTextInputLayout.Dispose();
            emailAddressTextInputLayout = null!;
        }

        if (nameTextInputEditText is not null)
        {
            nameTextInputEditText.TextChanged -= NameChanged;
            nameTextInputEditText.Dispose();
            nameTextInputEditText = null!;
        }

        if (nameTextInputLayout is not null)
        {
            nameTextInputLayout.Dispose();
            nameTextInputLayout = null!;
        }

        if (tenantGroupRadioButton is not null)
        {
            tenantGroupRadioButton.CheckedChange -= RecipientChanged;
            tenantGroupRadioButton.Dispose();
            tenantGroupRadioButton = null!;
        }

        if (tenantRadioButton is not null)
        {
            tenantRadioButton.CheckedChange -= RecipientChanged;
            tenantRadioButton.Dispose();
            tenantRadioButton = null!;
        }

        if (recipientHeaderTextView is not null)
        {
            recipientHeaderTextView.Dispose();
            recipientHeaderTextView = null!;
        }

        if (recipientLinearLayout is not null)
        {
            recipientLinearLayout.Dispose();
            recipientLinearLayout = null!;
        }

        if (informationTextView is not null)
        {
            informationTextView.Dispose();
            informationTextView = null!;
        }

        if (loadingView is not null)
        {
            loadingView.Dispose();
            loadingView = null!;
        }

        if (toolbar is not null)
        {
            toolbar.NavigationClick -= CloseClicked;
            toolbar.Dispose();
            toolbar = null!;
        }

        // Called after the widgets have been released.
        base.OnDestroyView();
        navigationService.FreeViewResources();
    }

    public override void OnResume()
    {
        base.OnResume();

        // The activity report is started and not awaited, so it does not hold up the screen.
        Task.Run(async () => await vodService.Events.SendActivityAsync());

        // The soft keyboard is hidden on resume and on pause so it does not stay open from the
        // previous screen or move to the next one.
        var inputMethodManager = (Activity!.GetSystemService(Context.InputMethodService) as InputMethodManager)!;
        inputMethodManager.HideSoftInputFromWindow(View!.WindowToken, HideSoftInputFlags.None);

        // Once the data is loaded, no fetch is needed and the page loader is hidden. Otherwise the
        // loader is shown and a load is started, and a later resume before it finishes starts
        // another one.
        if (viewModel.IsInitialized)
        {
            navigationService.FreeAllViewResources();

            loadingView.SetIsLoading(false, false);
        }
        else
        {
            loadingView.SetIsLoading(true, false);

            Task.Run(async () => await LoadContactAsync());
        }
    }

    /// <summary>
    /// Hides the keyboard as the screen loses focus, matching OnResume.
    /// </summary>
    public override void OnPause()
    {
        base.OnPause();

        var inputMethodManager = (Activity!.GetSystemService(Context.InputMethodService) as InputMethodManager)!;
        inputMethodManager.HideSoftInputFromWindow(View!.WindowToken, HideSoftInputFlags.None);
    }

    #endregion
}
