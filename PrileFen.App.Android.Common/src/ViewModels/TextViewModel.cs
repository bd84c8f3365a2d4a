/*
 * Holds a title and a body text for a plain text screen, both nullable strings read and written
 * through the base class's GetValue and SetValue.
 */
namespace PrileFen.App.Android.Common.ViewModels
{
    public class TextViewModel : BaseViewModel
    {
        #region Constructors

        public TextViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle)
        {
        }

        #endregion

        #region Properties

        public string? Title
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string? Text
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        #endregion
    }
}
