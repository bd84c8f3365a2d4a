/*
 * Holds the profile screen's tenant, initialized flag, secondary navigation list and nullable
 * UserProfile as plain auto-properties; the navigation list starts empty and the profile null, and
 * none of them goes through GetValue or SetValue.
 */
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Authentication;

namespace PrileFen.App.Android.Common.ViewModels.Profile
{
    public class ProfileViewModel : BaseViewModel
    {
        #region Constructors

        public ProfileViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle)
        {
        }

        #endregion

        #region Properties

        public bool IsInitialized { get; set; }

        public Tenant? Tenant { get; set; }

        public IEnumerable<SecondaryNavigationItem> Navigation { get; set; } = new List<SecondaryNavigationItem>();

        public UserProfile? UserProfile { get; set; }

        #endregion
    }
}
