/*
 * Holds the password change screen's tenant, flag, a PasswordUpdate that starts as a new instance,
 * and a separate confirmation string, all plain auto-properties.
 */
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Authentication;

namespace PrileFen.App.Android.Common.ViewModels.Profile
{
    public class UpdatePasswordViewModel : BaseViewModel
    {
        #region Constructors

        public UpdatePasswordViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle)
        {
        }

        #endregion

        #region Properties

        public bool IsInitialized { get; set; }

        public Tenant? Tenant { get; set; }

        public PasswordUpdate PasswordUpdate { get; set; } = new PasswordUpdate();

        /// <summary>
        /// ConfirmPassword is kept apart from PasswordUpdate; nothing in this class compares the
        /// two.
        /// </summary>
        public string? ConfirmPassword { get; set; }

        #endregion
    }
}
