/*
 * Holds one frequently asked question for its screen: the question is kept through GetValue and
 * SetValue, while the tenant and initialized flag are plain auto-properties that exist only on
 * this instance.
 */
using PrileFen.App.Common.Services.Vod;

namespace PrileFen.App.Android.Common.ViewModels.Profile
{
    public class FrequentlyAskedQuestionViewModel : BaseViewModel
    {
        #region Constructors

        public FrequentlyAskedQuestionViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle)
        {
        }

        #endregion

        #region Properties

        public bool IsInitialized { get; set; }

        public Tenant? Tenant { get; set; }

        public FrequentlyAskedQuestion? Question
        {
            get => GetValue<FrequentlyAskedQuestion>();
            set => SetValue(value);
        }

        #endregion
    }
}
