namespace PrileFen.App.Common.Services.Vod.Pages
{
    /// <summary>
    /// Orders in which a content page part can list its items.
    /// </summary>
    public enum ContentOrder
    {
        New,
        Trending,
        Ascending,
        Descending,
        Good
    }
}
