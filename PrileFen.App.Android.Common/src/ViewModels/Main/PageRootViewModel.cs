/*
 * Holds a page host's identifier, under the name IdOrUriId, and its title, both as nullable
 * strings read and written through the base class's GetValue and SetValue.
 */
namespace PrileFen.App.Android.Common.ViewModels.Main
{
    public class PageRootViewModel : BaseViewModel
    {
        #region Constructors

        public PageRootViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle)
        {
        }

        #endregion

        #region Properties

        public string? IdOrUriId
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string? Title
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        #endregion
    }
}
