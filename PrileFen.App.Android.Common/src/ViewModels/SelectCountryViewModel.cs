/*
 * Holds the state of a country picker: the listener id and the offered countries go through the
 * saved state, so they survive recreation from it, while the filtered list, search text and init
 * flag are plain properties living only in this instance.
 */
using AndroidX.Lifecycle;
using PrileFen.App.Common.Services.Vod.Geography;

namespace PrileFen.App.Android.Common.ViewModels
{
    public class SelectCountryViewModel : BaseViewModel
    {
        #region Constructor

        public SelectCountryViewModel(SavedStateHandle savedStateHandle) : base(savedStateHandle)
        {
        }

        #endregion
        #region Properties

        public string ListenerInstanceId
        {
            get => GetValue<string>(nameof(ListenerInstanceId));
            set => SetValue(nameof(ListenerInstanceId), value);
        }
        public IEnumerable<Country> AvailableCountries
        {
            // Each read deserializes a new collection from the stored JSON; it is null until a
            // value is set.
            get => GetValue<IEnumerable<Country>>(nameof(AvailableCountries));
            set => SetValue<IEnumerable<Country>>(nameof(AvailableCountries), value);
        }
        public IEnumerable<Country> Countries { get; set; }
        public string? Search { get; set; }
        public bool IsInitialized { get; set; }

        #endregion
    }
}
