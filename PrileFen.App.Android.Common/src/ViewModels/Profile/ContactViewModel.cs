/*
 * Holds the contact screen's tenant, an initialized flag, a ContactForm and a nullable Contact as
 * plain auto-properties; the form starts as a new instance, so it can be filled at once, while
 * Contact stays null until set.
 */
using PrileFen.App.Common.Services.Vod;

namespace PrileFen.App.Android.Common.ViewModels.Profile
{
    public class ContactViewModel : BaseViewModel
    {
        #region Constructors

        public ContactViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle)
        {
        }

        #endregion

        #region Properties

        public bool IsInitialized { get; set; }

        public Tenant? Tenant { get; set; }

        public ContactForm ContactForm { get; set; } = new ContactForm();

        public Contact? Contact { get; set; }

        #endregion
    }
}
