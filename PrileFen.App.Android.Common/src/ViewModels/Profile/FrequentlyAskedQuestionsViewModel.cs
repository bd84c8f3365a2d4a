/*
 * Holds the FAQ overview's tenant, initialized flag and question categories as plain
 * auto-properties; Categories starts as an empty list, so it can be enumerated before any
 * categories are assigned.
 */
using PrileFen.App.Common.Services.Vod;

namespace PrileFen.App.Android.Common.ViewModels.Profile
{
    public class FrequentlyAskedQuestionsViewModel : BaseViewModel
    {
        #region Constructors

        public FrequentlyAskedQuestionsViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle)
        {
        }

        #endregion

        #region Properties

        public bool IsInitialized { get; set; }

        public Tenant? Tenant { get; set; }

        public IEnumerable<FrequentlyAskedQuestionCategory> Categories { get; set; } = new List<FrequentlyAskedQuestionCategory>();

        #endregion
    }
}
