/*
 * Holds the state of the content-filter screen: a listener id and the filter kept through GetValue
 * and SetValue, six IsSelecting flags kept the same way, and a tenant and initialized flag held as
 * plain auto-properties.
 */
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Pages;

namespace PrileFen.App.Android.Common.ViewModels.Main
{
    public class ContentFilterViewModel : BaseViewModel
    {
        #region Constructors

        public ContentFilterViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle)
        {
        }

        #endregion

        #region Properties

        public string? ListenerInstanceId
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        /// <summary>
        /// Tenant is a plain auto-property, unlike the values stored through GetValue and SetValue,
        /// so it lives only on this object.
        /// </summary>
        public Tenant? Tenant { get; set; }

        public ContentFilter? Filter
        {
            get => GetValue<ContentFilter>();
            set => SetValue(value);
        }

        /// <summary>
        /// Each IsSelecting flag passes false to GetValue, and nothing here keeps the six flags
        /// exclusive of one another, so several can be true at once.
        /// </summary>
        public bool IsSelectingAudioLanguage
        {
            get => GetValue(false);
            set => SetValue(value);
        }

        public bool IsSelectingSubtitleLanguage
        {
            get => GetValue(false);
            set => SetValue(value);
        }

        public bool IsSelectingAudioDescriptionLanguage
        {
            get => GetValue(false);
            set => SetValue(value);
        }

        public bool IsSelectingClosedCaptionLanguage
        {
            get => GetValue(false);
            set => SetValue(value);
        }

        public bool IsSelectingProductionCountry
        {
            get => GetValue(false);
            set => SetValue(value);
        }

        public bool IsSelectingDate
        {
            get => GetValue(false);
            set => SetValue(value);
        }

        /// <summary>
        /// IsInitialized is a plain field of this instance and does not go through SetValue.
        /// </summary>
        public bool IsInitialized { get; set; }

        #endregion
    }
}
