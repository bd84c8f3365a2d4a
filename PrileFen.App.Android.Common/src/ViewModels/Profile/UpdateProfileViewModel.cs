/*
 * Holds the profile edit screen's state: the tenant, flag and a UserProfileUpdate are plain
 * auto-properties, while the nullable UserProfile is read and written through GetValue and
 * SetValue.
 */
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Authentication;

namespace PrileFen.App.Android.Common.ViewModels.Profile
{
    public class UpdateProfileViewModel : BaseViewModel
    {
        #region Constructors

        public UpdateProfileViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle)
        {
        }

        #endregion

        #region Properties

        public bool IsInitialized { get; set; }

        public Tenant? Tenant { get; set; }

        /// <summary>
        /// Starts as a new UserProfileUpdate rather than null and, being a plain auto-property, a
        /// new instance of this class begins with a fresh one.
        /// </summary>
        public UserProfileUpdate UserProfileUpdate { get; set; } = new UserProfileUpdate();

        public UserProfile? UserProfile
        {
            get => GetValue<UserProfile>();
            set => SetValue(value);
        }

        #endregion
    }
}
