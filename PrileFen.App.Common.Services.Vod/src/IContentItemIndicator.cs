namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// An indicator shown on a content item, such as a symbol or a short text.
    /// </summary>
    public interface IContentItemIndicator
    {
    }
}
