/*
 * Holds the terms of use screen's tenant, an initialized flag and the terms paragraphs as plain
 * auto-properties; the paragraph list starts empty rather than null.
 */
using PrileFen.App.Common.Services.Vod;

namespace PrileFen.App.Android.Common.ViewModels.Profile
{
    public class TermsOfUseViewModel : BaseViewModel
    {
        #region Constructors

        public TermsOfUseViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle)
        {
        }

        #endregion

        #region Properties

        public bool IsInitialized { get; set; }

        public Tenant? Tenant { get; set; }

        public IEnumerable<Paragraph> TermsOfUse { get; set; } = new List<Paragraph>();

        #endregion
    }
}
