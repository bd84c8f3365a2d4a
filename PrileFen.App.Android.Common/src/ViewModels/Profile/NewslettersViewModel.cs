/*
 * Holds the newsletters screen's tenant, initialized flag, newsletter list and a string-to-string
 * map of email addresses, all plain auto-properties; both collections start empty, and nothing
 * here ties the map's keys to the newsletters.
 */
using PrileFen.App.Common.Services.Vod;

namespace PrileFen.App.Android.Common.ViewModels.Profile
{
    public class NewslettersViewModel : BaseViewModel
    {
        #region Constructors

        public NewslettersViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle)
        {
        }

        #endregion

        #region Properties

        public bool IsInitialized { get; set; }

        public Tenant? Tenant { get; set; }

        public IEnumerable<Newsletter> Newsletters { get; set; } = new List<Newsletter>();

        public IDictionary<string, string> EmailAddresses { get; set; } = new Dictionary<string, string>();

        #endregion
    }
}
