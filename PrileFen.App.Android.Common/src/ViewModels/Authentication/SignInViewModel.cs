using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Authentication;

namespace PrileFen.App.Android.Common.ViewModels.Authentication
{
    public class SignInViewModel : BaseViewModel
    {
        public SignInViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle) { }

        #region Navigation

        public string? ListenerInstanceId
        {
            get => GetValue<string>(nameof(ListenerInstanceId));
            set => SetValue(nameof(ListenerInstanceId), value);
        }

        #endregion

        #region General

        public bool IsInitialized { get; set; }

        #endregion

        public TenantGroup? TenantGroup { get; set; }

        public Tenant? Tenant
        {
            // Persisted, unlike TenantGroup, so the chosen tenant survives recreation;
            // non-primitive types are read back as JSON.
            get => GetValue<Tenant>(nameof(Tenant));
            set => SetValue(nameof(Tenant), value);
        }

        // browserLessSignIn is available for tenants that provide a sign-in page as JSON by sending an 'Accept: application/json' header and a matching event bus topic.
        public BrowserlessSignIn? BrowserlessSignIn
        {
            get => GetValue<BrowserlessSignIn>(nameof(BrowserlessSignIn));
            set => SetValue(nameof(BrowserlessSignIn), value);
        }

        // browserBasedSignIn is available for tenants that provide a sign-in page as HTML
        // and to support tenants that don't make available a browserless sign-in page at all. 
        public BrowserBasedSignIn? BrowserBasedSignIn
        {
            get => GetValue<BrowserBasedSignIn>(nameof(BrowserBasedSignIn));
            set => SetValue(nameof(BrowserBasedSignIn), value);
        }

        /// <summary>
        /// Persisted under its own key, kept apart from BrowserBasedSignIn.
        /// </summary>
        public BrowserBasedSignIn? BrowserBasedSignInPreview
        {
            get => GetValue<BrowserBasedSignIn>(nameof(BrowserBasedSignInPreview));
            set => SetValue(nameof(BrowserBasedSignInPreview), value);
        }

        /// <summary>
        /// In memory only; null again after the process is recreated.
        /// </summary>
        public SignIn? SignIn { get; set; }

        public string? UserName { get; set; }

        /// <summary>
        /// Plain property, so the password is never written to the saved-state handle.
        /// </summary>
        public string? Password { get; set; }

        // hasWebViewLoaded is used when the back action is invoked and state contains navigation to the web view child fragment.
        // this flag determines if the web view is truly prepared for interaction or if the back action should be deferred until after web view initialization is complete.
        public bool HasWebViewLoaded { get; set; }
    }
}
