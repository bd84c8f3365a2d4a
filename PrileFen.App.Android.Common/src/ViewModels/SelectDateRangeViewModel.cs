/*
 * Holds the state of a date-range picker: the listener id and the offered ranges go through the
 * saved state, while the init flag is a plain property that starts false in every new instance.
 */
using AndroidX.Lifecycle;
using PrileFen.App.Common.Services.Vod.Pages;

namespace PrileFen.App.Android.Common.ViewModels
{
    public class SelectDateRangeViewModel : BaseViewModel
    {
        #region Constructor

        public SelectDateRangeViewModel(SavedStateHandle savedStateHandle) : base(savedStateHandle)
        {
        }

        #endregion
        #region Properties

        public string ListenerInstanceId
        {
            get => GetValue<string>(nameof(ListenerInstanceId));
            set => SetValue(nameof(ListenerInstanceId), value);
        }
        public IEnumerable<DateRange> AvailableDateRanges
        {
            // Each read deserializes a new collection from the stored JSON.
            get => GetValue<IEnumerable<DateRange>>(nameof(AvailableDateRanges));
            set => SetValue<IEnumerable<DateRange>>(nameof(AvailableDateRanges), value);
        }
        public bool IsInitialized { get; set; }

        #endregion
    }
}
