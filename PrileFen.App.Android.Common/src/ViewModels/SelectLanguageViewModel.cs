/*
 * Holds the state of a language picker: the listener id and the offered languages go through the
 * saved state, so they survive recreation from it, while the filtered list, search text and init
 * flag are plain properties living only in this instance.
 */
using AndroidX.Lifecycle;
using PrileFen.App.Common.Services.Vod.Geography;

namespace PrileFen.App.Android.Common.ViewModels
{
    public class SelectLanguageViewModel : BaseViewModel
    {
        #region Constructor

        public SelectLanguageViewModel(SavedStateHandle savedStateHandle) : base(savedStateHandle)
        {
        }

        #endregion
        #region Properties

        public string ListenerInstanceId
        {
            get => GetValue<string>(nameof(ListenerInstanceId));
            set => SetValue(nameof(ListenerInstanceId), value);
        }
        public IEnumerable<Language> AvailableLanguages
        {
            // Each read deserializes a new collection from the stored JSON; it is null until a
            // value is set.
            get => GetValue<IEnumerable<Language>>(nameof(AvailableLanguages));
            set => SetValue<IEnumerable<Language>>(nameof(AvailableLanguages), value);
        }
        public IEnumerable<Language> Languages { get; set; }
        public string? Search { get; set; }
        public bool IsInitialized { get; set; }

        #endregion
    }
}
