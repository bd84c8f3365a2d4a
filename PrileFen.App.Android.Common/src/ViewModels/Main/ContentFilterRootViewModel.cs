/*
 * Holds the state of a content-filter host screen: an identifier string and the current
 * ContentFilter, both nullable and read and written through the base class's GetValue and
 * SetValue, which was given the SavedStateHandle.
 */
using PrileFen.App.Common.Services.Vod.Pages;

namespace PrileFen.App.Android.Common.ViewModels.Main
{
    public class ContentFilterRootViewModel : BaseViewModel
    {
        #region Constructors

        public ContentFilterRootViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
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

        public ContentFilter? Filter
        {
            get => GetValue<ContentFilter>();
            set => SetValue(value);
        }

        #endregion
    }
}
