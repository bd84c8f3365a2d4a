/*
 * Holds one value, ListenerInstanceId, which is read and written through the base class's GetValue
 * and SetValue under the property's own name.
 */
namespace PrileFen.App.Android.Common.ViewModels.Authentication
{
    public class ReauthenticateRootViewModel : BaseViewModel
    {
        public ReauthenticateRootViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle) { }

        public string? ListenerInstanceId
        {
            get => GetValue<string>(nameof(ListenerInstanceId));
            set => SetValue(nameof(ListenerInstanceId), value);
        }
    }
}
