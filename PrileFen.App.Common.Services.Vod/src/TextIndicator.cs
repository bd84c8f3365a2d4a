namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// An indicator exactly describing the indicator feature type of a content item. It may be represented by a title depending on the available space
    /// on the screen where it is to be displayed.
    /// </summary>
    public class TextIndicator : IContentItemIndicator
    {
        /// <summary>
        /// Gets a title to be used on larger displays.
        /// </summary>
        public string Title { get; internal set; }

        /// <summary>
        /// Gets a subtitle to be used on smaller displays.
        /// </summary>
        public string Subtitle { get; internal set; }
    }
}
