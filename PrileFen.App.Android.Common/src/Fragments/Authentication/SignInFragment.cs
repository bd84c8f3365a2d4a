/*
 * Runs a tenant sign-in screen in one of four modes: a user name and password form, a preview page
 * with information text, an embedded WebView, or a list of buttons that each navigate onward with
 * one method chosen. OnResume starts LoadSignInAsync on a background task, which fills the view
 * model and posts one UI update. Later resumes rebuild the same UI from the view model instead of
 * fetching again. Network calls run through Task.Run and report back through View.Post, and each
 * posted callback returns early unless the fragment is resumed. Success calls SignedIn, while
 * service failures go to NavigationService.ShowAlert with a retry callback.
 */
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation;
using AndroidX.Navigation.Fragment;
using AndroidX.RecyclerView.Widget;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Android.Common.WebKit;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Authentication;
using Google.Android.Material.AppBar;
using Google.Android.Material.Button;
using Google.Android.Material.Dialog;
using Google.Android.Material.TextField;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Navigation = AndroidX.Navigation.Navigation;

namespace PrileFen.App.Android.Common.Fragments.Authentication
{
    /// <summary>
    /// All screen state lives in the view model, so OnDestroyView can dispose every view and
    /// OnCreateView and OnResume can rebuild them. Between those calls the view fields are null.
    /// </summary>
    public class SignInFragment : Fragment
    {
        /// <summary>
        /// Services are resolved once in OnCreate. The vod service is called from background tasks,
        /// and the others are used from UI-thread callbacks.
        /// </summary>
        private VodService? vodService;

        private LocalizationService? localizationService;

        private ImagingService? imagingService;

        private NavigationService? navigationService;

        /// <summary>
        /// Holds each value that must outlive a view: tenant, tenant group, the single chosen
        /// method or the full list, typed credentials, IsInitialized and HasWebViewLoaded.
        /// </summary>
        private PrileFen.App.Android.Common.ViewModels.Authentication.SignInViewModel? viewModel;

        private MaterialToolbar? toolbar;

        private LoadingView? loadingView;

        private NestedScrollView? scrollView;

        private ImageView? logoImageView;

        private TextView? displayNameTextView;

        private RecyclerView? recyclerView;

        private RecyclerLinearLayoutManager? layoutManager;

        private RecyclerViewAdapter? adapter;

        private TextInputLayout? userNameTextInputLayout;

        private TextInputEditText? userNameTextInputEditText;

        private TextInputLayout? passwordTextInputLayout;

        private TextInputEditText? passwordTextInputEditText;

        private LoadingView? signInLoadingView;

        private MaterialButton? signInButton;

        private TextView? informationTextView;

        private WebView? webView;

        /// <summary>
        /// Works as a one-shot gate for UrlLoadedHandler. While it is not cancelled, each loaded
        /// URL is tested with CanSignIn, and the first match cancels it so later loads are ignored.
        /// OnResume, LoadSignInAsync and the sign-in failure path create a new source. It must be
        /// assigned before the WebView loads anything, because the handler reads it without a null
        /// check.
        /// </summary>
        private CancellationTokenSource? webViewNavigationCancelled;

        /// <summary>
        /// Passes loaded URLs to the handler set in OnCreateView. OnDestroyView detaches it from
        /// the WebView and disposes it.
        /// </summary>
        private Client? webViewClient;

        private void SignedIn()
        {
            // The result key is ListenerInstanceId followed by "-SignedIn", so an id of "abc" sets
            // an empty result under "abc-SignedIn" for whatever listener registered that key.
            Activity!.SupportFragmentManager.SetFragmentResult(viewModel!.ListenerInstanceId + "-SignedIn", new Bundle());

            // Pops back to the update-PIN destination if it is on the back stack, otherwise to the
            // profile destination. With inclusive false, the target destination itself stays on
            // the stack.
            if (NavHostFragment.FindNavController(this).PopBackStack(PrileFen.App.Android.Common.Resource.Id.fragment_update_pin, false))
            {
                return;
            }

            NavHostFragment.FindNavController(this).PopBackStack(PrileFen.App.Android.Common.Resource.Id.fragment_profile, false);
        }

        private void LoadLogoImageOrDisplayName()
        {
            // Any earlier image is unloaded first so a repeated call from OnResume does not stack
            // loads on the same view. The name stays hidden until it is known to be needed.
            imagingService!.UnloadImage(this, logoImageView!);

            displayNameTextView!.Visibility = ViewStates.Gone;

            // In night mode the tenant's light logo is chosen, and in any other mode the dark
            // logo. A null logo falls back to showing the display name text.
            var logo = (Resources!.Configuration!.UiMode & UiMode.NightMask) == UiMode.NightYes ? viewModel!.Tenant!.PrimaryLightLogo : viewModel!.Tenant!.PrimaryDarkLogo;

            if (logo is null)
            {
                displayNameTextView!.Text = viewModel!.Tenant!.PrimaryDisplayName;
                displayNameTextView!.Visibility = ViewStates.Visible;
            }
            else
            {
                // The logo is bounded to 300 by 100 density-independent pixels, converted to
                // pixels with this screen's display metrics before loading.
                var maxWidth = Resources!.DisplayMetrics!.DpToPx(300d);
                var maxHeight = Resources!.DisplayMetrics!.DpToPx(100d);

                imagingService!.LoadImage(logo!, maxWidth, maxHeight, this, logoImageView!, transition: true);
            }
        }

        private void InitializeItem(RecyclerViewHolder viewHolder)
        {
            // Each list item holds one button, registered once when the holder is created so
            // BindItem and UnbindItem can find it by id.
            viewHolder.RegisterView<MaterialButton>(PrileFen.App.Android.Common.Resource.Id.button);
        }

        private void BindItem(RecyclerViewHolder viewHolder, int position)
        {
            var signInButton = viewHolder.GetView<MaterialButton>(PrileFen.App.Android.Common.Resource.Id.button);

            // Removing the handler before adding it keeps exactly one SignInSelected subscription
            // when a recycled holder is bound again.
            signInButton.Click -= SignInSelected;
            signInButton.Click += SignInSelected;

            // Items are all browserless methods followed by all browser-based ones. With two
            // browserless methods and one browser-based method, positions 0 and 1 show browserless
            // names and position 2 the browser-based one. SignInSelected rebuilds this same order,
            // so the two must change together.
            var items = viewModel!.SignIn!.Browserless.Select(b => b.DisplayName).Concat(viewModel!.SignIn!.BrowserBased.Select(b => b.DisplayName)).ToList();
            signInButton.Text = items.ElementAt(position);

            // The tenant group's highlight color wins when a group was loaded, otherwise the
            // tenant's color is used. The disabled state takes the button_background_disabled
            // color. The same choice is repeated wherever a button or dialog is tinted.
            if (viewModel!.TenantGroup is not null)
            {
                signInButton!.SupportBackgroundTintList = viewModel!.TenantGroup!.HighlightColor!.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
            }
            else
            {
                signInButton!.SupportBackgroundTintList = viewModel!.Tenant!.HighlightColor!.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
            }
        }

        private void UnbindItem(RecyclerViewHolder viewHolder)
        {
            // Detaching on unbind stops a recycled or released button from calling into this
            // fragment.
            viewHolder.GetView<MaterialButton>(PrileFen.App.Android.Common.Resource.Id.button).Click -= SignInSelected;
        }

        private void SignInSelected(object? sender, EventArgs e)
        {
            // Climbs from the clicked button until it reaches the view whose parent is the
            // RecyclerView, the item root that GetChildViewHolder accepts. If the top of the
            // hierarchy comes first, the loop ends without navigating.
            for (var parent = (sender as MaterialButton)!.Parent; parent!.Parent is not null; parent = parent.Parent)
            {
                if (parent!.Parent is RecyclerView)
                {
                    var viewHolder = recyclerView!.GetChildViewHolder(parent as View);
                    // BindingAdapterPosition indexes the same browserless-then-browser-based
                    // sequence that BindItem used. With two browserless methods, position 2
                    // selects the first browser-based method.
                    var signIn = viewModel!.SignIn!.Browserless.Select(b => b as object).Concat(viewModel!.SignIn!.BrowserBased).Select(b => b as object).ToList().ElementAt(viewHolder!.BindingAdapterPosition);

                    var bundle = new Bundle();

                    // The listener id and tenant are passed on, so the next screen's SignedIn
                    // reports to the same listener and LoadSignInAsync there skips fetching the
                    // tenant.
                    bundle.SetValue("ListenerInstanceId", viewModel!.ListenerInstanceId);
                    bundle.SetValue("Tenant", viewModel!.Tenant);

                    if (signIn is BrowserlessSignIn browserlessSignIn)
                    {
                        bundle.SetValue("BrowserlessSignIn", browserlessSignIn);
                    }

                    // A browser-based method with blank Information goes under BrowserBasedSignIn
                    // and opens straight in the WebView. One with text goes under
                    // BrowserBasedSignInPreview, so the text and a sign-in button are shown first.
                    if (signIn is BrowserBasedSignIn browserBasedSignIn)
                    {
                        if (String.IsNullOrWhiteSpace(browserBasedSignIn.Information))
                        {
                            bundle.SetValue("BrowserBasedSignIn", browserBasedSignIn);
                        }
                        else
                        {
                            bundle.SetValue("BrowserBasedSignInPreview", browserBasedSignIn);
                        }
                    }

                    // The bundle carries exactly one method, which makes LoadSignInAsync on the
                    // receiving screen skip the sign-in list request.
                    NavHostFragment.FindNavController(this).TryNavigate(PrileFen.App.Android.Common.Resource.Id.action_sign_in_to_sign_in, bundle);

                    break;
                }
            }
        }

        private void EditorActionExecuted(object? sender, TextView.EditorActionEventArgs e)
        {
            (Activity!.GetSystemService(Context.InputMethodService) as global::Android.Views.InputMethods.InputMethodManager)!.HideSoftInputFromWindow(View!.WindowToken, 0);

            if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Go || e.ActionId == global::Android.Views.InputMethods.ImeAction.Unspecified)
            {
                SignInClicked(sender, e);
            }
        }

        private void UserNameTextChanged(object? sender, EventArgs e)
        {
            // Saving the text lets OnCreateView restore it after the view is recreated, and gives
            // BrowserlessSignInAsync its credentials.
            viewModel!.UserName = userNameTextInputEditText!.Text;

            // The user name needs a non-whitespace character, while the password only needs to be
            // non-empty. So " " passes as a password but blocks the user name.
            signInButton!.Enabled = !String.IsNullOrWhiteSpace(userNameTextInputEditText!.Text) && !String.IsNullOrEmpty(passwordTextInputEditText!.Text);
        }

        private void PasswordTextChanged(object? sender, EventArgs e)
        {
            viewModel!.Password = passwordTextInputEditText!.Text;

            signInButton!.Enabled = !String.IsNullOrWhiteSpace(userNameTextInputEditText!.Text) && !String.IsNullOrEmpty(passwordTextInputEditText!.Text);
        }

        private void CloseClicked(object? sender, EventArgs e)
        {
            // With an earlier entry in this controller's back stack, it navigates up locally.
            // Otherwise this is that controller's first destination, so the root navigation host
            // navigates up instead. OnCreateView picks the back or close icon with the same test.
            if (NavHostFragment.FindNavController(this).PreviousBackStackEntry is not null)
            {
                NavHostFragment.FindNavController(this).NavigateUp();
            }
            else
            {
                Navigation.FindNavController(Activity!, PrileFen.App.Android.Common.Resource.Id.nav_host_fragment_root).NavigateUp();
            }
        }

        private void SignInClicked(object? sender, EventArgs e)
        {
            if (viewModel!.BrowserlessSignIn is not null)
            {
                // The credential check is repeated here because the keyboard's Go action calls
                // this method even while the button is disabled.
                if (String.IsNullOrWhiteSpace(userNameTextInputEditText!.Text) || String.IsNullOrEmpty(passwordTextInputEditText!.Text))
                {
                    return;
                }

                // The form stays disabled while the request runs. A failure dialog or a terms
                // decline enables it again, while on success the screen is left.
                userNameTextInputEditText!.Enabled = false;
                passwordTextInputEditText!.Enabled = false;
                signInButton!.Enabled = false;
                signInLoadingView!.SetIsLoading(true, true);

                // The call runs in the background without being awaited; its outcome reaches the
                // UI only through View.Post.
                Task.Run(async () => await BrowserlessSignInAsync());
            }
            else if (viewModel!.BrowserBasedSignInPreview is not null)
            {
                // The preview hands its method on as BrowserBasedSignIn, so the next screen opens
                // directly in the WebView. With neither slot set, the click does nothing.
                var bundle = new Bundle();

                bundle.SetValue("ListenerInstanceId", viewModel!.ListenerInstanceId);
                bundle.SetValue("Tenant", viewModel!.Tenant);
                bundle.SetValue("BrowserBasedSignIn", viewModel!.BrowserBasedSignInPreview);

                NavHostFragment.FindNavController(this).TryNavigate(PrileFen.App.Android.Common.Resource.Id.action_sign_in_to_sign_in, bundle);
            }
        }

        private async Task BrowserlessSignInAsync()
        {
            try
            {
                // Sends the stored user name and password with the selected browserless method and
                // maps the returned BrowserlessSignInResult onto the UI.
                var result = await vodService!.Authentication.SignInAsync(viewModel!.BrowserlessSignIn!, viewModel!.UserName!, viewModel!.Password!);

                // If the view was destroyed meanwhile, View is null and the result is discarded.
                // The IsResumed check also drops it while paused.
                View?.Post
                (
                    () =>
                    {
                        if (!IsResumed)
                        {
                            return;
                        }

                        if (result == BrowserlessSignInResult.Success)
                        {
                            SignedIn();
                        }
                        else if (result == BrowserlessSignInResult.AcceptTermsAndConditions)
                        {
                            // The terms message is the localized HTML content formatted with the
                            // tenant's domain. Accepting starts
                            // AcceptBrowserlessTermsAndConditionsAsync on a background task, and
                            // declining re-enables the form without signing in.
                            var dialog = new MaterialAlertDialogBuilder(Activity!).SetTitle(localizationService!.Get("Views:TermsAndConditions:TabHeader"))!
                                                             .SetMessage(localizationService!.Get("Views:TermsAndConditions:HtmlContent").ToTextFormatted(viewModel!.Tenant!.Domain!))!
                                                             .SetPositiveButton(localizationService!.Get("Views:TermsAndConditions:AcceptButton"), (s, e) =>
                                                             {
                                                                 Task.Run(async () => await AcceptBrowserlessTermsAndConditionsAsync());
                                                             })!
                                                             .SetNegativeButton(localizationService!.Get("Views:TermsAndConditions:DeclineButton"), (s, e) =>
                                                             {
                                                                 userNameTextInputEditText!.Enabled = true;
                                                                 passwordTextInputEditText!.Enabled = true;
                                                                 signInButton!.Enabled = true;
                                                                 signInLoadingView!.SetIsLoading(false, true);
                                                             })!
                                                             .Show()!;

                            // Dialog buttons and the message view exist only after Show, so the
                            // link movement method and colors are applied afterwards. Without
                            // LinkMovementMethod the links in the message would not respond to
                            // taps.
                            var messageTextView = dialog.FindViewById<TextView>(global::Android.Resource.Id.Message)!;

                            messageTextView.MovementMethod = LinkMovementMethod.Instance;

                            if (viewModel!.TenantGroup is not null)
                            {
                                messageTextView.SetLinkTextColor(viewModel!.TenantGroup.HighlightColor!.ToColor());
                                dialog.GetButton((int)global::Android.Content.DialogButtonType.Positive)!.SetTextColor(viewModel!.TenantGroup.HighlightColor!.ToColor());
                            }
                            else
                            {
                                messageTextView.SetLinkTextColor(viewModel!.Tenant!.HighlightColor!.ToColor());
                                dialog.GetButton((int)global::Android.Content.DialogButtonType.Positive)!.SetTextColor(viewModel!.Tenant!.HighlightColor!.ToColor());
                            }
                        }
                        else
                        {
                            // Any other result builds its message key from the value's name,
                            // "Views:Dialog:SignInFailed:Message:" followed by the result's
                            // ToString text, so each result has its own localized message. The
                            // form is re-enabled as soon as the dialog opens.
                            var dialog = new MaterialAlertDialogBuilder(Activity!).SetTitle(localizationService!.Get("Views:Dialog:SignInFailed:Title"))!
                                                             .SetMessage(localizationService!.Get($"Views:Dialog:SignInFailed:Message:{result}"))!
                                                             .SetPositiveButton(localizationService!.Get("Views:Dialog:SignInFailed:OkButton"), (s, e) =>
                                                             {
                                                             })!
                                                             .Show()!;

                            if (viewModel!.TenantGroup is not null)
                            {
                                dialog.GetButton((int)global::Android.Content.DialogButtonType.Positive)!.SetTextColor(viewModel!.TenantGroup.HighlightColor!.ToColor());
                            }
                            else
                            {
                                dialog.GetButton((int)global::Android.Content.DialogButtonType.Positive)!.SetTextColor(viewModel!.Tenant!.HighlightColor!.ToColor());
                            }

                            userNameTextInputEditText!.Enabled = true;
                            passwordTextInputEditText!.Enabled = true;
                            signInButton!.Enabled = true;
                            signInLoadingView!.SetIsLoading(false, true);
                        }
                    }
                );
            }
            catch (ServiceException e)
            {
                View?.Post
                (
                    () =>
                    {
                        if (!IsResumed)
                        {
                            return;
                        }

                        // On a ServiceException the form stays disabled, and the alert's retry
                        // reruns this whole method with the credentials kept in the view model.
                        if (viewModel!.TenantGroup is not null)
                        {
                            navigationService!.ShowAlert(this, viewModel!.TenantGroup.HighlightColor!, e, async () => await BrowserlessSignInAsync());
                        }
                        else
                        {
                            navigationService!.ShowAlert(this, viewModel!.Tenant!.HighlightColor!, e, async () => await BrowserlessSignInAsync());
                        }
                    }
                );
            }
        }

        private async Task AcceptBrowserlessTermsAndConditionsAsync()
        {
            try
            {
                // Runs after a browserless sign-in asked for terms acceptance. Success finishes
                // the screen like a direct success, and a failure's retry reruns only the
                // acceptance, not the sign-in.
                await vodService!.Authentication.AcceptTermsAndConditionsAsync();

                View?.Post
                (
                    () =>
                    {
                        if (!IsResumed)
                        {
                            return;
                        }

                        SignedIn();
                    }
                );
            }
            catch (ServiceException e)
            {
                View?.Post
                (
                    () =>
                    {
                        if (!IsResumed)
                        {
                            return;
                        }

                        if (viewModel!.TenantGroup is not null)
                        {
                            navigationService!.ShowAlert(this, viewModel!.TenantGroup.HighlightColor!, e, async () => await AcceptBrowserlessTermsAndConditionsAsync());
                        }
                        else
                        {
                            navigationService!.ShowAlert(this, viewModel!.Tenant!.HighlightColor!, e, async () => await AcceptBrowserlessTermsAndConditionsAsync());
                        }
                    }
                );
            }
        }

        private async Task AcceptBrowserBasedTermsAndConditionsAsync()
        {
            try
            {
                // Same acceptance call as the browserless variant, reached from the WebView flow's
                // dialog. Its retry callback targets this method, so it cannot be merged without
                // changing the retry target.
                await vodService!.Authentication.AcceptTermsAndConditionsAsync();

                View?.Post
                (
                    () =>
                    {
                        if (!IsResumed)
                        {
                            return;
                        }

                        SignedIn();
                    }
                );
            }
            catch (ServiceException e)
            {
                View?.Post
                (
                    () =>
                    {
                        if (!IsResumed)
                        {
                            return;
                        }

                        if (viewModel!.TenantGroup is not null)
                        {
                            navigationService!.ShowAlert(this, viewModel!.TenantGroup.HighlightColor!, e, async () => await AcceptBrowserBasedTermsAndConditionsAsync());
                        }
                        else
                        {
                            navigationService!.ShowAlert(this, viewModel!.Tenant!.HighlightColor!, e, async () => await AcceptBrowserBasedTermsAndConditionsAsync());
                        }
                    }
                );
            }
        }

        private async Task LoadSignInAsync()
        {
            try
            {
                // The tenant group is requested only when the service allows selecting a tenant.
                // Otherwise it stays null and every highlight color comes from the tenant.
                if (vodService!.CanSelectTenant)
                {
                    viewModel!.TenantGroup = await vodService!.GetTenantGroupAsync();
                }

                // A tenant passed in by a previous sign-in screen's bundle is reused without a
                // request.
                if (viewModel!.Tenant is null)
                {
                    viewModel!.Tenant = await vodService!.GetTenantAsync();
                }

                // The list is fetched only when no single method was handed in through the
                // arguments.
                if (viewModel!.BrowserlessSignIn is null && viewModel!.BrowserBasedSignIn is null && viewModel!.BrowserBasedSignInPreview is null)
                {
                    var signIn = await vodService!.Authentication.GetSignInAsync();

                    // With exactly one method in total, it goes into its own slot: browserless, or
                    // browser-based split by Information into direct or preview. With one
                    // browserless and one browser-based method, the count is 2 and both go into
                    // SignIn as a list. A count of 0 also takes the list path and shows an empty
                    // list.
                    if (signIn!.Browserless.Count() + signIn!.BrowserBased.Count() == 1)
                    {
                        viewModel!.BrowserlessSignIn = signIn!.Browserless?.FirstOrDefault();
                        viewModel!.BrowserBasedSignIn = signIn!.BrowserBased?.FirstOrDefault(s => String.IsNullOrWhiteSpace(s.Information));
                        viewModel!.BrowserBasedSignInPreview = signIn!.BrowserBased?.FirstOrDefault(s => !String.IsNullOrWhiteSpace(s.Information));
                    }
                    else
                    {
                        viewModel!.SignIn = signIn;
                    }
                }

                // IsInitialized is set on the background thread before the post. If the post is
                // then dropped because the fragment is not resumed, the next OnResume sees the
                // flag and rebuilds this same UI from the view model instead of fetching again.
                if (!viewModel!.IsInitialized)
                {
                    viewModel!.IsInitialized = true;

                    View?.Post
                    (
                        () =>
                        {
                            if (!IsResumed)
                            {
                                return;
                            }

                            if (viewModel!.TenantGroup is not null)
                            {
                                signInButton!.SupportBackgroundTintList = viewModel!.TenantGroup!.HighlightColor!.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
                            }
                            else
                            {
                                signInButton!.SupportBackgroundTintList = viewModel!.Tenant!.HighlightColor!.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
                            }

                            // The modes are checked in a fixed order: browserless, preview, direct
                            // WebView, then list. OnResume repeats this order and must stay in
                            // step with it.
                            if (viewModel!.BrowserlessSignIn is not null)
                            {
                                LoadLogoImageOrDisplayName();

                                userNameTextInputLayout!.Hint = localizationService!.GetUserNameKind(viewModel!.BrowserlessSignIn!.UserNameKind);
                                userNameTextInputLayout!.Visibility = ViewStates.Visible;

                                passwordTextInputLayout!.Hint = localizationService!.GetPasswordKind(viewModel!.BrowserlessSignIn!.PasswordKind);
                                passwordTextInputLayout!.Visibility = ViewStates.Visible;

                                signInButton!.Enabled = !String.IsNullOrWhiteSpace(userNameTextInputEditText!.Text) && !String.IsNullOrEmpty(passwordTextInputEditText!.Text);
                                signInLoadingView!.Visibility = ViewStates.Visible;

                                informationTextView!.Visibility = ViewStates.Visible;
                                informationTextView!.Text = viewModel!.BrowserlessSignIn!.Information;

                                scrollView!.Visibility = ViewStates.Visible;

                                loadingView!.SetIsLoading(false, true);
                            }
                            else if (viewModel!.BrowserBasedSignInPreview is not null)
                            {
                                LoadLogoImageOrDisplayName();

                                userNameTextInputLayout!.Visibility = ViewStates.Gone;
                                passwordTextInputLayout!.Visibility = ViewStates.Gone;

                                signInButton!.Enabled = true;
                                signInLoadingView!.Visibility = ViewStates.Visible;

                                informationTextView!.Visibility = ViewStates.Visible;
                                informationTextView!.Text = viewModel!.BrowserBasedSignInPreview!.Information;

                                scrollView!.Visibility = ViewStates.Visible;

                                loadingView!.SetIsLoading(false, true);
                            }
                            else if (viewModel!.BrowserBasedSignIn is not null)
                            {
                                webView!.Visibility = ViewStates.Visible;

                                // A fresh, uncancelled source opens the URL gate before LoadUrl
                                // can trigger the handler.
                                webViewNavigationCancelled = new CancellationTokenSource();

                                webView!.LoadUrl(viewModel!.BrowserBasedSignIn!.Uri!);

                                // Marks that this WebView already has its page, so OnResume does
                                // not reload it while the same view exists.
                                viewModel!.HasWebViewLoaded = true;

                                toolbar!.Title = viewModel!.Tenant!.PrimaryDisplayName;

                                loadingView!.SetIsLoading(false, true);
                            }
                            else if (viewModel!.SignIn is not null)
                            {
                                LoadLogoImageOrDisplayName();

                                scrollView!.Visibility = ViewStates.Visible;
                                recyclerView!.Visibility = ViewStates.Visible;

                                var itemCount = viewModel.SignIn.BrowserBased.Count() + viewModel.SignIn.Browserless.Count();
                                // The adapter was created in OnCreateView with the count known
                                // then, which may be 0. It is now given the new count with a range
                                // starting at 0; three methods give 3 and Range(0, 3).
                                adapter!.NotifyChanged(itemCount, new PrileFen.App.Common.Services.Range(0, itemCount));

                                loadingView!.SetIsLoading(false, true);
                            }
                        }
                    );
                }
            }
            catch (ServiceException e)
            {
                View?.Post
                (
                    () =>
                    {
                        if (!IsResumed)
                        {
                            return;
                        }

                        if (viewModel!.TenantGroup is not null)
                        {
                            // The null-conditional access on Tenant covers a failure before the
                            // tenant was fetched. The retry reruns the whole load, which skips any
                            // part already stored in the view model.
                            navigationService!.ShowAlert(this, viewModel!.TenantGroup?.HighlightColor, e, async () => await LoadSignInAsync());
                        }
                        else
                        {
                            navigationService!.ShowAlert(this, viewModel!.Tenant?.HighlightColor, e, async () => await LoadSignInAsync());
                        }
                    }
                );
            }
        }

        public override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Services and the view model are obtained once per fragment instance, before any view
            // exists.
            vodService = this.GetService<VodService>();

            localizationService = this.GetService<LocalizationService>();

            imagingService = this.GetService<ImagingService>();

            navigationService = this.GetService<NavigationService>();

            // The view model is obtained with the navigation arguments, which carry the listener
            // id, tenant and chosen method placed in the bundle by SignInSelected or
            // SignInClicked.
            viewModel = this.GetViewModel<ViewModels.Authentication.SignInViewModel>(Arguments);
        }

        public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            // Each view is configured from current view-model state, so a recreated view shows the
            // same mode and input even before OnResume runs.
            var view = inflater.Inflate(Resource.Layout.fragment_sign_in, container, false)!;

            loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view)!;
            loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(0.5d);

            toolbar = view.FindViewById<MaterialToolbar>(Resource.Id.toolbar)!;
            toolbar.NavigationClick += CloseClicked;

            if (viewModel!.BrowserBasedSignIn is not null)
            {
                toolbar.Title = viewModel!.Tenant!.PrimaryDisplayName;
            }

            logoImageView = view.FindViewById<ImageView>(Resource.Id.image_view_logo)!;

            displayNameTextView = view.FindViewById<TextView>(Resource.Id.text_view_display_name)!;

            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view)!;
            recyclerView.HasFixedSize = false;
            // The button list is shown only in list mode.
            recyclerView.Visibility = viewModel!.SignIn is not null ? ViewStates.Visible : ViewStates.Gone;

            layoutManager = new RecyclerLinearLayoutManager(Activity!, RecyclerView.Vertical) { ItemPrefetchEnabled = false };

            recyclerView.SetLayoutManager(layoutManager);

            var itemCount = 0;

            if (viewModel.SignIn is not null)
            {
                // Counts both kinds of method, matching the sequence BindItem and SignInSelected
                // index into.
                itemCount = viewModel.SignIn.BrowserBased.Count() + viewModel.SignIn.Browserless.Count();
            }

            // Every item uses the view_button layout. The adapter sends creation, binding and
            // unbinding to InitializeItem, BindItem and UnbindItem.
            adapter = new RecyclerViewAdapter(itemCount)
            {
                ViewResourceProvider = _ => Resource.Layout.view_button,
                InitializationProvider = (viewHolder, viewResource) => InitializeItem(viewHolder),
                BindingProvider = (viewHolder, position) => BindItem(viewHolder, position),
                UnbindingProvider = viewHolder => UnbindItem(viewHolder)
            };

            recyclerView.SetAdapter(adapter);

            userNameTextInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_user_name)!;
            userNameTextInputLayout.Hint = viewModel!.BrowserlessSignIn is not null ? localizationService!.GetUserNameKind(viewModel!.BrowserlessSignIn!.UserNameKind) : null;
            userNameTextInputLayout.Visibility = viewModel!.BrowserlessSignIn is not null ? ViewStates.Visible : ViewStates.Gone;

            userNameTextInputEditText = view.FindViewById<TextInputEditText>(Resource.Id.text_input_edit_text_user_name)!;
            // Text is restored before TextChanged is subscribed, so restoring does not write back
            // into the view model or toggle the button.
            userNameTextInputEditText.Text = viewModel!.UserName;
            userNameTextInputEditText.Enabled = true;
            userNameTextInputEditText.TextChanged += UserNameTextChanged;

            passwordTextInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_password)!;
            passwordTextInputLayout.Hint = viewModel!.BrowserlessSignIn is not null ? localizationService!.GetPasswordKind(viewModel!.BrowserlessSignIn!.PasswordKind) : null;
            passwordTextInputLayout.Visibility = viewModel!.BrowserlessSignIn is not null ? ViewStates.Visible : ViewStates.Gone;

            passwordTextInputEditText = view.FindViewById<TextInputEditText>(Resource.Id.text_input_edit_text_password)!;
            passwordTextInputEditText.Text = viewModel!.Password;
            passwordTextInputEditText.Enabled = true;
            passwordTextInputEditText.TextChanged += PasswordTextChanged;
            passwordTextInputEditText.EditorAction += EditorActionExecuted;

            signInLoadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view_sign_in)!;
            signInLoadingView.ProgressIndicatorDelay = TimeSpan.Zero;
            signInLoadingView.IsSmallProgressIndicator = true;
            // The small in-form loader appears with the browserless form or the preview and stays
            // hidden otherwise.
            signInLoadingView.Visibility = viewModel!.BrowserlessSignIn is not null || viewModel!.BrowserBasedSignInPreview is not null ? ViewStates.Visible : ViewStates.Gone;
            
            signInButton = view.FindViewById<MaterialButton>(Resource.Id.button_sign_in)!;
            signInButton.Text = localizationService!.Get("Views:SignIn:SignInButton");
            // In preview mode the button needs no credentials. Otherwise it follows the same rule
            // as the text-change handlers.
            signInButton.Enabled = viewModel!.BrowserBasedSignInPreview is not null || (!String.IsNullOrWhiteSpace(userNameTextInputEditText!.Text) && !String.IsNullOrEmpty(passwordTextInputEditText!.Text));
            signInButton.Click += SignInClicked;

            informationTextView = view.FindViewById<TextView>(Resource.Id.text_view_information)!;
            informationTextView.Visibility = viewModel!.BrowserlessSignIn is not null || viewModel!.BrowserBasedSignInPreview is not null ? ViewStates.Visible : ViewStates.Gone;
            // Shows the browserless method's information text, or failing that the preview's.
            informationTextView.Text = viewModel!.BrowserlessSignIn?.Information ?? viewModel!.BrowserBasedSignInPreview?.Information!;

            webView = view.FindViewById<WebView>(Resource.Id.web_view)!;
            webView.Visibility = viewModel!.BrowserBasedSignIn != null ? ViewStates.Visible : ViewStates.Gone;

            // JavaScript and DOM storage are enabled for the sign-in page, while scripts may not
            // open windows automatically.
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.DomStorageEnabled = true;
            webView.Settings.JavaScriptCanOpenWindowsAutomatically = false;

            webViewClient = new Client();
            webView.SetWebViewClient(webViewClient);

            // Each view creation clears every cookie in the WebView cookie store, so the page
            // starts without session cookies from an earlier sign-in.
            CookieManager.Instance.RemoveAllCookie();

            // Returns true while the gate is closed and false for any URL that CanSignIn rejects.
            // For the first accepted URL it closes the gate, starts sign-in with that URL in the
            // background and returns true. The Client decides what each returned value means for
            // the page load.
            webViewClient.UrlLoadedHandler = url =>
            {
                if (webViewNavigationCancelled.IsCancellationRequested)
                {
                    return true;
                }

                if (!vodService!.Authentication.CanSignIn(viewModel!.BrowserBasedSignIn!, url))
                {
                    return false;
                }

                // The gate closes before the background call starts, so redirects that arrive
                // while it runs are not submitted a second time.
                webViewNavigationCancelled.Cancel();

                Task.Run(async () =>
                {
                    BrowserBasedSignInResult result;

                    try
                    {
                        result = await vodService!.Authentication.SignInAsync(viewModel!.BrowserBasedSignIn!, url);
                    }
                    catch (ServiceException e)
                    {
                        // The page accepts a new redirect again, and retry loads the sign-in page
                        // once more.
                        View?.Post
                        (
                            () =>
                            {
                                // The source is replaced before the IsResumed check, so the gate
                                // reopens even when the alert is skipped because the fragment is
                                // paused.
                                webViewNavigationCancelled = new CancellationTokenSource();

                                if (!IsResumed)
                                {
                                    return;
                                }

                                if (viewModel!.TenantGroup is not null)
                                {
                                    navigationService!.ShowAlert(this, viewModel!.TenantGroup.HighlightColor!, e, () => View?.Post(() => webView?.LoadUrl(viewModel!.BrowserBasedSignIn!.Uri!)));
                                }
                                else
                                {
                                    navigationService!.ShowAlert(this, viewModel!.Tenant!.HighlightColor!, e, () => View?.Post(() => webView?.LoadUrl(viewModel!.BrowserBasedSignIn!.Uri!)));
                                }
                            }
                        );

                        return;
                    }

                    if (result == BrowserBasedSignInResult.AcceptTermsAndConditions)
                    {
                        View?.Post
                        (
                            () =>
                            {
                                if (!IsResumed)
                                {
                                    return;
                                }

                                // The WebView is hidden and the main loader shown behind the terms
                                // dialog. Declining leaves the screen instead of returning to the
                                // page.
                                webView!.Visibility = ViewStates.Gone;

                                loadingView!.SetIsLoading(true, true);

                                var dialog = new MaterialAlertDialogBuilder(Activity!).SetTitle(localizationService!.Get("Views:TermsAndConditions:TabHeader"))!
                                                                 .SetMessage(localizationService!.Get("Views:TermsAndConditions:HtmlContent").ToTextFormatted(viewModel!.Tenant!.Domain!))!
                                                                 .SetPositiveButton(localizationService!.Get("Views:TermsAndConditions:AcceptButton"), (s, e) =>
                                                                 {
                                                                     Task.Run(async () => await AcceptBrowserBasedTermsAndConditionsAsync());
                                                                 })!
                                                                 .SetNegativeButton(localizationService!.Get("Views:TermsAndConditions:DeclineButton"), (s, e) =>
                                                                 {
                                                                     CloseClicked(null, EventArgs.Empty);
                                                                 })!
                                                                 .Show()!;

                                var messageTextView = dialog.FindViewById<TextView>(global::Android.Resource.Id.Message)!;

                                messageTextView.MovementMethod = LinkMovementMethod.Instance;

                                if (viewModel!.TenantGroup is not null)
                                {
                                    messageTextView.SetLinkTextColor(viewModel!.TenantGroup.HighlightColor!.ToColor());
                                    dialog.GetButton((int)global::Android.Content.DialogButtonType.Positive)!.SetTextColor(viewModel!.TenantGroup.HighlightColor!.ToColor());
                                }
                                else
                                {
                                    messageTextView.SetLinkTextColor(viewModel!.Tenant!.HighlightColor!.ToColor());
                                    dialog.GetButton((int)global::Android.Content.DialogButtonType.Positive)!.SetTextColor(viewModel!.Tenant!.HighlightColor!.ToColor());
                                }
                            }
                        );
                    }
                    else if (result == BrowserBasedSignInResult.Success)
                    {
                        View?.Post
                        (
                            () =>
                            {
                                if (!IsResumed)
                                {
                                    return;
                                }

                                SignedIn();
                            }
                        );
                    }
                    else if (result == BrowserBasedSignInResult.Aborted)
                    {
                        // An aborted sign-in leaves the screen without any message.
                        View?.Post
                        (
                            () =>
                            {
                                if (!IsResumed)
                                {
                                    return;
                                }

                                CloseClicked(null, EventArgs.Empty);
                            }
                        );
                    }
                    else
                    {
                        View?.Post
                        (
                            () =>
                            {
                                if (!IsResumed)
                                {
                                    return;
                                }

                                // The dialog cannot be cancelled, so OK is the only way out, and
                                // it also leaves the screen.
                                var dialog = new MaterialAlertDialogBuilder(Activity!).SetCancelable(false)!.SetTitle(localizationService!.Get("Views:Dialog:SignInFailed:Title"))!
                                                                 .SetMessage(localizationService!.Get($"Views:Dialog:SignInFailed:Message:{result}"))!
                                                                 .SetPositiveButton(localizationService!.Get("Views:Dialog:SignInFailed:OkButton"), (s, e) =>
                                                                 {
                                                                     CloseClicked(null, EventArgs.Empty);
                                                                 })!
                                                                 .Show()!;

                                if (viewModel!.TenantGroup is not null)
                                {
                                    dialog.GetButton((int)global::Android.Content.DialogButtonType.Positive)!.SetTextColor(viewModel!.TenantGroup.HighlightColor!.ToColor());
                                }
                                else
                                {
                                    dialog.GetButton((int)global::Android.Content.DialogButtonType.Positive)!.SetTextColor(viewModel!.Tenant!.HighlightColor!.ToColor());
                                }
                            }
                        );
                    }
                });

                // Reached for an accepted URL after the background sign-in has been started.
                return true;
            };

            scrollView = view.FindViewById<NestedScrollView>(Resource.Id.scroll_view)!;
            // The scroll view holds the logo, form and list, and is hidden in WebView mode.
            scrollView.Visibility = viewModel!.BrowserBasedSignIn is null ? ViewStates.Visible : ViewStates.Gone;

            // Tinting waits for initialization because the tenant and tenant group may still be
            // null before the first load.
            if (viewModel!.IsInitialized)
            {
                if (viewModel!.TenantGroup is not null)
                {
                    signInButton!.SupportBackgroundTintList = viewModel!.TenantGroup!.HighlightColor!.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
                }
                else
                {
                    signInButton!.SupportBackgroundTintList = viewModel!.Tenant!.HighlightColor!.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
                }
            }

            // The icon follows the same back-stack test as CloseClicked: a back arrow when an
            // earlier entry exists, a close icon otherwise.
            if (NavHostFragment.FindNavController(this).PreviousBackStackEntry is not null)
            {
                toolbar!.SetNavigationIcon(Resource.Drawable.abc_ic_ab_back_material);
            }
            else
            {
                toolbar!.SetNavigationIcon(Resource.Drawable.abc_ic_clear_material);
            }

            return view;
        }

        public override void OnDestroyView()
        {
            // Each view's handlers are removed before it is disposed, and each field is nulled so
            // later code finds no disposed view.
            if (webView is not null)
            {
                if (webViewClient is not null)
                {
                    // The client is detached before either object is disposed, so the WebView no
                    // longer calls into it.
                    webView.SetWebViewClient(null);
                    webViewClient.Dispose();
                    webViewClient = null;
                }

                webView.Dispose();
                webView = null;

                // A recreated view gets a new WebView, which must load the page again.
                viewModel!.HasWebViewLoaded = false;
            }

            if (informationTextView is not null)
            {
                informationTextView.Dispose();
                informationTextView = null;
            }

            if (signInButton is not null)
            {
                signInButton.Click -= SignInClicked;
                signInButton.Dispose();
                signInButton = null;
            }

            if (signInLoadingView is not null)
            {
                signInLoadingView.Dispose();
                signInLoadingView = null;
            }

            if (passwordTextInputEditText is not null)
            {
                passwordTextInputEditText.TextChanged -= PasswordTextChanged;
                passwordTextInputEditText.EditorAction -= EditorActionExecuted;
                passwordTextInputEditText.Dispose();
                passwordTextInputEditText = null;
            }

            if (passwordTextInputLayout is not null)
            {
                passwordTextInputLayout.Dispose();
                passwordTextInputLayout = null;
            }

            if (userNameTextInputEditText is not null)
            {
                userNameTextInputEditText.TextChanged -= UserNameTextChanged;
                userNameTextInputEditText.Dispose();
                userNameTextInputEditText = null;
            }

            if (userNameTextInputLayout is not null)
            {
                userNameTextInputLayout.Dispose();
                userNameTextInputLayout = null;
            }

            if (recyclerView is not null)
            {
                // The layout manager and adapter are detached from the RecyclerView before all
                // three are disposed.
                recyclerView.SetLayoutManager(null);
                recyclerView.SetAdapter(null);
                recyclerView.Dispose();
                recyclerView = null;
            }

            if (adapter is not null)
            {
                adapter.Dispose();
                adapter = null;
            }

            if (layoutManager is not null)
            {
                layoutManager.Dispose();
                layoutManager = null;
            }

            if (displayNameTextView is not null)
            {
                displayNameTextView.Dispose();
                displayNameTextView = null;
            }

            if (logoImageView is not null)
            {
                // The imaging service releases the logo before the image view it was loaded into
                // is disposed.
                imagingService!.UnloadImage(this, logoImageView);
                logoImageView.Dispose();
                logoImageView = null;
            }

            if (scrollView is not null)
            {
                scrollView.Dispose();
                scrollView = null;
            }

            if (toolbar is not null)
            {
                toolbar.NavigationClick -= CloseClicked;
                toolbar.Dispose();
                toolbar = null;
            }

            if (loadingView is not null)
            {
                loadingView.Dispose();
                loadingView = null;
            }

            base.OnDestroyView();

            navigationService!.FreeViewResources();
        }

        public override void OnResume()
        {
            // The keyboard is hidden on every resume and again on pause.
            base.OnResume();

            (Activity!.GetSystemService(Context.InputMethodService) as global::Android.Views.InputMethods.InputMethodManager)!.HideSoftInputFromWindow(View!.WindowToken, 0);

            // Once initialized, the UI is rebuilt synchronously in the same branch order as
            // LoadSignInAsync's posted update. This covers a recreated view and a post that was
            // dropped while paused.
            if (viewModel!.IsInitialized)
            {
                navigationService!.FreeAllViewResources();

                if (viewModel!.BrowserlessSignIn is not null)
                {
                    LoadLogoImageOrDisplayName();

                    userNameTextInputLayout!.Hint = localizationService!.GetUserNameKind(viewModel!.BrowserlessSignIn!.UserNameKind);
                    userNameTextInputLayout!.Visibility = ViewStates.Visible;

                    passwordTextInputLayout!.Hint = localizationService!.GetPasswordKind(viewModel!.BrowserlessSignIn!.PasswordKind);
                    passwordTextInputLayout!.Visibility = ViewStates.Visible;

                    signInButton!.Enabled = !String.IsNullOrWhiteSpace(userNameTextInputEditText!.Text) && !String.IsNullOrEmpty(passwordTextInputEditText!.Text);
                    signInLoadingView!.Visibility = ViewStates.Visible;

                    informationTextView!.Visibility = ViewStates.Visible;
                    informationTextView!.Text = viewModel!.BrowserlessSignIn!.Information;

                    scrollView!.Visibility = ViewStates.Visible;

                    loadingView!.SetIsLoading(false, false);
                }
                else if (viewModel!.BrowserBasedSignInPreview is not null)
                {
                    LoadLogoImageOrDisplayName();

                    userNameTextInputLayout!.Visibility = ViewStates.Gone;
                    passwordTextInputLayout!.Visibility = ViewStates.Gone;

                    signInButton!.Enabled = true;
                    signInLoadingView!.Visibility = ViewStates.Visible;

                    informationTextView!.Visibility = ViewStates.Visible;
                    informationTextView!.Text = viewModel!.BrowserBasedSignInPreview?.Information!;

                    scrollView!.Visibility = ViewStates.Visible;

                    loadingView!.SetIsLoading(false, true);
                }
                else if (viewModel!.BrowserBasedSignIn is not null)
                {
                    webView!.Visibility = ViewStates.Visible;

                    // A new source on each resume reopens the URL gate, so pages loaded after
                    // returning are checked again.
                    webViewNavigationCancelled = new CancellationTokenSource();

                    // The page is reloaded only in a WebView created since the last load; a kept
                    // WebView keeps its current page.
                    if (!viewModel!.HasWebViewLoaded)
                    {
                        webView!.LoadUrl(viewModel!.BrowserBasedSignIn!.Uri!);
                    }

                    toolbar!.Title = viewModel!.Tenant!.PrimaryDisplayName;

                    loadingView!.SetIsLoading(false, false);
                }
                else if (viewModel!.SignIn is not null)
                {
                    LoadLogoImageOrDisplayName();

                    scrollView!.Visibility = ViewStates.Visible;
                    recyclerView!.Visibility = ViewStates.Visible;

                    var itemCount = viewModel.SignIn.BrowserBased.Count() + viewModel.SignIn.Browserless.Count();
                    adapter!.NotifyChanged(itemCount, new PrileFen.App.Common.Services.Range(0, itemCount));

                    loadingView!.SetIsLoading(false, false);
                }
                else
                {
                    // Initialized with no method stored, only the loader is cleared.
                    loadingView!.SetIsLoading(false, false);
                }
            }
            else
            {
                // Before the first load, the main loader is shown and LoadSignInAsync runs in the
                // background; it posts the UI update once the data is stored.
                loadingView!.SetIsLoading(true, false);

                Task.Run(async () => await LoadSignInAsync());
            }
        }

        public override void OnPause()
        {
            base.OnPause();

            (Activity!.GetSystemService(Context.InputMethodService) as global::Android.Views.InputMethods.InputMethodManager)!.HideSoftInputFromWindow(View!.WindowToken, 0);
        }
    }
}
