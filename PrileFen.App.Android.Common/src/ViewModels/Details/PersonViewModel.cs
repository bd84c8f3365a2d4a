/*
 * Person details screen state. IdOrUriId goes through the base class's keyed GetValue and
 * SetValue. The tenant, person, initialized flag and inner list layout states are plain properties
 * of the instance.
 */
using Android.OS;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Persons;

namespace PrileFen.App.Android.Common.ViewModels.Details
{
    public class PersonViewModel : BaseViewModel
    {
        /// <summary>
        /// Inner list layout states keyed by a caller-chosen int, kept in memory only.
        /// </summary>
        public IDictionary<int, IParcelable?> SavedInnerLayoutManagerStates { get; set; } = new Dictionary<int, IParcelable?>();

        public PersonViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle) { }

        public string? IdOrUriId
        {
            get => GetValue<string>(nameof(IdOrUriId));
            set => SetValue(nameof(IdOrUriId), value);
        }

        public bool IsInitialized { get; set; }

        public Tenant? Tenant { get; set; }

        public Person? Person { get; set; }
    }
}
