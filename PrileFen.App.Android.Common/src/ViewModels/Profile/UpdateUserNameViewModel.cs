/*
 * Holds the user name change screen's state: the tenant, flag and a UserNameUpdate are plain
 * auto-properties, while the nullable UserProfile goes through GetValue and SetValue.
 */
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Authentication;

namespace PrileFen.App.Android.Common.ViewModels.Profile
{
    public class UpdateUserNameViewModel : BaseViewModel
    {
        #region Constructors

        public UpdateUserNameViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle)
        {
        }

        #endregion

        #region Properties

        public bool IsInitialized { get; set; }

        public Tenant? Tenant { get; set; }

        /// <summary>
        /// Starts as a new UserNameUpdate rather than null and, as a plain auto-property, is a
        /// fresh one in each new instance of this class.
        /// </summary>
        public UserNameUpdate UserNameUpdate { get; set; } = new UserNameUpdate();

        public UserProfile? UserProfile
        {
            get => GetValue<UserProfile>();
            set => SetValue(value);
        }

        #endregion
    }
}
