/*
 * Holds the state of a screen listing content items: the tenant, an initialized flag and a
 * LazyList of items as plain auto-properties, plus a title, description and filter read and
 * written through GetValue and SetValue.
 */
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Pages;

namespace PrileFen.App.Android.Common.ViewModels.Main
{
    public class ContentItemsViewModel : BaseViewModel
    {
        #region Constructors

        public ContentItemsViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle)
        {
        }

        #endregion

        #region Properties

        public bool IsInitialized { get; set; }

        public Tenant? Tenant { get; set; }

        /// <summary>
        /// Starts as an empty LazyList rather than null, so callers can use it before any items are
        /// assigned.
        /// </summary>
        public LazyList<IContentItem> ContentItems { get; set; } = new LazyList<IContentItem>();

        public string? Title
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public ContentDescription? ContentDescription
        {
            get => GetValue<ContentDescription>();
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
