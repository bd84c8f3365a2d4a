namespace PrileFen.App.Common.Services.Vod.Pages
{
    /// <summary>
    /// Axis along which a content page part lays out its items.
    /// </summary>
    public enum ContentPagePartDirection
    {
        Horizontal,
        Vertical
    }
}
