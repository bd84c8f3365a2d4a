/*
 * Holds the PIN change screen's state: UserProfile and PinUpdate are nullable and kept through
 * GetValue and SetValue, while the tenant and two flags are plain auto-properties.
 */
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Authentication;

namespace PrileFen.App.Android.Common.ViewModels.Profile
{
    public class UpdatePinViewModel : BaseViewModel
    {
        #region Constructors

        public UpdatePinViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle)
        {
        }

        #endregion

        #region Properties

        public bool IsInitialized { get; set; }

        public Tenant? Tenant { get; set; }

        public UserProfile? UserProfile
        {
            get => GetValue<UserProfile>();
            set => SetValue(value);
        }

        public PinUpdate? PinUpdate
        {
            get => GetValue<PinUpdate>();
            set => SetValue(value);
        }

        /// <summary>
        /// HasSignedIn is a plain auto-property, so unlike UserProfile and PinUpdate it does not go
        /// through SetValue.
        /// </summary>
        public bool HasSignedIn { get; set; }

        #endregion
    }
}
