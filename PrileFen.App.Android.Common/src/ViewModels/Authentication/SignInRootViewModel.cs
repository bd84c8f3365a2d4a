/*
 * ListenerInstanceId is its only member and is stored through the base class's GetValue and
 * SetValue under its own property name.
 */
namespace PrileFen.App.Android.Common.ViewModels.Authentication
{
    public class SignInRootViewModel : BaseViewModel
    {
        public SignInRootViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle) { }

        public string? ListenerInstanceId
        {
            get => GetValue<string>(nameof(ListenerInstanceId));
            set => SetValue(nameof(ListenerInstanceId), value);
        }
    }
}
